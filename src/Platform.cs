/*
 * Defines the leaderboard row type and the base platform services (display name, system language,
 * file reads and writes, scores, leaderboards and achievements) with fallback defaults that a
 * subclass overrides. File writes are debounced: WriteFile only records the contents, Update
 * writes files left untouched for a second, and FlushWrites, called by Shutdown, writes whatever
 * is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeaderboardEntry
{
    public int GlobalRank;
    public string DisplayName;
    public int Score;
    public bool LocalUser;

    public override string ToString()
    {
        var localsuffix = LocalUser ? "self" : "";
        // A local entry prints as '3. Name - 120 - self'; others end with ' - '.
        return $"{GlobalRank}. {DisplayName} - {Score} - {localsuffix}";
    }
}

public class Platform : ScriptableObject
{
    /// <summary>
    /// Maps each filename to its latest pending contents and the unscaled time they were queued.
    /// </summary>
    Dictionary<string, (string contents, float saveTime)> debounceFileWriteLookup = new Dictionary<string, (string, float)>();
    private Dictionary<SystemLanguage, Language> systemLanguageToLanguage = new Dictionary<SystemLanguage, Language>()
    {
        { SystemLanguage.English, Language.English },
        { SystemLanguage.Dutch, Language.Dutch },
        { SystemLanguage.French, Language.French },
        { SystemLanguage.German, Language.German },
        { SystemLanguage.Japanese, Language.Japanese },
        { SystemLanguage.Korean, Language.Korean },
        { SystemLanguage.Spanish, Language.Spanish },
        { SystemLanguage.ChineseSimplified, Language.SimplifiedChinese },
        { SystemLanguage.ChineseTraditional, Language.TraditionalChinese },
        { SystemLanguage.Portuguese, Language.Portuguese },
    };

    /// <summary>
    /// Resolves to whichever platform PlatformManager selected.
    /// </summary>
    public static Platform Instance => PlatformManager.Instance.Platform;

    public virtual void Initialize()
    {
    }

    public virtual void Shutdown()
    {
        FlushWrites();
    }

    public virtual string GetDisplayName()
    {
        return "Not implemented";
    }

    /// <summary>
    /// Unmapped system languages fall back to English.
    /// </summary>
    public virtual Language GetSystemLanguage()
    {
        if (systemLanguageToLanguage.ContainsKey(Application.systemLanguage))
        {
            return systemLanguageToLanguage[Application.systemLanguage];
        }

        return Language.English;
    }

    public virtual string ReadFile(string name)
    {
        return "";
    }

    public virtual void NativeWriteFile(string name, string contents)
    {
    }

    public void WriteFile(string filename, string contents)
    {
        // A later write to the same file replaces the pending contents and restarts the one-second
        // wait: writes at 3.0 s and 3.5 s produce a single write of the second at 4.5 s or later.
        debounceFileWriteLookup[filename] = (contents, Time.unscaledTime);
    }

    public virtual void PostScore(string leaderboardId, int score, Action<int> callback)
    {
        // The base reports failure right away with -1.
        callback(-1);
    }

    public virtual void GetLeaderboardEntries(string leaderboardId, Action<List<LeaderboardEntry>> callback, uint count = 10, bool aroundSelf = false, bool onlyFriends = false)
    {
        callback(null);
    }

    public virtual void Update()
    {
        // Keys are copied because entries are removed while looping.
        foreach (var fileName in debounceFileWriteLookup.Keys.ToArray())
        {
            var itemBeingWritten = debounceFileWriteLookup[fileName];
            if (Time.unscaledTime >= itemBeingWritten.saveTime + 1f)
            {
                Debug.Log("Actually saving " + fileName + "\n" + itemBeingWritten.contents);
                NativeWriteFile(fileName, itemBeingWritten.contents);
                debounceFileWriteLookup.Remove(fileName);
            }
        }
    }

    public void FlushWrites()
    {
        foreach (var fileName in debounceFileWriteLookup.Keys.ToArray())
        {
            NativeWriteFile(fileName, debounceFileWriteLookup[fileName].contents);
            debounceFileWriteLookup.Remove(fileName);
        }
    }

    public virtual void UnlockAchievement(string id)
    {
    }
}
