/*
 * Beam walker that chases its target. When it has line of sight and TrackCooldown has passed since
 * its last beam, it lowers its aim for a second and sweeps a beam toward the target. The beam
 * point walks toward the target at TrackSpeed for TrackDuration, stops at the first VisionBlocker
 * surface, and drops damage trails along its path. Rotation turns the body and AimRotation the
 * emitter. LateUpdate aims the emitter at the target whenever an Enemy with a ChaserBehaviour is
 * assigned.
 */
using System.Collections;
using UnityEngine;

public class StriderEnemy : BaseEnemy
{
    public float TrackSpeed = 5f;
    public float TrackDuration = 5f;
    public float TrackCooldown = 5f;

    public Transform AimRotation;
    public Transform Rotation;

    public LineRenderer LineRenderer;
    public Transform SourceEffect;
    public Transform TargetEffect;

    public DamageSource DamageTrailPrefab;
    public SoundEffect BeamSound;
    public AnimationCurve BeamWidth;

    private Enemy enemy;
    private EnemyBehaviour currentBehaviour;

    private void LateUpdate()
    {
        if (enemy == null || enemy.Target == null)
        {
            return;
        }

        if (currentBehaviour != null && currentBehaviour is ChaserBehaviour)
        {
            var delta = enemy.Target.position - AimRotation.position;
            AimRotation.forward = delta;
        }
    }

    public override IEnumerator AI()
    {
        transform.forward = (Singleton<RunManager>.Instance.Player.transform.position - transform.position).normalized;

        var wffu = new WaitForFixedUpdate();
        yield return new WaitForSeconds(1f);

        // Set after the 1 s wait, so the first beam comes only once TrackCooldown has passed from
        // then.
        var lastTrack = Time.time;
        while (Health.IsAlive)
        {
            if (Target == null)
            {
                yield return null;
                continue;
            }

            Rotation.forward = Vector3.Slerp(Rotation.forward, (Target.position - Rotation.position).FlatY().normalized, Time.deltaTime * 5f);
            // The cooldown counts from the end of the previous beam, not from its start.
            if (!HasLineOfSightTo(Target.position) || TimeUtils.Since(lastTrack) < TrackCooldown)
            {
                MoveTowards(Target.position, Acceleration);
                yield return wffu;
                AimRotation.forward = Vector3.Slerp(AimRotation.forward, Target.position - AimRotation.position, Time.deltaTime * 5f);
            }
            else
            {
                yield return CoroutineUtils.DurationUpdate(1f, (t) =>
                {
                    AimRotation.forward = Vector3.Lerp(AimRotation.forward, Vector3.down, Time.deltaTime * 5f);
                    return !Health.IsAlive;
                });

                // The beam point starts one unit in front of the body and walks from there. For
                // example, TrackSpeed 5 over a TrackDuration of 5 can carry it 25 units.
                var target = transform.position + transform.forward;
                LineRenderer.enabled = true;
                TargetEffect.gameObject.SetActive(true);
                SourceEffect.gameObject.SetActive(true);

                var lastDamageTrail = Vector3.zero;

                BeamSound.Play(transform.position);

                yield return CoroutineUtils.DurationUpdate(TrackDuration, (t) =>
                {
                    Rotation.forward = Vector3.Slerp(Rotation.forward, (Target.position - Rotation.position).FlatY().normalized, Time.deltaTime * 5f);
                    target = Vector3.MoveTowards(target, Target.position + Vector3.up, Time.deltaTime * TrackSpeed);
                    AimRotation.forward = Vector3.Lerp(AimRotation.forward, target - AimRotation.position, Time.deltaTime * 5f);

                    // The ray starts one unit out along the aim and runs up to 1000 units. On a
                    // hit, the beam point is pulled back to the surface, so a blocker stops it
                    // there.
                    if (Physics.Raycast(AimRotation.position + AimRotation.forward * 1f, (target - AimRotation.position).normalized, out var hit, 1000f, VisionBlockerMask, QueryTriggerInteraction.Ignore))
                    {
                        target = hit.point;
                        TargetEffect.position = hit.point;
                        TargetEffect.up = -hit.normal;

                        // lastDamageTrail starts at the origin, so the first hit spawns a trail
                        // unless it lies within 1.5 units of the origin. After that, trails are
                        // placed more than 1.5 units apart.
                        if (Vector3.Distance(target, lastDamageTrail) > 1.5f)
                        {
                            var trail = Instantiate(DamageTrailPrefab, target, Quaternion.identity);
                            trail.transform.up = hit.normal;
                            lastDamageTrail = target;
                        }
                    }

                    LineRenderer.SetPosition(0, AimRotation.position + AimRotation.forward * 1f);
                    LineRenderer.SetPosition(1, target);
                    LineRenderer.widthMultiplier = BeamWidth.Evaluate(t / TrackDuration);

                    return !Health.IsAlive;
                });

                LineRenderer.enabled = false;
                TargetEffect.gameObject.SetActive(false);
                SourceEffect.gameObject.SetActive(false);

                lastTrack = Time.time;
            }
        }
    }
}
