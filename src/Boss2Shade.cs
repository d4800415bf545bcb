/*
 * Drives a physics-based minion of Boss2 that chases or circles the player along NavMesh paths,
 * then attacks with melee lunges or projectile patterns. AI() has to run first as a coroutine. It
 * caches the Animator and Rigidbody, counts damage that lands on this object's HitBox through the
 * boss's shared Health event, and then runs the Melee or Ranged loop chosen by Mode. Both loops
 * steer with UpdatePath, then GetPathDirection and TurnTowardsDirection, and call DodgeIfNeeded,
 * which turns the counted damage into a sideways burst. IsDead is checked again after waits
 * because the object or its boss can be destroyed while a coroutine is paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class Boss2Shade : Entity
{
    private bool IsDead {
        get {
            // Unity's overloaded == makes this == null true once the object is destroyed. Because
            // body is only assigned in AI(), IsDead also reads true before AI() has run.
            return (this == null) || (Boss == null) || (transform == null) || (body == null);
        }
    }

    public Transform Target;
    public Transform Look;
    public Boss2 Boss;
    public Transform ProjectileSource;
    public Boss2ShadeMode Mode;
    public XftWeapon.XWeaponTrail WeaponTrail;
    public DamageSphere MeleeDamage;
    public float Acceleration = 30f;
    public float DodgeDamage = 50f;
    public float DodgeForce = 100f;
    public float DodgeInterval = 2f;
    [Header("Melee")]
    public float MeleeAcceleration = 50f;
    public float MeleeRange = 10f;
    public float MeleeInterval = 5f;
    [Header("Ranged")]
    public float ProjectileForce = 30f;
    public float ProjectileDamage = 10f;
    public float DesiredRange = 30f;

    private Animator animator;
    private Rigidbody body;
    private NavMeshPath path;
    /// <summary>
    /// -1 means there is no usable path. After a successful UpdatePath this is 1, because corner 0
    /// of a NavMesh path is the start position.
    /// </summary>
    private int cornerIndex = -1;

    /// <summary>
    /// Filled by the health handler set up in AI(). DodgeIfNeeded resets it to 0 when a dodge
    /// starts.
    /// </summary>
    private float damageTaken;
    private float lastDodge;

    public override void Update()
    {
        base.Update();
        // If the shade falls below y = -5, it is put back at its parent's position, so it needs a
        // parent.
        if (transform.position.y < -5)
        {
            transform.position = transform.parent.position;
        }
    }

    public bool UpdatePath(Vector3 destination)
    {
        if (IsDead) { return false; }
        if (path == null)
        {
            path = new NavMeshPath();
        }
        // The same NavMeshPath instance is refilled on every call, and the cursor is reset either
        // way.
        var result = NavMesh.CalculatePath(transform.position, destination, NavMesh.AllAreas, path);
        if (result)
        {
            cornerIndex = 1;
            return result;
        }
        else
        {
            cornerIndex = -1;
            return result;
        }
    }

    private Vector3? GetPathDirection()
    {
        if (IsDead) { return null; }
        // Returns null when there is no path or when every corner has been consumed.
        if (cornerIndex < 0 || path == null || cornerIndex >= path.corners.Length)
        {
            return null;
        }
        var corner = path.corners[cornerIndex];
        // Within 0.5 units of the current corner, the cursor moves on by one corner per call. With
        // 3 corners, reaching index 2 moves it to 3 and the method returns null, meaning arrived.
        if (Vector3.Distance(transform.position, corner) < 0.5f)
        {
            cornerIndex += 1;
            if (cornerIndex >= path.corners.Length)
            {
                return null;
            }
            corner = path.corners[cornerIndex];
        }
        var direction = corner - transform.position;
        return direction.normalized;
    }

    private void TurnTowardsDirection(Vector3 direction)
    {
        if (IsDead) { return; }
        // Look turns three times faster than the root. With a fixedDeltaTime of 0.02, they cover
        // 30% and 10% of the remaining angle per call.
        Look.transform.forward = Vector3.Slerp(Look.transform.forward, direction, Time.fixedDeltaTime * 15);
        transform.forward = Vector3.Slerp(transform.forward, direction, Time.fixedDeltaTime * 5);
    }

    public virtual IEnumerator AI()
    {
        animator = GetComponent<Animator>();
        body = GetComponent<Rigidbody>();
        var hitBox = GetComponent<HitBox>();
        // Only deltas that are zero or negative on this shade's own hitbox count, and they are
        // stored as positive damage, so a Delta of -12 adds 12.
        Boss.Health.Modified += (h, di) =>
        {
            if ((di.Delta <= 0) && (di.HitBox == hitBox))
            {
                damageTaken += -di.Delta;
            }
        };
        // Starts with the weapon trail and the damage sphere switched off.
        EndMelee();
        Target = Singleton<RunManager>.Instance.Player.transform;
        if (Mode == Boss2ShadeMode.Melee)
        {
            // Yielding the nested IEnumerator runs the chosen loop to its end before AI()
            // completes.
            yield return Melee();
        }
        else if (Mode == Boss2ShadeMode.Ranged)
        {
            yield return Ranged();
        }
    }

    private IEnumerator DodgeIfNeeded()
    {
        // With the defaults, a dodge needs more than 50 damage and more than 2 s since the last
        // dodge. damageTaken is cleared before the 0.5 s wind-up, so hits taken during the dodge
        // count toward the next one.
        if (damageTaken > DodgeDamage && TimeUtils.Since(lastDodge) > DodgeInterval)
        {
            damageTaken = 0;
            yield return new WaitForSeconds(0.5f);
            if (IsDead) { yield break; }
            var delta = Target.position - transform.position;
            // Rotating by ±90° around Y gives a direction perpendicular to the target, with left
            // or right picked at random.
            var dodgeDirection = Quaternion.Euler(0, Random.value < 0.5f ? -90 : 90, 0) * delta.normalized;
            // For 0.25 s, a VelocityChange push is added every fixed step. The 0.25 s settle
            // afterwards comes before lastDodge is stamped, so the interval counts from the end of
            // the dodge.
            yield return CoroutineUtils.DurationFixedUpdate(0.25f, t =>
            {
                if (IsDead) { return true; }
                body.AddForce(dodgeDirection * DodgeForce, ForceMode.VelocityChange);
                return false;
            });
            if (IsDead) { yield break; }
            yield return new WaitForSeconds(0.25f);
            lastDodge = Time.time;
        }
    }

    private IEnumerator Melee()
    {
        var wffu = new WaitForFixedUpdate();
        // Setting this 0.5 s in the future delays the first melee. With MeleeInterval 5, it can
        // only start more than 5.5 s after the loop begins.
        var lastMelee = (Time.time + 0.5f);
        while (Boss.Health.IsAlive && Target != null)
        {
            if (IsDead) { yield break; }
            yield return DodgeIfNeeded();
            // The path is rebuilt on every pass, so the cursor always restarts at corner 1 and
            // follows the current target position.
            UpdatePath(Target.transform.position);
            var directionNullable = GetPathDirection();
            if (!directionNullable.HasValue)
            {
                Debug.Log("Couldn't find path");
                yield return wffu;
            }
            else
            {
                if (IsDead) { yield break; }
                var direction = directionNullable.Value;
                TurnTowardsDirection(direction);
                // Stops pushing when within 2 units of the target.
                if (Vector3.Distance(transform.position, Target.position) > 2)
                {
                    body.AddForce(direction * Acceleration, ForceMode.VelocityChange);
                }
            }
            if (!IsDead && Vector3.Distance(transform.position, Target.transform.position) < MeleeRange && TimeUtils.Since(lastMelee) > MeleeInterval)
            {
                animator.Play("Melee");
                var delta = Target.transform.position - transform.position;
                // The lunge lasts 1 s, with t in seconds. The aim follows the target until 0.7 s
                // and then locks, and force is applied only after 0.25 s.
                yield return CoroutineUtils.DurationFixedUpdate(1f, t =>
                {
                    if (IsDead) { return true; }
                    if (t < 0.7f)
                    {
                        delta = Target.transform.position - transform.position;
                    }
                    TurnTowardsDirection(delta.normalized);
                    if (t > 0.25f)
                    {
                        body.AddForce(delta.normalized * MeleeAcceleration, ForceMode.VelocityChange);
                    }
                    return false;
                });
                // Setting this back by up to 0.5 s makes the next melee available 4.5 to 5 s later
                // with the default interval.
                lastMelee = Time.time - (Random.value * 0.5f);
            }
            yield return wffu;
        }
    }

    /// <summary>
    /// Switches the weapon trail and the damage sphere on. EndMelee reverses this, fading the trail
    /// with StopSmoothly(1).
    /// </summary>
    public void BeginMelee()
    {
        WeaponTrail.Activate();
        MeleeDamage.DoDamage = true;
    }

    public void EndMelee()
    {
        WeaponTrail.StopSmoothly(1);
        MeleeDamage.DoDamage = false;
    }

    /// <summary>
    /// Each cycle moves for 3 s toward a NavMesh point DesiredRange from the target, checks for a
    /// dodge, and faces the target for 0.5 s. It then fires a ring or a spiral with even odds,
    /// checks for a dodge again and pauses for 1 s.
    /// </summary>
    private IEnumerator Ranged()
    {
        Debug.Log("Ranged");
        int attackIndex = 0;
        while (Boss.Health.IsAlive)
        {
            var randomPosition = EnemyUtils.GetNavMeshDonutPosition(Target.position, DesiredRange);
            // Unlike Melee, the path is computed once per cycle. If the point is reached early,
            // GetPathDirection returns null and "Couldn't find path" is logged on every remaining
            // step.
            UpdatePath(randomPosition);
            yield return CoroutineUtils.DurationFixedUpdate(3f, t =>
            {
                if (IsDead) { return true; }
                var directionNullable = GetPathDirection();
                if (!directionNullable.HasValue)
                {
                    Debug.Log("Couldn't find path");
                }
                else
                {
                    var direction = directionNullable.Value;
                    TurnTowardsDirection(direction);
                    body.AddForce(direction * Acceleration, ForceMode.VelocityChange);
                }
                return false;
            });
            if (IsDead) { yield break; }
            yield return DodgeIfNeeded();
            if (IsDead) { yield break; }
            yield return CoroutineUtils.DurationFixedUpdate(0.5f, t =>
            {
                var delta = Target.position - transform.position;
                TurnTowardsDirection(delta.normalized);
                return transform == null || IsDead;
            });
            if (IsDead) { yield break; }
            if (Random.value < 0.5f)
            {
                yield return RingProjectiles(3);
            }
            else
            {
                yield return SpiralProjectiles(3);
            }
            if (IsDead) { yield break; }
            yield return DodgeIfNeeded();
            yield return new WaitForSeconds(1f);
            attackIndex += 1;
            yield return null;
        }
    }

    /// <summary>
    /// Fires count volleys 1.25 s apart. Each volley spawns 16 slow projectiles in a fan, waits 0.5
    /// s, and then launches them together.
    /// </summary>
    private IEnumerator RingProjectiles(int count)
    {
        Debug.Log($"RingProjectiles {count}");
        var wfp = new WaitForSeconds(0.01f);
        var projectiles = new System.Collections.Generic.List<FastProjectile>();
        for (int i = 0; i < count; i++)
        {
            yield return new WaitForSeconds(1.25f);
            if (IsDead) { break; }
            var delta = (Target.transform.position - transform.position).normalized;
            for (int j = 0; j < 16; j++)
            {
                if (IsDead) { break; }
                // Spreads the projectiles over a 90° fan centred on the target direction. j = 0
                // gives -45°, and each step adds 5.625°, up to 39.375° at j = 15.
                var offsetAngle = ((j - 8) / 16f) * 360 * 0.25f;
                var q = Quaternion.Euler(0, offsetAngle, 0);
                // Each projectile spawns 1 unit up and 5 or 6 units out, alternating with j, with
                // a velocity of magnitude 0.1 so it nearly hangs in place until launch.
                var projectile = Singleton<ProjectileManager>.Instance.Create(
                    transform.position + (Vector3.up) + (q * delta * (5f + (j % 2))),
                    q * delta * 0.1f, 10, 20);
                projectiles.Add(projectile);
                yield return wfp;
            }
            yield return new WaitForSeconds(0.5f);
            foreach (var p in projectiles)
            {
                if (p == null) { continue; }
                // If the shade died mid-volley, the waiting projectiles are removed. Otherwise
                // each one still alive gets 2 more seconds of life and speed 20 along its Forward.
                if (IsDead)
                {
                    p.Remove = true;
                }
                else if (!p.Remove)
                {
                    p.Lifespan = p.Age + 2f;
                    p.Velocity = p.Forward * 20f;
                }
                yield return wfp;
            }
            projectiles.Clear();
        }
    }
    
    /// <summary>
    /// Fires count streams spaced 360/count apart, so 3 streams are 120° apart. The pattern rotates
    /// as step i adds i/100 * 180 * speed degrees, so with the defaults the last of 50 steps sits
    /// at 88.2°.
    /// </summary>
    private IEnumerator SpiralProjectiles(int count, float speed = 1, float force = 1, float interval = 1, int steps = 50)
    {
        Debug.Log($"SpiralProjectiles {count}");
        // With interval 1, the 50 steps take about 2.5 s after the 0.75 s wind-up.
        var wfp = new WaitForSeconds(0.05f * interval);
        var streamSpacing = 360f / count;
        yield return new WaitForSeconds(0.75f);
        for (int i = 0; i < steps; i++)
        {
            if (IsDead) { break; }
            for (int k = 0; k < count; k++)
            {
                var offsetAngle = ((i) / 100f) * 360 * (0.5f) * speed;
                var q = Quaternion.Euler(0, offsetAngle + (k * streamSpacing), 0);
                Singleton<ProjectileManager>.Instance.Create(
                    transform.position + (Vector3.up) + (q * Vector3.right * 3),
                    q * Vector3.right * 40f * force, 2, 20);
            }
            yield return wfp;
        }
    }
}
