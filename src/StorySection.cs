/*
 * Plays an animated story sequence. It hides the title screen, crossfades to this section's music
 * and triggers the animator. It then waits until AnimEnd sets exit, which happens either through
 * SkipUI's Skipping event or by a direct call. Afterwards it resets the animator, blacks out the
 * screen, silences the music and optionally rolls the credits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StorySection : MonoBehaviour
{
    public AudioClip Music;
    public AudioSource AudioSource;
    public SkipUI SkipUI;
    public bool _DebugShowOnStart;
    public CreditsUI CreditsUI;
    /// <summary>
    /// Set by AnimEnd, and cleared at the end of Show so the sequence can be played again.
    /// </summary>
    bool exit;

    private void Start()
    {
        if (_DebugShowOnStart)
            StartCoroutine(Show());
    }

    public void AnimEnd()
    {
        Debug.Log("End");
        exit = true;
    }

    public IEnumerator Show()
    {
        // timeScale is forced to 1 because WaitForSeconds uses scaled time. With a timeScale of 0
        // the delay would never end.
        Time.timeScale = 1;
        yield return new WaitForSeconds(1f);
        FindObjectOfType<TitleScreenUI>()?.Hide();
        // Crossfading to null first silences the current track, and only then does the story music
        // start.
        yield return Singleton<MusicPlayer>.Instance.Crossfade(null);
        yield return Singleton<MusicPlayer>.Instance.Crossfade(Music, 0.1f);
        var animator = GetComponent<Animator>();
        animator.SetTrigger("Show");
        yield return Singleton<CameraFade>.Instance.FadeIn(0.75f);
        SkipUI.Enabled = true;
        // The handler is subscribed only while skipping is enabled, and it is removed before
        // SkipUI is disabled.
        SkipUI.Skipping += AnimEnd;
        while (!exit)
            yield return null;
        SkipUI.Skipping -= AnimEnd;
        SkipUI.Enabled = false;

        // Rebind returns the animator to its default pose, so a later "Show" trigger starts from
        // the beginning.
        animator.Rebind();
        Singleton<CameraFade>.Instance.SetFadedOut();
        yield return Singleton<MusicPlayer>.Instance.Crossfade(null);
        exit = false;
        if (CreditsUI != null)
        {
            CreditsUI.gameObject.SetActive(true);
            yield return CreditsUI.ShowCredits();
        }
    }
}
