/*
 * Fades a full-screen Image between black at alpha 1 (faded out) and alpha 0.5 (faded in), using
 * coroutines timed on unscaled time so they keep running while the time scale is zero. A fade
 * waits while another is running. SetFadedIn and SetFadedOut jump straight to an end state; if a
 * fade is running, they set cancelFade so it stops without overwriting their color. The running
 * fade clears the flag when it ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CameraFade : Singleton<CameraFade> {
    public bool IsFadedOut => fadedOut;
    public bool IsFading => fading;
    public AudioSource FadeOutAudioClip;
    public AudioSource FadeInAudioClip;
    public Image Image;

    private bool fadedOut = false;
    private bool fading = false;
    private bool cancelFade = false;

    private void OnEnable() {
        // Enabling starts fully black.
        SetFadedOut();
    }

    public void SetFadedIn() {
        fadedOut = false;
        if (fading) {
            cancelFade = true;
        }
        Image.color = new Color(0f, 0f, 0f, .5f);
    }

    public void SetFadedOut() {
        fadedOut = true;
        if (fading) {
            cancelFade = true;
        }
        Image.color = new Color(0f, 0f, 0f, 1f);
    }

    public IEnumerator FadeOut(float duration = .75f) {
        while (fading) {
            yield return null;
        }
        FadeOutAudioClip.Play();
        fading = true;

        float time = 0f;

        while (time <= 1f) {
            if (cancelFade) {
                break;
            }

            // time advances by frame time divided by duration, so the loop lasts about duration
            // seconds while alpha goes from 0.5 to 1.
            time += Time.unscaledDeltaTime / duration;
            Image.color = new Color(0, 0, 0, (time / 2) + 0.5f);
            yield return null;
        }
        if (!cancelFade) {
            Image.color = new Color(0f, 0f, 0f, 1f);
        }
        cancelFade = false;
        fading = false;
    }

    public IEnumerator FadeIn(float duration = .75f) {
        while (fading) {
            yield return null;
        }
        FadeInAudioClip.Play();
        fading = true;

        // Starting at 0.15, alpha begins near 0.075, rises as time / 2, and is set to 0.5 at the
        // end.
        float time = 0.15f;

        while (time <= 1f) {
            if (cancelFade) {
                break;
            }
            time += Time.unscaledDeltaTime / duration;
            Image.color = new Color(0, 0, 0, time / 2f);

            yield return null;
        }
        if (!cancelFade) {
            Image.color = new Color(0f, 0f, 0f, .5f);
        }
        cancelFade = false;
        fading = false;
    }
}
