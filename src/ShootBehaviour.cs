/*
 * Shoots volleys at a target. CanShoot gates on range, cooldown and sight. Behave waits ChargeUp,
 * then for each of ShotCount volleys waits out a stun, aims on the horizontal plane, swells
 * SwellRoot over Interval, fires a spread, and shrinks back over 0.25 s.
 */
using System;
using System.Collections;
using UnityEngine;

public class ShootBehaviour : EnemyBehaviour
{
    [Header("Shooting")]
    public float Interval = 0.25f;
    public float MaxDistance = 7f;
    public float ChargeUp = 0.5f;
    public int SpreadCount = 3;
    public float SpreadCone = 35f;
    public int ShotCount = 3;
    public float ShotForce = 30f;
    public float Cooldown = 2f;
    public float SourceOffset = 1f;
    public int Bounce;
    public Transform SwellRoot;
    public AnimationCurve SwellCurve;

    /// <summary>
    /// Set after each volley, so Cooldown runs from the last volley of a burst.
    /// </summary>
    float lastShot;

    public bool CanShoot()
    {
        return Enemy.Target != null && Vector3.Distance(transform.position, Enemy.Target.position) <= MaxDistance
            && TimeUtils.Since(lastShot) > Cooldown
            && Enemy.HasLineOfSightTo(Enemy.Target.position);
    }

    void LaunchProjectiles(Vector3 direction)
    {
        // Fires 2 * floor(SpreadCount / 2) + 1 projectiles with the outermost at plus and minus
        // SpreadCone. SpreadCount 3 gives -35°, 0° and 35°. SpreadCount 4 gives five shots 17.5°
        // apart. 0 or 1 gives one straight shot.
        var side = Mathf.FloorToInt(SpreadCount / 2f);
        for (var i=-side; i<=side; ++i)
        {
            var angle = (i / Mathf.Max(side, 1f)) * SpreadCone;
            var rotation = Quaternion.Euler(0, angle, 0);
            var projectile = Singleton<ProjectileManager>.Instance.Create(
                transform.position + SourceOffset * direction + Vector3.up, rotation * direction * ShotForce, 1f, 10f);
            projectile.DamageParent = this;
            Singleton<EffectsManager>.Instance.MuzzleFlash(projectile.Position, projectile.Velocity, projectile.Forward, Color.white, 1f);
        }
    }

    public IEnumerator Behave(Func<bool> abort = null)
    {
        var wfs = new WaitForSeconds(Interval);

        var animator = GetComponent<EnemyAnimator>();

        yield return new WaitForSeconds(ChargeUp);
        for (var i=0; i<ShotCount; ++i)
        {
            // Stun pauses the burst without using up a volley.
            while (Enemy.State == EntityState.Stunned)
            {
                yield return null;
            }

            if (!Enemy.Health.IsAlive || (abort != null && abort()) || Enemy.Target == null)
            {
                break;
            }

            // The aim is taken once per volley, before the swell, so a target that moves during
            // Interval is not tracked.
            var delta = Enemy.Target.transform.position - transform.position;
            delta.y = 0f;
            animator.Direction = delta.normalized;

            var flashSprite = Enemy.GetComponent<FlashSprite>();

            animator.IsAttacking = true;

            yield return CoroutineUtils.DurationUpdate(Interval, t =>
            {
                var lerp = t / Interval;
                // The curve value is added to unit scale, so a curve of 0 leaves SwellRoot
                // unchanged.
                var swellScale = 1f + SwellCurve.Evaluate(lerp);
                SwellRoot.transform.localScale = Vector3.one * swellScale;
                return false;
            }, false);

            LaunchProjectiles(delta.normalized);
            // The shrink starts from whatever scale the swell reached.
            var scale = SwellRoot.transform.localScale;

            animator.IsAttacking = false;
            yield return CoroutineUtils.DurationUpdate(0.25f, t =>
            {
                SwellRoot.transform.localScale = Vector3.Lerp(scale, Vector3.one, t / 0.25f);
                return false;
            }, false);

            lastShot = Time.time;
        }
        yield return null;
    }
}
