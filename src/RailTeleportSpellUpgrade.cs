/*
 * Moves the player to the end of a super-charged rail. On each FiredRail event it reads the last
 * point of the rail's line renderer and sets the player's position there.
 */
using UnityEngine;
public class RailTeleportSpellUpgrade : SpellUpgrade
{
    public override int Level { get; set; }
    public override int MaxLevel => 1;

    public override void Apply()
    {
        base.Apply();
        var railSpell = GetComponent<RailSpell>();
        railSpell.FiredRail += OnFiredRail;
    }

    private void OnFiredRail(RailDamage railDamage, float strengthMultiplier)
    {
        if (!railDamage.SuperCharged)
        {
            return;
        }
        var position = railDamage.LineRenderer.GetPosition(railDamage.LineRenderer.positionCount - 1);
        Spell.Player.transform.position = position;
    }
}
