/*
 * Standalone leaderboard screen. Show fills a dropdown with one option per game mode and
 * difficulty and loads the chosen board. Each reload clears the list, asks Platform for entries
 * and rebuilds the rows when the callback returns. When the local user's row is present, a
 * coroutine scrolls it into view once layout has settled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : UIContext
{
	public Button ReloadButton;
	public Button ExitButton;
	public TextMeshProUGUI ErrorText;
	public TextMeshProUGUI LoadingText;
	public Transform EntriesRoot;
	public ScrollRect ScrollRect;
	public LeaderboardEntryUI LeaderboardEntryUIPrefab;
	public TMP_Dropdown Dropdown;

	public string LeaderboardId = "beta";

	CanvasGroup canvasGroup;

	void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();

		ReloadButton.onClick.AddListener(OnReloadClick);
		ExitButton.onClick.AddListener(OnExitClick);
	}

	void Update()
	{
		ForceChildSelected();
		UpdateFade(5);
		HideOnBack();
	}

	public void Show(string leaderboardId)
	{
		Show();
		LeaderboardId = leaderboardId;
		OnReloadClick();

		Dropdown.ClearOptions();
		List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

		// Ids are all normal_ boards followed by all survival_ boards. With difficulties Easy and
		// Hard the list is normal_easy, normal_hard, survival_easy, survival_hard, so dropdown
		// index 2 means survival_easy. Labels come from leaderboard_<id> keys.
		List<string> leaderboardIds = new List<string>();

		foreach (DifficultySetting difficulty in GameManager.Instance.Difficulties)
			leaderboardIds.Add("normal_" + difficulty.name.ToLower());

		foreach (DifficultySetting difficulty in GameManager.Instance.Difficulties)
			leaderboardIds.Add("survival_" + difficulty.name.ToLower());

		foreach (string id in leaderboardIds)
			options.Add(new TMP_Dropdown.OptionData(LocalizationManager.Instance.Get($"leaderboard_{id}")));

		Dropdown.AddOptions(options);
		int selected = leaderboardIds.IndexOf(leaderboardId);
		Dropdown.SetValueWithoutNotify(selected);

		// Clearing first keeps handlers from earlier Show calls from piling up, and the new
		// handler captures this call's id list.
		Dropdown.onValueChanged.RemoveAllListeners();
		Dropdown.onValueChanged.AddListener((index) =>
		{
			LeaderboardId = leaderboardIds[index];
			OnReloadClick();
		});
	}

	void OnReloadClick()
	{
		LoadingText.gameObject.SetActive(true);
		ErrorText.gameObject.SetActive(false);
		EntriesRoot.DestroyChildren();
		Platform.Instance.GetLeaderboardEntries(LeaderboardId, OnGotLeaderboardEntries);
	}

	void OnExitClick()
	{
		Hide();
	}

	void OnGotLeaderboardEntries(List<LeaderboardEntry> entries)
	{
		LoadingText.gameObject.SetActive(false);

		// A null list is treated as a failed request, while an empty list still shows an empty
		// board.
		if (entries == null)
		{
			ErrorText.text = "Error loading leaderboard";
			ErrorText.gameObject.SetActive(true);
			ErrorText.enabled = true;
			EntriesRoot.gameObject.SetActive(false);
			return;
		}

		ErrorText.enabled = false;
		EntriesRoot.gameObject.SetActive(true);
		EntriesRoot.DestroyChildren();

		LeaderboardEntryUI selfEntryUI = null;
		foreach (LeaderboardEntry entry in entries)
		{
			LeaderboardEntryUI entryUI = Instantiate(LeaderboardEntryUIPrefab, Vector3.zero, Quaternion.identity, EntriesRoot);
			entryUI.Initialize(entry);

			if (entry.LocalUser)
				selfEntryUI = entryUI;
		}

		if (selfEntryUI)
		{
			StartCoroutine(ScrollToEntry(selfEntryUI));
		}
	}

	IEnumerator ScrollToEntry(LeaderboardEntryUI entryUI)
	{
		// Two frames with a forced canvas update in between let layout place the new rows before
		// the child's position is read.
		yield return null;
		Canvas.ForceUpdateCanvases();
		yield return null;

		ScrollRect.content.localPosition = GetSnapToPositionToBringChildIntoView(ScrollRect, entryUI.GetComponent<RectTransform>());
	}

	Vector2 GetSnapToPositionToBringChildIntoView(ScrollRect instance, RectTransform child)
	{
		Canvas.ForceUpdateCanvases();

		// Content moves to the negated sum of the viewport and child local positions. Viewport
		// (10, -20) with child (0, -300) gives (-10, 320).
		Vector2 viewportLocalPosition = instance.viewport.localPosition;
		Vector2 childLocalPosition = child.localPosition;
		return new Vector2(
			0 - (viewportLocalPosition.x + childLocalPosition.x),
			0 - (viewportLocalPosition.y + childLocalPosition.y)
		);
	}
}
