/*
 * Heals by sending a positive-delta DamageInfo through the collector's HitBox, with the pickup
 * itself as the source.
 */
using System;
using UnityEngine;

public class HealthPickup : Pickup, IDamageSource
{
	public float Amount = 15f;

	/// <summary>
	/// A null parent and GetRootParent returning itself make the pickup its own root source, and
	/// the damage hooks below do nothing.
	/// </summary>
	public IDamageSource DamageParent => null;

	public int ChargeIndex { get; set; }

	public event Action<DamageInfo> DidDamage;

	public event Action<DamageInfo> BeforeDamage;

	public event Action<Entity, StatusEffect> StatusEffectApplied;

	public override void DoPickup(PickupAction action)
	{
		// Expects the PickupAction's object to also carry a HitBox, as the player does.
		HitBox hitBox = action.GetComponent<HitBox>();
		DamageInfo damage = new DamageInfo
		{
			Delta = Amount,
			Source = this,
			HitBox = hitBox
		};
		hitBox.DoDamage(damage);
		base.DoPickup(action);
	}

	public IDamageSource GetRootParent()
	{
		return this;
	}

	public void OnBeforeDamage(ref DamageInfo damageInfo)
	{
	}

	public void OnDidDamage(DamageInfo damageInfo)
	{
	}

	public void OnStatusEffectApplied(Entity entity, StatusEffect statusEffect)
	{
	}
}
