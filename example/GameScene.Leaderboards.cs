// The leaderboards as the scene holds them: the leaderboards panel of the title's leaderboards screen and the
// one on the results screen (the menus part builds both under the UI root, with their entry prefab), and the
// older leaderboard window (LeaderboardUI: board dropdown, reload and exit buttons) that uses the same entry prefab.
using UnityEngine;

public partial class GameScene
{
    public LeaderboardsPanelUI TitleLeaderboardsPanel;
    public LeaderboardsPanelUI ResultsLeaderboardsPanel;
    public LeaderboardEntryUI LeaderboardEntryPrefab;
    public LeaderboardUI LeaderboardWindow;

    void BuildLeaderboards()
    {
        TitleLeaderboardsPanel = Title.LeaderboardsPanelUI;
        ResultsLeaderboardsPanel = ResultsPanel.LeaderboardsPanelUI;
        LeaderboardEntryPrefab = ResultsLeaderboardsPanel.LeaderboardEntryPrefab;

        GameObject go = UIRoot("Leaderboard Window", UIManager.transform);
        go.AddComponent<CanvasGroup>().alpha = 0f;
        LeaderboardWindow = go.AddComponent<LeaderboardUI>();
        Transform t = go.transform;
        LeaderboardWindow.Dropdown = UIDropdown("Leaderboard", t, 200f);
        LeaderboardWindow.ReloadButton = UIButton("Reload", t, null, -100f, 150f);
        LeaderboardWindow.ExitButton = UIButton("Exit", t, null, 100f, 150f);
        LeaderboardWindow.LoadingText = UILabel("leaderboards_loading", t).GetComponent<TMPro.TextMeshProUGUI>();
        LeaderboardWindow.ErrorText = UIText("Error", t);
        GameObject view = UIObject("Scroll View", t, 0f, -100f);
        LeaderboardWindow.ScrollRect = view.AddComponent<UnityEngine.UI.ScrollRect>();
        LeaderboardWindow.ScrollRect.viewport = (RectTransform)view.transform;
        LeaderboardWindow.EntriesRoot = LeaderboardWindow.ScrollRect.content = (RectTransform)UIObject("Entries", view.transform).transform;
        LeaderboardWindow.LeaderboardEntryUIPrefab = LeaderboardEntryPrefab;
        go.SetActive(true);
    }
}
