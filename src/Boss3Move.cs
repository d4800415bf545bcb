/*
 * Defines Boss3's attacks as objects that share one gate. CanUse requires the boss's health
 * fraction to be at or below hpThreshold and the cooldown to have passed, and subclasses can add a
 * range check. Use is a coroutine that plays the attack. Each subclass's Use stamps lastUse when
 * it finishes, so the cooldown counts from the end of the move, not its start. The protected
 * members pass straight through to the boss, letting each subclass script movement, aiming and
 * shooting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class Boss3Move
{
    public Boss3Move(Boss3 boss, float hpThreshold, float useInterval)
    {
        this.boss = boss;
        this.hpThreshold = hpThreshold;
        this.useInterval = useInterval;
        // -99 puts the last use far in the past so the cooldown does not hold back the first use.
        this.lastUse = -99;
        animator = boss.GetComponent<Animator>();
    }

    protected Boss3 boss;

    protected float hpThreshold;
    protected float useInterval;
    protected float lastUse;

    protected Animator animator;

    protected Transform transform => boss.transform;
    protected Vector3 TargetDelta => boss.TargetDelta;
    protected Transform Body => boss.Body;
    protected Transform Target => boss.Target;
    protected Transform Head => boss.Head;
    protected Transform HeadAssembly => boss.HeadAssembly;

    protected void MoveTowards(Vector3 position, float acceleration)
    {
        boss.MoveTowards(position, acceleration);
    }

    protected void TurnTowards(Vector3 position, float acceleration)
    {
        boss.TurnTowards(position, acceleration);
    }

    protected void ShootRegular(Vector3 position, float inaccuracy = 0, float speed = 1)
    {
        boss.ShootRegular(position, inaccuracy, speed);
    }

    protected Health Health => boss.Health;
    protected float Acceleration => boss.Acceleration;

    public virtual bool CanUse()
    {
        // The ratio of Amount to Max is compared with the threshold. With a threshold of 0.5, a
        // boss at 400 of 1000 qualifies but one at 600 does not, and a threshold of 1 never
        // blocks.
        return (boss.Health.Amount / boss.Health.Max <= hpThreshold) && (TimeUtils.Since(lastUse) > useInterval);
    }

    /// <summary>
    /// The base move only waits one frame and never stamps lastUse.
    /// </summary>
    public virtual IEnumerator Use()
    {
        yield return null;
    }
}

internal class Boss3MeleeMove : Boss3Move
{
    public Boss3MeleeMove(Boss3 boss, float hpThreshold, float useInterval)
        : base(boss, hpThreshold, useInterval)
    {

    }

    public override bool CanUse()
    {
        if (!base.CanUse()) { return false; }
        return TargetDelta.magnitude < 20;
    }

    public override IEnumerator Use()
    {
        animator.SetTrigger("Melee");
        // For 2 s, the root turns flat toward the target while the body, head and head assembly
        // aim at it. The boss closes in at double acceleration while more than 10 units away and
        // stops early if it dies.
        yield return CoroutineUtils.DurationFixedUpdate(2f, t =>
        {
            transform.forward = Vector3.Slerp(transform.forward, TargetDelta.FlatY().normalized, Time.deltaTime * 5);
            Body.transform.forward = Vector3.Slerp(Body.transform.forward, Target.position - Body.position, Time.fixedDeltaTime * 10);
            Head.transform.forward = Vector3.Slerp(Head.transform.forward, Target.position - Head.position, Time.fixedDeltaTime * 10);
            HeadAssembly.transform.forward = Vector3.Slerp(HeadAssembly.transform.forward, (Target.position - HeadAssembly.position).FlatY(), Time.fixedDeltaTime * 12);

            if (TargetDelta.magnitude > 10)
            {
                MoveTowards(Target.position, Acceleration * 2);
            }
            return !Health.IsAlive;
        });
        lastUse = Time.time;
    }
}

internal class Boss3ShootMove : Boss3Move
{
    public Boss3ShootMove(Boss3 boss, float hpThreshold, float useInterval)
        : base(boss, hpThreshold, useInterval)
    {

    }

    public override bool CanUse()
    {
        if (!base.CanUse()) { return false; }
        return TargetDelta.magnitude < 40;
    }

    public override IEnumerator Use()
    {
        animator.SetTrigger("Shoot");
        boss.ChargeSound.Play(boss.transform.position);
        var lastShot = Time.time;
        var targetDeltaFlat = TargetDelta.FlatY();
        // The 6 s sequence goes as follows. Until 2 s, it tracks and faces the target. From then
        // on the aim direction is frozen, and between 2 and 2.95 s it fires mirrored pairs at most
        // once per 1/60 s. The remaining time is idle.
        yield return CoroutineUtils.DurationFixedUpdate(6f, t =>
        {
            if (t < 2f)
            {
                targetDeltaFlat = TargetDelta.FlatY();
            }
            // The two aim points swing ±20° around the frozen direction in opposite senses. At t =
            // 2.4, sin(9.6) ≈ -0.17, giving offsets of about -3.5° and +3.5°.
            var offsetAngle = 20 * Mathf.Sin(t * 4);
            var aimPoint = transform.position + (Quaternion.Euler(0, offsetAngle, 0) * targetDeltaFlat);
            var mirroredOffsetAngle = -20 * Mathf.Sin(t * 4);
            var mirroredAimPoint = transform.position + (Quaternion.Euler(0, mirroredOffsetAngle, 0) * targetDeltaFlat);
            if (t < 2f)
            {
                TurnTowards(transform.position + (targetDeltaFlat * 10), 10);
                Body.transform.forward = Vector3.Slerp(Body.transform.forward, Target.position - Body.position, Time.fixedDeltaTime * 10);
            }
            else if ((t > 2f) && (t < 2.95f) && (TimeUtils.Since(lastShot) > 1 / 60f))
            {
                ShootRegular(aimPoint, 0.1f, 3);
                ShootRegular(mirroredAimPoint, 0.1f, 3);
                lastShot = Time.time;
            }
            return !Health.IsAlive;
        });
        lastUse = Time.time;
    }
}

internal class Boss3SpawnMove : Boss3Move
{
    public Boss3SpawnMove(Boss3 boss, float hpThreshold, float useInterval, BaseEnemy[] enemyPrefabs)
        : base(boss, hpThreshold, useInterval)
    {
        this.enemyPrefabs = enemyPrefabs;
    }

    private BaseEnemy[] enemyPrefabs;

    /// <summary>
    /// The modulo picks a prefab from this index. An empty array would make the modulo throw.
    /// </summary>
    private int index;

    public override IEnumerator Use()
    {
        var enemyPrefab = enemyPrefabs[index % enemyPrefabs.Length];
        animator.SetTrigger("SpawnEnemies");
        boss.ChargeSound.Play(boss.transform.position);
        // Takes up to 2 random spawn points between 5 and 20 units from the boss. If none qualify,
        // the move only waits out its timers.
        var points = Singleton<RunManager>.Instance.LevelGenerator.SpawnPoints.
            Where(sp => Vector3Utils.WithinDonutDistance(sp.transform.position, transform.position, 5, 20)).
            OrderBy(sp => Random.value).Take(2).Select(sp => sp.transform.position).ToList();
        foreach (var p in points)
        {
            Singleton<EffectsManager>.Instance.SpawnEnemyGroup(p);
            yield return null;
        }
        // The order is a group effect per point, then nova spheres 1.3 s later, then the enemies
        // 0.2 s after that. This adds up to at least 2.5 s before lastUse is set.
        yield return new WaitForSeconds(1.3f);
        foreach (var p in points)
        {
            Object.Instantiate(boss.NovaSphere, p, boss.NovaSphere.rotation);
        }
        yield return new WaitForSeconds(0.2f);
        foreach (var p in points)
        {
            Singleton<EffectsManager>.Instance.SpawnEnemy(p);
            Singleton<EnemyManager>.Instance.SpawnEnemy(enemyPrefab, p);
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        lastUse = Time.time;
    }
}

internal class Boss3MeteorsMove : Boss3Move
{
    public Boss3MeteorsMove(Boss3 boss, float hpThreshold, float useInterval)
        : base(boss, hpThreshold, useInterval)
    {
    }

    public override IEnumerator Use()
    {
        var wfs = new WaitForSeconds(0.2f);
        animator.SetTrigger("Meteors");
        boss.ChargeSound.Play(boss.transform.position);
        // Drops up to 20 meteors 0.2 s apart, each within ±5 units on X and Z of the target's
        // position at that moment.
        for (int i = 0; i < 20; i++)
        {
            if (!boss.Health.IsAlive) { break; }
            var meteorPosition = (boss.Target.position) + new Vector3(Random.Range(-5f, 5f), 0, Random.Range(-5f, 5f));
            // Each meteor runs as its own coroutine on the boss, so it carries on after this loop
            // stops.
            boss.StartCoroutine(boss.Meteor(meteorPosition));
            yield return wfs;
        }
        lastUse = Time.time;
    }
}
