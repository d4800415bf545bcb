// The player's part of the run from the start: spawn in as a level does, walk with W, aim with the
// mouse, get hurt by a trap (and not again while invulnerable), fall into a pit, bleed, pick up coins
// and a heart, then die.
using UnityEngine;
using UnityEngine.InputSystem;

public static class PlayerStart
{
    static DamageTrigger Trap(string name, float amount, DamageType type)
    {
        GameObject go = GameScene.Object(name);
        go.AddComponent<SphereCollider>().isTrigger = true;
        DamageTrigger trap = go.AddComponent<DamageTrigger>();
        trap.Amount = amount;
        trap.DamageType = type;
        go.transform.position = Vector3.down * 100f;
        go.SetActive(true);
        return trap;
    }

    static void Step(Transform trap, Player player)
    {
        trap.position = player.transform.position + Vector3.up;
        Host.Run(0.1f);
        trap.position = Vector3.down * 100f;
        Host.Run(0.1f);
    }

    public static void Run(GameScene scene, int seed)
    {
        Player player = scene.Player;
        scene.RunManager.Difficulty.Activate();
        player.StartCoroutine(player.Respawn(Vector3.zero));
        Host.Run(2.5f);
        Debug.Log($"[start] player spawned: state {player.State}, health {player.Health.Amount}/{player.Health.Max}, can act {player.CanAct}");

        Keyboard.current.HostPress(Key.W);
        Host.Run(1f);
        Keyboard.current.HostRelease(Key.W);
        Host.Run(0.5f);
        Debug.Log($"[start] after holding W for 1 s the player stands at {player.transform.position}");

        Gamepad pad = Gamepad.HostConnect();
        pad.leftStick.HostSet(new Vector2(-1f, 0f));
        Host.Run(0.5f);
        pad.leftStick.HostSet(Vector2.zero);
        Host.Run(0.3f);
        Debug.Log($"[start] gamepad stick left for 0.5 s: the player stands at {player.transform.position}, input mode {Singleton<InputManager>.Instance.InputMode}");
        Mouse.current.leftButton.HostPress();
        Host.Run(0.1f);
        Mouse.current.leftButton.HostRelease();
        Mouse.current.HostMove(new Vector2(Screen.width * 0.9f, Screen.height * 0.5f));
        Host.Run(0.2f);
        Debug.Log($"[start] mouse at the right edge: aim direction {player.Aim.AimDirection}");

        Transform spikes = Trap("Spikes", 10f, DamageType.Physical).transform;
        Step(spikes, player);
        float afterHit = player.Health.Amount;
        Step(spikes, player);
        Debug.Log($"[start] spikes hit: health {afterHit}; stepping on them again while invulnerable: health {player.Health.Amount}");

        Host.Run(1.5f);
        Vector3 safe = player.transform.position;
        player.transform.position = new Vector3(35f, 0f, safe.z);
        Step(Trap("Pit", 5f, DamageType.Pit).transform, player);
        Debug.Log($"[start] walked off the floor at x=35 into a pit: back at {player.transform.position}, health {player.Health.Amount}");

        Host.Run(1.5f);
        new BleedStatusEffect { Duration = 2.2f, Interval = 1.1f, Damage = 3f }.Apply(player);
        float beforeBleed = player.Health.Amount;
        Host.Run(3f);
        Debug.Log($"[start] bleeding: health {beforeBleed} -> {player.Health.Amount}, effects left {player.StatusEffects.Count}");

        Singleton<PickupManager>.Instance.SpawnCurrency(200, player.transform.position + Vector3.right * 2f);
        scene.PickupManager.HealthPickupPool.Spawn(player.transform.position + Vector3.left * 2f, Quaternion.identity);
        Host.Run(3f);
        Debug.Log($"[start] picked up coins and a heart: currency {player.Currency.Amount}, health {player.Health.Amount}");

        Step(Trap("Crusher", 999f, DamageType.Physical).transform, player);
        Debug.Log($"[start] crushed: alive {player.Health.IsAlive}, player active {player.gameObject.activeSelf}");
    }
}
