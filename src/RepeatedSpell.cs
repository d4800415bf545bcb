/*
 * Runs an endless lifecycle coroutine. While the button stays held and the player can act, it
 * consumes a charge and casts again and again, waiting a cooldown or a fire-rate interval between
 * casts. Release, empty charges or losing active status stops the run, and spent charges are then
 * recharged.
 */
using System.Collections;
using UnityEngine;

public abstract class RepeatedSpell : Spell {
	public bool UseCooldown;

	public abstract IEnumerator Cast(int chargeIndex);

	public override IEnumerator LifeCycle() {
		while(true) {
			if(RequireButtonRelease ? ButtonWasPressedRecently : ButtonPressed) {
				if(CanCast()) {
					StartCast();

					while(ButtonPressed && Player.CanAct) {
						if(IsUsingCharges && Charges <= 0) {
							break;
						}

						if(IsActiveSpell == false) {
							break;
						}

						ConsumeCharge();

						yield return Cast(CurrentChargeIndex);
						lastAfterCast = Time.time;

						if(UseCooldown) {
							EndCast();
							yield return Cooldown();
						} else {
							yield return FireRateInterval();
						}
					}

					if(!UseCooldown && !EndCastOnReleaseInFireRate) {
						EndCast();
					}

					if(IsUsingCharges && Charges <= 0) {
						yield return Recharge();
					}
				}
			}

			StartIdle();
			yield return null;
		}
	}
}
