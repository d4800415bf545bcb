// Stand-in for Steamworks.NET: SteamUserStats leaderboards and achievements, kept in memory for the process.
// Boards sort by score descending (the only sort the game asks for); results come through call results.
// HostAddEntry is not Steam API: it lets the host put other players' scores on a board.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodDescending = 2 }
    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1 }
    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }
    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public override string ToString() => m_SteamLeaderboard.ToString();
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public override string ToString() => m_SteamLeaderboardEntries.ToString();
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    public static class SteamUserStats
    {
        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            SteamState.I.RequireInit();
            // The sort and display arguments are ignored, and the result always reports the board
            // as found, creating it on first use as the real call does.
            return SteamState.I.Queue(new LeaderboardFindResult_t { m_hSteamLeaderboard = Board(pchLeaderboardName), m_bLeaderboardFound = 1 });
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var s = SteamState.I;
            s.RequireInit();
            bool ok = s.boards.ContainsKey(hSteamLeaderboard.m_SteamLeaderboard);
            // The upload method and score details are ignored, and every upload keeps the user's
            // best score. The result carries only the success flag, where Steam also reports the
            // new rank and whether the score changed.
            if (ok) Post(hSteamLeaderboard.m_SteamLeaderboard, SteamState.LocalUser, nScore);
            return s.Queue(new LeaderboardScoreUploaded_t { m_bSuccess = (byte)(ok ? 1 : 0) });
        }

        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            var s = SteamState.I;
            s.RequireInit();
            s.boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out var board);
            var ranked = (board ?? new()).OrderByDescending(e => e.score)
                .Select((e, i) => new LeaderboardEntry_t { m_steamIDUser = new CSteamID(e.user), m_nGlobalRank = i + 1, m_nScore = e.score })
                .ToList();
            IEnumerable<LeaderboardEntry_t> rows;
            switch (eLeaderboardDataRequest) {
                case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                    rows = ranked.Where(e => e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd);
                    break;
                case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                    int me = ranked.FindIndex(e => e.m_steamIDUser.m_SteamID == SteamState.LocalUser);
                    rows = me < 0 ? Enumerable.Empty<LeaderboardEntry_t>()
                        : ranked.Where((e, i) => i >= me + nRangeStart && i <= me + nRangeEnd);
                    break;
                default:
                    rows = ranked.Where(e => e.m_steamIDUser.m_SteamID == SteamState.LocalUser || s.users[e.m_steamIDUser.m_SteamID].friend);
                    break;
            }
            var entries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = s.NewId() };
            s.downloads[entries.m_SteamLeaderboardEntries] = rows.ToArray();
            return s.Queue(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboardEntries = entries, m_cEntryCount = s.downloads[entries.m_SteamLeaderboardEntries].Length });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            SteamState.I.RequireInit();
            pLeaderboardEntry = default;
            if (!SteamState.I.downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var rows) || index < 0 || index >= rows.Length) return false;
            // pDetails is never filled here, while Steam copies up to cDetailsMax score details
            // into it.
            pLeaderboardEntry = rows[index];
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            SteamState.I.RequireInit();
            // Any name is accepted, whereas Steam returns false for an achievement not defined for
            // the app.
            SteamState.I.achievements.Add(pchName);
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamState.I.RequireInit();
            pbAchieved = SteamState.I.achievements.Contains(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            SteamState.I.RequireInit();
            // Nothing is sent: unlike Steam, no stats are uploaded and no stored callback follows.
            return true;
        }

        // Host call: another player's upload (keep-best) to the named board; the board is created if missing.
        public static void HostAddEntry(string leaderboard, string personaName, int score, bool friend)
        {
            var s = SteamState.I;
            ulong user = s.users.FirstOrDefault(u => u.Value.name == personaName).Key;
            if (user == 0) user = SteamState.LocalUser + s.NewId();
            s.users[user] = (personaName, friend);
            Post(Board(leaderboard).m_SteamLeaderboard, user, score);
        }

        static SteamLeaderboard_t Board(string name)
        {
            var s = SteamState.I;
            if (!s.boardIds.TryGetValue(name, out ulong id)) {
                s.boardIds[name] = id = s.NewId();
                s.boards[id] = new();
            }
            return new SteamLeaderboard_t { m_SteamLeaderboard = id };
        }

        static void Post(ulong board, ulong user, int score)
        {
            var entries = SteamState.I.boards[board];
            int i = entries.FindIndex(e => e.user == user);
            if (i < 0) entries.Add((user, score));
            else if (score > entries[i].score) entries[i] = (user, score);
        }
    }
}
