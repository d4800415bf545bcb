/*
 * Charges a spell that gathers small projectiles in a fan around the player and then fires them
 * one at a time. While the button is held, LifeCycle spawns one projectile per charge interval up
 * to MaxCount, and Update keeps the waiting projectiles arranged in front of the aim. On release,
 * the still-active projectiles launch in random order, spaced by the fire-rate stat, and then
 * Cooldown runs. The launchingProjectiles flag blocks further charging and Update's arranging
 * while launches happen. Unequipping returns every held projectile to its pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BarrageProjectileSpell : Spell
{
    public ProjectilePool ProjectilePool;
    public LevelStat<int> MaxCount;
    public RateStat ChargeInterval;
    public SoundEffect ProjectileCreatedSound, ProjectileLaunchedSound;
    List<Projectile> projectiles = new List<Projectile>();
    public float Force = 50f, Angle = 5f, Drag = 3f;
    float lastProjectileCreated;
    bool launchingProjectiles = false;
    float lastProjectileLaunched;
    /// <summary>
    /// Both waits are rebuilt only when their stat changes, so the coroutines reuse one object
    /// instead of allocating a new wait on every yield.
    /// </summary>
    WaitForSeconds chargeInterval;
    WaitForSeconds launchInterval;

    void OnLaunchIntervalChanged(StackStat<float> interval)
    {
        launchInterval = new WaitForSeconds(interval.Value);
    }

    void OnChargeIntervalChanged(StackStat<float> interval)
    {
        chargeInterval = new WaitForSeconds(interval.Value);
    }

    public override void OnUnequipped(ComposedSpell composedSpell)
    {
        base.OnUnequipped(composedSpell);
        foreach (var p in projectiles)
        {
            p.Pool.Despawn(p);
        }
        projectiles.Clear();
    }

    public override IEnumerator LifeCycle()
    {
        // The handlers are attached and then called once by hand, so both waits exist before the
        // first yield uses them.
        ChargeInterval.Modified += OnChargeIntervalChanged;
        Stats.FireRate.Modified += OnLaunchIntervalChanged;

        OnChargeIntervalChanged(this.ChargeInterval);
        OnLaunchIntervalChanged(this.Stats.FireRate);

        while (true)
        {
            yield return null;

            while (!ButtonPressed || !CanCast()) yield return null;

            StartCast();

            State = CastState.Charging;

            // Reaching MaxCount does not end charging; at the cap the loop yields every frame
            // without spawning until the button is released.
            while (ButtonPressed && Player.CanAct && !launchingProjectiles)
            {
                if (projectiles.Count < MaxCount.Value)
                {
                    // Spawns at an offset of one unit on each axis and at half scale; launch
                    // restores full scale.
                    var projectile = ProjectilePool.Spawn(Player.transform.position + Vector3.one, null);
                    projectiles.Add(projectile);
                    projectile.transform.localScale = Vector3.one * 0.5f;
                    lastProjectileCreated = Time.time;
                    ProjectileCreatedSound.Play(projectile.transform.position, 1f, 1f);
                    yield return chargeInterval;
                }
                else
                {
                    yield return null;
                }
            }

            EndCast();

            launchingProjectiles = true;

            var launchDirection = Player.Aim.AimDirection;

            // Drops projectiles that were deactivated while waiting, so only live ones are
            // launched.
            projectiles.RemoveAll(p => !p.isActiveAndEnabled);

            while (projectiles.Count > 0)
            {
                var projectile = projectiles[Random.Range(0, projectiles.Count)];
                projectiles.Remove(projectile);

                var position = projectile.transform.position;
                // The launch height is fixed one unit above the player, whatever the fan layout
                // was.
                position.y = Player.transform.position.y + 1f;
                projectile.transform.position = position;

                projectile.transform.forward = launchDirection;
                projectile.transform.localScale = Vector3.one;

                // Force is randomized between 0.8 and 1.25 times Force and scaled by Range; for
                // example, Force 50 with Range 2 gives 80 to 125. The last argument is the current
                // Range relative to its first level value.
                projectile.Initialize(this, Random.Range(Force * 0.8f, Force * 1.25f) * Stats.Range.Value, Stats.Range.Value / Stats.Range.Values[0]);
                projectile.InitializeSourceSpell(this);
                projectile.Bounce = Stats.Bounce.Value;
                projectile.Pierce = Stats.Pierce.Value;
                projectile.Pushback = Stats.EnemyPushback.Value;
                projectile.GetComponent<Rigidbody>().drag = Drag;

                ProjectileLaunchedSound.Play(projectile.transform.position, 1f, 1f);

                if (projectiles.Count == 0)
                {
                    launchingProjectiles = false;
                }

                yield return launchInterval;
            }

            launchingProjectiles = false;

            yield return Cooldown();
        }
    }

    public override void Update()
    {
        base.Update();

        if (projectiles.Count > 0 && !launchingProjectiles)
        {
            // The fan starts at minus half the total angle and steps by Angle; for example, 4
            // projectiles at 5 degrees get offsets -10, -5, 0 and 5.
            var totalAngle = projectiles.Count * Angle;

            for (var j = 0; j < projectiles.Count; j++)
            {
                var projectile = projectiles[j];
                var angle = -totalAngle / 2f + j * Angle;
                var rotation = Player.Aim.ProjectileSource.rotation * Quaternion.Euler(0f, angle, 0f);
                // Even and odd projectiles sit 1 and 1.2 units ahead, so neighbours are staggered.
                var targetPosition = Player.transform.position + Vector3.up + Player.Aim.ProjectileSource.forward * (j % 2 == 0 ? 1f : 1.2f);

                // Each projectile is pushed out by Radius along the source's up axis, rotated
                // about the aim direction by its fan angle.
                targetPosition += Vector3.Scale(
                    Quaternion.AngleAxis(angle, Player.Aim.AimDirection) * Player.Aim.ProjectileSource.up * Stats.Radius.Value,
                    new Vector3(1f, 1f, 1f));

                // Each projectile eases toward its slot and turns toward a point 40 units along
                // the aim from the player, so the fan converges on one spot.
                projectile.transform.position = Vector3.Lerp(projectile.transform.position, targetPosition, Time.deltaTime * 20f);
                var forward = Player.transform.position + Player.Aim.AimDirection * 40f - projectile.transform.position;
                projectile.transform.rotation = Quaternion.Slerp(projectile.transform.rotation, Quaternion.LookRotation(forward.normalized), Time.deltaTime * 20f);
            }
        }
    }

    public override IEnumerator Test(float duration)
    {
        var start = Time.time;

        while (TimeUtils.Since(start) < duration)
        {
            // Holds the test button until MaxCount projectiles are charged, then releases it so
            // they fire, and repeats until the duration passes. After that it waits until every
            // projectile has been launched.
            ComposedSpell.TestButtonPressed = true;

            while (projectiles.Count < MaxCount.Value) yield return null;

            ComposedSpell.TestButtonPressed = false;

            yield return new WaitForSeconds(0.1f);
        }

        ComposedSpell.TestButtonPressed = false;

        while (projectiles.Count > 0) yield return null;

        yield return new WaitForSeconds(1f);
    }
}
