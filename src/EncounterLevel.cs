/*
 * Runs a combat encounter. Play generates the terrain and wave plan from Seed, respawns the
 * player, waits for the entrance to close, then runs SpawnEnemies until every wave has ended.
 * GenerateWaves must run before SpawnEnemies, because it fills the Waves and SelectedEnemies that
 * the spawner reads. Each method builds its own XRandom from the same Seed, so the terrain choice,
 * wave makeup and spawn-point shuffles repeat for a given seed. After the waves, reward pickups
 * appear near the player, and the player picks an exit, heals and is unspawned. The rewards are
 * destroyed after the fade out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EncounterLevel : Level
{
    [Header("Waves")]
    public List<WaveData> Waves;
    /// <summary>
    /// GenerateWaves fills this with the enemy types whose MinLevel the current Depth reaches, and
    /// wave budgets are spent only from this list.
    /// </summary>
    public List<EnemySpawnData> SelectedEnemies;
    public EnemySpawnData[] Enemies;
    public float EnemyHealthMultiplier = 1;
    public float EnemyDamageMultiplier = 1;
    public bool Cleared;
    public int WaveCount = 3;
    /// <summary>
    /// The level budget is interpolated between MinBudget and MaxBudget by how far Depth has gone
    /// through the section.
    /// </summary>
    public int MinBudget;
    public int MaxBudget = 100;
    public float HealthMultiplier = 1;

    [Header("Timing")]
    public float WaveStartDelay = 0.5f;
    public float WaveGroupInterval = 0.5f;
    public float WaveGroupSpawnInterval = 0.1f;
    public float WaveEnemyDelay = 1;
    public float WaveEndDelay = 0.5f;

    [Header("Prefabs")]
    public RewardInteractible RewardInteractiblePrefab;
    public Transform SpawnRewardEffect;

    public override IEnumerator Play(LevelOption options, LevelOption[] nextLevelOptions, Action<LevelOption> selectOption)
    {
        var runManager = Singleton<RunManager>.Instance;
        var player = runManager.Player;
        var random = new XRandom(Seed);

        Cleared = false;
        Section.LevelGenerator.Size = LevelSize;
        // A quarter of the draws keep MaxRaises; the rest pass zero.
        Section.LevelGenerator.MaxRaises = random.Float() < 0.25f ? MaxRaises : 0;
        Section.LevelGenerator.Generate(Seed);
        // Waves are planned before the player appears, so they are ready when SpawnEnemies runs.
        GenerateWaves(options);

        Singleton<GameManager>.Instance.CleanUp();
        Singleton<MusicPlayer>.Instance.PlayPlaylist();
        StartCoroutine(Singleton<CameraFade>.Instance.FadeIn(0.75f));
        yield return player.Respawn(player.transform.position);

        // Wait until the entrance has closed
        var entrance = runManager.LevelGenerator.GetComponentInChildren<EntranceBlocker>();
        while (!entrance.HasClosed)
        {
            yield return null;
        }

        // Pink runes are shown while the waves run; cyan is restored once every wave has ended.
        Singleton<EffectsManager>.Instance.SetRuneColor(ColorUtils.Pink);

        yield return SpawnEnemies();

        Singleton<EffectsManager>.Instance.SetRuneColor(ColorUtils.Cyan);

        Cleared = true;
        Singleton<CameraFollow>.Instance.DesiredCameraAngle = 35;

        // Points within 8 units of the player are dropped and the rest come nearest first, so
        // rewards appear close to the player but not on top of them.
        var spawnPoints = GetSpawnPointsByDistance(player.transform.position);
        var rewardInteractibles = new List<RewardInteractible>();
        foreach (var reward in options.Rewards)
        {
            var spawnPoint = spawnPoints.PutFirstLast();
            Instantiate(SpawnRewardEffect, spawnPoint, SpawnRewardEffect.transform.rotation);
            yield return new WaitForSeconds(0.25f);

            var rewardInteractible = Instantiate(RewardInteractiblePrefab, spawnPoint, RewardInteractiblePrefab.transform.rotation);
            rewardInteractible.Initialize(reward);
            rewardInteractibles.Add(rewardInteractible);

            yield return new WaitForSeconds(0.25f);
        }

        yield return SelectNextLevel(nextLevelOptions, selectOption);
        // Healing by the HealthBackPerNode stat happens only after an exit has been chosen.
        runManager.Player.Heal(runManager.Player.Stats.HealthBackPerNode);
        yield return player.Unspawn();

        yield return Singleton<CameraFade>.Instance.FadeOut(0.75f);

        // Reward objects are destroyed only once the screen has fully faded out.
        foreach (var rewardInteractible in rewardInteractibles)
        {
            Destroy(rewardInteractible.gameObject);
        }
    }

    /// <summary>
    /// Runs each entry in Waves in order and raises encounter and wave events around them; it
    /// returns only after the last wave has ended.
    /// </summary>
    IEnumerator SpawnEnemies()
    {
        var random = new XRandom(Seed);
        var enterance = Section.LevelGenerator.GetComponentInChildren<PathLevelEntrance>().transform.position;

        var waveStartDelay = new WaitForSeconds(WaveStartDelay);
        var waveGroupInterval = new WaitForSeconds(WaveGroupInterval);
        var waveGroupSpawnInterval = new WaitForSeconds(WaveGroupSpawnInterval);
        var waveEnemyDelay = new WaitForSeconds(WaveEnemyDelay);
        var waveEndDelay = new WaitForSeconds(WaveEndDelay);

        // This list is narrowed at the start of each wave, and the narrowed list carries over into
        // later waves.
        var allSpawnPoints = Section.LevelGenerator.GetComponentsInChildren<SpawnPoint>().ToList();

        Singleton<GlobalEvents>.Instance.OnEncounterStarted(Waves);

        // Creates one enemy through EnemyManager. Unless instant, it first plays the spawn effect
        // and waits WaveEnemyDelay before activating the enemy's GameObject, then it waits
        // WaveGroupSpawnInterval.
        IEnumerator SpawnEnemy(EnemySpawnData enemySpawnData, Vector3 position, bool instant)
        {
            Debug.DrawRay(position, Vector3.up, Color.magenta, 10f);
            if (!instant)
            {
                Singleton<EffectsManager>.Instance.SpawnEnemy(position);
            }

            var enemy = Singleton<EnemyManager>.Instance.SpawnEnemy(enemySpawnData.Enemy, position);
            if (!instant)
            {
                yield return waveEnemyDelay;
            }

            enemy.gameObject.SetActive(true);
            yield return waveGroupSpawnInterval;
        }

        foreach (var wave in Waves)
        {
            // Reshuffled and refiltered each wave; if every point is within 10 units of the
            // entrance, those nearer points are kept rather than none.
            var farSpawnPoints = allSpawnPoints.OrderBy(z => random.Float()).Where(sp => Vector3.Distance(enterance, sp.transform.position) > 10f).ToList();
            allSpawnPoints = farSpawnPoints.Count > 0 ? farSpawnPoints : allSpawnPoints;
            Singleton<GlobalEvents>.Instance.OnWaveStarted(wave, Waves);

            var groupsLeft = new List<WaveGroup>(wave.Groups);
            // The list is ordered by a random key, so this is a shuffle of the current spawn
            // points for this wave.
            var sortedSpawnPoints = allSpawnPoints.Select(sp => new { sp, distance = Vector3.Distance(Singleton<RunManager>.Instance.Player.transform.position, sp.transform.position) }).OrderBy(a => random.Float()).Select(a => a.sp).ToList();

            // Runs as its own coroutine for each group, so groups overlap in time. It removes the
            // group from groupsLeft when its spawning is done, and the wave waits on that.
            IEnumerator SpawnEnemyGroup(SpawnPoint spawnPoint, WaveGroup group, bool instant)
            {
                if (!instant)
                {
                    spawnPoint.Telegraph();
                    Singleton<EffectsManager>.Instance.SpawnEnemyGroup(spawnPoint.transform.position);
                    yield return new WaitForSeconds(0.5f);
                }

                for (var i = 0; i < group.EnemySpawnData.Count; i++)
                {
                    var enemySpawnData = group.EnemySpawnData[i];
                    for (var j = 0; j < enemySpawnData.Count; j++)
                    {
                        // Enemies cycle through the point's Positions, offset by the type index.
                        // With 3 positions, the second type (i = 1) uses positions 1, 2, 0, 1 and
                        // so on.
                        var position = spawnPoint.Positions[(i + j) % spawnPoint.Positions.Length];
                        // Each enemy runs on its own coroutine and this loop waits only one frame,
                        // so enemies in a group start on consecutive frames.
                        StartCoroutine(SpawnEnemy(enemySpawnData, position, instant));
                        yield return null;
                    }

                    if (!instant)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }

                groupsLeft.Remove(group);
                yield return null;
            }

            foreach (var group in wave.Groups)
            {
                // Groups keep their Index after empty ones are removed, and the modulo wraps it:
                // with 4 points, group 5 uses point 1.
                var spawnPoint = sortedSpawnPoints[group.Index % sortedSpawnPoints.Count];
                StartCoroutine(SpawnEnemyGroup(spawnPoint, group, false));

                yield return waveGroupInterval;
            }

            // Waits until every group coroutine has finished spawning.
            while (groupsLeft.Count > 0)
            {
                yield return null;
            }

            var waveStartTime = Time.time;
            var lastWave = Waves.Last() == wave;
            // A wave that is not the last ends when all enemies are gone or Duration seconds after
            // spawning finished, whichever comes first. The last wave waits until every enemy is
            // gone.
            while (Singleton<EnemyManager>.Instance.Enemies.Count > 0 && (lastWave || Time.time - waveStartTime <= wave.Duration))
            {
                yield return null;
            }

            Singleton<GlobalEvents>.Instance.OnWaveEnded(wave, Waves);
            yield return waveStartDelay;
        }

        Singleton<GlobalEvents>.Instance.OnEncounterEnded(Waves);
    }

    /// <summary>
    /// Plans every wave from Seed. It picks the eligible enemy types, spends a growing budget on
    /// random types for each wave, then deals the shuffled enemies out into spawn groups. Depth,
    /// Section and the RunManager difficulty must be set beforehand.
    /// </summary>
    public void GenerateWaves(LevelOption options)
    {
        Waves = new List<WaveData>();
        var random = new XRandom(Seed);

        // Draws from Enemies only the types whose MinLevel is at most Depth.
        SelectedEnemies = random.ItemTake(Enemies, Enemies.Length, et => Depth >= et.MinLevel);
        Waves = new List<WaveData>();

        var waveCount = WaveCount;
        // Example: MinBudget 0, MaxBudget 100, and Depth three levels past StartDepth in a section
        // of Length 5 give a fraction of 0.6 and a budget of 60 before BudgetMultiplier. Clamp01
        // keeps the fraction within 0 to 1.
        var budget = Mathf.RoundToInt(Mathf.Lerp(MinBudget, MaxBudget, Mathf.Clamp01((float)(Depth - Section.StartDepth) / Section.Length))) * Singleton<RunManager>.Instance.Difficulty.BudgetMultiplier;
        if (options.Difficult)
        {
            // A difficult option triples the budget and adds three waves.
            budget = Mathf.RoundToInt(budget * 3);
            waveCount += 3;
        }

        for (var i = 0; i < waveCount; i++)
        {
            // Each wave gets an equal share that grows by ten percent per index: a budget of 60
            // over three waves gives 20, 22 and 24.
            var waveBudget = Mathf.RoundToInt(budget / waveCount * (1 + i * 0.1f));
            var wave = new WaveData() { Duration = 10 };
            wave.Index = i;

            var enemies = new List<EnemySpawnData>();
            while (waveBudget > 0)
            {
                // Picks a random selected type that fits the remaining budget. When that type's
                // MaxPerWave is not negative, the type must also have fewer than MaxPerWave copies
                // in this wave already.
                var enemy = random.Item(SelectedEnemies, null, et => et.Cost <= waveBudget && (et.MaxPerWave < 0 || enemies.Where(e => e == et).Count() < et.MaxPerWave));
                // No valid enemies
                if (enemy == null)
                {
                    // Falls back to the cheapest type so the loop always ends, which can take the
                    // budget below zero; a zero-cost type still uses one, so the loop ends anyway.
                    enemy = SelectedEnemies.OrderBy(et => et.Cost).First();
                }
                waveBudget -= Mathf.Max(1, enemy.Cost);
                enemies.Add(enemy);
            }

            // Seven groups, plus one for every whole twenty enemies: 19 enemies give 7 groups and
            // 20 give 8.
            var groupCount = 7 + Mathf.FloorToInt((float)(enemies.Count / 20));
            for (var j = 0; j < groupCount; j++)
            {
                WaveGroup group = new WaveGroup();
                group.Index = j;
                wave.Groups.Add(group);
            }

            var groupIndex = 0;
            var groupEnemyIndex = 0;

            var remainingEnemies = enemies.OrderBy(e => random.Int()).ToList();
            for (var j = 0; j < remainingEnemies.Count; j++)
            {
                var nextGroup = wave.Groups[groupIndex];
                var enemy = remainingEnemies[j];
                nextGroup.EnemySpawnData.Add(enemy);
                groupEnemyIndex++;
                // Each group takes Count / groupCount + 1 enemies before the next group starts.
                // For example, 14 enemies in 7 groups fill four groups with 3 and one with 2,
                // leaving two groups empty.
                if (groupEnemyIndex > remainingEnemies.Count / groupCount)
                {
                    groupEnemyIndex = 0;
                    groupIndex++;
                }
            }

            // Empty groups are removed, but the remaining groups keep their original Index for
            // choosing a spawn point.
            wave.Groups.RemoveAll(g => g.EnemySpawnData.Count == 0);
            Waves.Add(wave);
        }
    }
}
