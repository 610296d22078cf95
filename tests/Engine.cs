using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts every test from a clean host: nothing loaded, fresh data folders, the Player's scenes registered.
public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Host.Reset();
        Host.EchoLog = false;
        Directory.CreateDirectory(DataDir);
        Host.SetDataFolders(DataDir, DataDir);
        Host.SetScreen(1280, 720);
        Player.Scenes.Register();
    }

    public void Dispose()
    {
        Host.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
