/*
 * Sniper that keeps within a band between MinDistance and MaxDistance from its target. When too
 * close, it flees toward a point on the far side. When too far or without line of sight, it turns
 * and closes in toward a ring MaxDistance - 2 around the target. Inside the band, it charges a
 * visible aim line that tracks the target and blinks, then fires ShotCount rail shots along the
 * frozen aim, each one knocking it back.
 */
using System.Collections;
using UnityEngine;

public class SniperEnemy : BaseEnemy
{
    [Header("Snipe")]
    public float MinDistance = 5f;
    public float MaxDistance = 10f;
    public float ShootInterval = 1f;
    public float MaxLength = 100f;
    public float PushBack = 10f;
    public int ShotCount = 3;
    public LineRenderer LineRenderer;
    public RailDamage RailDamagePrefab;
    public SoundEffect ChargeSound;
    public SoundEffect ShootSound;

    public override IEnumerator AI()
    {
        var wffu = new WaitForFixedUpdate();

        var wobbleWalk = GetComponentInChildren<WobbleWalk>();

        while (Health.IsAlive)
        {
            if (TargetDelta.magnitude < MinDistance)
            {
                var donutPosition = GetDonutPosition(transform.position - TargetDelta.normalized * MaxDistance, MaxDistance);
                MoveTowards(donutPosition, Acceleration);
            }
            else if (TargetDelta.magnitude > MaxDistance || !HasLineOfSightTo(Target.position))
            {
                TurnTowards(Target.position, 15f);
                MoveTowardsDonut(Target.position, MaxDistance - 2f, Acceleration);
            }
            else
            {
                LineRenderer.enabled = true;
                EnemyAnimator.IsAttacking = true;

                Vector3 startPosition = transform.position + Vector3.up + TargetDelta.normalized * 0.25f;
                Vector3 endPosition = startPosition + TargetDelta.normalized;

                var currentChargeSound = ChargeSound.Play(transform.position);

                yield return SwellThen(1.25f, (t) =>
                {
                    startPosition = transform.position + Vector3.up + TargetDelta.normalized * 0.25f;
                    // While t is under 1, the end point first clamps to any blocker on the current
                    // beam. It then eases toward the target's chest with a Lerp factor of 10 times
                    // frame time (about 0.17 at 60 fps), so the line lags behind a moving target.
                    if (t < 1f)
                    {
                        var delta = endPosition - startPosition;
                        if (Physics.Raycast(startPosition, delta.normalized, out var hit, delta.magnitude, VisionBlockerMask, QueryTriggerInteraction.Ignore))
                        {
                            endPosition = hit.point;
                        }

                        endPosition = Vector3.Lerp(endPosition, Target.position + Vector3.up, Time.deltaTime * 10f);
                        TurnTowards(endPosition, 15f);

                        // Four points: the two ends, plus a point one unit inside each end along
                        // the start-to-end direction.
                        LineRenderer.SetPosition(0, startPosition);
                        LineRenderer.SetPosition(1, startPosition + delta.normalized);
                        LineRenderer.SetPosition(2, endPosition - delta.normalized);
                        LineRenderer.SetPosition(3, endPosition);
                    }
                    else
                    {
                        // Once t reaches 1, the line blinks: it is on while t % 0.1 is under 0.05.
                        // For example, t = 1.13 gives 0.03 (on) and t = 1.17 gives 0.07 (off).
                        LineRenderer.enabled = t % 0.1f < 0.05f;
                    }

                    return false;
                }, false);

                currentChargeSound?.AudioSource?.Stop();
                ShootSound.Play(transform.position);
                LineRenderer.enabled = false;

                // The aim is frozen here, so every shot follows this direction even if the target
                // moves.
                var targetDelta = endPosition - startPosition;

                for (int i = 0; i < ShotCount; i++)
                {
                    yield return SwellThen(0.1f);
                    var position = transform.position + Vector3.up;
                    // Knockback opposes the shot direction and applies PushBack once per shot.
                    Rigidbody.AddForce(-targetDelta.normalized * PushBack, ForceMode.Impulse);
                    Instantiate(RailDamagePrefab, position + targetDelta.normalized.normalized, Quaternion.LookRotation(targetDelta.normalized, Vector3.up))
                        .Initialize(this, i, 1, 0, MaxLength);

                    Squash.DoSquash();
                }

                EnemyAnimator.IsAttacking = false;
            }

            yield return wffu;
        }
    }
}
