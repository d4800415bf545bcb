// The level generator as the game scene holds it: the generator with its steps in order, the meshes,
// roots, navmesh surface and pit trigger under it, and a section's matcher library (templates for ground, walls,
// pools, bridges, the entrance, the exits, stairs and a few transitions; plain placeholders) set as Section.Activate
// sets it.
using Unity.AI.Navigation;
using UnityEngine;

public partial class GameScene
{
    /// <summary>
    /// BuildTitle hands this to the title screen and to the build date label, so it has to be set
    /// before BuildMenus runs for them to receive it.
    /// </summary>
    public PathLevelGenerator LevelGenerator;
    /// <summary>
    /// BuildMatcherLibrary builds it. The generator takes it as its MatcherLibrary, and its
    /// transform is the transition step's Library, the object under which every tile and transition
    /// template is parented.
    /// </summary>
    public PathLevelMatcherLibrary MatcherLibrary;
    public PathLevelSpawnPointPlacer SpawnPointPlacer;
    public PathLevelGroundMeshStep GroundMeshStep;
    /// <summary>
    /// This is the combine step's destination. It is made with no material, so MeshPart gives it no
    /// mesh until that step fills it.
    /// </summary>
    public MeshFilter CombinedTiles;
    /// <summary>
    /// It is left at the scene root rather than under the generator, and it is the only transform
    /// handed to the entrance placement step.
    /// </summary>
    public Transform LevelStart;

    /// <summary>
    /// The library is built before the generator because the transition step needs its transform.
    /// The generator root is activated only once every step and field is in place. The tile step's
    /// Tiles root is also the combine step's Source, and the navmesh components come after the
    /// combine step.
    /// </summary>
    void BuildLevels()
    {
        MatcherLibrary = BuildMatcherLibrary();

        GameObject root = Object("Level Generator");
        LevelGenerator = root.AddComponent<PathLevelGenerator>();
        LevelGenerator.Size = new Vector2Int(10, 8);
        LevelGenerator.DesiredCount = 8;
        LevelGenerator.DesiredCountExpand = 12;

        // The three mesh parts get no material, so MeshPart leaves their filters empty for this
        // step to fill.
        GroundMeshStep = root.AddComponent<PathLevelGroundMeshStep>();
        GroundMeshStep.MeshFilter = MeshPart("Ground Mesh", root.transform, null);
        GroundMeshStep.FoliageMeshFilter = MeshPart("Foliage Mesh", root.transform, null);
        GroundMeshStep.GroundCoverageMeshFilter = MeshPart("Ground Cover Mesh", root.transform, null);
        GroundMeshStep.FoliageSourceTexture = new Texture2D(256, 16, TextureFormat.RGBA32, false) { name = "Foliage Autotiles" };
        // SetPixels needs exactly width times height colors: 256 × 16 = 4096, each the same opaque
        // green.
        var leaves = new Color[256 * 16];
        for (int i = 0; i < leaves.Length; i++) leaves[i] = new Color(0.2f, 0.6f, 0.2f, 1f);
        GroundMeshStep.FoliageSourceTexture.SetPixels(leaves);

        Transform tiles = new GameObject("Tiles").transform;
        tiles.SetParent(root.transform, false);
        // The same Tiles transform is the combine step's Source further down.
        root.AddComponent<PathLevelTileMatcherStep>().Root = tiles;

        var transitions = root.AddComponent<PathLevelTileTransitionMatcherStep>();
        transitions.Root = new GameObject("Transitions").transform;
        transitions.Root.SetParent(root.transform, false);
        // This is the library's own transform, under which TransitionTemplate parents every
        // transition template.
        transitions.Library = MatcherLibrary.transform;

        root.AddComponent<PathLevelRandomizeTransformStep>();

        var runes = root.AddComponent<PathLevelRunePathStep>();
        runes.Root = new GameObject("Runes").transform;
        runes.Root.SetParent(root.transform, false);
        runes.LinePrefab = Host.Prefab("Rune Line").AddComponent<LineRenderer>();
        runes.LinePrefab.sharedMaterial = new Material(Shader.Find("Runes")) { name = "Runes" };

        SpawnPointPlacer = root.AddComponent<PathLevelSpawnPointPlacer>();
        SpawnPointPlacer.Root = new GameObject("Spawn Points").transform;
        SpawnPointPlacer.Root.SetParent(root.transform, false);
        SpawnPointPlacer.SpawnPointPrefab = SpawnPointPrefab();

        LevelStart = new GameObject("Level Start").transform;
        root.AddComponent<PathLevelPlaceAtEntrance>().Transforms = new[] { LevelStart };

        CombinedTiles = MeshPart("Combined Tiles", root.transform, null);
        var combine = root.AddComponent<CombineMeshesStep>();
        combine.Source = tiles;
        combine.Destination = CombinedTiles.transform;

        // Baked last, over this level's combined tiles.
        root.AddComponent<NavMeshSurface>();
        root.AddComponent<PathLevelNavMeshStep>();

        // Below the ground: falling off an edge is pit damage, after which SafeFooting puts the player back. Its top lies
        // deep enough that a player falling from the ground (gravity and ExtraGravity, 29.8 m/s2) reaches it after a hit's
        // 1 s of invulnerability, and it is thick enough that no fixed step passes it.
        GameObject pit = new GameObject("Pit");
        pit.transform.SetParent(root.transform, false);
        BoxCollider pitBox = pit.AddComponent<BoxCollider>();
        pitBox.isTrigger = true;
        // The box spans 500 units each way from the generator's origin on x and z.
        pitBox.size = new Vector3(1000f, 10f, 1000f);
        // With its centre 30 below and a height of 10, the box covers local y from -35 to -25.
        // Falling from y 0 at 29.8 m/s², the 25 units take √(2·25/29.8) ≈ 1.30 s, which is past
        // the 1 s of invulnerability. A body arriving at about 38.6 m/s moves roughly 0.77 units
        // per default 0.02 s fixed step, far less than the 10-unit thickness.
        pitBox.center = new Vector3(0f, -30f, 0f);
        pit.AddComponent<DamageTrigger>().DamageType = DamageType.Pit;
        // The host's floor stands in for the ground only until a level does.
        LevelGenerator.Generated += (g, s) => Floor.enabled = false;

        // As Section.Activate does.
        LevelGenerator.MatcherLibrary = MatcherLibrary;
        root.SetActive(true);
    }

