using UnityEngine;

/// <summary>
/// Marks an object that is cleared away when the player leaves the level: pooled damage sources go
/// back to their pool, anything else is destroyed.
/// </summary>
public class DespawnOnExitLevel : MonoBehaviour
{
	public void Despawn()
	{
		DamageSource damageSource = GetComponent<DamageSource>();
		if (damageSource != null)
		{
			damageSource.DoDespawn();
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
