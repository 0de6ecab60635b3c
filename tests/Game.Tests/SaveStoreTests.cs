/*
 * Save-layer tests. SafeNS values survive Save and Restart under every Get overload, and the
 * PlayerPrefs string is shifted JSON. Missing keys report done false. Safe2 and its single-value
 * helpers persist, Safe stays in memory, and CloudClear and first-launch defaults are checked.
 */
using System;
using UnityEngine;
using Xunit;

public class SaveStoreTests : GameTest
{
    [Fact]
    public void SafeNS_values_survive_a_restart_through_every_reader()
    {
        // Three types are saved: an int, a double and a bool.
        var ns = new SafeNS(BralatraGameManager.AppName);
        ns.Set("attempts", 7);
        ns.Set("lvl_1-2_hs", 812.5);
        ns.Set("music", true);
        SafeNS.Save();

        Restart();

        bool done;
        // After Restart, the int reads back through the generic, flag-returning and non-generic
        // readers, and also converts to double 7.0.
        Assert.Equal(7, ns.Get<int>("attempts"));
        Assert.Equal(7, ns.Get<int>("attempts", out done));
        Assert.True(done);
        Assert.Equal(7.0, ns.Get<double>("attempts", out done));
        Assert.Equal(7, ns.Get("attempts", out done));
        Assert.Equal(812.5, ns.Get<double>("lvl_1-2_hs", out done));
        Assert.True(ns.Get<bool>("music"));
    }

    [Fact]
    public void The_stored_save_is_shifted_json_not_plain_json()
    {
        var ns = new SafeNS(BralatraGameManager.AppName);
        ns.Set("attempts", 3);
        SafeNS.Save();

        // The save lives under the AppName key. Since "attempts" must not appear in the stored
        // text, only shifting it back by Safe2.CaesarKey yields JSON.
        var stored = PlayerPrefs.GetString(BralatraGameManager.AppName);
        Assert.DoesNotContain("attempts", stored);
        var json = stored.Caesar(-Safe2.CaesarKey);
        Assert.StartsWith("{", json);
        Assert.Contains("\"attempts\"", json);
    }

    [Fact]
    public void A_missing_key_reports_not_done()
    {
        var ns = new SafeNS(BralatraGameManager.AppName);
        bool done;
        // Each reader of a missing key returns the default and sets done to false.
        Assert.Equal(0, ns.Get<int>("nothing", out done));
        Assert.False(done);
        Assert.Equal(0, ns.Get("nothing", out done));
        Assert.False(done);
        Safe2.Get<double>("nothing", out done);
        Assert.False(done);
        Safe.Get<int>("nothing", out done);
        Assert.False(done);
    }

    [Fact]
    public void Safe2_and_its_single_helpers_read_back_after_a_restart()
    {
        // IsSaved turns true only after Save. SetSingle stores one value under AppName by itself,
        // and GetSingle reads it back after Restart.
        Safe2.Set("inputMode", 1);
        Safe2.Set("ratio", 0.25);
        Assert.False(Safe2.IsSaved);
        Safe2.Save();
        Assert.True(Safe2.IsSaved);
        Safe2.SetSingle(BralatraGameManager.AppName, "sound", false);

        Restart();

        bool done;
        Assert.Equal(1, Safe2.Get<int>("inputMode", out done));
        Assert.Equal(0.25, Safe2.Get<double>("ratio", out done));
        bool sound;
        Assert.True(Safe2.GetSingle(BralatraGameManager.AppName, "sound", out sound));
        Assert.False(sound);
    }

    [Fact]
    public void Safe_keeps_values_in_memory_only()
    {
        // Safe returns the value without any PlayerPrefs key "SleepWalkers" being created.
        Safe.Set("x", 5);
        bool done;
        Assert.Equal(5, Safe.Get<int>("x", out done));
        Assert.Equal(5, Safe.Get("x", out done));
        Assert.False(PlayerPrefs.HasKey("SleepWalkers"));
    }

    [Fact]
    public void CloudClear_empties_the_store_and_applies_the_defaults()
    {
        var ns = new SafeNS(BralatraGameManager.AppName);
        ns.Set("lvl_1-1_hs", 500);
        ns.Set("attempts", 2);
        SafeNS.Save();

        // After CloudClear and Restart, the high score is gone and attempts is back at the default
        // of 10.
        SafeNS.CloudClear();
        Restart();

        bool done;
        ns.Get<double>("lvl_1-1_hs", out done);
        Assert.False(done);
        Assert.Equal(10, ns.Get<int>("attempts"));
    }

    [Fact]
    public void First_launch_defaults()
    {
        // The defaults are 10 attempts, three of each of the three boosters, notify, input mode 1,
        // and music and sound on. Ticket and None are not stored.
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
        Restart();

        var ns = new SafeNS(BralatraGameManager.AppName);
        bool done;
        Assert.Equal(10, ns.Get<int>("attempts"));
        Assert.True(ns.Get<bool>("_notify"));
        Assert.Equal(1, ns.Get<int>("inputMode"));
        Assert.True(ns.Get<bool>("music"));
        Assert.True(ns.Get<bool>("sound"));
        Assert.Equal(3, ns.Get<int>(Bonus.BonusType.FreezeTime.ToString()));
        Assert.Equal(3, ns.Get<int>(Bonus.BonusType.SpeedUp.ToString()));
        Assert.Equal(3, ns.Get<int>(Bonus.BonusType.ShowPath.ToString()));
        ns.Get<int>(Bonus.BonusType.Ticket.ToString(), out done);
        Assert.False(done);
        ns.Get<int>(Bonus.BonusType.None.ToString(), out done);
        Assert.False(done);
    }
}
