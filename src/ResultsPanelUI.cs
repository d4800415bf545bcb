/*
 * End-of-run results panel. The Activate(RunResults) coroutine reveals stat lines, counts the
 * score up and finally enables the buttons. SubmitScore runs either from that sequence when
 * auto-submit is on or from the submit button. A shared counter makes the submit button turn into
 * a leaderboards button only after the reveal has finished and a submission has succeeded. A
 * successful submit also lets the parent results screen accept cancel.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultsPanelUI : BaseSectionPanelUI
{
    public LocalizedLabel ResultText;
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI DataText;

    public Button SubmitScoreButton;
    public Button ToLeaderboardsButton;
    public Button BackButton;

    public LeaderboardsPanelUI LeaderboardsPanelUI;

    /// <summary>
    /// Activate sets it to 1 for the reveal; each submit adds 1 and its callback subtracts 1.
    /// Auto-submit: 1→2, callback →1, reveal end →0, leaderboards shown. Manual: reveal end →0
    /// without showing, then click →1, success →0 shows it.
    /// </summary>
    private int waitingForGoToLeaderboards = 0;
    /// <summary>
    /// Blocks a second click from starting another submission while one is pending.
    /// </summary>
    private bool isSubmitting = false;

    private RunResults lastRunResults;

    private string Localize(string key) => Singleton<LocalizationManager>.Instance.Get(key);

    private void SetupNavigation()
    {
        var buttons = new Button[]
        {
            SubmitScoreButton,
            ToLeaderboardsButton,
            BackButton,
        }.Where(b => b.gameObject.activeSelf).ToArray();

        UIUtils.VerticalNavigation(buttons, true);
    }

    private void EnableGoToLeaderboards()
    {
        // Captured in a local so the listener keeps this run's leaderboard.
        var id = lastRunResults.LeaderboardID;

        SubmitScoreButton.gameObject.SetActive(false);
        ToLeaderboardsButton.gameObject.SetActive(true);
        // Cleared first so enabling it again does not stack listeners.
        ToLeaderboardsButton.onClick.RemoveAllListeners();
        ToLeaderboardsButton.onClick.AddListener(() => LeaderboardsPanelUI.Activate(id));
        ToLeaderboardsButton.interactable = true;

        // The submit button is about to be hidden, so focus moves to its replacement if it held
        // focus.
        if (SubmitScoreButton.gameObject == Singleton<UIManager>.Instance.CurrentSelection)
        {
            Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(ToLeaderboardsButton.gameObject);
        }

        SetupNavigation();
    }

    public IEnumerator AddDataText(string key, string value)
    {
        // Real-time wait, so lines keep appearing while the time scale is zero.
        yield return new WaitForSecondsRealtime(0.2f);
        // Appends the value and then the localized label, each coloured, one line per call.
        DataText.text += StringUtils.WithColor(value, ColorUtils.Pink) + " " + StringUtils.WithColor(Localize(key), ColorUtils.DarkPink) + "\n";
        UIUtils.UpdateCanvases(transform);
    }

    public override void Initialize(SectionsUI sectionsUI, Button sectionButton)
    {
        base.Initialize(sectionsUI, sectionButton);
        // Buttons start locked; Activate unlocks them once the reveal ends.
        SubmitScoreButton.interactable = false;
        SubmitScoreButton.onClick.AddListener(() =>
        {
            if (!isSubmitting)
                StartCoroutine(SubmitScore());
        });

        ToLeaderboardsButton.gameObject.SetActive(false);
        ToLeaderboardsButton.interactable = false;

        BackButton.interactable = false;
        BackButton.onClick.AddListener(() =>
        {
            StartCoroutine(Singleton<GameManager>.Instance.FadeThenReloadScene());
        });

        SetupNavigation();
    }

    private IEnumerator SubmitScore()
    {
        isSubmitting = true;
        SubmitScoreButton.interactable = false;
        waitingForGoToLeaderboards++;
        yield return null;

        var submitLabel = SubmitScoreButton.GetComponentInChildren<LocalizedLabel>();
        submitLabel.Initialize("run_results_submitting_score");

        Platform.Instance.PostScore(lastRunResults.LeaderboardID, lastRunResults.Score, (r) =>
        {
            // Any non-zero result code counts as failure.
            var failed = r != 0;

            isSubmitting = false;

            if (failed)
            {
                // Failure undoes this submit's counter increment, restores the label, adds an
                // error line and re-enables the button for a retry.
                waitingForGoToLeaderboards--;
                submitLabel.Initialize("run_results_submit_score");
                StartCoroutine(AddDataText("run_results_error_submitting", ""));
                SubmitScoreButton.interactable = true;
                return;
            }

            submitLabel.Initialize("run_results_submitted_score");
            // A successful submit turns auto-submit on for later runs.
            Singleton<Settings>.Instance.AutomaticallySubmitScore.Value = true;

            waitingForGoToLeaderboards--;
            if (waitingForGoToLeaderboards <= 0)
            {
                EnableGoToLeaderboards();
            }

            GetComponentInParent<ResultSectionsUI>().EnableCancel();
        });
    }

    public IEnumerator Activate(RunResults runResults)
    {
        lastRunResults = runResults;

        DataText.text = null;
        ScoreText.text = "0";

        SubmitScoreButton.interactable = false;
        BackButton.interactable = false;

        // Reset to 1 to stand for the reveal in progress.
        waitingForGoToLeaderboards = 1;
        LeaderboardsPanelUI.LeaderboardId = runResults.LeaderboardID;
        ResultText.Initialize(runResults.Success ? "run_results_success" : "run_results_fail");

        if (Singleton<Settings>.Instance.AutomaticallySubmitScore.Value)
        {
            // Waits only until PostScore has been called; its callback may arrive later while the
            // reveal continues.
            yield return SubmitScore();
        }

        yield return AddDataText("difficulty", Localize(runResults.Difficulty.LocalizationKey));
        // The reached level appears only for failed runs, as the section name, a dash and the
        // depth.
        if (!runResults.Success && runResults.Level != null && runResults.Level.Section != null)
        {
            yield return AddDataText("run_results_level", $"{runResults.Level.Section.Name}-{runResults.Level.Depth}");
        }

        Activate();

        yield return CoroutineUtils.DurationUpdate(2, (t) =>
        {
            // t/2 maps a t of 0 to 2 onto 0 to 1. Example: score 1000 at t = 1 gives SmoothStep(0,
            // 1000, 0.5) = 500.
            ScoreText.text = $"{Mathf.RoundToInt(Mathf.SmoothStep(0, runResults.Score, t / 2))}";
            return false;
        }, true);

        yield return AddDataText("run_results_time", $"{runResults.Time}");

        yield return AddDataText("run_results_currency_collected", $"{runResults.CurrencyCollected}");

        yield return AddDataText("run_results_currency_spent", $"{runResults.CurrencySpent}");

        yield return AddDataText("run_results_enemies_killed", $"{runResults.EnemiesKilled}");

        yield return AddDataText("run_results_damage_done", $"{runResults.DamageDone}");

        yield return AddDataText("run_results_damage_taken", $"{runResults.DamageTaken}");

        // Manual submit is offered only when auto-submit is off; a failed auto-submit re-enables
        // the button itself.
        if (!Singleton<Settings>.Instance.AutomaticallySubmitScore.Value)
        {
            SubmitScoreButton.interactable = true;
        }

        BackButton.interactable = true;

        waitingForGoToLeaderboards--;
        // In the manual case the submit callback shows the leaderboards button instead.
        if (Singleton<Settings>.Instance.AutomaticallySubmitScore.Value && waitingForGoToLeaderboards <= 0)
        {
            EnableGoToLeaderboards();
        }

        // The coroutine never completes, so anything yielding on it keeps waiting.
        while (true)
        {
            yield return null;
        }
    }
}
