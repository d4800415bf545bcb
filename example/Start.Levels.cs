// The run from the start for the levels: generates path levels from seeds as a level does, compares
// two runs of one seed, reads back what the steps built, and plays a hand-crafted layout.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public static class LevelsStart
{
    public static void Run(GameScene scene, int seed)
    {
        PathLevelGenerator generator = scene.LevelGenerator;
        generator.Generated += (g, s) => Console.WriteLine($"Generated event: seed {s}");

        // Copies the last level left behind go at the end of the frame, so each level is read after one.
        generator.Generate(seed);
        Host.Frame();
        string first = Describe(generator);
        Console.WriteLine($"Level of seed {seed}, top row first (# ground, digit raised, W wall, ~ pool, E entrance, X exit, . pit):");
        Console.WriteLine(Map(generator));
        generator.Regenerate();
        Host.Frame();
        Console.WriteLine($"Seed {seed} again gives the same tiles, spawn points and exits: {Describe(generator) == first}");
        generator.Generate(seed + 1);
        Host.Frame();
        Console.WriteLine($"Seed {seed + 1} differs: {Describe(generator) != first}");
        generator.Generate(seed);
        Host.Frame();

        Matrix4x4 matrix = generator.GetMatrix();
        Quaternion toGrid = Quaternion.Inverse(Quaternion.Euler(0f, generator.Angle, 0f));
        string Cell(Vector2Int p) => $"({p.x}, {p.y})";
        Vector2Int TileAt(Vector3 world)
        {
            Vector3 p = toGrid * world;
            return new Vector2Int(Mathf.RoundToInt(p.x / generator.Scale.x), Mathf.RoundToInt(p.z / generator.Scale.z));
        }
        var ground = Tiles(generator).Where(t => t.Type == PathTileType.Ground).ToList();
        MeshFilter groundMesh = scene.GroundMeshStep.MeshFilter;
        var covered = groundMesh.sharedMesh.vertices.Select(v => TileAt(groundMesh.transform.localToWorldMatrix.MultiplyPoint3x4(v))).ToHashSet();
        Console.WriteLine($"Ground mesh: {groundMesh.sharedMesh.vertices.Length} vertices, over {ground.Count(t => covered.Contains(t.Position))} of {ground.Count} ground tiles");
        var free = generator.SpawnPoints.Count(sp => generator.Get(TileAt(sp.transform.position))?.Type == PathTileType.Ground
            && Physics.OverlapSphere(sp.transform.position + Vector3.up * 1.35f, 1.25f).Length == 0);
        Console.WriteLine($"Spawn points on free ground: {free} of {generator.SpawnPoints.Count}");
        foreach (ExitInteractible exit in generator.GetComponentsInChildren<ExitInteractible>())
            Console.WriteLine($"Exit at tile {Cell(TileAt(exit.transform.position))}: {generator.Get(TileAt(exit.transform.position)).Type}");
        Console.WriteLine($"Level start moved to the entrance at tile {Cell(TileAt(scene.LevelStart.position))}: {generator.Get(TileAt(scene.LevelStart.position)).Type}");
        PathTile tile = ground[0];
        bool onMesh = NavMesh.SamplePosition(matrix.MultiplyPoint3x4(new Vector3(tile.Position.x, tile.Height + 1f, tile.Position.y)), out NavMeshHit hit, 2f, NavMesh.AllAreas);
        Console.WriteLine($"Navmesh under ground tile {Cell(tile.Position)}: {onMesh} at height {hit.position.y:0.00}");
        Console.WriteLine($"Rune lines: {generator.GetComponentsInChildren<LineRenderer>().Length}, transitions: {generator.GetComponentsInChildren<PathLevelTileTransitionMatcher>().Length}, camera bounds {Singleton<CameraFollow>.Instance.Bounds.transform.localScale}");

        // A hand-painted layout as the entrance level holds one; one cell carries a code the layout
        // does not know (9), which it leaves as it was.
        var layout = GameScene.Object("Entrance Layout").AddComponent<HandCraftedLevelLayout>();
        layout.LevelSize = new Vector2Int(10, 8);
        layout.Layout = new int[80];
        for (int x = 1; x < 9; x++)
            for (int y = 2; y < 6; y++)
                layout.Layout[x + y * 10] = x == 1 && y == 3 ? 3 : x == 8 && y == 4 ? 4 : y == 5 ? 2 : x == 5 && y == 2 ? 5 : 1;
        layout.Layout[4 + 3 * 10] = 9;
        layout.gameObject.SetActive(true);
        generator.Size = layout.LevelSize;
        generator.Generate(seed, layout.CustomGeneration);
        Host.Frame();
        Console.WriteLine("Hand-crafted layout:");
        Console.WriteLine(Map(generator));
        bool painted = Tiles(generator).All(t => layout.Layout[t.Position.x + t.Position.y * 10] is int code && (code == 9 || (int)t.Type == code));
        Console.WriteLine($"Hand-crafted layout gives the tiles it paints: {painted}; the unknown code left tile (4, 3) as {generator.Get(4, 3).Type}");
    }

    static System.Collections.Generic.IEnumerable<PathTile> Tiles(PathLevelGenerator generator) => generator.Tiles.Cast<PathTile>();

    /// <summary>Tiles, spawn points and exits as text, to compare two runs.</summary>
    static string Describe(PathLevelGenerator generator) =>
        string.Join(",", Tiles(generator).Select(t => $"{(int)t.Type}:{t.Height}"))
        + "|" + string.Join(",", generator.SpawnPoints.Select(sp => sp.transform.position.ToString()))
        + "|" + string.Join(",", generator.GetComponentsInChildren<ExitInteractible>().Select(e => e.transform.position.ToString()));

    /// <summary>Top row first: . pit, # ground (digit: raised), W wall, ~ pool, E entrance, X exit, = bridge.</summary>
    static string Map(PathLevelGenerator generator)
    {
        var rows = Enumerable.Range(0, generator.Size.y).Reverse().Select(y => "  " + string.Concat(Enumerable.Range(0, generator.Size.x).Select(x =>
        {
            PathTile t = generator.Get(x, y);
            return t.Type switch
            {
                PathTileType.Ground => t.Height > 0 ? (char)('0' + t.Height) : '#',
                PathTileType.Wall => 'W',
                PathTileType.Pool => '~',
                PathTileType.Entrance => 'E',
                PathTileType.Exit => 'X',
                PathTileType.Pit => '.',
                _ => '=',
            };
        })));
        return string.Join("\n", rows);
    }
}
