/*
 * Drives an enemy that sweeps a ground-projected laser toward its target and drops damage sources
 * along the path. CanShoot gates an attack on cooldown, range and line of sight, and the caller
 * then runs Behave as a coroutine. Behave steers AimRotation each frame and sets lastSweep when it
 * ends, so the cooldown counts from the end of the last sweep.
 */
using System.Collections;
using UnityEngine;

public class SniperBehaviour : EnemyBehaviour
{
    public float SeekDuration = 2f;
    public float SeekSmooth = 10f;
    public float SeekSpeed = 2f;
    public float Delay = 2f;
    public float DamageSourceInterval = 2f;
    public float MaxDistance = 8f;


    public LineRenderer LineRenderer;
    public Transform AimRotation;
    public LayerMask VisionBlockerMask;
    public DamageSource DamageSourcePrefab;
    public Transform SourceEffect;
    public Transform TargetEffect;
    public LayerMask GroundMask;
    private float lastSweep = 0;

    public bool CanShoot()
    {
        return TimeUtils.Since(lastSweep) > Delay
            && Enemy.Target != null
            && Vector3.Distance(Enemy.Target.position, transform.position) < MaxDistance
            && HasLineOfSightTo(Enemy.Target.position);
    }

    private bool HasLineOfSightTo(Vector3 target)
    {
        var AILookPosition = AimRotation.position + AimRotation.forward;

        Vector3 origin = AimRotation.transform.position + AimRotation.transform.forward;
        Vector3 direction = (target - AILookPosition);
        // The ray starts one unit ahead of the aim pivot and stops one unit short of the target
        // point, so only blockers between them count.
        return !Physics.Raycast(origin, direction.normalized, direction.magnitude - 1, VisionBlockerMask, QueryTriggerInteraction.Ignore);
    }

    public IEnumerator Behave()
    {
        var start = Time.time;
         LineRenderer.enabled = true;
        SourceEffect.gameObject.SetActive(true);
        TargetEffect.gameObject.SetActive(true);

        // The sweep starts two units ahead of the pivot at y = 0, not on the target.
        var targetPosition = AimRotation.position + AimRotation.forward * 2;
        targetPosition.y = 0;
        Vector3 lastEffect = Vector3.zero;
        // Enemy.Target is read unchecked here, so a target must be set when Behave starts, as
        // CanShoot requires.
        Vector3 knownTargetPosition = Enemy.Target.position;//last known position of the target
        while (TimeUtils.Since(start) < SeekDuration && Enemy.Target != null)
        {
            var aimOrigin = AimRotation.position + AimRotation.forward;
            if (HasLineOfSightTo(Enemy.Target.position))// if we can see the target update the known position
                knownTargetPosition = Enemy.Target.position;

            // The aim point holds still for the first half second, then creeps at SeekSpeed units
            // per second, 2 with the defaults.
            if (TimeUtils.Since(start) > .5f)//after half a sec move towards the known position of the target
                targetPosition = Vector3.MoveTowards(targetPosition, knownTargetPosition, Time.deltaTime * SeekSpeed);

            //project target position to ground
            Vector3 groundPosition = targetPosition;
            // Ground within 3 units above or below the aim point is found; with no hit the
            // unprojected point is used.
            var hits = Physics.RaycastAll(targetPosition + Vector3.up * 3, Vector3.down, 6, GroundMask, QueryTriggerInteraction.Ignore);
            foreach (var hit in hits)
            {
                groundPosition = hit.point;
                break;
            }

            AimRotation.forward = (groundPosition - aimOrigin).normalized;

            LineRenderer.SetPosition(0, aimOrigin);
            LineRenderer.SetPosition(1, groundPosition);
            // lastEffect starts at the world origin; with default interval and speed a new source
            // lands roughly once per second while the aim moves.
            if (Vector3.Distance(lastEffect, groundPosition) >= DamageSourceInterval)
            {
                var damagesource = Instantiate(DamageSourcePrefab, groundPosition, Quaternion.identity);
                damagesource.DamageParent = this;
                damagesource.Initialize();
                lastEffect = groundPosition;
            }

            TargetEffect.position = groundPosition;
            yield return null;
        }
        lastSweep = Time.time;
        LineRenderer.enabled = false;
        SourceEffect.gameObject.SetActive(false);
        TargetEffect.gameObject.SetActive(false);
    }


}
