// Stand-in for Steamworks.NET: SteamAPI, call handles and CallResult<T>. One local user, no Steam client:
// every async call's result is queued and handed out by the next SteamAPI.RunCallbacks(). No networking, no
// callbacks other than call results. HostHoldCallResults is not Steam API: while set, results stay queued
// (a call that gets no answer).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init()
        {
            var s = SteamState.I;
            s.initialized = true;
            s.localName = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME") is { Length: > 0 } n ? n : "Player";
            // Always returns true, whereas the real SteamAPI.Init returns false when no Steam
            // client is running.
            return true;
        }

        public static bool HostHoldCallResults { get => SteamState.I.holdResults; set => SteamState.I.holdResults = value; }

        public static void RunCallbacks()
        {
            var s = SteamState.I;
            if (s.holdResults) return;
            var due = new List<KeyValuePair<ulong, object>>(s.results);
            foreach (var r in due) {
                if (!s.listeners.TryGetValue(r.Key, out var deliver)) continue;
                s.results.Remove(r);
                s.listeners.Remove(r.Key);
                deliver(r.Value);
            }
        }

        public static void Shutdown()
        {
            var s = SteamState.I;
            s.initialized = false;
            s.results.Clear();
            s.listeners.Clear();
        }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public override string ToString() => m_SteamAPICall.ToString();
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        APIDispatchDelegate func;

        public static CallResult<T> Create(APIDispatchDelegate func) => new CallResult<T> { func = func };

        /// <summary>
        /// The handler always receives false for bIOFailure. A second Set on the same CallResult
        /// leaves the earlier call's handler registered, while Steamworks.NET unregisters the
        /// earlier call first.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall) => SteamState.I.listeners[hAPICall.m_SteamAPICall] = r => func((T)r, false);
    }

    // Everything Steam keeps for the process; dropped on Host.Reset.
    internal sealed class SteamState
    {
        static SteamState() => Host.Resetting += () => I = new SteamState();
        public static SteamState I { get; private set; } = new SteamState();

        public bool initialized;
        public bool holdResults;
        public string localName = "";
        public const ulong LocalUser = 76561197960265729;
        ulong nextId = 1;
        public readonly List<KeyValuePair<ulong, object>> results = new();
        public readonly Dictionary<ulong, Action<object>> listeners = new();
        public readonly Dictionary<ulong, (string name, bool friend)> users = new();
        public readonly Dictionary<string, ulong> boardIds = new();
        public readonly Dictionary<ulong, List<(ulong user, int score)>> boards = new();
        public readonly Dictionary<ulong, LeaderboardEntry_t[]> downloads = new();
        public readonly HashSet<string> achievements = new();

        public ulong NewId() => nextId++;

        public void RequireInit()
        {
            if (!initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }

        public SteamAPICall_t Queue(object result)
        {
            var call = new SteamAPICall_t { m_SteamAPICall = NewId() };
            results.Add(new KeyValuePair<ulong, object>(call.m_SteamAPICall, result));
            return call;
        }
    }
}
