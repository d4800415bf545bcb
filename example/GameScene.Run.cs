// A run as the scene holds it: the RunManager joined to the generator and the score, two sections
// (each with an entrance, an encounter and a shop level), the pedestal and exit prefabs, and the
// heal, treasure and blessing-slot items in the ShopItemManager.
using System.Linq;
using TMPro;
using UnityEngine;

public partial class GameScene
{
    /// <summary>
    /// The two sections BuildRun makes, Forest then Caves. RunManager.Sections is given this same
    /// array.
    /// </summary>
    public Section[] RunSections;
    /// <summary>
    /// Built once in BuildRun. The entrance and encounter levels of both sections all point to this
    /// one reward pedestal.
    /// </summary>
    public RewardInteractible RewardPrefab;
    /// <summary>
    /// Built once in BuildRun and shared by the entrance and shop levels of both sections.
    /// </summary>
    public ShopItemInteractible ShopPedestalPrefab;

    /// <summary>
    /// Takes the object Host.Prefab gives for the name and puts a trigger sphere on it, so the
    /// player can walk into it rather than against it. It returns the added T, and callers reach
    /// the object through its gameObject.
    /// </summary>
    static T Pedestal<T>(string name) where T : Interactible
    {
        GameObject go = Host.Prefab(name);
        go.AddComponent<SphereCollider>().isTrigger = true;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A child of parent named name, holding a SpriteRenderer. Child is called without prefab here,
    /// so it is a new empty GameObject.
    /// </summary>
    static SpriteRenderer SpriteChild(string name, GameObject parent) => Child(name, parent).AddComponent<SpriteRenderer>();

    /// <summary>
    /// BuildRun reads ShopItemManager and its Items list and replaces its RandomPriority, so
    /// BuildSpells has to run first. The pedestals and altars are built before the sections because
    /// Section copies RewardPrefab and ShopPedestalPrefab from the fields and takes both altars as
    /// arguments, so the two sections share one of each.
    /// </summary>
    void BuildRun()
    {
        RewardPrefab = Pedestal<RewardInteractible>("Reward Pedestal");
        GameObject reward = RewardPrefab.gameObject;
        RewardPrefab.Icon = SpriteChild("Icon", reward);
        RewardPrefab.UpgradeIcon = SpriteChild("Upgrade Icon", reward);
        RewardPrefab.BlessingUpgradeIcon = SpriteChild("Blessing Upgrade Icon", reward);
        RewardPrefab.NameText = Child("Name", reward).AddComponent<TextMeshPro>();
        RewardPrefab.DescriptionText = Child("Description", reward).AddComponent<TextMeshPro>();
        RewardPrefab.TooltipAnchor = Child("Tooltip Anchor", reward).transform;
        RewardPrefab.InteractSuccessfulSoundEffect = Silent("Reward Taken");
        RewardPrefab.InteractFailedSoundEffect = Silent("Reward Refused");

        // Same icon set as the reward pedestal, but its buy effect is a prefab child (Child with
        // prefab true) and it has no name or description text.
        ShopPedestalPrefab = Pedestal<ShopItemInteractible>("Shop Pedestal");
        GameObject pedestal = ShopPedestalPrefab.gameObject;
        ShopPedestalPrefab.Icon = SpriteChild("Icon", pedestal);
        ShopPedestalPrefab.UpgradeIcon = SpriteChild("Upgrade Icon", pedestal);
        ShopPedestalPrefab.BlessingUpgradeIcon = SpriteChild("Blessing Upgrade Icon", pedestal);
        ShopPedestalPrefab.BuyEffect = Child("Buy Effect", pedestal, true).transform;
        ShopPedestalPrefab.TooltipAnchor = Child("Tooltip Anchor", pedestal).transform;
        ShopPedestalPrefab.InteractSuccessfulSoundEffect = Silent("Bought");
        ShopPedestalPrefab.InteractFailedSoundEffect = Silent("Not Bought");

        SacrificeInteractible sacrifice = Pedestal<SacrificeInteractible>("Sacrifice Altar");
        sacrifice.Icon = SpriteChild("Icon", sacrifice.gameObject);
        sacrifice.TooltipAnchor = Child("Tooltip Anchor", sacrifice.gameObject).transform;
        // The reroll altar gets only the trigger and its component; only the shop levels use it.
        RerollInteractible reroll = Pedestal<RerollInteractible>("Reroll Altar");

        // The entrance closes behind the player, which starts an encounter's waves. Its trigger stands
        // off the Ground layer, as the exit's does, so casts against the ground pass through it.
        GameObject entrance = Child("Entrance Door", MatcherLibrary.Tiles.First(t => t.Type == PathTileType.Entrance).gameObject);
        // A 4 by 2 by 4 trigger box whose centre is raised by one unit, so in local space it spans
        // y 0 to 2 instead of reaching one unit below the tile's origin.
        BoxCollider door = entrance.AddComponent<BoxCollider>();
        door.isTrigger = true;
        door.size = new Vector3(4f, 2f, 4f);
        door.center = Vector3.up;
        entrance.AddComponent<Animator>();
        EntranceBlocker blocker = entrance.AddComponent<EntranceBlocker>();
        blocker.Blocker = Child("Blocker", entrance);
        blocker.CloseSound = Silent("Entrance Closed");
        // First throws InvalidOperationException when MatcherLibrary holds no Exit tile, as the
        // entrance lookup above does for Entrance.
        GameObject exit = MatcherLibrary.Tiles.First(t => t.Type == PathTileType.Exit).gameObject;
        // The exit tile must already carry an ExitInteractible. Its ParentAnimator is the Animator
        // added here to the same object.
        exit.GetComponent<ExitInteractible>().ParentAnimator = exit.AddComponent<Animator>();
        // PathLevelPlaceAtEntrance must already sit on the LevelGenerator; it receives LevelStart
        // and the player's transform.
        LevelGenerator.GetComponent<PathLevelPlaceAtEntrance>().Transforms = new[] { LevelStart, Player.transform };

        // Base costs: heal 50, treasure 0, blessing slot 200.
        Item<HealItem>("Heal", ShopItemType.Heal, 50);
        Item<TreasureItem>("Treasure", ShopItemType.Treasure, 0);
        Item<AddBlessingSlotsItem>("Blessing Slot", ShopItemType.AddBlessingSlots, 200);

        Transform root = new GameObject("Sections").transform;
        // Forest is index 0 starting at depth 0, and Caves is index 1 starting at depth 8. Both
        // sit under the one Sections root.
        RunSections = new[] { Section("Forest", 0, 0, root, sacrifice, reroll), Section("Caves", 1, 8, root, sacrifice, reroll) };
        RunManager.Sections = RunSections;
        RunManager.LevelGenerator = LevelGenerator;
        // An empty array rather than null.
        RunManager.ShopItems = new ShopItem[0];
        // Replaces the list BuildSpells set, adding Blessing and Heal after the two spell types.
        ShopItemManager.RandomPriority = new System.Collections.Generic.List<ShopItemType> { ShopItemType.Spell, ShopItemType.Blessing, ShopItemType.SpellUpgrade, ShopItemType.Heal };
    }

    /// <summary>
    /// Each item is its own child of the ShopItemManager, with the behaviour component T next to a
    /// ShopItem. It is activated before it is appended, and the append comes after BuildSpells
    /// filled Items, so these three follow the spell entries.
    /// </summary>
    void Item<T>(string name, ShopItemType type, int cost) where T : Component
    {
        GameObject go = Object(name, ShopItemManager.transform);
        go.AddComponent<T>();
        ShopItem item = go.AddComponent<ShopItem>();
        item.Type = type;
        item.Icon = BlankSprite();
        item.BaseCost = cost;
        go.SetActive(true);
        ShopItemManager.Items.Add(item);
    }

    /// <summary>
    /// Creates a level under its section with a back-reference to it. Section activates it once
    /// every level is set up.
    /// </summary>
    T LevelObject<T>(string name, Section section) where T : Level
    {
        GameObject go = Object(name, section.transform);
        T level = go.AddComponent<T>();
        level.Section = section;
        level.Icon = BlankSprite();
        return level;
    }

    /// <summary>
    /// IslandCount is fixed at 1, and both post effects are cast to Blit from the shared settings.
    /// The entrance, encounter and shop levels are then built in that order and stored on the
    /// section.
    /// </summary>
    Section Section(string name, int index, int startDepth, Transform root, SacrificeInteractible sacrifice, RerollInteractible reroll)
    {
        GameObject go = Object(name, root);
        Section section = go.AddComponent<Section>();
        section.Index = index;
        section.StartDepth = startDepth;
        section.IslandCount = 1;
        section.LevelGenerator = LevelGenerator;
        section.MatcherLibrary = MatcherLibrary;
        section.BlitSRF = (Blit)Settings.RimLightSRF;
        section.ColorGradeSRF = (Blit)Settings.ColorGradeSRF;
        section.Environment = Environment(go);
        section.NextSectionIcon = BlankSprite();
        section.ShopLevelTypePriority = new System.Collections.Generic.List<ShopLevelType> { ShopLevelType.Everything, ShopLevelType.Blessing, ShopLevelType.Spell };

        EntranceLevel entrance = LevelObject<EntranceLevel>("Entrance", section);
        HandCraftedLevelLayout layout = entrance.gameObject.AddComponent<HandCraftedLevelLayout>();
        // The chained assignment gives the layout and the level the same 10 by 8 size. Layout
        // holds 10 * 8 = 80 cells, indexed x + y * 10.
        layout.LevelSize = entrance.LevelSize = new Vector2Int(10, 8);
        layout.Layout = new int[80];
        // Fills the inner block x 1 to 8, y 2 to 5 and leaves every other cell 0. Cell (1, 3),
        // index 31, gets 3. Cells (8, 2) and (8, 5), indices 28 and 58, get 4. The other 29 cells
        // of the 32-cell block get 1.
        for (int x = 1; x < 9; x++)
            for (int y = 2; y < 6; y++)
                layout.Layout[x + y * 10] = x == 1 && y == 3 ? 3 : x == 8 && (y == 2 || y == 5) ? 4 : 1;
        entrance.ShopItemInteractiblePrefab = ShopPedestalPrefab;
        entrance.SacrificeInteractiblePrefab = sacrifice;
        entrance.RewardInteractiblePrefab = RewardPrefab;
        // The track name comes from the section name, for example "Forest Music".
        entrance.Music = Track(name + " Music");
        section.EntranceLevel = entrance;

        EncounterLevel encounter = LevelObject<EncounterLevel>("Encounter", section);
        encounter.Enemies = EnemySpawns;
        // Two waves, a budget range of 100 to 300 and a WaveEnemyDelay of 0.5.
        encounter.WaveCount = 2;
        encounter.MinBudget = 100;
        encounter.MaxBudget = 300;
        encounter.WaveEnemyDelay = 0.5f;
        encounter.RewardInteractiblePrefab = RewardPrefab;
        // Each section gets its own reward effect from Host.Prefab, with DespawnOnExitLevel and a
        // silent SoundEffectPlayer added to it.
        encounter.SpawnRewardEffect = Host.Prefab("Reward Appears").transform;
        encounter.SpawnRewardEffect.gameObject.AddComponent<DespawnOnExitLevel>();
        encounter.SpawnRewardEffect.gameObject.AddComponent<SoundEffectPlayer>().SoundEffect = Silent("Reward Appears");
        section.EncounterLevel = encounter;

        ShopLevel shop = LevelObject<ShopLevel>("Shop", section);
        shop.ShopItemInteractiblePrefab = ShopPedestalPrefab;
        shop.SacrificeInteractiblePrefab = sacrifice;
        // Unlike the entrance, the shop has the reroll altar and no reward pedestal.
        shop.RerollInteractiblePrefab = reroll;
        section.ShopLevel = shop;

        // Activation comes last, once every field is set, with the levels switched on before their
        // section.
        foreach (Level level in new Level[] { entrance, encounter, shop }) level.gameObject.SetActive(true);
        go.SetActive(true);
        return section;
    }
}
