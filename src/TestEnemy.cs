/*
 * Test enemy that waits 2 s, then chases until it is within 10 units with line of sight. In range,
 * it backs off inside 5 units or strafes sideways in a direction that flips every second. Every
 * 1.5 s it strafes at full acceleration for a 0.25 s wind-up, then fires five shots at the target,
 * each followed by another 0.25 s strafe.
 */
using System.Collections;
using UnityEngine;

public class TestEnemy : BaseEnemy
{
    public override IEnumerator AI()
    {
        var wffu = new WaitForFixedUpdate();

        var lastShot = 0f;
        var lastFlip = 0f;
        // Starts at -1, so the first flip, a second in, makes the first strafe go right.
        var flip = -1f;

        yield return new WaitForSeconds(2f);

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

            if (TargetDelta.magnitude < 10f && HasLineOfSightTo(Target.position))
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
                    yield return CoroutineUtils.DurationFixedUpdate(0.25f, (t) =>
                    {
                        MoveTowards(transform.position + transform.right * flip * 5f, Acceleration);
                        return !Health.IsAlive;
                    });

                    // A burst lasts about 1.5 s (six 0.25 s windows). The cooldown is measured
                    // from its end, so bursts start about 3 s apart.
                    for (int i = 0; i < 5; i++)
                    {
                        ShootRegular(Target.position, 25f);
                        yield return CoroutineUtils.DurationFixedUpdate(0.25f, (t) =>
                        {
                            MoveTowards(transform.position + transform.right * flip * 5f, Acceleration);
                            return !Health.IsAlive;
                        });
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
