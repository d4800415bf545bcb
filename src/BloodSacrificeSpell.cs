/*
 * Sacrifice spell: pays BloodCost in health to summon OrbCount orbitals around the player. The
 * health the player had before paying is stored as healThreshold. OnOrbitalDidDamage counts the
 * hits of each orbital and destroys it after too many. A kill by an orbital heals HealthPerKill
 * while the player is still below that threshold. Equip and unequip raise and lower the player's
 * HasOrbitals counter in pairs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class BloodSacrificeSpell : SimpleSpell {
    public LevelStat<float> BloodCost;
    public LevelStat<int> OrbCount;
    public LevelStat<int> HitCount;
    public float HealthPerKill = 5f;
    public Orbital OrbitalPrefab;
    public SoundEffect CastSoundEffect;
    /// <summary>
    /// Hits per live orbital; an entry is removed when its orbital is destroyed.
    /// </summary>
    private Dictionary<Orbital, int> orbitalHits = new Dictionary<Orbital, int>();
    private float healThreshold;
    public override void OnEquipped(ComposedSpell composedSpell) {
        base.OnEquipped(composedSpell);
        composedSpell.Player.HasOrbitals++;
    }
    public override void OnUnequipped(ComposedSpell composedSpell) {
        base.OnUnequipped(composedSpell);
        composedSpell.Player.HasOrbitals--;
    }
    public override IEnumerator Cast(int chargeIndex) {
        // Does nothing when the cost would take all remaining health, so the spell can never kill
        // its caster.
        if (BloodCost.Value >= Player.Health.Amount) { yield break; }
        // Kept before paying, e.g. health 50 and cost 20 leave 30, and kill heals of 5 keep coming
        // until health is back at 50 or more.
        healThreshold = Player.Health.Amount;
        if (CastSoundEffect != null) { CastSoundEffect.Play(Player.transform.position); }
        DamageInfo selfDamage = new DamageInfo() {
            Source = this,
            HitBox = Player.HitBox,
            Delta = -BloodCost.Value / Player.Health.SelfDamageMultiplier,
            Position = Player.transform.position + Vector3.up,
        };
        Player.HitBox.DoDamage(selfDamage);
        for (int i = 0; i < OrbCount.Value; i++) {
            Orbital orbital = Object.Instantiate(OrbitalPrefab, Player.transform.position + Vector3.up, Quaternion.identity);
            orbital.gameObject.SetActive(true);
            orbital.DamageParent = this;
            orbital.Initialize();
            Player.Orbitals.Add(orbital);
            // Each orbital reports its damage here, which drives hit counting and kill healing.
            orbital.DidDamage += OnOrbitalDidDamage;
        }
        
        yield break;
    }
    private void OnOrbitalDidDamage(DamageInfo damageInfo) {
        if (damageInfo.Source == null || damageInfo.Source.DamageParent == null || ComposedSpell == null || Player == null) { return; }
        var orbital = damageInfo.Source.DamageParent.GetComponent<Orbital>();
        if (orbital == null) { return; }
        if (!orbitalHits.ContainsKey(orbital)) { orbitalHits[orbital] = 0; }
        orbitalHits[orbital]++;
        // Strictly greater, so with HitCount 3 the orbital is destroyed on its fourth hit; that
        // hit can still heal below.
        if (orbitalHits[orbital] > HitCount.Value) {
            
            orbitalHits.Remove(orbital);
            Player.Orbitals.Remove(orbital);
            Object.Destroy(orbital.gameObject);
        }
        // Healing events and hits that leave the target alive give nothing.
        if (damageInfo.Delta > 0 || damageInfo.HitBox.Health.IsAlive) { return; }
        // The last heal can overshoot the threshold by up to HealthPerKill, because the check
        // happens before healing.
        if (Player.Health.Amount >= healThreshold) { return; }
        Player.Heal(HealthPerKill, this);
    }
    public List<StatInfo> GetSpellStatInfos() {
        List<StatInfo> statInfos = new List<StatInfo>();
        statInfos.Add(SpellStats.GetStatInfo<float>("statinfo_selfhurt", BloodCost));
        return statInfos;
    }
    /// <summary>
    /// Automated run: presses the button through TestButtonPressed each time the spell is idle,
    /// tracks a simulated health total so it stops before the cost would exceed it, then waits out
    /// the rest of the duration and removes all orbitals.
    /// </summary>
    public override IEnumerator Test(float duration) {
        float start = Time.time;
        Vector3 startPosition = Player.transform.position;
        float health = Player.Health.Max;
        while (TimeUtils.Since(start) < duration) {
            Player.transform.position = startPosition + Vector3.right;
            while (State != CastState.Idle) { yield return null; }
            ComposedSpell.TestButtonPressed = true;
            while (State == CastState.Idle) { yield return null; }
            ComposedSpell.TestButtonPressed = false;
            yield return new WaitForSeconds(0.05f);
            health -= BloodCost.Value;
            if (health < BloodCost.Value) { break; }
        }
        yield return new WaitForSeconds(duration - TimeUtils.Since(start));
        foreach (Orbital orbital in Player.Orbitals.AllOrbitals.ToArray()) {
            Player.Orbitals.Remove(orbital);
            Destroy(orbital.gameObject);
        }
    }
}
