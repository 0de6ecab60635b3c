using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
    /// A program start: no objects, no listeners, and the statics of the game, its plugins' stand-ins and the
    /// device settings it writes as they were when the tests were loaded (collections as copies).
    /// </summary>
    public static void Launch()
    {
        Host.Reset();
        foreach (var f in _atLaunch)
            f.Key.SetValue(null, Copy(f.Value));
        PlayGameServices.StandInResetAchievements();
    }

    static Dictionary<FieldInfo, object> _atLaunch;

    static object Copy(object v) { return v is Array a ? a.Clone() : v is ICollection ? Activator.CreateInstance(v.GetType(), v) : v; }

    [ModuleInitializer]
    internal static void RecordLaunch()
    {
        const BindingFlags statics = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
        _atLaunch = typeof(BralatraGameManager).Assembly.GetTypes().Concat(typeof(PlayGameServices).Assembly.GetTypes())
            .Concat(new[] { typeof(AudioListener), typeof(QualitySettings), typeof(Screen), typeof(Input) })
            .Where(t => !t.ContainsGenericParameters).SelectMany(t => t.GetFields(statics))
            .Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => Copy(f.GetValue(null)));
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
