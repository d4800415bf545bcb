/*
 * When a projectile from the spell kills its target, fires two split projectiles from the hit
 * point. One is turned Angle degrees from the original heading, and the other is mirrored to the
 * opposite side. Splits carry this upgrade as their damage parent, which keeps them from splitting
 * again, and they copy the spell's pierce, bounce and damage.
 */
using UnityEngine;
public class SplitOnHitSpellUpgrade : SpellUpgrade
{
    public ProjectilePool ProjectilePool;
    public float Interval = .5f;
    public float Angle = 75;

    private float lastShot;
    private ProjectileSpell projectileSpell;

    public override int Level { get; set; }
    public override int MaxLevel => 1;

    public override void OnEnable()
    {
        base.OnEnable();
        projectileSpell = (ProjectileSpell)Spell;
        Spell.DidDamage += OnSpellDidDamage;
    }

    private void OnDisable()
    {
        Spell.DidDamage -= OnSpellDidDamage;
    }

    private void OnSpellDidDamage(DamageInfo damageInfo)
    {
        if (Level == 0 || damageInfo.Source.DamageParent == this || damageInfo.Source is not Projectile || damageInfo.HitBox.Health.IsAlive)
        {
            return;
        }

        var position = damageInfo.Source.transform.position;
        var direction = damageInfo.Source.transform.forward;
        var splitDirection = Quaternion.Euler(0, Angle, 0) * direction;
        FireProjectile(position, splitDirection, direction);
        FireProjectile(position, Vector3.Reflect(splitDirection, damageInfo.Source.transform.right), direction);
    }

    private void FireProjectile(Vector3 position, Vector3 direction, Vector3 forward)
    {
        // The spawn point is set back one unit along the split direction and one unit along the
        // original heading.
        var projectile = ProjectilePool.Spawn(position - direction - forward, Quaternion.LookRotation(direction, Vector3.up));
        projectile.Initialize(Spell, projectileSpell.GetForce(1), 1);
        projectile.ChargeIndex = -1;
        projectile.DamageParent = this;
        projectile.Pierce = Stats.Pierce.Value;
        projectile.Bounce = Stats.Bounce.Value;
        projectile.SetDamage(Stats.Damage.Value);
    }

    public override string GetLevelUpDescription()
    {
        return "";
    }
}