    /// <summary>
    /// Builds one template per tile type and per transition under a "Forest Library" object, lists
    /// them in the library's Tiles and Transitions arrays, and activates the library object last.
    /// Every template works with 6-unit tiles whose top is at local y 0.
    /// </summary>
    PathLevelMatcherLibrary BuildMatcherLibrary()
    {
        GameObject go = Object("Forest Library");
        var library = go.AddComponent<PathLevelMatcherLibrary>();
        library.GroundMaterial = new Material(Shader.Find("Ground")) { name = "Ground" };
        library.GroundCoverageMaterial = new Material(Shader.Find("Ground Cover")) { name = "Ground Cover" };
        library.FoliageMaterial = new Material(Shader.Find("Foliage")) { name = "Foliage" };
        var wallMaterial = new Material(Shader.Find("Wall")) { name = "Wall" };
        var waterMaterial = new Material(Shader.Find("Water")) { name = "Water" };
        // These are three 1×1 placeholder sprites in one array, shared by the ground tuft and the
        // cliff-edge grass.
        Sprite[] tufts = { LevelSprite("Tuft A"), LevelSprite("Tuft B"), LevelSprite("Tuft C") };

        PathLevelTileMatcher deadEndRock = TileTemplate("Dead End Rock", PathTileType.Ground, go.transform);
        // RequireDeadEnd and a 0.5 Chance narrow this Ground template; the plain "Ground" template
        // below matches the same type without these conditions.
        deadEndRock.RequireDeadEnd = true;
        deadEndRock.Chance = 0.5f;
        GroundBox(deadEndRock.gameObject);
        GameObject rock = new GameObject("Rock");
        rock.transform.SetParent(deadEndRock.transform, false);
        // Small enough to leave a way round it to the spawn points at the tile's corners.
        rock.AddComponent<SphereCollider>().radius = 0.75f;
        rock.AddComponent<RandomTransform>();

        PathLevelTileMatcher ground = TileTemplate("Ground", PathTileType.Ground, go.transform);
        GroundBox(ground.gameObject);
        GameObject tuft = new GameObject("Tuft");
        tuft.transform.SetParent(ground.transform, false);
        tuft.AddComponent<SpriteRenderer>();
        tuft.AddComponent<RandomSprite>().Sprites = tufts;
        tuft.AddComponent<RandomTransform>();
        tuft.AddComponent<CameraStretchSprite>();

        PathLevelTileMatcher wall = TileTemplate("Wall", PathTileType.Wall, go.transform);
        MeshFilter cliff = MeshPart("Cliff", wall.transform, wallMaterial);
        // The cliff goes on the Walls layer, not Ground, so the Ground-only mask that spawn points
        // get leaves it out.
        cliff.gameObject.layer = LayerMask.NameToLayer("Walls");
        cliff.sharedMesh = CliffMesh();
        BoxCollider cliffBox = cliff.gameObject.AddComponent<BoxCollider>();
        cliffBox.size = new Vector3(6f, 3f, 6f);
        // A size of 6×3×6 centred at y 1.5 spans y 0 to 3 and x, z -3 to 3, the same block that
        // CliffMesh draws.
        cliffBox.center = new Vector3(0f, 1.5f, 0f);

        PathLevelTileMatcher pool = TileTemplate("Pool", PathTileType.Pool, go.transform);
        // The pool object is on the Water layer and holds its own collider, so unlike the
        // GroundBox tiles it falls outside the spawn points' Ground mask.
        pool.gameObject.layer = LayerMask.NameToLayer("Water");
        // The water quad lies 0.25 below the tile's height.
        MeshPart("Water", pool.transform, waterMaterial).transform.localPosition = new Vector3(0f, -0.25f, 0f);
        // Ground under the water, its top at the water's surface.
        BoxCollider poolBox = pool.gameObject.AddComponent<BoxCollider>();
        poolBox.size = new Vector3(6f, 1f, 6f);
        // A height of 1 centred at -0.75 spans -1.25 to -0.25, so the collider's top meets the
        // quad at -0.25.
        poolBox.center = new Vector3(0f, -0.75f, 0f);

        PathLevelTileMatcher entrance = TileTemplate("Entrance", PathTileType.Entrance, go.transform);
        GroundBox(entrance.gameObject);
        entrance.gameObject.AddComponent<PathLevelEntrance>();

        PathLevelTileMatcher exit = TileTemplate("Exit", PathTileType.Exit, go.transform);
        GroundBox(exit.gameObject);
        var door = exit.gameObject.AddComponent<ExitInteractible>();
        GameObject trigger = new GameObject("Exit Trigger");
        trigger.transform.SetParent(exit.transform, false);
        BoxCollider triggerBox = trigger.AddComponent<BoxCollider>();
        triggerBox.isTrigger = true;
        triggerBox.size = new Vector3(4f, 2f, 4f);
        // A 4×2×4 box centred 1 up covers y 0 to 2 above the tile's top and x, z -2 to 2, inside
        // the 6-unit tile.
        triggerBox.center = new Vector3(0f, 1f, 0f);
        door.ExitTrigger = trigger.AddComponent<TriggerRelay>();
        GameObject icon = new GameObject("Option Icon");
        icon.transform.SetParent(exit.transform, false);
        door.OptionIcon = icon.AddComponent<SpriteRenderer>();
        icon.AddComponent<CameraFacing>().Simple = true;
        icon.AddComponent<SinousMovement>().Magnitude = new Vector3(0f, 0.25f, 0f);

        // A bridge leads over the pit to an island: a walkable strip along its axis, in the tile's own frame.
        PathLevelTileMatcher bridgeHor = TileTemplate("Bridge Hor", PathTileType.Bridge_Hor, go.transform);
        // The horizontal bridge is 6 along x and 3 along z, so it covers x -3 to 3 and z -1.5 to
        // 1.5. The vertical bridge swaps the axes.
        GroundBox(bridgeHor.gameObject, new Vector3(6f, 1f, 3f));
        PathLevelTileMatcher bridgeVer = TileTemplate("Bridge Ver", PathTileType.Bridge_Ver, go.transform);
        GroundBox(bridgeVer.gameObject, new Vector3(3f, 1f, 6f));

        library.Tiles = new[] { deadEndRock, ground, wall, pool, entrance, exit, bridgeHor, bridgeVer };

        PathLevelTileTransitionMatcher edge = TransitionTemplate("Cliff Edge", PathTileType.Ground, PathTileType.Pit, go.transform);
        edge.IgnoreHeightDifference = true;
        edge.Chance = 0.5f;
        // The "edge" tag is what the corner rocks below keep 4 units away from.
        edge.Tag = "edge";
        edge.MinDistanceToTag = 8f;
        GameObject edgeSprite = new GameObject("Edge Grass");
        edgeSprite.transform.SetParent(edge.transform, false);
        // z 3 is half a tile. In a transition's frame, +z runs from the tile's centre toward the
        // neighbour, as the stairs' slope shows, so the grass sits on the shared edge.
        edgeSprite.transform.localPosition = new Vector3(0f, 0f, 3f);
        edgeSprite.AddComponent<SpriteRenderer>();
        edgeSprite.AddComponent<RandomSprite>().Sprites = tufts;

        PathLevelTileTransitionMatcher torch = TransitionTemplate("Exit Torch", PathTileType.Ground, PathTileType.Exit, go.transform);
        torch.RequireConnection = true;
        torch.Tag = "torch";
        torch.MaxTagCount = 1;
        GameObject flame = new GameObject("Flame");
        flame.transform.SetParent(torch.transform, false);
        // (2.5, 0, 3) lies on the shared edge, 0.5 in from the tile's corner at x 3.
        flame.transform.localPosition = new Vector3(2.5f, 0f, 3f);
        flame.AddComponent<Light>();
        AudioSource crackle = flame.AddComponent<AudioSource>();
        // 48000 × 2 samples at 48000 Hz on one channel make a 2-second mono clip, which is looped.
        crackle.clip = AudioClip.Create("Torch Crackle", 48000 * 2, 1, 48000, false);
        crackle.loop = true;
        flame.AddComponent<RandomAudioSource>();
        flame.AddComponent<SpriteRenderer>();
        flame.AddComponent<CameraFacing>();
        flame.AddComponent<MemoryDamper>();

        PathLevelTileTransitionMatcher cornerRock = TransitionTemplate("Corner Rock", PathTileType.Ground, PathTileType.Wall, go.transform);
        cornerRock.Diagonal = true;
        cornerRock.IgnoreHeightDifference = true;
        cornerRock.Chance = 0.5f;
        cornerRock.Tag = "rock";
        cornerRock.KeepAwayFromTags = new[] { "edge" };
        cornerRock.KeepAwayFromTagsDistance = 4f;
        GameObject boulder = new GameObject("Boulder");
        boulder.transform.SetParent(cornerRock.transform, false);
        boulder.transform.localPosition = new Vector3(0f, 0f, 3f);
        // A radius of 1 at z 3 centres the boulder on the edge shared with the wall tile.
        boulder.AddComponent<SphereCollider>().radius = 1f;

        // On the lower of two connected tiles, facing the one a unit higher: a slope from its centre up to their shared
        // edge, walled on both sides (above the navmesh's step) so that nothing joins it from the side.
        PathLevelTileTransitionMatcher stairs = TransitionTemplate("Stairs", PathTileType.Ground, PathTileType.Ground, go.transform);
        stairs.RequireConnection = true;
        // HeightDifference 1 matches the one-unit rise that the slope below is built for.
        stairs.HeightDifference = 1;
        GameObject slope = new GameObject("Slope");
        slope.layer = LayerMask.NameToLayer("Ground");
        slope.transform.SetParent(stairs.transform, false);
        // Local (0, 0.5, 1.5) is the midpoint between the tile's centre at height 0 and the shared
        // edge at z 3, height 1.
        slope.transform.localPosition = new Vector3(0f, 0.5f, 1.5f);
        // A rotation of −atan2(1, 3) ≈ −18.4° about x tilts local forward upward: a rise of 1 over
        // a run of 3.
        slope.transform.localRotation = Quaternion.Euler(-Mathf.Atan2(1f, 3f) * Mathf.Rad2Deg, 0f, 0f);
        BoxCollider slopeBox = slope.AddComponent<BoxCollider>();
        // √10 ≈ 3.16 is the hypotenuse of that run of 3 and rise of 1. The width of 3 covers x
        // -1.5 to 1.5.
        slopeBox.size = new Vector3(3f, 1f, Mathf.Sqrt(10f));
        // The box is centred 0.5 below the pivot with a height of 1, so its top face passes
        // through the pivot. The walkable surface therefore runs from (0, 0, 0) to (0, 1, 3).
        slopeBox.center = new Vector3(0f, -0.5f, 0f);
        foreach (float side in new[] { -1.75f, 1.75f })
        {
            GameObject rail = new GameObject("Stair Wall");
            rail.layer = LayerMask.NameToLayer("Walls");
            rail.transform.SetParent(stairs.transform, false);
            BoxCollider railBox = rail.AddComponent<BoxCollider>();
            railBox.size = new Vector3(0.5f, 1.5f, 3f);
            // At x ±1.75 with a width of 0.5, each wall spans 1.5 to 2.0, flush against the
            // slope's sides. It covers y 0 to 1.5, above the slope's highest point at 1, and z 0
            // to 3, the slope's whole run.
            railBox.center = new Vector3(side, 0.75f, 1.5f);
        }

        library.Transitions = new[] { edge, torch, cornerRock, stairs };
        // The library object is activated only after both arrays are set and every template is
        // parented under it.
        go.SetActive(true);
        return library;
    }

