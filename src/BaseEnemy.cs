/*
 * Base component for pooled, physics-driven enemies: it registers with the enemy manager on spawn,
 * starts the AI coroutine on later enables, and reacts to health changes with a flash, a squash
 * and, once, a death sequence that pays out currency and returns the object to its pool.
 * Subclasses override AI and build it from the helpers here. MoveTowards steers along a NavMesh
 * path that is recomputed at most once a second. JumpTowards, SwellThen and the shooting and melee
 * methods drive attacks. FixedUpdate adds footstep sounds and an extra downward pull while
 * airborne.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System.Linq;

/// <summary>
/// Unity adds these components when this one is added, so the GetComponent calls in Initialize and
/// the FlashSprite and EnemyAnimator uses rely on them.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(FlashSprite))]
[RequireComponent(typeof(HitBox))]
[RequireComponent(typeof(EnemyAnimator))]
public class BaseEnemy : Entity, IPoolObject<BaseEnemy>
{
    [Header("Classification")]
    public bool MiniBoss;
    public LayerMask GroundMask;
    [Header("Movement")]
    public float Acceleration = 50f;
    public float JumpHeight = 2f;
    [Header("Vision")]
    public Transform Target;
    public LayerMask VisionBlockerMask;
    [Header("Graphics")]
    public SpriteRenderer SpriteRenderer;
    [Header("Effects")]
    public Transform SwellRoot;
    public AnimationCurve SwellCurve;
    public Squash Squash;
    [Header("Jump")]
    public AnimationCurve JumpHeightCurve;
    public AnimationCurve JumpSpeedCurve;
    public SoundEffect JumpSoundEffect;
    public SoundEffect LandSoundEffect;
    /// <summary>
    /// Set by Spawn. Nothing in this class clears it, so once spawned, every later OnEnable
    /// restarts AI.
    /// </summary>
    protected bool spawned;
    public Rigidbody Rigidbody { get; private set; }
    public FlashSprite FlashSprite { get; private set; }
    public EnemyAnimator EnemyAnimator { get; private set; }
    public Vector3 TargetDelta => Target == null ? Vector3.zero : Target.position - transform.position;
    public bool HasDied { get; private set; }
    /// <summary>
    /// Index into path.corners of the corner being steered toward. UpdatePath resets it to 0
    /// whenever a new path is computed.
    /// </summary>
    private int cornerIndex;
    /// <summary>
    /// Time of the last successful path calculation, set slightly in the future. UpdatePath
    /// compares it against a one-second throttle.
    /// </summary>
    private float lastPathfind;
    private NavMeshPath path;
    public SoundEffect FootStepSound;

    /// <summary>
    /// Implemented explicitly, so this class reaches it only through a cast to the interface, as in
    /// DoDespawn.
    /// </summary>
    ObjectPool<BaseEnemy> IPoolObject<BaseEnemy>.Pool { get; set; }

    /// <summary>
    /// Clears HasDied so a reused object can die again, and falls back to the run's player as
    /// Target when none was assigned.
    /// </summary>
    public override void Spawn()
    {
        base.Spawn();
        HasDied = false;
        Singleton<EnemyManager>.Instance.Add(this);
        if (Target == null)
        {
            Target = Singleton<RunManager>.Instance.Player.transform;
        }
        spawned = true;
    }

    public override void Despawn()
    {
        base.Despawn();
        // Iterates a copy, so the loop stays valid if Remove changes StatusEffects.
        foreach (var statusEffect in StatusEffects.ToArray())
        {
            statusEffect.Remove();
        }
        Singleton<EnemyManager>.Instance.Remove(this);
        // Also ends the AI coroutine and any jump or swell still running, so nothing keeps moving
        // a despawned object.
        StopAllCoroutines();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Enables that happen before the first Spawn do not start AI.
        if (spawned)
        {
            StartCoroutine(AI());
        }
    }

    IEnumerator WaitAI()
    {
        yield return new WaitForSeconds(2f);
        yield return AI();
    }

    public override void Initialize()
    {
        base.Initialize();
        Rigidbody = GetComponent<Rigidbody>();
        FlashSprite = GetComponent<FlashSprite>();
        EnemyAnimator = GetComponent<EnemyAnimator>();
        // An assigned Squash takes precedence. Otherwise the first one found in children is used,
        // and it may still be null.
        if (Squash == null)
        {
            Squash = GetComponentInChildren<Squash>();
        }
        Health.Modified += OnHealthModified;
    }

    /// <summary>
    /// A negative Delta counts as damage and gives visual feedback. Healing (a positive Delta) only
    /// reaches the death check.
    /// </summary>
    public virtual void OnHealthModified(Health health, DamageInfo damageInfo)
    {
        if (damageInfo.Delta < 0)
        {
            FlashSprite.Flash();
            if (Squash != null)
            {
                Squash.DoSquash(1f);
            }
        }
        // HasDied makes OnDeath run once, even if further health changes arrive after health
        // reaches zero.
        if (!HasDied && !health.IsAlive)
        {
            HasDied = true;
            OnDeath(damageInfo);
        }
    }

    /// <summary>
    /// Currency equals maximum health rounded to an int, for example Max 12.4 pays out 12. The
    /// position is read before DoDespawn hands the object back to the pool.
    /// </summary>
    public virtual void OnDeath(DamageInfo damageInfo)
    {
        Singleton<PickupManager>.Instance.SpawnCurrency(Mathf.RoundToInt(Health.Max), this.transform.position);
        var position = this.transform.position;
        Singleton<EffectsManager>.Instance.SpawnEnemyDeath(position);
        Singleton<CameraShake>.Instance.Shake(position, 0.25f);
        DoDespawn();
    }

    /// <summary>
    /// Returns the object to the pool it came from rather than destroying it.
    /// </summary>
    public override void DoDespawn()
    {
        ((IPoolObject<BaseEnemy>)this).Pool.Despawn(this);
    }

    /// <summary>
    /// Default behaviour waits one frame and ends. Subclasses replace it with their loop.
    /// </summary>
    public virtual IEnumerator AI()
    {
        yield return null;
    }

    /// <summary>
    /// Works on the flattened horizontal delta. With smooth 5 at 60 fps, each call turns forward
    /// about 8% of the way toward the target direction.
    /// </summary>
    public void TurnTowards(Vector3 position, float smooth = 5f, bool rotate = false)
    {
        var delta = position - transform.position;
        delta = Vector3Utils.FlatY(delta);
        if (rotate)
        {
            transform.forward = Vector3.Slerp(transform.forward, delta.normalized, Time.deltaTime * smooth);
        }

        if (SpriteRenderer != null)
        {
            // Flips by world x, so the sprite faces left whenever the point lies toward negative
            // x, regardless of rotation.
            SpriteRenderer.flipX = delta.x < 0f;
        }
    }

    /// <summary>
    /// A far-past timestamp and a null path make the next UpdatePath allocate a path and
    /// recalculate at once instead of waiting out the throttle.
    /// </summary>
    protected void ResetPathFinding()
    {
        path = null;
        lastPathfind = -999f;
    }

    private void UpdatePath(Vector3 position)
    {
        if (path == null)
        {
            path = new NavMeshPath();
        }

        // Within one second of the last successful calculation, the existing path and cornerIndex
        // are kept.
        if (TimeUtils.Since(lastPathfind) < 1f)
        {
            return;
        }

        if (NavMesh.CalculatePath(transform.position, position, NavMesh.AllAreas, path))
        {
            // The random future offset of up to 0.1 s spreads recalculations of many enemies over
            // different frames.
            lastPathfind = Time.time + UnityEngine.Random.value * 0.1f;
            cornerIndex = 0;
        }
        else
        {
            // When no path reaches the exact point, it is snapped to the NavMesh within 10 units
            // and tried again. If that also fails, lastPathfind stays old, so the next call
            // retries immediately.
            var hit = new NavMeshHit();
            if (NavMesh.SamplePosition(position, out hit, 10f, NavMesh.AllAreas))
            {
                if (NavMesh.CalculatePath(transform.position, hit.position, NavMesh.AllAreas, path))
                {
                    lastPathfind = Time.time + UnityEngine.Random.value * 0.1f;
                    cornerIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// Returns the enemy's own position when there are no corners or all have been passed.
    /// MoveTowards then treats that as an arrival.
    /// </summary>
    Vector3 NextPathCorner(Vector3 position)
    {
        UpdatePath(position);
        if (path.corners.Length == 0 || cornerIndex >= path.corners.Length)
        {
            return transform.position;
        }
        return path.corners[cornerIndex];
    }

    /// <summary>
    /// Returns true on arrival, either within stopDistance of the goal or after the last corner.
    /// Otherwise it pushes toward the next corner and returns false. It advances at most one corner
    /// per call, and the first corner, the path's start point, is normally skipped this way.
    /// </summary>
    public bool MoveTowards(Vector3 position, float acceleration, float stopDistance = 1f, float rotationOffset = 0f)
    {
        if (Vector3.Distance(transform.position, position) <= stopDistance)
        {
            return true;
        }

        var cornerPosition = NextPathCorner(position);
        // The 0.5 radius decides when a corner counts as reached. With an empty path, the own
        // position is returned, so the distance is 0, cornerIndex passes the length, and the
        // method reports true.
        if (Vector3.Distance(transform.position, cornerPosition) < 0.5f)
        {
            ++cornerIndex;
            if (cornerIndex >= path.corners.Length)
            {
                return true;
            }
            cornerPosition = NextPathCorner(position);
        }

        var delta = cornerPosition - transform.position;
        if (delta.magnitude > 0.1f)
        {
            // Acceleration mode ignores mass. rotationOffset turns the push around the vertical
            // axis, so 90 pushes sideways to the path.
            Rigidbody.AddForce(Quaternion.AngleAxis(rotationOffset, Vector3.up) * delta.normalized * acceleration, ForceMode.Acceleration);
        }

        return false;
    }

    /// <summary>
    /// Samples eight points at 45° steps on a circle of the given radius around the enemy itself,
    /// snaps each to the NavMesh within 10 units, and picks the one whose distance to position is
    /// closest to radius. For example, with radius 5 and the target 5 units east, the east sample
    /// lies about 0 units from the target, so it scores |0 - 5| = 5, while a sample north scores
    /// about |7.07 - 5| = 2.07 and wins.
    /// </summary>
    public Vector3 GetDonutPosition(Vector3 position, float radius)
    {
        var positions = new List<Vector3>();
        for (var i = 0; i < 8; ++i)
        {
            var angle = (i / 8f) * 360f;
            var rotation = Quaternion.Euler(0, angle, 0);
            NavMeshHit hit;
            if (NavMesh.SamplePosition(transform.position + rotation * Vector3.forward * radius, out hit, 10f, NavMesh.AllAreas))
            {
                positions.Add(hit.position);
            }
        }

        if (positions.Count > 0)
        {
            return positions.OrderBy(p => Mathf.Abs(Vector3.Distance(position, p) - radius)).First();
        }
        // With no NavMesh near any sample, the enemy's current position is the result, so
        // MoveTowardsDonut then adds no force.
        return transform.position;
    }

    public void MoveTowardsDonut(Vector3 position, float radius, float acceleration)
    {
        var donut = GetDonutPosition(position, radius);
        // The arrival result is discarded, and the default 1-unit stopDistance applies.
        MoveTowards(donut, acceleration);
    }

    /// <summary>
    /// Aims length units toward position, snapped to the NavMesh within 3 units. Only moves longer
    /// than 3 units become a jump arc; shorter ones get a single MoveTowards push.
    /// </summary>
    public IEnumerator JumpTowards(Vector3 position, float length, Action landed = null)
    {
        var delta = position - transform.position;
        var destination = transform.position + delta.normalized * length;
        NavMeshHit hit;
        if (NavMesh.SamplePosition(destination, out hit, 3f, NavMesh.AllAreas))
        {
            destination = hit.position;
        }
        delta = destination - this.transform.position;

        var start = transform.position;

        if (delta.magnitude > 3f)
        {
            // Duration grows with distance and JumpHeight. For example, distance 9 and JumpHeight
            // 2 give 0.25 + (9 / 15) * 2 / 3 = 0.65 s.
            var duration = 0.25f + (delta.magnitude / 15f) * JumpHeight / 3.0f;

            if (JumpSoundEffect != null)
            {
                JumpSoundEffect.Play(transform.position, 1f, 1f);
            }

            yield return CoroutineUtils.DurationFixedUpdate(duration, t =>
            {
                var height = JumpHeightCurve.Evaluate(t / duration);
                SwellRoot.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.85f, 1.5f, 0.85f), height);
                // Horizontal progress follows JumpSpeedCurve. The vertical offset is the height
                // curve times the smaller of JumpHeight and distance, so short hops stay low.
                var jumpDestination = Vector3.Lerp(start, destination, JumpSpeedCurve.Evaluate(t / duration)) + height * Vector3.up * Mathf.Min(JumpHeight, delta.magnitude);
                Rigidbody.MovePosition(jumpDestination);

                return !Health.IsAlive;
            }, false);

            if (LandSoundEffect != null)
            {
                LandSoundEffect.Play(transform.position, 1f, 1f);
            }

            // Runs after the arc and before the landing squash, including when the arc ended early
            // because the enemy died.
            landed?.Invoke();

            // Landing squash starts wide and flat at 1.5 by 0.5 and eases back to unit scale over
            // 0.25 s.
            yield return CoroutineUtils.DurationFixedUpdate(0.25f, t =>
            {
                SwellRoot.localScale = Vector3.Lerp(new Vector3(1.5f, 0.5f, 1.5f), Vector3.one, t / 0.25f);
                return !Health.IsAlive;
            }, false);
        }
        else
        {
            MoveTowards(position, Acceleration);
        }
        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Starts far in the past, so a new enemy counts as airborne and gets the extra pull until the
    /// ground ray first hits.
    /// </summary>
    private float lastGrounded = -100f;
    /// <summary>
    /// Starts at the origin, so an enemy spawned more than 2 units away plays a footstep on its
    /// first physics step.
    /// </summary>
    private Vector3 lastFootStepPosition = Vector3.zero;

    /// <summary>
    /// Casts from one unit above the enemy to one unit above the target. Returns true when no
    /// VisionBlockerMask collider is hit.
    /// </summary>
    public bool HasLineOfSightTo(Vector3 target)
    {
        var origin = transform.position + Vector3.up;
        var delta = (target + Vector3.up) - origin;
        // The ray stops one unit short of the target point, so a blocker in that last unit does
        // not break sight.
        return !Physics.Raycast(origin, delta.normalized, delta.magnitude - 1f, VisionBlockerMask, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Stretches SwellRoot toward a tall, thin shape along SwellCurve over duration. It ends early
    /// when update returns true, or on death unless ignoreAlive is set. The scale is left where the
    /// curve stopped.
    /// </summary>
    public IEnumerator SwellThen(float duration = 0.5f, Func<float, bool> update = null, bool fixedUpdate = false, bool ignoreAlive = false)
    {
        var startScale = Vector3.one;
        var endScale = new Vector3(0.75f, 1.25f, 0.75f);
        yield return CoroutineUtils.Duration(duration, t =>
        {
            var lerp = t / duration;
            SwellRoot.localScale = Vector3.Lerp(startScale, endScale, SwellCurve.Evaluate(lerp));
            var aborted = !Health.IsAlive && !ignoreAlive;
            return update?.Invoke(t) == true || aborted;
        }, fixedUpdate);
    }

    /// <summary>
    /// Fires one projectile from one unit up and one unit along the aim, at 12 times speed units
    /// per second. The aim keeps the vertical part of the delta to position.
    /// </summary>
    public FastProjectile ShootRegular(Vector3 position, float inaccuracy = 0f, float speed = 1f)
    {
        // Yaws the aim by a random angle within plus or minus inaccuracy degrees.
        var delta = Quaternion.Euler(0f, UnityEngine.Random.Range(-inaccuracy, inaccuracy), 0f) * (position - transform.position);
        var projectile = Singleton<ProjectileManager>.Instance.Create(transform.position + Vector3.up + delta.normalized, delta.normalized * 12f * speed, 1.25f, 20f);
        Singleton<EffectsManager>.Instance.MuzzleFlash(projectile.Position, projectile.Velocity, projectile.Forward, ColorUtils.Pink, 1f);
        return projectile;
    }

    /// <summary>
    /// Fires 2 * floor(coneCount / 2) + 1 shots, so an even count rounds up to the next odd. The
    /// outermost shots sit at plus and minus coneAngle from direction.
    /// </summary>
    public void ShootRegularCone(Vector3 direction, int coneCount, float coneAngle, float speed = 1f)
    {
        var side = Mathf.FloorToInt(coneCount / 2f);
        for (var i=-side; i<=side; ++i)
        {
            // For example, coneCount 5 gives side 2 and angles -coneAngle, -coneAngle / 2, 0,
            // coneAngle / 2, coneAngle. For counts 0 or 1, Max avoids dividing by zero and the
            // single shot goes straight.
            var angle = (i / Mathf.Max(side, 1f)) * coneAngle;
            var rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(0f, angle, 0f);
            ShootRegular(transform.position + rotation * Vector3.forward, 0f, speed);
        }
    }

    /// <summary>
    /// Spawns the pooled melee hitbox one direction-length in front, credits damage to this enemy,
    /// and ends the attacking animation state.
    /// </summary>
    public DamageSource Melee(Vector3 direction)
    {
        var damageSource = Singleton<ObjectPoolManager>.Instance.EnemyMelee.Spawn(
            transform.position + direction, Quaternion.LookRotation(direction.normalized), null, true);
        damageSource.DamageParent = this;
        EnemyAnimator.IsAttacking = false;
        return damageSource;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (FootStepSound != null)
        {
            // Plays a step for every 2 units moved. Vertical movement and being shoved also count.
            if (Vector3.Distance(lastFootStepPosition, transform.position) > 2f)
            {
                FootStepSound.Play(transform.position, 1f, 1f);
                lastFootStepPosition = transform.position;
            }
        }

        // Ground within half a unit below the pivot counts: the ray starts 0.5 up and runs 1 unit
        // down.
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, 1f, GroundMask, QueryTriggerInteraction.Ignore))
        {
            lastGrounded = Time.time;
        }
        // After 0.1 s without ground, adds 50 units per second squared of downward acceleration on
        // top of gravity. The null check covers calls before Initialize has cached the body.
        if (TimeUtils.Since(lastGrounded) > 0.1f && Rigidbody != null)
        {
            Rigidbody.AddForce(Vector3.down * 50f, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Draws the current path in the editor as red spheres joined by lines, starting from the
    /// enemy.
    /// </summary>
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
