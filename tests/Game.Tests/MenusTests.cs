/*
 * Drives the game's menus, HUD and overlays end to end against a GameScene rebuilt for each test,
 * then asserts on UI text, the UIManager context stack, Time.timeScale, input maps and saved
 * settings. Time moves only through Host frame and run steps, and input arrives through HostUI
 * clicks, selection moves and held key presses. The helpers set up the common states: a shown
 * title, a spawned player, an open options panel, and a restart that checks what persisted. Tests
 * that change the active scene reassign the scene field to GameScene.Current, so later helpers act
 * on the live scene.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Play;

public class MenusTests : WorldTest
{
    /// <summary>
    /// The scene under test. It is replaced after any scene load or Reload, because the old
    /// instance no longer belongs to the live scene.
    /// </summary>
    GameScene scene;

    /// <summary>
    /// xUnit creates a new test class instance for each test, so every test starts from its own
    /// freshly built scene.
    /// </summary>
    public MenusTests()
    {
        scene = GameScene.Build();
    }

    void OpenTitle()
    {
        scene.OpenTitle();
        Host.Frame();
        // Waits, for at most 10 seconds, until the title is fully opaque and the camera fade has
        // ended, so the clicks and assertions that follow act on a fully shown title.
        Host.RunUntil(() => scene.Title.CanvasGroup.alpha >= 1f && !scene.CameraFade.IsFading, 10f);
    }

    /// <summary>As a level does: the player spawns in it.</summary>
    void Play()
    {
        scene.RunManager.CurrentLevel = GameScene.Part<Level>("Level");
        scene.RunManager.Difficulty.Activate();
        scene.Player.StartCoroutine(scene.Player.Respawn(Vector3.zero));
        // Advances 2.5 seconds so the respawn coroutine can finish before the test reads player or
        // HUD state.
        Host.Run(2.5f);
    }

    /// <summary>As the title's Options button does, then the panel's icon.</summary>
    void OpenOptions(BaseSectionPanelUI panel)
    {
        Host.Frame();
        scene.Options.Show();
        panel.Activate();
        // Advances 0.3 seconds so the panel switch can settle before its controls are used.
        Host.Run(0.3f);
    }

    /// <summary>
    /// Reads the settings file from disk, so an assertion on it checks what was written rather than
    /// the in-memory Settings.
    /// </summary>
    static string SavedSettings() => File.ReadAllText("Data/Settings");

    void Reload()
    {
        // The 1.2 second wait gives the settings write time to reach disk before the reset. The
        // rebind test needs the same delay before the file contains a new binding.
        Host.Run(1.2f);
        Host.Reset();
        scene = GameScene.Build();
        // The frame after the rebuild lets the loaded settings apply before the test reads them.
        Host.Frame();
    }

    [Fact]
    public void TheLogoSplashLoadsTheGameWithItsTitleAndExitQuits()
    {
        SceneManager.LoadScene("Logos");
        Host.Frame();
        Host.Frame();
        LogosUI logos = Object.FindObjectOfType<LogosUI>();
        // While the logos play, the rim blit stays off. Ending the video is what starts the move
        // toward the game scene.
        Assert.False(logos.RimBlit.isActive);
        logos.VideoPlayer.HostFinish();
        Host.Run(1f);
        Assert.Equal(0f, logos.VideoPlayer.targetCameraAlpha);
        Assert.True(logos.CuddleLogo.activeSelf);
        Host.Run(4.2f);
        // After the logo's extra 4.2 seconds, both blits are active and the Game scene has
        // replaced Logos.
        Assert.True(logos.RimBlit.isActive && logos.ColorGradeBlit.isActive);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // The constructor's scene is no longer the live one after the load, so the test switches
        // to the scene that was just built.
        scene = GameScene.Current;
        OpenTitle();
        Assert.Equal(scene.Title, scene.UIManager.CurrentContext);
        HostUI.Click(scene.Title.ExitButton.gameObject);
        // Exit only raises the Host quit flag, which keeps the test process running.
        Assert.True(Host.QuitRequested);
    }

    // M1
    [Fact]
    public void TheMainMenuBesideTheLogosSelectsPlayWhosePressFadesOutAndLoadsTheGame()
    {
        SceneManager.LoadScene("Logos");
        Host.Frame();
        Host.Frame();
        MainMenuUI menu = Object.FindObjectOfType<MainMenuUI>();
        // Play starts out selected, so pressing submit with a controller triggers it without any
        // prior navigation.
        Assert.Same(menu.PlayButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.False(menu.Loading.gameObject.activeSelf);
        Assert.Same(menu.BlitMaterial, menu.BlitSRF.settings.blitMaterial);
        HostUI.Click(menu.PlayButton.gameObject);
        // Clicking Play disables the event system at once, so no further UI input is handled while
        // the fade and load run.
        Assert.False(Singleton<UIManager>.Instance.EventSystem.enabled);
        // The wait ends when a new GameScene exists, meaning the Game scene has loaded in place of
        // the one built in the constructor.
        Host.RunUntil(() => GameScene.Current != scene, 3f);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Null(Object.FindObjectOfType<LogosUI>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheTitleBuildsOneButtonPerDifficultyAndSavesTheChosenOne()
    {
        OpenTitle();
        Button[] buttons = scene.Title.DifficultyRoot.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "Easy", "Normal", "Hard" }, buttons.Select(Label));
        Assert.False(scene.Player.gameObject.activeSelf);
        Assert.False(scene.UIManager.HUD.Visible);
        // Index 2 is the Hard button, following the label order asserted just above.
        HostUI.Click(buttons[2].gameObject);
        Assert.Same(scene.Difficulties[2], scene.RunManager.Difficulty);
        HostUI.Select(scene.Title.StartButton.gameObject);
        HostUI.MoveSelection(MoveDirection.Down);
        HostUI.MoveSelection(MoveDirection.Down);
        // Two Down moves from Start end on the Hard button, the one chosen.
        Assert.Same(buttons[2].gameObject, EventSystem.current.currentSelectedGameObject);

        Reload();
        // The saved setting is the difficulty's index, 2 here, and on rebuild the run resolves it
        // back to the difficulty named Hard.
        Assert.Equal(2, scene.Settings.Difficulty.Value);
        Assert.Equal("Hard", scene.RunManager.Difficulty.name);
    }

    [Fact]
    public void StartFadesTheTitleOutAndBeginsTheRunWithTheIntro()
    {
        OpenTitle();
        HostUI.Click(scene.Title.DifficultyRoot.GetComponentsInChildren<Button>()[2].gameObject);
        HostUI.Click(scene.Title.StartButton.gameObject);
        Host.Run(1.5f);
        // With Hard chosen, the player starts at 40 of 40 health and is not invulnerable, unlike
        // the 100 maximum that the HUD test sees after Play.
        Assert.Equal(("40 / 40", false), (scene.HealthBar.HealthText.text, scene.Player.Health.Invulnerable));
        Assert.DoesNotContain(scene.Title, scene.UIManager.Contexts);
        // The title is gone from the context stack and the camera stays faded out while the intro
        // plays.
        Assert.True(scene.CameraFade.IsFadedOut);
        Assert.True(scene.Player.gameObject.activeSelf);
        Assert.True(scene.Intro.gameObject.activeSelf);
        // The engine's random state differs per process: not the seed a fixed start state gives here.
        Assert.NotEqual(5203, scene.RunManager.CurrentSeed);
        // The skip prompt must appear within 5 seconds of the intro starting.
        Host.RunUntil(() => scene.Skip.Enabled, 5f);
        Assert.True(scene.Skip.Enabled);
    }

    [Fact]
    public void TheOptionsPageLeftAndRightAndCancelGoesBackToTheTitle()
    {
        OpenTitle();
        HostUI.Click(scene.Title.OptionsButton.gameObject);
        Host.Frame();
        Assert.Equal(scene.Options, scene.UIManager.CurrentContext);
        // While Options is the current context, the gameplay action map is off.
        Assert.False(scene.InputManager.Actions.Default.enabled);
        Assert.True(scene.GeneralSettings.IsActive);
        // E moves one panel to the right, from General to Audio.
        Press(Key.E, 0.1f);
        Assert.True(scene.AudioSettings.IsActive);
        Assert.Equal(0f, scene.GeneralSettings.CanvasGroup.alpha);
        // An inactive panel is hidden, accepts no input and blocks no raycasts.
        Assert.False(scene.VideoSettings.CanvasGroup.interactable || scene.VideoSettings.CanvasGroup.blocksRaycasts);
        HostUI.Select(scene.AudioSettings.MusicSlider.gameObject);
        HostUI.MoveSelection(MoveDirection.Down);
        // Moving Down from the music slider keeps it selected.
        Assert.Same(scene.AudioSettings.MusicSlider.gameObject, EventSystem.current.currentSelectedGameObject);
        Press(Key.Q, 0.1f);
        Press(Key.Q, 0.1f);
        // Two Q presses from Audio end on the panel named settings_gameplay, and Single also
        // requires that only one panel is active.
        Assert.Equal("settings_gameplay", scene.Options.Panels.Single(p => p.IsActive).name);
        // Escape pops Options off the stack, so the title becomes the current context again.
        Press(Key.Escape, 0.1f);
        Assert.DoesNotContain(scene.Options, scene.UIManager.Contexts);
        Assert.Equal(scene.Title, scene.UIManager.CurrentContext);
    }

    // M6, U4: with an orbital out as well.
    [Fact]
    public void PauseStopsTimeResumeRestartsItAndReturnReloadsTheTitle()
    {
        Play();
        // Runs the orbital blessing's purchase coroutine for the player, as a shop would, so that
        // pausing is also tried with an orbital out.
        scene.Player.StartCoroutine(scene.BlessingPrefab<OrbitalBlessing>().GetComponent<ShopItem>().OnPurchase(scene.Player.Interact));
        Host.RunUntil(() => scene.Player.Orbitals.AllOrbitals.Count == 1, 4f);
        Press(Key.Escape, 0.1f);
        // Pausing stops time completely and makes the pause menu the current context.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(scene.PauseMenu, scene.UIManager.CurrentContext);
        HostUI.Click(scene.PausePanel.UnpauseButton.gameObject);
        Host.Run(0.1f);
        Assert.Equal(1f, Time.timeScale);
        // Resuming restores normal time and leaves no context on the stack.
        Assert.Empty(scene.UIManager.Contexts);

        Press(Key.Escape, 0.1f);
        HostUI.Click(scene.PausePanel.ReturnToMainButton.gameObject);
        // Keeps the old scene so the wait can tell when a new one replaces it.
        GameScene old = scene;
        Host.RunUntil(() => GameScene.Current != old, 3f);
        scene = GameScene.Current;
        Host.Frame();
        Host.Run(1f);
        Assert.Equal(scene.Title, scene.UIManager.CurrentContext);
        // Unity's overloaded == makes a destroyed object equal null, so this checks that the old
        // player was destroyed, which Assert.Null would not detect.
        Assert.True(old.Player == null);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EachAudioSliderSetsItsMixerVolumeAndIsSaved()
    {
        AudioSettingsPanelUI audio = scene.AudioSettings;
        OpenOptions(audio);
        // Each tuple gives a slider, its mixer parameter and a number of Left moves. The sliders
        // take 1, 2 and 3 steps, so they end at 0.9, 0.8 and 0.7.
        foreach (var (slider, parameter, steps) in new[] { (audio.MasterSlider, "Master Volume", 1), (audio.SoundEffectsSlider, "Sound Effects Volume", 2), (audio.MusicSlider, "Music Volume", 3) })
        {
            // Starting each slider at full volume makes the expected value exactly 1 minus 0.1 per
            // step.
            slider.value = 1f;
            HostUI.Select(slider.gameObject);
            for (int i = 0; i < steps; i++) HostUI.MoveSelection(MoveDirection.Left);
            scene.AudioMixer.GetFloat(parameter, out float db);
            // The mixer holds the decibel value of the slider's level. Music, for example, after
            // three steps: FloatToDB(0.7), compared to 3 decimal places.
            Assert.Equal(AudioUtils.FloatToDB(1f - steps * 0.1f), db, 3);
        }
        // The music label shows its 0.7 level as a whole percentage.
        Assert.Equal("70%", audio.MusicSliderValue.text);

        Reload();
        Assert.Equal(0.7f, scene.Settings.MusicVolume.Value, 3);
        Assert.Equal(0.7f, scene.AudioSettings.MusicSlider.value, 3);
        // The master slider's single step, 0.9, comes back after the restart as "90%".
        Assert.Equal("90%", scene.AudioSettings.MasterSliderValue.text);
    }

    [Fact]
    public void DisplayQualityAndLanguageApplyAndEachPanelShowsThemAgainAfterARestart()
    {
        VideoSettingsPanelUI video = scene.VideoSettings;
        OpenOptions(video);
        // Clicking the full-screen toggle switches it off, which puts the screen in windowed mode.
        HostUI.Click(video.FullScreenToggle.gameObject);
        // Resolution option 0 gives a width of 1280. After the restart its caption reads 1280 x
        // 720 at 60Hz.
        video.ResolutionDropdown.value = 0;
        HostUI.Click(video.QualitySSAOToggle.gameObject);
        HostUI.Click(video.QualityShadowsToggle.gameObject);
        // Each of these clicks switches a quality feature off: SSAO, the main light's shadows and
        // damage numbers.
        HostUI.Click(video.QualityDamageNumbersToggle.gameObject);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(1280, Screen.width);
        Assert.False(scene.Settings.SSAOSRF.isActive);
        Assert.Equal(LightShadows.None, scene.Settings.MainLight.shadows);
        Assert.False(scene.Settings.QualityDamageNumbers.Value);
        // Setting the language dropdown updates text at once, even on the audio panel, which is
        // not shown.
        scene.GeneralSettings.LanguageDropdown.value = (int)Language.German;
        Assert.Equal("Gesamtlautstärke", Label(scene.AudioSettings.MasterSlider));
        // The General panel is activated before its intro toggle is clicked.
        scene.GeneralSettings.Activate();
        HostUI.Click(scene.GeneralSettings.ShowIntroToggle.gameObject);

        // After the restart, both the applied state and each panel's controls must show the saved
        // choices.
        Reload();
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(1280, Screen.width);
        Assert.False(scene.VideoSettings.FullScreenToggle.isOn);
        Assert.Equal("1280 x 720 @ 60Hz", scene.VideoSettings.ResolutionDropdown.captionText.text);
        Assert.False(scene.VideoSettings.QualitySSAOToggle.isOn || scene.Settings.SSAOSRF.isActive);
        Assert.Equal("Deutsch", scene.GeneralSettings.LanguageDropdown.captionText.text);
        Assert.False(scene.GeneralSettings.ShowIntroToggle.isOn);
        Assert.Equal("Gesamtlautstärke", Label(scene.AudioSettings.MasterSlider));
    }

    /// <summary>
    /// Finds the rebind row for an action by name. Single throws if no row or more than one row
    /// matches.
    /// </summary>
    ControlRebindButtonUI Row(string action) =>
        scene.ControlSettings.ButtonRoot.GetComponentsInChildren<ControlRebindButtonUI>().Single(r => r.Action.name == action);

    [Fact]
    public void RebindingTakesTheNextKeyIsSavedAndResetRestoresIt()
    {
        OpenOptions(scene.ControlSettings);
        ControlRebindButtonUI spell3 = Row("Spell 3");
        spell3.gameObject.SetActive(false);
        // Cycles the row's active state off and on before the rebind starts, so the rebind begins
        // from a freshly re-enabled row.
        spell3.gameObject.SetActive(true);
        HostUI.Click(spell3.RebindMKButton.gameObject);
        Assert.Equal("Press a key...", spell3.MKBindingNameText.text);
        Assert.True(spell3.CanvasGroup.interactable);
        // While a rebind waits for a key, only its own row stays interactable and the others are
        // locked.
        Assert.False(Row("Spell 4").CanvasGroup.interactable);
        Press(Key.F, 0.2f);
        // Exactly one completion log line shows that the key press finished the rebind only once.
        Assert.Single(Host.Log, l => l.StartsWith("Rebind OnCompleted"));
        Assert.Contains("keyboard_f", spell3.MKBindingNameText.text);
        // The override is stored as its control path in the InputBindings setting.
        Assert.Contains("<Keyboard>/f", scene.Settings.InputBindings.Value);
        Assert.True(Row("Spell 4").CanvasGroup.interactable);
        Host.Run(1.2f);
        // After the 1.2 second save delay, the new binding is found in the file on disk.
        Assert.Contains("<Keyboard>/f", SavedSettings());

        HostUI.Click(scene.ControlSettings.ResetAllButton.gameObject);
        Assert.Contains("keyboard_space", spell3.MKBindingNameText.text);
        // Reset All restores the Space default shown for Spell 3 and removes the F override from
        // the settings.
        Assert.DoesNotContain("<Keyboard>/f", scene.Settings.InputBindings.Value);
    }

    [Fact]
    public void ARebindTakesItsKeyAwayFromTheOtherActionsInItsGroupOnly()
    {
        OpenOptions(scene.ControlSettings);
        HostUI.Click(Row("Spell 4").RebindMKButton.gameObject);
        // Space is Spell 3's default keyboard key, as the reset in the previous test shows.
        Press(Key.Space, 0.2f);
        Assert.Equal("-", Row("Spell 3").MKBindingNameText.text);
        Assert.Contains("keyboard_space", Row("Spell 4").MKBindingNameText.text);
        // Spell 3 loses only its keyboard binding, shown as "-". Its controller binding is in
        // another group and stays.
        Assert.Contains("xbox_rightShoulder", Row("Spell 3").ControllerBindingNameText.text);
    }

    [Fact]
    public void TheHudShowsHeartsGoldScoreCooldownsAndBlessingsAsTheyChange()
    {
        Play();
        HeartUI[] hearts = scene.HealthBar.HeartRoot.GetComponentsInChildren<HeartUI>();
        // The heart row has five hearts before any damage.
        Assert.Equal(5, hearts.Length);
        scene.Player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -25f, Type = DamageType.Physical });
        scene.Player.Currency.Modifiable.Modify(50);
        scene.RunManager.Score.Modify(300);
        scene.Player.Blessings.Add(SpeedBlessing());
        Host.Run(2f);
        Assert.Equal("75 / 100", scene.HealthBar.HealthText.text);
        // At 75 of 100 health, four of the five hearts stay lit.
        Assert.Equal(4, hearts.Count(h => h.Graphic.enabled));
        // Gold is shown with the cap 9999 in a smaller size tag.
        Assert.Equal("50<size=50%>/9999</size>", scene.CurrencyDisplay.Text.text);
        Assert.Equal("300", scene.ScoreText.GetComponent<TMP_Text>().text);
        Assert.Equal("300", scene.ScoreRoll.Text.text);
        // The blessing counter reads 1/3 after one blessing, with one icon in the bar.
        Assert.Equal("1/3", scene.BlessingBar.Text.text);
        Assert.Single(scene.BlessingBar.GetComponentsInChildren<BlessingIconUI>());

        // Spell bar target 2 holds the dash, whose prompt shows the Space key.
        SpellBarIconUI dash = scene.SpellBar.DragHandler.Targets[2].Item.GetComponent<SpellBarIconUI>();
        Assert.Contains("keyboard_space", dash.ButtonPromptText.text);
        Press(Key.Space, 0.1f);
        Host.Run(0.9f);
        Assert.Equal(CastState.Cooldown, scene.Player.Spells.Spells[2].State);
        // After a Space press and 0.9 seconds, the dash is in cooldown and its cooldown text is
        // not empty.
        Assert.NotEqual("", dash.CooldownText.text);
    }

    [Fact]
    public void WavesCountUpAndTheLevelMapGrowsTheCurrentLevelOverThreeSeconds()
    {
        Host.Frame();
        var waves = new System.Collections.Generic.List<WaveData> { new WaveData { Index = 0, Duration = 10f }, new WaveData { Index = 1, Duration = 10f } };
        // Raises the start of the second of two 10 second waves.
        Singleton<GlobalEvents>.Instance.OnWaveStarted(waves[1], waves);
        Host.Run(5f);
        Assert.Equal("2/2", scene.Waves.WavesText.text);
        // The wave with index 1 of a list of two reads "2/2". After 5 of its 10 seconds the bar is
        // near 0.5, compared to one decimal place.
        Assert.Equal(0.5f, scene.Waves.ProgressBar.value, 1);

        // Shows the map with section 0, level 1 as the current level.
        scene.LevelProgress.StartCoroutine(scene.LevelProgress.Show(0, 1));
        Host.Run(1.5f);
        LevelProgressIconUI current = scene.LevelProgress.IconRoot.GetComponentsInChildren<LevelProgressIconUI>()
            .Single(i => i.Type == LevelProgressIconType.Encounter && i.SectionIndex == 0 && i.LevelIndex == 1);
        // Halfway through the three second growth, the current encounter's icon is near scale 1.5.
        Assert.InRange(current.transform.localScale.x, 1.4f, 1.6f);
        Host.Run(2f);
        // At 3.5 seconds it has reached its full scale of 2, and the map was never pushed as a
        // context.
        Assert.Equal(2f, current.transform.localScale.x, 3);
        Assert.DoesNotContain(scene.LevelProgress, scene.UIManager.Contexts);
    }

    [Fact]
    public void AMiniHealthBarSumsHitsIntoOneFloatingNumberAndTheTooltipFollowsItsAnchor()
    {
        Host.Frame();
        BaseEnemy target = scene.EnemyManager.SpawnEnemy(scene.EnemyPrefab<TestEnemy>(), Vector3.forward * 8f);
        HitBox hitBox = target.GetComponent<HitBox>();
        MiniHealthBarUI mini = target.GetComponentInChildren<MiniHealthBarUI>();
        Host.Frame();
        hitBox.DoDamage(new DamageInfo { Delta = -5f });
        // Two hits in the same frame, 5 and 7, add up to one number: 12.
        hitBox.DoDamage(new DamageInfo { Delta = -7f });
        Host.Frame();
        Assert.Equal("12", mini.DamageText.text);
        Assert.True(mini.Background.gameObject.activeSelf);
        Host.Run(1.2f);
        FloatingTextUI[] numbers = Object.FindObjectsOfType<FloatingTextUI>().Where(t => t.Text.text == "12").ToArray();
        Assert.NotEmpty(numbers);
        Host.Run(1f);
        // Floating numbers showing 12 are present after 1.2 seconds and all inactive after one
        // more second.
        Assert.All(numbers, t => Assert.False(t.gameObject.activeSelf));

        Transform anchor = target.transform, other = new GameObject("Other").transform;
        Animator animator = scene.TooltipFrame.GetComponent<Animator>();
        scene.TooltipFrame.Show(anchor, "Fire Ring", "A ring", "[E] Buy", true);
        Host.Frame();
        Assert.True(animator.GetBool("Visible"));
        scene.TooltipFrame.Hide(other);
        // Hiding with a transform other than the one the tooltip was shown for leaves it visible.
        // Only its own anchor hides it.
        Assert.True(animator.GetBool("Visible"));
        scene.TooltipFrame.Hide(anchor);
        Assert.False(animator.GetBool("Visible"));

        // Text shown after custom content replaces it: the content goes with it.
        Transform content = new GameObject("Content").transform;
        scene.TooltipFrame.Show(anchor, content);
        scene.TooltipFrame.Show(anchor, "Heal");
        Assert.True(content.gameObject == null);
        Assert.True(scene.TooltipFrame.Text.gameObject.activeSelf);
    }

    [Fact]
    public void ShakesFallOffWithGroundDistanceAndAHitFlashesTheScreen()
    {
        Host.Frame();
        Transform camera = scene.CameraShake.transform;
        scene.CameraShake.Shake(camera.position + Vector3.forward * 100f);
        Host.Frame();
        // A shake source 100 units ahead of the camera moves it by nothing in the next frame.
        Assert.Equal(Vector3.zero, camera.localPosition);
        scene.CameraShake.Shake(camera.position + Vector3.up * 20f);
        Host.Frame();
        // A source 20 units above the camera does move it.
        Assert.NotEqual(Vector3.zero, camera.localPosition);

        Play();
        float resting = scene.HealthAberration.intensity.value;
        scene.Player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -10f, Type = DamageType.Physical });
        Host.Frame();
        // Taking damage raises the health aberration above its resting intensity.
        Assert.True(scene.HealthAberration.intensity.value > resting);
        scene.CameraFade.StartCoroutine(scene.CameraFade.FadeOut());
        Host.Run(1f);
        // The fade-out coroutine reaches full alpha within one second.
        Assert.Equal(1f, scene.CameraFade.Image.color.a);
    }

    [Fact]
    public void TextFallsBackToEnglishThenToTheKeyAndCreditTagsAreLocalized()
    {
        LocalizationManager localization = scene.LocalizationManager;
        TextAsset english = localization.Sources.Single(s => s.name == "English");
        // Replaces the sources with the English asset and a German asset that has only two
        // entries, each written as a "# key" line followed by its text.
        localization.Sources = new[] { english, new TextAsset("# title_start\nStarten ]\n# pause_resume\nWeiter [Sell\n") { name = "German" } };
        scene.Settings.Language.Value = Language.German;
        Assert.Equal("Starten ]", localization.Get("title_start"));
        // Bracketed text that is not a known tag, such as "[Sell" or " ]", comes back as written.
        Assert.Equal("Weiter [Sell", localization.Get("pause_resume"));
        Assert.Equal("Exit", localization.Get("title_exit"));
        // A key missing in German falls back to English, and a key missing from both comes back as
        // the key itself.
        Assert.Equal("no_such_key", localization.Get("no_such_key"));
        // The sell prompt's key tag is replaced with the keyboard X glyph name.
        Assert.Contains("keyboard_x", localization.Get("sell_bar_prompt"));
        localization.Sources = new[] { localization.Sources[1] };
        // With only the German source left after Initialize, French finds no text and English no
        // longer has any, so the key is returned.
        localization.Initialize();
        scene.Settings.Language.Value = Language.French;
        Assert.Equal("title_exit", localization.Get("title_exit"));

        localization.Sources = new[] { english };
        scene.Settings.Language.Value = Language.English;
        scene.Credits.gameObject.SetActive(true);
        // Tags in the credits text are replaced with color markup and localized headings.
        Assert.StartsWith("<color=#", Label(scene.Credits.Content));
        Assert.Contains(">PROGRAMMING<", Label(scene.Credits.Content));
    }

    [Fact]
    public void TheIntroAndTheCreditsPlayAndSkipOnHold()
    {
        Host.Frame();
        scene.Intro.gameObject.SetActive(true);
        Coroutine intro = scene.Intro.StartCoroutine(scene.Intro.Show());
        // The intro's Show coroutine must enable the skip prompt within 6 seconds.
        Host.RunUntil(() => scene.Skip.Enabled, 6f);
        Assert.True(scene.Intro.GetComponent<Animator>().GetBool("Show"));
        Keyboard.current.HostPress(Key.Tab);
        Host.Run(2f);
        // After two seconds of holding Tab, the skip prompt is still on.
        Assert.True(scene.Skip.Enabled);
        Host.Run(0.5f);
        Keyboard.current.HostRelease(Key.Tab);
        // After 2.5 seconds held in total, releasing Tab finds the skip done and the prompt off.
        Assert.False(scene.Skip.Enabled);
        Host.Run(2.5f);
        // Skipping leaves the camera faded out.
        Assert.True(scene.CameraFade.IsFadedOut);

        scene.Outro.gameObject.SetActive(true);
        scene.Outro.StartCoroutine(scene.Outro.Show());
        Host.RunUntil(() => scene.Skip.Enabled, 6f);
        // Ends the outro animation directly, which should bring the credits up within 4 seconds.
        scene.Outro.AnimEnd();
        Host.RunUntil(() => scene.Credits.gameObject.activeSelf, 4f);
        Host.Run(2f);
        float y = scene.Credits.Content.localPosition.y;
        Host.Run(1f);
        // Once running, the credits scroll by about 100 units per second: between 90 and 110 over
        // one second.
        Assert.InRange(scene.Credits.Content.localPosition.y - y, 90f, 110f);
        Press(Key.Tab, 2.5f);
        Host.Run(1.5f);
        // Holding Tab for 2.5 seconds skips the credits, and 1.5 seconds later they are fully
        // transparent.
        Assert.True(scene.Credits.CanvasGroup.alpha <= 0f);
    }

    [Fact]
    public void DeathShowsTheResultsWithTheRunsNumbersAndBackReturnsToTheTitle()
    {
        Play();
        RunManager run = scene.RunManager;
        // As RunManager.StartRun sets up the results of a run.
        run.Score.Start();
        var results = new RunResults("normal_easy", run.Difficulty, scene.Player, run.Score);
        // Shows the death screen with these results when the player dies.
        scene.Player.Health.Died += (h, d) => run.StartCoroutine(run.ShowDeathScreen(results));
        scene.Player.Currency.Modifiable.Modify(40);
        // 500 damage kills the player. The results text then lists the 40 gold and the 500 damage.
        scene.Player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -500f, Type = DamageType.Physical });
        Host.Run(5f);
        ResultsPanelUI panel = scene.ResultsPanel;
        // The results sections are the current context once the death screen is up.
        Assert.Equal(scene.ResultSections, scene.UIManager.CurrentContext);
        Assert.Equal("You died", Label(panel.ResultText));
        Assert.Equal("4000", panel.ScoreText.text);
        Assert.Contains("40</color> <color=#", panel.DataText.text);
        Assert.Contains("gold collected", panel.DataText.text);
        Assert.Contains("500</color> <color=#", panel.DataText.text);
        Assert.True(panel.BackButton.interactable);
        Assert.True(panel.ToLeaderboardsButton.gameObject.activeSelf);

        GameScene old = scene;
        HostUI.Click(panel.BackButton.gameObject);
        // Back leaves the results, and the wait ends once a new scene has replaced the old one.
        Host.RunUntil(() => GameScene.Current != old, 3f);
        Assert.NotSame(old, GameScene.Current);
    }

    [Fact]
    public void TheSpellChoiceOffersThePrimarySpellsAndTheChosenOneReplacesAllButTheDash()
    {
        Play();
        Singleton<ShopItemManager>.Instance.Initialize(1);
        scene.SpellSelection.StartCoroutine(scene.SpellSelection.SelectSpell());
        Host.Run(1.5f);
        Button[] choices = scene.SpellSelection.IconRoot.GetComponentsInChildren<Button>();
        // One choice is offered for each primary random spell.
        Assert.Equal(Singleton<ShopItemManager>.Instance.PrimaryRandomSpells.Length, choices.Length);
        Assert.NotEqual("", scene.SpellSelection.NameText.text);
        // Clicking the last choice picks the last primary spell.
        HostUI.Click(choices[choices.Length - 1].gameObject);
        Host.Run(0.5f);
        string chosen = Singleton<ShopItemManager>.Instance.PrimaryRandomSpells.Last().name;
        // The player keeps only the dash and the chosen spell. Dash is sorted first, so slot order
        // does not affect the check.
        Assert.Equal(new[] { "Dash", chosen }, scene.Player.Spells.Spells.Where(sp => sp != null).Select(sp => sp.name).OrderBy(n => n == "Dash" ? 0 : 1));
        // Choosing closes the selection screen, leaving no context.
        Assert.Null(scene.UIManager.CurrentContext);
    }

    [Fact]
    public void TheScreenStackKeepsOneEntryPerScreenAndOnlyTheTopTakesInput()
    {
        Host.Frame();
        UIManager ui = scene.UIManager;
        UIContext a = scene.CharacterDetails, b = scene.SpellSelection;
        ui.PushContext(a);
        ui.PushContext(b);
        // Pushing a context that is already on the stack moves it to the top without adding a
        // second entry, giving b then a.
        ui.PushContext(a);
        Assert.Equal(new[] { b, a }, ui.Contexts);
        Host.Frame();
        Assert.False(b.CanvasGroup.interactable);
        // Only the top context is interactable, and any open context turns the gameplay map off.
        Assert.True(a.CanvasGroup.interactable);
        Assert.False(scene.InputManager.Actions.Default.enabled);
        ui.RemoveContext(a);
        Assert.Same(b, ui.CurrentContext);
        ui.CurrentSelection = scene.SpellBar.DragHandler.Targets[0].gameObject;
        ui.RemoveContext(b);
        // Removing the last context also clears the current selection.
        Assert.False(ui.HasSelection);
        Host.Frame();
        // The gameplay map comes back a frame after the stack empties.
        Assert.True(scene.InputManager.Actions.Default.enabled);
    }

    [Fact]
    public void TheCharacterScreenPausesSwapsTwoSpellsByDragAndSellsOneByHolding()
    {
        Play();
        Press(Key.Tab, 0.1f);
        Assert.Equal(scene.CharacterDetails, scene.UIManager.CurrentContext);
        // Tab opens the character screen and pauses time.
        Assert.Equal(0f, Time.timeScale);
        SpellsAction spells = scene.Player.Spells;
        ComposedSpell missile = spells.Spells[0], dash = spells.Spells[2];
        DragHandler drag = scene.SpellBar.DragHandler;
        HostUI.Select(drag.Targets[0].gameObject);
        // Submit picks up slot 0's spell. Two Right moves take it to slot 2, and the second Submit
        // drops it there, swapping it with the dash.
        HostUI.Submit();
        HostUI.MoveSelection(MoveDirection.Right);
        HostUI.MoveSelection(MoveDirection.Right);
        Host.Run(0.1f);
        HostUI.Submit();
        Assert.Same(dash, spells.Spells[0]);
        Assert.Same(missile, spells.Spells[2]);
        // The moved spell also records its new slot, 2.
        Assert.Equal(2, missile.CurrentSlot);

        int gold = scene.Player.Currency.Amount, price = missile.ShopItem.SellCost;
        HostUI.Select(drag.Targets[0].gameObject);
        HostUI.Select(drag.Targets[2].gameObject);
        // Selecting a spell target shows its info panel under that target. Showing the tooltip
        // again leaves one panel in place.
        Assert.NotNull(drag.Targets[2].GetComponentInChildren<SpellInfoUI>());
        drag.Targets[2].Item.GetComponent<SpellBarIconUI>().ShowTooltip();
        Host.Frame();
        Assert.NotNull(drag.Targets[2].GetComponentInChildren<SpellInfoUI>());
        // Holding X for 3.5 seconds sells the spell in slot 2, empties that slot and adds its sell
        // price to the player's gold.
        Press(Key.X, 3.5f);
        Assert.Null(spells.Spells[2]);
        Assert.Same(dash, spells.Spells[0]);
        Assert.Equal(gold + price, scene.Player.Currency.Amount);
        HostUI.Drag(drag.Targets[0].gameObject, drag.Targets[1].gameObject);
        // Dragging moves the dash from slot 0 into slot 1.
        Assert.Same(dash, spells.Spells[1]);
        Press(Key.Tab, 0.1f);
        Assert.Null(scene.UIManager.CurrentContext);
        // Tab closes the screen, empties the stack and restores normal time.
        Assert.Equal(1f, Time.timeScale);
    }
}
