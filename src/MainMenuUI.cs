/*
 * Sets up the main menu: it assigns BlitMaterial to the BlitSRF feature's settings, then rebuilds
 * the feature with Create. It hides the loading indicator, selects the play button, and makes the
 * play button start GameManager's fade-and-reload coroutine.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour
{
    public Button PlayButton;
    public Transform Loading;
    public EventSystem EventSystem;
    public CanvasGroup CanvasGroup;
    public Blit BlitSRF;
    public Material BlitMaterial;
    bool fading;
    private void Start()
    {
        // The settings are read into a local, changed, and then assigned back, so the new material
        // only reaches BlitSRF through that assignment before Create is called.
        var settings = BlitSRF.settings;
        settings.blitMaterial = BlitMaterial;
        BlitSRF.settings = settings;
        BlitSRF.Create();

        Loading.gameObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton.gameObject);
        PlayButton.onClick.AddListener(() =>
        {
            // fading is never cleared, so only the first click starts FadeThenReloadScene; later
            // clicks do nothing.
            if (fading)
                return;
            fading = true;
            StartCoroutine(Singleton<GameManager>.Instance.FadeThenReloadScene());
        });
    }
}
