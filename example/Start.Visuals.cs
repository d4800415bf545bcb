// The visuals from the start: a legged walker walks beside the player and stops (its IK feet step in turn, its
// body wobbles, its antenna trails, its shadow is bound for the shadow effect), the decor runs a second (parallax,
// bobbing, spinning, billboards, a lagging banner, a stretched tree, the water surface), the legacy enemy's head
// turns to the player it found, the runes ease to the combat colour, and a burst of deaths and hits is spread
// over frames.
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

public static class VisualsStart
{
    static string Rgb(Color c) => $"({c.r:0.00}, {c.g:0.00}, {c.b:0.00})";

    static float Angle(Transform t, Vector3 toward) => Vector3.Angle(t.forward, toward - t.position);

    public static void Run(GameScene scene, int seed)
    {
        Player player = scene.Player;
        Vector3 home = player.transform.position;
        Walk(scene, home + Vector3.back * 3f);
        Decor(scene, home + Vector3.forward * 3f);
        Head(scene, player);
        Effects(scene);
    }

    static void Walk(GameScene scene, Vector3 at)
    {
        GameObject walker = Object.Instantiate(scene.WalkerPrefab, at, Quaternion.identity);
        IKLeg[] legs = walker.GetComponentsInChildren<IKLeg>();
        Transform body = walker.GetComponentInChildren<WobbleWalk>().transform;
        Transform antenna = walker.GetComponentInChildren<DampedChain>().transform;
        Transform tip = antenna.GetComponent<DampedChain>().Transforms[2];
        Host.Run(0.5f);
        int[] steps = new int[2];
        bool[] was = new bool[2];
        bool together = false;
        float wobble = 0f, trail = 0f;
        for (float t = 0f; t < 2f; t += 1f / 60f)
        {
            walker.transform.position += Vector3.right * 3f / 60f;
            Host.Frame();
            for (int i = 0; i < 2; i++)
            {
                if (legs[i].IsMoving && !was[i]) steps[i]++;
                was[i] = legs[i].IsMoving;
            }
            together |= legs.All(l => l.IsMoving && l.MoveProgress <= 0.5f);
            wobble = Mathf.Max(wobble, Mathf.Abs(body.localScale.x - 1f));
            trail = Mathf.Max(trail, antenna.position.x - tip.position.x);
        }
        Host.Run(1f);
        float feet = legs.Max(l => Vector3.Distance(l.IKTarget.position, l.DesiredPosition.position));
        Debug.Log($"[visuals] IKLeg: walking 6 units the legs stepped {steps[0]} and {steps[1]} times, the two never both in the first half of a step: {!together}; stopped, feet {feet:0.00} from their rest points");
        Debug.Log($"[visuals] WobbleWalk: body sprite width swung up to {wobble:0.00} from 1 while walking");
        Debug.Log($"[visuals] DampedChain: antenna tip trailed up to {trail:0.00} behind its base, {antenna.position.x - tip.position.x:0.00} a second after stopping");

        VisualEffect shadows = scene.GroundShadowManager.VisualEffect;
        var map = (Texture2D)shadows.GetTexture((ExposedProperty)"AttributeMap");
        int count = shadows.GetInt((ExposedProperty)"ItemCount");
        string packed = string.Join(" ", Enumerable.Range(0, count).Select(i => { Color c = map.GetPixel(i, 0); return $"({c.r:0.0}, {c.g:0.0}, {c.b:0.0})"; }));
        Debug.Log($"[visuals] GroundShadowManager: {count} shadows bound, AttributeMap positions {packed} (walker at {walker.transform.position}, player at {scene.Player.transform.position})");
        Object.Destroy(walker);
        Host.Frame();
    }

