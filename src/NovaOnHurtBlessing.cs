/*
 * Fires a ring of projectiles from the player whenever they take damage. A health Modified
 * handler, subscribed on the first apply, looks for a negative delta and launches Count
 * projectiles from one unit above the player. Each projectile is spawned from the pool half a unit
 * out along its angle. It gets an alternating speed, five times its damage and the given pierce
 * and bounce counts.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class NovaOnHurtBlessing : Blessing
{
    public LevelStat<int> Count;

    public float Force = 50f;

    public ProjectilePool ProjectilePool;

    public SoundEffect SoundEffect;

    public override int Level
    {
        get
        {
            return Count.Level;
        }
        protected set
        {
            Count.Level = value;
        }
    }

    public override int MaxLevel => Count.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            player.Health.Modified += OnHealthModified;
        }
    }

    private void OnHealthModified(Health health, DamageInfo damageInfo)
    {
        if (!(damageInfo.Delta >= 0f))
        {
            // Every burst uses pierce 1 and no bounces.
            LaunchProjectiles(this.Player.transform.position + Vector3.up, Count.Value, 1, 0);
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        player.Health.Modified -= OnHealthModified;
    }

    private void LaunchProjectile(Vector3 center, float angle, int i, int pierce, int bounces)
    {
        // The rotation about the vertical axis sets both the spawn offset and the facing.
        Quaternion quaternion = Quaternion.AngleAxis(angle, Vector3.up);
        Vector3 position = center + quaternion * Vector3.forward * 0.5f;
        Projectile projectile = ProjectilePool.Spawn(position, quaternion, null, true);
        // Even-indexed projectiles use the full Force and odd ones 80%; e.g. Force 50 gives 50,
        // 40, 50, 40 around the ring.
        projectile.Initialize(this, Force * ((i % 2 == 0) ? 1f : 0.8f), projectile.Lifespan);
        // Applied after Initialize, so it multiplies whatever damage the projectile holds at that
        // point.
        projectile.Damage *= 5f;
        projectile.Bounce = bounces;
        projectile.Pierce = pierce;
    }

    private void LaunchProjectiles(Vector3 position, int count, int pierce, int bounces)
    {
        if (SoundEffect != null)
        {
            SoundEffect.Play(position);
        }
        // A count of zero fires nothing, but the sound still plays.
        for (int i = 0; i < count; i++)
        {
            // Evenly spaced around the ring; with count 5 the step is 72 degrees.
            float angle = 360f / count * i;
            LaunchProjectile(position, angle, i, pierce, bounces);
        }
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_nova_on_hurt_projectile_count", Count));
        return list;
    }
}
