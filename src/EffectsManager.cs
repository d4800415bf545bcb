/*
 * Routes gameplay events to Visual Effect Graph events, spawned prefabs and sounds. Most requests
 * build a VFXEventAttribute and send a named event right away. Enemy deaths and position-based
 * projectile hits are queued instead, and Update plays at most one of each per frame. Projectile
 * trail targets live in the first binding of ProjectileTrailsBinder; AddProjectile,
 * RemoveProjectile and Clear edit that list. Update also eases the rune path materials toward the
 * colour set by SetRuneColor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public class EffectsManager : Singleton<EffectsManager>
{
    [Header("Player")]
    public VisualEffect PlayerBuffEffect;
    public VisualEffect PlayerDeathEffect;

    [Header("Enemies")]
    public VisualEffect EnemyDeathEffect;
    public VisualEffect EnemySpawnEffect;
    public VisualEffect TelegraphDamageEffect;
    public Transform BloodStainDecal;

    /// <summary>
    /// First-in, first-out queue of pending death effects. Update plays the oldest one each frame,
    /// so five deaths in one frame play over five frames.
    /// </summary>
    private List<Vector3> enemyDeathPositions = new List<Vector3>();

    [Header("Projectiles")]
    public VisualEffect ProjectileTrails;
    public VFXPropertyBinder ProjectileTrailsBinder;
    public VisualEffect ProjectileHits;
    private List<Transform> decals = new List<Transform>();
    /// <summary>
    /// Queued hits: position, velocity, direction, colour, radius and the Time.time at which the
    /// hit was queued. Update uses that last value to drop stale entries.
    /// </summary>
    private List<(Vector3, Vector3, Vector3, Color, float, float)> projectileHitInfo = new List<(Vector3, Vector3, Vector3, Color, float, float)>();

    [Header("Reward")]
    public Transform RewardPickedEffect;
    public Transform RewardDespawnedEffect;

    [Header("Sound Effects")]
    public SoundEffect SpawnEnemyGroupSound;
    public SoundEffect SpawnEnemySound;
    public SoundEffect BleedTickSound;
    public SoundEffect DoomTriggerSound;

    [Header("Masks")]
    public LayerMask GroundMask;

    [Header("Rune Paths")]
    public Material[] RunePathMaterials;
    public SoundEffect ProjectileHitSoundEffect;

    /// <summary>
    /// Target colour that Update eases RunePathMaterials toward. It starts pink.
    /// </summary>
    private Color desiredRuneColor = ColorUtils.Pink;

    /// <summary>
    /// Needs m_Bindings[0] to be a CustomVFXBinder. Otherwise the 'as' cast yields null and reading
    /// Targets throws a NullReferenceException.
    /// </summary>
    public void Clear()
    {
        (ProjectileTrailsBinder.m_Bindings[0] as CustomVFXBinder).Targets.Clear();

        DestroyDecals();
    }

    /// <summary>
    /// Sets only the position attribute before sending the named event.
    /// </summary>
    private void SendPositionEvent(VisualEffect effect, string eventName, Vector3 position)
    {
        VFXEventAttribute eventAttribute = effect.CreateVFXEventAttribute();
        eventAttribute.SetVector3("position", position);
        effect.SendEvent(eventName, eventAttribute);
    }

    /// <summary>
    /// Every caller in this class leaves lifespan at its default of 1 second.
    /// </summary>
    private void SendFullEvent(VisualEffect effect, string eventName, Vector3 position, Vector3 velocity, Vector3 direction, Color color, float radius, float lifespan = 1f)
    {
        VFXEventAttribute eventAttribute = effect.CreateVFXEventAttribute();
        eventAttribute.SetVector3("position", position);
        eventAttribute.SetVector3("velocity", velocity);
        eventAttribute.SetVector3("direction", direction);
        // The Color becomes a Vector4 (r, g, b, a) through Unity's implicit conversion.
        eventAttribute.SetVector4("bullshit", color);
        eventAttribute.SetFloat("radius", radius);
        eventAttribute.SetFloat("lifespan", lifespan);
        effect.SendEvent(eventName, eventAttribute);
    }

    /// <summary>
    /// Reads the bindable's values at the moment of the call, so later changes to it do not affect
    /// this event.
    /// </summary>
    private void SendCustomVFXBindableEvent(VisualEffect effect, string eventName, CustomVFXBindable bindable)
    {
        SendFullEvent(effect, eventName, bindable.Position, bindable.Velocity, bindable.Direction, bindable.VFXColor, bindable.VFXRadius);
    }

    /// <summary>
    /// Destroys each tracked decal's GameObject and then empties the list, so no entry refers to a
    /// destroyed object.
    /// </summary>
    public void DestroyDecals()
    {
        foreach (Transform decal in decals)
            Destroy(decal.gameObject);
        decals.Clear();
    }

    // Enemy

    public void SpawnEnemyDeath(Vector3 position)
    {
        // Deferred: Update sends the "Spawn" event for this position on a later frame.
        enemyDeathPositions.Add(position);
    }

    public void SpawnPlayerDeath(Vector3 position)
    {
        SendPositionEvent(PlayerDeathEffect, "Spawn", position);
    }

    // Reward

    public void RewardPicked(Vector3 position)
    {
        // Uses the prefab's own rotation and no parent. The instance is not tracked here.
        Instantiate(RewardPickedEffect, position, RewardPickedEffect.rotation);
    }

    public void RewardDespawned(Vector3 position)
    {
        Instantiate(RewardDespawnedEffect, position, RewardDespawnedEffect.rotation);
    }

    // Spawn

    public void SpawnEnemyGroup(Vector3 position)
    {
        SendPositionEvent(EnemySpawnEffect, "Spawn Group", position);
        SpawnEnemyGroupSound.Play(position, 1f, 1f);
    }

    // Telegraphing

    public void TelegraphDamagePosition(Vector3 position, float radius, float lifespan, Color color)
    {
        // Telegraph events use "size" and "lifetime" as attribute names, unlike the "radius" and
        // "lifespan" used by SendFullEvent.
        VFXEventAttribute eventAttribute = TelegraphDamageEffect.CreateVFXEventAttribute();
        eventAttribute.SetVector3("position", position);
        eventAttribute.SetVector4("bullshit", color);
        eventAttribute.SetFloat("size", radius);
        // The marker gets 0.25 s more than requested; for example, a lifespan of 1.5 is sent as
        // 1.75.
        eventAttribute.SetFloat("lifetime", lifespan + 0.25f);
        TelegraphDamageEffect.SendEvent("Telegraph Radius", eventAttribute);
    }

    // Enemy

    public void SpawnEnemy(Vector3 position)
    {
        SendPositionEvent(EnemySpawnEffect, "Spawn Enemy", position);
        SpawnEnemySound.Play(position, 1f, 1f);
    }

    // Projectiles

    public void MuzzleFlash(CustomVFXBindable bindable)
    {
        // Goes to the ProjectileTrails graph, not ProjectileHits.
        SendCustomVFXBindableEvent(ProjectileTrails, "Muzzle Flash", bindable);
    }

    public void MuzzleFlash(Vector3 position, Vector3 velocity, Vector3 direction, Color color, float radius = 1f)
    {
        SendFullEvent(ProjectileTrails, "Muzzle Flash", position, velocity, direction, color, radius);
    }

    public void ProjectileHit(CustomVFXBindable bindable)
    {
        // Sent at once, bypassing the hit queue, and plays no sound.
        SendCustomVFXBindableEvent(ProjectileHits, "Hit", bindable);
    }

    public void ProjectileHit(Vector3 position, Vector3 velocity, Vector3 direction, Color color, float radius = 1f)
    {
        // Queued with the current time. Update plays queued hits at most one per frame, each with
        // the hit sound.
        projectileHitInfo.Add((position, velocity, direction, color, radius, Time.time));
    }

    public void PlayerBuff(Vector3 position)
    {
        SendPositionEvent(PlayerBuffEffect, "Buff", position);
    }

    /// <summary>
    /// The CustomVFXBinder binds each target every frame. The same binder precondition as in Clear
    /// applies.
    /// </summary>
    public void AddProjectile(ICustomVFXBindable bindable)
    {
        (ProjectileTrailsBinder.m_Bindings[0] as CustomVFXBinder).Targets.Add(bindable);
    }

    public void RemoveProjectile(ICustomVFXBindable bindable)
    {
        (ProjectileTrailsBinder.m_Bindings[0] as CustomVFXBinder).Targets.Remove(bindable);
    }

    public void SetRuneColor(Color color)
    {
        desiredRuneColor = color;
    }

    private void Update()
	{
        // Drops hits queued more than 0.25 s ago. A hit queued at t = 10.0 can still play at 10.25
        // but is dropped at 10.26.
        projectileHitInfo.RemoveAll(phi => Time.time - phi.Item6 > 0.25f);
        if (projectileHitInfo.Count > 0)
        {
            // A random queued hit is played and taken off the queue.
            int index = Random.Range(0, projectileHitInfo.Count);
            var (position, velocity, direction, color, radius, time) = projectileHitInfo[index];
            // Removed after reading, so each queued hit plays at most once.
            projectileHitInfo.RemoveAt(index);
            SendFullEvent(ProjectileHits, "Hit", position, velocity, direction, color, radius);
            ProjectileHitSoundEffect?.Play(position, 1f, 1f);
        }

        if (enemyDeathPositions.Count > 0)
        {
            Vector3 position = enemyDeathPositions[0];
            SendPositionEvent(EnemyDeathEffect, "Spawn", position);
            enemyDeathPositions.RemoveAt(0);
        }

        // Exponential ease: each frame covers deltaTime × 5 of the remaining gap, about 8% at 60
        // fps. Color.Lerp clamps the factor at 1 on long frames.
        foreach (Material material in RunePathMaterials)
            material.color = Color.Lerp(material.color, desiredRuneColor, Time.deltaTime * 5f);
    }

    public void BleedTick(DamageInfo damageInfo)
    {
        // The sound is optional. It plays at the damaged hit box's position.
        if (BleedTickSound != null)
            BleedTickSound.Play(damageInfo.HitBox.transform.position, 1f, 1f);
    }

    public void DoomTrigger(DamageInfo damageInfo)
    {
        // Optional sound, played at the hit box's position.
        if (DoomTriggerSound != null)
            DoomTriggerSound.Play(damageInfo.HitBox.transform.position, 1f, 1f);
    }
}
