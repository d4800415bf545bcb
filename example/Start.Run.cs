// A run from the start with the seed the user passes: the entrance level, walking into an exit, the
// shop (refused for want of gold, the sacrifice altar, a purchase, a reroll), an encounter's waves
// cleared, a reward taken from its pedestal, and the score. It loads the game scene afresh.
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public static class RunStart
{
    static void Interact(Player player, Interactible target)
    {
        player.transform.position = target.transform.position + Vector3.back;
        Host.Run(0.2f);
        MenusStart.Press(Key.E);
        Host.Run(0.5f);
    }

    public static void WalkInto(Player player, ExitInteractible exit)
    {
        player.transform.position = exit.ExitTrigger.transform.position;
        Host.Run(0.2f);
    }

    public static ExitInteractible Exit(GameScene scene, System.Func<LevelOption, bool> leadsTo) =>
        scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().First(e => e.Option != null && leadsTo(e.Option));

    /// <summary>Kills every enemy as the player's first spell would, until the encounter is cleared.</summary>
    public static void Clear(GameScene scene, EncounterLevel encounter)
    {
        Player player = scene.Player;
        Host.RunUntil(() =>
        {
            foreach (BaseEnemy enemy in scene.EnemyManager.Enemies.ToArray().Where(e => e.gameObject.activeSelf && e.Health.IsAlive))
            {
                HitBox hitBox = enemy.GetComponent<HitBox>();
                hitBox.DoDamage(new DamageInfo { Delta = -enemy.Health.Max, Source = player.Spells.Spells[0], HitBox = hitBox });
            }
            return encounter.Cleared;
        }, 120f);
    }

    public static GameScene Begin(int seed)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        Host.Frame();
        GameScene scene = GameScene.Current;
        scene.Title.gameObject.SetActive(false);
        bool intro = scene.Settings.ShowIntro.Value;
        scene.Settings.ShowIntro.Value = false;
        scene.GameManager.StartCoroutine(scene.RunManager.StartRun(seed, scene.Difficulties[1]));
        Host.RunUntil(() => scene.Player.CanAct, 15f);
        scene.Settings.ShowIntro.Value = intro;
        return scene;
    }

    public static void Run(GameScene scene, int seed)
    {
        scene = Begin(seed);
        RunManager run = scene.RunManager;
        Player player = scene.Player;
        Debug.Log($"[run] seed {seed}: {run.CurrentLevel.Name} ({run.CurrentLevel.GetType().Name}), exits to {string.Join(" and ", scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().Select(e => e.Option?.Level?.GetType().Name))}");

        WalkInto(player, Exit(scene, o => o.Level is ShopLevel));
        Host.RunUntil(() => run.CurrentLevel is ShopLevel && player.CanAct, 15f);
        ShopItemInteractible[] pedestals = Object.FindObjectsOfType<ShopItemInteractible>();
        Debug.Log($"[run] the shop offers {string.Join(", ", pedestals.Select(p => $"{p.GetComponentInChildren<SpriteRenderer>().sprite != null} at ${p.CurrentCost}"))}; gold {player.Currency.Amount}");
        Debug.Log($"[run] buying with no gold: {pedestals[0].CanInteract(player.Interact)}");
        float maxHealth = player.Health.Max;
        Interact(player, Object.FindObjectOfType<SacrificeInteractible>());
        Debug.Log($"[run] sacrifice: max health {maxHealth} -> {player.Health.Max}, gold {player.Currency.Amount}");
        int gold = player.Currency.Amount;
        int cost = pedestals[0].CurrentCost;
        Interact(player, pedestals[0]);
        Debug.Log($"[run] bought the first item for ${cost}: gold {gold} -> {player.Currency.Amount}; blessings {player.Blessings.Count}, spells {player.Spells.Spells.Count(s => s != null)}");
        Interact(player, Object.FindObjectOfType<RerollInteractible>());
        Debug.Log($"[run] reroll for ${player.Stats.RerollCost}: gold {player.Currency.Amount}, the shop now offers {string.Join(", ", pedestals.Where(p => p != null).Select(p => "$" + p.CurrentCost))}");

        ExitInteractible toEncounter = Exit(scene, o => o.Level is EncounterLevel);
        string rewards = string.Join(", ", toEncounter.Option.Rewards.Select(r => r.name));
        WalkInto(player, toEncounter);
        Host.RunUntil(() => run.CurrentLevel is EncounterLevel && scene.EnemyManager.Enemies.Count > 0, 20f);
        var encounter = (EncounterLevel)run.CurrentLevel;
        Debug.Log($"[run] {encounter.Name}: {encounter.Waves.Count} waves of {string.Join(", ", encounter.Waves.Select(w => w.Groups.Sum(g => g.EnemySpawnData.Count) + " enemies"))}");
        int score = run.Score.Amount;
        Clear(scene, encounter);
        Debug.Log($"[run] the encounter is cleared: score {score} -> {run.Score.Amount}");
        Host.Run(2f);
        RewardInteractible reward = Object.FindObjectsOfType<RewardInteractible>().First();
        int blessings = player.Blessings.Count;
        Interact(player, reward);
        Debug.Log($"[run] took the reward on its pedestal ({rewards}): blessings {blessings} -> {player.Blessings.Count}, spells {string.Join(", ", player.Spells.Spells.Where(s => s != null).Select(s => s.name))}, health {player.Health.Amount}/{player.Health.Max}, gold {player.Currency.Amount}");
        WalkInto(player, scene.LevelGenerator.GetComponentsInChildren<ExitInteractible>().First(e => e.Option != null));
        Host.RunUntil(() => run.CurrentLevel != encounter && player.CanAct, 20f);
        Debug.Log($"[run] next level: {run.CurrentLevel.Name} ({run.CurrentLevel.GetType().Name}); score {run.Score.Amount}");
    }
}
