/*
 * Casts once per trigger: if CanCast allows, it consumes a charge, runs Cast, recharges if Charges
 * reached zero, then ends the cast and runs the cooldown.
 */
using System.Collections;
using UnityEngine;

public abstract class SimpleSpell : Spell {
	public bool UsePressedRecently = true;

	public abstract IEnumerator Cast(int chargeIndex);

	public override IEnumerator LifeCycle() {
		while(true) {
			if((UsePressedRecently == false && ButtonPressed) || (UsePressedRecently && ButtonWasPressedRecently)) {
				if(CanCast()) {
					// A Charges stat of zero skips charge handling and casts with index -1.
					if(Stats.Charges.Value != 0) {
						if(Charges > 0) {
							StartCast();
							ConsumeCharge();

							lastAfterCast = Time.time;
							yield return Cast(CurrentChargeIndex);

							if(IsUsingCharges && Charges == 0) {
								yield return Recharge();
							}

							lastAfterCast = Time.time;
							EndCast();
							yield return Cooldown();
						}
					} else {
						StartCast();
						yield return Cast(-1);
						EndCast();

						yield return Cooldown();
					}
				}
			}

			yield return null;
		}
	}
}
