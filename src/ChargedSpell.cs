/*
 * Base loop for hold-to-charge spells: a charge is consumed when the press starts, and the held
 * time is passed to UpdateCharge each frame. CastCharged fires on release, or the cast is
 * cancelled if the player loses the ability to act. Cooldown, fire-rate wait and recharge then
 * follow in that order before the spell returns to Idle.
 */
using System.Collections;
using UnityEngine;
public abstract class ChargedSpell : Spell {
    public override IEnumerator LifeCycle() {
        while (true) {
            if (!CanCast() || (!ButtonPressed && !ButtonWasPressedRecently)) { yield return null; continue; }
            StartCast();
            // The charge is spent before charging begins, so a cancelled cast does not get it
            // back.
            ConsumeCharge();
            StartCharge();
            float chargeDuration = 0f;
            while (ButtonPressed && Player.CanAct) {
                yield return null;
                // The time is added after the yield, so the first UpdateCharge already sees one
                // frame of holding.
                chargeDuration += Time.deltaTime;
                UpdateCharge(chargeDuration);
            }
            if (Player.CanAct) {
                yield return CastCharged(chargeDuration, CurrentChargeIndex);
            }
            else {
                CancelCast();
            }
            EndCast();
            if (Stats.Cooldown.Value > 0f) { yield return Cooldown(); }
            if (Stats.FireRate.Value > 0f) { yield return FireRateInterval(); }
            // Recharge waits only once every charge is used.
            if (IsUsingCharges && Charges == 0) { yield return Recharge(); }
            State = CastState.Idle;
        }
    }
    public abstract void StartCharge();
    public abstract void UpdateCharge(float chargeDuration);
    public abstract IEnumerator CastCharged(float chargeDuration, int chargeIndex = -1);
}
