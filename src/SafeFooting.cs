/*
 * Keeps a fallback position for the body and moves it back there, with zero velocity, when pit
 * damage leaves it alive. The position is set at Start and refreshed while the body touches ground
 * within 30 degrees of flat, provided ground lies under all eight probe points around it.
 */
using UnityEngine;

public class SafeFooting : MonoBehaviour
{
    public LayerMask GroundingMask;
    Vector3 lastSafePosition;
    Rigidbody body;
    Health health;

    public void RememberSafePosition()
    {
        lastSafePosition = transform.position;
    }

    void Start()
    {
        RememberSafePosition();
        body = GetComponent<Rigidbody>();
        health = GetComponent<Health>();

        health.Modified += (h, di) =>
        {
            if (di.Type == DamageType.Pit && health.IsAlive)
            {
                TeleportToSafePosition();
            }
        };
    }

    public void TeleportToSafePosition()
    {
        transform.position = lastSafePosition;
        body.velocity = Vector3.zero;
    }

    void OnCollisionStay(Collision other)
    {
        foreach (var cp in other.contacts)
        {
            if (Vector3.Angle(cp.normal, Vector3.up) < 30f)
            {
                for (var j = 0; j < 8; j++)
                {
                    var angle = (j / 8f) * 360f;

                    // Probes eight points one unit out, 45 degrees apart, from one unit up. A miss
                    // within 2 units means an edge is near, so the position is not stored.
                    if (!Physics.Raycast(transform.position + Vector3.up + Quaternion.Euler(0f, angle, 0f) * Vector3.forward, Vector3.down, 2f, GroundingMask, QueryTriggerInteraction.Ignore))
                    {
                        return;
                    }
                }

                // Stores a point 1.5 units back against the direction of travel; at zero velocity
                // the normalized vector is zero, so the current position is stored.
                lastSafePosition = transform.position - body.velocity.normalized * 1.5f;
            }
        }
    }
}
