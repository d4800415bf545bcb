/*
 * Tile decoration with a placement rule. CanPlace accepts a grid position when the matcher is
 * enabled, passes its Chance roll and finds the wanted Type there, with exactly one connection
 * when RequireDeadEnd is set. Gizmos draw two outline squares and the object's name.
 */
using UnityEngine;
using Shapes;
using RangeAttribute = UnityEngine.RangeAttribute;

public class PathLevelTileMatcher : MonoBehaviour {
  public bool Enabled = true;
  public bool DrawGizmos = true;
  public bool RequireDeadEnd;

  [Range(0f, 1f)]
  public float Chance = 1f;
  public PathTileType Type;

  public bool CanPlace(PathLevelGenerator generator, Vector2Int position, XRandom random) {
    // The roll is drawn only when Enabled, so disabling a matcher shifts the random sequence seen
    // by later checks.
    if (!Enabled || random.Float() > Chance) {
      return false;
    }

    PathTile self = generator.Get(position);
    return self.Type == Type && (!RequireDeadEnd || self.ConnectionCount == 1);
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
    Gizmos.color = Color.green;
    Gizmos.DrawWireCube(pos, size);

    size = new Vector3(ssize, 0f, ssize);
    Gizmos.color = Color.gray;
    Gizmos.DrawWireCube(pos, size);

    Gizmos.DrawCube(pos, Vector3.one);
    Draw.Text(pos + ssize * 0.7f * Vector3.back, Vector3.down, name, TextAlign.Center, 8f);
  }
}
