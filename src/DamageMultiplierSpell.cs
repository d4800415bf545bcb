/*
 * Temporary multiplier: for Duration or until the player dies, every DamageInfo passed to the
 * player's BeforeDamage event has its Delta scaled by Multiplier. For example, 2 turns -10 into
 * -20.
 */
using System.Collections;
using UnityEngine;
public class DamageMultiplierSpell : SimpleSpell, ISpellInfoStat {
    public MultiplierStat Multiplier;
    public override IEnumerator Cast(int chargeIndex) {
        // The effect runs in its own coroutine, so the cast ends after 0.25 seconds while the buff
        // continues.
        StartCoroutine(Sequence());
        yield return new WaitForSeconds(0.25f);
    }
    private IEnumerator Sequence() {
        Player.BeforeDamage += OnPlayerBeforeDamage;
        float start = Time.time;
        while (Player.Health.IsAlive && Time.time - start < Stats.Duration.Value) {
            yield return null;
        }
        // Unsubscribing after the loop limits the multiplier to the buff window.
        Player.BeforeDamage -= OnPlayerBeforeDamage;
    }
    private void OnPlayerBeforeDamage(DamageInfo damageInfo) {
        damageInfo.Delta *= Multiplier.Value;
    }
    public System.Collections.Generic.List<StatInfo> GetSpellStatInfos() {
        System.Collections.Generic.List<StatInfo> statInfos = new System.Collections.Generic.List<StatInfo>();
        statInfos.Add(SpellStats.GetStatInfo<float>("statinfo_damage_multiplier", Multiplier));
        return statInfos;
    }
}
