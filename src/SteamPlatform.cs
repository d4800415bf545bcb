/*
 * Implements the platform services on Steam: Initialize creates a SteamManager object, files live
 * in a Data folder relative to the working directory, and achievements are set and stored through
 * SteamUserStats. Score posting and leaderboard reads first resolve a leaderboard handle by name
 * with GetLeaderboardHandle, then issue the upload or download through SteamCall with a two-second
 * timeout, so each request ends in the caller's callback, with -1 or null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

[CreateAssetMenu(fileName = "SteamPlatform")]
public class SteamPlatform : Platform
{
    public override void Initialize()
    {
        base.Initialize();
        var go = new GameObject("SteamManager");
        go.AddComponent<SteamManager>();
    }

    public override string GetDisplayName()
    {
        return SteamFriends.GetPersonaName();
    }

    public override string ReadFile(string name)
    {
        var filePath = "Data/" + name;
        // A missing file reads as an empty string, matching the base default.
        if (!File.Exists(filePath))
        {
            return "";
        }
        return File.ReadAllText(filePath);
    }

    public override void NativeWriteFile(string name, string contents)
    {
        var filePath = "Data/" + name;

        // The folder is created on first write, and the file is then overwritten whole.
        if (!Directory.Exists("Data"))
        {
            Directory.CreateDirectory("Data");
        }
        File.WriteAllText(filePath, contents);
    }

    public override void PostScore(string leaderboardId, int score, Action<int> callback)
    {
        GetLeaderboardHandle(leaderboardId, (handle) =>
        {
            if (handle == null)
            {
                Debug.LogError("Couldn't get leaderboard handle in PostScore: (" + leaderboardId + ")");
                callback(-1);
                return;
            }

            // KeepBest keeps the user's better score, which for this descending board is the
            // higher one.
            SteamCall<LeaderboardScoreUploaded_t>.Call(SteamUserStats.UploadLeaderboardScore(handle.Value, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0),
                (LeaderboardScoreUploaded_t result, bool ioError) =>
                {
                    Debug.Log("ScoreSubmitted " + leaderboardId + ": " + result.m_bSuccess + " : " + ioError);
                    // Reports 0 on success and -1 on I/O error, timeout or rejected upload.
                    callback(!ioError && result.m_bSuccess == 1 ? 0 : -1);
                }, 2.0f);
        });
    }

    public override void GetLeaderboardEntries(string leaderboardId, Action<List<LeaderboardEntry>> callback, uint count = 10, bool aroundSelf = false, bool onlyFriends = false)
    {
        GetLeaderboardHandle(leaderboardId, (handle) =>
        {
            if (handle == null)
            {
                Debug.LogError("Couldn't get leaderboard handle in GetLeaderboardEntries: (" + leaderboardId + ")");
                callback(null);
                return;
            }

            ELeaderboardDataRequest relativeCode;

            // Friends wins over aroundSelf when both are set.
            if (onlyFriends)
            {
                relativeCode = ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
            }
            else if (aroundSelf)
            {
                relativeCode = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
            }
            else
            {
                relativeCode = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
            }

            // Rows 0 to count are requested; for the around-user request Steam reads this range as
            // offsets from the local user's entry.
            LoadEntries(handle.Value, relativeCode, 0, (int)count, callback);
        });
    }

    private void GetLeaderboardHandle(string name, Action<SteamLeaderboard_t?> callback)
    {
        // Creates the board if it does not exist yet, sorted descending with numeric display.
        var findCall = SteamUserStats.FindOrCreateLeaderboard(name, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);

        SteamCall<LeaderboardFindResult_t>.Call(findCall,
            (LeaderboardFindResult_t result, bool ioError) =>
            {
                Debug.Log("OnLeaderBoardFound (" + name + "): " + result.m_bLeaderboardFound + " : " + result.m_hSteamLeaderboard + " : " + ioError);
                // The handle is passed back as null on I/O error, timeout or an unfound board, so
                // callers only test for null.
                if (ioError)
                {
                    Debug.LogError("IO Failure for FindLeaderboard");
                    callback(null);
                }
                else
                {
                    if (result.m_bLeaderboardFound != 1)
                    {
                        Debug.LogError("Error fetching leaderboard handle");
                        callback(null);
                    }
                    else
                    {
                        callback(result.m_hSteamLeaderboard);
                    }
                }
            }, 2.0f);
    }

    private void LoadEntries(SteamLeaderboard_t handle, ELeaderboardDataRequest type, int start, int end, Action<List<LeaderboardEntry>> callback)
    {
        SteamCall<LeaderboardScoresDownloaded_t>.Call(SteamUserStats.DownloadLeaderboardEntries(handle, type, start, end),
            (LeaderboardScoresDownloaded_t result, bool ioError) =>
            {
                if (ioError)
                {
                    callback(null);
                    return;
                }

                // The local name is read once and reused for every row.
                var localUserName = SteamFriends.GetPersonaName();
                var leaderboardEntries = new List<LeaderboardEntry>();

                for (int i = 0; i < result.m_cEntryCount; i++)
                {
                    // No extra details are requested, hence the empty array and zero count.
                    SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out LeaderboardEntry_t leaderboardEntry, new int[0], 0);
                    var displayName = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);

                    // LocalUser is set by comparing persona names rather than Steam IDs.
                    leaderboardEntries.Add(new LeaderboardEntry()
                    {
                        GlobalRank = leaderboardEntry.m_nGlobalRank,
                        DisplayName = displayName,
                        Score = leaderboardEntry.m_nScore,
                        LocalUser = localUserName == displayName
                    });
                }

                callback(leaderboardEntries);
            }, 2.0f);
    }

    public override void UnlockAchievement(string id)
    {
        base.UnlockAchievement(id);

        // SetAchievement marks it locally, and StoreStats uploads the change.
        SteamUserStats.SetAchievement(id);
        SteamUserStats.StoreStats();
    }
}
