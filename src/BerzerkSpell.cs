/*
 * Berserk buff: for the spell's Duration, every other equipped spell is sped up and the player
 * moves faster. Cast records each affected spell in hasted and puts one shared haste modifier on
 * its Cooldown, FireRate and RechargeTime stats. It ends the cast state at once and then keeps
 * running for the duration. The modifiers are removed through RemoveHaste either when the duration
 * ends or when the spell is unequipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BerzerkSpell : SimpleSpell, ISpellInfoStat {
    public MultiplierStat HasteMultiplier;
    public float MovementSpeedMultiplier = 2f;
    public SoundEffect CastSoundEffect;
    /// <summary>
    /// One instance is shared by all hasted spells and all three stats, so a single RemoveModifier
    /// per stat undoes it.
    /// </summary>
    private MultiplyFloatModifier haste = new MultiplyFloatModifier();
    private MultiplyFloatModifier movementModifier = new MultiplyFloatModifier();
    private List<ComposedSpell> hasted = new List<ComposedSpell>();
    public override IEnumerator Cast(int chargeIndex) {
        // Uses the reciprocal of the multiplier, e.g. HasteMultiplier 2 gives 0.5, halving
        // cooldown, fire-rate interval and recharge time.
        haste.Value = 1f / HasteMultiplier.Value;
        CastSoundEffect.Play(Player.transform.position);
        foreach (var spell in Spells.Spells) {
            if (spell == this.ComposedSpell || spell == null) { continue; }
            hasted.Add(spell);
            // Cooldown is reset and charges refilled before haste applies, so the other spells can
            // fire straight away.
            spell.Spell.ResetCooldown();
            spell.Spell.Stats.Cooldown.AddModifier(haste);
            spell.Spell.Stats.FireRate.AddModifier(haste);
            spell.Spell.RestoreCharges(spell.Spell.Stats.Charges.Value);
            spell.Spell.Stats.RechargeTime.AddModifier(haste);
        }
        movementModifier.Value = MovementSpeedMultiplier;
        ComposedSpell.Player.Stats.MovementSpeedStat.AddModifier(movementModifier);
        ComposedSpell.CurrentStateDuration = Stats.Duration.Value;
        ComposedSpell.CurrentStateProgress = 0f;
        // EndCast runs before the wait, so the caster is free while the buff lasts.
        EndCast();
        yield return CoroutineUtils.DurationUpdate(Stats.Duration.Value, t => {
            // Drives the progress display from 0 to 1; returning false never ends the update
            // early.
            ComposedSpell.CurrentStateProgress = t / Stats.Duration.Value;
            return false;
        });
        RemoveHaste();
        ComposedSpell.Player.Stats.MovementSpeedStat.RemoveModifier(movementModifier);
    }
    public override void OnUnequipped(ComposedSpell composedSpell) {
        RemoveHaste();
        RunManager.Instance.Player.Stats.MovementSpeedStat.RemoveModifier(movementModifier);
        base.OnUnequipped(composedSpell);
    }
    private void RemoveHaste() {
        // Only the spells hasted by the cast lose the modifier, even if the slots changed meanwhile.
        foreach (var spell in hasted) {
            if (spell == null) { continue; }
            spell.Spell.Stats.Cooldown.RemoveModifier(haste);
            spell.Spell.Stats.FireRate.RemoveModifier(haste);
            spell.Spell.Stats.RechargeTime.RemoveModifier(haste);
        }
        hasted.Clear();
    }
    public List<StatInfo> GetSpellStatInfos() {
        List<StatInfo> statInfos = new List<StatInfo>();
        statInfos.Add(SpellStats.GetStatInfo<float>("statinfo_haste_multiplier", HasteMultiplier));
        return statInfos;
    }
}