    /// <summary>A library template, kept inactive as the library keeps them while playing.</summary>
    static PathLevelTileMatcher TileTemplate(string name, PathTileType type, Transform library)
    {
        GameObject go = Object(name, library);
        var matcher = go.AddComponent<PathLevelTileMatcher>();
        matcher.Type = type;
        return matcher;
    }

    static PathLevelTileTransitionMatcher TransitionTemplate(string name, PathTileType from, PathTileType to, Transform library)
    {
        GameObject go = Object(name, library);
        var matcher = go.AddComponent<PathLevelTileTransitionMatcher>();
        matcher.FromType = from;
        matcher.ToType = to;
        return matcher;
    }

    /// <summary>A walkable box (tile-sized unless given) whose top is the tile's height.</summary>
    static void GroundBox(GameObject tile, Vector3? size = null)
    {
        // The tile object itself goes on the Ground layer, so the spawn points' Ground mask
        // includes it.
        tile.layer = LayerMask.NameToLayer("Ground");
        BoxCollider box = tile.AddComponent<BoxCollider>();
        // The default size is 6×1×6. The centre stays at y -0.5 whatever the size, so the top is
        // at 0 only for a height of 1, which both bridge calls pass; a height h would put the top
        // at h/2 - 0.5.
        box.size = size ?? new Vector3(6f, 1f, 6f);
        box.center = new Vector3(0f, -0.5f, 0f);
    }

