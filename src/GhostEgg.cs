/*
 * An egg that counts as an enemy until DoSpawn swaps it for a pooled enemy at its position.
 */
using UnityEngine;

public class GhostEgg : Entity {
    public BaseEnemy SpawnPrefab;

    public override void OnEnable() {
        base.OnEnable();
        Singleton<EnemyManager>.Instance.Add(this);
    }

    public void DoSpawn() {
        Singleton<EffectsManager>.Instance.SpawnEnemyDeath(transform.position);
        Singleton<EnemyManager>.Instance.SpawnEnemy(SpawnPrefab, transform.position);
        // Removed by hand, since destroying the egg does not raise Died.
        Singleton<EnemyManager>.Instance.Remove(this);
        Destroy(gameObject);
    }
}
