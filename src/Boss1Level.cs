/*
 * Builds a fixed boss arena from a hand-painted Layout grid, then runs the whole boss encounter as
 * one coroutine. Play calls Generate, which sets the shared level generator's size and runs it
 * with FixedSeed and CustomGeneration as the tile callback. CustomGeneration first turns each
 * Layout code into a tile type and height, then links walkable neighbours. Play then spawns the
 * boss, waits for its AI coroutine to end, lays out rewards, lets the player choose the next level
 * and tears the arena down, putting back the saved camera distance.
 */
using System.Collections;
using System.Collections.Generic;
using DefaultNamespace;
using UnityEngine;

public class Boss1Level : Level {
  public Boss BossPrefab;

  public ShopItem[] Rewards;
  public RewardInteractible RewardInteractiblePrefab;
  public Transform SpawnRewardEffect;
  /// <summary>
  /// Cell codes are read row by row at index x + y * LevelSize.x: 0 is a pit at height -10, 1 is
  /// ground, 5 is ground at height 3, 2 is a wall, 3 is an entrance and 4 is an exit. Any other
  /// code leaves the tile as the generator made it.
  /// </summary>
  [HideInInspector]
  public int[] Layout;

  public int Border = 3;
  public int FixedSeed = 3;

  private void CustomGeneration(XRandom random, PathTile[,] tiles) {
    for (int y = 0; y < LevelSize.y; y++) {
      for (int x = 0; x < LevelSize.x; x++) {
        int layout = Layout[x + y * LevelSize.x];
        if (layout == 0) {
          tiles[x, y].Type = PathTileType.Pit;
          tiles[x, y].Height = -10;
        } else if (layout == 1 || layout == 5) {
          tiles[x, y].Type = PathTileType.Ground;
          if (layout == 5) {
            tiles[x, y].Height = 3;
          }
        } else if (layout == 2) {
          tiles[x, y].Type = PathTileType.Wall;
        } else if (layout == 3) {
          tiles[x, y].Type = PathTileType.Entrance;
          tiles[x, y].Height = 1;
          // An entrance also raises the cell to its right, so code 3 must not sit in the last
          // column or the index runs past the array.
          tiles[x + 1, y].Height = 1;
        } else if (layout == 4) {
          tiles[x, y].Type = PathTileType.Exit;
          tiles[x, y].Height = 1;
          // Likewise an exit raises the cell to its left, so code 4 must not sit in column 0.
          tiles[x - 1, y].Height = 1;
        }
      }
    }

    // Linking skips the outer ring, so x + d.x and y + d.y always stay inside the grid.
    for (int y = 1; y < LevelSize.y - 1; y++) {
      for (int x = 1; x < LevelSize.x - 1; x++) {
        if (tiles[x, y].Type == PathTileType.Ground) {
          foreach (Vector2Int d in Vector2IntUtils.Directions4) {
            PathTileType neighbourType = tiles[x + d.x, y + d.y].Type;
            // A ground tile links to any neighbour that is neither a wall nor the enum's zero
            // value, and the link is set on both tiles so each sees the other.
            if (neighbourType != PathTileType.Wall && neighbourType != 0) {
              tiles[x, y].SetConnection(d);
              tiles[x + d.x, y + d.y].SetConnection(-d);
            }
          }
        }
      }
    }
  }

  private void OnValidate() {
    // When LevelSize changes, the array is rebuilt, which wipes every painted code back to 0.
    if (Layout == null || Layout.Length != LevelSize.x * LevelSize.y) {
      Layout = new int[LevelSize.x * LevelSize.y];
    }
  }

  public void Generate() {
    // MaxRaises is saved here and written back after generation, so the arena run leaves the
    // generator's setting as it found it.
    int max_raises = Section.LevelGenerator.MaxRaises;

    Section.LevelGenerator.Size = this.LevelSize;
    Section.LevelGenerator.Generate(FixedSeed, CustomGeneration);

    Section.LevelGenerator.MaxRaises = max_raises;
  }

