/*
 * Adds a backward shot to a projectile or rail spell once its level is above zero. On enable it
 * subscribes to whichever of the two spells sits on the same object. Each rail fires a mirrored
 * rail behind the player, and projectiles fire a backward one no more than once per computed gap.
 */
using UnityEngine;
public class FireBackwardsSpellUpgrade : SpellUpgrade
{
    public float Interval = .5f;

    private ProjectileSpell projectileSpell;
    private RailSpell railSpell;
    private float lastShot;

    public override int Level { get; set; }
    public override int MaxLevel => 1;

    public override void OnEnable()
    {
        base.OnEnable();
        projectileSpell = GetComponent<ProjectileSpell>();
        if (projectileSpell != null)
        {
            projectileSpell.FiredProjectile += OnFiredProjectile;
        }
        railSpell = GetComponent<RailSpell>();
        if (railSpell != null)
        {
            railSpell.FiredRail += OnFiredRail;
        }
    }

    private void OnFiredRail(RailDamage rail, float strengthMultiplier)
    {
        if (Level == 0)
        {
            return;
        }

        // Keeps the muzzle height but subtracts the flat muzzle offset, so the rail starts the
        // same distance behind the player and points opposite the aim direction.
        var sourceOffset = Spell.Player.Aim.ProjectileSource.transform.position - Spell.Player.transform.position;
        var height = sourceOffset.y;
        sourceOffset.y = 0;
        railSpell.FireRail(Spell.Player.transform.position + Vector3.up * height - sourceOffset, -Spell.Player.Aim.AimDirection, rail.ChargeIndex, strengthMultiplier);
    }

    private void OnFiredProjectile(Projectile projectile)
    {
        if (Level == 0)
        {
            return;
        }
        // The gap is the larger of cooldown and fire rate, with 0.1 seconds used when both are
        // zero. For example, a cooldown of 0 and a fire rate of 0.25 give at most one backward
        // shot per 0.25 seconds.
        var interval = Mathf.Max(projectileSpell.Stats.Cooldown.Value, projectileSpell.Stats.FireRate.Value);
        if (interval == 0)
        {
            interval = .1f;
        }
        if (TimeUtils.Since(lastShot) >= interval)
        {
            lastShot = Time.time;
            projectileSpell.LaunchProjectile(-1, 180, 1, 0, 1);
        }
    }
}
