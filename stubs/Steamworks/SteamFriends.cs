// Stand-in for Steamworks.NET: CSteamID and SteamFriends persona names (the local user's from
// STEAM_PERSONA_NAME, others' from SteamUserStats.HostAddEntry). No friend list calls.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) => m_SteamID = id;
        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamState.I.RequireInit();
            return SteamState.I.localName;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            var s = SteamState.I;
            s.RequireInit();
            if (steamIDFriend.m_SteamID == SteamState.LocalUser) return s.localName;
            return s.users.TryGetValue(steamIDFriend.m_SteamID, out var u) ? u.name : "[unknown]";
        }
    }
}
