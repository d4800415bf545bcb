/*
 * Checks that settings survive a simulated restart. A change is written to Data/Settings only
 * after about a second has passed. A change made just before a reset is lost. Quitting writes a
 * pending change right away.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests : WorldTest
{
    [Fact]
    public void AChangedSettingIsSavedAfterASecondAndReadBackAtTheNextStart()
    {
        GameScene scene = GameScene.Build();
        Host.Run(0.5f);
        scene.Settings.MusicVolume.Value = 0.25f;
        Host.Run(0.5f);
        Assert.False(File.Exists("Data/Settings"));
        Host.Run(0.6f);
        Assert.Contains("\"MusicVolume\"", File.ReadAllText("Data/Settings"));

        // No time passes before the reset, so this DebugMode change is never written and reads
        // back false.
        scene.Settings.DebugMode.Value = true;
        Host.Reset();
        scene = GameScene.Build();
        Assert.Equal(0.25f, scene.Settings.MusicVolume.Value);
        Assert.False(scene.Settings.DebugMode.Value);
    }

    [Fact]
    public void QuittingFlushesAPendingWrite()
    {
        GameScene scene = GameScene.Build();
        Host.Run(0.1f);
        scene.Settings.ScreenShake.Value = 0.3f;
        Application.Quit();
        Assert.Contains("Shutting down", string.Join("\n", Host.Log));
        Host.Reset();
        scene = GameScene.Build();
        Assert.Equal(0.3f, scene.Settings.ScreenShake.Value);
    }
}
