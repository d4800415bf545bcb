/*
 * Fires volley after volley within one cast until Charges reaches zero, then recharges. Charges++
 * ahead of the loop matches the ConsumeCharge the lifecycle makes before calling Cast. Each volley
 * spends a charge, uses a fixed force multiplier of 1 and waits one fire-rate interval.
 */
using System.Collections;
using UnityEngine;

public class PulseProjectileSpell : ProjectileSpell {
	public override IEnumerator Cast(int chargeIndex) {
		Charges++;

		while(Charges > 0) {
			ConsumeCharge();

			if(LaunchSoundEffect != null && TimeUtils.Since(lastLaunchSound) > LaunchSoundInterval) {
				LaunchSoundEffect.Play(Player.Aim.ProjectileSource.position);
				lastLaunchSound = Time.time;
			}

			Singleton<CameraShake>.Instance.Shake(Player.transform.position, LaunchShake);

			Player.Recoil(-Player.Aim.ProjectileSource.forward * Stats.Recoil.Value);

			float centerIndex = (Stats.Multishot.Value - 1) / 2f;

			for(int i = 0; i < Stats.Multishot.Value; i++) {
				var angle = ((i - centerIndex) / Stats.Multishot.Value) * MultishotCone;
				LaunchProjectile(chargeIndex, angle, 1f, Drag);
			}

			yield return FireRateInterval();
		}

		yield return Recharge();
	}
}
