/*
 * Every physics step it overlaps a sphere of Radius, triggers included. Each pullable Pickup
 * inside PickupRadius is collected, and any other is accelerated toward the player by PullForce.
 * All three stats are read again each step.
 */
using UnityEngine;

/// <summary>
/// Pulls pickups within Radius toward the player and collects those within PickupRadius.
/// </summary>
public class PickupAction : PlayerAction
{
	public StackStat<float> Radius;
	public StackStat<float> PullForce;
	public StackStat<float> PickupRadius;

	public Currency Currency { get; private set; }

	public override void Start()
	{
		base.Start();
		Currency = GetComponent<Currency>();
	}

	void FixedUpdate()
	{
		if (Player == null)
		{
			return;
		}
		foreach (Collider collider in Physics.OverlapSphere(transform.position, Radius.Value, ~0, QueryTriggerInteraction.Collide))
		{
			Pickup pickup = collider.GetComponentInParent<Pickup>();
			if (pickup == null || !pickup.CanPull)
			{
				continue;
			}
			// Distance is measured to the Pickup's transform, not to the collider that was hit.
			Vector3 delta = transform.position - pickup.transform.position;
			if (delta.magnitude <= PickupRadius.Value)
			{
				pickup.DoPickup(this);
			}
			else
			{
				// The acceleration is the same at any distance; only its direction comes from
				// delta.
				pickup.Rigidbody.AddForce(delta.normalized * PullForce.Value, ForceMode.Acceleration);
			}
		}
	}
}
