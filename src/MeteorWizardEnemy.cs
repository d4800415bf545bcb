/*
 * Teleporting caster that alternates two phases while it is alive and has a target. First it
 * vanishes and glides to the farthest reachable point on a ring around the target, dropping
 * meteors along the way. Then it rains meteors around the target until the barrage ends or the
 * target comes within TeleportRadius. Each meteor is a coroutine hosted on the RunManager
 * singleton, so a meteor's telegraph keeps running after this enemy is gone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class MeteorWizardEnemy : BaseEnemy
{
    public AnimationCurve TeleportCurve;
    public ParticleSystem ParticleSystem;
    public float TeleportSampleRadius = 10f;
    public float TeleportRadius = 8f;
    public int TeleportSamples = 16;
    public float MeteorRadius = 12f;
    public int MeteorCount = 15;
    public float MeteorCastTime = 0.5f;
    public float MeteorInterval = 0.5f;
    public DamageSource MeteorPrefab;

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (Target == null)
        {
            return;
        }

        var delta = Target.position - transform.position;
        delta.y = 0;
        EnemyAnimator.Direction = delta.normalized;
    }

    private IEnumerator Teleport()
    {
        Squash.DoSquash();
        FlashSprite.Flash();
        yield return new WaitForSeconds(0.25f);
        if (Target == null) yield break;

        SpriteRenderer.enabled = false;

        var samples = new List<Vector3>();
        for (int i = 0; i < TeleportSamples; i++)
        {
            // Angles are evenly spaced around the target; for example, 16 samples are 22.5 degrees
            // apart. A point with no NavMesh within TeleportRadius is dropped.
            float angle = (float)i / TeleportSamples * Mathf.PI * 2f;
            if (NavMesh.SamplePosition(Target.transform.position + new Vector3(Mathf.Cos(angle) * TeleportRadius, 0f, Mathf.Sin(angle) * TeleportRadius), out var hit, TeleportRadius, NavMesh.AllAreas))
            {
                samples.Add(hit.position);
            }
        }

        if (samples.Count > 0)
        {
            // Sorted ascending by distance, so Last picks the sample farthest from where the
            // wizard stands.
            var destination = samples.OrderBy(p => Vector3.Distance(p, transform.position)).Last();
            Rigidbody.velocity = Vector3.zero;
            var startPosition = transform.position;

            // Starts at the origin, so the first glide frame drops a meteor unless the wizard is
            // within 4 units of it. After that, a meteor falls each time the wizard has moved more
            // than 4 units from the last drop.
            var lastPosition = Vector3.zero;
            yield return CoroutineUtils.DurationUpdate(0.6f, (t) =>
            {
                transform.position = Vector3.Lerp(startPosition, destination, TeleportCurve.Evaluate(t / 0.6f));

                if (Vector3.Distance(transform.position, lastPosition) > 4f)
                {
                    Singleton<RunManager>.Instance.StartCoroutine(Meteor(transform.position));
                    lastPosition = transform.position;
                }

                return false;
            });

            // Forces the final spot to destination, whatever value TeleportCurve ends on.
            transform.position = destination;
        }

        SpriteRenderer.enabled = true;
        Squash.DoSquash();
        FlashSprite.Flash();
        yield return new WaitForSeconds(1f);
    }

    private IEnumerator Meteor(Vector3 position)
    {
        // Uses its own fixed 2 s warning, separate from MeteorCastTime.
        var castTime = 2f;
        Singleton<EffectsManager>.Instance.TelegraphDamagePosition(position, 5f, castTime, ColorUtils.Pink);

        yield return new WaitForSeconds(castTime);

        var meteor = Instantiate(MeteorPrefab, position, MeteorPrefab.transform.rotation);
        // A destroyed Unity object compares equal to null. The meteor still lands, but without
        // this enemy as its damage parent and without the cast effects.
        if (this == null)
        {
            yield break;
        }

        meteor.DamageParent = this;

        Squash.DoSquash();
        FlashSprite.Flash();

        ParticleSystem.Emit(50);
    }

    private IEnumerator Meteors()
    {
        EnemyAnimator.IsAttacking = true;
        yield return new WaitForSeconds(MeteorCastTime);
        if (Target != null) Singleton<RunManager>.Instance.StartCoroutine(Meteor(Target.transform.position));

        for (int i = 0; i < MeteorCount; i++)
        {
            if (Target == null)
            {
                break;
            }

            var offset = MeteorRadius;
            var targetPosition = Target.position + Vector2Utils.AsVector3(Random.insideUnitCircle) * offset;
            // The meteor only drops if a NavMesh point exists near the random spot, and it lands
            // on that point.
            if (NavMesh.SamplePosition(targetPosition, out var hit, TeleportRadius, NavMesh.AllAreas))
            {
                Singleton<RunManager>.Instance.StartCoroutine(Meteor(hit.position));
            }

            // Stopping early once the target is within TeleportRadius hands control back to AI,
            // which teleports away next.
            if (TargetWithinTeleportRange())
            {
                break;
            }

            yield return new WaitForSeconds(MeteorInterval);
        }

        EnemyAnimator.IsAttacking = false;
    }

    public override IEnumerator AI()
    {
        // Shown again, as a life that ended mid-teleport left the sprite hidden.
        SpriteRenderer.enabled = true;
        while (Health.IsAlive && Target != null)
        {
            yield return Teleport();
            yield return Meteors();
        }
    }

    private bool TargetWithinTeleportRange()
    {
        return Vector3.Distance(Target.position, transform.position) <= TeleportRadius;
    }
}
