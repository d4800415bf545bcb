// The menus, settings screens, HUD and the run's screens as the game scene holds them under the UI root:
// the title screen (built inactive so that the other parts' starts keep their player; OpenTitle shows it,
// as a scene load does), the options sections (general, audio, video, controls, gameplay), the pause
// menu, the character screen around the HUD's spell and blessing bars, hearts, currency, score and waves,
// the level progress map, the results and leaderboards, the intro and outro story with the credits, the
// tooltip frame; the screen manager, the camera shake and the chromatic aberration effects. Reloading the
// scene builds it again with the title open; the "Logos" scene (the video splash) loads "Game" when done.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Video;

public partial class GameScene
{
    /// <summary>The scene built last: a reload (return to title) builds a new one.</summary>
    public static GameScene Current;

    public TitleScreenUI Title;
    public SectionsUI Options;
    public GeneralSettingPanelUI GeneralSettings;
    public AudioSettingsPanelUI AudioSettings;
    public VideoSettingsPanelUI VideoSettings;
    public ControlSettingsUI ControlSettings;
    public PauseMenuSectionsUI PauseMenu;
    public PausePanelUI PausePanel;
    public CharacterDetailsUI CharacterDetails;
    public SpellBarUI SpellBar;
    public BlessingBarUI BlessingBar;
    public HealthBarUI HealthBar;
    public CurrencyUI CurrencyDisplay;
    public ScoreTextUI ScoreText;
    /// <summary>
    /// This display is bound to RunManager.Score, unlike ScoreText, which is given no source here.
    /// </summary>
    public ModifiableIntNumberUI ScoreRoll;
    public WavesUI Waves;
    public LevelProgressUI LevelProgress;
    public ResultSectionsUI ResultSections;
    /// <summary>
    /// This is the same panel as ResultSections.ResultsPanelUI, and RunManager receives it too.
    /// </summary>
    public ResultsPanelUI ResultsPanel;
    public ResultsScreenUI ResultsScreen;
    /// <summary>
    /// BuildTitle finds the leaderboards panel through these sections, so BuildResults has to run
    /// first.
    /// </summary>
    public SectionsUI LeaderboardSections;
    public SpellSelectionUI SpellSelection;
    public StorySection Intro;
    public StorySection Outro;
    public CreditsUI Credits;
    public SkipUI Skip;
    public TooltipFrameUI TooltipFrame;
    public CameraShake CameraShake;
    public ScreenManager ScreenManager;
    public HealthScreenEffect HealthScreenEffect;
    /// <summary>
    /// BuildHUD adds this chromatic aberration to the health volume profile and stores it here in
    /// the same expression.
    /// </summary>
    public ChromaticAberration HealthAberration;

    /// <summary>
    /// UIRoot builds the title inactive, so its components first wake when this runs. LoadScene
    /// calls it after each game build.
    /// </summary>
    public void OpenTitle() => Title.gameObject.SetActive(true);

