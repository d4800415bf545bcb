/*
 * Tests the path level generator of a built GameScene and the steps it runs. Generate triggers
 * generation and lets one frame pass so copies from the previous level are gone before tiles or
 * children are read. TileAt maps a world point to grid coordinates by undoing the generator's
 * rotation and scale, which is how most tests check that an object sits on a tile of the right
 * type. Snapshot turns tiles, spawn points and exits into one string so two generations can be
 * compared. Further tests check navigation on generated levels, the walk's border and exit rules,
 * spawn spacing, transition limits, hand-painted layouts and the older SeededGenerator.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;

public class LevelsTests : WorldTest
{
    readonly GameScene scene;

    public LevelsTests() => scene = GameScene.Build();
    PathLevelGenerator Generator => scene.LevelGenerator;

    /// <summary>Generates as a level does and lets the frame end, so the last level's copies are gone.</summary>
    PathLevelGenerator Generate(int seed)
    {
        Generator.Generate(seed);
        Host.Frame();
        return Generator;
    }

    IEnumerable<PathTile> Tiles => Generator.Tiles.Cast<PathTile>();

    Vector2Int TileAt(Vector3 world)
    {
        // The inverse of Euler(0, Angle, 0) undoes the level's y rotation, so the grid axes line
        // up with x and z again.
        Vector3 p = Quaternion.Inverse(Quaternion.Euler(0f, Generator.Angle, 0f)) * world;
        // Division by Scale and rounding gives the nearest tile, e.g. Scale.x 6, Angle 0 and x =
        // 13 gives 13 / 6 ≈ 2.17, tile 2.
        return new Vector2Int(Mathf.RoundToInt(p.x / Generator.Scale.x), Mathf.RoundToInt(p.z / Generator.Scale.z));
    }

    string Snapshot() =>
        string.Join(",", Tiles.Select(t => $"{t.Type}{t.Height}"))
        + "|" + string.Join(",", Generator.SpawnPoints.Select(sp => sp.transform.position.ToString()))
        + "|" + string.Join(",", Generator.GetComponentsInChildren<ExitInteractible>().Select(e => e.transform.position.ToString()));

    [Fact]
    public void ASeedGivesTheSameLevelEachTimeAndAnotherSeedADifferentOne()
    {
        int announced = -1;
        // The Generated event passes the seed; the test expects 1 after generating with seed 1.
        Generator.Generated += (g, s) => announced = s;
        Generate(1);
        string first = Snapshot();
        Assert.Equal(1, announced);
        // Regenerate reuses the last seed, so the snapshot must come out identical.
        Generator.Regenerate();
        Host.Frame();
        Assert.Equal(first, Snapshot());
        Generate(2);
        Assert.NotEqual(first, Snapshot());

        // The entrance sits one tile inside the border, halfway up the grid.
        Assert.Equal(PathTileType.Entrance, Generator.Get(Generator.Border - 1, Generator.Size.y / 2).Type);
        Assert.True(Tiles.Count(t => t.Type == PathTileType.Ground) >= Generator.DesiredCount);
        var ground = Tiles.Where(t => t.Type == PathTileType.Ground).Select(t => t.Position).ToList();
        int width = ground.Max(p => p.x) - ground.Min(p => p.x) + 1, height = ground.Max(p => p.y) - ground.Min(p => p.y) + 1;
        // The camera bounds span the ground tiles' extent at 6 units per tile, e.g. 5 columns by 3
        // rows gives a scale of 30 × 30 × 18... with y set to 0, so (30, 0, 18).
        Assert.Equal(new Vector3(width * 6f, 0f, height * 6f), scene.CameraFollow.Bounds.transform.localScale);
        // (max + min) × 3 equals the midpoint tile times 6, the centre of the ground in unrotated
        // world units; it is rotated by Angle before being compared with the bounds.
        Vector3 middle = new Vector3((ground.Max(p => p.x) + ground.Min(p => p.x)) * 3f, 0f, (ground.Max(p => p.y) + ground.Min(p => p.y)) * 3f);
        Assert.True(Vector3.Distance(Quaternion.Euler(0f, Generator.Angle, 0f) * middle, scene.CameraFollow.Bounds.transform.position) < 0.01f);
    }

    [Fact]
    public void TheStepsBuildGroundDecorationSpawnPointsExitsAndNavmeshOverTheTiles()
    {
        Generate(1);
        var ground = Tiles.Where(t => t.Type == PathTileType.Ground).ToList();

        MeshFilter groundMesh = scene.GroundMeshStep.MeshFilter;
        // Converts each ground-mesh vertex to a tile; every ground tile must have at least one
        // vertex on it.
        var covered = groundMesh.sharedMesh.vertices.Select(v => TileAt(groundMesh.transform.localToWorldMatrix.MultiplyPoint3x4(v))).ToHashSet();
        Assert.All(ground, t => Assert.Contains(t.Position, covered));
        // 32-bit indices let the mesh exceed the 65,535 vertices 16-bit indices allow.
        Assert.Equal(UnityEngine.Rendering.IndexFormat.UInt32, groundMesh.sharedMesh.indexFormat);
        Texture2D foliage = scene.GroundMeshStep.foliageTexture;
        Assert.Same(foliage, scene.MatcherLibrary.GroundMaterial.GetTexture("_GrassTex"));
        Assert.Same(foliage, scene.MatcherLibrary.GroundCoverageMaterial.GetTexture("_MainTex"));
        // The foliage texture both materials share must hold at least one pixel that is not fully
        // transparent.
        Assert.Contains(foliage.GetPixels(), c => c.a > 0f);

        foreach (PathLevelTileMatcher placed in Generator.GetComponentsInChildren<PathLevelTileMatcher>())
            Assert.Equal(placed.Type, Generator.Get(TileAt(placed.transform.position)).Type);
        // One tile matcher per non-pit tile: pits get no placed object.
        Assert.Equal(Tiles.Count(t => t.Type != PathTileType.Pit), Generator.GetComponentsInChildren<PathLevelTileMatcher>().Length);
        ExitInteractible[] exits = Generator.GetComponentsInChildren<ExitInteractible>();
        Assert.Equal(2, exits.Length);
        Assert.All(exits, e => Assert.Equal(PathTileType.Exit, Generator.Get(TileAt(e.transform.position)).Type));
        // Each exit's trigger is a direct child of its exit.
        Assert.All(exits, e => Assert.Same(e.transform, e.ExitTrigger.transform.parent));
        Assert.Single(Generator.GetComponentsInChildren<PathLevelTileTransitionMatcher>(), m => m.Tag == "torch");
        Assert.All(Generator.GetComponentsInChildren<RandomSprite>(), r => Assert.Contains(r.GetComponent<SpriteRenderer>().sprite, r.Sprites));
        Assert.All(Generator.GetComponentsInChildren<RandomTransform>(), r => Assert.InRange(r.transform.localScale.x, 0.8f, 1.25f));
        Assert.NotEmpty(Generator.GetComponentsInChildren<LineRenderer>());
        // Each line renderer has at least two points and a last point away from the origin.
        Assert.All(Generator.GetComponentsInChildren<LineRenderer>(), l => Assert.True(l.positionCount >= 2 && l.GetPosition(l.positionCount - 1) != Vector3.zero));
        Assert.Equal(PathTileType.Entrance, Generator.Get(TileAt(scene.LevelStart.position)).Type);

        // Spawn points outnumber ground tiles, so some tiles carry more than one.
        Assert.True(Generator.SpawnPoints.Count > ground.Count);
        Assert.All(Generator.SpawnPoints, sp =>
        {
            Assert.Equal(PathTileType.Ground, Generator.Get(TileAt(sp.transform.position)).Type);
            // A sphere of radius 1.25 centred 1.35 above each spawn point must touch no collider,
            // leaving room to stand.
            Assert.Empty(Physics.OverlapSphere(sp.transform.position + Vector3.up * 1.35f, 1.25f));
            // Each spawn position must have Ground-layer collision within 1.5 below a point 1
            // above it, ignoring triggers.
            Assert.All(sp.Positions, p => Assert.True(Physics.Raycast(p + Vector3.up, Vector3.down, 1.5f, LayerMask.GetMask("Ground"), QueryTriggerInteraction.Ignore)));
        });

        Matrix4x4 matrix = Generator.GetMatrix();
        foreach (PathTile tile in ground)
        {
            // Grid x and y map to matrix x and z, with height as y; the navmesh must lie near each
            // ground tile, from 0.25 below its height to 0.75 above.
            Assert.True(NavMesh.SamplePosition(matrix.MultiplyPoint3x4(new Vector3(tile.Position.x, tile.Height, tile.Position.y)), out NavMeshHit hit, 3f, NavMesh.AllAreas));
            Assert.InRange(hit.position.y, tile.Height - 0.25f, tile.Height + 0.75f);
        }
        // A pool is ground under water: what walks onto it stands at the water's surface.
        foreach (PathTile pool in Tiles.Where(t => t.Type == PathTileType.Pool))
        {
            Assert.True(Physics.Raycast(matrix.MultiplyPoint3x4(new Vector3(pool.Position.x, pool.Height + 2f, pool.Position.y)), Vector3.down, out RaycastHit water, 4f, ~0, QueryTriggerInteraction.Ignore));
            // The downward ray from 2 above a pool must hit the water surface at 0.25 below the
            // tile's height, to three decimals.
            Assert.Equal(pool.Height - 0.25f, water.point.y, 3);
        }

        int walls = Tiles.Count(t => t.Type == PathTileType.Wall), pools = Tiles.Count(t => t.Type == PathTileType.Pool);
        // Each wall adds 20 vertices and each pool 4 to the combined mesh, e.g. 10 walls and 2
        // pools give 208.
        Assert.Equal(walls * 20 + pools * 4, scene.CombinedTiles.sharedMesh.vertices.Length);
        // The source renderers are hidden once their meshes are combined.
        Assert.All(Generator.GetComponent<CombineMeshesStep>().Source.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));

        Generator.Clear();
        // Clear removes the navmesh too: the point above the first ground tile no longer samples
        // any.
        Assert.False(NavMesh.SamplePosition(matrix.MultiplyPoint3x4(new Vector3(ground[0].Position.x, 1f, ground[0].Position.y)), out _, 2f, NavMesh.AllAreas));
    }

    [Fact]
    public void TheGroundCoverLiesOnTheGroundAndTheNavmeshHoldsOnlyTheStandingLevel()
    {
        Generate(3);
        MeshFilter cover = scene.GroundMeshStep.GroundCoverageMeshFilter;
        Vector3[] quads = cover.sharedMesh.vertices;
        Assert.All(Enumerable.Range(0, quads.Length / 4), i =>
            Assert.Equal(PathTileType.Ground, Generator.Get(TileAt(cover.transform.localToWorldMatrix.MultiplyPoint3x4((quads[4 * i] + quads[4 * i + 2]) / 2f)))?.Type));

        // The first level's wall tops, where the second level has no wall, are not walkable in the second.
        Matrix4x4 matrix = Generator.GetMatrix();
        // Wall tops of seed 3, taken 3 above each wall's height, kept to test against the level
        // generated next.
        var tops = Tiles.Where(t => t.Type == PathTileType.Wall).Select(t => matrix.MultiplyPoint3x4(new Vector3(t.Position.x, t.Height + 3f, t.Position.y))).ToList();
        Generate(1);
        tops = tops.Where(p => Generator.Get(TileAt(p)).Type != PathTileType.Wall).ToList();
        Assert.NotEmpty(tops);
        // Only tops that seed 1 does not cover with a wall are tested; none may be near navmesh,
        // so the rebuilt navmesh keeps nothing of the earlier level.
        Assert.All(tops, p => Assert.False(NavMesh.SamplePosition(p, out _, 0.25f, NavMesh.AllAreas)));

        // Nor is the level once its object is gone.
        PathTile ground = Tiles.First(t => t.Type == PathTileType.Ground);
        Vector3 onGround = matrix.MultiplyPoint3x4(new Vector3(ground.Position.x, ground.Height + 1f, ground.Position.y));
        Assert.True(NavMesh.SamplePosition(onGround, out _, 2f, NavMesh.AllAreas));
        Object.Destroy(Generator.gameObject);
        Host.Frame();
        // Destroying the generator's object takes effect after the frame and removes its navmesh.
        Assert.False(NavMesh.SamplePosition(onGround, out _, 2f, NavMesh.AllAreas));
    }

    static float WayLength(Vector3 from, Vector3 to)
    {
        var path = new NavMeshPath();
        // Sums the lengths of the path's segments from corner to corner; a point pair with no path
        // counts as 0.
        return NavMesh.CalculatePath(from, to, NavMesh.AllAreas, path) ? Enumerable.Range(1, path.corners.Length - 1).Sum(i => Vector3.Distance(path.corners[i - 1], path.corners[i])) : 0f;
    }

    [Fact]
    public void AChaserGoesAroundThePitsToThePlayerOnTheGroundAndNoWayLeadsOntoAWall()
    {
        Player player = Play.EnterLevel(scene, 1);
        // The two spawn points whose way over the navmesh is longest beside the straight line between them, over a pit.
        List<Vector3> points = Generator.SpawnPoints.Select(sp => sp.transform.position).ToList();
        // Among pairs more than 6 apart, takes the one whose navmesh way is longest relative to
        // the straight distance, i.e. the biggest detour.
        var (from, to) = points.SelectMany(p => points, (p, q) => (p, q)).Where(w => Vector3.Distance(w.p, w.q) > 6f).OrderByDescending(w => WayLength(w.p, w.q) / Vector3.Distance(w.p, w.q)).First();
        // One of 20 samples along the straight line must fall on a pit, so the detour is around
        // that pit.
        Assert.Contains(Enumerable.Range(0, 20), i => Generator.Get(TileAt(Vector3.Lerp(from, to, i / 20f)))?.Type == PathTileType.Pit);
        player.transform.position = to;
        BaseEnemy chaser = scene.EnemyManager.SpawnEnemy(scene.EnemyPrefab<ChaserEnemy>(), from);
        float lowest = 0f;
        // Tracks the chaser's lowest y and stops early if it drops below -1, as it would falling
        // into a pit, or when it arrives.
        Host.RunUntil(() => (lowest = Mathf.Min(lowest, chaser.transform.position.y)) < -1f || Vector3.Distance(chaser.transform.position, to) < 2.5f, 20f);
        Assert.True(Vector3.Distance(chaser.transform.position, to) < 2.5f);
        // Never lower than -0.5: the chaser went around the pits and not through them.
        Assert.True(lowest > -0.5f);

        PathTile wall = Tiles.First(t => t.Type == PathTileType.Wall);
        // No path leads from the ground to the top of a wall.
        Assert.False(NavMesh.CalculatePath(to, Generator.GetMatrix().MultiplyPoint3x4(new Vector3(wall.Position.x, wall.Height + 3f, wall.Position.y)), NavMesh.AllAreas, new NavMeshPath()));
    }

    [Fact]
    public void APlayerWalksUpAStairWithTheMovementKeysAndAChaserFollowsOverIt()
    {
        Player player = Play.EnterLevel(scene, 8);
        // A stair climbing exactly one height step; its forward points up the stair.
        PathLevelTileTransitionMatcher stairs = Generator.GetComponentsInChildren<PathLevelTileTransitionMatcher>().First(m => m.HeightDifference == 1);
        Vector3 up = stairs.transform.forward, below = stairs.transform.position;
        // One tile (6 units) up the stair is the higher tile.
        PathTile higher = Generator.Get(TileAt(below + up * 6f));
        Assert.Equal(Generator.Get(TileAt(below)).Height + 1, higher.Height);
        player.transform.position = below - up;
        Host.Run(0.5f);
        // Picks the horizontal and vertical movement key by the sign of each component of the
        // stair's direction.
        Key[] keys = { up.x > 0f ? Key.D : Key.A, up.z > 0f ? Key.W : Key.S };
        foreach (Key key in keys) Keyboard.current.HostPress(key);
        Host.Run(0.8f);
        foreach (Key key in keys) Keyboard.current.HostRelease(key);
        Host.Run(0.5f);
        Assert.Equal(higher.Position, TileAt(player.transform.position));
        // Precision 1 compares to one decimal place, so the player stands at the higher tile's
        // height.
        Assert.Equal(higher.Height, player.transform.position.y, 1);

        BaseEnemy chaser = scene.EnemyManager.SpawnEnemy(scene.EnemyPrefab<ChaserEnemy>(), below - up * 1.5f);
        Host.RunUntil(() => Vector3.Distance(chaser.transform.position, player.transform.position) < 2.5f, 10f);
        Assert.True(Vector3.Distance(chaser.transform.position, player.transform.position) < 2.5f);
        // Staying above the higher height minus 0.5 shows the chaser climbed the stair and did not
        // stop below.
        Assert.True(chaser.transform.position.y > higher.Height - 0.5f);
    }

    [Fact]
    public void EveryExitSpawnPointAndIslandPastABridgeIsReachedFromTheLevelStart()
    {
        // Seeds whose levels have stairs, dead-end rocks and an island.
        Generator.IslandCount = 1;
        int bridges = 0;
        foreach (int seed in new[] { 7, 21, 33 })
        {
            Generate(seed);
            Matrix4x4 matrix = Generator.GetMatrix();
            var ends = Generator.GetComponentsInChildren<ExitInteractible>().Select(e => e.transform.position).Concat(Generator.SpawnPoints.SelectMany(sp => sp.Positions)).ToList();
            foreach (PathTile bridge in Tiles.Where(t => t.Type == PathTileType.Bridge_Hor || t.Type == PathTileType.Bridge_Ver))
            {
                Vector2Int axis = bridge.Type == PathTileType.Bridge_Hor ? Vector2Int.right : Vector2Int.up;
                // Both tiles at the ends of each bridge, along its axis, are added as points that
                // must be reachable.
                ends.AddRange(new[] { bridge.Position + axis, bridge.Position + -axis }.Select(p => matrix.MultiplyPoint3x4(new Vector3(p.x, bridge.Height, p.y))));
                bridges++;
            }
            Assert.All(ends, p => Assert.True(NavMesh.CalculatePath(scene.LevelStart.position, p, NavMesh.AllAreas, new NavMeshPath())));
        }
        // Summed over all three seeds, so at least one of them must have produced a bridge.
        Assert.True(bridges > 0);
    }

    [Fact]
    public void TheWalkStaysInsideTheBorderAndExitsOpenOnlyWhereAsked()
    {
        // With every step disabled, only the walk that lays out the tiles runs.
        foreach (PathLevelGeneratorStep step in Generator.GetComponents<PathLevelGeneratorStep>()) step.Enabled = false;
        foreach ((bool east, bool north) in new[] { (true, false), (false, true), (false, false) })
        {
            Generator.EastExit = east;
            Generator.NorthExit = north;
            for (int seed = 1; seed <= 4; seed++)
            {
                Generate(seed);
                Assert.All(Tiles.Where(t => t.Type == PathTileType.Ground), t => Assert.True(Generator.InBounds(t.Position, Generator.Border)));
                List<PathTile> exits = Tiles.Where(t => t.Type == PathTileType.Exit).ToList();
                Assert.Equal((east ? 1 : 0) + (north ? 1 : 0), exits.Count);
                // An east exit connects back to the west, any other to the south; with no exits
                // the check below passes without a tile.
                Vector2Int back = east ? Vector2Int.left : Vector2Int.down;
                Assert.All(exits, e => Assert.True(e.GetConnection(back) && Generator.Get(e.Position + back).Type == PathTileType.Ground));
                // On an east exit's row no ground tile lies at or beyond the exit's column.
                if (east) Assert.All(Tiles.Where(t => t.Type == PathTileType.Ground && t.Position.y == exits[0].Position.y), t => Assert.True(t.Position.x < exits[0].Position.x));
            }
        }
    }

    [Fact]
    public void SpawnPointsFollowTheSpacingAndNoneArePlacedWithoutOne()
    {
        // Only spawn points are compared, so the ground mesh is not built.
        scene.GroundMeshStep.Enabled = false;
        int spaced2 = Generate(1).SpawnPoints.Count;
        scene.SpawnPointPlacer.Spacing = 4f;
        int spaced4 = Generate(1).SpawnPoints.Count;
        // A spacing of 4 gives at least one point and at most half as many as the first run.
        Assert.InRange(spaced4, 1, spaced2 / 2);

        scene.SpawnPointPlacer.Spacing = 0f;
        // A spacing of 0 places nothing, leaves no SpawnPoint under the root and logs the error.
        Assert.Empty(Generate(1).SpawnPoints);
        Assert.Empty(scene.SpawnPointPlacer.Root.GetComponentsInChildren<SpawnPoint>());
        Assert.Contains(Host.Log, l => l.Contains("Spacing must be above zero"));
    }

    [Fact]
    public void TransitionTagLimitsCountOnlyTheCopiesOfThisGeneration()
    {
        scene.GroundMeshStep.Enabled = scene.SpawnPointPlacer.Enabled = false;
        // Generating twice without a frame between leaves the first generation's copies still in
        // place while the second places its own.
        Generator.Generate(1);
        Generator.Generate(1);
        Host.Frame();
        var placed = Generator.GetComponentsInChildren<PathLevelTileTransitionMatcher>();
        // Still a single torch, so the limit counts only this generation's copies.
        Assert.Single(placed, m => m.Tag == "torch");
        var edges = placed.Where(m => m.Tag == "edge").ToList();
        Assert.NotEmpty(edges);
        // Each pair of edge copies has centres at least 8 apart.
        Assert.All(edges, a => Assert.All(edges.Where(b => b != a), b => Assert.True(Vector3.Distance(a.EdgeCenterWS, b.EdgeCenterWS) >= 8f)));
        // A rock keeps away from the edges placed before it.
        foreach (var rock in placed.Where(m => m.Tag == "rock"))
            Assert.All(placed.TakeWhile(m => m != rock).Where(m => m.Tag == "edge"), e => Assert.True(Vector3.Distance(rock.EdgeCenterWS, e.EdgeCenterWS) >= 4f));
    }

    [Fact]
    public void AHandCraftedLayoutGivesTheTilesItPaints()
    {
        var layout = GameScene.Object("Layout").AddComponent<HandCraftedLevelLayout>();
        layout.LevelSize = new Vector2Int(6, 4);
        // Row-major: the value for tile (x, y) sits at index x + y × 6, and each value is the tile
        // type as a number.
        layout.Layout = new[] { 0, 0, 0, 0, 0, 0,
                                0, 3, 1, 1, 4, 0,
                                0, 1, 5, 7, 2, 0,
                                0, 0, 0, 0, 0, 0 };
        layout.gameObject.SetActive(true);
        Generator.Size = layout.LevelSize;
        Generator.Generate(1, layout.CustomGeneration);

        // Every tile reads back its painted value except (3, 2), which is checked separately.
        Assert.All(Tiles.Where(t => t.Position != new Vector2Int(3, 2)), t => Assert.Equal(layout.Layout[t.Position.x + t.Position.y * 6], (int)t.Type));
        // The value painted at (3, 2) reads back as Pit.
        Assert.Equal(PathTileType.Pit, Generator.Get(3, 2).Type);
        Assert.Equal(1, Generator.Get(3, 1).Height);
        // Neighbouring painted tiles on row 1 are joined: (1,1) with (2,1) in both directions, and
        // (3,1) to its right.
        Assert.True(Generator.Get(2, 1).ConnectedLeft && Generator.Get(1, 1).ConnectedRight && Generator.Get(3, 1).ConnectedRight);
        // Tile (1,2) is not joined to (2,2) on its right.
        Assert.False(Generator.Get(1, 2).ConnectedRight);
        Assert.Single(Generator.GetComponentsInChildren<ExitInteractible>());
    }

    class RecordingStep : GenerationStep
    {
        /// <summary>
        /// Records each call with its seed, so the order the generator calls in can be compared.
        /// </summary>
        public List<string> Calls = new List<string>();
        public override void Clear() => Calls.Add("clear");
        public override void Generate(int seed) => Calls.Add($"generate {seed}");
    }

    [Fact]
    public void TheOlderSeededGeneratorClearsThenRunsItsEnabledStepsWithTheSeed()
    {
        GameObject go = GameScene.Object("Seeded");
        var generator = go.AddComponent<SeededGenerator>();
        var step = go.AddComponent<RecordingStep>();
        var off = go.AddComponent<RecordingStep>();
        off.Enabled = false;
        go.SetActive(true);
        generator.Generate(5);
        generator.Regenerate();
        // Each Generate and Regenerate clears before generating, and Regenerate reuses seed 5.
        Assert.Equal(new[] { "clear", "generate 5", "clear", "generate 5" }, step.Calls);
        // A disabled step is still cleared but never generated.
        Assert.Equal(new[] { "clear", "clear" }, off.Calls);
        Assert.True(generator._Generated);
    }
}