    static void Decor(GameScene scene, Vector3 at)
    {
        GameObject decor = Object.Instantiate(scene.DecorPrefab, at, Quaternion.identity);
        Transform Part(string name) => decor.GetComponentsInChildren<Transform>().First(t => t.name == name);
        Transform coin = Part("Coin"), wisp = Part("Wisp"), banner = Part("Banner");
        Transform camera = Camera.main.transform;
        float OffTheRay() => Vector3.Angle(banner.position - camera.position, banner.forward);
        float low = float.MaxValue, high = float.MinValue, wispLow = float.MaxValue, wispHigh = float.MinValue;
        Host.Frame();
        float coinStart = coin.localRotation.eulerAngles.y;
        for (float t = 0f; t < 1f; t += 1f / 60f)
        {
            Host.Frame();
            low = Mathf.Min(low, coin.localPosition.y);
            high = Mathf.Max(high, coin.localPosition.y);
            wispLow = Mathf.Min(wispLow, wisp.localPosition.y);
            wispHigh = Mathf.Max(wispHigh, wisp.localPosition.y);
        }
        Transform backdrop = Part("Backdrop");
        string layers = string.Join(", ", Enumerable.Range(0, backdrop.childCount).Select(i => backdrop.GetChild(i).localPosition.y.ToString("0.00")));
        Debug.Log($"[visuals] SimpleParallax: backdrop layers raised to y {layers}");
        Debug.Log($"[visuals] SinousMovement: coin bobbed between y {low:0.00} and {high:0.00} about 0.5");
        Debug.Log($"[visuals] RotateOverTime: coin turned {(coin.localRotation.eulerAngles.y - coinStart + 360f) % 360f:0} degrees in a second");
        Debug.Log($"[visuals] LocalSinusMovement: wisp hovered between y {wispLow:0.00} and {wispHigh:0.00} about 1.0");
        Debug.Log($"[visuals] CameraFacing: billboard {Vector3.Angle(Part("Billboard").forward, camera.forward):0} degrees off the camera's view, banner {OffTheRay():0} degrees off the view ray");

        decor.transform.position += Vector3.right * 6f;
        Host.Frame();
        float lag = OffTheRay();
        Host.Run(1f);
        Debug.Log($"[visuals] MemoryDamper: moved 6 units aside the banner lagged {lag:0} degrees behind facing away from the camera, {OffTheRay():0} a second later");
        Transform tree = Part("Tree");
        Debug.Log($"[visuals] CameraStretchSprite: tree seen {(float)System.Math.Asin((camera.position - tree.position).normalized.y) * Mathf.Rad2Deg:0} degrees from above is {tree.localScale.y:0.00} tall instead of 1");
        Debug.Log($"[visuals] FluidSurface: pool water placed at y {Part("Pool Water").position.y:0.0}, set at 0.5 above the decor");
        Object.Destroy(decor);
        Host.Frame();
    }

    static void Head(GameScene scene, Player player)
    {
        Vector3 at = EnemiesStart.GroundNear(player.transform.position, 6f);
        // Placed looking sideways, across the player.
        Enemy legacy = Object.Instantiate(scene.LegacyEnemy, at, Quaternion.LookRotation(Vector3.Cross(player.transform.position - at, Vector3.up)));
        Transform head = legacy.InterpolatedLookAt.transform;
        Host.RunUntil(() => legacy.Target != null, 2f);
        float first = Angle(head, player.transform.position);
        Host.Frame();
        float next = Angle(head, player.transform.position);
        Host.Run(1f);
        Debug.Log($"[visuals] InterpolatedLookAt: legacy enemy found the player {first:0} degrees off its head, {next:0} the next frame, {Angle(head, player.transform.position):0} a second later");
        Object.Destroy(legacy.gameObject);
        Host.Frame();
    }

    static void Effects(GameScene scene)
    {
        EffectsManager effects = scene.EffectsManager;
        Material runes = effects.RunePathMaterials[0];
        effects.SetRuneColor(ColorUtils.Cyan);
        Host.Run(2f);
        // As EncounterLevel does when a fight starts.
        effects.SetRuneColor(ColorUtils.Pink);
        Host.Frame();
        Color next = runes.color;
        Host.Run(1f);
        Debug.Log($"[visuals] rune colour: cyan {Rgb(ColorUtils.Cyan)} -> {Rgb(next)} the frame the fight starts -> {Rgb(runes.color)} a second later (pink {Rgb(ColorUtils.Pink)})");

        VisualEffect deaths = effects.EnemyDeathEffect, hits = effects.ProjectileHits;
        int hitsBefore = hits.EventCount("Hit");
        for (int i = 0; i < 5; i++) effects.SpawnEnemyDeath(new Vector3(i, 0f, 0f));
        for (int i = 0; i < 30; i++) effects.ProjectileHit(Vector3.zero, Vector3.forward, Vector3.forward, Color.white);
        string perFrame = string.Join(" ", Enumerable.Range(0, 6).Select(_ =>
        {
            int d = deaths.EventCount("Spawn");
            Host.Frame();
            return deaths.EventCount("Spawn") - d;
        }));
        Host.Run(0.5f);
        Debug.Log($"[visuals] EffectsManager: 5 deaths in one frame shown {perFrame} over the next frames (last at x {deaths.LastEventAttribute.GetVector3("position").x}); 30 hits in one frame sent {hits.EventCount("Hit") - hitsBefore}, the rest dropped after a quarter second");
    }
}