    /// <summary>
    /// The RectTransform is added before parenting, so the object is a UI rect under its parent.
    /// With a null parent, as the prefab builders pass, it stays at the scene root. x and y go to
    /// localPosition, relative to the parent's pivot, with z set to 0.
    /// </summary>
    static GameObject UIObject(string name, Transform parent, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    /// <summary>An inactive UI object: its components wake when it is set active.</summary>
    static GameObject UIRoot(string name, Transform parent, float x = 0f, float y = 0f)
    {
        GameObject go = UIObject(name, parent, x, y);
        // The object is deactivated straight after creation, so callers can add components and set
        // their fields before any of them wake.
        go.SetActive(false);
        return go;
    }

    static TextMeshProUGUI UIText(string name, Transform parent, float x = 0f, float y = 0f, string text = "")
    {
        // The text defaults to empty; in this file only the credits pass any.
        var label = UIObject(name, parent, x, y).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static LocalizedLabel UILabel(string key, Transform parent, float x = 0f, float y = 0f)
    {
        // The object is named after the key and carries both the text component and the
        // LocalizedLabel. Callers that need the text call GetComponent<TextMeshProUGUI>() on it.
        var label = UIText(key, parent, x, y).gameObject.AddComponent<LocalizedLabel>();
        label.Key = key;
        return label;
    }

    static Button UIButton(string name, Transform parent, string key, float x, float y, bool enlarge = false)
    {
        GameObject go = UIObject(name, parent, x, y);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (enlarge) go.AddComponent<ButtonEnlarger>();
        // Only a non-null key adds a label, and that label's TextColorBySelection follows this
        // button. An empty key, as the difficulty prefab passes, still adds a label.
        if (key != null) UILabel(key, go.transform).gameObject.AddComponent<TextColorBySelection>().Selectable = button;
        return button;
    }

    /// <summary>
    /// Builds a row: the localized name 200 to the left, a value text 200 to the right handed back
    /// through out, and the Slider on the row itself. The settings panels pass their value fields
    /// straight as out arguments.
    /// </summary>
    static Slider UISlider(string name, Transform parent, float y, out TextMeshProUGUI value)
    {
        GameObject go = UIObject(name, parent, 0f, y);
        UILabel(name, go.transform, -200f);
        value = UIText("Value", go.transform, 200f);
        return go.AddComponent<Slider>();
    }

    static Toggle UIToggle(string key, Transform parent, float y)
    {
        GameObject go = UIObject(key, parent, 0f, y);
        UILabel(key, go.transform, -200f);
        return go.AddComponent<Toggle>();
    }

    /// <summary>
    /// Laid out like the slider row: the label on the left and the TMP_Dropdown's caption text on
    /// the right.
    /// </summary>
    static TMP_Dropdown UIDropdown(string key, Transform parent, float y)
    {
        GameObject go = UIObject(key, parent, 0f, y);
        UILabel(key, go.transform, -200f);
        TMP_Dropdown dropdown = go.AddComponent<TMP_Dropdown>();
        dropdown.captionText = UIText("Caption", go.transform, 200f);
        return dropdown;
    }

    /// <summary>A prefab asset built by the given code (its objects get no callbacks until instantiated).</summary>
    static T UIPrefab<T>(System.Func<T> build)
    {
        // The flag is set only while build runs and is cleared in finally, so it is reset even
        // when build throws. The prefab builders nest UIObject, UIText and UIButton calls, and all
        // of them run under the flag.
        Host.CreatingAssets = true;
        try { return build(); }
        finally { Host.CreatingAssets = false; }
    }

    /// <summary>
    /// The root starts inactive and invisible. Callers add their panels with SectionPanel and
    /// activate the root last, so the sections component wakes with every page already a child.
    /// </summary>
    static T Sections<T>(string name, Transform parent) where T : SectionsUI
    {
        GameObject go = UIRoot(name, parent);
        go.AddComponent<CanvasGroup>().alpha = 0f;
        T sections = go.AddComponent<T>();
        sections.IconRoot = UIObject("Section Icons", go.transform, 0f, 300f).transform;
        // The section icon template is a live child of the icon row, not a UIPrefab asset.
        GameObject icon = UIObject("Section Icon", sections.IconRoot);
        icon.AddComponent<Image>();
        icon.AddComponent<LerpScaleToOne>();
        sections.SectionIconButtonPrefab = icon.AddComponent<Button>();
        // The page buttons sit at ±400, in line with the icon row at y 300.
        sections.PageLeftButton = UIObject("Page Left", go.transform, -400f, 300f).AddComponent<LerpScaleToOne>();
        sections.PageRightButton = UIObject("Page Right", go.transform, 400f, 300f).AddComponent<LerpScaleToOne>();
        return sections;
    }

    /// <summary>
    /// Builds a page under the sections root: a CanvasGroup that the Animator's "IsActive"
    /// parameter shows or hides, the panel component with blank icons, and a localized title 250
    /// up. That title is the page's first LocalizedLabel, so BuildResults picks it up as the result
    /// text.
    /// </summary>
    static T SectionPanel<T>(SectionsUI sections, string titleKey) where T : BaseSectionPanelUI
    {
        GameObject go = UIObject(titleKey, sections.transform);
        CanvasGroup page = go.AddComponent<CanvasGroup>();
        // The page's controller: hidden (its first state) until "IsActive" shows it.
        System.Action<bool> show = on => { page.alpha = on ? 1f : 0f; page.interactable = page.blocksRaycasts = on; };
        show(false);
        // Any parameter other than "IsActive" is ignored.
        go.AddComponent<Animator>().Controller = (parameter, on) => { if (parameter == "IsActive") show(on); };
        T panel = go.AddComponent<T>();
        panel.ActiveIcon = BlankSprite();
        panel.InactiveIcon = BlankSprite();
        UILabel(titleKey, go.transform, 0f, 250f);
        return panel;
    }

    /// <summary>
    /// Order matters here. BuildHUD comes first, and BuildOptions and BuildResults run before
    /// BuildTitle, which reads Options and LeaderboardSections. BuildStory creates Skip before the
    /// stories take it. BuildTitle also reads LevelGenerator, so levels must already be built, and
    /// BuildLeaderboards reads panels set up here, so it must come after.
    /// </summary>
    void BuildMenus()
    {
        // Set before anything else, so a rebuild replaces the previous scene here.
        Current = this;
        // Scene loads are routed to LoadScene, which builds either "Logos" or a new game scene.
        Host.SceneBuilder = LoadScene;
        Transform ui = UIManager.transform;

        // The global events that the title and the run's screens reach through a singleton, when no
        // other part holds them yet.
        if (UnityEngine.Object.FindObjectOfType<GlobalEvents>() == null) new GameObject("GlobalEvents").AddComponent<GlobalEvents>();

        ScreenManager = new GameObject("ScreenManager").AddComponent<ScreenManager>();
        // The shake is added to the follow camera's object and given that same camera.
        CameraShake = CameraFollow.Camera.gameObject.AddComponent<CameraShake>();
        CameraShake.Camera = CameraFollow.Camera;

        BuildHUD(UIManager.HUD.transform);
        BuildOptions(ui);
        BuildPause(ui);
        BuildResults(ui);
        BuildStory(ui);
        BuildTitle(ui);
        BuildTooltipAndProgress(ui);

        // The run manager gets the story sections and both results UIs only after they exist.
        RunManager.Intro = Intro;
        RunManager.Outro = Outro;
        RunManager.ResultsPanelUI = ResultsPanel;
        RunManager.ResultsScreenUI = ResultsScreen;
    }

    void BuildTitle(Transform ui)
    {
        GameObject go = UIRoot("Title Screen", ui);
        go.AddComponent<CanvasGroup>();
        Title = go.AddComponent<TitleScreenUI>();
        Transform t = go.transform;
        Title.HUDFader = UIManager.HUD;
        Title.PathLevelGenerator = LevelGenerator;
        Title.Goop = UIObject("Goop", t).transform;
        Title.Benchmarking = Object("Benchmarking").AddComponent<Benchmarking>();
        // 48000 × 8 samples at 48000 Hz on two channels make an 8-second stereo clip.
        Title.Music = AudioClip.Create("Title Music", 48000 * 8, 2, 48000, false);
        Title.Blackout = UIObject("Blackout", t).AddComponent<Image>();
        Title.LogoByline = UILabel("title_byline", t, 0f, 300f).GetComponent<TextMeshProUGUI>();
        BuildDateUI buildDate = UIObject("Build Date", t, 0f, -400f).AddComponent<BuildDateUI>();
        buildDate.Text = buildDate.gameObject.AddComponent<TextMeshProUGUI>();
        buildDate.Generator = LevelGenerator;
        // The menu buttons step down 50 units from 150 to -200, with the difficulty row at 50,
        // between Survival and Leaderboards.
        Title.StartButton = UIButton("Start", t, "title_start", 0f, 150f, true);
        Title.SurvivalButton = UIButton("Survival", t, "title_survival", 0f, 100f, true);
        Title.DifficultyRoot = UIObject("Difficulties", t, 0f, 50f).transform;
        Title.LeaderboardsButton = UIButton("Leaderboards", t, "title_leaderboards", 0f, 0f, true);
        Title.OptionsButton = UIButton("Options", t, "title_options", 0f, -50f, true);
        Title.WishlistButton = UIButton("Wishlist", t, "title_wishlist", 0f, -100f, true);
        Title.BenchmarkButton = UIButton("Benchmark", t, "title_benchmark", 0f, -150f, true);
        Title.ExitButton = UIButton("Exit", t, "title_exit", 0f, -200f, true);
        Title.NotAvailableInDemoText = UILabel("title_not_in_demo", t, 0f, -300f).gameObject;
        // Built through UIPrefab with no parent, so this button is not a child of the title.
        Title.DifficultyButtonPrefab = UIPrefab(() => UIButton("Difficulty Button", null, "", 0f, 0f, true));
        Title.DifficultySelectedBackground = BlankSprite();
        Title.DifficultyUnselectedBackground = BlankSprite();
        Title.OptionsSectionUI = Options;
        // The search includes inactive objects and finds the panel that LeaderboardsPanel built
        // under LeaderboardSections. BuildResults must run first, or LeaderboardSections is null.
        Title.LeaderboardsPanelUI = LeaderboardSections.GetComponentInChildren<LeaderboardsPanelUI>(true);
    }

    void BuildOptions(Transform ui)
    {
        // Each SectionPanel below becomes a page of this one sections root, which is activated
        // only after the fifth page, gameplay, is added.
        Options = Sections<SectionsUI>("Options", ui);

        GeneralSettings = SectionPanel<GeneralSettingPanelUI>(Options, "settings_general");
        Transform t = GeneralSettings.transform;
        // In the general, audio and video panels, rows step down 50 units from y 150.
        GeneralSettings.LanguageDropdown = UIDropdown("settings_language", t, 150f);
        // The value text is written straight into the panel's field through out.
        GeneralSettings.ScreenshakeSlider = UISlider("settings_screen_shake", t, 100f, out GeneralSettings.ScreenshakeSliderValue);
        GeneralSettings.OnlineLeaderboardsToggle = UIToggle("settings_online_leaderboards", t, 50f);
        GeneralSettings.ShowIntroToggle = UIToggle("settings_show_intro", t, 0f);

        AudioSettings = SectionPanel<AudioSettingsPanelUI>(Options, "settings_audio");
        t = AudioSettings.transform;
        AudioSettings.MasterSlider = UISlider("settings_master_volume", t, 150f, out AudioSettings.MasterSliderValue);
        AudioSettings.SoundEffectsSlider = UISlider("settings_sound_effects_volume", t, 100f, out AudioSettings.SoundEffectsSliderValue);
        AudioSettings.MusicSlider = UISlider("settings_music_volume", t, 50f, out AudioSettings.MusicSliderValue);

        VideoSettings = SectionPanel<VideoSettingsPanelUI>(Options, "settings_video");
        t = VideoSettings.transform;
        VideoSettings.FullScreenToggle = UIToggle("settings_fullscreen", t, 150f);
        VideoSettings.ResolutionDropdown = UIDropdown("settings_resolution", t, 100f);
        VideoSettings.QualitySSAOToggle = UIToggle("settings_quality_ssao", t, 50f);
        VideoSettings.QualityShadowsToggle = UIToggle("settings_quality_shadows", t, 0f);
        VideoSettings.QualityRimLightToggle = UIToggle("settings_quality_rim_light", t, -50f);
        VideoSettings.QualityColorGradeToggle = UIToggle("settings_quality_color_grade", t, -100f);
        VideoSettings.QualityDamageNumbersToggle = UIToggle("settings_quality_damage_numbers", t, -150f);

        ControlSettings = SectionPanel<ControlSettingsUI>(Options, "settings_controls");
        t = ControlSettings.transform;
        UILabel("settings_controls_keyboard_and_mouse", t, 0f, 200f);
        UILabel("settings_controls_controller", t, 200f, 200f);
        // The single rebind row is a live child of the rows object and serves as ButtonPrefab. The
        // reset button shares that parent at y -250.
        ControlSettings.ButtonRoot = UIObject("Rows", t).transform;
        GameObject row = UIObject("Rebind Row", ControlSettings.ButtonRoot, 0f, 150f);
        ControlRebindButtonUI rebind = row.AddComponent<ControlRebindButtonUI>();
        rebind.CanvasGroup = row.AddComponent<CanvasGroup>();
        rebind.ControlNameText = UILabel("", row.transform, -200f);
        rebind.RebindMKButton = UIButton("Keyboard And Mouse", row.transform, null, 0f, 0f);
        // Each binding text is a child of its own rebind button.
        rebind.MKBindingNameText = UIText("Binding", rebind.RebindMKButton.transform);
        rebind.RebindControllerButton = UIButton("Controller", row.transform, null, 200f, 0f);
        rebind.ControllerBindingNameText = UIText("Binding", rebind.RebindControllerButton.transform);
        ControlSettings.ButtonPrefab = rebind;
        ControlSettings.ResetAllButton = UIButton("Reset All", ControlSettings.ButtonRoot, "settings_controls_reset_all", 0f, -250f);

        // The gameplay page has only its title, and its panel is not kept in a field.
        SectionPanel<GameplaySettingsPanelUI>(Options, "settings_gameplay");
        Options.gameObject.SetActive(true);
    }

    void BuildPause(Transform ui)
    {
        // One sections root with a single page, holding resume, spells and return-to-title buttons
        // 50 units apart.
        PauseMenu = Sections<PauseMenuSectionsUI>("Pause Menu", ui);
        PausePanel = SectionPanel<PausePanelUI>(PauseMenu, "pause_title");
        PausePanel.UnpauseButton = UIButton("Resume", PausePanel.transform, "pause_resume", 0f, 100f);
        PausePanel.SpellsButton = UIButton("Spells", PausePanel.transform, "pause_spells", 0f, 50f);
        PausePanel.ReturnToMainButton = UIButton("Return", PausePanel.transform, "pause_return_to_title", 0f, 0f);
        PauseMenu.gameObject.SetActive(true);
    }

    void BuildHUD(Transform hud)
    {
        // Every HUD element follows the same pattern: an inactive root, its component and
        // references set, then activation, so the component wakes fully wired. Positions are
        // relative to the HUD transform.
        GameObject health = UIRoot("Health Bar", hud, -800f, 480f);
        HealthBar = health.AddComponent<HealthBarUI>();
        // The health bar and HealthScreenEffect both take the player's Health.
        HealthBar.Health = Player.Health;
        HealthBar.HealthText = UIText("Health Text", health.transform, 0f, -40f);
        HealthBar.HeartRoot = UIObject("Hearts", health.transform).transform;
        GameObject heart = UIObject("Heart", HealthBar.HeartRoot);
        // The heart template is a live child of the heart row, with a 16×16 graphic inside a
        // 20-unit HeartWidth.
        HeartUI heartUI = heart.AddComponent<HeartUI>();
        heartUI.Background = UIObject("Background", heart.transform).AddComponent<Image>();
        heartUI.Graphic = UIObject("Graphic", heart.transform).AddComponent<Image>();
        heartUI.Graphic.rectTransform.sizeDelta = new Vector2(16f, 16f);
        HealthBar.HeartPrefab = heartUI;
        HealthBar.HeartFrames = new[] { BlankSprite(), BlankSprite(), BlankSprite() };
        HealthBar.HeartWidth = 20f;
        // The curve rises from 0 to 0.2 at time 0.5 and falls back to 0 at 1.
        HealthBar.HeartBeatCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.2f), new Keyframe(1f, 0f));
        health.SetActive(true);

        GameObject currency = UIRoot("Currency", hud, -800f, 400f);
        CurrencyDisplay = currency.AddComponent<CurrencyUI>();
        CurrencyDisplay.Currency = Player.Currency;
        CurrencyDisplay.Text = UIText("Amount", currency.transform, 40f);
        CurrencyDisplay.Icon = UIObject("Icon", currency.transform).AddComponent<Image>();
        CurrencyDisplay.Frames = new[] { BlankSprite(), BlankSprite(), BlankSprite(), BlankSprite() };
        currency.SetActive(true);

        GameObject score = UIRoot("Score", hud, 800f, 480f);
        score.AddComponent<TextMeshProUGUI>();
        // ScoreTextUI shares its object with the TextMeshProUGUI added just before it.
        ScoreText = score.AddComponent<ScoreTextUI>();
        score.SetActive(true);

        GameObject roll = UIRoot("Score Roll", hud, 800f, 440f);
        ScoreRoll = roll.AddComponent<ModifiableIntNumberUI>();
        ScoreRoll.ModifiableInt = RunManager.Score;
        ScoreRoll.Text = roll.AddComponent<TextMeshProUGUI>();
        roll.SetActive(true);

        GameObject waves = UIRoot("Waves", hud, 0f, 480f);
        Waves = waves.AddComponent<WavesUI>();
        Waves.WavesText = UIText("Wave Count", waves.transform);
        Waves.ProgressBar = UIObject("Wave Progress", waves.transform, 0f, -30f).AddComponent<Slider>();
        Waves.IconRoot = UIObject("Wave Icons", waves.transform, 0f, 30f).transform;
        // The wave icon is a UIPrefab asset, unlike the heart template.
        Waves.IconPrefab = UIPrefab(() => UIObject("Wave Icon", null).AddComponent<Image>());
        Waves.IconPast = BlankSprite();
        Waves.IconPresent = BlankSprite();
        Waves.IconFuture = BlankSprite();
        waves.SetActive(true);

        GameObject effect = UIRoot("Health Screen Effect", hud);
        HealthScreenEffect = effect.AddComponent<HealthScreenEffect>();
        HealthScreenEffect.Health = Player.Health;
        HealthScreenEffect.Overlay = effect.AddComponent<CanvasGroup>();
        // The curve evaluates to 1 at input 0 and 0 at 0.5. Past the last key, the curve's default
        // clamping keeps it at 0.
        HealthScreenEffect.IntensityCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f));
        HealthScreenEffect.VolumeProfile = Asset<VolumeProfile>("Health Volume");
        HealthScreenEffect.VolumeProfile.components.Add(HealthAberration = Asset<ChromaticAberration>("Chromatic Aberration"));
        effect.SetActive(true);

        // The character details also go under the HUD, after the other elements.
        BuildCharacterDetails(hud);
    }

    void BuildCharacterDetails(Transform hud)
    {
        GameObject go = UIRoot("Character Details", hud, 0f, -420f);
        go.AddComponent<CanvasGroup>();
        CharacterDetails = go.AddComponent<CharacterDetailsUI>();
        CharacterDetails.Darkness = UIObject("Darkness", go.transform).AddComponent<Image>();
        // Darkness starts fully transparent.
        CharacterDetails.Darkness.color = Color.clear;

        GameObject bar = UIObject("Spell Bar", go.transform);
        bar.AddComponent<CanvasGroup>();
        DragHandler drag = bar.AddComponent<DragHandler>();
        // There is one drag target per spell slot, 100 units apart from x -150; with four slots
        // they would sit at -150, -50, 50 and 150. ToList runs the Select now, so the slots exist
        // before DragHandler gets the list.
        drag.Targets = Enumerable.Range(0, SpellsAction.SlotCount).Select(i =>
        {
            // Slot names count from 1, while i counts from 0.
            GameObject slot = UIObject("Slot " + (i + 1), bar.transform, -150f + 100f * i, 0f);
            slot.AddComponent<Image>();
            slot.AddComponent<CanvasGroup>();
            return slot.AddComponent<DragTarget>();
        }).ToList();
        SpellBar = bar.AddComponent<SpellBarUI>();
        SpellBar.SpellsAction = Player.Spells;
        // SpellIconPrefab runs inside UIPrefab, so both the icon and its tooltip are built as
        // assets.
        SpellBar.IconPrefab = UIPrefab(SpellIconPrefab);

        GameObject blessings = UIObject("Blessing Bar", go.transform, 400f, 0f);
        blessings.AddComponent<CanvasGroup>();
        BlessingBar = blessings.AddComponent<BlessingBarUI>();
        BlessingBar.PlayerBlessings = Player.Blessings;
        BlessingBar.Text = UIText("Blessing Count", blessings.transform, 0f, 40f);
        BlessingBar.IconPrefab = UIPrefab(BlessingIconPrefab);

        // The details screen holds both bars, which sit as children of its root.
        CharacterDetails.SpellBar = SpellBar;
        CharacterDetails.Blessings = BlessingBar;
        go.SetActive(true);
    }

    static SellBarUI SellBar(Transform parent, float y)
    {
        // The container is the sell bar's own rect, with the bar and the prompt as children.
        GameObject go = UIObject("Sell Bar", parent, 0f, y);
        SellBarUI sell = go.AddComponent<SellBarUI>();
        sell.Container = (RectTransform)go.transform;
        sell.Bar = (RectTransform)UIObject("Bar", go.transform).transform;
        sell.Text = UIText("Prompt", go.transform);
        return sell;
    }

    static SpellBarIconUI SpellIconPrefab()
    {
        // Built with no parent, since only UIPrefab calls it.
        GameObject go = UIObject("Spell Icon", null);
        go.AddComponent<CanvasGroup>();
        go.AddComponent<DragItem>();
        SpellBarIconUI icon = go.AddComponent<SpellBarIconUI>();
        Transform t = go.transform;
        icon.Background = UIObject("Background", t).AddComponent<Image>();
        icon.Icon = UIObject("Icon", t).AddComponent<Image>();
        icon.CooldownMask = UIObject("Cooldown Mask", t).AddComponent<Image>();
        icon.CooldownText = UIText("Cooldown", t);
        icon.ButtonPromptText = UIText("Prompt", t, 0f, -40f);
        icon.ChargesContainer = (RectTransform)UIObject("Charges", t, -40f, 40f).transform;
        // The charges container is 80 by 6, placed at x -40 and 40 up. Right sits 80 along inside
        // it, the container's full width.
        icon.ChargesContainer.sizeDelta = new Vector2(80f, 6f);
        icon.ChargesBar = (RectTransform)UIObject("Charge Bar", icon.ChargesContainer).transform;
        icon.ChargesDividerPrefab = UIObject("Divider", icon.ChargesContainer).AddComponent<Image>();
        icon.ChargesRight = UIObject("Right", icon.ChargesContainer, 80f, 0f).transform;
        icon.ChargesRoot = UIObject("Charge Nubs", t, 0f, 50f).transform;
        icon.ChargeNubPrefab = UIObject("Nub", icon.ChargesRoot).AddComponent<Image>();
        // The curve starts at 1.5 and settles to 1 by 0.25.
        icon.PopCurve = new AnimationCurve(new Keyframe(0f, 1.5f), new Keyframe(0.25f, 1f));

        // The spell tooltip is a separate root object, not a child of the icon; the icon only
        // holds it as TooltipPrefab.
        GameObject tooltip = UIObject("Spell Info", null);
        SpellInfoUI info = tooltip.AddComponent<SpellInfoUI>();
        info.Icon = UIObject("Icon", tooltip.transform).AddComponent<Image>();
        info.NameText = UIText("Name", tooltip.transform, 0f, 200f);
        info.DescriptionText = UIText("Description", tooltip.transform, 0f, 160f);
        info.StatRoot = UIObject("Stats", tooltip.transform, 0f, 100f).transform;
        // The stat row is also its own root, referenced through StatPrefab.
        GameObject stat = UIObject("Stat", null);
        SpellInfoStatUI statUI = stat.AddComponent<SpellInfoStatUI>();
        statUI.NameLabel = UILabel("", stat.transform, -100f);
        statUI.ValueText = UIText("Value", stat.transform, 100f);
        info.StatPrefab = statUI;
        info.SellBarUI = SellBar(tooltip.transform, 40f);
        icon.TooltipPrefab = info;
        return icon;
    }

    static BlessingIconUI BlessingIconPrefab()
    {
        GameObject go = UIObject("Blessing Icon", null);
        go.AddComponent<Image>();
        BlessingIconUI icon = go.AddComponent<BlessingIconUI>();
        // The Button also serves as the icon's Selectable.
        icon.Selectable = go.AddComponent<Button>();
        icon.Icon = UIObject("Icon", go.transform).AddComponent<Image>();
        icon.LevelBadge = UIObject("Level Badge", go.transform, 20f, 20f);
        icon.LevelText = UIText("Level", icon.LevelBadge.transform);
        // Here the tooltip is a child, 150 above the icon, unlike the spell icon's separate
        // tooltip. Its texts step down 30 from y 60, and the sell bar sits at -60.
        icon.TooltipRoot = UIObject("Tooltip", go.transform, 0f, 150f).transform;
        icon.TooltipTitle = UIText("Title", icon.TooltipRoot, 0f, 60f);
        icon.TooltipDescription = UIText("Description", icon.TooltipRoot, 0f, 30f);
        icon.TooltipSellPrice = UIText("Sell Price", icon.TooltipRoot);
        icon.TooltipLevelText = UIText("Level", icon.TooltipRoot, 0f, -30f);
        icon.SellBarUI = SellBar(icon.TooltipRoot, -60f);
        return icon;
    }

    /// <summary>
    /// This is called once per sections root, so the leaderboards screen and the results screen
    /// each get their own panel and their own entry prefab. BuildLeaderboards takes the results
    /// panel's prefab for the old window.
    /// </summary>
    LeaderboardsPanelUI LeaderboardsPanel(SectionsUI sections)
    {
        LeaderboardsPanelUI panel = SectionPanel<LeaderboardsPanelUI>(sections, "title_leaderboards");
        Transform t = panel.transform;
        panel.Dropdown = UIDropdown("Leaderboard", t, 200f);
        panel.FriendsToggle = UIToggle("leaderboards_friends", t, 150f);
        panel.TopToggle = UIToggle("leaderboards_top", t, 100f);
        panel.LoadingMessage = UILabel("leaderboards_loading", t).gameObject;
        panel.ErrorMessage = UILabel("leaderboards_error", t).gameObject;
        GameObject view = UIObject("Scroll View", t, 0f, -100f);
        panel.ScrollRect = view.AddComponent<ScrollRect>();
        panel.ScrollRect.viewport = (RectTransform)view.transform;
        // The same Entries rect is both the ScrollRect's content and the panel's EntriesRoot.
        panel.EntriesRoot = panel.ScrollRect.content = (RectTransform)UIObject("Entries", view.transform).transform;
        // The entry prefab is built as an asset: rank at -200, name at the centre and score at
        // +200, over a local-user background.
        panel.LeaderboardEntryPrefab = UIPrefab(() =>
        {
            GameObject entry = UIObject("Leaderboard Entry", null);
            LeaderboardEntryUI ui = entry.AddComponent<LeaderboardEntryUI>();
            ui.LocalUserBackground = UIObject("Local User", entry.transform).transform;
            ui.GlobalRankText = UIText("Rank", entry.transform, -200f);
            ui.DisplayNameText = UIText("Name", entry.transform);
            ui.ScoreText = UIText("Score", entry.transform, 200f);
            return ui;
        });
        return panel;
    }

    void BuildResults(Transform ui)
    {
        // Built before the results, and activated once its single panel exists.
        LeaderboardSections = Sections<SectionsUI>("Leaderboards", ui);
        LeaderboardsPanel(LeaderboardSections);
        LeaderboardSections.gameObject.SetActive(true);

        ResultSections = Sections<ResultSectionsUI>("Results", ui);
        // This assignment sets both ResultSections.ResultsPanelUI and the ResultsPanel field to
        // the new page.
        ResultsPanel = ResultSections.ResultsPanelUI = SectionPanel<ResultsPanelUI>(ResultSections, "run_results_fail");
        Transform t = ResultsPanel.transform;
        // At this point the page's only LocalizedLabel is the "run_results_fail" title from
        // SectionPanel, because the buttons' labels come after it. That title becomes ResultText.
        ResultsPanel.ResultText = t.GetComponentInChildren<LocalizedLabel>(true);
        ResultsPanel.ScoreText = UIText("Score", t, 0f, 200f);
        ResultsPanel.DataText = UIText("Data", t, 0f, 50f);
        ResultsPanel.SubmitScoreButton = UIButton("Submit Score", t, "run_results_submit_score", 0f, -150f);
        ResultsPanel.ToLeaderboardsButton = UIButton("To Leaderboards", t, "run_results_to_leaderboards", 0f, -200f);
        ResultsPanel.BackButton = UIButton("Back", t, "run_results_back", 0f, -250f);
        // This is a second page in the results sections, separate from the panel under
        // LeaderboardSections.
        ResultsPanel.LeaderboardsPanelUI = LeaderboardsPanel(ResultSections);
        GameObject hint = UIObject("Cancel Hint", ResultSections.transform, 0f, -400f);
        UILabel("run_results_back", hint.transform);
        // The hint starts inactive and is listed in EnableBottomTexts.
        hint.SetActive(false);
        ResultSections.EnableBottomTexts = new[] { hint };
        ResultSections.gameObject.SetActive(true);

        // A second, separate results screen with a currency count and an item list; RunManager
        // receives it too.
        GameObject old = UIRoot("Results Screen", ui);
        old.AddComponent<CanvasGroup>();
        ResultsScreen = old.AddComponent<ResultsScreenUI>();
        ResultsScreen.Currency = Player.Currency;
        ResultsScreen.TitleText = UIText("Title", old.transform, 0f, 200f);
        ResultsScreen.CurrencyText = UIText("Currency", old.transform, 0f, 150f);
        ResultsScreen.ItemsRoot = UIObject("Items", old.transform).transform;
        ResultsScreen.ItemPrefab = UIPrefab(() => UIText("Item", null));
        // A linear curve from (0, 0) to (1, 1).
        ResultsScreen.TickCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        old.SetActive(true);
    }

    void BuildStory(Transform ui)
    {
        // Skip is built first because the credits and both stories take it.
        GameObject skip = UIRoot("Skip", ui, 800f, -450f);
        skip.AddComponent<CanvasGroup>().alpha = 0f;
        Skip = skip.AddComponent<SkipUI>();
        Skip.Text = UILabel("skip_prompt", skip.transform).GetComponent<TextMeshProUGUI>();
        Skip.Circle = UIObject("Circle", skip.transform).AddComponent<Image>();
        skip.SetActive(true);

        GameObject credits = UIRoot("Credits", ui);
        ((RectTransform)credits.transform).sizeDelta = new Vector2(1920f, 1080f);
        credits.AddComponent<CanvasGroup>().alpha = 0f;
        Credits = credits.AddComponent<CreditsUI>();
        Credits.SkipUI = Skip;
        // An 8-second stereo clip, as for the title music.
        Credits.Music = AudioClip.Create("Credits Music", 48000 * 8, 2, 48000, false);
        TextMeshProUGUI content = UIText("Content", credits.transform, 0f, 0f,
            "#credits_programming\nA. Programmer\n\n#credits_art\nA. Artist\n\n#credits_music\nA. Composer\n\n#credits_thanks");
        content.gameObject.AddComponent<CreditsTextUI>();
        Credits.Content = content.rectTransform;
        // The content rect is set to 800 by 600 inside the 1920 by 1080 credits.
        Credits.Content.sizeDelta = new Vector2(800f, 600f);

        // Only the outro carries the credits; the intro is given null.
        Intro = Story("Intro", ui, null);
        Outro = Story("Outro", ui, Credits);
    }

    StorySection Story(string name, Transform ui, CreditsUI credits)
    {
        // Each story root starts inactive with its own Animator, AudioSource and post-effect
        // profile.
        GameObject go = UIRoot(name, ui);
        go.AddComponent<Animator>();
        StorySection story = go.AddComponent<StorySection>();
        story.AudioSource = go.AddComponent<AudioSource>();
        // The clip is named after the section: 8 seconds of stereo at 48000 Hz.
        story.Music = AudioClip.Create(name + " Music", 48000 * 8, 2, 48000, false);
        story.SkipUI = Skip;
        story.CreditsUI = credits;
        PostEffectAnimator post = go.AddComponent<PostEffectAnimator>();
        // Each story gets its own volume profile and aberration asset, both named after it, with
        // ChromaticAberrationIntensity set to 0.3.
        post.VolumeProfile = Asset<VolumeProfile>(name + " Volume");
        post.VolumeProfile.components.Add(Asset<ChromaticAberration>(name + " Aberration"));
        post.ChromaticAberrationIntensity = 0.3f;
        return story;
    }

    void BuildTooltipAndProgress(Transform ui)
    {
        GameObject frame = UIRoot("Tooltip Frame", ui);
        frame.AddComponent<CanvasGroup>();
        frame.AddComponent<Animator>();
        TooltipFrame = frame.AddComponent<TooltipFrameUI>();
        // The Canvas is read from the UI root itself, so the root needs a Canvas component for
        // this to be non-null.
        TooltipFrame.Canvas = ui.GetComponent<Canvas>();
        TooltipFrame.Camera = CameraFollow.Camera;
        // The corner markers are children of the UI root, not of the frame, at ±900 by ±500.
        TooltipFrame.BottomLeft = UIObject("Bottom Left", ui, -900f, -500f).transform;
        TooltipFrame.TopRight = UIObject("Top Right", ui, 900f, 500f).transform;
        TooltipFrame.Text = UIText("Text", frame.transform);
        frame.SetActive(true);

        GameObject progress = UIRoot("Level Progress", ui);
        progress.AddComponent<CanvasGroup>().alpha = 0f;
        LevelProgress = progress.AddComponent<LevelProgressUI>();
        LevelProgress.ContinueLabel = UILabel("level_progress_continue", progress.transform, 0f, -300f).GetComponent<TextMeshProUGUI>();
        LevelProgress.IconRoot = UIObject("Map", progress.transform).transform;
        // Both icon templates are live, active children of the progress root, built by
        // ProgressIcon with a linear transition curve.
        LevelProgress.LevelIconPrefab = ProgressIcon("Level Icon", progress.transform);
        LevelProgress.LevelConnectorPrefab = ProgressIcon("Connector", progress.transform);
        progress.SetActive(true);

        GameObject selection = UIRoot("Spell Selection", ui);
        selection.AddComponent<CanvasGroup>().alpha = 0f;
        SpellSelection = selection.AddComponent<SpellSelectionUI>();
        // The fader sits on the same object as the selection's CanvasGroup, which starts at alpha
        // 0.
        SpellSelection.CanvasGroupFader = selection.AddComponent<CanvasGroupFader>();
        SpellSelection.IconRoot = UIObject("Choices", selection.transform).transform;
        // The choice template is a live button under Choices with an empty Free Upgrade Badge
        // child and no label, since its key is null.
        SpellSelection.IconPrefab = UIButton("Choice", SpellSelection.IconRoot, null, 0f, 0f);
        UIObject("Free Upgrade Badge", SpellSelection.IconPrefab.transform);
        SpellSelection.NameText = UIText("Name", selection.transform, 0f, 200f);
        SpellSelection.DescriptionText = UIText("Description", selection.transform, 0f, 150f);
        selection.SetActive(true);
    }

    static LevelProgressIconUI ProgressIcon(string name, Transform parent)
    {
        GameObject go = UIObject(name, parent);
        LevelProgressIconUI icon = go.AddComponent<LevelProgressIconUI>();
        icon.Image = go.AddComponent<Image>();
        icon.TransitionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        return icon;
    }

    /// <summary>Builds the named scene as its load would: the splash, or the game with its title open.</summary>
    public static void LoadScene(string name)
    {
        // The comparison is exact and case-sensitive. Every other name, "Game" included, builds a
        // new game scene and opens its title.
        if (name == "Logos") BuildLogos();
        else Build().OpenTitle();
    }

    /// <summary>
    /// The first scene: the studio video, then the logo for four seconds, then "Game" loads. Beside the logos stands
    /// the main menu, whose Play button fades out and loads "Game" through the managers that the game scene holds too.
    /// </summary>
    public static LogosUI BuildLogos()
    {
        // Builds only the core, UI and mixer parts, not levels or menus, then adds the main menu
        // and the logos object.
        var scene = new GameScene();
        scene.BuildCore();
        scene.BuildUI();
        scene.BuildMixer();
        // The main menu sits under the same UI root the game's menus use, and stays inactive until
        // it is wired.
        GameObject menu = UIRoot("Main Menu", scene.UIManager.transform);
        MainMenuUI mainMenu = menu.AddComponent<MainMenuUI>();
        mainMenu.CanvasGroup = menu.AddComponent<CanvasGroup>();
        mainMenu.PlayButton = UIButton("Play", menu.transform, "title_start", 0f, 0f);
        mainMenu.Loading = UIObject("Loading", menu.transform, 0f, -100f).transform;
        mainMenu.EventSystem = scene.UIManager.EventSystem;
        mainMenu.BlitSRF = Asset<Blit>("Menu Blit");
        // The blit feature and its material are separate: the feature comes from Asset<Blit>, and
        // the material is new on the "Menu Blit" shader.
        mainMenu.BlitMaterial = new Material(Shader.Find("Menu Blit")) { name = "Menu Blit" };
        menu.SetActive(true);

        GameObject go = Object("Logos");
        LogosUI logos = go.AddComponent<LogosUI>();
        logos.Camera = Part<Camera>("Logo Camera", go.transform);
        logos.VideoPlayer = Part<VideoPlayer>("Video", go.transform);
        logos.CuddleLogo = new GameObject("Logo");
        logos.CuddleLogo.transform.SetParent(go.transform, false);
        // The logo object starts inactive, while its root is activated below.
        logos.CuddleLogo.SetActive(false);
        logos.RimBlit = Asset<Blit>("RimLight");
        logos.ColorGradeBlit = Asset<Blit>("ColorGrade");
        go.SetActive(true);
        return logos;
    }
}
