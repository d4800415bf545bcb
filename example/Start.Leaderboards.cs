// Leaderboards and achievements from the start, through the Steam stand-in. It loads the game scene afresh and
// picks Hard on the title (the board of Hard is new), and sets the difficulty back at the end. A run's score goes to its board
// when the results show (automatic submit), the results lead to the board with the local user marked; other
// players' uploads reach the board (host calls of the stand-in), so the top, around-me and friends views and a
// survival board have rows; the older leaderboard window reloads its rows; two more runs (each after Back reloads
// the scene, as the game does) score better and worse; a survival win unlocks its achievement; with Steam not
// answering, a manual submit times out and says so, and a retry goes through.
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class LeaderboardsStart
{
    // Other players, with their scores in percent of the first run's score.
    static readonly (string name, int percent, bool friend)[] Others =
    {
        ("Ash", 400, false), ("Birch", 350, true), ("Cedar", 300, false), ("Dune", 260, false), ("Elm", 230, false),
        ("Fern", 210, true), ("Gale", 180, false), ("Hazel", 160, false), ("Iris", 140, false), ("Juniper", 125, false),
        ("Kestrel", 110, false), ("Larch", 80, true), ("Moss", 60, false), ("Nettle", 40, false),
    };

    static string Rows(Transform root) => string.Join(", ", root.GetComponentsInChildren<LeaderboardEntryUI>()
        .Select(e => $"#{e.GlobalRankText.text} {e.DisplayNameText.text} {e.ScoreText.text}{(e.LocalUserBackground.gameObject.activeSelf ? " (you)" : "")}"));

    static string Label(Component c) => MenusStart.Label(c);

    /// <summary>
    /// A run as RunManager keeps one: the score starts, the results follow the player and the score, and the
    /// death screen shows them; the player picks up gold (scored per coin) and dies.
    /// </summary>
    static RunResults Play(GameScene scene, int gold)
    {
        // The player leaves the title, as its Start button does first.
        scene.Title.Hide();
        Host.Run(0.5f);
        RunManager run = scene.RunManager;
        Player player = scene.Player;
        run.CurrentLevel = GameScene.Part<Level>("Demo Level");
        player.gameObject.SetActive(true);
        run.Difficulty.Activate();
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        run.Score.Start();
        var results = new RunResults("normal_" + run.Difficulty.name.ToLower(), run.Difficulty, player, run.Score);
        player.Health.Died += (h, d) => run.StartCoroutine(run.ShowDeathScreen(results));
        player.Currency.Modifiable.Modify(gold);
        player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -999f, Type = DamageType.Physical });
        Host.Run(6f);
        return results;
    }

    /// <summary>Back on the results: the scene reloads with its title open.</summary>
    static GameScene Back(GameScene scene)
    {
        HostUI.Click(scene.ResultsPanel.BackButton.gameObject);
        Host.RunUntil(() => GameScene.Current != scene, 5f);
        return AtTitle(GameScene.Current);
    }

    static GameScene AtTitle(GameScene scene)
    {
        Host.Frame();
        Host.RunUntil(() => scene.Title.CanvasGroup.alpha >= 1f, 6f);
        return scene;
    }

    static string OwnEntry(GameScene scene)
    {
        LeaderboardEntry own = null;
        Platform.Instance.GetLeaderboardEntries("normal_" + scene.RunManager.Difficulty.name.ToLower(), entries => own = entries.First(e => e.LocalUser), 1, true);
        Host.Run(0.1f);
        return $"#{own.GlobalRank} with {own.Score}";
    }

    public static void Run(GameScene scene, int seed)
    {
        // The game scene loads afresh with its title open, where the player picks Hard; online leaderboards are on
        // in the options and the leaderboards panel is on the top view of everyone.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Host.Frame();
        scene = AtTitle(GameScene.Current);
        int chosen = scene.Settings.Difficulty.Value;
        HostUI.Click(scene.Title.DifficultyRoot.GetComponentsInChildren<Button>()[2].gameObject);
        scene.GeneralSettings.OnlineLeaderboardsToggle.isOn = true;
        scene.Settings.LeaderboardTop.Value = true;
        scene.Settings.LeaderboardFriends.Value = false;
        string difficulty = scene.RunManager.Difficulty.name.ToLower();
        string board = "normal_" + difficulty;
        Debug.Log($"[leaderboards] signed in to Steam as {Platform.Instance.GetDisplayName()}; automatic submit {scene.Settings.AutomaticallySubmitScore.Value}");

        int gold = 30 + seed % 10;
        RunResults first = Play(scene, gold);
        ResultsPanelUI results = scene.ResultsPanel;
        Debug.Log($"[leaderboards] run 1 ended with score {first.Score}: submit button \"{Label(results.SubmitScoreButton)}\", to-leaderboards shown {results.ToLeaderboardsButton.gameObject.activeSelf}");
        HostUI.Click(results.ToLeaderboardsButton.gameObject);
        Host.Run(0.3f);
        LeaderboardsPanelUI panel = scene.ResultsLeaderboardsPanel;
        Debug.Log($"[leaderboards] {panel.LeaderboardId} ({panel.Dropdown.captionText.text}), created by that first submit: {Rows(panel.EntriesRoot)}");

        foreach (var other in Others) {
            SteamUserStats.HostAddEntry(board, other.name, first.Score * other.percent / 100, other.friend);
            SteamUserStats.HostAddEntry("survival_" + difficulty, other.name, first.Score * other.percent / 300, other.friend);
        }
        HostUI.Click(panel.TopToggle.gameObject);
        Host.Run(0.3f);
        Debug.Log($"[leaderboards] 14 others uploaded; top off (around me, saved LeaderboardTop={scene.Settings.LeaderboardTop.Value}): {Rows(panel.EntriesRoot)}");
        HostUI.Click(panel.TopToggle.gameObject);
        Host.Run(0.3f);
        Debug.Log($"[leaderboards] top on: {Rows(panel.EntriesRoot)}");
        HostUI.Click(panel.FriendsToggle.gameObject);
        Host.Run(0.3f);
        Debug.Log($"[leaderboards] friends only (saved LeaderboardFriends={scene.Settings.LeaderboardFriends.Value}): {Rows(panel.EntriesRoot)}");
        HostUI.Click(panel.FriendsToggle.gameObject);
        panel.Dropdown.value = panel.Dropdown.options.Count / 2 + scene.GameManager.Difficulties.ToList().IndexOf(scene.RunManager.Difficulty);
        Host.Run(0.3f);
        Debug.Log($"[leaderboards] dropdown to {panel.LeaderboardId} ({panel.Dropdown.captionText.text}): {Rows(panel.EntriesRoot)}");

        LeaderboardUI window = scene.LeaderboardWindow;
        window.Show(board);
        Host.Run(0.3f);
        Debug.Log($"[leaderboards] the leaderboard window on {window.LeaderboardId}: loading shown {window.LoadingText.gameObject.activeSelf}, {window.EntriesRoot.childCount} rows from {Rows(window.EntriesRoot).Split(',')[0]}");
        window.Hide();
        Host.Run(0.3f);

        scene = Back(scene);
        RunResults better = Play(scene, gold * 2);
        Debug.Log($"[leaderboards] run 2 scored {better.Score} (better): you are {OwnEntry(scene)}");
        scene = Back(scene);
        RunResults worse = Play(scene, gold / 2);
        Debug.Log($"[leaderboards] run 3 scored {worse.Score} (worse): you stay {OwnEntry(scene)}");

        // As ArenaMode does when the survival timer runs out, on two wins.
        string achievement = $"won_survival_{difficulty}";
        SteamUserStats.GetAchievement(achievement, out bool before);
        Platform.Instance.UnlockAchievement(achievement);
        Platform.Instance.UnlockAchievement(achievement);
        SteamUserStats.GetAchievement(achievement, out bool after);
        Debug.Log($"[leaderboards] achievement {achievement}: {before} before, {after} after two survival wins");

        // Online leaderboards off in the options, then a run whose manual submit gets no answer from Steam.
        scene = Back(scene);
        scene.GeneralSettings.OnlineLeaderboardsToggle.isOn = false;
        Play(scene, gold);
        results = scene.ResultsPanel;
        SteamAPI.HostHoldCallResults = true;
        HostUI.Click(results.SubmitScoreButton.gameObject);
        Host.Run(0.5f);
        string pending = Label(results.SubmitScoreButton);
        Host.Run(2.5f);
        Debug.Log($"[leaderboards] Steam not answering: \"{pending}\", after the timeout \"{Label(results.SubmitScoreButton)}\" (interactable {results.SubmitScoreButton.interactable}), "
            + $"last line \"{System.Text.RegularExpressions.Regex.Replace(results.DataText.text, "<[^>]*>", "").Trim().Split('\n').Last().Trim()}\"");
        SteamAPI.HostHoldCallResults = false;
        HostUI.Click(results.SubmitScoreButton.gameObject);
        Host.Run(0.5f);
        Debug.Log($"[leaderboards] Steam back, submit again: \"{Label(results.SubmitScoreButton)}\", automatic submit {scene.Settings.AutomaticallySubmitScore.Value}, to-leaderboards shown {results.ToLeaderboardsButton.gameObject.activeSelf}");
        // The difficulty chosen before, saved for the next scene (writes are debounced 1 s).
        scene.Settings.Difficulty.Value = chosen;
        Host.Run(1.2f);
    }
}
