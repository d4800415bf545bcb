using System.Collections;
using UnityEngine;

/// <summary>
/// A boss fought through its shades: they share this boss's Health, and the fight ends when it
/// runs out.
/// </summary>
public class Boss2 : Boss
{
	public override IEnumerator AI()
	{
		Boss2Shade[] shades = GetComponentsInChildren<Boss2Shade>();
		foreach (Boss2Shade shade in shades)
		{
			shade.Boss = this;
			shade.StartCoroutine(shade.AI());
		}
		yield return Singleton<MusicPlayer>.Instance.Crossfade(Music, 0);
		Singleton<BossHealthUI>.Instance.Begin(Health, Singleton<LocalizationManager>.Instance.Get("boss_2_name"));
		while (Health.IsAlive)
		{
			yield return null;
		}
		foreach (Boss2Shade shade in shades)
		{
			if (shade != null)
			{
				Singleton<EffectsManager>.Instance.SpawnEnemyDeath(shade.transform.position);
				Destroy(shade.gameObject);
			}
		}
	}
}
