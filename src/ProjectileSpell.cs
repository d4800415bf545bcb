/*
 * Fires pooled projectiles, spreading Multishot shots across MultishotCone and repeating each one
 * ShotsPerInterval times. Cast handles the once-per-cast feedback (rate-limited sound, shake and
 * recoil) and computes the angles. LaunchProjectile spawns, scales and initializes each projectile
 * from Stats, then sets up its rigidbody and raises FiredProjectile. lastLaunchSound is shared
 * with subclasses for the sound limit.
 */
using System;
using System.Collections;
using UnityEngine;

public class ProjectileSpell : RepeatedSpell {
	public ProjectilePool ProjectilePool;

	public float Force = 20f;
	public float Pushback = 10f;
	public float Drag = 1f;
	public int ShotsPerInterval = 1;
	public Vector3 DirectionalForce = Vector3.zero;

	public bool BurstOnRelease = true;
	public float BurstCone = 15f;
	public float BurstForceMin = 0.5f;
	public float BurstForceMax = 1.5f;
	public float BurstDrag = 3f;

	public float Lifespan = 1f;
	public float BaseScale = 1f;

	public float LaunchShake = 0.125f;
	public float LaunchSoundInterval = 0.25f;

	public SoundEffect LaunchSoundEffect;
	public float Cone = 0f;

	public float ForceRandom = 0f;
	public float LifespanRandom = 0f;

	public float MultishotCone = 15f;

	public int BaseBounces = 0;

	public float InheritVelocity = 0f;

	public bool RangeAffectsLifespan = false;
	public bool RangeAffectsForce = false;

	public event Action<Projectile> FiredProjectile;

	protected float lastLaunchSound;

	public void LaunchProjectile(int chargeIndex, float angle, float force = 1f, float drag = 0f, float lifespan = 1f) {
		var aim = Player.Aim;

		for(int i = 0; i < ShotsPerInterval; i++) {
			// The lifespan is Lifespan times the per-call multiplier plus up to LifespanRandom;
			// Range multiplies it further only when RangeAffectsLifespan is set.
			var lifespanMultiplier = Lifespan * lifespan + (UnityEngine.Random.value * LifespanRandom);
			var range = Stats.Range.Value;

			var spawnPosition = aim.ProjectileSource.position;
			// Yaw about world up is applied after facing the source's forward and is jittered by
			// up to ±Cone degrees.
			var spawnRotation = Quaternion.LookRotation(aim.ProjectileSource.forward) * Quaternion.AngleAxis(angle + UnityEngine.Random.Range(-Cone, Cone), Vector3.up);

			var initialForce = GetForce(force);

			var spawnScale = Vector3.one * BaseScale * Stats.Radius.Value;

			var bounce = Stats.Bounce.Value;
			var pierce = Stats.Pierce.Value;

			var projectile = ProjectilePool.Spawn(spawnPosition, spawnRotation);
			projectile.transform.localScale = spawnScale;
			projectile.Initialize(this, initialForce, lifespanMultiplier * (RangeAffectsLifespan ? range : 1f));

			var rigidbody = projectile.GetComponent<Rigidbody>();
			// Velocity is replaced with a share of the player's velocity. The rotated
			// DirectionalForce is then added as an impulse, plus a random part along the unrotated
			// vector.
			rigidbody.velocity = Player.Rigidbody.velocity * InheritVelocity;
			rigidbody.AddForce(projectile.transform.rotation * DirectionalForce + DirectionalForce * UnityEngine.Random.value * ForceRandom, ForceMode.Impulse);
			rigidbody.drag = drag;

			projectile.ChargeIndex = chargeIndex;

			projectile.Bounce = bounce;
			projectile.Pierce = pierce;
			projectile.Pushback = Stats.EnemyPushback.Value;
			projectile.InitializeSourceSpell(this);
			FiredProjectile?.Invoke(projectile);

			var spawnOnDamage = projectile.GetComponent<SpawnOnDamageDone>();

			// Area damage is set only when the stat is positive and the projectile carries a
			// SpawnOnDamageDone.
			if(Stats.AreaDamage.Value > 0f && spawnOnDamage != null) {
				spawnOnDamage.SetDamage(Stats.AreaDamage.Value);
				spawnOnDamage.Scale = Stats.AreaRadius.Value;
			}

			Singleton<EffectsManager>.Instance.MuzzleFlash(projectile.CustomVFXBindable);
		}

		Player.PlayerAnimator.Shoot();
	}

	/// <summary>
	/// Multiplies base Force by the multiplier and Range, then adds up to ForceRandom; for example,
	/// 20 × 1.2 × 1.5 = 36 before the random part.
	/// </summary>
	public float GetForce(float force = 1f) {
		return force * Force * Stats.Range.Value + UnityEngine.Random.value * ForceRandom;
	}

	public override IEnumerator Cast(int chargeIndex) {
		if(LaunchSoundEffect != null && TimeUtils.Since(lastLaunchSound) > LaunchSoundInterval) {
			LaunchSoundEffect.Play(Player.Aim.ProjectileSource.position);
			lastLaunchSound = Time.time;
		}

		Singleton<CameraShake>.Instance.Shake(Player.transform.position, LaunchShake);

		Player.Recoil(-Player.Aim.ProjectileSource.forward * Stats.Recoil.Value);

		// Centres the spread: with Multishot 3 and MultishotCone 15, centerIndex is 1 and the
		// angles are -5, 0 and 5 degrees.
		float centerIndex = (Stats.Multishot.Value - 1) / 2f;

		for(int i = 0; i < Stats.Multishot.Value; i++) {
			var angle = ((i - centerIndex) / Stats.Multishot.Value) * MultishotCone;
			LaunchProjectile(chargeIndex, angle, UnityEngine.Random.Range(BurstForceMin, BurstForceMax), Drag);
		}

		yield return null;
	}
}
