/*
 * Drives one run from start to results. It picks the difficulty and prepares the player, camera
 * and score. It then plays a test level, sets up a debug room, or runs the intro and every section
 * in order. A RunResults object gathers statistics from player, score and level events, and either
 * the death handler or the end of the section loop shows the results panel.
 */
using System.Collections;
using UnityEngine;

public class RunManager : Singleton<RunManager> {
	public bool TestMode;
	public bool Enabled = true;
	public bool RegenerateDebug = true;
	public bool RandomizeLevelGenerator = true;

	public PathLevelGenerator LevelGenerator;
	public Player Player;
	public ResultsScreenUI ResultsScreenUI;
	public ShopItem[] ShopItems;
	public Section[] Sections;

	public Level CurrentLevel;
	public float StartedRunAt;
	public CameraFollow CameraFollow;
	public CanvasGroupFader HUDFader;
	public Score Score;
	public ResultsPanelUI ResultsPanelUI;

	public StorySection Intro;
	public StorySection Outro;

	public Level TestLevel;

	public bool CheatedRun { get; set; }
	public int CurrentSeed { get; private set; }
	public DifficultySetting Difficulty { get; set; }

	void OnEnable() {
		// Index 1 is the fallback. It is replaced by the entry whose index equals the stored
		// Difficulty setting, so an out-of-range setting keeps index 1.
		Difficulty = Singleton<GameManager>.Instance.Difficulties[1];
		for (int i = 0; i < Singleton<GameManager>.Instance.Difficulties.Length; i++) {
			DifficultySetting difficulty = Singleton<GameManager>.Instance.Difficulties[i];
			if (i == Settings.Instance.Difficulty.Value) {
				Singleton<RunManager>.Instance.Difficulty = difficulty;
			}
		}
	}

	float runStartTime;
	RunResults runResults;
	System.Action<Health, DamageInfo> onPlayerDied;
	public IEnumerator StartRun(int seed, DifficultySetting difficulty) {
		Difficulty = difficulty;
		// Test mode only records the difficulty and returns, without activating it or touching the
		// scene.
		if (TestMode) {
			yield break;
		}
		difficulty.Activate();

		HUDFader.Visible = false;
		Singleton<RunManager>.Instance.Player.gameObject.SetActive(true);
		yield return null;
		StartedRunAt = Time.time;
		CurrentSeed = seed;

		Score.Start();

		Singleton<CameraFollow>.Instance.enabled = true;
		Singleton<CameraFollow>.Instance.Target = Player.transform;

		if (TestLevel != null) {
			CurrentLevel = TestLevel;
			// With RandomizeLevelGenerator, the generator gets a seed from 0 to 665 before
			// regenerating. Otherwise RegenerateDebug alone regenerates with the current seed.
			if (RandomizeLevelGenerator) {
				LevelGenerator.Seed = Random.Range(0, 666);
				LevelGenerator.Regenerate();
			}
			if (!RandomizeLevelGenerator && RegenerateDebug) {
				LevelGenerator.Regenerate();
			}

			if (TestLevel is not ArenaMode) {
				foreach (ShopItem shopItem in ShopItems) {
					StartCoroutine(shopItem.OnPurchase(Player.Interact));
				}
			}
			TestLevel.Seed = seed;

			yield return null;

			// After the test level's Play finishes, execution falls through to the intro and
			// section sequence below rather than ending here.
			yield return TestLevel.Play(null, null, (LevelOption lo) => { });
		}
		else if (!Enabled) {
			// Not Enabled
			if (RandomizeLevelGenerator) {
				LevelGenerator.Seed = Random.Range(0, 666);
				LevelGenerator.Regenerate();
			}
			if (!RandomizeLevelGenerator && RegenerateDebug) {
				LevelGenerator.Regenerate();
			}
			foreach (ShopItem shopItem in ShopItems) {
				StartCoroutine(shopItem.OnPurchase(Player.Interact));
			}
			Debug.Log("Setup doors");
			yield return new WaitForSeconds(1f);
			foreach (ExitInteractible exitDoor in LevelGenerator.GetComponentsInChildren<ExitInteractible>()) {
				Debug.Log($"EI: {exitDoor}");
				// Every exit door under the generator leads to TestLevel and offers the shop item
				// at index 4 as its reward.
				exitDoor.Initialize(new LevelOption {
					Level = TestLevel,
					Rewards = new() { Singleton<ShopItemManager>.Instance.Items[4] }
				});
				exitDoor.ParentAnimator.Play("Door Opening", 0, 0);
			}
			yield return Player.Respawn(Player.transform.position);
			yield return Singleton<CameraFade>.Instance.FadeIn(0.75f);
			yield break;
		}
		else {
			Singleton<CameraFade>.Instance.SetFadedOut();
		}

		if (Settings.Instance.ShowIntro.Value) {
			Intro.gameObject.SetActive(true);
			yield return Intro.Show();
		}

		Player.gameObject.SetActive(false);

		// The leaderboard ID is normal_ plus the lowercased difficulty name, so a difficulty named
		// Hard gives normal_hard.
		runResults = new RunResults("normal_" + Difficulty.name.ToLower(), difficulty, Player, Score);

		runStartTime = Time.time;

		// The last run's handler is removed first, so a death shows one death screen.
		Player.Health.Died -= onPlayerDied;
		// The handler reads the runResults field when the player dies, so it reports the run that
		// is current at that moment.
		onPlayerDied = (Health h, DamageInfo di) => {
			StartCoroutine(ShowDeathScreen(runResults));
		};
		Player.Health.Died += onPlayerDied;

		yield return null;

		Singleton<ShopItemManager>.Instance.Initialize(seed);

		int sectionIndex = 0;
		// Each section plays to completion in order, with its seed drawn from an XRandom built on
		// the run seed.
		XRandom random = new XRandom(seed);
		while (sectionIndex <= Sections.Length - 1) {
			yield return Sections[sectionIndex].Play(random.Int());
			sectionIndex++;
		}

		if (Player.Health.IsAlive) {
			StartCoroutine(ShowSuccessScreen(runResults));
		}
		else {
			// If the player is dead once the sections end, the game's TimeScale gets a 0.25
			// multiplier instead of the success screen.
			MultiplyFloatModifier multiplyFloatModifier = new MultiplyFloatModifier();
			multiplyFloatModifier.Value = 0.25f;
			Singleton<GameManager>.Instance.TimeScale.AddModifier(multiplyFloatModifier);
		}
	}

