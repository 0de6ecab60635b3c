using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from an empty engine and its own PlayerPrefs folder, as a fresh install would.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string PrefsDir;

    protected GameTest()
    {
        Host.Reset();
        PrefsDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(PrefsDir);
        PlayerPrefs.Folder = PrefsDir;
        PlayerPrefs.Reload();
        SafeNS.BaseKey = BralatraGameManager.AppName;
        SafeNS.Load();
        Safe2.BaseKey = BralatraGameManager.AppName;
        Safe2.Load();
    }

    /// <summary>What a restart of the program does to the saves: memory is gone, the file stays.</summary>
    protected static void Restart()
    {
        PlayerPrefs.Reload();
        SafeNS.Load();
        Safe2.Load();
    }

    public virtual void Dispose()
    {
        Host.Reset();
        try { Directory.Delete(PrefsDir, true); } catch (IOException) { }
    }
}
