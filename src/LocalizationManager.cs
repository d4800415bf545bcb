/*
 * Loads localized strings from text assets into a key-to-text dictionary for the selected
 * language, plus an English fallback, and serves lookups through Get. OnEnable subscribes to
 * language changes and builds both dictionaries, while Get builds them itself if it runs first.
 * Every non-raw lookup passes through Interpolate, which swaps bracketed button names for input
 * prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class LocalizationManager : Singleton<LocalizationManager>
{
    public TextAsset[] Sources;

    [NonSerialized]
    public bool Initialized;

    /// <summary>
    /// Holds the selected language's strings and is replaced whole on each language change.
    /// </summary>
    private Dictionary<string, string> dictionary = new Dictionary<string, string>();
    private Dictionary<string, string> fallbackDictionary = new Dictionary<string, string>();

    public Dictionary<string, string> Dictionary => dictionary;

    private void OnEnable()
    {
        Settings.Instance.Language.Modified += OnLanguageChanged;
        Initialize();
    }

    public void Initialize()
    {
        // The fallback is built first so lookups still work if the selected language's asset is
        // missing.
        fallbackDictionary = CreateDictionary("English");
        OnLanguageChanged(Settings.Instance.Language.Value);
        Initialized = true;
    }

    private Dictionary<string, string> CreateDictionary(string localizationName)
    {
        // Matches by name prefix and takes the first hit, so the order of Sources decides when
        // several names share a prefix.
        var source = Sources.Where(ta => ta.name.StartsWith(localizationName)).FirstOrDefault();

        if (source == null)
        {
            // Couldn't find that one, fallback on English
            Debug.Log("Couldn't find localization: " + localizationName);
            localizationName = "English";
            source = Sources.Where(ta => ta.name.StartsWith(localizationName)).FirstOrDefault();
            if (source == null)
                return new Dictionary<string, string>();
        }

        var retval = new Dictionary<string, string>();

        // Lines starting with '// ' are skipped, '# Key' starts a new entry, and every other line
        // joins the current value; for '# Title', 'Big', 'Game' the entry is Title => 'Big\nGame'.
        var lines = source.text.Split('\n');

        string currentKey = "";
        string currentValue = "";

        foreach (var line in lines)
        {
            var trimmed = line.Trim();

            if (trimmed.StartsWith("// "))
            {
                continue;
            }
            else if (trimmed.StartsWith("# "))
            {
                // Text before the first key is dropped here, and a repeated key overwrites the
                // earlier value.
                if (currentKey != "")
                {
                    retval[currentKey] = currentValue.TrimEnd('\r', '\n');
                }

                currentKey = trimmed.Substring(2);
                currentValue = "";
            }
            else
            {
                // The untrimmed line is kept, so indentation and any '\r' inside a multi-line
                // value stay; only the end of the value is trimmed.
                currentValue += line + "\n";
            }
        }
        // Stores the last entry, which no following key would flush.
        if (currentKey != "")
        {
            retval[currentKey] = currentValue.TrimEnd('\r', '\n');
        }

        // Parsing the first asset in Sources also makes its result the fallback dictionary.
        if (source == Sources.First())
        {
            fallbackDictionary = retval;
        }

        return retval;
    }

    private void OnLanguageChanged(Language language)
    {
        // The enum name is the asset name prefix, e.g. Language.SimplifiedChinese looks for an
        // asset starting with 'SimplifiedChinese'.
        var cleanName = language.ToString();
        dictionary = CreateDictionary(cleanName);
    }

    public string Get(string key, bool raw = false)
    {
        if (!Initialized)
        {
            Initialize();
        }

        // Raw lookups skip the fallback and interpolation and return 'MISSING!' for absent keys.
        if (raw)
        {
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else
            {
                return "MISSING!";
            }

        }
        // Lookup order is the current language, then English, then the key itself.
        var text = key;
        if (dictionary.ContainsKey(key))
        {
            text = dictionary[key];
        }
        else if (fallbackDictionary.ContainsKey(key))
        {
            text = fallbackDictionary[key];
        }

        text = Interpolate(text);

        return text;
    }

    /// <summary>
    /// Replaces "[Name]" with the button prompt for Name. Example: "Press [Jump]" becomes "Press "
    /// plus the prompt for "Jump". Brackets do not nest; a lone "]" and an unclosed "[" stay as
    /// text.
    /// </summary>
    private string Interpolate(string text)
    {
        var inBracket = false;
        var buttonName = "";
        StringBuilder output = new StringBuilder();
        for (int i = 0; i < text.Length; i++) 
        {
            char c = text[i];

            if (c == '[' )
            {
                inBracket = true;
                continue;
            } 
            else if (c == ']' && inBracket) 
            {
                output.Append(Singleton<InputManager>.Instance.GetButtonPrompt(buttonName));
                buttonName = "";
                inBracket = false; 
                continue;
            } 
            else if (inBracket)
            {
                buttonName += c;
                continue;
            }

            output.Append(c);
        }
        if (inBracket)
            output.Append('[').Append(buttonName);
        return output.ToString();
    }
}
