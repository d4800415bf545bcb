/*
 * Closes once, the first time a collider carrying a Player component enters its trigger: it
 * latches HasClosed, sets the animator's Closed flag and plays CloseSound, and later entries do
 * nothing.
 */
using UnityEngine;

public class EntranceBlocker : MonoBehaviour {
  public GameObject Blocker;
  public SoundEffect CloseSound;

  private bool hasClosed = false;
  public bool HasClosed {
    get {
      return hasClosed;
    }
  }

  private Animator animator;

  private void OnEnable() {
    animator = GetComponent<Animator>();
  }

  private void OnTriggerEnter(Collider other) {
    if (hasClosed) {
      return;
    }

    if (other.GetComponent<Player>() == null) {
      return;
    }

    hasClosed = true;
    animator.SetBool("Closed", true);

    CloseSound.Play(transform.position);
  }
}
