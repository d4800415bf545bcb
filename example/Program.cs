// The start: builds the game scene on the engine stand-in, runs the frame loop, does what a player
// does and prints what the game logs.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int seed = args.Length > 0 && int.TryParse(args[0], out int s) ? s : 1;
        Console.WriteLine($"Starting with seed {seed}");
        GameScene scene = GameScene.Build();
        scene.GameManager.Seed = seed;
        Host.Run(1f);

        Console.WriteLine($"Music volume read at start: {scene.Settings.MusicVolume.Value}");
        // As the audio settings slider does.
        scene.Settings.MusicVolume.Value = scene.Settings.MusicVolume.Value == 0.5f ? 0.8f : 0.5f;
        Host.Run(2f);

        AudioStart.Run(scene, seed);
        PlayerStart.Run(scene, seed);
        LevelsStart.Run(scene, seed);
        SpellsStart.Run(scene, seed);
        BlessingsStart.Run(scene, seed);
        EnemiesStart.Run(scene, seed);
        VisualsStart.Run(scene, seed);
        RunStart.Run(scene, seed);
        LeaderboardsStart.Run(scene, seed);
        DebugStart.Run(scene, seed);
        BossesStart.Run(scene, seed);
        // Loads the game scene afresh and reloads it: keep it last.
        MenusStart.Run(scene, seed);
        Host.Quit();
        Console.WriteLine($"Quit after {Time.frameCount} frames");
        return Host.Exceptions.Count == 0 ? 0 : 1;
    }
}
