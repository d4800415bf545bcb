/*
 * Runs a timed frame-rate benchmark. Run hides the UI and the player, regenerates the level, aims
 * the camera at this object and turns the FPS displays on. It then times the EnemyBenchmark2
 * scenario while Update counts frames, and shows the average fps through OnGUI. Afterwards it
 * restores the earlier FPS settings, re-enables the player and UI, and hands control back to the
 * title screen. The other scenario coroutines spawn enemies or projectiles in the same way, each
 * for a fixed span of time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Derives from DamageSource so that CreateProjectilePooled can pass this object as the
/// projectile's source in Initialize.
/// </summary>
public class Benchmarking : DamageSource {
	public GameObject UIRoot;

	public PathLevelGenerator Generator;
	public Player Player;
	public ProjectilePool ProjectilePool;

	public BaseEnemy EnemyPrefab;
	public Rigidbody EnemyPrefab2;

	public bool ShowButton = true;

	/// <summary>
	/// Counted only while benchmarkActive is true, and reset at the start of each Run.
	/// </summary>
	int frames = 0;
	private string resultText = "";
	bool benchmarkActive;

	/// <summary>
	/// The projectile faces along force, and its speed is the force's magnitude. Bounce and Pierce
	/// are zeroed after Initialize, so they override whatever Initialize set.
	/// </summary>
	public void CreateProjectilePooled(Vector3 position, Vector3 force, float lifespan) {
		var projectile = ProjectilePool.Spawn(position, Quaternion.LookRotation(force.normalized), null);
		projectile.Initialize(this, force.magnitude, lifespan);
		projectile.Bounce = 0;
		projectile.Pierce = 0;
	}

	void OnGUI() {
		GUI.Label(new Rect(10, 330, 300, 100), resultText);
	}

	public IEnumerator Run() {
		Debug.Log("Run Benchmarks");

		gameObject.SetActive(true);
		UIRoot.SetActive(false);

		Generator.Clear();
		Generator.Regenerate();

		Singleton<CameraFade>.Instance.SetFadedIn();
		Singleton<CameraFollow>.Instance.Teleport(transform.position);
		Singleton<CameraFollow>.Instance.Target = transform;
		Player.gameObject.SetActive(false);

		// The previous values are saved so they can be restored once the benchmark ends.
		var didShowFPS = Singleton<Settings>.Instance.ShowFPS.Value;
		var didShowFPSGraphs = Singleton<Settings>.Instance.ShowFPSGraphs.Value;

		Singleton<Settings>.Instance.ShowFPS.Value = true;
		Singleton<Settings>.Instance.ShowFPSGraphs.Value = true;

		frames = 0;

		benchmarkActive = true;
		Stopwatch sw = new Stopwatch();
		sw.Start();
		yield return EnemyBenchmark2();
		sw.Stop();
		benchmarkActive = false;

		// Average fps is the frames counted divided by elapsed seconds. For example, 600 frames
		// over 10,000 ms gives 600 / 10 = 60.00 fps.
		resultText = $"Result: {frames / (sw.ElapsedMilliseconds / 1000f):F2} fps";
		Debug.Log(resultText);

		yield return new WaitForSeconds(2);

		Player.gameObject.SetActive(true);
		UIRoot.SetActive(true);
		Singleton<Settings>.Instance.ShowFPS.Value = didShowFPS;
		Singleton<Settings>.Instance.ShowFPSGraphs.Value = didShowFPSGraphs;

		// Deactivating this GameObject stops coroutines running on it, including this one. The
		// title screen's coroutine is therefore started on the TitleScreenUI component, so it
		// keeps running.
		yield return null;
		var titleScreen = FindObjectOfType<TitleScreenUI>();
		gameObject.SetActive(false);
		titleScreen.StartCoroutine(titleScreen.Start());
	}


	void Update() {
		if (benchmarkActive) {
			frames++;
		}
	}

	IEnumerator EnemyBenchmark() {
		var testEnemies = 100;
		var rand = new XRandom(1337);
		// Uses a fixed seed and takes as many items as there are spawn points.
		var spawns = rand.ItemTake(Generator.SpawnPoints, Generator.SpawnPoints.Count);

		var enemies = new List<BaseEnemy>();
		for (var i = 0; i < testEnemies; i++) {
			// Spawn points are reused in a cycle; with 30 points, enemy 30 goes back to point 0.
			// An empty spawn list makes this modulo throw.
			var spawnIndex = i % spawns.Count;
			var enemy = Instantiate(EnemyPrefab, spawns[spawnIndex].transform.position, Quaternion.identity);
			enemy.Target = transform;
			enemies.Add(enemy);
		}

		yield return new WaitForSeconds(10f);

		// Enemies destroyed during the wait compare equal to null through Unity's overloaded ==,
		// so they are skipped.
		foreach (var enemy in enemies) {
			if (enemy != null) {
				enemy.Kill();
			}
		}
	}

	IEnumerator EnemyBenchmark2() {
		var testEnemies = 100;
		var rand = new XRandom(1337);
		var spawns = rand.ItemTake(Generator.SpawnPoints, Generator.SpawnPoints.Count);

		var enemies = new List<BaseEnemy>();
		for (var i = 0; i < testEnemies; i++) {
			var spawnIndex = i % spawns.Count;
			// Goes through EnemyManager with active set to true, instead of calling Instantiate
			// directly as EnemyBenchmark does.
			var enemy = Singleton<EnemyManager>.Instance.SpawnEnemy(EnemyPrefab, spawns[spawnIndex].transform.position, transform
				, active: true
			);
			enemy.Target = transform;
			enemies.Add(enemy);
		}

		yield return new WaitForSeconds(10f);

		foreach (var enemy in enemies) {
			if (enemy != null) {
				enemy.Kill();
			}
		}
	}

	IEnumerator ProjectileBenchmark() {
		var projectileBursts = 100;
		var projectileCount = 150;
		var w100 = new WaitForSeconds(0.1f);

		for (var x = 0; x < projectileBursts; x++) {
			for (var i = 0; i < projectileCount; i++) {
				// Spreads 150 directions evenly around a circle. For example, i = 75 gives an
				// angle of π and a force of (-10, 0, 0).
				var angle = (float)i / projectileCount * Mathf.PI * 2;
				var force = new Vector3(Mathf.Cos(angle) * 10, 0, Mathf.Sin(angle) * 10);
				Singleton<ProjectileManager>.Instance.Create(transform.position, force, 2f, 10f);
			}

			// Fires 100 bursts 0.1 s apart, which is about 10 s and 15,000 projectiles in total.
			yield return w100;
		}
	}

	IEnumerator EnemyBenchmark3() {
		var testEnemies = 200;
		var rand = new XRandom(1337);
		var spawns = rand.ItemTake(Generator.SpawnPoints, Generator.SpawnPoints.Count);

		var enemies = new List<Rigidbody>();
		for (var i = 0; i < testEnemies; i++) {
			var spawnIndex = i % spawns.Count;
			var enemy = Instantiate(EnemyPrefab2, spawns[spawnIndex].transform.position, Quaternion.identity);
			enemy.gameObject.SetActive(true);
			enemies.Add(enemy);
		}

		var path = new NavMeshPath();
		// On each fixed update for 10 s, pushes every rigidbody toward the next corner of its
		// navmesh path to this object.
		yield return CoroutineUtils.DurationFixedUpdate(10f, t => {
			foreach (var enemy in enemies) {
				// The path needs at least two corners, because corners[1] is read below.
				if (NavMesh.CalculatePath(enemy.transform.position, transform.position, NavMesh.AllAreas, path) && path.corners.Length > 1) {
					var direction = path.corners[1] - path.corners[0];
					enemy.AddForce(direction.normalized * 20);
				}
			}

			return false;
		});

		yield return new WaitForSeconds(10f);

		foreach (var enemy in enemies) {
			if (enemy != null) {
				Destroy(enemy.gameObject);
			}
		}
	}
}
