/*
 * Holds a spell's tunable stats as per-level value tables and turns them into localized display
 * rows. The stat subclasses change only how a value is printed: seconds, a per-second rate from an
 * interval, metres or percent, percent, or a multiplier. GetValueString prints the value for every
 * level in a row, with the current level in white and the others in a second color.
 * GetSpellStatInfos collects one row per visible stat under a fixed key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class SecondsStat : LevelStat<float>
{
    public override string FormatValue(float value)
    {
        return NumberUtils.ToDecimalIfSmall(value) + "s";
    }
}

[Serializable]
public class RateStat : LevelStat<float>
{
    public override string FormatValue(float value)
    {
        // The stored value is an interval, so it is shown inverted: 0.5 prints as 2/s.
        return NumberUtils.ToDecimalIfSmall(1f / value) + "/s";
    }
}

[Serializable]
public class RangeStat : LevelStat<float>
{
    /// <summary>
    /// When set, the value is shown as a percent instead of in metres.
    /// </summary>
    public bool Multiplier;

    public override string FormatValue(float value)
    {
        if (Multiplier)
        {
            // A null result from AsPercent becomes an empty string.
            return NumberUtils.AsPercent(value) ?? "";
        }
        else
        {
            return NumberUtils.ToDecimalIfSmall(value) + "m";
        }
    }
}

[Serializable]
public class PercentStat : LevelStat<float>
{
    public override string FormatValue(float value)
    {
        return NumberUtils.AsPercent(value) ?? "";
    }
}

[Serializable]
public class MultiplierStat : LevelStat<float>
{
    public override string FormatValue(float value)
    {
        return NumberUtils.ToDecimalIfSmall(value) + "x";
    }
}

public class SpellStats : MonoBehaviour, ISpellInfoStat
{
    public LevelStat<float> Damage;
    public LevelStat<float> AreaDamage;
    public SecondsStat Cooldown;
    public RateStat FireRate;
    public LevelStat<int> Pierce;
    public LevelStat<int> Bounce;
    public RangeStat Range;
    public RangeStat Radius;
    public RangeStat AreaRadius;
    public SecondsStat Duration;
    public LevelStat<int> Charges;
    public SecondsStat RechargeTime;
    public LevelStat<int> Multishot;
    public LevelStat<float> Recoil;
    public LevelStat<float> EnemyPushback;
    public SecondsStat ChargeDuration;

    /// <summary>
    /// Three levels at Level 1 give three colored entries separated by single spaces, with only the
    /// second in white. An empty table prints FormatLevelValue(0) alone in white.
    /// </summary>
    public static string GetValueString<T>(LevelStat<T> levelStat)
    {
        StringBuilder value = new StringBuilder();
        if (levelStat.Values.Length == 0)
        {
            value.Append($"<color=#ffffff>{levelStat.FormatLevelValue(0)}</color>");
        }
        else
        {
            for (int i = 0; i < levelStat.Values.Length; i++)
            {
                string formattedValue = levelStat.FormatLevelValue(i);
                string color = levelStat.Level == i ? "#ffffff" : "#aa0099";
                value.Append($"<color={color}>{formattedValue}</color>");
                if (i != levelStat.Values.Length - 1)
                {
                    value.Append(" ");
                }
            }
        }
        return value.ToString();
    }

    /// <summary>
    /// Pairs a localization key with the colored value string.
    /// </summary>
    public static StatInfo GetStatInfo<T>(string key, LevelStat<T> levelStat)
    {
        return new StatInfo()
        {
            Key = key,
            Value = GetValueString(levelStat)
        };
    }

    /// <summary>
    /// Rows follow the field order, and stats with Visible off are left out, so the list can be
    /// empty.
    /// </summary>
    public List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> statInfos = new List<StatInfo>();
        
        if (Damage.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_damage", Damage));
        }

        if (AreaDamage.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_area_damage", AreaDamage));
        }

        if (Cooldown.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_cooldown", Cooldown));
        }

        if (FireRate.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_fire_rate", FireRate));
        }

        if (Pierce.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_pierce", Pierce));
        }

        if (Bounce.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_bounce", Bounce));
        }

        if (Range.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_range", Range));
        }

        if (Radius.Visible)
        {            
            statInfos.Add(GetStatInfo("statinfo_radius", Radius));
        }

        if (AreaRadius.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_aoe_radius", AreaRadius));
        }

        if (Duration.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_duration", Duration));
        }

        if (Charges.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_charges", Charges));
        }

        if (RechargeTime.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_rechargetime", RechargeTime));
        }

        if (Multishot.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_multishot", Multishot));
        }

        if (Recoil.Visible)
        {            
            statInfos.Add(GetStatInfo("statinfo_recoil", Recoil));
        }

        if (EnemyPushback.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_enemy_pushback", EnemyPushback));
        }

        if (ChargeDuration.Visible)
        {
            statInfos.Add(GetStatInfo("statinfo_charge_duration", ChargeDuration));
        }
        
        return statInfos;
    }
}
