/*
 * Holds the live enemy list and maps each enemy prefab to its pool, so spawns come from pools with
 * health scaled by difficulty. The map is built in Start, which must run before any SpawnEnemy
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyManager : Singleton<EnemyManager> {
    public List<Entity> Enemies = new List<Entity>();
    public List<EnemyPool> EnemyPools = new List<EnemyPool>();

    private Dictionary<BaseEnemy, EnemyPool> enemyToPool = new Dictionary<BaseEnemy, EnemyPool>();

    private void Start() {
        enemyToPool.Clear();
        foreach (var pool in EnemyPools) {
            // Dictionary.Add throws if two pools share a prefab.
            enemyToPool.Add(pool.Prefab, pool);
        }
    }

    public BaseEnemy SpawnEnemy(BaseEnemy enemyPrefab, Vector3 position, Transform parent = null, bool active = true) {
        // A prefab with no pool throws KeyNotFoundException here.
        var pool = enemyToPool[enemyPrefab];
        var enemy = pool.Spawn(position, parent, active);
        enemy.transform.rotation = enemyPrefab.transform.rotation;
        ((IPoolObject<BaseEnemy>)enemy).Pool = pool;
        // Both current and max health are set, so a pool MaxHealth of 40 under a 1.5 multiplier
        // gives a full 60.
        enemy.Health.Amount = enemy.Health.Max = pool.MaxHealth * Singleton<RunManager>.Instance.Difficulty.EnemyHealthMultiplier;
        return enemy;
    }

    public void Add(Entity entity) {
        // Duplicates are ignored, so the Died handler is attached only once per entity.
        if (Enemies.Contains(entity)) return;
        Enemies.Add(entity);
        entity.Health.Died += (h, di) => Remove(entity);
    }

    public void Remove(Entity entity) {
        if (Enemies.Contains(entity)) {
            Enemies.Remove(entity);
        }
    }
}
