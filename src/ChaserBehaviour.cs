/*
 * Chases a target either on foot along a NavMesh path or by flying straight at where it was last
 * seen. Behave picks the mode from Flying. The ground mode runs a side coroutine that refreshes
 * path and cornerIndex, which the main loop then consumes corner by corner in physics steps.
 * Random sideways swerves are added only while the target is in sight.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class ChaserBehaviour : EnemyBehaviour
{
    public float Acceleration = 200f;
    public float PathUpdateInterval = 0.25f;
    public float CornerDistanceThreshold = 0.5f;
    public float SwerveChance = 0.25f;
    public float SwerveDuration = 0.5f;

    public bool Flying;
    public EnemyAnimator EnemyAnimator;

    /// <summary>
    /// Shared between the UpdatePath coroutine, which overwrites it, and GroundBehaviour, which
    /// reads it.
    /// </summary>
    private NavMeshPath path;
    private int cornerIndex;
    private float swerve;
    private Vector3 lastKnownTargetPosition;
    private bool hasSeenTarget;

    /// <summary>
    /// Recomputes the full path every PathUpdateInterval and restarts at corner 0. It stops only
    /// when target becomes null.
    /// </summary>
    private IEnumerator UpdatePath(Transform target)
    {
        var wfs = new WaitForSeconds(PathUpdateInterval);

        while (true)
        {
            if (target == null)
            {
                break;
            }
            NavMesh.CalculatePath(transform.position, target.position, NavMesh.AllAreas, path);
            cornerIndex = 0;
            yield return wfs;
        }
    }

    public IEnumerator GroundBehaviour(Transform target, Func<bool> abort = null)
    {
        path = new NavMeshPath();
        var wffu = new WaitForFixedUpdate();
        var body = GetComponent<Rigidbody>();

        // Runs alongside this loop, independently of abort and of this coroutine ending.
        StartCoroutine(UpdatePath(target));
        var lastSwerve = Time.time;

        while (Enemy.Health.IsAlive)
        {
            if (abort != null && abort())
            {
                break;
            }

            // When there is no path yet, or every corner is used, the loop just waits for the next
            // refresh.
            if (path != null && path.corners.Length != 0 && cornerIndex < path.corners.Length)
            {
                var corner = path.corners[cornerIndex];
                if (Vector3.Distance(transform.position, corner) < CornerDistanceThreshold)
                {
                    ++cornerIndex;
                    // Skips the yield, so several already-reached corners can be passed within one
                    // physics step.
                    continue;
                }

                var delta = corner - transform.position;
                if (Enemy.HasLineOfSightTo(Enemy.Target.position))
                {
                    // A swerve may start only while the target is visible and at least three
                    // swerve durations after the last one. The roll happens every physics step.
                    // With SwerveDuration 0.5, a new swerve can begin 1.5 s after the previous
                    // start and lasts 0.5 s.
                    if (TimeUtils.Since(lastSwerve) > (SwerveDuration * 3f) && UnityEngine.Random.value < SwerveChance)
                    {
                        lastSwerve = Time.time;
                        swerve = UnityEngine.Random.Range(0, 2) == 0 ? -1f : 1f;
                    }
                }

                if (TimeUtils.Since(lastSwerve) > SwerveDuration)
                {
                    swerve = 0f;
                }

                // The push turns 70° left or right during a swerve, and swerve is 0 otherwise.
                delta = Quaternion.Euler(0f, swerve * 70f, 0f) * delta;

                // Uses the default force mode, so heavier bodies accelerate less.
                body.AddForce(delta.normalized * Acceleration);
                EnemyAnimator.Direction = Vector3.Slerp(EnemyAnimator.Direction, delta.normalized, Time.deltaTime * 10f);
            }
            yield return wffu;
        }
        yield return null;
    }

    /// <summary>
    /// Flies toward the last position where the target was seen, with vertical error weighted
    /// double. The loop ends when the target has not yet been seen, or when sight is lost within 2
    /// units of it.
    /// </summary>
    public IEnumerator FlyingBehaviour(Transform target, Func<bool> abort = null)
    {
        var wffu = new WaitForFixedUpdate();
        var body = GetComponent<Rigidbody>();

        while (Enemy.Health.IsAlive)
        {
            if (abort != null && abort())
            {
                break;
            }

            // The check adds one unit and HasLineOfSightTo adds another, so the sight line ends
            // two units above the target.
            if (Enemy.HasLineOfSightTo(target.position + Vector3.up))
            {
                lastKnownTargetPosition = target.position;
                hasSeenTarget = true;
            }
            else if (Vector3.Distance(target.position, transform.position) < 2f)
            {
                hasSeenTarget = false;
            }

            if (!hasSeenTarget)
            {
                break;
            }

            var delta = lastKnownTargetPosition - transform.position;
            delta.y *= 2f;
            body.AddForce(delta.normalized * Acceleration);
            EnemyAnimator.Direction = Vector3.Slerp(EnemyAnimator.Direction, delta.normalized, Time.deltaTime * 10f);

            yield return wffu;
        }
    }

    public IEnumerator Behave(Transform target, Func<bool> abort = null)
    {
        if (Flying)
        {
            yield return FlyingBehaviour(target, abort);
        }
        else
        {
            yield return GroundBehaviour(target, abort);
        }
    }

    void OnDrawGizmos()
    {
        if (path == null || path.corners.Length == 0)
        {
            return;
        }

        Gizmos.color = Color.red;
        var position = transform.position;
        foreach (var corner in path.corners)
        {
            Gizmos.DrawSphere(corner, 0.25f);
            Gizmos.DrawLine(position, corner);
            position = corner;
        }
    }
}