	public IEnumerator ShowDeathScreen(RunResults runResults) {
		// Counts from runStartTime, which is set after the intro, and rounds to whole seconds:
		// 125.6 s becomes 126.
		runResults.Time = Mathf.Round(Time.time - runStartTime);
		yield return ResultsPanelUI.Activate(runResults);
	}
	public IEnumerator ShowSuccessScreen(RunResults runResults) {
		yield return Outro.Show();
		if (runResults != null) {
			runResults.Time = Mathf.Round(Time.time - runStartTime);
		}
		yield return ResultsPanelUI.Activate(runResults);
	}

	public IEnumerator ShowSuccessScreen() {
		yield return ShowSuccessScreen(runResults);
	}
}

public class RunResults {
	public string LeaderboardID;
	public int Score;
	public int CurrencyCollected;
	public int CurrencySpent;
	public int EnemiesKilled;
	public float DamageDone;
	public float DamageTaken;
	public Entity KilledBy;
	public float Time;
	public Level Level;
	public DifficultySetting Difficulty;
	public bool Success = true;

	public RunResults(string leaderboardId, DifficultySetting difficulty, Player player, Score score) {
		Difficulty = difficulty;
		LeaderboardID = leaderboardId;
		// Each stat is kept current by an event subscription made here, so the object must exist
		// before the run's events fire.
		score.Modified += (ModifiableInt s, int d) => {
			Score = score.Amount;
		};
		// Currency changes are split by sign: +50 adds 50 to CurrencyCollected, and -30 adds 30 to
		// CurrencySpent.
		player.Currency.Modifiable.ModifiedNotBounded += (ModifiableInt m, int d) => {
			if (d > 0) {
				CurrencyCollected += d;
			}
			if (d < 0) {
				CurrencySpent -= d;
			}
		};
		Singleton<GlobalEvents>.Instance.LevelEntered += (Level level) => {
			Level = level;
		};
		player.Health.Modified += (Health h, DamageInfo di) => {
			if (di.Delta < 0) {
				DamageTaken -= di.Delta;
			}
		};
		player.DidDamage += (DamageInfo di) => {
			if (di.Delta < 0) {
				DamageDone -= di.Delta;
			}
			// A hit counts as a kill when the target's health is no longer alive after the damage.
			if (!di.HitBox.Health.IsAlive) {
				EnemiesKilled++;
			}
		};
		player.Health.Died += (Health h, DamageInfo di) => {
			Success = false;
			// Walks the damage source to its root and asks it for an Entity. A root FastProjectile
			// yields null, because its GetComponent returns default.
			KilledBy = di.Source?.GetRootParent()?.GetComponent<Entity>();
		};
	}
}
