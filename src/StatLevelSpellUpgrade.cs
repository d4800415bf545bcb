/*
 * Base for upgrades whose level is the level of the single stat returned by GetStat, so reading or
 * setting Level goes straight to that stat. The level-up text shows the stat's value at the
 * current and next level, or nothing at max. The stat panel shows the pink name with one plus per
 * level, so level 3 shows the name followed by +++.
 */
using System.Collections.Generic;
using UnityEngine;
public abstract class StatLevelSpellUpgrade<T> : SpellUpgrade
{
    public override int Level
    {
        get => GetStat().Level;
        set => GetStat().Level = value;
    }

    public override int MaxLevel => GetStat().MaxLevel;

    public override void LevelUp()
    {
        base.LevelUp();
    }

    public override string GetLevelUpDescription()
    {
        var stat = GetStat();
        if (stat.Level == stat.MaxLevel)
        {
            return "";
        }
        return stat.FormatLevelValue(stat.Level) + " -> " + stat.FormatLevelValue(stat.Level + 1);
    }

    public abstract LevelStat<T> GetStat();

    public override List<StatInfo> GetSpellStatInfos()
    {
        if (Level == 0)
        {
            return new List<StatInfo>();
        }
        var pluses = "";
        for (int i = 0; i < Level; i++)
        {
            pluses += "+";
        }
        return new List<StatInfo>() { new StatInfo() { Key = "<color=#" + ColorUtility.ToHtmlStringRGB(ColorUtils.Pink) + ">" + Name + pluses + "</color>", Value = "" } };
    }
}
