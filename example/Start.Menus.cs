// The menus from the start, as a player uses them: the title (difficulty buttons, navigation), the
// options (paging, volumes, display, quality, language, rebinding), Start (the intro, skipped by holding),
// the HUD while playing, the character screen (swap two spells, hold to sell), pause, death and the
// results, back to the title (the scene reloads), the outro with the credits, and the logo splash.
// It loads the game scene afresh with the title open (as the game starts) and reloads it later, so it
// runs last.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class MenusStart
{
    public static string Label(Component c) => c.GetComponentInChildren<TMP_Text>(true).text;

    public static void Press(Key key, float hold = 0.1f)
    {
        Keyboard.current.HostPress(key);
        Host.Run(hold);
        Keyboard.current.HostRelease(key);
        Host.Run(0.1f);
    }

    static string Selected => EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null ? EventSystem.current.currentSelectedGameObject.name : "nothing";

    static string Slots(Player player) => string.Join(", ", player.Spells.Spells.Select(s => s != null ? s.name : "-"));

    /// <summary>A blessing as the shop holds it: the shop item's own object is what the player equips.</summary>
    public static Blessing SpeedBlessing()
    {
        GameObject go = GameScene.Object("Movement Speed");
        ShopItem item = go.AddComponent<ShopItem>();
        item.Icon = GameScene.BlankSprite();
        item.BaseCost = 60;
        MovementSpeedBlessing blessing = go.AddComponent<MovementSpeedBlessing>();
        blessing.Speed.Values = new[] { 1.2f, 1.4f };
        go.SetActive(true);
        return blessing;
    }

    public static void Run(GameScene scene, int seed)
    {
        // The game scene loads again with its title open, as at the start of the game.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Host.Frame();
        scene = GameScene.Current;
        Settings settings = scene.Settings;
        RunManager run = scene.RunManager;
        TitleScreenUI title = scene.Title;
        Host.Frame();
        Host.RunUntil(() => title.CanvasGroup.alpha >= 1f && !scene.CameraFade.IsFading, 10f);
        Button[] difficulties = title.DifficultyRoot.GetComponentsInChildren<Button>();
        int before = settings.Difficulty.Value;
        Debug.Log($"[menus] title: {difficulties.Length} difficulty buttons ({string.Join(", ", difficulties.Select(Label))}), {run.Difficulty.name} chosen, {Selected} selected");
        HostUI.Click(difficulties[2].gameObject);
        Debug.Log($"[menus] clicked {Label(difficulties[2])}: difficulty {run.Difficulty.name}, saved as {settings.Difficulty.Value}");
        HostUI.Select(title.StartButton.gameObject);
        HostUI.MoveSelection(MoveDirection.Down);
        string second = Selected;
        HostUI.MoveSelection(MoveDirection.Down);
        Debug.Log($"[menus] down from Start: {second}, then {Label(EventSystem.current.currentSelectedGameObject.transform)} (the chosen difficulty)");
        HostUI.Click(difficulties[before].gameObject);

        // The leaderboards of the chosen difficulty's survival board.
        HostUI.Click(title.LeaderboardsButton.gameObject);
        Host.Run(0.5f);
        LeaderboardsPanelUI board = scene.LeaderboardSections.GetComponentInChildren<LeaderboardsPanelUI>();
        Debug.Log($"[menus] leaderboards: board {board.LeaderboardId} ({board.Dropdown.captionText.text}), loading shown {board.LoadingMessage.activeSelf}, {board.EntriesRoot.childCount} rows");
        Press(Key.Escape);
        Host.Run(0.5f);

        // Options: paging with the page keys.
        HostUI.Click(title.OptionsButton.gameObject);
        Host.Run(0.5f);
        string Page() => Label(scene.Options.Panels.First(p => p.IsActive));
        string first = Page();
        Press(Key.E);
        string right = Page();
        Press(Key.Q);
        Press(Key.Q);
        Debug.Log($"[menus] options open on {first}; page right: {right}; page left twice: {Page()}");

        // Audio: the master slider moved left three steps, as the stick does.
        scene.AudioSettings.Activate();
        HostUI.Select(scene.AudioSettings.MasterSlider.gameObject);
        for (int i = 0; i < 3; i++) HostUI.MoveSelection(MoveDirection.Left);
        scene.AudioMixer.GetFloat("Master Volume", out float db);
        Debug.Log($"[menus] master volume {scene.AudioSettings.MasterSliderValue.text}: mixer {db:0.0} dB");
        HostUI.Select(scene.AudioSettings.MasterSlider.gameObject);
        for (int i = 0; i < 3; i++) HostUI.MoveSelection(MoveDirection.Right);

        // Video: window mode, resolution and two quality toggles.
        VideoSettingsPanelUI video = scene.VideoSettings;
        video.Activate();
        int resolution = video.ResolutionDropdown.value;
        HostUI.Click(video.FullScreenToggle.gameObject);
        video.ResolutionDropdown.value = 0;
        HostUI.Click(video.QualitySSAOToggle.gameObject);
        HostUI.Click(video.QualityShadowsToggle.gameObject);
        Debug.Log($"[menus] video: {Screen.fullScreenMode} at {Screen.width}x{Screen.height}, SSAO feature active {settings.SSAOSRF.isActive}, main light shadows {settings.MainLight.shadows}");
        HostUI.Click(video.FullScreenToggle.gameObject);
        video.ResolutionDropdown.value = resolution;
        HostUI.Click(video.QualitySSAOToggle.gameObject);
        HostUI.Click(video.QualityShadowsToggle.gameObject);

        // Language: the labels follow it.
        scene.GeneralSettings.Activate();
        TMP_Dropdown language = scene.GeneralSettings.LanguageDropdown;
        string english = Label(title.StartButton) + " / " + Label(scene.AudioSettings.MasterSlider);
        language.value = (int)Language.German;
        Debug.Log($"[menus] language {language.captionText.text}: labels \"{english}\" now \"{Label(title.StartButton)} / {Label(scene.AudioSettings.MasterSlider)}\"");
        language.value = (int)Language.English;

        // Controls: rebind Spell 3 to F, then Spell 4 to F too (which clears Spell 3), then reset.
        scene.ControlSettings.Activate();
        ControlRebindButtonUI[] rows = scene.ControlSettings.ButtonRoot.GetComponentsInChildren<ControlRebindButtonUI>();
        ControlRebindButtonUI spell3 = rows.First(r => r.Action.name == "Spell 3"), spell4 = rows.First(r => r.Action.name == "Spell 4");
        HostUI.Click(spell3.RebindMKButton.gameObject);
        string prompt = spell3.MKBindingNameText.text;
        Press(Key.F);
        Host.Run(1.2f);
        Debug.Log($"[menus] rebind {Label(spell3.ControlNameText)}: prompt \"{prompt}\", now {spell3.MKBindingNameText.text}; saved {settings.InputBindings.Value}");
        HostUI.Click(spell4.RebindMKButton.gameObject);
        Press(Key.F);
        Host.Run(1.2f);
        Debug.Log($"[menus] Spell 4 also to F: Spell 3 shows {spell3.MKBindingNameText.text}, Spell 4 {spell4.MKBindingNameText.text}");
        HostUI.Click(scene.ControlSettings.ResetAllButton.gameObject);
        Host.Run(0.1f);
        Debug.Log($"[menus] reset all: Spell 3 {spell3.MKBindingNameText.text}, Spell 4 {spell4.MKBindingNameText.text}");
        Press(Key.Escape);
        Host.Run(1.5f);
        Debug.Log($"[menus] back from the options: {(scene.UIManager.CurrentContext == title ? "the title" : "?")} is current; saved bindings after the reset: {settings.InputBindings.Value}");

        // Start: the title fades out and the run begins with the intro, which is skipped by holding.
        HostUI.Click(title.StartButton.gameObject);
        Host.RunUntil(() => scene.Skip.Enabled, 6f);
        Debug.Log($"[menus] Start pressed: title visible {title.CanvasGroup.alpha > 0.5f}, intro playing {scene.Intro.gameObject.activeSelf}, seed {run.CurrentSeed}");
        int errors = Host.Exceptions.Count;
        Keyboard.current.HostPress(Key.Tab);
        Host.RunUntil(() => !scene.Skip.Enabled, 4f);
        Keyboard.current.HostRelease(Key.Tab);
        Host.Run(3f);
        string stop = Host.Exceptions.Count > errors ? Host.Exceptions.Last().StackTrace.Split('\n')[0].Trim() : "none";
        Debug.Log($"[menus] intro skipped by holding Tab; the run goes on to its sections, which this scene does not have yet (stopped {stop})");

        // As a level does: the player spawns and plays.
        Player player = scene.Player;
        run.CurrentLevel = GameScene.Part<Level>("Demo Level");
        player.gameObject.SetActive(true);
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        player.Blessings.Add(SpeedBlessing());
        Singleton<PickupManager>.Instance.SpawnCurrency(120, player.transform.position + Vector3.right);
        Host.Run(3f);
        player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -25f, Type = DamageType.Physical });
        Host.Run(1f);
        SpellBarIconUI dash = scene.SpellBar.DragHandler.Targets[2].Item.GetComponent<SpellBarIconUI>();
        Press(Key.Space);
        float charge = dash.ChargesBar.sizeDelta.x / dash.ChargesContainer.sizeDelta.x;
        Host.Run(0.9f);
        Debug.Log($"[menus] HUD: {scene.HealthBar.HealthText.text} health, {scene.HealthBar.HeartRoot.GetComponentsInChildren<HeartUI>().Count(h => h.Graphic.enabled)} hearts, gold {scene.CurrencyDisplay.Text.text}, score {scene.ScoreText.GetComponent<TMP_Text>().text}, blessings {scene.BlessingBar.Text.text}; "
            + $"slot 3 ({player.Spells.Spells[2].name}, key {dash.ButtonPromptText.text}) cast: charge bar {charge:0.0}, then cooling down \"{dash.CooldownText.text}\" s");

        // The character screen: swap the spells of slots 1 and 3, then sell the one now in slot 3 by holding X.
        Host.Run(1f);
        Press(Key.Tab);
        string slots = Slots(player);
        DragHandler drag = scene.SpellBar.DragHandler;
        HostUI.Select(drag.Targets[0].gameObject);
        HostUI.Submit();
        HostUI.MoveSelection(MoveDirection.Right);
        HostUI.MoveSelection(MoveDirection.Right);
        Host.Run(0.1f);
        HostUI.Submit();
        Host.Run(0.5f);
        Debug.Log($"[menus] character screen (time scale {Time.timeScale}): slots {slots} -> {Slots(player)}");
        HostUI.Select(drag.Targets[0].gameObject);
        HostUI.Select(drag.Targets[2].gameObject);
        int gold = player.Currency.Amount;
        Host.Run(0.1f);
        Keyboard.current.HostPress(Key.X);
        Host.Run(3.2f);
        Keyboard.current.HostRelease(Key.X);
        Host.Run(0.1f);
        Debug.Log($"[menus] held X for 3.2 s: slots {Slots(player)}, gold {gold} -> {player.Currency.Amount}");
        Press(Key.Tab);
        Debug.Log($"[menus] character screen closed: time scale {Time.timeScale}");

        // Pause and resume.
        Press(Key.Escape);
        float paused = Time.timeScale;
        HostUI.Click(scene.PausePanel.UnpauseButton.gameObject);
        Host.Run(0.2f);
        Debug.Log($"[menus] pause: time scale {paused}, resume: {Time.timeScale}");

        // Death: the results show the run's numbers.
        player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -999f, Type = DamageType.Physical });
        Host.Run(6f);
        if (!scene.ResultsPanel.IsActive)
            run.StartCoroutine(scene.ResultsPanel.Activate(new RunResults("normal_" + run.Difficulty.name.ToLower(), run.Difficulty, player, run.Score)));
        Host.Run(4f);
        Debug.Log($"[menus] results: {Label(scene.ResultsPanel.ResultText)}, score {scene.ResultsPanel.ScoreText.text}, {scene.ResultsPanel.DataText.text.Split('\n').Length - 1} lines: "
            + System.Text.RegularExpressions.Regex.Replace(scene.ResultsPanel.DataText.text, "<[^>]*>", "").Replace("\n", "; "));

        // Back to the title: the scene reloads.
        HostUI.Click(scene.ResultsPanel.BackButton.gameObject);
        Host.RunUntil(() => GameScene.Current != scene, 5f);
        scene = GameScene.Current;
        Host.Frame();
        Host.RunUntil(() => scene.Title.CanvasGroup.alpha >= 1f, 6f);
        Debug.Log($"[menus] back at the title after a reload: {scene.Title.DifficultyRoot.GetComponentsInChildren<Button>().Length} difficulty buttons, {scene.RunManager.Difficulty.name} chosen");

        // The outro with the credits, skipped by holding.
        scene.Outro.gameObject.SetActive(true);
        scene.Outro.StartCoroutine(scene.Outro.Show());
        Host.RunUntil(() => scene.Skip.Enabled, 6f);
        scene.Outro.AnimEnd();
        Host.RunUntil(() => scene.Credits.gameObject.activeSelf && scene.Credits.CanvasGroup.alpha > 0.5f, 6f);
        Host.Run(2f);
        Debug.Log($"[menus] credits scrolling at y {scene.Credits.Content.localPosition.y:0}: {System.Text.RegularExpressions.Regex.Replace(Label(scene.Credits.Content), "<[^>]*>", "").Split('\n')[0]} ...");
        Keyboard.current.HostPress(Key.Tab);
        Host.RunUntil(() => !scene.Skip.Enabled, 4f);
        Keyboard.current.HostRelease(Key.Tab);
        Host.Run(1.5f);
        Debug.Log($"[menus] credits skipped: alpha {Mathf.Max(0f, scene.Credits.CanvasGroup.alpha):0.00}");

        // The logo splash: when the video ends, the logo shows for four seconds, then the game loads.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Logos");
        Host.Frame();
        Host.Frame();
        LogosUI logos = Object.FindObjectOfType<LogosUI>();
        logos.VideoPlayer.HostFinish();
        Host.Run(1f);
        Debug.Log($"[menus] logos: video alpha {logos.VideoPlayer.targetCameraAlpha}, logo shown {logos.CuddleLogo.activeSelf}, blits on {logos.RimBlit.isActive}");
        Host.Run(4.5f);
        Host.RunUntil(() => GameScene.Current.Title.CanvasGroup.alpha >= 1f, 6f);
        Debug.Log($"[menus] after the logos: scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}, blits on {logos.RimBlit.isActive}, title shown");
    }
}
