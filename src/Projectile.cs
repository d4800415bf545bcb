/*
 * Pooled damaging projectile driven by a Rigidbody. Initialize(parent, force, lifespan) arms it:
 * the launch velocity is stored and applied on the next FixedUpdate, age starts counting, and the
 * trail is registered. OnTriggerEnter damages hitboxes while spending Pierce, or reflects off
 * walls while spending Bounce. Spawn restores the values captured by Initialize() and clears
 * motion, and Despawn stops aging and unregisters the trail. FixedUpdate also expires it after
 * Lifespan, points it along its velocity, squashes its visual and applies Acceleration.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class Projectile : DamageSource, IPoolObject<Projectile>
{
    public float Damage = 10;
    public float Acceleration;
    public DamageType DamageType = DamageType.Arcane;
    public int Pierce = 1;
    public int Bounce = 3;
    public float Pushback = 3;
    public float Lifespan = 1f;
    public bool DespawnWhenHitWall = true;
    public bool PhysicsBounce;

    public Transform SquashRoot;
    
    public float VelocityPow = 3f;
    
    private bool trailVFX = true;
    private bool hitVFX = true;
    
    public SoundEffect HitSound;
    public SoundEffect HitWallSound;
    
    
    [NonSerialized]
    private ObjectPool<Projectile> pool;
    
    public CustomVFXBindable CustomVFXBindable { get; private set; }

    private float age;
    
    public Rigidbody Body { get; private set; }
    
    public ObjectPool<Projectile> Pool
    {
        get
        {
            return pool;
        }
        set
        {
            pool = value;
        }
    }

    private float initializedForce;
    
    /// <summary>
    /// The parameterless Initialize captures the current Pierce, Bounce, Damage, scale and VFX
    /// color as the baseline that Spawn restores. Values changed before this call therefore become
    /// the new baseline.
    /// </summary>
    public void Initialize(IDamageSource damageParent, float force, float lifespan)
    {
        initialized = true;
        Initialize();
        DamageParent = damageParent;
        Lifespan = lifespan;
        initializedForce = force;
        age = 0;
        // The push is a velocity change along the current forward, deferred to FixedUpdate. A
        // force of 20 gives 20 units per second.
        rememberForce = transform.forward * force;
        shouldApplyRememberForce = true;
        if (trailVFX)
        {
            EffectsManager.Instance.AddProjectile(CustomVFXBindable);
        }
    }

    private bool initialized;

    private Vector3 rememberForce;
    private bool shouldApplyRememberForce;
    
    void FixedUpdate()
    {
        if (shouldApplyRememberForce)
        {
            Body.AddForce(rememberForce, ForceMode.VelocityChange);
            shouldApplyRememberForce = false;
        }
        
        // Age advances only between Initialize and Despawn. After Spawn resets age to 0, an
        // uninitialized projectile does not expire unless Lifespan is negative.
        if (initialized)
        {
            age += Time.fixedDeltaTime;
        }
        
        // Past Lifespan it returns to its pool, or is destroyed when it has none. The rest of this
        // step still runs.
        if (age > Lifespan)
        {
            if (pool != null)
            {
                pool.Despawn(this);
            }
            else
            {
                Destroy(gameObject);
            }
            
        }

        // Below 0.1 speed the facing is left unchanged, since normalizing a near-zero velocity
        // gives an unstable direction.
        if (Body.velocity.magnitude > 0.1f)
        {
            transform.forward = Body.velocity.normalized;
        }


        if (Settings.Instance.QualityProjectileSquash.Value)
        {
            if (SquashRoot != null)
            {

                // squashPop starts at 1 and fades to 0 over the first 1/9 second. It widens X and
                // Y by up to 1 and shortens Z by up to 0.5.
                float squashPop = initialized ? 1f - Mathf.Clamp01(age * 9f) : 0f;
                // Speed times VelocitySquash, clamped to 0..1, raised to VelocityPow. For example,
                // speed 20, VelocitySquash 0.025 and pow 3 give 0.125, so X and Y shrink to 0.875
                // and Z stretches to 1.125.
                float squashAmount = Mathf.Pow(Mathf.Clamp01(Body.velocity.magnitude * VelocitySquash), VelocityPow);
                float lifespanGrow = Lifespan * 0.75f;
                float lifespanShrink = Lifespan - lifespanGrow;
                // appear stays 1 for the first 75% of Lifespan, then falls linearly to 0 at
                // Lifespan. For example, Lifespan 1 and age 0.875 give 0.5.
                float appear = 1f - Mathf.Clamp01((age - lifespanGrow) / lifespanShrink);
                // X also gets a sine wobble at 10 radians per second of age, scaled by Wobble. The
                // whole vector is multiplied by appear.
                SquashRoot.localScale = new Vector3(Mathf.Clamp(1f - squashAmount, 0.5f, 2.5f) + squashPop * 1f + Mathf.Sin(age * 10f) * Wobble, Mathf.Clamp(1f - squashAmount, 0.5f, 2.5f) + squashPop * 1f, Mathf.Clamp(1f + squashAmount, 0.5f, 2.5f) - squashPop * 0.5f) * appear;
            }
        }

        
        // Acclerate projectile. For whips and stuff
        if (Acceleration > 0)
        {
            Body.AddForce(transform.forward * Acceleration, ForceMode.Acceleration);
        }
    }

    public float VelocitySquash;

    public float Wobble;
    
    void OnTriggerEnter(Collider other)
    {
        
        HitBox hitbox = other.GetComponent<HitBox>();

        if (Body == null)
        {
            Debug.Log("No body?");
            return;
        }
        // The wall test casts a 5-unit ray, starting one unit behind the projectile, against only
        // the entered collider. A hitbox collider can also pass it, but the hitbox branch below
        // takes precedence.
        bool bounce = false;
        Vector3 bounceForce = Body.velocity;
        // Bounce off walls
        if (other.Raycast(new Ray(transform.position - transform.forward, transform.forward), out RaycastHit hit, 5))
        {
            bounce = true;

            if (!PhysicsBounce)
            {
                // A non-physics bounce reflects about the surface normal, flattens to the
                // horizontal plane and resets speed to the launch force. A launch force of 20
                // gives 20 whatever the incoming speed.
                bounceForce = Vector3.Reflect(Body.velocity, hit.normal);
                bounceForce.y = 0;
                bounceForce = bounceForce.normalized * initializedForce;
            }
        }

        // Do pushback
        Rigidbody rigidbody = other.attachedRigidbody;
        if (rigidbody != null)
        {
            // The impulse acts along the projectile's forward at its position, on any entered
            // rigidbody, wall or target.
            rigidbody.AddForceAtPosition(transform.forward * Pushback, transform.position, ForceMode.Impulse);
        }

        // Do damage if hitbox
        if (hitbox != null)
        {                     
            // Damage is sent as a negative Delta. HitBox may still discard it, and Health rounds
            // it.
            DamageInfo damageInfo = new DamageInfo() {
                ChargeIndex = ChargeIndex,
                Type = DamageType,
                Source = this,
                Delta = -Damage,
                HitBox = hitbox,
                Position = transform.position,
            };

            hitbox.DoDamage(damageInfo);

            if (HitSound != null)
            {
                HitSound.Play(transform.position, 1f);
            }
            
            // Remove projectile once it has used up its pierce
            Pierce--;
            // Every hitbox entered spends one, even when HitBox rejects the damage. Pierce 1 lets
            // two hits land and despawns on the second.
            if (Pierce < 0)
            {
                Pool.Despawn(this);
            }

            if (hitVFX)
            {
                EffectsManager.Instance.ProjectileHit(CustomVFXBindable);
            }
        }
        // Bounce off walls
        else if (bounce)
        {
            if (HitWallSound != null)
            {
                HitWallSound.Play(transform.position, 1f);
            }
            
            // Each wall contact while bounces remain spends one. Without PhysicsBounce it also
            // restarts age, so Lifespan counts from the bounce.
            if (Bounce > 0)
            {
                Bounce--;

                if (!PhysicsBounce)
                {
                    age = 0;
                    // Velocity is zeroed first, so the velocity change gives exactly the launch
                    // speed along the reflected direction.
                    Body.velocity = Vector3.zero;
                    Body.AddForce(bounceForce.normalized * initializedForce, ForceMode.VelocityChange);                
                    transform.forward = bounceForce.normalized;
                }
                
            }
            else if (DespawnWhenHitWall)
            {
                // With no bounces left, a wall despawns it only when DespawnWhenHitWall is set;
                // otherwise it stays active. The hit effect plays either way.
                Pool.Despawn(this);
            }

            if (hitVFX)
            {
                EffectsManager.Instance.ProjectileHit(CustomVFXBindable);
            }
        }
    }

    private Vector3 initialScale;
    private int initialBounce;
    private int initialPierce;
    private float initialDamage;

    private Color baseVFXColor;
    
    /// <summary>
    /// Looks up Body and CustomVFXBindable only if they are not already set, then reads the
    /// baseline values.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        initialScale = transform.localScale;
        initialPierce = Pierce;
        initialBounce = Bounce;
        initialDamage = Damage;
        if (Body == null)
        {
            Body = GetComponent<Rigidbody>();
        }
        
        if (CustomVFXBindable == null)
        {
            CustomVFXBindable = GetComponent<CustomVFXBindable>();
        }

        baseVFXColor = CustomVFXBindable.VFXColor;
    }

    /// <summary>
    /// Restores baselines and clears velocity and age for reuse. The launch velocity is set only by
    /// Initialize(parent, force, lifespan).
    /// </summary>
    public override void Spawn()
    {
        base.Spawn();
        transform.localScale = initialScale;
        if (SquashRoot != null)
        {
            SquashRoot.localScale = Vector3.one;
        }
        Pierce = initialPierce;
        Bounce = initialBounce;
        Damage = initialDamage;
        Body.velocity = Vector3.zero;
        CustomVFXBindable.VFXColor = baseVFXColor;
        CustomVFXBindable.Enabled = true;
        age = 0;
    }

    /// <summary>
    /// Clearing initialized stops aging until the next Initialize call.
    /// </summary>
    public override void Despawn()
    {
        initialized = false;
        base.Despawn();
        CustomVFXBindable.Enabled = false;

        if (trailVFX)
        {
            EffectsManager.Instance.RemoveProjectile(CustomVFXBindable);
        }
    }

    public override void DoDespawn()
    {
        Pool.Despawn(this);
    }

    /// <summary>
    /// Changes only the current Damage. The next Spawn puts back the value captured by the last
    /// Initialize call.
    /// </summary>
    public override void SetDamage(float amount)
    {
        Damage = amount;
    }
}
