/*
 * For each main-path ground tile, spawns a jagged line renderer from the tile towards the midpoint
 * of every open connection to another main-path tile, placed through the generator's matrix. The
 * lines are created under Root, which Clear empties, and one seeded random source drives all of
 * the jitter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathLevelRunePathStep : PathLevelGeneratorStep {

    public LineRenderer LinePrefab;
    public Transform Root;

    public override void Clear() {
        //Destroy all links.
        base.Clear();
        DestroyUtils.DestroyChildren(Root);
    }

    public override async void Process(PathLevelGenerator generator, int seed) {
        base.Process(generator, seed);
        XRandom random = new XRandom(seed);
        int width = generator.Tiles.GetLength(0);
        int height = generator.Tiles.GetLength(1);
        Matrix4x4 mat = generator.GetMatrix();
        //Iterate each tile
        for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                PathTile tile = generator.Tiles[x, y];
                //Check the tile is ground, plus in the "main path".
                if (tile != null && tile.Type == PathTileType.Ground && tile.MainPath) {
                    //Check each direction that's here.
                    foreach (var dir in Vector2IntUtils.Directions8) {
                        //Check if the connection is open.
                        if (tile.GetConnection(dir)) {
                            //Get the other tile
                            PathTile other = generator.Tiles[x + dir.x, y + dir.y];
                            if (other != null) {
                                if (other.MainPath) {
                                    float height1 = tile.Height + 0.25f;
                                    // The end is never lower than the start, so a line never
                                    // descends towards a lower neighbour.
                                    float height2 = Mathf.Max(height1, other.Height + 0.25f);
                                    //Spawn a new line renderer.
                                    Vector4 start = mat * new Vector3(x, height1, y);
                                    LineRenderer line = Instantiate(LinePrefab, start, LinePrefab.transform.rotation, Root);

                                    // The line stops halfway, dir / 2, so the neighbour's own line
                                    // can meet it from the other side.
                                    Vector4 end = mat * new Vector3(x + dir.x / 2f, height2, y + dir.y / 2f);

                                    Vector3 delta = end - start;
                                    // There is one point per unit of length; for example, a length
                                    // of 3.6 gives 4 steps.
                                    int count = Mathf.RoundToInt(delta.magnitude);

                                    List<Vector3> positions = new List<Vector3>();

                                    Vector3 direction = delta.normalized;
                                    // A 90 degree yaw gives the horizontal sideways direction used
                                    // for the kinks and the jitter.
                                    Vector3 perp = Quaternion.Euler(0, 90, 0) * direction;
                                    Vector3 last = start;
                                    positions.Add(last);
                                    for (int i = 0; i < count; i++) {
                                        last += direction;
                                        positions.Add(last);
                                        // Only interior steps can kink, with a 25% chance and up
                                        // to one unit sideways, and the offset carries over to
                                        // every later point.
                                        if (i > 0 && i < count-1 && random.Float() < 0.25f) {
                                            last += perp * (random.Float() - 0.5f) * 2;
                                            positions.Add(last);
                                        }
                                    }
                                    positions.Add(end);

                                    line.positionCount = positions.Count;
                                    // Every point, including the two ends, is jittered by up to
                                    // 0.125 sideways and 0.12 along the line.
                                    line.SetPositions(positions.Select(p => p + perp * random.Range(-0.125f,0.125f) + direction * random.Range(-0.12f, 0.12f)).ToArray());
                                    line.gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

}
