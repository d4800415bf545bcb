/*
 * Damage source that orbits the player; Start registers its VFX binding with EffectsManager and
 * OnDestroy unregisters it.
 */
using System;
using UnityEngine;

public class Orbital : DamageSource
{
	public bool RemoveOnDidDamage = true;

	public bool DestroyBetweenRooms = true;

	public CustomVFXBindable CustomVFXBindable;

	private void Start()
	{
		if (RemoveOnDidDamage)
		{
			// The first hit it deals removes it from the player's orbitals and destroys it.
			DidDamage += delegate
			{
				Singleton<RunManager>.Instance.Player.Orbitals.Remove(this);
				UnityEngine.Object.Destroy(base.gameObject);
			};
		}
		Singleton<EffectsManager>.Instance.AddProjectile(CustomVFXBindable);
	}

	private void OnDestroy()
	{
		Singleton<EffectsManager>.Instance?.RemoveProjectile(CustomVFXBindable);
	}
}
