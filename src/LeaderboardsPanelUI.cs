/*
 * Leaderboard section panel. On activation it builds the board dropdown, syncs the friends and top
 * toggles with Settings and requests entries from Platform. The toggles only write Settings, and
 * the reload comes back through the settings' Modified events, which are subscribed in Activate
 * and removed in Deactivate. Results replace the listed rows, and when the local user is among
 * them the scroll view is positioned near that row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsPanelUI : BaseSectionPanelUI
{
	public TMP_Dropdown Dropdown;
	public Toggle FriendsToggle;
	public Toggle TopToggle;
	public GameObject LoadingMessage;
	public GameObject ErrorMessage;
	public Transform EntriesRoot;
	public LeaderboardEntryUI LeaderboardEntryPrefab;
	public ScrollRect ScrollRect;

	public string LeaderboardId { get; set; }

	/// <summary>
	/// Toggle handlers only store the value; reloading happens in the Modified handlers.
	/// </summary>
	void OnTopChanged(bool showTop)
	{
		Settings.Instance.LeaderboardTop.Value = showTop;
	}

	void OnFriendsChanged(bool onlyFriends)
	{
		Settings.Instance.LeaderboardFriends.Value = onlyFriends;
	}

	void OnLeaderboardFriendsModified(bool value)
	{
		OnReloadClick();
	}

	void OnLeaderboardTopModified(bool value)
	{
		OnReloadClick();
	}

	public void Activate(string leaderboardId)
	{
		LeaderboardId = leaderboardId;
		Activate();
	}

	void UpdateDropdownOptions()
	{
		Dropdown.ClearOptions();
		List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

		List<string> leaderboardIds = new List<string>();

		foreach (DifficultySetting difficulty in GameManager.Instance.Difficulties)
			leaderboardIds.Add("normal_" + difficulty.name.ToLower());

		foreach (DifficultySetting difficulty in GameManager.Instance.Difficulties)
			leaderboardIds.Add("survival_" + difficulty.name.ToLower());

		foreach (string leaderboardId in leaderboardIds)
			options.Add(new TMP_Dropdown.OptionData(LocalizationManager.Instance.Get($"leaderboard_{leaderboardId}")));

		Dropdown.AddOptions(options);
		// With no id set yet, the panel falls back to normal_easy before looking up the dropdown
		// index.
		if (string.IsNullOrEmpty(LeaderboardId))
			LeaderboardId = "normal_easy";
		int selected = leaderboardIds.IndexOf(LeaderboardId);
		Dropdown.SetValueWithoutNotify(selected);

		Dropdown.onValueChanged.RemoveAllListeners();
		Dropdown.onValueChanged.AddListener(index =>
		{
			LeaderboardId = leaderboardIds[index];
			OnReloadClick();
		});
	}

	public override void Activate()
	{
		base.Activate();

		UpdateDropdownOptions();

		Settings.Instance.LeaderboardFriends.Modified += OnLeaderboardFriendsModified;
		Settings.Instance.LeaderboardTop.Modified += OnLeaderboardTopModified;

		// Toggles are set without notify, so syncing them from Settings does not write the same
		// value straight back.
		FriendsToggle.SetIsOnWithoutNotify(Settings.Instance.LeaderboardFriends.Value);
		TopToggle.SetIsOnWithoutNotify(Settings.Instance.LeaderboardTop.Value);
		FriendsToggle.onValueChanged.AddListener(OnFriendsChanged);
		TopToggle.onValueChanged.AddListener(OnTopChanged);
		OnReloadClick();
	}

	public override void Deactivate()
	{
		Settings.Instance.LeaderboardFriends.Modified -= OnLeaderboardFriendsModified;
		Settings.Instance.LeaderboardTop.Modified -= OnLeaderboardTopModified;
		TopToggle.onValueChanged.RemoveListener(OnTopChanged);
		FriendsToggle.onValueChanged.RemoveListener(OnFriendsChanged);

		base.Deactivate();
	}

	void OnReloadClick()
	{
		foreach (LeaderboardEntryUI entry in EntriesRoot.GetComponentsInChildren<LeaderboardEntryUI>())
		{
			Destroy(entry.gameObject);
		}

		LoadingMessage.SetActive(true);
		ErrorMessage.SetActive(false);
		// Requests 10 entries. The fourth argument is the inverse of the top setting and the fifth
		// is the friends setting.
		Platform.Instance.GetLeaderboardEntries(LeaderboardId, OnGotLeaderboardEntries, 10, !Settings.Instance.LeaderboardTop.Value, Settings.Instance.LeaderboardFriends.Value);
	}

	void OnGotLeaderboardEntries(List<LeaderboardEntry> entries)
	{
		if (transform == null)
			return;

		LoadingMessage.SetActive(false);

		if (entries == null)
		{
			ErrorMessage.SetActive(true);
			return;
		}

		ErrorMessage.SetActive(false);
		// All children are cleared again so only this result's rows remain.
		EntriesRoot.DestroyChildren();

		LeaderboardEntryUI selfEntryUI = null;
		foreach (LeaderboardEntry entry in entries)
		{
			LeaderboardEntryUI entryUI = Instantiate(LeaderboardEntryPrefab, EntriesRoot);
			entryUI.Initialize(entry);

			if (entry.LocalUser)
				selfEntryUI = entryUI;
		}

		// Bottom is the default scroll position. Canvases are then updated so the corners read
		// below reflect the new rows.
		ScrollRect.normalizedPosition = Vector2.zero;

		UIUtils.UpdateCanvases(transform);

		if (selfEntryUI != null)
		{
			Vector3[] rootCorners = new Vector3[4];
			EntriesRoot.GetComponent<RectTransform>().GetWorldCorners(rootCorners);
			Vector3[] entryCorners = new Vector3[4];
			selfEntryUI.GetComponent<RectTransform>().GetWorldCorners(entryCorners);
			Vector3[] viewportCorners = new Vector3[4];
			ScrollRect.GetComponent<RectTransform>().GetWorldCorners(viewportCorners);
			// Normalized y 0 is the bottom of the scroll range. The height of the row's bottom
			// edge above the content's bottom is divided by the content height less half the
			// viewport. Content 1000 tall, viewport 400 and row 300 up give 300 / 800 = 0.375.
			float viewportHeight = Mathf.Abs(viewportCorners[0].y - viewportCorners[1].y);
			float rootHeight = Mathf.Abs(rootCorners[0].y - rootCorners[1].y) - viewportHeight / 2;
			float selfDistanceToRoot = entryCorners[0].y - rootCorners[0].y;

			ScrollRect.normalizedPosition = new Vector2(0, selfDistanceToRoot / rootHeight);
		}
	}
}