    /// <summary>A mesh object; with a material it gets a tile-sized flat quad as placeholder art.</summary>
    static MeshFilter MeshPart(string name, Transform parent, Material material)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        MeshFilter filter = go.AddComponent<MeshFilter>();
        // The renderer is added even without a material; calls that pass null leave both the mesh
        // and the material empty.
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        if (material != null)
        {
            var builder = new MeshBuilder();
            // LookRotation(up, forward) turns the quad's forward to world up, with its up along
            // +z. The quad is 6 units, one tile, with UVs from 0 to 1, at the part's origin.
            builder.AddSimpleQuad(Vector3.zero, Quaternion.LookRotation(Vector3.up, Vector3.forward), 6f, new Vector2(0f, 0f), new Vector2(1f, 1f));
            filter.sharedMesh = builder.BuildMesh();
            filter.sharedMesh.name = name;
        }
        return filter;
    }

    /// <summary>A tile-sized block 3 units high: its top and four sides.</summary>
    static Mesh CliffMesh()
    {
        var builder = new MeshBuilder();
        builder.AddSimpleQuad(new Vector3(0f, 3f, 0f), Quaternion.LookRotation(Vector3.up, Vector3.forward), 6f, new Vector2(0f, 0f), new Vector2(1f, 1f));
        foreach (Vector3 side in new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right })
            builder.AddSimpleQuad(side * 3f + new Vector3(0f, 1.5f, 0f), Quaternion.LookRotation(side, Vector3.up), new Vector2(6f, 3f), new Vector2(0f, 0f), new Vector2(1f, 1f));
        Mesh mesh = builder.BuildMesh();
        mesh.name = "Cliff";
        return mesh;
    }

    static Sprite LevelSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static SpawnPoint SpawnPointPrefab()
    {
        GameObject prefab = Host.Prefab("Spawn Point");
        var point = prefab.AddComponent<SpawnPoint>();
        // Only the Ground layer is in this mask. GroundBox tiles and the stairs' slope are in it;
        // wall, cliff and pool colliders are not.
        point.GroundMask = LayerMask.GetMask("Ground");
        // The four child positions each lie within 1 unit of the spawn point on x and z, at its
        // height.
        Vector3[] offsets = { Vector3.zero, new Vector3(1f, 0f, 0f), new Vector3(-1f, 0f, 1f), new Vector3(0f, 0f, -0.75f) };
        foreach (Vector3 offset in offsets)
        {
            Transform child = Host.Prefab("Position").transform;
            child.SetParent(prefab.transform, false);
            child.localPosition = offset;
        }
        return point;
    }
}
