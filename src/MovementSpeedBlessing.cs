/*
 * Multiplies the player's movement speed by the level-scaled Speed value, naming MovementSpeedStat
 * as the StackStatBlessing target.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class MovementSpeedBlessing : StackStatBlessing<float>
{
    public MultiplierStat Speed;

    public override int Level
    {
        get
        {
            return Speed.Level;
        }
        protected set
        {
            Speed.Level = value;
        }
    }

    public override int MaxLevel => Speed.MaxLevel;

    protected override StackStat<float> GetStackStat(Player player)
    {
        return player.Stats.MovementSpeedStat;
    }

    public override float ModifyStat(float stat)
    {
        // Multiplicative: e.g. speed 5 with Speed 1.2 becomes 6.
        return stat * Speed.Value;
    }
    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_movement_speed_multiplier", Speed));
        return list;
    }
}
