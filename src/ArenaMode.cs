/*
 * Runs a timed survival level as a single coroutine. Play builds the level from Seed and lets the
 * player pick a starting spell. It then loops each frame until the player dies or Duration runs
 * out, treating the player's currency as experience, pausing for a three-choice reward on each
 * level-up, and spawning enemy and elite waves from the Spawns schedule through SpawnEnemy. Update
 * runs alongside and fades the survival music using hasSelectedSpell, the pause state and the
 * player's health. After the loop it clears the arena on a win and opens the results panel with
 * the RunResults updated each frame.
 */
using System;
using DefaultNamespace;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Shapes;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class ArenaMode : Level
{
    public int DesiredCount = 80;
    public int DesiredCountExpand = 120;
    public float Duration = 600;
    public PathLevelGenerator Generator;
    public Section PlaySection;
    public AnimationCurve SpawnIntervalCurve;
    public AnimationCurve EnemyCountCurve;
    public AnimationCurve MinibossCountCurve;
    [NonSerialized]
    public AudioClip Music;
    public TextAsset MusicXml;
    public RewardInteractible RewardInteractiblePrefab;
    public bool RandomStartingSpell = true;
    public int StartingSpellChoices = 2;
    /// <summary>
    /// Wave schedule that Play walks in order. Each entry lasts its Duration in seconds and the
    /// last entry repeats. It must hold at least one entry.
    /// </summary>
    public ArenaModeSpawn[] Spawns;
    /// <summary>
    /// Experience needed for the next level. Play scales it by difficulty at the start and raises
    /// it by the scaled ExperienceIncrease after each level-up, so this field changes during a run.
    /// </summary>
    public int ExperienceThreshold = 500;
    public int ExperienceIncrease = 50;

    [Header("Effects")]
    public Transform PostSpawnEffect;
    public Transform PostDespawnEffect;
    public SoundEffect LevelUpSoundEffect;
    public SoundEffect UpgradeSelectedEffect;
    public SoundEffect PickedSpellSound;
    public SoundEffect TimerAlertSound;
    public SoundEffect SuccessSound;

    [Header("UI")]
    public CanvasGroup CanvasGroup;
    public CanvasGroup CanvasGroupChoose;
    public CanvasGroupFader HUDCanvasGroupFader;
    public CanvasGroupFader LevelUpCanvasGroupFader;
    public Button[] Buttons;
    public Slider ExperienceSlider;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public ResultsPanelUI ResultsPanelUI;
    public TextMeshProUGUI CurrentLevelText;
    public TextMeshProUGUI TimeLeftText;
    public TextMeshProUGUI LevelProgressText;
    public TextMeshProUGUI LevelText;

    [Header("Results UI")]
    public CanvasGroupFader ResultFader;
    public RectTransform TimeBarContainer;
    public RectTransform TimeBarPrevious;
    public RectTransform TimeBarCurrent;
    public TextMeshProUGUI ResultTitleText;
    public TextMeshProUGUI TimeBarPreviousText;
    public TextMeshProUGUI TimeBarCurrentText;
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI PreviousScoreText;
    public Button ContinueButton;

    public BaseEnemy[] Enemies;
    /// <summary>
    /// Assigned in Play; until then Update returns at once.
    /// </summary>
    SurvivalMusicPlayer survivalMusicPlayer;
    /// <summary>
    /// Set when the starting spell is picked, and keeps the music faded out until then.
    /// </summary>
    bool hasSelectedSpell;

    void Update()
    {
        if (survivalMusicPlayer == null)
        {
            return;
        }
            
        
        var shouldStop = !hasSelectedSpell || Singleton<GameManager>.Instance.Paused || !Singleton<RunManager>.Instance.Player.Health.IsAlive 
            || !Singleton<RunManager>.Instance.Player.CanAct;
            
        // Moves Crossfade toward -1 when play should stop and toward 1 otherwise, on unscaled time
        // so it keeps moving while paused. Fading out at 5 per second takes 0.4 s from 1 to -1;
        // fading in at 1 per second takes 2 s.
        survivalMusicPlayer.Crossfade = Mathf.MoveTowards(survivalMusicPlayer.Crossfade, shouldStop ? -1 : 1, Time.unscaledDeltaTime * (shouldStop ? 5 : 1));
    }
    

    /// <summary>
    /// Plays a warning effect at the point, the group effect for minibosses, then waits half a
    /// second of scaled time before creating the enemy under this object's transform.
    /// </summary>
    public IEnumerator SpawnEnemy(BaseEnemy enemyPrefab, SpawnPoint spawnPoint)
    {   
        if (enemyPrefab.MiniBoss)
        {
            Singleton<EffectsManager>.Instance.SpawnEnemyGroup(spawnPoint.transform.position);
        }
        else
        {
            Singleton<EffectsManager>.Instance.SpawnEnemy(spawnPoint.transform.position);
        }

        yield return new WaitForSeconds(0.5f);

        Singleton<EnemyManager>.Instance.SpawnEnemy
        (
            enemyPrefab, 
            spawnPoint.transform.position, 
            this.transform,
            true
        );
    }

    /// <summary>
    /// Formats the time left, not the time passed. With Duration 600 and time 75.4, 524.6 s remain,
    /// which gives 8 minutes and floor(44.6) = 44 seconds, so "08:44".
    /// </summary>
    public string TimeToString(float time)
    {
        var timeLeft = Duration - time;

        int minutes = Mathf.FloorToInt(timeLeft / 60);
        int seconds = Mathf.FloorToInt(timeLeft - (minutes * 60));

        return minutes.ToString("00") + ":" + seconds.ToString("00");
    }

    public override IEnumerator Play(LevelOption options, LevelOption[] nextLevelOptions, Action<LevelOption> selectOption)
    {
        // Every random pick in the run, both the starting spell choices and each wave, comes from
        // this one generator seeded with Seed.
        var random = new XRandom(Seed);
        var player = Singleton<RunManager>.Instance.Player;
        var runResult = new RunResults("survival_" + Singleton<RunManager>.Instance.Difficulty.name.ToLower(), Singleton<RunManager>.Instance.Difficulty, player, Singleton<RunManager>.Instance.Score);
            
        PlaySection.Activate();
        Singleton<ShopItemManager>.Instance.Initialize(Seed);
        Generator.Size = LevelSize;
        Generator.DesiredCount = DesiredCount;
        Generator.DesiredCountExpand = DesiredCountExpand;
        Generator.MaxRaises = MaxRaises;
        Generator.Generate(Seed, null);

        // Scaled once per run; with 500 and a multiplier of 1.2 the first threshold is 600.
        ExperienceThreshold = Mathf.RoundToInt(ExperienceThreshold * Singleton<RunManager>.Instance.Difficulty.ExperienceThresholdMultiplier);

        CanvasGroup.alpha = 1;
        CanvasGroup.interactable = true;

        CanvasGroupChoose.interactable = false;
        CanvasGroupChoose.alpha = 0;

        ExperienceSlider.value = 0;

        TimeLeftText.text = TimeToString(0);
        LevelProgressText.text = string.Format("0/{0}", ExperienceThreshold);
        LevelText.text = "0";

        UnityEngine.Object.FindObjectOfType<CurrencyUI>()?.gameObject.SetActive(false);
        HUDCanvasGroupFader.SetFadedOut();

        survivalMusicPlayer = GetComponent<SurvivalMusicPlayer>();
        StartCoroutine(survivalMusicPlayer.Initialize(MusicXml));

        StartCoroutine(Singleton<CameraFade>.Instance.FadeIn(0.75f));

        player.Blessings.AddSlots(10);
        // Currency is read as experience in the loop below, so its cap is lifted to let it build
        // freely.
        Singleton<RunManager>.Instance.Player.Currency.Modifiable.HasMax = false;

        // The respawn finishes before the HUD shows and the spell choice starts.
        yield return player.Respawn(player.transform.position);

        HUDCanvasGroupFader.Visible = true;

        if (RandomStartingSpell)
        {
            var start = false;

            // Sells every owned spell except DashSpell so the player starts with only the pick
            // made below; ToArray iterates over a snapshot of the list.
            foreach (var composedSpell in player.Spells.Spells.ToArray())
            {
                if (composedSpell == null)
                {
                    continue;
                }

                if (composedSpell.Spell is DashSpell)
                {
                    continue;
                }

                composedSpell.ShopItem.Sell();
            }

            // Three spots in a row 8 units from the player along FlatY(Vector3.one), spaced 1.5
            // units apart across it, handed out through PutFirstLast.
            var spawnPoints = new List<Vector3>
            {
                player.transform.position + Vector3Utils.FlatY(Vector3.one) * 8 + new Vector3(-1.5f, 0, 1.5f),
                player.transform.position + Vector3Utils.FlatY(Vector3.one) * 8 + new Vector3(0, 0, 0),
                player.transform.position + Vector3Utils.FlatY(Vector3.one) * 8 + new Vector3(1.5f, 0, -1.5f),
            };

            var rewardInteractibles = new List<RewardInteractible>();
            // Draws StartingSpellChoices primary spells from the shop's pool.
            var rewards = random.ItemTake(Singleton<ShopItemManager>.Instance.PrimaryRandomSpells, StartingSpellChoices);

            foreach (var reward in rewards)
            {
                var spawnPoint = spawnPoints.PutFirstLast();

                Instantiate(PostSpawnEffect, spawnPoint, PostSpawnEffect.rotation);

                // Each pickup appears a quarter second after its spawn effect.
                yield return new WaitForSeconds(0.25f);

                var rewardInteractible = Instantiate(RewardInteractiblePrefab, spawnPoint, RewardInteractiblePrefab.transform.rotation);
                rewardInteractible.Initialize(reward);
                rewardInteractibles.Add(rewardInteractible);

                // Picking one pickup clears every other one with a death effect and marks the
                // pick. It sets start, which ends the wait below, and hasSelectedSpell, which lets
                // Update fade the music in.
                rewardInteractible.Interact += (picked, _) =>
                {
                    start = true;

                    foreach (var other in rewardInteractibles)
                    {
                        if (other != picked)
                        {
                            Singleton<EffectsManager>.Instance.SpawnEnemyDeath(other.transform.position + Vector3.up);
                            other.Clear();
                        }
                        else
                        {
                            Instantiate(PostDespawnEffect, other.transform.position + Vector3.up, PostDespawnEffect.rotation);
                            hasSelectedSpell = true;

                            PickedSpellSound.Play(player.transform.position);
                        }
                    }
                };
            }

            while (!start)
            {
                yield return null;
            }

            // Hides the picked pickup too; the others were already cleared.
            foreach (var rewardInteractible in rewardInteractibles)
            {
                rewardInteractible.gameObject.SetActive(false);
            }
        }
        

        // Zeroes currency so experience starts from nothing, whatever it held before.
        player.Currency.Modify(-player.Currency.Amount);

        DamageInfo playerDeathDamage = null;

        StartCoroutine(Singleton<MusicPlayer>.Instance.Crossfade(null, 2, false));
        survivalMusicPlayer.Play();        

        // Records the damage that killed the player; any change that leaves the player alive is
        // ignored.
        player.Health.Modified += (health, damageInfo) =>
        {
            if (health.IsAlive)
            {
                return;
            }

            playerDeathDamage = damageInfo;
        };

        Singleton<PickupManager>.Instance.HealthChance.BaseValue = 0.05f;
        Singleton<PickupManager>.Instance.HeartCooldown.BaseValue = 15f;

        ShopItem selected = null;
        var shopItems = new ShopItem[3];

        // Each listener captures its own copy of i. A click stores the item from the matching
        // shopItems slot in selected, which ends the level-up wait.
        for (int i = 0; i < Buttons.Length; i++)
        {
            var index = i;

            Buttons[index].onClick.AddListener(() =>
            {
                selected = shopItems[index];
            });
        }
        
        UIUtils.HorizontalNavigation(Buttons);

        // Loop state: time since the loop began, the current level and the last minute announced.
        var time = 0f;
        var startTime = Time.time;
        var level = 0;
        var lastMinute = -1;

        var spawnIndex = 0;
        var currentSpawn = Spawns[spawnIndex];
        var lastSpawnTime = 0f;

        // Backdates both wave timers so the first waves fire once time passes 2.5 s. With an
        // interval of 10, lastSpawn is -7.5, and at time 2.6 the gap is 2.6 - (-7.5) = 10.1, which
        // is greater than 10.
        var lastSpawn = -currentSpawn.SpawnEnemyInterval + 2.5f;
        var lastSpawnElite = -currentSpawn.SpawnEliteInterval + 2.5f;

        while (player.Health.IsAlive && time < Duration)
        {            
            yield return null;
            // Scaled time since the loop began, so the waits inside it count too and the paused
            // level-ups do not.
            time = Time.time - startTime;

            runResult.Time = time;

            // Tells the music player which loop to queue next for the current time.
            survivalMusicPlayer.NextLoopIndex = survivalMusicPlayer.GetLoopIndexForTime(time);
            var expAmount = Singleton<RunManager>.Instance.Player.Currency.Amount;

            TimeLeftText.text = TimeToString(time);
            LevelText.text = string.Format("{0}", level);
            LevelProgressText.text = string.Format("{0}/{1}", expAmount, ExperienceThreshold);

            // Moves to the next schedule entry once the current one's Duration has passed. The
            // index keeps counting, but Mathf.Min holds it on the last entry.
            if (time - lastSpawnTime > currentSpawn.Duration)
            {
                spawnIndex++;
                currentSpawn = Spawns[Mathf.Min(spawnIndex, Spawns.Length - 1)];
                lastSpawnTime = time;
            }

            // Whole minutes left, rounded up. With Duration 600, time 0.1 gives ceil(9.998) = 10
            // and time 60.1 gives 9, so each minute is announced once as it begins; 0 is never
            // announced.
            var timeCurrentMinute = Mathf.CeilToInt((Duration - time) / 60);

            if (timeCurrentMinute != lastMinute && timeCurrentMinute != 0)
            {
                lastMinute = timeCurrentMinute;

                StartCoroutine(Singleton<AnnounceUI>.Instance.Announce("time left", StringUtils.WithSize(string.Format("{0}", timeCurrentMinute), 2)));
                TimerAlertSound.Play(player.transform.position);
            }

            ExperienceSlider.value = expAmount / (float)ExperienceThreshold;

            // Handles at most one level per frame, and experience above the threshold is checked
            // again next frame. With a threshold of 600 and 650 experience, 600 is spent, 50
            // remains and the threshold rises by the scaled ExperienceIncrease.
            if (expAmount >= ExperienceThreshold)
            {
                level++;

                Singleton<RunManager>.Instance.Player.Currency.Modify(-ExperienceThreshold);
                ExperienceThreshold += Mathf.RoundToInt(ExperienceIncrease * Singleton<RunManager>.Instance.Difficulty.ExperienceThresholdMultiplier);

                LevelUpSoundEffect.Play(player.transform.position);
                // The pause is keyed to this object and released by the Unpause below once the
                // reward has been applied.
                Singleton<GameManager>.Instance.Pause(gameObject);

                var ownedSpellsCount = player.Spells.Spells.Count(sp => sp != null);
                var shopItemPool = new Dictionary<RandomRewardType, float>();

                // Offers spells while the player owns few of them, and blessings or spell upgrades
                // otherwise.
                if (level >= 3 && ownedSpellsCount < 3)
                {
                    shopItemPool.Add(RandomRewardType.PrimarySpell, 50);
                    shopItemPool.Add(RandomRewardType.SecondarySpell, 50);
                    shopItemPool.Add(RandomRewardType.UtilitySpell, 25);
                }
                else if (level > 6 && ownedSpellsCount < 4)
                {
                    shopItemPool.Add(RandomRewardType.UtilitySpell, 100);
                    shopItemPool.Add(RandomRewardType.SecondarySpell, 125);
                }
                else
                {
                    shopItemPool.Add(RandomRewardType.Blessing, 70);
                    shopItemPool.Add(RandomRewardType.SpellUpgrade, 100);
                }

                // Adds a heal option weighted by missing health: 10 missing health gives weight
                // 250.
                if (player.Health.Amount < player.Health.Max)
                {
                    var missingHealth = player.Health.Max - player.Health.Amount;
                    shopItemPool.Add(RandomRewardType.Heal, missingHealth * 25);
                }

                // Up to three rewards, limited to items marked AvailableInSurvival; empty slots
                // hide their buttons below.
                var availableShopItems = Singleton<ShopItemManager>.Instance.GetRandomRewards(3, shopItemPool, si => si.AvailableInSurvival);

                for (int i = 0; i < shopItems.Length; i++)
                {
                    shopItems[i] = i < availableShopItems.Count ? availableShopItems[i] : null;
                }

                for (int i = 0; i < shopItems.Length; i++)
                {
                    // Expects the icon as the first Image under the button and its border as the
                    // second.
                    var images = Buttons[i].GetComponentsInChildren<Image>();

                    if (shopItems[i] == null)
                    {
                        Buttons[i].gameObject.SetActive(false);
                        continue;
                    }

                    Buttons[i].gameObject.SetActive(true);
                    images[0].sprite = shopItems[i].Icon;

                    yield return null;

                    images[0].SetNativeSize();

                    if (shopItems[i].IconBorder == null)
                    {
                        images[1].enabled = false;
                    }
                    else
                    {
                        images[1].enabled = true;
                        images[1].sprite = shopItems[i].IconBorder;

                        yield return null;

                        images[1].SetNativeSize();
                    }
                }

                LevelUpCanvasGroupFader.Visible = true;
                NameText.text = "";
                DescriptionText.text = "";

                // Realtime wait, so the delay passes whatever the time scale is during the pause.
                yield return new WaitForSecondsRealtime(0.5f);

                // Defaults to the middle button, or to the first when the middle one is hidden, so at
                // least two Buttons are required.
                var defaultButton = shopItems[1] != null ? Buttons[1] : Buttons[0];
                Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(defaultButton.gameObject);

                // Each frame it restores the default selection if nothing is focused and shows the
                // name and description of the focused button, until a click sets selected.
                while (selected == null)
                {
                    if (Singleton<UIManager>.Instance.EventSystem.currentSelectedGameObject == null)
                    {
                        Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(defaultButton.gameObject);
                    }

                    for (int i = 0; i < Buttons.Length; i++)
                    {
                        if (Buttons[i].gameObject == Singleton<UIManager>.Instance.EventSystem.currentSelectedGameObject)
                        {
                            var shopItem = shopItems[i];

                            NameText.text = shopItem.Name;
                            DescriptionText.text = shopItem.Description;
                        }
                    }

                    yield return null;
                }

                UpgradeSelectedEffect.Play(player.transform.position);
                LevelUpCanvasGroupFader.Visible = false;

                // Applies the reward through the player's interaction before resuming. Clearing
                // selected afterwards makes the next level-up wait again.
                yield return selected.OnPurchase(Singleton<RunManager>.Instance.Player.Interact);

                Singleton<UIManager>.Instance.EventSystem.SetSelectedGameObject(null);
                selected = null;

                Singleton<GameManager>.Instance.Unpause(gameObject);
            }

            var timePercent = Mathf.Clamp01(time / Duration);
            var spawnRate = SpawnIntervalCurve.Evaluate(timePercent);

            // Each wave spawns EnemyCount scaled by BudgetMultiplier and rounded, so 6 with 1.5
            // gives 9. Spawn points are indexed up to that count, so ItemTake must return that
            // many.
            if (time - lastSpawn > currentSpawn.SpawnEnemyInterval)
            {
                var budgetedCount = Mathf.RoundToInt(currentSpawn.EnemyCount * Singleton<RunManager>.Instance.Difficulty.BudgetMultiplier);
                var spawnPoints = random.ItemTake(Generator.SpawnPoints, budgetedCount);

                for (int i = 0; i < budgetedCount; i++)
                {
                    var spawnPoint = spawnPoints[i];
                    var randomEnemy = random.Item(currentSpawn.EnemyTypes);

                    StartCoroutine(SpawnEnemy(randomEnemy, spawnPoint));

                    // Enemies are staggered 0.1 s apart, and the whole loop waits meanwhile, so a
                    // wave of 9 holds the UI updates and level-up checks for about 0.9 s.
                    yield return new WaitForSeconds(0.1f);
                }

                

                // Measured from the time read before the wave, not after its staggered spawns.
                lastSpawn = time;
            }

            // Elite waves run on their own timer and are skipped when EliteCount is 0.
            if (currentSpawn.EliteCount > 0 && time - lastSpawnElite > currentSpawn.SpawnEliteInterval)
            {
                var budgetedCount = Mathf.RoundToInt(currentSpawn.EliteCount * Singleton<RunManager>.Instance.Difficulty.BudgetMultiplier);
                var spawnPoints = random.ItemTake(Generator.SpawnPoints, budgetedCount);

                for (int i = 0; i < budgetedCount; i++)
                {
                    var spawnPoint = spawnPoints[i];
                    var randomEnemy = random.Item(currentSpawn.EliteTypes);

                    StartCoroutine(SpawnEnemy(randomEnemy, spawnPoint));

                    yield return new WaitForSeconds(0.1f);
                }

                lastSpawnElite = time;
            }            
        }

        CanvasGroup.alpha = 0;
        // The score multiplier goes to zero before the final score is read.
        Singleton<RunManager>.Instance.Score.Multiplier = 0;
        var score = Singleton<RunManager>.Instance.Score.Amount;
        var scoreText = score.ToString();

        // Keeps the player from taking damage during the despawn that follows.
        player.Health.AddInvulnerableToken(this);

        Instantiate(player.DespawnEffectPrefab, player.transform.position, player.DespawnEffectPrefab.rotation);
        yield return player.Unspawn();

        // Still alive here means the loop ended by reaching Duration, which is the win case.
        if (player.Health.IsAlive)
        {
            SuccessSound.Play(player.transform.position);

            var difficulty = Singleton<RunManager>.Instance.Difficulty.name.ToLower();
            // The achievement id comes from the lowercased difficulty asset name, e.g.
            // won_survival_hard for an asset named Hard.
            Singleton<PlatformManager>.Instance.Platform.UnlockAchievement($"won_survival_{difficulty}");

            var enemies = FindObjectsOfType<BaseEnemy>(false);

            // Removes the remaining enemies one per frame, with a death effect for each.
            foreach (var enemy in enemies)
            {
                if (enemy != null && enemy.gameObject != null)
                {
                    Singleton<EffectsManager>.Instance.SpawnEnemyDeath(enemy.transform.position);
                    Destroy(enemy.gameObject);
                }

                yield return null;
            }

            // Both outcomes slow time to a quarter before showing the results.
            Singleton<GameManager>.Instance.TimeScale.AddModifier(new MultiplyFloatModifier { Value = 0.25f });

            yield return ResultsPanelUI.Activate(runResult);
        }
        else
        {
            Singleton<GameManager>.Instance.TimeScale.AddModifier(new MultiplyFloatModifier { Value = 0.25f });

            yield return ResultsPanelUI.Activate(runResult);
        }
    }
}
