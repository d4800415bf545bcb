/*
 * Spawns damage spheres at the start of a dash, along its path and at its end. Each dash event is
 * subscribed only if its prefab is assigned. The upgrade's level is the level of its Damage stat.
 * Every spawned sphere names this upgrade as its damage parent and is initialized before its
 * damage is set. Area-over-time spheres get Damage multiplied by their Frequency; all others get
 * the raw value.
 */
using UnityEngine;
public class DashSpawnSpellUpgrade : SpellUpgrade
{
    public DamageSphere StartEffect;
    public DamageSphere DuringEffect;
    public DamageSphere EndEffect;
    public LevelStat<float> Damage;
    public float DuringDistance = 1.5f;

    private DashSpell dashSpell;
    /// <summary>
    /// Starts at the origin, so the first during-dash spawn happens unless the dash begins within
    /// DuringDistance of that point.
    /// </summary>
    private Vector3 lastDuringPosition = Vector3.zero;

    public override int Level
    {
        get => Damage.Level;
        set => Damage.Level = value;
    }

    public override int MaxLevel => Damage.MaxLevel;

    public override void Apply()
    {
        base.Apply();
        dashSpell = GetComponent<DashSpell>();
        if (StartEffect)
        {
            dashSpell.DashStarted += OnDashStarted;
        }
        if (DuringEffect)
        {
            dashSpell.DashDuring += OnDashDuring;
        }
        if (EndEffect)
        {
            dashSpell.DashEnded += OnDashEnded;
        }
    }

    private void OnDashStarted(DashSpell dashSpell, Vector3 position, int chargeIndex)
    {
        var effect = Object.Instantiate(StartEffect, position, StartEffect.transform.rotation);
        effect.DamageParent = this;
        effect.Initialize();
        if (effect.SourceStat == DamageSourceStat.AreaOverTime)
        {
            effect.SetDamage(Damage.Value * effect.Frequency);
        }
        else
        {
            effect.SetDamage(Damage.Value);
        }
    }
    private void OnDashDuring(DashSpell dashSpell, Vector3 position, int chargeIndex)
    {
        // Throttles during-dash spawns to one per DuringDistance of travel. With 1.5 and positions
        // reported every 0.5 units, a sphere appears on every third report.
        if (Vector3.Distance(lastDuringPosition, position) < DuringDistance)
        {
            return;
        }
        var effect = Object.Instantiate(DuringEffect, position, DuringEffect.transform.rotation);
        effect.DamageParent = this;
        effect.Initialize();
        if (effect.SourceStat == DamageSourceStat.AreaOverTime)
        {
            effect.SetDamage(Damage.Value * effect.Frequency);
        }
        else
        {
            effect.SetDamage(Damage.Value);
        }
        lastDuringPosition = position;
    }
    private void OnDashEnded(DashSpell dashSpell, Vector3 position, int chargeIndex)
    {
        var effect = Object.Instantiate(EndEffect, position, EndEffect.transform.rotation);
        effect.DamageParent = this;
        effect.Initialize();
        if (effect.SourceStat == DamageSourceStat.AreaOverTime)
        {
            effect.SetDamage(Damage.Value * effect.Frequency);
        }
        else
        {
            effect.SetDamage(Damage.Value);
        }
    }
}
