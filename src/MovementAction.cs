/*
 * Each physics step it clamps input to length 1 and picks the casting or normal speed. It then
 * steers only the horizontal velocity toward input times speed, leaving vertical velocity to
 * gravity plus ExtraGravity.
 */
using UnityEngine;

/// <summary>
/// Moves the player's Rigidbody from the movement input at the player's movement speed.
/// </summary>
public class MovementAction : PlayerAction
{
	public LayerMask GroundMask;
	public float Acceleration = 20f;
	public float ExtraGravity = 20f;

	public bool UseGravity { get; set; } = true;

	public Vector3 LastMove { get; private set; } = Vector3.forward;

	void FixedUpdate()
	{
		if (Player == null)
		{
			return;
		}
		Vector3 input = Controls.Movement;
		if (input.magnitude > 1f)
		{
			input = input.normalized;
		}
		// Near-zero input leaves LastMove at the last real direction.
		if (input.magnitude > 0.01f)
		{
			LastMove = input;
		}
		ComposedSpell active = Player.Spells.ActiveSpell != null ? Player.Spells.ActiveSpell.ComposedSpell : null;
		float speed = active != null && !active.CanMoveWhileCasting ? Player.Stats.MovementSpeedWhileCasting : Player.Stats.MovementSpeed;
		// Input is zeroed after LastMove and speed are set, so a locked player slows to a stop
		// rather than keeping its velocity.
		if (!Player.CanAct || Controls.MoveLock)
		{
			input = Vector3.zero;
		}
		Rigidbody body = Player.Rigidbody;
		Vector3 velocity = body.velocity;
		// The step limit is Acceleration × speed × dt, e.g. 20 × 5 × 0.02 = 2 per step, so full
		// speed 5 is reached from rest in 3 steps.
		Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), input * speed, Acceleration * speed * Time.fixedDeltaTime);
		body.velocity = new Vector3(flat.x, velocity.y, flat.z);
		body.useGravity = UseGravity;
		if (UseGravity)
		{
			body.AddForce(Vector3.down * ExtraGravity, ForceMode.Acceleration);
		}
	}
}
