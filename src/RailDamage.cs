/*
 * Instant hitscan beam. Initialize casts a block ray to find a wall, sphere-casts along the path,
 * and damages live hitboxes nearest first up to the pierce limit. It then spawns a reflected copy
 * of itself at the wall while bounces remain, and places the line and the start and end effects.
 * Update animates the width and destroys the object after one second. Damage dealt by bounce
 * copies is added to DamageDone through a DidDamage subscription.
 */
using System;
using System.Linq;
using UnityEngine;
using Utils;

public class RailDamage : DamageSource
{
    public float Damage = 30;
    public float Pushback = 15;
    public float Radius = 0.5f;
    public LayerMask DamageMask;
    public LayerMask BlockMask;

    public LineRenderer LineRenderer;
    public AnimationCurve WidthCurve;

    public CustomVFXBindable StartEffect;
    public Transform StartEffectSphere;
    public CustomVFXBindable EndEffect;

    /// <summary>
    /// Running total of positive damage from this beam plus its bounce copies.
    /// </summary>
    [NonSerialized]
    public float DamageDone;
    
    [NonSerialized]
    public bool SuperCharged;
    [NonSerialized]
    public bool Charged = false;

    private float radiusMultiplier = 1f;

    private float age;
    void Update()
    {
        age += Time.deltaTime;

        // Lifetime is one second. WidthCurve is sampled by age in seconds, then scaled by the
        // radius passed to Initialize.
        if (age > 1f)
        {
            Destroy(gameObject);
        }

        float width = WidthCurve.Evaluate(age) * radiusMultiplier;
        LineRenderer.widthMultiplier = width;


        // The start sphere's Z grows by 3 units per second on top of the width.
        StartEffectSphere.localScale = new Vector3(width, width, width + age * 3);
    }

    public void Initialize(IDamageSource parent, int chargeIndex, int pierce, int bounces, float maxLength, float radius = 1f)
    {
        ChargeIndex = chargeIndex;
        DamageParent = parent;
        radiusMultiplier = radius;
        RaycastHit hit = new RaycastHit();
        // The block ray starts one unit ahead, so a wall within that first unit is missed; its
        // distances count from there, so the sweep below reaches one unit further.
        bool blocked = Physics.Raycast(transform.position + transform.forward, transform.forward, out hit, maxLength, BlockMask, QueryTriggerInteraction.Ignore);
        // When unblocked, the beam is treated as reaching maxLength.
        float distance = blocked ? hit.distance : maxLength;
        float newDistance = distance;

        if (!blocked)
        {
            // This fake hit lies one unit past maxLength, with a normal facing back. hit.distance
            // keeps its default of 0, which matters for the bounce check below.
            hit.point = transform.position + transform.forward * (maxLength + 1);
            hit.normal = -transform.forward;
        }
        

        // The sweep uses Radius times the radius argument and includes triggers, which the block
        // ray ignores. Sorting by distance lets the nearest targets take the pierce budget first.
        IOrderedEnumerable<RaycastHit> hits = Physics.SphereCastAll(transform.position, Radius * radius, transform.forward, newDistance + 1, DamageMask, QueryTriggerInteraction.Collide).OrderBy(rch => rch.distance);


        int didHits = 0;
        // Hurt them boys
        foreach (RaycastHit castHit in hits)
        {
            HitBox hitbox = castHit.collider.GetComponent<HitBox>();
            
            // Colliders without a hitbox, or with missing or dead health, are skipped and do not
            // count toward pierce.
            if (hitbox == null || hitbox.Health == null || !hitbox.Health.IsAlive)
            {
                continue;
            }

            // The beam is cut at the last target; the first target beyond pierce is the last one hit.
            newDistance = castHit.distance; // We didn't hurt anyone else so it's our new max distance
            didHits++;

            DamageInfo damageInfo = new DamageInfo() {
                Source = this,
                Delta = -Damage,
                HitBox = hitbox,
                Position = castHit.point,
            };
            
            hitbox.DoDamage(damageInfo);

            // DamageDone stores positive amounts: a Delta of -30 adds 30.
            DamageDone += -damageInfo.Delta;

            // Pushback goes to a Rigidbody on the hitbox's own GameObject, as an impulse along the
            // beam.
            Rigidbody rigidbody = hitbox.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                rigidbody.AddForce(transform.forward * Pushback, ForceMode.Impulse);
            }

            // spawn impact vfx
            EffectsManager.Instance.ProjectileHit(castHit.point, transform.forward * 10, castHit.normal, ColorUtils.Cyan, 1);

            // For example, pierce 0 stops after one target and pierce 2 after three.
            if (didHits > pierce)
            {
                break;
            }
        }

        // Spawn another thing at the end to keep bouncing
        if (bounces > 0 && newDistance == hit.distance)
        {
            // Reached when newDistance still equals the block ray's distance, which normally means
            // no live hitbox was hit. The unblocked fake hit keeps distance 0, so such beams do
            // not bounce.
            Vector3 refl = Vector3.Reflect(transform.forward, hit.normal);
            // The reflection is flattened to horizontal while keeping its original length, so the
            // copy travels level.
            float length = refl.magnitude;
            refl.y = 0;
            refl = refl.normalized * length;
            RailDamage railDamage = Instantiate(this, hit.point, Quaternion.LookRotation(refl), transform.parent);
            railDamage.DidDamage += di =>
            {
                DamageDone += -di.Delta;
            };
            // The copy inherits this beam's settings and parent. It receives pierce reduced by the
            // hits made here, one fewer bounce, and the same length and radius.
            railDamage.Initialize(DamageParent, chargeIndex, pierce - didHits, bounces - 1, maxLength, radius);
        }

        // Failed to hit anything in this spherecast (radius)
        if (didHits <= pierce)
        {
            // When the loop ends without using up pierce, the line is drawn to the wall or to
            // maxLength, not to the last target.
            newDistance = distance;
        }
        
        // The end of the ray
        Vector3 endPos = transform.position + transform.forward * (newDistance + 1);

        // Special line rendering
        LineRenderer.positionCount = 4;
        // endPos adds one unit to newDistance to match the block ray's forward offset. The outer
        // points sit 0.25 inside each end along the beam.
        LineRenderer.SetPosition(0, transform.position - transform.forward * 0.25f);
        LineRenderer.SetPosition(1, transform.position);
        LineRenderer.SetPosition(2, endPos - transform.forward * 0.25f);
        LineRenderer.SetPosition(3, endPos);
        
        LineRenderer.startColor = Color.white;
        LineRenderer.endColor = Color.white;

        // Update overwrites this with the curve value every frame.
        LineRenderer.widthMultiplier = Radius;
        
        StartEffect.transform.position = transform.position;
        StartEffect.transform.forward = transform.forward;
        EffectsManager.Instance.MuzzleFlash(StartEffect);
        EndEffect.transform.position = endPos;
        EndEffect.transform.forward = -transform.forward;

        EffectsManager.Instance.ProjectileHit(EndEffect);
    }

    public override void SetDamage(float amount)
    {
        Damage = amount;
    }
}
