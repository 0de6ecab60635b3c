/*
 * Checks game rules that need no scene: Messenger dispatch for each argument count, LevelInfo
 * lookups, counts and errors, and NaturalComparer ordering. Levels builds a LevelInfo with three
 * levels over two chapters, and each LevelInfo test calls Init on it itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreRulesTests : GameTest
{
    [Fact]
    public void Messenger_with_none_one_and_two_arguments()
    {
        var log = new List<string>();
        Callback a = () => log.Add("a");
        Callback<int> b = i => log.Add("b" + i);
        Callback<int, string> c = (i, s) => log.Add("c" + i + s);
        // One event name used with three argument counts keeps separate listeners: each Invoke
        // reaches only the listener with the matching arguments.
        Messenger.AddListener("t", a);
        Messenger<int>.AddListener("t", b);
        Messenger<int, string>.AddListener("t", c);

        Messenger.Invoke("t");
        Messenger<int>.Invoke("t", 1);
        Messenger<int, string>.Invoke("t", 2, "x");
        Assert.Equal(new[] { "a", "b1", "c2x" }, log);

        // After removal no listener fires, and invoking a name that never had a listener doesn't
        // throw, so the log stays at 3 entries.
        Messenger.RemoveListener("t", a);
        Messenger<int>.RemoveListener("t", b);
        Messenger<int, string>.RemoveListener("t", c);
        Messenger.Invoke("t");
        Messenger<int>.Invoke("t", 1);
        Messenger<int, string>.Invoke("t", 2, "x");
        Messenger.Invoke("never added");
        Assert.Equal(3, log.Count);
    }

    static LevelInfo Levels()
    {
        var info = ScriptableObject.CreateInstance<LevelInfo>();
        info.LevelInfos.Add(new LevelInfo.LevelData { Name = "1-1", Chapter = 1, Level = 1 });
        info.LevelInfos.Add(new LevelInfo.LevelData { Name = "1-2", Chapter = 1, Level = 2 });
        info.LevelInfos.Add(new LevelInfo.LevelData { Name = "2-1", Chapter = 2, Level = 1 });
        return info;
    }

    [Fact]
    public void LevelInfo_lookups_and_their_errors()
    {
        var info = Levels();
        info.Init();
        int ch, lvl;
        info.GetSceneParams("1-2", out ch, out lvl);
        Assert.Equal(1, ch);
        Assert.Equal(2, lvl);
        Assert.Equal("2-1", info.GetSceneName(2, 1));
        Assert.True(info.SceneExists("1-1"));
        Assert.False(info.SceneExists("9-9"));
        // 2-1, the final entry, is the last level, and 1-2 is not.
        Assert.True(info.IsLastLevel("2-1"));
        Assert.False(info.IsLastLevel("1-2"));
        Assert.Equal(2, info.TotalChapters);
        // Unknown names and unknown chapter and level pairs throw UnityException, and an unknown
        // chapter in LevelsAt throws KeyNotFoundException.
        Assert.Throws<UnityException>(() => info.GetSceneParams("9-9", out ch));
        Assert.Throws<UnityException>(() => info.GetSceneName(3, 1));
        Assert.Throws<KeyNotFoundException>(() => info.LevelsAt(5));
    }

    [Fact]
    public void LevelInfo_counts_stay_the_same_when_a_second_menu_runs_Init()
    {
        var info = Levels();
        // A second Init adds nothing to the counts: chapter 1 still has 2 levels and chapter 2 has
        // 1.
        info.Init();
        info.Init();
        Assert.Equal(2, info.LevelsAt(1));
        Assert.Equal(1, info.LevelsAt(2));
    }

    [Fact]
    public void NaturalComparer_orders_numbers_by_value()
    {
        var names = new List<string> { "lvl10", "lvl2", "lvl1", "Track 10b", "Track 9b" };
        using (var cmp = new NaturalComparer())
            names.Sort(cmp);
        // Digit runs compare by value, so lvl2 comes before lvl10 and Track 9b before Track 10b,
        // while lvl names come before Track names.
        Assert.Equal(new[] { "lvl1", "lvl2", "lvl10", "Track 9b", "Track 10b" }, names);
    }
}
