/*
 * Wanders by picking a new random unit direction every DirectionChangeInterval and pushing along
 * it each physics step until death or abort.
 */
using System;
using System.Collections;
using UnityEngine;

public class MoveRandomlyBehaviour : EnemyBehaviour
{
    public float Acceleration = 10f;
    public float DirectionChangeInterval = 0.5f;
    public EnemyAnimator EnemyAnimator;

    /// <summary>
    /// abort is called without a null check, so callers must pass one.
    /// </summary>
    public IEnumerator Behave(Func<bool> abort)
    {
        var rigidbody = GetComponent<Rigidbody>();
        var lastDirectionChange = Time.time;

        var direction = Vector3.zero;
        var wffu = new WaitForFixedUpdate();
        while (Enemy.Health.IsAlive)
        {
            if (abort())
            {
                break;
            }

            if (Time.time - lastDirectionChange > DirectionChangeInterval)
            {
                // A normalized random circle point gives a unit direction.
                direction = UnityEngine.Random.insideUnitCircle.normalized.AsVector3();
                lastDirectionChange = Time.time;
            }

            yield return wffu;
            rigidbody.AddForce(direction * Acceleration, ForceMode.Acceleration);
            EnemyAnimator.Direction = direction;
        }
        yield return null;
    }
}
