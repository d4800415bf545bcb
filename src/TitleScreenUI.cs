/*
 * Drives the title screen. Start builds the difficulty buttons and generates a background level.
 * It wires the menu buttons and then fades in, unless a test level or a disabled RunManager skips
 * straight into a run. Update orbits the camera around the level bounds while no level is loaded.
 * The start and survival buttons disable the menu and run Begin, which hides the menu, fades out
 * and starts a run with a random seed and the chosen difficulty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenUI : UIContext
{
    [Header("Components")]
    public CanvasGroupFader HUDFader;
    public PathLevelGenerator PathLevelGenerator;
    public Transform Goop;
    public Benchmarking Benchmarking;

    [Header("Music")]
    public AudioClip Music;

    [Header("UI")]
    public Button StartButton;
    public Button SurvivalButton;
    public Button LeaderboardsButton;
    public Button OptionsButton;
    public Button WishlistButton;
    public Button BenchmarkButton;
    public Button ExitButton;
    public Button DifficultyButtonPrefab;
    public Sprite DifficultySelectedBackground;
    public Sprite DifficultyUnselectedBackground;
    public Transform DifficultyRoot;
    public TMPro.TextMeshProUGUI LogoByline;
    public LeaderboardsPanelUI LeaderboardsPanelUI;
    public SectionsUI OptionsSectionUI;
    public UnityEngine.UI.Image Blackout;

    [Header("Misc")]
    public string WishlistUrl;
    public GameObject NotAvailableInDemoText;

    CanvasGroup canvasGroup;

    public override void OnEnable()
    {
        base.OnEnable();
        Singleton<CameraFade>.Instance.SetFadedOut();
        // The blackout overlay is set to 25% black each time this is enabled.
        Blackout.color = new Color(0, 0, 0, 0.25f);
    }

    public IEnumerator Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        BenchmarkButton.gameObject.SetActive(false);
        // This shortcut starts a run right away with Difficulties[1] and a seed from 0 to 99998,
        // then deactivates the title screen.
        if (Singleton<RunManager>.Instance.TestLevel != null || !Singleton<RunManager>.Instance.Enabled)
        {
            Singleton<GameManager>.Instance.StartCoroutine(Singleton<RunManager>.Instance.StartRun(UnityEngine.Random.Range(0, 99999), Singleton<GameManager>.Instance.Difficulties[1]));
            gameObject.SetActive(false);
            yield break;
        }

        var buttons = new List<Button>();
        var diffToButt = new Dictionary<DifficultySetting, Button>();

        // destroy the temporary buttons used in the editor
        foreach (var button in DifficultyRoot.GetComponentsInChildren<Button>())
            if (button != DifficultyButtonPrefab)
                Destroy(button.gameObject);

        for (var i = 0; i < Singleton<GameManager>.Instance.Difficulties.Length; i++)
        {
            // The index is copied because a for-loop variable is shared by every closure. Without
            // the copy, each button would save the final value of i.
            var difficultyIndex = i;
            var difficulty = Singleton<GameManager>.Instance.Difficulties[i];
            // An unset difficulty takes the first entry, and then the entry at the saved setting's
            // index overrides it. For example, with a saved value of 2, Difficulty ends as
            // Difficulties[2]. An already set Difficulty is replaced only by the saved index.
            if (Singleton<RunManager>.Instance.Difficulty == null || i == Singleton<Settings>.Instance.Difficulty.Value)
                Singleton<RunManager>.Instance.Difficulty = difficulty;
            var button = Instantiate(DifficultyButtonPrefab, DifficultyRoot);
            buttons.Add(button);
            diffToButt.Add(difficulty, button);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                Singleton<RunManager>.Instance.Difficulty = difficulty;
                Singleton<Settings>.Instance.Difficulty.Value = difficultyIndex;
                updateDifficultyButtons();
            });
            button.GetComponentInChildren<LocalizedLabel>().Initialize(difficulty.LocalizationKey);
            button.gameObject.SetActive(true);
        }

        UIUtils.HorizontalNavigation(buttons.ToArray(), true);

        HUDFader.Visible = false;
        Singleton<CameraFollow>.Instance.enabled = false;

        // The first section is activated, and a level with a seed from 0 to 999 is generated as
        // the menu backdrop.
        Singleton<RunManager>.Instance.Sections[0].Activate();
        PathLevelGenerator.Generate(UnityEngine.Random.Range(0, 1000));
        StartCoroutine(Singleton<MusicPlayer>.Instance.Crossfade(Music, 2f));
        Singleton<RunManager>.Instance.Player.gameObject.SetActive(false);

        Show();

        LogoByline.gameObject.SetActive(false);

        StartButton.onClick.RemoveAllListeners();
        StartButton.onClick.AddListener(OnStartButtonClick);

        NotAvailableInDemoText.SetActive(false);
        WishlistButton.gameObject.SetActive(false);
        SurvivalButton.onClick.RemoveAllListeners();
        SurvivalButton.onClick.AddListener(OnSurvivalButtonClick);

        LeaderboardsButton.onClick.RemoveAllListeners();
        LeaderboardsButton.onClick.AddListener(OnLeaderboardsButtonClick);

        OptionsButton.onClick.RemoveAllListeners();
        OptionsButton.onClick.AddListener(OnOptionsButtonClick);

        ExitButton.onClick.RemoveAllListeners();
        ExitButton.onClick.AddListener(OnExitButtonClick);

        // Only active Selectables are included, because GetComponentsInChildren is called with
        // false.
        UIUtils.VerticalNavigation(GetComponentsInChildren<Selectable>(false), false);

        void updateDifficultyButtons()
        {
            // Keys are sorted by 0 or 999, so the currently selected difficulty is processed last.
            // Its ConnectButtons calls are therefore the final ones made.
            foreach (var d in diffToButt.Keys.OrderBy(k => Singleton<RunManager>.Instance.Difficulty == k ? 999 : 0))
            {
                var b = diffToButt[d];
                var selected = d == Singleton<RunManager>.Instance.Difficulty;
                b.GetComponent<Image>().sprite = selected ? DifficultySelectedBackground : DifficultyUnselectedBackground;
                var nav = b.navigation;
                nav.selectOnUp = SurvivalButton;
                nav.selectOnDown = LeaderboardsButton;
                b.navigation = nav;
                UIUtils.ConnectButtons(SurvivalButton, b);
                UIUtils.ConnectButtons(b, LeaderboardsButton);
            }
        }

        updateDifficultyButtons();
        UIUtils.UpdateCanvases(transform);

        // When benchmarking is active, the benchmark coroutine starts and the fade-in is skipped.
        if (Benchmarking.gameObject.activeSelf)
        {
            Benchmarking.StartCoroutine(Benchmarking.Run());
            yield break;
        }

        yield return new WaitForSeconds(0.5f);
        yield return Singleton<CameraFade>.Instance.FadeIn(2f);
        yield return null;
    }

    private void OnLeaderboardsButtonClick()
    {
        // The board id comes from the difficulty's lowercased name. For example, a difficulty
        // named "Hard" gives "survival_hard".
        LeaderboardsPanelUI.Activate($"survival_{Singleton<RunManager>.Instance.Difficulty.name.ToLower()}");
    }

    void Update()
    {
        // The menu fades at speed 1 while it is the current context and at speed 2 otherwise.
        isVisible = IsCurrentContext;
        UpdateFade(IsCurrentContext ? 1 : 2f);
        if (IsCurrentContext)
            ForceChildSelected();

        if (Singleton<RunManager>.Instance.CurrentLevel == null)
        {
            // While no level is loaded, the canvas is set interactable again every frame.
            canvasGroup.interactable = true;
            // t grows at a tenth of real time, so the sideways swing of sin(t) takes about 62.8
            // seconds per cycle. The vertical cos(t/2) term takes twice as long. At time 0 the
            // camera sits 10 units above the bounds' center with rotation (35, 0, 0).
            var t = Time.unscaledTime / 10f;
            Singleton<CameraFollow>.Instance.transform.position = Singleton<CameraFollow>.Instance.Bounds.bounds.center + Vector3.left * Mathf.Sin(t) * 10 + Vector3.up * Mathf.Cos(t / 2) * 10;
            Singleton<CameraFollow>.Instance.Rotation.rotation = Quaternion.Euler(35, -Mathf.Sin(t) * 30, 0);
        }
    }

    IEnumerator Begin()
    {
        Hide();
        yield return Singleton<CameraFade>.Instance.FadeOut(0.75f);
        // Begin always uses a fresh random seed from 0 to 99998.
        yield return Singleton<RunManager>.Instance.StartRun(UnityEngine.Random.Range(0, 99999), Singleton<RunManager>.Instance.Difficulty);
    }

    void OnStartButtonClick()
    {
        DisableButtons();
        StartCoroutine(Begin());
    }

    void OnSurvivalButtonClick()
    {
        Hide();
        DisableButtons();
        // Survival reuses Begin. It sets TestLevel to the scene's ArenaMode and activates the
        // current difficulty first.
        Singleton<RunManager>.Instance.TestLevel = FindObjectOfType<ArenaMode>();
        Singleton<RunManager>.Instance.Difficulty = Singleton<RunManager>.Instance.Difficulty;
        Singleton<RunManager>.Instance.Difficulty.Activate();
        StartCoroutine(Begin());
    }

    void EnableButtons()
    {
        var buttons = GetComponentsInChildren<ButtonEnlarger>();
        foreach (var button in buttons)
        {
            button.enabled = true;
        }
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Only active ButtonEnlarger children are found. Each one's Button is made non-interactable,
    /// the selection is cleared, and the canvas stops taking input and raycasts.
    /// </summary>
    void DisableButtons()
    {
        var buttons = GetComponentsInChildren<ButtonEnlarger>();
        foreach (var button in buttons)
        {
            button.enabled = false;
            button.GetComponent<Button>().interactable = false;
        }
        Singleton<UIManager>.Instance.CurrentSelection = null;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    void OnOptionsButtonClick()
    {
        OptionsSectionUI.Show();
    }

    void OnExitButtonClick()
    {
        DisableButtons();
        // Application.Quit has no effect inside the editor. The buttons are disabled before the
        // call either way.
        Application.Quit();
    }
}
