/*
 * Global relay for combat events: each On method raises its matching event, which does nothing
 * when there are no subscribers, so distant systems such as blessings can react without holding
 * references to the sources.
 */
using System;

public class EventManager : Singleton<EventManager>
{
	public event Action<Projectile> ProjectileFired;

	public void OnProjectileFired(Projectile projectile)
	{
		this.ProjectileFired?.Invoke(projectile);
	}

	public event Action<DamageInfo> EnemyDidDamage;

	public void OnEnemyDidDamage(DamageInfo damageInfo)
	{
		this.EnemyDidDamage?.Invoke(damageInfo);
	}

	public event Action<DamageInfo> PlayerDidDamage;

	public void OnPlayerDidDamage(DamageInfo damageInfo)
	{
		this.PlayerDidDamage?.Invoke(damageInfo);
	}

	public event Action<DamageInfo> PlayerDidCrit;

	public void OnPlayerDidCrit(DamageInfo damageInfo)
	{
		this.PlayerDidCrit?.Invoke(damageInfo);
	}
}
