using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine stand-in is one world: each test starts from an empty one, with its own working
/// folder for the files the platform writes.
/// </summary>
public abstract class WorldTest : IDisposable
{
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    protected readonly string WorkDirectory = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected WorldTest()
    {
        Host.EchoLog = false;
        Host.Reset();
        Directory.CreateDirectory(WorkDirectory);
        Directory.SetCurrentDirectory(WorkDirectory);
    }

    public void Dispose()
    {
        Host.Reset();
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(WorkDirectory, true);
    }
}
