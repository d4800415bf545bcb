/*
 * Offers static Steam leaderboard helpers alongside SteamPlatform: a display name with a
 * not-logged-in guard, score posting that reports success as a bool, and a global leaderboard read
 * of rows 0 to 999. Each request first resolves the board handle by name, then runs through
 * SteamCall with a two-second timeout, and failures reach the callback as false or null.
 */
using System;
using UnityEngine;
using Steamworks;
using System.Collections.Generic;

public static class SteamPlatform2
{
    public static string GetDisplayName()
    {
        // Without an initialized SteamManager the Steam API is not called, and a placeholder name
        // is returned.
        if (SteamManager.Initialized)
        {
            return SteamFriends.GetPersonaName();
        }

        return "Not logged in";
    }

    public static void PostScore(string leaderboardId, int score, Action<bool> callback)
    {
        GetLeaderboardHandle(leaderboardId, (handle) =>
        {
            if (handle == null)
            {
                Debug.LogError("Couldn't get leaderboard handle in PostScore: (" + leaderboardId + ")");
                callback(false);
                return;
            }

            // The upload keeps the better of the stored and new score.
            SteamCall<LeaderboardScoreUploaded_t>.Call(SteamUserStats.UploadLeaderboardScore(handle.Value, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0),
                (LeaderboardScoreUploaded_t result, bool ioError) =>
            {
                Debug.Log("ScoreSubmitted " + leaderboardId + ": " + result.m_bSuccess + " : " + ioError);
                // True only when there was no I/O error or timeout and Steam accepted the upload.
                callback(!ioError && result.m_bSuccess == 1);
            }, 2.0f);
        });
    }

    public static void GetLeaderboardHandle(string name, Action<SteamLeaderboard_t?> callback)
    {
        // Uses the same descending, numeric board settings as SteamPlatform, so a board created by
        // either path has the same sort and display.
        var findCall = SteamUserStats.FindOrCreateLeaderboard(name, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);

        SteamCall<LeaderboardFindResult_t>.Call(findCall,
            (LeaderboardFindResult_t result, bool ioError) =>
        {
            Debug.Log("OnLeaderBoardFound (" + name + "): " + result.m_bLeaderboardFound + " : " + result.m_hSteamLeaderboard + " : " + ioError);
            // Timeouts arrive here as ioError too, giving a null handle.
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

    public static void GetLeaderboardEntries(string leaderboardId, Action<List<LeaderboardEntry>> callback)
    {
        GetLeaderboardHandle(leaderboardId, (handle) =>
        {
            if (handle == null)
            {
                Debug.LogError("Couldn't get leaderboard handle in GetLeaderboardEntries: (" + leaderboardId + ")");
                callback(null);
                return;
            }

            // Always asks for global rows 0 through 999, with no count parameter.
            LoadEntries(handle.Value, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 999, callback);
        });
    }

    private static void LoadEntries(SteamLeaderboard_t handle, ELeaderboardDataRequest type, int start, int end, Action<List<LeaderboardEntry>> callback)
    {
        SteamCall<LeaderboardScoresDownloaded_t>.Call(SteamUserStats.DownloadLeaderboardEntries(handle, type, start, end),
        (LeaderboardScoresDownloaded_t result, bool ioError) =>
        {
            if (ioError)
            {
                callback(null);
                return;
            }

            // Read once so every row compares against the same local name.
            var localUserName = SteamFriends.GetPersonaName();
            var leaderboardEntries = new List<LeaderboardEntry>();

            // m_cEntryCount may be below the requested range when the board has fewer entries.
            for (int i = 0; i < result.m_cEntryCount; i++)
            {
                // The empty array and zero length request no per-entry details.
                SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out LeaderboardEntry_t leaderboardEntry, new int[0], 0);
                var displayName = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);

                // An entry counts as local when its persona name matches the user's.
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
}
