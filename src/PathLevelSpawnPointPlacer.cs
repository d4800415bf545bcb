/*
 * Generator step that scatters spawn points over every Ground tile, keeping only spots where a
 * sphere test hits no collider. Placed points go under Root and into the generator's SpawnPoints
 * list, which is emptied at the start of each run.
 */
using UnityEngine;

public class PathLevelSpawnPointPlacer : PathLevelGeneratorStep {
  public SpawnPoint SpawnPointPrefab;
  public Transform Root;
  public float Spacing = 2f;

  public override void Clear() {
    base.Clear();

    Root.DestroyChildren();
  }

  public override void Process(PathLevelGenerator generator, int seed) {
    base.Process(generator, seed);

    int width = generator.Tiles.GetLength(0);
    int height = generator.Tiles.GetLength(1);
    Matrix4x4 matrix = generator.GetMatrix();

    int cs = generator.Size.x;
    int ss = generator.Size.y;

    generator.SpawnPoints.Clear();
    // A zero or negative Spacing would never advance the sample loops.
    if (Spacing <= 0f) {
      Debug.LogWarning($"{name}: Spacing must be above zero, no spawn points placed");
      return;
    }

    for (int y = 0; y < height; y++) {
      for (int x = 0; x < width; x++) {
        PathTile tile = generator.Tiles[x, y];

        // Spawn point placer
        if (tile != null && tile.Type == PathTileType.Ground) {
          // Samples start 1 unit in from each edge and step by Spacing.
          for (float f = 1f; f < ss - 1f; f += Spacing) {
            for (float g = 1f; g < cs - 1f; g += Spacing) {
              // Samples fall inside the tile's unit cell around its center. With Size.x 10 and
              // Spacing 2, g takes 1, 3, 5 and 7, giving offsets -0.4, -0.2, 0 and 0.2 before the
              // matrix maps them to world space.
              Vector3 pos = matrix * new Vector3(x + g / cs - 0.5f, tile.Height, y + f / ss - 0.5f);
              // A point is kept only when a 1.25 radius sphere, 1.35 above it, touches nothing.
              if (Physics.OverlapSphere(pos + Vector3.up * 1.35f, 1.25f).Length == 0) {
                SpawnPoint spawnPoint = Instantiate(SpawnPointPrefab, pos, Quaternion.identity, Root);
                generator.SpawnPoints.Add(spawnPoint);
              }
            }
          }
        }
      }
    }
  }

  private void OnDrawGizmos() {
    Gizmos.color = Color.yellow;
    foreach (SpawnPoint sp in GetComponent<PathLevelGenerator>().SpawnPoints) {
      Gizmos.DrawSphere(sp.transform.position, 0.5f);
    }
  }
}
