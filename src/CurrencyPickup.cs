/*
 * Pickup that adds its Amount to the collecting player's currency before the base plays the sound
 * and despawns it.
 */
using UnityEngine;

public class CurrencyPickup : Pickup
{
	public TrailRenderer TrailRenderer;

	public int Amount = 100;

	private void Start()
	{
		if (TrailRenderer != null)
		{
			TrailRenderer.enabled = Singleton<Settings>.Instance.QualityTrails.Value;
		}
	}

	public override void DoPickup(PickupAction action)
	{
		action.Currency.Modify(Amount);
		base.DoPickup(action);
	}
}
