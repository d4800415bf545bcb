/*
 * Bursts projectiles out of an enemy that dies while chilled. The player's BeforeDamage handler
 * records in a shared field whether the target currently has a chill effect. DidDamage reads that
 * field after the hit: if the target died and was chilled, ProjectileCount projectiles spawn in an
 * evenly spaced ring around it, starting at a random angle. The two handlers must run in that
 * order for each hit, since the field only holds the latest target's state.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

public class NovaOnKillChilledBlessing : Blessing
{
    public float Force = 5f;

    public float Damage = 20f;

    public LevelStat<int> ProjectileCount;

    public ProjectilePool ProjectilePool;

    /// <summary>
    /// Written for each hit by BeforeDamage and read by DidDamage.
    /// </summary>
    private bool targetChilled;

    public override int Level
    {
        get
        {
            return ProjectileCount.Level;
        }
        protected set
        {
            ProjectileCount.Level = value;
        }
    }

    public override int MaxLevel => ProjectileCount.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            player.BeforeDamage += OnPlayerBeforeDamage;
            player.DidDamage += OnPlayerDidDamage;
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.BeforeDamage -= OnPlayerBeforeDamage;
        player.DidDamage -= OnPlayerDidDamage;
    }

    /// <summary>
    /// A killing hit removes the target's status effects before DidDamage, so the chill is read
    /// before the hit.
    /// </summary>
    private void OnPlayerBeforeDamage(DamageInfo damageInfo)
    {
        Entity entity = damageInfo.HitBox.Health.Entity;
        targetChilled = entity != null && entity.StatusEffects.Any(se => se is ChilledStatusEffect);
    }

    private void OnPlayerDidDamage(DamageInfo damageInfo)
    {
        if (damageInfo.HitBox.Health.IsAlive)
        {
            return;
        }

        Entity entity = damageInfo.HitBox.Health.Entity;
        if (entity == null)
        {
            return;
        }

        if (!targetChilled)
            return;

        // The random offset turns the whole ring so bursts don't always line up.
        float offset = UnityEngine.Random.Range(0f, 360f);
        for (int i = 0; i < ProjectileCount.Value; i++)
        {
            // Even spacing plus the offset; e.g. 4 projectiles with offset 30 land at 30, 120, 210
            // and 300 degrees. The float cast avoids integer division, which would give 0.
            float angle = ((float)i / ProjectileCount.Value * 360f) + offset;
            Vector3 direction = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
            // Each projectile starts one unit out from the enemy and one unit up.
            Vector3 position = entity.transform.position + direction + Vector3.up;
            // Projectiles are credited to the damage source of the killing hit and given a
            // lifespan of 1.
            ProjectilePool.Spawn(position, Quaternion.LookRotation(direction), null, true).Initialize(damageInfo.Source.GetComponent<DamageSource>(), Force, 1f);
        }
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_chill_affinity", ProjectileCount));
        return list;
    }
}
