using System;
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;

public class DashSpell : SimpleSpell {
	public float Duration;
	public float Speed;
	public AnimationCurve SpeedCurve;

	public bool IsDashing { get; private set; }

	public VisualEffect DashEffect;
	public ParticleSystem[] ParticleSystems;
	public TrailRenderer[] TrailRenderers;

	public LayerMask GroundMask;
	public LayerMask DashBlockerMask;

	[Header("Sound")]
	public SoundEffect CastSoundEffect;

	public event Action<DashSpell, Vector3, int> DashStarted;
	public event Action<DashSpell, Vector3, int> DashDuring;
	public event Action<DashSpell, Vector3, int> DashEnded;

	public override void OnEnable() {
		base.OnEnable();
		foreach(ParticleSystem particle in ParticleSystems) {
			particle.enableEmission = false;
		}

		foreach(var trail in TrailRenderers) {
			trail.emitting = false;
		}
	}

	/// <summary>
	/// Picks where a dash along direction should land. A blocker in the path either lets the dash
	/// climb onto a ledge or stops it half a unit short of the blocker; in open ground it lands on
	/// the floor at full distance, or else on the nearest floor stepping back toward the start.
	/// </summary>
	private Vector3 GetDashDestination(Vector3 startPosition, Vector3 direction, float distance) {
		var blockHit = new RaycastHit();
		var lastSafePosition = startPosition + direction * distance;

		// Casting from one unit up lets the dash pass over low bumps and floor seams while still
		// being stopped by walls.
		if(Physics.Raycast(startPosition + Vector3.up, direction, out blockHit, distance, DashBlockerMask, QueryTriggerInteraction.Ignore)) {
			Debug.DrawRay(blockHit.point, blockHit.normal, Color.red, 10f);
			var blockFloorHit = new RaycastHit();
			// Probes two units past the blocker from five units up, so a ledge top behind the wall
			// is found.
			if(Physics.Raycast(blockHit.point + (direction * 2f) + (Vector3.up * 5f), Vector3.down, out blockFloorHit, 10f, GroundMask, QueryTriggerInteraction.Ignore)) {
				// Only counts as a ledge when its top is more than 1.5 units above the start;
				// lower tops fall through to stopping before the wall.
				if(blockFloorHit.point.y - 1.5f > startPosition.y) {
					Debug.DrawRay(blockFloorHit.point, blockFloorHit.normal, Color.red, 10f);
					return blockFloorHit.point;
				}
			}

			Debug.DrawRay(blockHit.point, blockHit.normal, Color.yellow, 10f);
			// Ends 0.5 units short of the hit so the player is not placed inside the blocker; a
			// closer hit keeps the player where they stand.
			return startPosition + direction * Mathf.Max(0f, blockHit.distance - 0.5f);
		}

		var floorHit = new RaycastHit();
		if(Physics.Raycast(lastSafePosition + Vector3.up, Vector3.down, out floorHit, 5f, GroundMask, QueryTriggerInteraction.Ignore)) {
			return floorHit.point;
		} else {
			// Walks back from the far end in 0.5 unit steps. For a range of 5 that is 10 probes at
			// 5.0, 4.5 and so on down to 0.5, and the first one over ground wins.
			var step = 0.5f;
			var stepCount = Mathf.RoundToInt(distance / step);
			for(int i = 0; i < stepCount; i++) {
				var raiseTest = new RaycastHit();
				var testPosition = lastSafePosition - direction.normalized * (step * i);

				if(Physics.Raycast(testPosition + Vector3.up, Vector3.down, out raiseTest, 5f, GroundMask, QueryTriggerInteraction.Ignore)) {
					return testPosition;
				}
			}
		}

		// Returned when no probe finds ground, so the dash can end over a gap.
		return lastSafePosition;
	}

	public override IEnumerator Cast(int chargeIndex) {
		int baseLayer = Player.gameObject.layer;

		var wait = new WaitForFixedUpdate();

		var direction = Player.Movement.LastMove.normalized;
		var duration = Duration;
		var distance = Stats.Range.Value;
		var startPosition = Player.transform.position;

		var lastSafePosition = startPosition;
		var maxDistance = 0f;

		var destination = GetDashDestination(startPosition, direction, distance);

		// With maxDistance starting at 0, this takes the destination unless it is the start point
		// itself.
		var currentDistance = Vector3.Distance(startPosition, destination);
		if(currentDistance > maxDistance) {
			lastSafePosition = destination;
			maxDistance = currentDistance;
		}

		// Shortens the dash time in line with the cut distance, keeping the speed the same. A 3
		// unit dash out of a range of 6 lasts half of Duration; a Range of zero keeps Duration.
		duration *= distance > 0f ? maxDistance / distance : 1f;

		if(maxDistance > 0f) {
			IsDashing = true;
			DashEffect.SendEvent("Start"); //SendEvent is fast according to Unity, so no order of magnitude issues should occur

			foreach(ParticleSystem particle in ParticleSystems) {
				bool flip = direction.x < 0;
				particle.startRotation3D = new(0, flip ? -160 : 0, 0);
				particle.enableEmission = true;
			}

			foreach(var trail in TrailRenderers) {
				trail.emitting = true;
			}

			DashStarted?.Invoke(this, Player.transform.position, chargeIndex);

			// Moves the player to the dash layer for the whole dash; the original layer is put
			// back one physics step after IsDashing is cleared.
			Player.gameObject.layer = LayerMask.NameToLayer("PlayerDash");
			if(CastSoundEffect != null) CastSoundEffect.Play(Player.transform.position);
			float dashStart = Time.time;

			// Kinematic so physics forces don't fight the position being set directly each step.
			Player.Rigidbody.isKinematic = true;

			// Ends early if the player starts respawning, so the dash does not pull them back
			// across the map.
			while(TimeUtils.Since(dashStart) <= duration && Player.State != EntityState.Spawning) {
				var progress = TimeUtils.Since(dashStart) / duration;
				ComposedSpell.CurrentStateProgress = progress;
				Player.transform.position = Vector3.Lerp(startPosition, lastSafePosition, progress);

				DashDuring?.Invoke(this, Player.transform.position, chargeIndex);

				yield return wait;
			}

			Player.Rigidbody.isKinematic = false;
			// Waits one physics step with the body dynamic again before snapping to the final
			// position, unless the dash was cut short by a respawn.
			yield return wait;

			if(Player.State != EntityState.Spawning) Player.transform.position = lastSafePosition;
			DashEffect.SendEvent("End");

			foreach(ParticleSystem particle in ParticleSystems) {
				particle.enableEmission = false;
			}

			foreach(var trail in TrailRenderers) {
				trail.emitting = false;
			}

			DashEnded?.Invoke(this, Player.transform.position, chargeIndex);

			IsDashing = false;
			yield return wait;
			Player.gameObject.layer = baseLayer;
		} else {
			//If a dash can't actually happen, refund that charge and don't start a cooldown
			//Hard-coded to one charge, dashes don't support multi-charge
			RestoreCharges(1);
		}
	}
}
