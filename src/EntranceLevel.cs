/*
 * Plays a non-combat entrance level. It shows the level's props, generates the terrain with the
 * hand-crafted layout's CustomGeneration, and sets the camera angle, rune colour and music. It
 * then respawns the player and waits for an exit to be chosen before unspawning, fading out and
 * hiding the props again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EntranceLevel : Level
{
    [Header("Prefabs")]
    public ShopItemInteractible ShopItemInteractiblePrefab;
    public SacrificeInteractible SacrificeInteractiblePrefab;
    public RewardInteractible RewardInteractiblePrefab;

    [Header("Music")]
    public AudioClip Music;

    public override IEnumerator Play(LevelOption options, LevelOption[] nextLevelOptions, Action<LevelOption> selectOption)
    {
        var random = new XRandom(Seed);
        var runManager = Singleton<RunManager>.Instance;
        var player = runManager.Player;
        var layout = GetComponent<HandCraftedLevelLayout>();

        // PrePlay and PostPlay bracket the level, so its Props are visible only while it is being
        // played.
        PrePlay();

        Section.LevelGenerator.Size = LevelSize;
        Section.LevelGenerator.MaxRaises = MaxRaises;
        // MaxRaises is passed unchanged here, together with the layout's CustomGeneration.
        Section.LevelGenerator.Generate(Seed, layout.CustomGeneration);

        Singleton<CameraFollow>.Instance.DesiredCameraAngle = 40;
        Singleton<EffectsManager>.Instance.SetRuneColor(ColorUtils.Cyan);
        StartCoroutine(Singleton<MusicPlayer>.Instance.Crossfade(Music, 2f));

        Singleton<GameManager>.Instance.CleanUp();
        StartCoroutine(Singleton<CameraFade>.Instance.FadeIn(0.75f));

        yield return player.Respawn(player.transform.position);

        yield return SelectNextLevel(nextLevelOptions, selectOption);

        yield return player.Unspawn();
        yield return Singleton<CameraFade>.Instance.FadeOut(0.75f);

        PostPlay();
    }
}
