/*
 * An area that, each frame, finds colliders within its radius, slows their rigidbodies and damages
 * each HitBox at most once per Frequency seconds. Damage can come with pushback along the sphere's
 * own movement and a throttled hit sound. It can also remove projectiles tracked by the
 * ProjectileManager, or replace them with player projectiles flying back. When DespawnAfter is
 * zero or more, it returns itself to the pool after that many seconds; Spawn resets the age.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageSphere : DamageSource {
    public bool DoDamage = true;
    public float Damage = 10f;
    public float Frequency = 0.25f;
    public float Radius = 3f;
    public float DespawnAfter = -1f;
    public LayerMask LayerMask;
    public float Damp;
    public float Pushback;
    public DamageType DamageType = DamageType.Arcane;
    public bool ShouldStun;
    public bool DestroysProjectiles;
    public bool ReflectsProjectiles;
    public SoundEffect HitSound;

    private Vector3 lastPosition;
    private float age;
    private float lastHitSound;
    /// <summary>
    /// Time of the last damage per hit box. Entries stay across frames, so a box that leaves and
    /// re-enters soon after is still on cooldown.
    /// </summary>
    private Dictionary<HitBox, float> lastDamages = new Dictionary<HitBox, float>();

    private void OnEnable() {
        lastPosition = transform.position;
        Initialize();
    }

    private void Update() {
        age += Time.deltaTime;
        if (DespawnAfter >= 0f && age >= DespawnAfter) {
            // A timed sphere relies on having a Pool here.
            Pool.Despawn(this);
            return;
        }

        if (DoDamage) {

            // Reflection takes priority: with both flags set, projectiles are reflected rather
            // than only destroyed.
            if (ReflectsProjectiles) {
                ProjectileManager projectileManager = Singleton<ProjectileManager>.Instance;
                foreach (var projectile in projectileManager.Projectiles) {
                    // The extra 0.5 widens the catch radius; this check ignores scale.
                    if (Vector3.Distance(projectile.Position, transform.position) <= Radius + .5f) {
                        projectile.Remove = true;
                        // The replacement faces the reverse of the old projectile's direction and
                        // is initialized with this sphere's DamageParent, so its hits report up
                        // the same chain.
                        Projectile proj = Singleton<ObjectPoolManager>.Instance.PlayerProjectiles.Spawn(projectile.Position, Quaternion.LookRotation(-projectile.Forward, Vector3.up), null, true);
                        proj.Initialize(DamageParent, 70f, 1f);
                        proj.Bounce = 0;
                        proj.Pierce = 0;
                        proj.Body.drag = 3f;
                    }
                }
            }
            else if (DestroysProjectiles) {
                ProjectileManager projectileManager = Singleton<ProjectileManager>.Instance;
                foreach (var projectile in projectileManager.Projectiles) {
                    if (Vector3.Distance(projectile.Position, transform.position) <= Radius + .5f) {
                        projectile.Remove = true;
                    }
                }
            }

            // How far the sphere moved since the last frame; this is the pushback direction.
            Vector3 delta = transform.position - lastPosition;
            // Only the x scale sizes the sphere, so non-uniform scaling is ignored; a mirrored
            // (negative) x scale sizes it the same.
            var cols = Physics.OverlapSphere(transform.position, Radius * Mathf.Abs(transform.lossyScale.x), LayerMask);
            bool didDoDamage = false;
            foreach (var col in cols) {
                // Removes velocity * Damp as an instant velocity change: Damp 1 stops the body and
                // 0.5 leaves half. A rigidbody with several colliders in range is damped once per
                // collider.
                if (Damp != 0f) {
                    var rb = col.attachedRigidbody;
                    if (rb != null) {
                        rb.AddForce(rb.velocity * -Damp, ForceMode.VelocityChange);
                    }
                }
                var hitBox = col.GetComponent<HitBox>();
                if (hitBox != null) {
                    // A box not yet in the table uses -1 as its last hit time.
                    var since = TimeUtils.Since(lastDamages.ContainsKey(hitBox) ? lastDamages[hitBox] : -1f);
                    if (since >= Frequency) {
                        lastDamages[hitBox] = Time.time;
                        DamageInfo damageInfo = new DamageInfo {
                            ChargeIndex = ChargeIndex,
                            Type = DamageType,
                            Source = this,
                            Delta = -Damage,
                            HitBox = hitBox,
                            ShouldStun = ShouldStun,
                            Position = hitBox.transform.position
                        };
                        hitBox.DoDamage(damageInfo);
                        didDoDamage = true;

                        // A sphere that did not move has a zero delta, which normalizes to zero,
                        // so it pushes nothing.
                        if (Pushback > 0f && hitBox.Health != null) {
                            var rb = hitBox.Health.GetComponent<Rigidbody>();
                            if (rb != null) {
                                rb.AddForce(delta.normalized * Pushback, ForceMode.Impulse);
                            }
                        }
                    }
                }
            }
            // Plays at most once per third of Frequency, no matter how many boxes were hit this
            // frame.
            if (didDoDamage && HitSound != null && TimeUtils.Since(lastHitSound) > Frequency / 3f) {
                HitSound.Play(transform.position, 1f, 1f);
                lastHitSound = Time.time;
            }
        }

        // Updated even when DoDamage is off, so delta still spans one frame when damage turns back
        // on.
        lastPosition = transform.position;
    }

    public override void Spawn() {
        base.Spawn();
        age = 0f;
    }

    public string ToNumberString() {
        // Rounds both values; for example, radius 3.4 and damage 12.6 give "3, 13".
        return $"{Mathf.RoundToInt(Radius)}, {Mathf.RoundToInt(Damage)}";
    }

    private void OnDrawGizmos() {
        if (!DoDamage)
            return;

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, Radius * transform.lossyScale.x);
    }

    public override void SetDamage(float amount) {
        Damage = amount;
    }
}
