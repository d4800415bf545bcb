/*
 * Generator step that places edge decorations. For each tile and each of eight directions, it
 * tries the library's transition matchers in order and places the first that passes, so each tile
 * edge gets at most one. Before CanPlace it applies tag rules against copies placed so far this
 * run, grouped by Tag: a cap per tag, a minimum distance to same-tag edges and a distance kept
 * from other listed tags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathLevelTileTransitionMatcherStep : PathLevelGeneratorStep {
  public Transform Root;
  public Transform Library;
  /// <summary>
  /// Four straight neighbours come first, then four diagonals; this order decides which edge claims
  /// a capped tag first.
  /// </summary>
  private Vector2Int[] directions = new Vector2Int[] {
    Vector2Int.up,
    Vector2Int.down,
    Vector2Int.left,
    Vector2Int.right,
    new Vector2Int(1, 1),
    new Vector2Int(-1, 1),
    new Vector2Int(1, -1),
    new Vector2Int(-1, -1),
  };

  public override void Clear() {
    Root.DestroyChildren();
  }

  public override void Process(PathLevelGenerator generator, int seed) {
    XRandom random = new XRandom(seed);

    PathLevelTileTransitionMatcher[] matchers = generator.MatcherLibrary.Transitions;

    PathTile[,] tiles = generator.Tiles;

    Matrix4x4 matrix = generator.GetMatrix();
    Quaternion rotation = Quaternion.Euler(0f, generator.Angle, 0f);

    // Only copies placed in this generation count; the last run's copies are still being destroyed.
    Dictionary<string, List<PathLevelTileTransitionMatcher>> placedByTags = new Dictionary<string, List<PathLevelTileTransitionMatcher>>();

    for (int y = 0; y < tiles.GetLength(1); y++) {
      for (int x = 0; x < tiles.GetLength(0); x++) {
        PathTile tile = tiles[x, y];

        foreach (Vector2Int direction in directions) {
          foreach (PathLevelTileTransitionMatcher matcher in matchers) {
            Vector3 position = matrix * new Vector3(x, tile.Height, y);

            // For any direction with a nonzero x, diagonals included, this is half the tile scale
            // along x; otherwise it is half the scale along z. With Scale.x 10, a rightward edge
            // center lies 5 units out.
            float h = direction.x != 0 ? generator.Scale.x * 0.5f : generator.Scale.z * 0.5f;
            Vector3 edgeCenter = position + (rotation * direction.AsVector3() * h);

            // The tag checks run before CanPlace, so a matcher rejected here draws no random
            // number.
            if (matcher.MaxTagCount > 0 && placedByTags.ContainsKey(matcher.Tag) && placedByTags[matcher.Tag].Count >= matcher.MaxTagCount) {
              continue;
            }

            if (matcher.MinDistanceToTag > 0f) {
              if (placedByTags.ContainsKey(matcher.Tag) && placedByTags[matcher.Tag].Any(o => Vector3.Distance(edgeCenter, o.EdgeCenterWS) < matcher.MinDistanceToTag)) {
                continue;
              }
            }

            if (matcher.KeepAwayFromTags != null) {
              if (matcher.KeepAwayFromTags.Any(tag => placedByTags.ContainsKey(tag) && placedByTags[tag].Any(o => Vector3.Distance(edgeCenter, o.EdgeCenterWS) < matcher.KeepAwayFromTagsDistance))) {
                continue;
              }
            }

            if (!matcher.CanPlace(generator, tile.Position, direction, random)) {
              continue;
            }

            // The copy is turned to face the edge direction in grid space, then turned by the
            // generator's angle.
            PathLevelTileTransitionMatcher obj = Instantiate(matcher, position, rotation * Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.y)), Root);
            obj.EdgeCenterWS = edgeCenter;
            obj.DrawGizmos = false;
            obj.gameObject.SetActive(true);

            if (!placedByTags.ContainsKey(matcher.Tag)) {
              placedByTags[matcher.Tag] = new List<PathLevelTileTransitionMatcher> { obj };
            } else {
              placedByTags[matcher.Tag].Add(obj);
            }

            break;
          }
        }
      }
    }
  }
}
