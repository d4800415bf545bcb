/*
 * Spawns its prefab where a player's hit kills an enemy, at most once per MinInterval and only
 * when a random roll passes Chance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnOnKillBlessing : Blessing
{
	public DamageSource Prefab;

	public float MinInterval = 2f;

	public PercentStat Chance;

	private float lastSpawn;

	public override int Level
	{
		get
		{
			return Chance.Level;
		}
		protected set
		{
			Chance.Level = value;
		}
	}

	public override int MaxLevel => Chance.MaxLevel;

	public override void Apply(Player player, bool first)
	{
		base.Apply(player, first);
		if (first)
		{
			Singleton<EventManager>.Instance.PlayerDidDamage += OnPlayerDidDamage;
		}
	}

	public override void Remove(Player player)
	{
		base.Remove(player);
		Singleton<EventManager>.Instance.PlayerDidDamage -= OnPlayerDidDamage;
	}

	private void OnPlayerDidDamage(DamageInfo damageInfo)
	{
		if (!damageInfo.HitBox.Health.IsAlive && !(TimeUtils.Since(lastSpawn) <= MinInterval) && !(Random.value > Chance.Value))
		{
			Vector3 position = damageInfo.HitBox.transform.position;
			position.y = 0f;
			// Placed at height 0, and the spawned object's DamageParent points back to this
			// blessing.
			Object.Instantiate(Prefab, position, Prefab.transform.rotation).DamageParent = this;
			lastSpawn = Time.time;
		}
	}

	public override List<StatInfo> GetSpellStatInfos()
	{
		List<StatInfo> list = new List<StatInfo>();
		list.Add(SpellStats.GetStatInfo<float>("statinfo_blessing_spawn_on_kill_chance", Chance));
		return list;
	}
}
