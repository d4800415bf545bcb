/*
 * A base enemy that finds its player target, scales incoming damage, reacts to hits with flash,
 * squash and diminishing stuns, and handles its own death. Start wires the damage, hit and death
 * handlers and then begins the target scan.
 */
using System.Collections;
using UnityEngine;

public class Enemy : Entity {
    public Transform Target;
    public LayerMask TargetMask;
    public LayerMask VisionBlockerMask;
    public float TargetRadius = 20f;
    public float HitStunDuration = 0.5f;
    public bool HandleDeath = true;
    public SpriteRenderer SpriteRenderer;
    public InterpolatedLookAt InterpolatedLookAt;

    public Rigidbody Rigidbody { get; private set; }
    public float DamageMultiplier { get; set; }

    private int stunCount;
    private float lastStun;

    public override void OnEnable() {
        base.OnEnable();
        // Zero is treated as unset, so a multiplier of 0 is replaced by 1 on enable.
        if (DamageMultiplier == 0) DamageMultiplier = 1.0f;
    }

    public override void Start() {
        base.Start();
        Rigidbody = GetComponent<Rigidbody>();
        var flashSprite = GetComponent<FlashSprite>();
        var squashes = GetComponentsInChildren<Squash>();

        BeforeDamage += di => {
            di.Delta *= DamageMultiplier;
        };

        Health.Modified += (h, di) => {
            if (flashSprite != null) flashSprite.Flash();
            foreach (var squash in squashes) {
                if (squash != null) squash.DoSquash();
            }

            // Only damage (negative Delta) flagged to stun can stun, and never while already
            // stunned.
            if (di.ShouldStun && di.Delta < 0 && State != EntityState.Stunned) {
                // Three stuns can run back to back; a fourth needs two seconds since the last stun
                // ended, and then resets the count so the cycle starts over.
                if (stunCount < 3 || TimeUtils.Since(lastStun) > 2f) {
                    if (stunCount >= 3) stunCount = 0;
                    StartCoroutine(Stun());
                }
            }
        };

        if (HandleDeath) {
            Health.Died += (h, di) => {
                // Drops currency equal to max health rounded to an int; the position is read
                // before Destroy so the effects still have it.
                Singleton<PickupManager>.Instance.SpawnCurrency(Mathf.RoundToInt(Health.Max), transform.position);
                var position = transform.position;
                Destroy(gameObject);
                Singleton<EffectsManager>.Instance.SpawnEnemyDeath(position);
                Singleton<CameraShake>.Instance.Shake(position, 0.25f);
            };
        }

        StartCoroutine(EnemyStart());
    }

    public virtual IEnumerator EnemyStart() {
        yield return new WaitForSeconds(0.5f);
        var wait = new WaitForSeconds(0.25f);
        // After a half-second delay, scans every 0.25 s until a Player is found in TargetRadius on
        // TargetMask, ignoring triggers, then stops.
        while (Target == null) {
            var hits = Physics.OverlapSphere(transform.position, TargetRadius, TargetMask, QueryTriggerInteraction.Ignore);
            foreach (var target in hits) {
                var player = target.GetComponent<Player>();
                if (player != null) {
                    Target = player.transform;
                    if (InterpolatedLookAt != null) InterpolatedLookAt.Target = Target;
                    break;
                }
            }
            yield return wait;
        }
    }

    /// <summary>
    /// Each stun in a streak is shorter: with HitStunDuration 0.5 the first lasts 0.5 s, the second
    /// 0.25 s, the third about 0.17 s; force resets the count to 1 for a full-length stun.
    /// </summary>
    public IEnumerator Stun(bool force = false) {
        stunCount++;
        var previousState = State;
        State = EntityState.Stunned;
        if (force) stunCount = 1;
        yield return new WaitForSeconds(HitStunDuration / stunCount);
        lastStun = Time.time;
        State = previousState;
    }

    public bool HasLineOfSightTo(Vector3 target) {
        var origin = transform.position + Vector3.up;
        var delta = target - origin;
        // The ray starts one unit above this enemy and stops one unit short of the target, so
        // blockers in that last unit do not count.
        return !Physics.Raycast(origin, delta.normalized, delta.magnitude - 1, VisionBlockerMask, QueryTriggerInteraction.Ignore);
    }
}
