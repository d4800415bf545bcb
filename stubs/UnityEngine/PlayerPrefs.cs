// Stand-in for UnityEngine.PlayerPrefs: string values kept in memory for the process (nothing on disk),
// cleared by Host.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new();

        static PlayerPrefs() => Host.Resetting += values.Clear;

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static string GetString(string key) => values.TryGetValue(key, out string v) ? v : "";

        public static void SetString(string key, string value) => values[key] = value;
    }
}
