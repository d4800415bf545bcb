/*
 * Editor data for spawning one enemy type: level range, cost, count and per-wave cap.
 */
using UnityEngine;

public class EnemySpawnData : MonoBehaviour {
    public int MinLevel;
    public int Cost = 100;
    public int Count = 1;
    public int MaxLevel = 999;
    public int MaxPerWave = -1;
    public Texture2D Icon;
    public BaseEnemy Enemy;

    private void OnValidate() {
        // OnValidate runs in the editor, so Enemy tracks the BaseEnemy on the same GameObject.
        Enemy = GetComponent<BaseEnemy>();
    }
}
