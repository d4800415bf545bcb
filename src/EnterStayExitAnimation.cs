/*
 * Plays the optional visual effect, waits Duration seconds without blocking (Start is a
 * coroutine), then fires the Animator's "Exit" trigger and stops the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class EnterStayExitAnimation : MonoBehaviour
{
    public float Duration = 1f;
    public VisualEffect VisualEffect;
    private Animator animator;

    // Start is called before the first frame update
    private IEnumerator Start()
    {
        // Requires an Animator on the same GameObject.
        animator = GetComponent<Animator>();
        if (VisualEffect != null)
            VisualEffect.Play();
        yield return new WaitForSeconds(Duration);
        animator.SetTrigger("Exit");
        if (VisualEffect != null)
            VisualEffect.Stop();
    }
}
