/*
 * Turns the generator's path tiles into three meshes and a runtime foliage texture: a ground mesh
 * of top and side quads, a mesh of foliage plant quads, and a ground coverage mesh built from a
 * height map. Process splits each path tile into Subdivisions by Subdivisions ground tiles. It
 * then scores their foliage from nearby tiles and Perlin noise, computes 4-bit neighbour masks,
 * and emits quads through one MeshBuilder that is built and cleared between the ground and foliage
 * meshes. The passes run in a fixed order because later passes read heights and masks that earlier
 * passes wrote. The groundTiles grid and the generator field persist after Process so OnDrawGizmos
 * can draw them. Clear destroys the meshes and texture that a previous Process created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PathLevelGroundMeshStep : PathLevelGeneratorStep {

    public MeshFilter MeshFilter;
    public MeshFilter FoliageMeshFilter;
    public MeshFilter GroundCoverageMeshFilter;
    public Texture2D FoliageSourceTexture;
    public Texture2D foliageTexture;

    /// <summary>
    /// Each path tile becomes Subdivisions x Subdivisions ground tiles; all three meshes are scaled
    /// by 1 / Subdivisions so they still cover the generator's footprint.
    /// </summary>
    public int Subdivisions = 8;
    /// <summary>
    /// Probability that a fully enclosed tile tries to merge with its right, upper and diagonal
    /// neighbours into one 2x2 quad.
    /// </summary>
    public float ExpandChance = 0.5f;
    /// <summary>
    /// Added to the height of edge tiles (mask below 15) and kept in tile.Height, so the side quads
    /// and the coverage height map see the raise too.
    /// </summary>
    public float BorderRaise = 1/8f;
    /// <summary>
    /// Edge quads pick their UV row with rng.Range(0, MaxEdgeUVTile) in a 16x16 atlas.
    /// </summary>
    public int MaxEdgeUVTile = 8;

    /// <summary>
    /// Multiplies ground tile coordinates before sampling Perlin noise for foliage; the second
    /// noise sample uses twice this frequency.
    /// </summary>
    public Vector2 NoiseScale = new Vector2(0.1f, 0.1f);

    /// <summary>
    /// Indexed [x, y] in ground tile units and rebuilt on every Process.
    /// </summary>
    GroundTile[,] groundTiles;
    PathLevelGenerator generator;

    public override void Clear() {
        //Clear old mesh if there is one.
        if (MeshFilter.sharedMesh != null) {
            Destroy(MeshFilter.sharedMesh);
        }
        if (FoliageMeshFilter.sharedMesh != null) {
            Destroy(FoliageMeshFilter.sharedMesh);
        }
        if (GroundCoverageMeshFilter.sharedMesh != null) {
            Destroy(GroundCoverageMeshFilter.sharedMesh);
        }
        //Delete the reference to any old mesh.
        MeshFilter.sharedMesh = null;
        FoliageMeshFilter.sharedMesh = null;
        GroundCoverageMeshFilter.sharedMesh = null;
        //Destroy foliage
        if (foliageTexture != null) {
            // In the editor the texture is destroyed immediately, which also works outside play
            // mode; elsewhere Destroy defers it.
            if (Application.isEditor) {
                DestroyImmediate(foliageTexture);
            } else {
                Destroy(foliageTexture);
            }
        }
    }

    public override void Process(PathLevelGenerator generator, int seed) {
        this.generator = generator;
        // Every random choice below draws from this one rng, so reordering passes or draws changes
        // the result for a given seed.
        XRandom rng = new XRandom(seed);
        //Create the new mesh we're going to construct.
        MeshBuilder builder = new MeshBuilder();
        // For example, Size (5, 4) with 8 subdivisions gives a 40 x 32 grid.
        Vector2Int totalSize = generator.Size * Subdivisions;
        //Initialise the ground tiles.
        groundTiles = new GroundTile[totalSize.x, totalSize.y];
        // Each ground tile writes a 16x16 cell at ((x - 4) * 16, (y - 4) * 16), so this texture
        // has room for 128 tiles per side.
        foliageTexture = new Texture2D(2048, 2048, TextureFormat.RGBA32, false);
        Color clear = Color.clear;
        // Every pixel starts transparent so that cells of tiles below the foliage threshold stay
        // clear.
        Color[] clearColours = new Color[foliageTexture.width * foliageTexture.height];
        for (int i = 0; i < clearColours.Length; i++) {
            clearColours[i] = clear;
        }
        foliageTexture.SetPixels(clearColours);
        foliageTexture.Apply();
        //Convert path tiles to ground tiles.
        for (int y = 0; y < totalSize.y; y++) {
            for (int x = 0; x < totalSize.x; x++) {
                // Integer division maps each ground tile to its path tile; with 8 subdivisions, x
                // = 13 maps to path tile 1.
                var tilePosition = new Vector2Int(x / Subdivisions, y / Subdivisions);
                PathTile tile = generator.Get(tilePosition);
                groundTiles[x, y] = new GroundTile() {
                    Tile = tile,
                    Height = tile.Height
                };
            }
        }
        //Add foliage texture.
        int half = 4;
        for (int y = half; y < totalSize.y - half; y++) {
            for (int x = half; x < totalSize.x - half; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground) {
                    //If we're not all ground.
                    for (int py = y - half; py < y + half; py++) {
                        for (int px = x - half; px < x + half; px++) {
                            GroundTile neighbour = groundTiles[px, py];
                            if (neighbour.Type != PathTileType.Ground || neighbour.Tile.Height != tile.Tile.Height) {
                                // Foliage temporarily counts the window tiles that are not ground
                                // or sit at another path height, from 0 to 64.
                                tile.Foliage++;
                            }
                        }
                    }

                    float noise = Mathf.PerlinNoise(x * NoiseScale.x, y * NoiseScale.y);
                    // Squaring and offsetting raise the contrast, for example Perlin 0.5 becomes
                    // 0.25 + 0.25 = 0.5.
                    noise = 0.25f + noise * noise;
                    float noise2 = Mathf.PerlinNoise(x * NoiseScale.x * 2, y * NoiseScale.y * 2) * 0.5f;
                    // Worked example: 16 of 64 differing tiles, noise 0.5 and noise2 0.2 give 0.25
                    // * 0.5 + 0.04 = 0.165, which a multiplier of 2 turns into 0.33.
                    tile.Foliage = Mathf.Clamp01(
                        (tile.Foliage / ((half+half) * (half+half)) * noise + noise2 * noise2)
                        * generator.MatcherLibrary.FoliageMultiplier
                        );
                }
            }
        }
        //Mark autotiles.
        for (int y = 1; y < totalSize.y - 1; y++) {
            // The one-tile border is skipped so every neighbour lookup is in bounds; border tiles
            // keep all masks at 0.
            for (int x = 1; x < totalSize.x - 1; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground) {
                    // Bits are up 1, left 2, right 4, down 8, and a bit is set when that neighbour
                    // has the same Height and type, so 15 means fully enclosed and 0 means
                    // isolated.
                    tile.AutoTile = 0;
                    //Check all neighbours.
                    foreach (var dir in Vector2IntUtils.Directions4) {
                        GroundTile neighbour = groundTiles[x + dir.x, y + dir.y];
                        // At this point Height still equals the path height, since no pass has
                        // changed it yet.
                        bool blockCheck = neighbour.Height != tile.Height || neighbour.Type != tile.Type;
                        // A transition exists where the neighbour lies on the other side of
                        // FoliageThreshold or comes from a different path height, unless the edge
                        // is already a block edge; FoliageAutoTile gets a bit only where there is
                        // no transition.
                        bool transitionCheck = (tile.Foliage > generator.MatcherLibrary.FoliageThreshold != neighbour.Foliage > generator.MatcherLibrary.FoliageThreshold || tile.Tile.Height != neighbour.Tile.Height) && !blockCheck;
                        // The same test against FoliageThreshold2 fills FoliageAutoTile2.
                        bool transitionCheck2 = (tile.Foliage > generator.MatcherLibrary.FoliageThreshold2 != neighbour.Foliage > generator.MatcherLibrary.FoliageThreshold2 || tile.Tile.Height != neighbour.Tile.Height) && !blockCheck;
                        //Check up
                        if (dir == Vector2Int.up && !blockCheck) {
                            tile.AutoTile += 1;
                        }

                        //Check left
                        if (dir == Vector2Int.left && !blockCheck) {
                            tile.AutoTile += 2;
                        }

                        //Check right
                        if (dir == Vector2Int.right && !blockCheck) {
                            tile.AutoTile += 4;
                        }

                        //Check down
                        if (dir == Vector2Int.down && !blockCheck) {
                            tile.AutoTile += 8;
                        }

                        //Check up
                        if (dir == Vector2Int.up && !transitionCheck) {
                            tile.FoliageAutoTile += 1;
                        }

                        //Check left
                        if (dir == Vector2Int.left && !transitionCheck) {
                            tile.FoliageAutoTile += 2;
                        }

                        //Check right
                        if (dir == Vector2Int.right && !transitionCheck) {
                            tile.FoliageAutoTile += 4;
                        }

                        //Check down
                        if (dir == Vector2Int.down && !transitionCheck) {
                            tile.FoliageAutoTile += 8;
                        }

                        //Check up
                        if (dir == Vector2Int.up && !transitionCheck2) {
                            tile.FoliageAutoTile2 += 1;
                        }

                        //Check left
                        if (dir == Vector2Int.left && !transitionCheck2) {
                            tile.FoliageAutoTile2 += 2;
                        }

                        //Check right
                        if (dir == Vector2Int.right && !transitionCheck2) {
                            tile.FoliageAutoTile2 += 4;
                        }

                        //Check down
                        if (dir == Vector2Int.down && !transitionCheck2) {
                            tile.FoliageAutoTile2 += 8;
                        }
                    }
                }
            }
        }

        //Mark path paths.
        for (int i = 0; i < generator.Tiles.GetLength(1); i++) {
            // generator.Tiles is indexed [x, y], so j is the x coordinate and i is the y
            // coordinate.
            for (int j = 0; j < generator.Tiles.GetLength(0); j++) {
                PathTile tile = generator.Tiles[j, i];
                //Traverse through paths.
                foreach (var dir in Vector2IntUtils.Directions4) {
                    if (tile.GetConnection(dir)) {
                        //Walk the vector!
                        var start = new Vector2Int(j * Subdivisions + Subdivisions / 2, i * Subdivisions + Subdivisions / 2);
                        for (int k = 0; k < Subdivisions / 2 + 1; k++) {
                            groundTiles[start.x + k * dir.x, start.y + k * dir.y].Path = true;
                        }
                    }
                }
            }
        }

        //Build mesh.
        Vector3 offset = new Vector3(0.5f - Subdivisions / 2f, 0, 0.5f - Subdivisions / 2f);


        for (int y = 1; y < totalSize.y - 1; y++) {
            for (int x = 1; x < totalSize.x - 1; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground) {
                    //Add a cliff edge if we need it.

                    //Skip if a full tile
                    if (tile.AutoTile == 15) {
                        continue;
                    }

                    //Basic autotile quad
                    //Add a new quad to the mesh (at rotation identity).
                    Vector2 topleftuv = new Vector2(tile.AutoTile / 16f, rng.Range(0, MaxEdgeUVTile) / 16f);
                    Vector2 bottomrightuv = topleftuv + new Vector2(1 / 16f, 1 / 16f);
                    // The raised height persists and is used by the side quads and the coverage
                    // mesh.
                    tile.Height += BorderRaise;
                    builder.AddSimpleQuad(new Vector3(x, tile.Height, y) + offset, Quaternion.LookRotation(Vector3.up, Vector3.forward), 1, topleftuv, bottomrightuv);
                }
            }
        }

        //Perform expansion.
        int resolution;
        // Marks tiles already covered by a quad in the expansion pass so that a merged 2x2 block
        // is not drawn again.
        bool[,] lookup = new bool[groundTiles.GetLength(0), groundTiles.GetLength(1)];

        // A neighbour can join only if it is also fully enclosed, of the same type and not yet
        // covered; the bounds hold because x and y stop one short of the last index.
        bool CanExpand(int x, int y, int ox, int oy) {
            GroundTile current = groundTiles[x, y];
            GroundTile other = groundTiles[x + ox, y + oy];
            return current.AutoTile == 15 && other.AutoTile == 15 && current.Type == other.Type && lookup[x + ox, y + oy] == false;
        }

        // resolution is assigned before HeightMapToTile is first called in the coverage section, so
        // it is never read while unassigned. The +4 undoes the 4 tile margin used by the foliage
        // texture offset.
        Vector2Int HeightMapToTile(int x, int y) {
            // With resolution 2, sample (9, 3) maps to tile (4 + 4, 1 + 4) = (8, 5).
            int ix = Mathf.FloorToInt(x / (resolution * 1.0f));
            int iy = Mathf.FloorToInt(y / (resolution * 1.0f));
            return new Vector2Int(ix + 4, iy + 4);
        }

        GroundTile GroundTileAtHeightMap(int x, int y) {
            Vector2Int ip = HeightMapToTile(x, y);
            // Null means outside the grid; callers treat it as height 0 or skip the sample.
            if (ip.x < 0 || ip.x >= groundTiles.GetLength(0) || ip.y < 0 || ip.y >= groundTiles.GetLength(1)) {
                return null;
            }
            return groundTiles[ip.x, ip.y];
        }

        for (int y = 1; y < totalSize.y - 1; y++) {
            for (int x = 1; x < totalSize.x - 1; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground && !lookup[x, y] && tile.AutoTile == 15) {
                    //Can expand?
                    bool expand = rng.Float() < ExpandChance;
                    float tileUV = rng.Range(0, 8);
                    if (expand && CanExpand(x, y, 1, 0) && CanExpand(x, y, 0, 1) && CanExpand(x, y, 1, 1)) {
                        //Expand
                        Vector2 topleftuv = new Vector2(tileUV / 8, 0.5f);
                        Vector2 bottomrightuv = topleftuv + new Vector2(1 / 8f, 1 / 8f);
                        lookup[x, y] = true;
                        lookup[x + 1, y] = true;
                        lookup[x, y + 1] = true;
                        lookup[x + 1, y + 1] = true;
                        // The merged block is lowered by up to 2/16 and all four tiles share the
                        // height. The quad itself is placed at the pre-lowering height because
                        // tile is the same object as groundTiles[x, y] and Height was already read
                        // into blockHeight.
                        float blockHeight = tile.Height + rng.Range(-2, 0) / 16f;
                        groundTiles[x, y].Height = blockHeight;
                        groundTiles[x + 1, y].Height = blockHeight;
                        groundTiles[x, y + 1].Height = blockHeight;
                        groundTiles[x + 1, y + 1].Height = blockHeight;
                        // The centre at x + 0.5, y + 0.5 with size 2 makes the quad span all four
                        // merged tiles.
                        builder.AddSimpleQuad(new Vector3(x + 0.5f, tile.Height, y + 0.5f) + offset, Quaternion.LookRotation(Vector3.up, Vector3.forward), 2, topleftuv, bottomrightuv);
                    } else {
                        //Basic autotile quad
                        //Add a new quad to the mesh (at rotation identity).
                        Vector2 topleftuv = new Vector2(tile.AutoTile / 16f, tileUV / 16f);
                        Vector2 bottomrightuv = topleftuv + new Vector2(1 / 16f, 1 / 16f);
                        // About a quarter of single quads get a small random height change, which
                        // is kept in tile.Height for later passes.
                        if (rng.Float() < 0.25f) {
                            tile.Height += rng.Range(-1, 1) / 16f;
                        }
                        builder.AddSimpleQuad(new Vector3(x, tile.Height, y) + offset, Quaternion.LookRotation(Vector3.up, Vector3.forward), 1, topleftuv, bottomrightuv);
                        lookup[x, y] = true;
                    }

                }
            }
        }


        //Add path paths.
        for (int y = 1; y < totalSize.y - 1; y++) {
            // Side walls are added after all top heights are final, so they match the raised,
            // lowered and merged tops.
            for (int x = 1; x < totalSize.x - 1; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground) {
                    //Check all neighbours.
                    foreach (var dir in Vector2IntUtils.Directions4) {
                        GroundTile neighbour = groundTiles[x + dir.x, y + dir.y];
                        //Get height diff.
                        float heightdif = neighbour.Height - tile.Height;
                        // A wall faces only a same-type neighbour that is lower or level, with a
                        // drop of at most 1; a level neighbour gives a quad of zero height.
                        if (neighbour.Height > tile.Height || neighbour.Type != tile.Type || Mathf.Abs(heightdif) > 1f) {
                            continue;
                        }

                        // u cycles through 8 columns by x + y, and v starts at 1 - |drop| / 8, so
                        // a drop of 0.5 uses v 0.9375..1.
                        Vector2 topleftuv = new Vector2((x + y) % 8 / 8f, 1 - 1f / 16 * Mathf.Abs(heightdif) * 2);
                        Vector2 bottomrightuv = new Vector2(topleftuv.x + 1 / 8f, 1);
                        // The wall sits on the shared edge half a tile along dir, centred between
                        // the two heights, and is |drop| tall.
                        builder.AddSimpleQuad(new Vector3(x, tile.Height + heightdif * 0.5f, y) + offset + Vector2IntUtils.AsVector3(dir) * 0.5f, Quaternion.LookRotation(Vector2IntUtils.AsVector3(dir), Vector3.up), new Vector2(1, Mathf.Abs(heightdif)), topleftuv, bottomrightuv);
                    }
                }
            }
        }

        // All three filters get the same rotation and scale so their meshes line up.
        MeshFilter.transform.rotation = Quaternion.Euler(0, generator.Angle, 0);
        MeshFilter.transform.localScale = Vector3.Scale(generator.Scale, new Vector3(1f / Subdivisions, 1, 1f / Subdivisions));
        MeshFilter.sharedMesh = builder.BuildMesh();
        // The builder is emptied here and reused for the foliage plant quads.
        builder.Clear();

        //Add foliage texture
        Color[] instanceColor = new Color[]{
            Color.white, Color.cyan, Color.cyan, Color.white
        };
        // instanceColor is passed with every plant quad, one colour for each of its four vertices.
        for (int y = 1; y < totalSize.y - 1; y++) {
            for (int x = 1; x < totalSize.x - 1; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground) {
                    //foliage texture
                    if (tile.Foliage > generator.MatcherLibrary.FoliageThreshold) {
                        // Copies the 16x16 source cell in column FoliageAutoTile; for tile (10, 6)
                        // with mask 5 it reads from x = 80 and writes to (96, 32).
                        Graphics.CopyTexture(FoliageSourceTexture, 0, 0
                            , tile.FoliageAutoTile * 16, 0, 16, 16
                            , foliageTexture, 0, 0
                            , (x - 4) * 16, (y - 4) * 16
                            );
                    }
                    //Foliage plants
                    if (tile.Foliage > generator.MatcherLibrary.FoliageThreshold2) {
                        // Plant quads are added only above the second threshold,
                        // TriesPerSubdivision of them for each tile.
                        int tries = generator.MatcherLibrary.TriesPerSubdivision;
                        for (int i = 0; i < tries; i++) {
                            // Denser foliage gives larger plants: with Foliage 0.75 and a draw of
                            // 1.5, size is 1.5 and the quad is 1.875 x 1.5.
                            float size = rng.Range(1f, 2f) * (tile.Foliage + 0.25f);
                            Vector2 topleftuv = new Vector2(rng.Range(0, 16) / 16f, 1 / 16f * 1);
                            Vector2 bottomrightuv = topleftuv + new Vector2(1 / 16f, 1 / 16f);
                            // Plants are lifted 0.35, scattered by rng.Disc() * 0.5 and turned to
                            // a yaw of 225 ± 10 degrees.
                            builder.AddSimpleQuad(new Vector3(x, tile.Height + 0.35f, y) + offset + rng.Disc() * 0.5f, Quaternion.Euler(0, 225 + rng.Range(-10f, 10f), 0), new Vector2(size * 1.25f, size * 1), topleftuv, bottomrightuv, instanceColor,Vector3.up);
                        }
                    }
                }
            }
        }

        FoliageMeshFilter.transform.rotation = Quaternion.Euler(0, generator.Angle, 0);
        FoliageMeshFilter.transform.localScale = Vector3.Scale(generator.Scale, new Vector3(1f / Subdivisions, 1, 1f / Subdivisions));
        FoliageMeshFilter.sharedMesh = builder.BuildMesh();

        //Create the ground coverage mesh.
        resolution = 2;
        int samplesPerTile = Subdivisions * resolution;
        float[,] heightMap = new float[groundTiles.GetLength(0) * resolution, groundTiles.GetLength(1) * resolution];
        Mesh mesh = new Mesh();
        // 32-bit indices let the coverage mesh exceed 65535 vertices.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        var res = new List<Vector3>();
        var norm = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();
        // Each sample takes the largest Height + Foliage / 2 among its own tile and the tiles of
        // its 8 neighbouring samples, which smooths the coverage upward; the last row and column
        // stay 0.
        for (int y = 0; y < heightMap.GetLength(1)-1; y++) {
            for (int x = 0; x < heightMap.GetLength(0)-1; x++) {
                //Get ground tile from global pos
                GroundTile tile = GroundTileAtHeightMap(x, y);
                if (tile == null) {
                    heightMap[x, y] = 0;
                } else {
                    float height = tile.Height + tile.Foliage * 0.5f;
                    //now check for each surrounding tile if we're the largest height.
                    foreach (var dir in Vector2IntUtils.Directions8) {
                        GroundTile otherTile = GroundTileAtHeightMap(x + dir.x, y + dir.y);
                        if (otherTile != null) {
                            float otherHeight = otherTile.Height + otherTile.Foliage * 0.5f;
                            if (otherHeight > height) {
                                height = otherHeight;
                            }
                        }
                    }

                    // Heights are multiplied by resolution here and divided again with the
                    // vertices, so they come back unchanged while x and z shrink to tile units.
                    heightMap[x, y] = height * resolution;
                }
            }
        }

        // The loops stop samplesPerTile samples short of the end because HeightMapToTile adds the
        // 4 tile offset, and this bounds the lookups near the far edge.
        for (int y = 0; y < heightMap.GetLength(1)-samplesPerTile; y++) {
            for (int x = 0; x < heightMap.GetLength(0)-samplesPerTile; x++) {
                //Get ground tile from global pos
                GroundTile tile = GroundTileAtHeightMap(x, y);
                // Coverage exists only where foliage reaches the first threshold.
                if (tile != null && tile.Foliage >= generator.MatcherLibrary.FoliageThreshold) {
                    int i = res.Count;
                    var p0 = new Vector3(x, heightMap[x, y  ], y);
                    var p1  = new Vector3(x, heightMap[x, y + 1], y + 1);
                    var p2 = new Vector3(x+1, heightMap[x+1, y + 1], y + 1);
                    var p3 = new Vector3(x+1, heightMap[x+1, y  ], y  );
                    // A corner below -5 in scaled units (-2.5 in tile height) drops the whole
                    // quad.
                    if (p0.y < -5 || p1.y < -5 || p2.y < -5 || p3.y < -5) {
                        continue;
                    }
                    res.Add(p0 / resolution);
                    res.Add(p1 / resolution);
                    res.Add(p2 / resolution);
                    res.Add(p3 / resolution);
                    uvs.Add(Vector3Utils.ToUV(p0 / resolution));
                    uvs.Add(Vector3Utils.ToUV(p1 / resolution));
                    uvs.Add(Vector3Utils.ToUV(p2 / resolution));
                    uvs.Add(Vector3Utils.ToUV(p3 / resolution));
                    norm.Add(Vector3.up);
                    norm.Add(Vector3.up);
                    norm.Add(Vector3.up);
                    norm.Add(Vector3.up);
                    // Two triangles, (0, 1, 2) and (0, 2, 3), cover the four corners.
                    tris.Add(i);
                    tris.Add(i + 1);
                    tris.Add(i + 2);
                    tris.Add(i);
                    tris.Add(i + 2);
                    tris.Add(i + 3);
                }
            }
        }

        mesh.SetVertices(res);
        mesh.SetNormals(norm);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(tris, 0);
            

        GroundCoverageMeshFilter.sharedMesh = mesh;
        GroundCoverageMeshFilter.transform.rotation = Quaternion.Euler(0, generator.Angle, 0);
        GroundCoverageMeshFilter.transform.localScale = Vector3.Scale(generator.Scale, new Vector3(1f / Subdivisions, 1, 1f / Subdivisions));

        // These are shared materials, so the SetTexture calls below change them for every renderer
        // that uses them.
        MeshFilter.GetComponent<MeshRenderer>().sharedMaterial = generator.MatcherLibrary.GroundMaterial;
        GroundCoverageMeshFilter.GetComponent<MeshRenderer>().sharedMaterial = generator.MatcherLibrary.GroundCoverageMaterial;
        FoliageMeshFilter.GetComponent<MeshRenderer>().sharedMaterial = generator.MatcherLibrary.FoliageMaterial;
        
        //Set foliage textures after creation.
        GroundCoverageMeshFilter.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", foliageTexture);
        MeshFilter.GetComponent<Renderer>().sharedMaterial.SetTexture("_GrassTex", foliageTexture);
    }

    Matrix4x4 GetMatrix() {
        // Shifts by half a tile and scales by 1 / Subdivisions so gizmos drawn in ground tile
        // units land on the generator's grid.
        return generator.GetMatrix() * Matrix4x4.TRS(new Vector3(-0.5f, 0, -0.5f), Quaternion.identity, new Vector3(1f / Subdivisions, 1, 1f / Subdivisions));
    }

    /// <summary>
    /// Draws only after Process has set generator and groundTiles; each ground tile's square
    /// shrinks with lower foliage.
    /// </summary>
    void OnDrawGizmos() {
        //Draw gizmos for the ground tiles coloured based on tile.
        if (generator == null || groundTiles == null) {
            return;
        }
        Gizmos.matrix = GetMatrix();
        Vector2Int size = generator.Size * Subdivisions;
        for (int y = 0; y < size.y; y++) {
            for (int x = 0; x < size.x; x++) {
                GroundTile tile = groundTiles[x, y];
                if (tile.Type == PathTileType.Ground) {
                    Gizmos.DrawWireCube(new Vector3(x + 0.5f, tile.Height, y + 0.5f), new Vector3(1, 0, 1) * tile.Foliage);
                }
            }
        }
    }

    /// <summary>
    /// GroundTile is a class, so the loops that copy a grid entry into a local tile change the grid
    /// itself.
    /// </summary>
    class GroundTile {
        public PathTile Tile;
        /// <summary>
        /// Starts at the path height; edge raises, merged-block heights and random changes
        /// accumulate here.
        /// </summary>
        public float Height;
        public bool Path;
        public int AutoTile;
        /// <summary>
        /// Ranges 0..1 after the foliage pass; the margin tiles stay at 0.
        /// </summary>
        public float Foliage;
        public int FoliageAutoTile;
        public int FoliageAutoTile2;

        public PathTileType Type => Tile.Type;
    }

}
