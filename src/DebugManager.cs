/*
 * Debug shortcuts that run only while the DebugMode setting is on. Four UI debug actions reload
 * the scene, spawn an enemy near the aim point, run a level-regeneration stress test, and toggle a
 * canvas, with one shared half-second cooldown between them. The U key drops a reward interactible
 * at the spawn point nearest the player's aim target. Spell-upgrade items are first built through
 * ShopItemManager. GetSpawnPointNearCursor supplies every debug spawn position.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using System.Linq;

public class DebugManager : Singleton<DebugManager>
{
    public BaseEnemy DebugEnemy;
    public BaseEnemy[] Enemies;
    public ShopItem[] Spells;

    public ShopItemInteractible ShopItemInteractiblePrefab;
    public RewardInteractible RewardInteractiblePrefab;
    public ShopItem ShopItemPrefab;

    public Section[] Sections;
    public PathLevelGenerator Generator;
    int sectionCounter;
    /// <summary>
    /// The 0.5 s gap is measured from this value through TimeUtils.Since, and each handled button
    /// press stores Time.time here, so one cooldown covers all four buttons; starting at -99 lets
    /// the first press through.
    /// </summary>
    float lastDebugButton = -99f;

    void Update()
    {
        if (!Singleton<Settings>.Instance.DebugMode.Value) return;

        var ui = Singleton<InputManager>.Instance.Actions.UI;
        if (ui.Debug1.WasReleasedThisFrame() && TimeUtils.Since(lastDebugButton) > .5f)
        {
            Debug1();
            lastDebugButton = Time.time;
        }

        if (ui.Debug2.WasReleasedThisFrame() && TimeUtils.Since(lastDebugButton) > .5f)
        {
            Debug2();
            lastDebugButton = Time.time;
        }

        if (ui.Debug3.WasReleasedThisFrame() && TimeUtils.Since(lastDebugButton) > .5f)
        {
            Debug3();
            lastDebugButton = Time.time;
        }

        if (ui.Debug4.WasReleasedThisFrame() && TimeUtils.Since(lastDebugButton) > .5f)
        {
            Debug4();
            lastDebugButton = Time.time;
        }

        // The U key skips the cooldown and the UI action map and reads the keyboard directly, but
        // still needs debug mode.
        if (Keyboard.current.uKey.wasPressedThisFrame)
        {
            var spawnPoint = GetSpawnPointNearCursor();
            var interact = Instantiate(RewardInteractiblePrefab, spawnPoint.transform.position, Quaternion.identity);

            var newPrefab = Instantiate(ShopItemPrefab, transform);
            // A spell upgrade item is not handed over as is: a fresh upgrade set is built with a
            // new XRandom, and the ShopItem on the returned component goes to the interactible
            // instead of the prefab copy.
            if (newPrefab.Type == ShopItemType.SpellUpgrade)
            {
                XRandom random = new();
                var (spellUpgrades, allSpells) = ShopItemManager.InitializeSpellUpgrades();
                var rewardComponent = ShopItemManager.InitializeSpellUpgrade(newPrefab, spellUpgrades, allSpells, Singleton<ShopItemManager>.Instance.transform, random);
                var shopItem = rewardComponent.GetComponent<ShopItem>();
                interact.Initialize(shopItem);
            } else {
                interact.Initialize(newPrefab);
            }
        }
    }

    SpawnPoint GetSpawnPointNearCursor()
    {
        var pos = Singleton<RunManager>.Instance.Player.Aim.TargetDisplay.position;
        // Sorts every SpawnPoint in the scene by distance to the aim target and takes the closest;
        // First throws if the scene has none.
        return FindObjectsOfType<SpawnPoint>().OrderBy(sp => Vector3.Distance(pos, sp.transform.position)).First();
    }

    void Debug1()
    {
        var scene = SceneManager.GetActiveScene();
        // Loading the active scene by its own name restarts it.
        SceneManager.LoadScene(scene.name);
    }

    void Debug2()
    {
        _ = Enemies[0];

        var spawnPoint = GetSpawnPointNearCursor();
        Singleton<EffectsManager>.Instance.SpawnEnemy(spawnPoint.transform.position);
        // The spawn effect plays at the spawn point itself, while the enemy is offset by a random
        // point in the unit sphere, passed through FlatY and scaled by 5.
        Singleton<EnemyManager>.Instance.SpawnEnemy(DebugEnemy, spawnPoint.transform.position + Vector3Utils.FlatY(Random.insideUnitSphere) * 5);
    }

    System.Collections.IEnumerator RunRegenTest()
    {
        runningRegenTest = true;
        for (int i = 0; i < 100; i++)
        {
            Debug.Log($"RunRegenTest::Generation {i}");
            // Pre-increment means the first pass activates Sections[1 % Length]; with 3 sections
            // the passes go 1, 2, 0, 1, and the counter persists, so a later run continues where
            // the last one stopped.
            Sections[++sectionCounter % Sections.Length].Activate();
            Generator.Regenerate();
            // Yields one frame per generation, so the 100 regenerations spread over 100 frames
            // instead of blocking one.
            yield return null;
        }
        Debug.Log($"RunRegenTest::Generation Done");
        runningRegenTest = false;
    }

    /// <summary>
    /// Guards Debug3 so a second press cannot start an overlapping test while one is still running.
    /// </summary>
    bool runningRegenTest = false;
    void Debug3() {
        if (!runningRegenTest) StartCoroutine(RunRegenTest());
    }

    /// <summary>
    /// Cycles through each enemy in Enemies beside a fixed anchor near the player. For each one it
    /// restores the player's health, sells the first spell, buys the next entry of Spells in
    /// round-robin order, spawns the enemy with effects and points the camera at it.
    /// </summary>
    System.Collections.IEnumerator EnemyCapture()
    {
        var pos = Singleton<RunManager>.Instance.Player.transform.position + new Vector3(6, 0, 6);

        GameObject go = new("Enemy Camera Target");
        go.transform.position = pos;

        int i = 0;
        foreach (var enemy in Enemies)
        {
            Singleton<RunManager>.Instance.Player.Health.Amount = Singleton<RunManager>.Instance.Player.Health.Max;
            Singleton<RunManager>.Instance.Player.Spells.Spells[0]?.Sell();
            yield return Spells[i++ % Spells.Length].OnPurchase(Singleton<RunManager>.Instance.Player.Interact);


            Singleton<CameraFollow>.Instance.Source = go.transform;
            Singleton<EffectsManager>.Instance.SpawnEnemyGroup(pos + Vector3.forward * .5f);
            Singleton<EffectsManager>.Instance.SpawnEnemy(pos + Vector3.forward * .5f);
            var instance = Singleton<EnemyManager>.Instance.SpawnEnemy(enemy, pos);
            Singleton<CameraFollow>.Instance.Source = instance.transform;
            while (instance.Health.IsAlive) yield return null;
            yield return new WaitForSeconds(1f);
            Singleton<CameraFollow>.Instance.Source = go.transform;
            yield return new WaitForSeconds(4f);
        }
    }

    void Debug4() {
        var canvas = FindObjectOfType<Canvas>();
        // FindObjectOfType returns a single canvas, so only one is toggled when several exist.
        canvas.enabled = !canvas.enabled;
    }
}
