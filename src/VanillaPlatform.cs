/*
 * Stores files in PlayerPrefs under a vanilla_settings_ key prefix and answers leaderboard
 * requests with one fixed list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "VanillaPlatform")]
public class VanillaPlatform : Platform {
	public override void GetLeaderboardEntries(string leaderboardId, Action<List<LeaderboardEntry>> callback, uint count = 10, bool aroundSelf = false, bool onlyFriends = false) {
		List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
		// The list does not depend on the arguments. Its 300 entries have ranks 0 to 299 and
		// scores 1000 down to 402, and the last entry is the local user.
		for (int i = 0; i < 300; i++) {
			entries.Add(new LeaderboardEntry {
				GlobalRank = i,
				DisplayName = $"Name{i}",
				Score = 1000 - i * 2,
				LocalUser = i == 299
			});
		}
		callback(entries);
	}

	public override string ReadFile(string name) {
		return PlayerPrefs.GetString("vanilla_settings_" + name);
	}

	public override void NativeWriteFile(string name, string contents) {
		PlayerPrefs.SetString("vanilla_settings_" + name, contents);
	}
}
