/*
 * Widens the player's pickup reach with three additive modifiers, one each on the pickup's
 * PickupRadius, PullForce and Radius stats. The modifiers are created once and kept. Apply
 * refreshes their values from the fields and the level-scaled AddRadius, registers them on the
 * first apply and otherwise only recomputes the stats. Remove takes the same instances off again.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class GoldMagnetBlessing : Blessing
{
    public RangeStat AddRadius;

    public float AddForce = 200f;

    public float AddPickupRadius = 1f;

    /// <summary>
    /// The same instances are kept for the blessing's lifetime, so Remove can find exactly what
    /// Apply added.
    /// </summary>
    private AddFloatModifier addForceModifier = new AddFloatModifier();

    private AddFloatModifier addPickupRadiusModifier = new AddFloatModifier();

    private AddFloatModifier addRadiusModifier = new AddFloatModifier();

    public override int Level
    {
        get
        {
            return AddRadius.Level;
        }
        protected set
        {
            AddRadius.Level = value;
        }
    }

    public override int MaxLevel => AddRadius.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        // Values are set before registering or updating, so the recomputed stats see the current
        // level's radius.
        addForceModifier.Value = AddForce;
        addPickupRadiusModifier.Value = AddPickupRadius;
        addRadiusModifier.Value = AddRadius.Value;
        if (first)
        {
            player.Pickup.PickupRadius.AddModifier(addPickupRadiusModifier);
            player.Pickup.PullForce.AddModifier(addForceModifier);
            player.Pickup.Radius.AddModifier(addRadiusModifier);
        }
        else
        {
            // On later applies the modifiers are already attached; recomputing picks up their new
            // values without adding duplicates.
            player.Pickup.PickupRadius.UpdateValue();
            player.Pickup.PullForce.UpdateValue();
            player.Pickup.Radius.UpdateValue();
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.Pickup.PickupRadius.RemoveModifier(addPickupRadiusModifier);
        player.Pickup.PullForce.RemoveModifier(addForceModifier);
        player.Pickup.Radius.RemoveModifier(addRadiusModifier);
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_gold_magnet_add_radius", AddRadius));
        return list;
    }
}
