/*
 * Generator step that places at most one tile matcher per grid cell. Using a random stream seeded
 * from the step's seed, it tries the library's matchers in order at each non-null tile and copies
 * the first whose CanPlace passes under Root, at the tile's world position and turned by the
 * generator's angle.
 */
using UnityEngine;

public class PathLevelTileMatcherStep : PathLevelGeneratorStep {
  public Transform Root;

  public override void Clear() {
    Root.DestroyChildren();
  }

  public override void Process(PathLevelGenerator generator, int seed) {
    XRandom random = new XRandom(seed);

    PathLevelTileMatcher[] matchers = generator.MatcherLibrary.Tiles;

    PathTile[,] tiles = generator.Tiles;

    Matrix4x4 matrix = generator.GetMatrix();
    Quaternion rotation = Quaternion.Euler(0f, generator.Angle, 0f);

    for (int y = 0; y < tiles.GetLength(1); y++) {
      for (int x = 0; x < tiles.GetLength(0); x++) {
        PathTile tile = tiles[x, y];
        if (tile == null) continue;

        foreach (PathLevelTileMatcher matcher in matchers) {
          if (matcher.CanPlace(generator, tile.Position, random)) {
            Vector3 position = matrix * new Vector3(x, tile.Height, y);

            PathLevelTileMatcher obj = Instantiate(matcher, position, rotation, Root);
            // Copies hide their gizmos and are switched on explicitly, whatever the active state
            // of the library entry.
            obj.DrawGizmos = false;
            obj.gameObject.SetActive(true);

            break;
          }
        }
      }
    }
  }
}
