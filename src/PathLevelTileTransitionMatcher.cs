/*
 * Decoration placed on the edge between a tile and one of its neighbours. CanPlace checks the
 * step's diagonality, a Chance roll, both tile types, whether a connection exists in that
 * direction, the height step, and the main-path or dead-end limits. The tag and distance fields
 * are read by the placing step, which also writes EdgeCenterWS on each placed copy.
 */
using System.Linq;
using UnityEngine;
using Shapes;
using RangeAttribute = UnityEngine.RangeAttribute;

/// <summary>
/// A simple directional matcher. Not rotatable.
/// </summary>
public class PathLevelTileTransitionMatcher : MonoBehaviour {
  public bool Enabled = true;
  public bool DrawGizmos = true;

  [Range(0f, 1f)]
  public float Chance = 1f;
  public PathTileType FromType;
  public PathTileType ToType;
  public PathTileType[] ToAnyType;
  public bool IgnoreHeightDifference;
  public int HeightDifference;
  public bool RequireConnection;
  public bool Diagonal;
  public string Tag = "";
  public int MaxTagCount;
  public float MinDistanceToTag;
  public Vector3 EdgeCenterWS;
  public string[] KeepAwayFromTags = null;
  public float KeepAwayFromTagsDistance = 10f;
  public bool OnlyMainPath;
  public bool OnlyDeadEnd;
  /// <summary>
  /// Only widens the gray gizmo outline.
  /// </summary>
  public float _StepMultiplier = 1f;

  public bool CanPlace(PathLevelGenerator generator, Vector2Int position, Vector2Int direction, XRandom random) {
    bool isDiagonal = direction.x != 0 && direction.y != 0;

    PathTile from = generator.Get(position);
    PathTile to = generator.Get(position + direction);

    if (Enabled && Diagonal == isDiagonal && random.Float() < Chance) {
      // When ToAnyType is non-empty, it adds accepted target types alongside ToType. A missing
      // tile on either side fails this test, so the dereferences below never see null.
      if (from?.Type == FromType && ((ToAnyType.Length != 0 && ToAnyType.Any(type => type == to?.Type)) || to?.Type == ToType)) {
        // The height test is signed: with HeightDifference 1, a step from height 0 to 1 passes,
        // but a step from 1 to 0 gives -1 and fails.
        if (RequireConnection == from.GetConnection(direction) &&
          (IgnoreHeightDifference || to.Height - from.Height == HeightDifference) &&
          (!OnlyMainPath || from.MainPath || to.MainPath) &&
          (!OnlyDeadEnd || from.ConnectionCount == 1)) {
          return true;
        }
      }
    }

    return false;
  }

  private void OnDrawGizmos() {
    if (!DrawGizmos) {
      return;
    }

    float csize = 10f;
    float ssize = 12f;

    Vector3 pos = transform.position;
    Vector3 size;

    size = new Vector3(csize, 0f, csize);
    Gizmos.color = Enabled ? Color.green : Color.red;
    Gizmos.DrawWireCube(pos, size);

    size = new Vector3(ssize * _StepMultiplier, 0f, ssize);
    Gizmos.color = Color.gray;
    Gizmos.DrawWireCube(pos, size);

    Gizmos.DrawCube(pos, Vector3.one);
    Draw.Text(pos + Vector3.up + ssize * 0.7f * Vector3.back, Vector3.down, name, TextAlign.Center, 8f);
    Draw.Text(pos + Vector3.up + ssize * 0.76f * Vector3.back, Vector3.down, $"{FromType} > {ToType}", TextAlign.Center, 5f);
  }
}
