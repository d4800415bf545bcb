/*
 * Casts a held beam: while the button is down and the spell can cast, LifeCycle runs Beam, then
 * calls EndCast and Cooldown. Beam locks onto the nearest HitBox found by a sphere cast along the
 * aim and keeps that target for the rest of the cast. Each frame it eases the beam's end toward
 * the target or the range limit and damps the target's rigidbody. It also deals periodic electric
 * damage that grows with hold time, heals the player a share of it, and bends the line renderer's
 * points. It stops on release, when the player can't act, when the duration runs out or when the
 * target dies.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class BeamSpell : Spell
{
    public LineRenderer LineRenderer;
    public AnimationCurve TargetCurve, HeightCurve;
    public LayerMask TargetMask;
    public Color Color;
    public float EndSmooth = 10f, SegmentSmooth = 100f;
    public int Segments = 20;
    public float Damp = 10f;
    public float HealthPerDamage = 0.25f;
    public float Interval = 0.2f;
    public float DamageIncreasePerSecond = 10f;
    public ProjectilePool TargetDeathEffect;
    public float TargetDeathEffectLifespan = 3f;

    public override IEnumerator LifeCycle()
    {
        while (true)
        {
            if (!ButtonPressed || !CanCast())
            {
                yield return null;
                continue;
            }

            StartCast();

            yield return Beam();

            EndCast();

            yield return Cooldown();
        }
    }

    IEnumerator Beam()
    {
        var start = Time.time;
        var endPosition = Player.Aim.ProjectileSource.position;
        var positions = new Vector3[Segments];
        var angles = new Quaternion[Segments];
        LineRenderer.positionCount = Segments;
        float lastDamage = 0f;
        LineRenderer.enabled = true;
        var targetHitBox = (HitBox)null;
        Rigidbody rigidbody = null;
        float duration = 0f;

        while (ButtonPressed && Player.CanAct)
        {
            duration += Time.deltaTime;

            if (targetHitBox == null)
            {
                // Picks the closest hit that carries a HitBox. With none, FirstOrDefault yields a
                // default tuple, so the target stays null and the search repeats next frame.
                var nearestHit = Physics.SphereCastAll(Player.Aim.ProjectileSource.position, Stats.Radius.Value, Player.Aim.AimDirection, Stats.Range.Value, TargetMask, QueryTriggerInteraction.Ignore)
                    .Select(rch => (rch, rch.collider.GetComponent<HitBox>()))
                    .Where(hit => hit.Item2 != null)
                    .OrderBy(hit => hit.rch.distance)
                    .FirstOrDefault();

                targetHitBox = nearestHit.Item2;
                rigidbody = nearestHit.rch.rigidbody;
            }

            var playerProjectileSourcePosition = Player.Aim.ProjectileSource.position;
            var aimDirection = Player.Aim.AimDirection;

            if (targetHitBox == null)
            {
                endPosition = Vector3.Lerp(endPosition, playerProjectileSourcePosition + aimDirection * Stats.Range.Value, Time.deltaTime * EndSmooth);
            }
            else
            {
                // A locked target pulls the end twice as fast as free aiming, toward a point one
                // unit above the target's pivot.
                endPosition = Vector3.Lerp(endPosition, targetHitBox.transform.position + Vector3.up, Time.deltaTime * EndSmooth * 2f);
            }

            // Damage grows with hold time; for example, Damage 5 after 1.5 seconds at the default
            // 10 per second gives 20 per tick.
            var damage = Stats.Damage.Value + TimeUtils.Since(start) * DamageIncreasePerSecond;
            var direction = endPosition - playerProjectileSourcePosition;

            if (Damp != 0f && rigidbody != null)
            {
                // Applies an acceleration opposite the target's velocity, scaled by Damp, so the
                // held target is slowed every frame.
                rigidbody.AddForce(rigidbody.velocity * -Damp, ForceMode.Acceleration);
            }

            // Hits are spaced by Interval, because lastDamage is reset after each hit.
            if (targetHitBox != null && TimeUtils.Since(lastDamage) > Interval)
            {
                var damageInfo = new DamageInfo()
                {
                    Source = this,
                    Delta = -damage,
                    HitBox = targetHitBox,
                    Type = DamageType.Electric,
                    Position = playerProjectileSourcePosition
                };

                targetHitBox.DoDamage(damageInfo);
                // Healing is a fixed share of damage dealt; for example, 20 damage at 0.25 heals
                // 5.
                Player.Heal(HealthPerDamage * damage, this);

                // A kill ends the beam at once, skipping the duration check. The optional death
                // effect then lives Duration times TargetDeathEffectLifespan.
                if (!targetHitBox.Health.IsAlive)
                {
                    if (TargetDeathEffect != null)
                    {
                        var projectile = TargetDeathEffect.Spawn(endPosition, null);
                        projectile.DamageParent = this;
                        projectile.Initialize(this, 0f, Stats.Duration.Value * TargetDeathEffectLifespan);
                    }

                    LineRenderer.enabled = false;
                    yield break;
                }

                EffectsManager.Instance.ProjectileHit(endPosition, endPosition - direction.normalized * 0.5f, -direction.normalized, Color, 1f);
                lastDamage = Time.time;
            }

            for (var j = 0; j < Segments; j++)
            {
                var t = (float)j / Segments;

                var angle = Quaternion.LookRotation(direction.normalized);

                if (j == 0)
                {
                    angles[j] = angle;
                }
                else
                {
                    // Each segment's rotation chases the previous segment's, so a turning aim
                    // ripples along the beam instead of snapping. The first segment follows the
                    // current direction directly.
                    angles[j] = Quaternion.Slerp(angles[j], angles[j - 1], Time.deltaTime * SegmentSmooth);
                }

                // TargetCurve blends each point from the lagging arc (0) to the straight line (1),
                // and HeightCurve adds lift. Because t tops out at (Segments-1)/Segments, the last
                // point stops short of the end.
                positions[j] = Vector3.Lerp(playerProjectileSourcePosition + angles[j] * Vector3.forward * (t * direction.magnitude), playerProjectileSourcePosition + t * direction, TargetCurve.Evaluate(t)) + Vector3.up * HeightCurve.Evaluate(t);
            }

            LineRenderer.SetPositions(positions);
            // Progress can pass 1 on the final frame; for example, a duration of 3.02 against 3
            // gives about 1.007 just before the break.
            ComposedSpell.CurrentStateProgress = duration / Stats.Duration.Value;
            ComposedSpell.CurrentStateDuration = Stats.Duration.Value;

            if (duration > Stats.Duration.Value)
            {
                break;
            }

            yield return null;
        }

        LineRenderer.enabled = false;
    }
}
