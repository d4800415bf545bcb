/*
 * An enemy built from a chain of segments: Initialize creates them and pools each segment's Health
 * into a CompositeHealth, so hitting any segment hurts the worm and starts a squash ripple. The AI
 * coroutine hands the segments to SegmentedWorm, detaches them into the world and steers toward
 * spawn points with a sine wiggle, while FixedUpdate deals contact damage to the player. When the
 * composite health dies, a coroutine on RunManager removes segments outward from the one that
 * died, dropping effects and currency, then despawns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WormEnemy : BaseEnemy
{
    public float Damp = 10f;
    public float LookAhead = 3f;
    public float WiggleFrequency = 5f;
    public float WiggleMagnitude = 30f;
    public float TouchDamage = 10f;
    public int SegmentCount = 12;
    public float Damage = 10f;

    [Header("Worm")]
    public LayerMask BounceMask;
    public WormSegment Head;
    public WormSegment MidPrefab;
    public WormSegment TailPrefab;
    public LayerMask DamageMask;
    private SegmentedWorm worm;

    private float lastTurn;

    private WormSegment[] segments;

    private Vector3[] directions = new Vector3[]
    {
        Vector3.forward,
        Vector3.back,
        Vector3.left,
        Vector3.right,
    };

    private Collider[] damageColliders = new Collider[16];

    public override void Initialize()
    {
        base.Initialize();
        var health = GetComponent<CompositeHealth>();
        worm = GetComponent<SegmentedWorm>();

        // Index 0 is the existing Head; with SegmentCount 12, indices 1 to 10 are mid-prefab
        // copies and 11 is the tail.
        segments = new WormSegment[SegmentCount];
        segments[0] = Head;
        segments[0].gameObject.SetActive(false);

        List<Health> healths = new List<Health>();
        for (var i = 1; i < segments.Length; i++)
        {
            // A per-iteration copy, so each handler below keeps its own segment index rather than
            // the loop variable's final value.
            var index = i;
            // Segments start parented to the worm and slightly scattered, so they do not all sit
            // on one point.
            var segment = Instantiate(i == segments.Length - 1 ? TailPrefab : MidPrefab, transform.position + UnityEngine.Random.insideUnitCircle.AsVector3() * 0.1f, Quaternion.identity, transform);
            segment.DamageSource = this;
            healths.Add(segment.Health);
            segment.Health.Modified += (h, di) =>
            {
                if (Health.IsAlive && h.IsAlive && gameObject.activeSelf)
                    StartCoroutine(SquashWave(index));
            };
            segments[i] = segment;
            segment.gameObject.SetActive(false);
        }

        health.Initialize(healths);
        health.Died += (h, di) => 
        {
            spawned = false;
            // Run on RunManager so the sequence does not depend on this object staying active.
            Singleton<RunManager>.Instance.StartCoroutine(Death(h));
        };
    }

    public override void OnDeath(DamageInfo damageInfo)
    {
    }

    private IEnumerator Death(Health health)
    {
        Rigidbody.isKinematic = true;
        var wfs = new WaitForSeconds(0.05f);

        var segment = segments.FirstOrDefault(s => s.Health == health);
        ReparentSegments();
        if (segment == null)
        {
            for(var i= 0; i < segments.Length; i++)
            {
                DestroySegment(segments[i]);
                yield return wfs;
            }
        }
        else
        {
            // Removal spreads outward one index per 0.05 s: from index 5, step 0 takes 5, step 1
            // takes 4 and 6, and so on; index 0, the head, is skipped, and the loop always lasts
            // SegmentCount steps.
            var index = Array.IndexOf(segments, segment);
            for(var i = 0; i < segments.Length; i++)
            {
                var a = index - i;
                var b = index + i;
                if(a > 0 && a <= segments.Length)
                {
                    DestroySegment(segments[a]);
                }

                if(b != a && b > 0 && b < segments.Length)
                {
                    DestroySegment(segments[b]);
                }
                yield return wfs;
            }
        }

        Singleton<CameraShake>.Instance.Shake(transform.position, 0.25f);

        DoDespawn();
    }

    private void DestroySegment(WormSegment segment)
    {
        if (segment == null)
            return;
        Singleton<EffectsManager>.Instance.SpawnEnemyDeath(segment.transform.position);
        // Segments are not destroyed here, only marked with a death effect and currency of
        // Health.Max / 10 rounded: 50 gives 5, and 45 gives 4 because Unity rounds halves to even.
        Singleton<PickupManager>.Instance.SpawnCurrency(Mathf.RoundToInt(segment.Health.Max / 10f), segment.transform.position);
    }

    public IEnumerator SquashWave(int index)
    {
        // Each frame widens the ripple by one index on both sides and stretches those segments;
        // the head at index 0 is never touched.
        for (int i = 0; i < segments.Length; i++)
        {
            int a = index - i;
            int b = index + i;

            if (a > 0 && a <= segments.Length)
            {
                if (segments[a] != null)
                    segments[a].transform.localScale = new Vector3(1.5f, 2.5f, 1.5f);
            }

            if (b != a && b > 0 && b < segments.Length)
            {
                if (segments[b] != null)
                    segments[b].transform.localScale = new Vector3(1.5f, 2.5f, 1.5f);
            }

            yield return null;
        }
    }

    private int frame;
    public override void FixedUpdate()
    {
        frame++;
        base.FixedUpdate();


        if (Target == null) return;

        var player = Singleton<RunManager>.Instance.Player;

        if (player.gameObject.layer != LayerMask.NameToLayer("Player"))
            return;

        var position = Target.position;

        // The frame counter's parity splits the segments, so each one is checked against the
        // target, within 1.5 units, every second physics step.
        for (var i = frame % 2; i < worm.Segments.Length; i += 2)
        {
            var segment = worm.Segments[i];
            if (Vector3.Distance(segment.Position, position) < 1.5f)
            {
                var damageInfo = new DamageInfo()
                {
                    Type = DamageType.Physical,
                    Position = segment.Position,
                    Source = this,
                    Delta = -Damage,
                    HitBox = player.HitBox,
                };
                player.HitBox.DoDamage(damageInfo);
            }
        }
    }

    public void ReparentSegments()
    {
        // Starts at 1 so the Head keeps its place; the rest go back under the worm and are hidden.
        for (var i = 1; i < segments.Length; i++)
        {
            if (i > 0)
                segments[i].transform.SetParent(transform);
            segments[i].gameObject.SetActive(false);
        }
    }

    public void DeparentSegments()
    {
        for(var i = 0; i < segments.Length; i++)
        {
            if (i > 0)
                segments[i].transform.SetParent(null);
            segments[i].gameObject.SetActive(true);
            if (i > 0)
                segments[i].Health.Max = (i == segments.Length - 1 ? TailPrefab : MidPrefab).Health.Max * Singleton<RunManager>.Instance.Difficulty.EnemyHealthMultiplier;
            segments[i].Health.Amount = segments[i].Health.Max;
        }
    }

    public override IEnumerator AI()
    {
        var random = new XRandom();


        float phase = 0f;
        worm.enabled = true;


        worm.Initialize(segments);
        Rigidbody.isKinematic = false;

        // Set far in the past so a destination is picked on the first pass.
        var lastDestinationSwitch = -99f;
        var destination = transform.position;

        DeparentSegments();

        var wffu = new WaitForFixedUpdate();
        while (Health.IsAlive)
        {
            // While stunned or paused the phase stays frozen and the worm does not steer.
            if (State == EntityState.Stunned || Singleton<GameManager>.Instance.Paused)
            {
                yield return wffu;
                continue;
            }

            phase += Time.deltaTime * WiggleFrequency;

            var wiggle = Mathf.Sin(phase) * WiggleMagnitude;
            if (MoveTowards(destination, Acceleration, 3f, wiggle) || TimeUtils.Since(lastDestinationSwitch) > 2f)
            {
                // Scores each spawn point by its distance capped at 15 plus a random 0 to 1 and
                // takes the best, so points 15 or more units away tie and the random term decides
                // between them.
                destination = Singleton<RunManager>.Instance.LevelGenerator.SpawnPoints
                    .OrderByDescending(sp => Mathf.Min(15, Vector3.Distance(sp.transform.position,transform.position)) + UnityEngine.Random.value).FirstOrDefault().transform.position;
                lastDestinationSwitch = Time.time;
                ResetPathFinding();
            }

            // Falling below y -10 hits every segment's HitBox with overwhelming Pit damage, which
            // Entity leaves out of damage numbers, and then ends the AI.
            if (transform.position.y < -10)
            {
                var damageInfo = new DamageInfo()
                {
                    Source = this,
                    Type = DamageType.Pit,
                    Delta = -9999999,
                };
                foreach (var segment in segments)
                {
                    var hitbox = segment.Health.GetComponent<HitBox>();
                    damageInfo.HitBox = hitbox;
                    hitbox.DoDamage(damageInfo);
                }
                yield break;
            }

            yield return wffu;
        }
    }
}
