/*
 * Tests leaderboards and achievements through Platform.Instance, with the board contents and call
 * results controlled by the host's Steamworks entry points. Platform calls answer through
 * callbacks, so each helper fires a call and then runs a little host time for the answer to
 * arrive. FillBoard seeds a board, Entries and Post return what the callbacks delivered, and Rows
 * reads the rendered entry UI as comparable strings. PlayAndDie repeats a run's ending so the
 * results panel shows. Tests cover submitting from the results panel, the title panel's toggles
 * and their saving, the reload button, ranges, best-score keeping and two-second timeouts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class LeaderboardsTests : WorldTest
{
    GameScene scene;

    public LeaderboardsTests()
    {
        scene = GameScene.Build();
        // One frame lets the built scene's objects finish starting before a test uses them.
        Host.Frame();
    }

    /// <summary>Fourteen other players on the board (scores 100..1400, every fourth a friend) and the local user at 250.</summary>
    void FillBoard(string board)
    {
        for (int i = 1; i <= 14; i++)
            SteamUserStats.HostAddEntry(board, "Other" + i, i * 100, i % 4 == 0);
        // The result is discarded; only the posted entry matters to the tests that call this.
        Platform.Instance.PostScore(board, 250, r => { });
        Host.Run(0.1f);
    }

    static string[] Rows(Transform root) => root.GetComponentsInChildren<LeaderboardEntryUI>()
        .Select(e => $"{e.GlobalRankText.text} {e.DisplayNameText.text} {e.ScoreText.text}{(e.LocalUserBackground.gameObject.activeSelf ? " *" : "")}").ToArray();

    List<LeaderboardEntry> Entries(string board, bool aroundSelf = false, bool onlyFriends = false)
    {
        List<LeaderboardEntry> entries = null;
        // Asks for 10 entries; if no callback arrives within the 0.1 s run, the method returns
        // null.
        Platform.Instance.GetLeaderboardEntries(board, e => entries = e, 10, aroundSelf, onlyFriends);
        Host.Run(0.1f);
        return entries;
    }

    int Post(string board, int score)
    {
        // Starts at 1, a value the callback never sends in these tests, so an unchanged 1 means no
        // answer came; 0 is success and -1 a failure.
        int result = 1;
        Platform.Instance.PostScore(board, score, r => result = r);
        Host.Run(0.1f);
        return result;
    }

    /// <summary>As RunManager does: the score starts, the results follow the player and the score, death shows them.</summary>
    RunResults PlayAndDie(int gold)
    {
        RunManager run = scene.RunManager;
        // The run needs a current level before the player respawns into it.
        run.CurrentLevel = GameScene.Part<Level>("Level");
        run.Difficulty.Activate();
        scene.Player.StartCoroutine(scene.Player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        run.Score.Start();
        // The board id is "normal_" plus the lowercased difficulty name, so the starting
        // difficulty Easy gives "normal_easy".
        var results = new RunResults("normal_" + run.Difficulty.name.ToLower(), run.Difficulty, scene.Player, run.Score);
        // The death screen is hooked before the killing hit so it opens on the death below.
        scene.Player.Health.Died += (h, d) => run.StartCoroutine(run.ShowDeathScreen(results));
        scene.Player.Currency.Modifiable.Modify(gold);
        // 999 physical damage kills the player at once; the 5 s that follow let the death screen
        // appear and finish its submission.
        scene.Player.GetComponent<HitBox>().DoDamage(new DamageInfo { Delta = -999f, Type = DamageType.Physical });
        Host.Run(5f);
        return results;
    }

    [Fact]
    public void TheResultsSubmitTheRunsScoreToANewBoardAndLeadToItWithTheUserMarked()
    {
        RunResults results = PlayAndDie(40);
        ResultsPanelUI panel = scene.ResultsPanel;
        Assert.Equal("normal_easy", results.LeaderboardID);
        Assert.Equal("Score submitted", Play.Label(panel.SubmitScoreButton));
        HostUI.Click(panel.ToLeaderboardsButton.gameObject);
        Host.Run(0.2f);
        LeaderboardsPanelUI board = scene.ResultsLeaderboardsPanel;
        Assert.True(board.IsActive);
        Assert.Equal("Easy", board.Dropdown.captionText.text);
        // The board was empty before the run, so the user's own entry is the only row, at rank 1
        // and marked.
        Assert.Equal(new[] { $"1 Player {results.Score} *" }, Rows(board.EntriesRoot));
        Assert.False(board.LoadingMessage.activeSelf);
    }

    [Fact]
    public void TheTitlesLeaderboardsShowTheSurvivalBoardAndTheTogglesSwitchViewsAndAreSaved()
    {
        FillBoard("survival_easy");
        scene.OpenTitle();
        Host.Frame();
        // Waits for the title to fade fully in before clicking its button.
        Host.RunUntil(() => scene.Title.CanvasGroup.alpha >= 1f, 10f);
        HostUI.Click(scene.Title.LeaderboardsButton.gameObject);
        Host.Run(0.2f);
        LeaderboardsPanelUI panel = scene.TitleLeaderboardsPanel;
        Assert.Equal("survival_easy", panel.LeaderboardId);
        // The default view is the top 10, highest first: rank 1 is Other14 with 1400, down to rank
        // 10, Other5 with 500.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => $"{i + 1} Other{14 - i} {(14 - i) * 100}"), Rows(panel.EntriesRoot));

        HostUI.Click(panel.TopToggle.gameObject);
        Host.Run(0.2f);
        // With Top switched off the view is around the user: the user at 13 and the two entries
        // below it.
        Assert.Equal(new[] { "13 Player 250 *", "14 Other2 200", "15 Other1 100" }, Rows(panel.EntriesRoot));
        HostUI.Click(panel.FriendsToggle.gameObject);
        Host.Run(0.2f);
        // Friends only, still with global ranks: 1200 is 3rd, 800 is 7th, 400 is 11th, and the
        // user at 250 is 13th.
        Assert.Equal(new[] { "3 Other12 1200", "7 Other8 800", "11 Other4 400", "13 Player 250 *" }, Rows(panel.EntriesRoot));
        // Waits 1.2 s so the toggle values reach the settings file before it is read.
        Host.Run(1.2f);
        string saved = File.ReadAllText("Data/Settings");
        Assert.Contains("\"LeaderboardFriends\":{\"value\":true}", saved);
        Assert.Contains("\"LeaderboardTop\":{\"value\":false}", saved);
    }

    [Fact]
    public void TheLeaderboardWindowLoadsItsBoardAndReloadsIt()
    {
        FillBoard("normal_easy");
        LeaderboardUI window = scene.LeaderboardWindow;
        window.Show("normal_easy");
        Host.Run(0.2f);
        Assert.Equal(10, Rows(window.EntriesRoot).Length);
        Assert.Equal("1 Other14 1400", Rows(window.EntriesRoot)[0]);
        Assert.False(window.LoadingText.gameObject.activeSelf);
        // Added after the first load, so it only shows once the reload fetches the board again.
        SteamUserStats.HostAddEntry("normal_easy", "Newcomer", 5000, false);
        HostUI.Click(window.ReloadButton.gameObject);
        Host.Run(0.2f);
        Assert.Equal("1 Newcomer 5000", Rows(window.EntriesRoot)[0]);
    }

    [Fact]
    public void AnAchievementIsUnlockedOnceAndStaysUnlocked()
    {
        SteamUserStats.GetAchievement("won_survival_easy", out bool before);
        Platform.Instance.UnlockAchievement("won_survival_easy");
        // The second unlock of the same id must leave it unlocked; the other id must not be
        // touched.
        Platform.Instance.UnlockAchievement("won_survival_easy");
        SteamUserStats.GetAchievement("won_survival_easy", out bool after);
        SteamUserStats.GetAchievement("killed_boss_3_easy", out bool other);
        Assert.False(before);
        Assert.True(after);
        Assert.False(other);
    }

    [Fact]
    public void AnUploadKeepsTheBestScore()
    {
        Assert.Equal(0, Post("normal_hard", 500));
        Assert.Equal(0, Post("normal_hard", 800));
        Assert.Equal(0, Post("normal_hard", 300));
        // All three posts report success, yet the board holds one entry with 800: the lower 300
        // does not replace it.
        Assert.Equal(new[] { 800 }, Entries("normal_hard").Select(e => e.Score));
    }

    [Fact]
    public void RangesAreTheTopTheUserAndThoseBelowOrTheFriendsSortedWithGlobalRanks()
    {
        for (int i = 1; i <= 14; i++)
            SteamUserStats.HostAddEntry("normal_easy", "Other" + i, i * 100, i % 4 == 0);
        // The user has no entry yet, so a view around the user comes back empty.
        Assert.Empty(Entries("normal_easy", aroundSelf: true));
        // 650 lies below 1400 to 700 (eight entries), so the user ranks 9th.
        Post("normal_easy", 650);

        List<LeaderboardEntry> top = Entries("normal_easy");
        Assert.Equal(Enumerable.Range(1, 10), top.Select(e => e.GlobalRank));
        Assert.Equal(top.Select(e => e.Score).OrderByDescending(s => s), top.Select(e => e.Score));
        Assert.Equal("Other14", top[0].DisplayName);
        Assert.DoesNotContain(top.Take(8), e => e.LocalUser);
        Assert.True(top[8].LocalUser);

        List<LeaderboardEntry> around = Entries("normal_easy", aroundSelf: true);
        // Around the user: ranks 9 to 15, the user followed by the six entries below it.
        Assert.Equal(Enumerable.Range(9, 7), around.Select(e => e.GlobalRank));
        Assert.True(around[0].LocalUser);

        // Friends only, sorted by score: 1200, 800, the user's 650, then 400.
        Assert.Equal(new[] { "Other12", "Other8", "Player", "Other4" }, Entries("normal_easy", aroundSelf: true, onlyFriends: true).Select(e => e.DisplayName));
    }

    [Fact]
    public void ASubmitWithoutAnAnswerTimesOutSaysSoAndCanBeRetried()
    {
        // Turned off so the death screen does not submit on its own, leaving the board empty for
        // the manual submit.
        scene.Settings.AutomaticallySubmitScore.Value = false;
        PlayAndDie(40);
        ResultsPanelUI panel = scene.ResultsPanel;
        Assert.Empty(Entries("normal_easy"));
        // Holding call results keeps the submit from ever getting an answer.
        SteamAPI.HostHoldCallResults = true;
        HostUI.Click(panel.SubmitScoreButton.gameObject);
        Host.Run(1f);
        Assert.Equal("Submitting...", Play.Label(panel.SubmitScoreButton));
        // After 2.5 s in total the submit has timed out and the button is offered again.
        Host.Run(1.5f);
        Assert.Equal("Submit score", Play.Label(panel.SubmitScoreButton));
        Assert.True(panel.SubmitScoreButton.interactable);
        Assert.Contains("Could not submit the score", panel.DataText.text);
        Assert.False(panel.ToLeaderboardsButton.gameObject.activeSelf);

        // Releasing results lets the retried submit finish; success also turns automatic
        // submission back on.
        SteamAPI.HostHoldCallResults = false;
        HostUI.Click(panel.SubmitScoreButton.gameObject);
        Host.Run(0.2f);
        Assert.Equal("Score submitted", Play.Label(panel.SubmitScoreButton));
        Assert.True(scene.Settings.AutomaticallySubmitScore.Value);
        Assert.True(panel.ToLeaderboardsButton.gameObject.activeSelf);
    }

    [Fact]
    public void AnUploadOrDownloadWithoutAnAnswerFailsAfterTwoSeconds()
    {
        int result = 1;
        Platform.Instance.PostScore("normal_easy", 500, r => result = r);
        // Waits until the board lookup has finished, so the hold below stalls only the upload
        // itself.
        Host.RunUntil(() => Host.Log.Any(l => l.StartsWith("OnLeaderBoardFound")), 1f);
        SteamAPI.HostHoldCallResults = true;
        Host.Run(1.9f);
        // At 1.9 s after the hold the callback has still not fired.
        Assert.Equal(1, result);
        Host.Run(0.2f);
        // By 2.1 s the upload has failed with -1, so the timeout is 2 s from the stalled request.
        Assert.Equal(-1, result);

        LeaderboardsPanelUI panel = scene.TitleLeaderboardsPanel;
        panel.Activate("normal_easy");
        Host.Run(0.5f);
        // Half a second in, the panel still shows loading; after 2 s more it shows the error
        // instead.
        Assert.True(panel.LoadingMessage.activeSelf);
        Host.Run(2f);
        Assert.False(panel.LoadingMessage.activeSelf);
        Assert.True(panel.ErrorMessage.activeSelf);
    }
}
