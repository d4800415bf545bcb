/*
 * Scales the damage the player deals by a multiplier that grows with the status effects on live
 * enemies, recomputed once a second by a coroutine started on the first apply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatusSeekerBlessing : Blessing
{
	public PercentStat DamageMultiplier;

	private float totalMultiplier = 1f;

	private ShopItem shopItem;

	private Coroutine updateCoroutine;

	public override int Level
	{
		get
		{
			return DamageMultiplier.Level;
		}
		protected set
		{
			DamageMultiplier.Level = value;
		}
	}

	public override int MaxLevel => DamageMultiplier.MaxLevel;

	public override List<StatInfo> GetSpellStatInfos()
	{
		List<StatInfo> list = new List<StatInfo>();
		list.Add(SpellStats.GetStatInfo<float>("statinfo_damage_multiplier", DamageMultiplier));
		return list;
	}

	public override void Apply(Player player, bool first)
	{
		base.Apply(player, first);
		// Found once and reused as the floating-text icon.
		if (shopItem == null)
		{
			shopItem = GetComponent<ShopItem>();
		}
		if (first)
		{
			updateCoroutine = StartCoroutine(UpdateMultiplier());
			player.BeforeDamage += OnBeforePlayerDamage;
		}
	}

	private void OnBeforePlayerDamage(DamageInfo damageInfo)
	{
		if (!(damageInfo.Delta >= 0f))
		{
			// Only negative deltas are damage, and the multiplier can lag behind enemy state by up
			// to a second.
			damageInfo.Delta *= totalMultiplier;
		}
	}

	public override void Remove(Player player)
	{
		base.Remove(player);
		StopCoroutine(updateCoroutine);
		player.BeforeDamage -= OnBeforePlayerDamage;
	}

	private IEnumerator UpdateMultiplier()
	{
		WaitForSeconds wfs = new WaitForSeconds(1f);
		float lastMultiplier = 1f;
		while (true)
		{
			totalMultiplier = 1f;
			foreach (Entity enemy in Singleton<EnemyManager>.Instance.Enemies)
			{
				if (!(enemy == null))
				{
					// With DamageMultiplier 0.05 and enemies carrying 2 and 3 effects, the total
					// is 1 + 5 × 0.05 = 1.25.
					totalMultiplier += enemy.StatusEffects.Count * DamageMultiplier.Value;
				}
			}
			// Floating text appears only when the value changes, using the shop item's icon.
			if (totalMultiplier != lastMultiplier)
			{
				Singleton<FloatingTextManager>.Instance.ShowText(Player.transform.position + Vector3.up, NumberUtils.AsPercent(totalMultiplier), shopItem.Icon);
				lastMultiplier = totalMultiplier;
			}
			yield return wfs;
		}
	}
}
