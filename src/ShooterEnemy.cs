/*
 * Ranged enemy that chases until it is within ShootDistance with line of sight. In range, it backs
 * off when nearer than 5 units; otherwise it strafes along its right axis, in a direction that
 * flips every second. Every 1.5 s it fires ShotCount cones of ConeCount shots spread over
 * ConeAngle. Each cone follows a ShotInterval swell spent strafing at full acceleration.
 */
using System.Collections;
using UnityEngine;

public class ShooterEnemy : BaseEnemy
{
    [Header("Shooting")]
    public float ShootDistance = 15f;
    public int ShotCount = 3;
    public int ConeCount = 3;
    public float ShotInterval = 0.25f;
    public float ConeAngle = 30f;

    public override IEnumerator AI()
    {
        var wffu = new WaitForFixedUpdate();

        var lastShot = 0f;
        var lastFlip = 0f;
        // Sign of the strafe. It starts at -1, and the first flip after the 1 s wait makes the
        // first strafe go right.
        var flip = -1f;

        yield return new WaitForSeconds(1f);

        while (Health.IsAlive)
        {
            yield return wffu;

            if (Target == null)
            {
                continue;
            }

            TurnTowards(Target.position, 5f);

            if (TimeUtils.Since(lastFlip) > 1f)
            {
                flip *= -1f;
                lastFlip = Time.time;
            }

            if (TargetDelta.magnitude < ShootDistance && HasLineOfSightTo(Target.position))
            {
                if (TargetDelta.magnitude < 5f)
                {
                    MoveTowards(transform.position - TargetDelta.normalized * 5f, Acceleration * 0.5f);
                }
                else
                {
                    MoveTowards(transform.position + transform.right * flip * 5f, Acceleration * 0.5f);
                }

                if (TimeUtils.Since(lastShot) > 1.5f)
                {
                    EnemyAnimator.IsAttacking = true;
                    for (int i = 0; i < ShotCount; i++)
                    {
                        FlashSprite.Flash();
                        yield return SwellThen(ShotInterval, (t) =>
                        {
                            MoveTowards(transform.position + transform.right * flip * 5f, Acceleration);
                            return false;
                        }, true);

                        // TargetDelta is read after each swell, so every cone aims at where the
                        // target is at that moment.
                        ShootRegularCone(TargetDelta.normalized, ConeCount, ConeAngle);
                    }

                    EnemyAnimator.IsAttacking = false;
                    lastShot = Time.time;
                }
            }
            else
            {
                EnemyAnimator.IsAttacking = false;
                MoveTowards(Target.position, Acceleration);
            }
        }
    }
}
