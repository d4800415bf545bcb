/*
 * Grows a radius while the button is held, then releases it as a damage sphere, an optional ring
 * of projectiles and a radial pushback. StartCharge resets radius and starts the preview and
 * charge sound. UpdateCharge grows radius along DurationToRadius and scales the preview.
 * CastCharged reads that shared radius to size the sphere, decide on projectiles and set the
 * pushback reach.
 */
using System.Collections;
using UnityEngine;

public class NovaSpell : ChargedSpell {
	public AnimationCurve DurationToRadius;

	public ProjectilePool ProjectilePool;
	public int ProjectileCount = 16;
	public float Force = 20f;

	public LayerMask PushbackMask;
	public float PushbackForce = 100f;

	private float radius = 1f;

	public Transform SpherePrefab;
	public Transform PreviewCharge;

	[Header("Sound")]
	public SoundEffect CastSoundEffect;
	public SoundEffect ChargeSoundEffect;

	private SoundEffectPoolObject currentChargeSound;

	private void LaunchProjectile(float angle, int index) {
		var spawnPosition = Player.transform.position + Vector3.up;

		var projectile = ProjectilePool.Spawn(spawnPosition, Quaternion.AngleAxis(angle, Vector3.up));
		// Even indices get full Force and odd ones 80%, so the ring alternates two speeds;
		// lifetime is the projectile's own Lifespan scaled by Range.
		projectile.Initialize(this, Force * ((index % 2 == 0) ? 1f : 0.8f), projectile.Lifespan * Stats.Range.Value);

		projectile.Bounce = Stats.Bounce.Value;
		projectile.Pierce = Stats.Pierce.Value;
	}

	private void LaunchProjectiles(int count) {
		for(int i = 0; i < count; i++) {
			// Spreads shots evenly: with 16, the angles step by 22.5 degrees from 0 to 337.5.
			var angle = (360f / count) * i;
			LaunchProjectile(angle, i);
		}
	}

	public override void StartCharge() {
		radius = 1f;

		PreviewCharge.gameObject.SetActive(true);
		State = CastState.Charging;

		if(currentChargeSound != null) {
			currentChargeSound.AudioSource.Stop();
		}
		currentChargeSound = ChargeSoundEffect.Play(Player.transform.position);
	}

	public override void UpdateCharge(float chargeDuration) {
		// The charge fraction is hold time over ChargeDuration, and the curve output is multiplied
		// by Radius; IsCharged needs the hold to pass ChargeDuration.
		radius = DurationToRadius.Evaluate(chargeDuration / Stats.ChargeDuration.Value) * Stats.Radius.Value;

		PreviewCharge.transform.position = Player.transform.position;
		PreviewCharge.localScale = 2.25f * radius * (Vector3.one);

		IsCharged = chargeDuration > Stats.ChargeDuration.Value;
	}

	public override IEnumerator CastCharged(float chargeDuration, int chargeIndex) {
		PreviewCharge.gameObject.SetActive(false);

		if(currentChargeSound != null) {
			currentChargeSound.AudioSource.Stop();
			currentChargeSound = null;
		}

		Singleton<CameraShake>.Instance.Shake(Player.transform.position, 1f);

		var spawnPosition = Player.transform.position;

		var sphere = Instantiate(SpherePrefab, spawnPosition, SpherePrefab.rotation);

		sphere.localScale = sphere.localScale * radius;

		var damageSphere = sphere.GetComponent<DamageSphere>();

		damageSphere.ChargeIndex = chargeIndex;
		damageSphere.DamageParent = this;
		damageSphere.InitializeSourceSpell(this);

		if(CastSoundEffect != null) CastSoundEffect.Play(Player.transform.position);

		yield return new WaitForSeconds(0.25f);

		// The ring fires only when radius passed 75% of Radius; for example, Radius 4 needs a
		// radius above 3.
		if(radius > Stats.Radius.Value * 0.75f) {
			LaunchProjectiles(ProjectileCount);
		}

		PreviewCharge.localScale = Vector3.zero;
		IsCharged = false;

		// Bodies within 1.5 × radius are pushed outward, with force scaled by distance over half
		// the radius and capped at 1. A body at radius/4 gets half of PushbackForce, and one at or
		// past radius/2 gets all of it.
		var pushbackCheck = Physics.OverlapSphere(Player.transform.position, radius * 1.5f, PushbackMask);

		foreach(var col in pushbackCheck) {
			if(col.attachedRigidbody != null) {
				var direction = col.transform.position - Player.transform.position;

				col.attachedRigidbody.AddForce(
					direction.normalized * Mathf.Clamp01(direction.magnitude / (radius / 2)) * PushbackForce
				);
			}
		}
	}

	public override IEnumerator Test(float duration) {
		var start = Time.time;
		var startPosition = Player.transform.position;

		while(TimeUtils.Since(start) < duration) {
			Player.transform.position = startPosition;

			Debug.Log("Wait for idle");
			while(State != CastState.Idle) {
				yield return null;
			}

			Debug.Log("Press button");
			ComposedSpell.TestButtonPressed = true;

			// UpdateCharge sets this scale to 2.25 × radius, and the button is held until it
			// exceeds 2.3 × Radius.
			while(PreviewCharge.localScale.x < Stats.Radius.Value * 2.3f) {
				yield return null;
			}

			Debug.Log("Release button");
			ComposedSpell.TestButtonPressed = false;

			yield return null;
		}

		Player.transform.position = startPosition;
	}
}
