/*
 * Serializable enemy wave data: each wave has an index, a duration and groups, and each group
 * holds a list of enemy spawn entries.
 */
using System.Collections.Generic;

[System.Serializable]
public class WaveGroup {
  public int Index;

  public List<EnemySpawnData> EnemySpawnData = new List<EnemySpawnData>();
}

[System.Serializable]
public class WaveData {
  public int Index;
  public float Duration;
  public List<WaveGroup> Groups = new List<WaveGroup>();
}
