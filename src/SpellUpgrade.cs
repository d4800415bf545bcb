/*
 * Base for all spell upgrades: each upgrade is a damage source on the spell's object, and
 * subclasses define its level. OnEnable and Apply both look up the Spell and SpellStats and make
 * the spell the damage parent. Apply runs from LevelUp when the level goes from 0 to 1, and it
 * counts the upgrade toward the player's burn and chill flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public abstract class SpellUpgrade : DamageSource, ISpellInfoStat
{
    public bool EnablesBurn;
    public bool EnablesChill;
    public string LocalizationKey = "spell_upgrade_";
    public int Tier = 1;
    public abstract int Level { get; set; }
    public abstract int MaxLevel { get; }
    public Spell Spell { get; private set; }
    public SpellStats Stats { get; private set; }

    public string Name => Singleton<LocalizationManager>.Instance.Get(LocalizationKey, false).ToUpper();
    public string Description => Singleton<LocalizationManager>.Instance.Get(LocalizationKey + "_description", false);

    public virtual string GetLevelUpDescription()
    {
        return "";
    }

    public virtual void OnEnable()
    {
        Spell = GetComponent<Spell>();
        Stats = GetComponent<SpellStats>();
        DamageParent = Spell;
    }

    public virtual void Apply()
    {
        Spell = GetComponent<Spell>();
        Stats = GetComponent<SpellStats>();
        DamageParent = Spell;
        if (EnablesBurn)
        {
            // HasBurn and HasChill are counters, so several upgrades can each add one.
            Singleton<RunManager>.Instance.Player.HasBurn += 1;
        }
        if (EnablesChill)
        {
            Singleton<RunManager>.Instance.Player.HasChill += 1;
        }
    }

    public virtual bool CanUpgrade()
    {
        return Level < MaxLevel;
    }

    [ContextMenu("Level Up")]
    public virtual void LevelUp()
    {
        int previousLevel = Level;
        // The clamp keeps a LevelUp at MaxLevel from changing the level or applying again.
        Level = Mathf.Min(Level + 1, MaxLevel);
        if (previousLevel == 0 && Level == 1)
        {
            Apply();
        }
    }

    private void OnValidate()
    {
        if (LocalizationKey.EndsWith("_"))
        {
            // A key still ending in an underscore is rebuilt from the type name. For example,
            // RadiusSpellUpgrade gives spell_upgrade_ followed by the snake case of Radius.
            LocalizationKey = "spell_upgrade_" + GetType().Name.Replace("SpellUpgrade", "").ToSnakeCase();
        }
    }

    public virtual List<StatInfo> GetSpellStatInfos()
    {
        if (Level == 0)
        {
            return new List<StatInfo>();
        }
        // At level one or above, the upgrade shows its name in pink as a heading with an empty
        // value.
        return new List<StatInfo>() { new StatInfo() { Key = "<color=#" + ColorUtility.ToHtmlStringRGB(ColorUtils.Pink) + ">" + Name + "</color>", Value = "" } };
    }
}
