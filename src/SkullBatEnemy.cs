/*
 * Ranged enemy that chases until it is within ShootDistance with line of sight. It then holds its
 * spacing by backing off inside 5 units, or by strafing sideways in a direction that flips every
 * second. Every 1.5 s it strafes at full acceleration for 0.25 s, fires one shot at the target
 * with its sound, then strafes for another 0.25 s.
 */
using System.Collections;
using UnityEngine;

public class SkullBatEnemy : BaseEnemy
{
    public float ShootDistance = 15f;
    public SoundEffect ShootSound;

    public override IEnumerator AI()
    {
        var wffu = new WaitForFixedUpdate();

        var lastShot = 0f;
        var lastFlip = 0f;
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
                    // Both strafe windows return !Health.IsAlive from their callback. The check
                    // after the first window ends AI, so a bat that dies during the wind-up never
                    // fires.
                    yield return CoroutineUtils.DurationFixedUpdate(0.25f, (t) =>
                    {
                        MoveTowards(transform.position + transform.right * flip * 5f, Acceleration);
                        return !Health.IsAlive;
                    });
                    if (!Health.IsAlive) yield break;

                    ShootSound.Play(transform.position);
                    ShootRegular(Target.position, 0f);

                    yield return CoroutineUtils.DurationFixedUpdate(0.25f, (t) =>
                    {
                        MoveTowards(transform.position + transform.right * flip * 5f, Acceleration);
                        return !Health.IsAlive;
                    });

                    EnemyAnimator.IsAttacking = false;
                    // The cooldown counts from the end of the second window, so attacks start at
                    // least 2 s apart: 0.5 s of windows plus 1.5 s.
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
