/*
 * Plays the credits as a coroutine. It shows the panel, sets up a generated level and hides the
 * player, then fades the music and camera in. It scrolls the content upward until the content has
 * passed or the player skips, and finally fades the panel out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditsUI : UIContext
{
    public RectTransform Content;
    public SkipUI SkipUI;

    public AudioClip Music;

    private RectTransform rectTransform;
    private float scroll = -100f;

    private bool skip;

    private void OnSkip()
    {
        skip = true;
    }

    public IEnumerator ShowCredits()
    {
        Show();

        Singleton<RunManager>.Instance.Sections[0].Activate();
        // Random.Range with int arguments excludes the upper bound, so the seed runs from 0 to
        // 999.
        FindObjectOfType<PathLevelGenerator>().Generate(Random.Range(0, 1000));

        // Layout is rebuilt first so that Content's rect height is valid for the stop test below.
        UIUtils.UpdateCanvases(Content);
        
        rectTransform = transform as RectTransform;
        Content.transform.position = new Vector3(transform.position.x, rectTransform.sizeDelta.y / 2f, 0f);

        Singleton<RunManager>.Instance.Player.gameObject.SetActive(false);

        skip = false;

        SkipUI.Enabled = true;
        SkipUI.Skipping += OnSkip;

        yield return Singleton<MusicPlayer>.Instance.Crossfade(Music, 1f, false);

        if (Singleton<CameraFade>.Instance.IsFadedOut && !Singleton<CameraFade>.Instance.IsFading)
        {
            yield return Singleton<CameraFade>.Instance.FadeIn(1f);
        }

        // The scroll offset starts at -100 and grows by 100 units per second. The loop ends on
        // skip, or once the content's local y minus half the panel height minus the content height
        // reaches 100.
        while (!skip && Content.transform.localPosition.y - rectTransform.rect.height / 2f - Content.rect.height < 100f)
        {
            UpdateFade(5f);
            Content.transform.position = new Vector3(transform.position.x, rectTransform.sizeDelta.y / 2f + scroll, 0f);
            scroll += Time.deltaTime * 100f;
            yield return null;
        }
        skip = false;

        SkipUI.Enabled = false;
        SkipUI.Skipping -= OnSkip;

        // Alpha drops by the frame time each frame, so fading from 1 takes about one second.
        while (CanvasGroup.alpha > 0f)
        {
            CanvasGroup.alpha -= Time.deltaTime;
            yield return null;
        }

    }
}
