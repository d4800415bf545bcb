/*
 * Charges a rail shot whose strength depends on release timing, then fires a RailDamage along the
 * aim. StartCharge clears the timing flags and preview widths. UpdateCharge traces the preview to
 * the first blocker, sets strongCharge and superCharge from the hold time and eases the widths.
 * CastCharged turns the flags left by the last update into a power level, and FireRail spawns and
 * initializes the rail, then clears IsCharged.
 */
using System;
using System.Collections;
using UnityEngine;

public class RailSpell : ChargedSpell {
	public LevelStat<float> SuperWindowWidth;

	public int ExtraPierce = 3;
	public float ShakeAmount = 0.5f;
	public float Pushback = 20f;

	public RailDamage DamagePrefab;
	public Color Color;

	public LineRenderer PreviewCharge;
	public LineRenderer PreviewWidth;

	[Header("Sound")]
	public SoundEffect CastSoundEffect;
	public SoundEffect RailChargeSound;

	private bool strongCharge;
	private bool superCharge;

	private SoundEffectPoolObject currentChargeSound;

	/// <summary>
	/// The super window opens at half of ChargeDuration and lasts SuperWindowWidth; ChargeDuration
	/// 1 and width 0.2 give 0.5 to 0.7 seconds.
	/// </summary>
	public float SuperWindowStart { get { return Stats.ChargeDuration.Value * 0.5f; } }
	public float SuperWindowEnd { get { return Stats.ChargeDuration.Value * 0.5f + SuperWindowWidth.Value; } }

	public event Action<RailDamage, float> FiredRail;

	public override void StartCharge() {
		strongCharge = false;
		superCharge = false;

		PreviewCharge.enabled = true;
		PreviewWidth.enabled = true;

		PreviewCharge.widthMultiplier = 0f;
		PreviewWidth.widthMultiplier = 0f;
		State = CastState.Charging;

		if(currentChargeSound != null) {
			currentChargeSound.AudioSource.Stop();
		}
		currentChargeSound = RailChargeSound.Play(Player.transform.position);
	}

	public override void UpdateCharge(float chargeDuration) {
		var position = Player.Aim.ProjectileSource.position;
		var maxEndPoint = position + Player.Aim.ProjectileSource.forward * Stats.Range.Value;

		var ray = new Ray(position, (maxEndPoint - position).normalized);
		RaycastHit endHit;

		var end = maxEndPoint;

		if(Physics.Raycast(ray.origin, ray.direction, out endHit, Stats.Range.Value, DamagePrefab.BlockMask, QueryTriggerInteraction.Ignore)) {
			end = endHit.point;
		}

		var diff = end - position;

		// Keeps the line at least 2 units long so the 1-unit insets at each end of the four-point
		// line don't cross.
		if(diff.magnitude < 2f) {
			end = position + diff.normalized * 2f;
		}

		PreviewCharge.SetPosition(0, position);
		PreviewCharge.SetPosition(1, position + diff.normalized);
		PreviewCharge.SetPosition(2, end - diff.normalized);
		PreviewCharge.SetPosition(3, end);

		PreviewWidth.SetPosition(0, position);
		PreviewWidth.SetPosition(1, position + diff.normalized);
		PreviewWidth.SetPosition(2, end - diff.normalized);
		PreviewWidth.SetPosition(3, end);

		// Adds this frame's time before testing the windows, so the flags run one frame ahead of
		// the hold time passed in.
		chargeDuration += Time.deltaTime;

		strongCharge = chargeDuration > SuperWindowStart;
		superCharge = chargeDuration > SuperWindowStart && chargeDuration < SuperWindowEnd;

		// Power is 1 before the window, 4 inside it (1 + 1 + 2) and 2 after it; the strict
		// comparisons leave the exact edges outside.
		var powerlevel = 1f;

		if(strongCharge) {
			powerlevel += 1f;
		}

		if(superCharge) {
			powerlevel += 2f;
		}

		if(strongCharge || superCharge) {
			IsCharged = true;
		}

		if(superCharge) {
			PreviewCharge.material.SetColor("_MainColor", Color.white);
		}else if(strongCharge) {
			PreviewCharge.material.SetColor("_MainColor", ColorUtils.Alpha(ColorUtils.Cyan, 0.125f));
		}else {
			PreviewCharge.material.SetColor("_MainColor", ColorUtils.Alpha(ColorUtils.Cyan, 0.0625f));
		}

		powerlevel *= Stats.Radius.Value;

		PreviewWidth.widthMultiplier = Mathf.Lerp(PreviewWidth.widthMultiplier, powerlevel, Time.deltaTime * 35f);
		// The inner line targets the hold time, clamped between 0.1 and SuperWindowStart, times
		// twice the power; both widths move 35 × deltaTime of the way each frame.
		PreviewCharge.widthMultiplier = Mathf.Lerp(PreviewCharge.widthMultiplier, Mathf.Clamp(chargeDuration, 0.1f, SuperWindowStart) * powerlevel * 2f, Time.deltaTime * 35f);
	}

	public override IEnumerator CastCharged(float chargeDuration, int chargeIndex = -1) {
		PreviewCharge.enabled = false;
		PreviewWidth.enabled = false;

		if(currentChargeSound != null) {
			currentChargeSound.AudioSource.Stop();
			currentChargeSound = null;
		}

		var powerlevel = 1f;
		
		if(strongCharge) {
			powerlevel += 1f;
		}

		if(superCharge) {
			powerlevel += 2f;
		}

		Singleton<CameraShake>.Instance.Shake(Player.transform.position, ShakeAmount);

		Player.Recoil(-Player.Aim.ProjectileSource.forward * Stats.Recoil.Value);

		var rail = FireRail(Player.Aim.ProjectileSource.position, Player.Aim.AimDirection, chargeIndex, powerlevel);
		FiredRail?.Invoke(rail, powerlevel);

		yield return null;
	}

	public RailDamage FireRail(Vector3 position, Vector3 direction, int chargeIndex, float strengthMultiplier) {
		Singleton<EffectsManager>.Instance.MuzzleFlash(position, direction, direction, Color);
		var rail = Instantiate(DamagePrefab, position, Quaternion.LookRotation(direction));

		if(CastSoundEffect != null) CastSoundEffect.Play(position);

		rail.InitializeSourceSpell(this, strengthMultiplier);
		// The rail radius is Radius times the power level, and the same multiplier goes to
		// InitializeSourceSpell.
		rail.Initialize(this, chargeIndex, Stats.Pierce.Value, Stats.Bounce.Value, Stats.Range.Value, Stats.Radius.Value * strengthMultiplier);
		rail.Charged = IsCharged;
		rail.SuperCharged = superCharge;
		Player.PlayerAnimator.Shoot();

		IsCharged = false;

		return rail;
	}

	public override IEnumerator Test(float duration) {
		float start = Time.time;

		while(TimeUtils.Since(start) < duration) {
			ComposedSpell.TestButtonPressed = true;
			yield return null;

			// Keeps holding until the super window opens, then releases.
			while(!superCharge) {
				yield return null;
			}

			ComposedSpell.TestButtonPressed = false;
			yield return null;
		}
	}
}
