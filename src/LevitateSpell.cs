/*
 * Lifts the player to Lift above the ground for Stats.Duration.Value seconds, with gravity off and
 * an invulnerable token held throughout. EndCast runs before the hover loop rather than after it.
 * The loop stops early if the player dies, and the token and gravity are restored after it.
 */
using System.Collections;
using UnityEngine;

public class LevitateSpell : SimpleSpell {
	public float Lift = 2f;

	public override IEnumerator Cast(int chargeIndex) {
		Player.Movement.UseGravity = false;

		var wait = new WaitForFixedUpdate();
		float start = Time.time;

		float targetHeight = Player.transform.position.y + Lift;

		Player.Health.AddInvulnerableToken(this);

		EndCast();

		ComposedSpell.CurrentStateDuration = Stats.Duration.Value;
		ComposedSpell.CurrentStateProgress = 0f;

		while(Player.Health.IsAlive && TimeUtils.Since(start) < Stats.Duration.Value) {
			// The ray starts 1 unit up and reaches 4, so ground up to 3 units below the feet moves
			// the target height; with no hit the previous target stays.
			if(Physics.Raycast(Player.transform.position + Vector3.up, Vector3.down, out var hit, 4f, Player.Movement.GroundMask, QueryTriggerInteraction.Ignore)) {
				targetHeight = hit.point.y + Lift;
			}

			yield return wait;

			ComposedSpell.CurrentStateProgress = TimeUtils.Since(start) / Stats.Duration.Value;
			// Closes 15 × fixedDeltaTime of the gap each physics step; with a 0.02 s step that is
			// 30% per step, so the height eases in.
			Player.transform.position = Vector3.Lerp(Player.transform.position, new Vector3(Player.transform.position.x, targetHeight, Player.transform.position.z), Time.fixedDeltaTime * 15f);
		}

		Player.Health.RemoveInvulnerableToken(this);
		Player.Movement.UseGravity = true;
	}
}
