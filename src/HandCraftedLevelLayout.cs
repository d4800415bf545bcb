/*
 * Fills a path-tile grid from a stored layout of integer codes, then links neighbouring walkable
 * tiles. CustomGeneration first sets each tile's type from its code. It then connects interior
 * ground tiles to adjacent ground, entrance and exit tiles in both directions.
 */
using UnityEngine;

public class HandCraftedLevelLayout : MonoBehaviour
{
    [HideInInspector]
    public int[] Layout;
    public Vector2Int LevelSize;
    public int Border = 2;

    public void CustomGeneration(XRandom random, PathTile[,] tiles)
    {
        for (int y = 0; y < LevelSize.y; y++)
        {
            for (int x = 0; x < LevelSize.x; x++)
            {
                var tileCode = Layout[x + y * LevelSize.x];

                // Codes 0 to 5 set a type; any other code leaves the tile as it was.
                switch (tileCode)
                {
                    default: break;

                    case 0:
                        tiles[x, y].Type = PathTileType.Pit;
                        tiles[x, y].Height = -20;
                        break;

                    case 1:
                        tiles[x, y].Type = PathTileType.Ground;
                        break;

                    case 2:
                        tiles[x, y].Type = PathTileType.Wall;
                        break;

                    case 3:
                        tiles[x, y].Type = PathTileType.Entrance;
                        break;

                    case 4:
                        tiles[x, y].Type = PathTileType.Exit;
                        // Raises the tile to the left of an exit, so code 4 cannot sit in column
                        // 0.
                        tiles[x - 1, y].Height += 1;
                        break;

                    case 5:
                        tiles[x, y].Type = PathTileType.Pool;
                        break;
                }
            }
        }

        // Skips the outer ring so every neighbour index stays inside the grid; edge tiles get
        // links only from interior ground.
        for (int y = 1; y < LevelSize.y - 1; y++)
        {
            for (int x = 1; x < LevelSize.x - 1; x++)
            {
                if (tiles[x, y].Type == PathTileType.Ground)
                {
                    foreach (var d in Vector2IntUtils.Directions4)
                    {
                        var t = tiles[x + d.x, y + d.y].Type;

                        switch (t)
                        {
                            case PathTileType.Ground:
                            case PathTileType.Entrance:
                            case PathTileType.Exit:
                                break;

                            default: continue;
                        }

                        // Links both ways, so a pair of ground neighbours is set twice with the
                        // same result.
                        tiles[x, y].SetConnection(d, true);
                        tiles[x + d.x, y + d.y].SetConnection(-d, true);
                    }
                }
            }
        }
    }
}
