using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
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
        Launch();
        PrefsDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(PrefsDir);
        PlayerPrefs.Folder = PrefsDir;
        PlayerPrefs.Reload();
        SafeNS.BaseKey = BralatraGameManager.AppName;
        SafeNS.Load();
        Safe2.BaseKey = BralatraGameManager.AppName;
        Safe2.Load();
    }

    /// <summary>
    /// A program start: no objects, no listeners, and the game's statics as at launch. Static references to
    /// objects of an earlier run are stale once the engine is reset, so they are cleared.
    /// </summary>
    public static void Launch()
    {
        Host.Reset();
        const BindingFlags statics = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        ((IDictionary)typeof(Messenger).GetField("eventTable", statics).GetValue(null)).Clear();
        foreach (var t in typeof(BralatraGameManager).Assembly.GetTypes())
            if (!t.ContainsGenericParameters)
                foreach (var f in t.GetFields(statics))
                    if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral)
                        f.SetValue(null, null);
        BralatraSwithPanelOnLoad.TargetChapter = -1;
        BralatraSwithPanelOnLoad.UnclockNextChapter = false;
        NguiLoading.StillLoading = NguiLoading.IsRetry = false;
        NguiLoading.LevelName = null;
        nGuiComics.ComicsRunning = Tutorials.IsRunning = BralatraGameManager.IsRunner = BralatraGameManager.IsFinished = false;
        BralatraMovingStarted.MovingStarted = false;
        nGuiProgressbar.FreezeTime = BralatraGameManager.SpeedUpTime = 0;
        nGuiJoystick.Input = Vector2.zero;
        typeof(BralatraFacebook).GetProperty("LoggedIn").SetValue(null, false);
        BralatraFacebook.FacebookStatus = 0;
    }

    /// <summary>Runs frames in real time until done (or 15 s pass): what waiting on real HTTP takes.</summary>
    protected static bool Pump(Func<bool> done)
    {
        for (var w = Stopwatch.StartNew(); !done() && w.ElapsedMilliseconds < 15000; Thread.Sleep(5))
            Host.Frame();
        return done();
    }

    /// <summary>A named child of parent holding a T, as a scene's hierarchy would.</summary>
    protected static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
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