  public override IEnumerator Play(LevelOption options, LevelOption[] nextLevelOptions, System.Action<LevelOption> selectOption) {
    Player player = RunManager.Instance.Player;

    PrePlay();
    Generate();

    Boss boss = Instantiate(BossPrefab, Singleton<CameraFollow>.Instance.Bounds.transform.position.FlatY(), Quaternion.identity, Section.LevelGenerator.transform);

    yield return Singleton<MusicPlayer>.Instance.Crossfade(BossPrefab.Ambience, 1f, false);

    float desiredCameraDistance = Singleton<CameraFollow>.Instance.DesiredCameraDistance;
    Singleton<CameraFollow>.Instance.transform.position = Singleton<CameraFollow>.Instance.Source.position + Vector3.up * 10f;
    Singleton<CameraFollow>.Instance.DesiredCameraAngle = 40f;
    Singleton<CameraFollow>.Instance.DesiredCameraDistance = 50f;
    // The fade is started rather than awaited, so it runs while the player respawns.
    StartCoroutine(Singleton<CameraFade>.Instance.FadeIn(0.75f));

    // Respawn player
    yield return player.Respawn(player.transform.position);
    // Initialize boss
    boss.Initialize();

    // Boss plays till its death
    yield return boss.AI();

    // Announce boss defeat
    yield return Singleton<AnnounceUI>.Instance.Announce(Singleton<LocalizationManager>.Instance.Get("boss_vanquished"), Singleton<LocalizationManager>.Instance.Get($"boss_{Section.Index + 1}_name"));

    Singleton<CameraFollow>.Instance.DesiredCameraDistance = desiredCameraDistance;

    Singleton<EffectsManager>.Instance.SetRuneColor(ColorUtils.Cyan);
    // Draws three rewards, with all four kinds weighted equally at 100.
    this.Rewards = ShopItemManager.Instance.GetRandomRewards(3, new Dictionary<RandomRewardType, float> {
      { RandomRewardType.Blessing, 100f },
      { RandomRewardType.SpellUpgrade, 100f },
      { RandomRewardType.UtilitySpell, 100f },
      { RandomRewardType.SecondarySpell, 100f }
    }).ToArray();

    // If player health is missing at least 20, replace first reward with health
    if (player.Health.Max - player.Health.Amount >= 20f) {
      Rewards[0] = ShopItemManager.Instance.Items.Find(si => si.Type == ShopItemType.Heal);
    }

    Vector3 bossPosition = boss.transform.position + Vector3.back * 10f;

    // Spawn rewards
    List<Vector3> spawnPoints = new List<Vector3>();
    for (int i = 0; i < Rewards.Length; i++) {
      // Points sit 2 units apart. With three rewards, x is -0.5, -0.167 and 0.167, which gives
      // offsets of -3, -1 and +1 along the right axis.
      float x = (i / (float)Rewards.Length) - 0.5f;
      spawnPoints.Add(bossPosition + x * Rewards.Length * 2f * Vector3.right);
    }

    List<RewardInteractible> rewardInteractibles = new List<RewardInteractible>();

    foreach (ShopItem si in Rewards) {
      Vector3 spawnPoint = spawnPoints.PutFirstLast();
      Instantiate(SpawnRewardEffect, spawnPoint, SpawnRewardEffect.transform.rotation);
      yield return new WaitForSeconds(0.25f);
      RewardInteractible rewardInteractible = Instantiate(RewardInteractiblePrefab, spawnPoint, RewardInteractiblePrefab.transform.rotation);
      rewardInteractible.Initialize(si);
      rewardInteractibles.Add(rewardInteractible);
      yield return new WaitForSeconds(0.25f);
    }

    yield return Singleton<MusicPlayer>.Instance.Crossfade(BossPrefab.Ambience, 5f, false);
    yield return SelectNextLevel(nextLevelOptions, selectOption);

    // Backup some hp when going to the next node
    Singleton<RunManager>.Instance.Player.Heal(Singleton<RunManager>.Instance.Player.Stats.HealthBackPerNode);

    yield return player.Unspawn();

    // The fade out finishes before the rewards, the boss and the camera distance are cleaned up.
    yield return Singleton<CameraFade>.Instance.FadeOut(0.75f);
    foreach (RewardInteractible ri in rewardInteractibles) {
      Destroy(ri.gameObject);
    }
    Singleton<MusicPlayer>.Instance.PlayPlaylist();
    if (boss != null) {
      Destroy(boss.gameObject);
    }
    Singleton<CameraFollow>.Instance.DesiredCameraDistance = desiredCameraDistance;
  }
}
