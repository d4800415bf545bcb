/*
 * A thrown boomerang that curves, spins and squashes each physics step, deals damage through its
 * DamageSource base, and is handed back to its BoomerangSpell to be caught. Initialize must run
 * first: it fetches the Rigidbody used by FixedUpdate, makes the spell its damage parent, flips
 * the curve direction on every other throw and registers the visual effect. Recall restarts the
 * contact counts and marks it recalled. Once recalled or older than ten seconds, long contact with
 * one collider passes it to CatchBoomerang, and Catch detaches the listed children before
 * destroying it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoomerangProjectile : DamageSource {
    public CustomVFXBindable CustomVFXBindable;
    public Rigidbody Rigidbody {
        get;
        private set;
    }
    public Transform Spinnie;
    public AnimationCurve BendCurve;
    public Transform[] DisownOnCatch;
    public Transform SquashRoot;

    public float Age {
        get;
        private set;
    }

    public float AnglularMomentum = 200f;
    public float AnglularVelocityMultiplier = .1f;

    public float Bend = .1f;
    public float VelocitySquash = 2f;
    public int Pierce;
    public float RecallTime = -1f;

    /// <summary>
    /// Physics steps of contact per collider, read by OnCollisionStay.
    /// </summary>
    private Dictionary<Collider, int> recallCollisions = new Dictionary<Collider, int>();
    public bool Recalled {
        get;
        private set;
    }
    public void Recall() {
        // Stamping RecallTime also makes the RecallTime >= 0 test in the hit handler true.
        RecallTime = Time.time;
        recallCollisions.Clear();
        Singleton<EffectsManager>.Instance.RemoveProjectile(CustomVFXBindable);
        Recalled = true;
    }

    public void Catch() {
        CustomVFXBindable.Enabled = false;
        // Children listed in DisownOnCatch are unparented and destroyed two seconds later, so they
        // outlive the boomerang itself.
        foreach (var d in DisownOnCatch) {
            d.SetParent(null);
            Destroy(d.gameObject, 2f);
        }
        Destroy(gameObject);
    }

    private void OnCollisionStay(Collision other) {
        // Counts the physics steps spent touching each collider; a recall starts the count again.
        if (!recallCollisions.ContainsKey(other.collider)) {
            recallCollisions[other.collider] = 1;
        } else {
            recallCollisions[other.collider]++;
        }

        // At a fixed step of 0.02 s, more than 60 steps means touching the same collider for over
        // about 1.2 seconds.
        if (Recalled || Age > 10f) {
            if (recallCollisions[other.collider] > 60) {
                SourceSpell.CatchBoomerang(this);
            }
        }
    }

    public BoomerangSpell SourceSpell;
    private float angle;

    private void FixedUpdate() {
        Age += Time.fixedDeltaTime;
        if (Rigidbody.velocity.magnitude > .1f) {
            transform.forward = Rigidbody.velocity.normalized;
        }
        // The spin angle grows by a fixed rate plus a speed-scaled part. For example, 200 per
        // second over 0.02 s adds 4 degrees, and a speed of 10 times 0.1 adds 1 more.
        angle += Time.fixedDeltaTime * AnglularMomentum + Rigidbody.velocity.magnitude * AnglularVelocityMultiplier;
        Spinnie.rotation = Quaternion.Euler(0, angle, 0);
        Spinnie.localScale = Vector3.Lerp(Spinnie.localScale, Vector3.one, Time.deltaTime * 10f);

        // Rotates the velocity around the vertical axis by BendCurve(Age) * Bend degrees per
        // second, curving the path; the sign of Bend picks the side.
        float amount = BendCurve.Evaluate(Age) * Bend;
        Rigidbody.velocity = Quaternion.Euler(0, amount * Time.fixedDeltaTime, 0) * Rigidbody.velocity;

        // throwingQ falls from 1 at launch to 0 after about 0.11 s (1/9 s). This gives a short
        // launch pulse where x and y grow by up to 2 and z shrinks by up to 0.5.
        float throwingQ = 1f - Mathf.Clamp01(Age * 9f);
        // squash is speed * VelocitySquash, clamped to 0..1 and cubed. With the default 2, any
        // speed of 0.5 or more gives full squash: x and y flatten to 0.5 and z stretches to 2.
        float squash = Mathf.Pow(Mathf.Clamp01(Rigidbody.velocity.magnitude * VelocitySquash), 3);
        SquashRoot.localScale = new Vector3(Mathf.Clamp(1f - squash, .5f, 2.5f) + (throwingQ * 2f), Mathf.Clamp(1f - squash, .5f, 2.5f) + (throwingQ * 2f), Mathf.Clamp(1f + squash, .5f, 2.5f) - (throwingQ * .5f));
    }

    /// <summary>
    /// Static, so the count is shared by all boomerangs and alternates their curve direction.
    /// </summary>
    private static int counter = 0;

    public float ImpactScale = 1.85f;

    int hits = 0;

    public void Initialize(BoomerangSpell parent, int chargeIndex) {
        ChargeIndex = chargeIndex;
        SourceSpell = parent;
        Rigidbody = GetComponent<Rigidbody>();

        InitializeSourceSpell(parent);

        counter++;
        // Odd-numbered throws get a negative Bend, so successive boomerangs curve to opposite
        // sides.
        if (counter % 2 == 1) {
            Bend = -Mathf.Abs(Bend);
        }
        Singleton<EffectsManager>.Instance.AddProjectile(CustomVFXBindable);
        // Each hit enlarges the spinner to ImpactScale, and FixedUpdate eases it back to 1. The
        // hit also subtracts hits * ComboDamage from Delta; since Delta is negative for damage,
        // later hits deal more, and the third hit adds 2 * ComboDamage.
        BeforeDamage += di => {
            Spinnie.localScale = Vector3.one * ImpactScale;
            di.Delta -= hits * SourceSpell.ComboDamage.Value;
            ++hits;

            // After a recall, once hits exceed Pierce, the velocity turns 120 degrees to a random
            // side and halves.
            if (hits > Pierce) {
                if (RecallTime >= 0f) {
                    Rigidbody.velocity = Quaternion.Euler(0, Random.value < .5f ? 120 : -120, 0) * Rigidbody.velocity * .5f;
                }
            }
        };
    }


    public override void Despawn() {
        base.Despawn();
        CustomVFXBindable.Enabled = false;
    }
}
