/*
 * Backs the platform layer with PlayerPrefs storage under an nx_ key prefix and a throttled
 * leaderboard queue. GetLeaderboardEntries only enqueues requests. A coroutine started in
 * Initialize serves the newest request per pass, answers older ones with null, and spaces requests
 * out. Entries come from GetLocalLeaderboardEntries, which builds them from the request arguments
 * alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class LeaderboardRequest {
	public string leaderboardId;
	public Action<List<LeaderboardEntry>> callback;
	public uint count;
	public bool aroundSelf;
	public bool onlyFriends;
}

[CreateAssetMenu(fileName = "SwitchPlatform")]
public class SwitchPlatform : Platform {

	public override void Initialize() {
		base.Initialize();
		Screen.SetResolution(1280, 720, FullScreenMode.ExclusiveFullScreen, 60);
		// The coroutine needs a MonoBehaviour host, so a GameObject that survives scene loads is
		// created to run it.
		GameObject dummyBehaviourGameObject = new GameObject("PostScoresRoutineGameObject");
		DontDestroyOnLoad(dummyBehaviourGameObject);
		DummyBehaviour dummyBehaviour = dummyBehaviourGameObject.AddComponent<DummyBehaviour>();
		dummyBehaviour.StartCoroutine(PostScoresRoutine());
	}

	string mountName = "robes";

	public string GetFilePath(string filename) {
		return $"{mountName}:/{filename}";
	}

	public bool FileExists(string name) {
		return true;
	}

	public override string ReadFile(string name) {
		if (PlayerPrefs.HasKey("nx_" + name)) {
			return PlayerPrefs.GetString("nx_" + name);
		}
		// A missing key yields an empty JSON object, so FromJsonOverwrite in Settings keeps its
		// defaults.
		return "{}";
	}

	public override void NativeWriteFile(string name, string contents) {
		PlayerPrefs.SetString("nx_" + name, contents);
	}

	uint LeaderBoardIdToCategory(string leaderboardId) {
		switch (leaderboardId) {
			case "normal_easy":
				return 100;
			case "normal_medium":
				return 101;
			case "normal_hard":
				return 102;
			case "survival_easy":
				return 200;
			case "survival_medium":
				return 201;
			case "survival_hard":
				return 202;
			default:
				return 0;
		}
	}

	void GetLocalLeaderboardEntries(string leaderboardId, Action<List<LeaderboardEntry>> callback, uint count = 10, bool aroundSelf = false, bool onlyFriends = false) {
		List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
		// With count 10, this gives ranks 100 to 109 and scores 1060 down to 1006, and marks i 5
		// (rank 105, score 1030) as the local user. Count 0 gives an empty list.
		for (int i = 0; i < count; i++) {
			LeaderboardEntry entry = new LeaderboardEntry {
				GlobalRank = 100 + i,
				DisplayName = leaderboardId ?? "",
				Score = 1000 + ((int)count - i) * 6,
				LocalUser = i == count / 2
			};
			entries.Add(entry);
		}
		callback(entries);
	}

	List<LeaderboardRequest> requests = new List<LeaderboardRequest>();
	public override void GetLeaderboardEntries(string leaderboardId, Action<List<LeaderboardEntry>> callback, uint count = 10, bool aroundSelf = false, bool onlyFriends = false) {
		LeaderboardRequest request = new LeaderboardRequest {
			leaderboardId = leaderboardId,
			callback = callback,
			count = count,
			aroundSelf = aroundSelf,
			onlyFriends = onlyFriends
		};
		// The list is shared with PostScoresRoutine, which drains it under the same lock.
		lock (requests) {
			Debug.Log($"SwitchPlatform::GetLeaderboardEntries Add");
			requests.Add(request);
		}
	}

	IEnumerator PostScoresRoutine() {
		int requestCountInPeriod = 0;
		float currentPeriodStart = -1;
		while (true) {
			yield return new WaitForSecondsRealtime(0.25f);
			// Counting resets 60 s after the first served request. Above 10 requests in that
			// window, the routine idles in 5 s steps. Realtime waits keep this pacing independent
			// of Time.timeScale.
			if (currentPeriodStart != -1 && Time.unscaledTime - currentPeriodStart >= 60) {
				requestCountInPeriod = 0;
				currentPeriodStart = -1;
			}
			if (requestCountInPeriod > 10) {
				yield return new WaitForSecondsRealtime(5);
			}
			else if (requests.Count > 0) {
				LeaderboardRequest request;
				lock (requests) {
					requestCountInPeriod++;
					request = requests.Last();
					// Only the newest request is served. Every older pending request gets a null
					// callback, so callers must accept null.
					foreach (var otherRequest in requests) {
						if (otherRequest != request) {
							otherRequest.callback(null);
						}
					}
					requests.Clear();
				}
				if (currentPeriodStart == -1) {
					currentPeriodStart = Time.unscaledTime;
				}
				bool requesting = true;
				List<LeaderboardEntry> results = null;
				GetLocalLeaderboardEntries(request.leaderboardId, entries => {
					requesting = false;
					results = entries;
				}, request.count, request.aroundSelf, request.onlyFriends);
				while (requesting) {
					yield return null;
				}
				request.callback(results);
				yield return new WaitForSecondsRealtime(1);
			}
		}
	}
}
