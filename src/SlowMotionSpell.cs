/*
 * Casting slows game time and speeds up every other equipped spell for the Duration stat. Each
 * other non-null spell has its cooldown reset and its charges refilled, and one shared haste
 * modifier is added to its cooldown, fire rate and recharge time. A time-scale modifier also goes
 * on the GameManager. The wait counts unscaled time, so the slowdown does not stretch it, and it
 * stops early if the player dies. Both expiry and unequip take the modifiers off the recorded
 * spells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlowMotionSpell : SimpleSpell, ISpellInfoStat
{
    public LevelStat<float> TimeScale;
    public LevelStat<float> Haste;

    public SoundEffect CastSoundEffect;

    private MultiplyFloatModifier hasteModifier;
    private MultiplyFloatModifier timeScaleModifier;
    private List<ComposedSpell> hasted = new List<ComposedSpell>();

    public override IEnumerator Cast(int chargeIndex)
    {
        hasteModifier = new MultiplyFloatModifier() { Value = Haste.Value };
        timeScaleModifier = new MultiplyFloatModifier() { Value = TimeScale.Value };
        CastSoundEffect.Play(Player.transform.position);
        hasted = new List<ComposedSpell>();
        foreach (ComposedSpell composed in Spells.Spells)
        {
            if (composed == ComposedSpell || composed == null)
            {
                continue;
            }
            hasted.Add(composed);

            Debug.Log($"ACTI: {composed} {Haste.Value}", composed);
            // ResetCooldown only raises a flag, and a running Cooldown loop ends at its next
            // check.
            composed.Spell.ResetCooldown();
            composed.Spell.Stats.Cooldown.AddModifier(hasteModifier);
            composed.Spell.Stats.FireRate.AddModifier(hasteModifier);
            composed.Spell.RestoreCharges(composed.Spell.Stats.Charges.Value);
            composed.Spell.Stats.RechargeTime.AddModifier(hasteModifier);
        }

        Singleton<GameManager>.Instance.TimeScale.AddModifier(timeScaleModifier);
        // EndCast releases the active spell before the wait, so the effect keeps running after the
        // cast itself is over.
        EndCast();

        float start = Time.unscaledTime;
        while (Player.Health.IsAlive && Time.unscaledTime - start < Stats.Duration.Value)
        {
            yield return null;
        }

        RemoveModifiers();
    }

    /// <summary>
    /// Unequipping mid-effect ends the cast coroutine, so the modifiers are removed here as well.
    /// </summary>
    public override void OnUnequipped(ComposedSpell composedSpell)
    {
        RemoveModifiers();
        base.OnUnequipped(composedSpell);
    }

    private void RemoveModifiers()
    {
        // Only the spells hasted by the cast lose the modifier, even if the slots changed meanwhile.
        foreach (ComposedSpell composed in hasted)
        {
            if (composed == null)
            {
                continue;
            }

            composed.Spell.Stats.Cooldown.RemoveModifier(hasteModifier);
            composed.Spell.Stats.FireRate.RemoveModifier(hasteModifier);
            composed.Spell.Stats.RechargeTime.RemoveModifier(hasteModifier);
        }

        Singleton<GameManager>.Instance.TimeScale.RemoveModifier(timeScaleModifier);
    }

    /// <summary>
    /// Adds the haste multiplier and time scale rows under fixed keys.
    /// </summary>
    public List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> statInfos = new List<StatInfo>();
        statInfos.Add(SpellStats.GetStatInfo("statinfo_haste_multiplier", Haste));
        statInfos.Add(SpellStats.GetStatInfo("statinfo_time_scale", TimeScale));
        return statInfos;
    }
}
