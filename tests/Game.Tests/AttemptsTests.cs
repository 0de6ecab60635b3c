using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// A fresh install (the game's default save) in a loaded level, with the panels object a level keeps.
public abstract class LevelTest : GameTest
{
    protected BralatraSwithPanelOnLoad Panels;

    protected LevelTest()
    {
        ((IDictionary)typeof(Messenger).GetField("eventTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        BralatraSwithPanelOnLoad.Instance = null;
        BralatraGameManager.IsRunner = false;
        BralatraMovingStarted.MovingStarted = nGuiComics.ComicsRunning = NguiLoading.StillLoading = Tutorials.IsRunning = false;
        nGuiProgressbar.FreezeTime = BralatraGameManager.SpeedUpTime = 0;
        UnbiasedTime.Offset = TimeSpan.Zero;
        EtceteraAndroid.Notifications.Clear();
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
    }

    public override void Dispose()
    {
        var errors = Host.Log.Where(l => l.Contains("Exception:")).ToList();
        base.Dispose();
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    protected void Load(string level)
    {
        if (Panels != null) UnityEngine.Object.DestroyImmediate(Panels.gameObject);
        Host.Scenes[level] = () => { };
        Application.LoadLevel(level);
        Host.Frame();
        Host.Build(() =>
        {
            Panels = Make<BralatraSwithPanelOnLoad>("Panels");
            Panels.LevelInfo = ScriptableObject.CreateInstance<LevelInfo>();
            foreach (var n in new[] { "1-3", "1-6", "2-1", "r2-2" })
                Panels.LevelInfo.LevelInfos.Add(new LevelInfo.LevelData { Name = n, Chapter = n[n.Length - 3] - '0', Level = n[n.Length - 1] - '0' });
            Panels.MusicMenu = Make<AudioSource>("Menu", Panels);
            Panels.MusicGame = Make<AudioSource>("Game", Panels);
            Panels.MusicWin = Make<AudioSource>("Win", Panels);
            Panels.Bormotanie = Make<AudioSource>("Mumble", Panels);
        });
    }

    protected static T Make<T>(string name, Component parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.SetActive(active);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    protected static void Store<T>(string key, T value)
    {
        Safe2.SetSingle(BralatraGameManager.AppName, key, value);
    }

    protected static T Saved<T>(string key)
    {
        Restart();
        T v;
        Safe2.GetSingle(BralatraGameManager.AppName, key, out v);
        return v;
    }

    protected static void Click(Component c)
    {
        c.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }
}

public class AttemptsTests : LevelTest
{
    static DateTime[] Queue()
    {
        return Saved<string>("attempts_list").Split('_', StringSplitOptions.RemoveEmptyEntries).Select(s => DateTime.FromBinary(long.Parse(s))).ToArray();
    }

    UILabel Counter()
    {
        UILabel label = null;
        Host.Build(() => { label = Make<nGuiAttempt>("Attempts").StarsCount = Make<UILabel>("Count"); });
        Host.Frame();
        return label;
    }

    [Fact]
    public void Used_attempt_counts_down_and_comes_back_with_UpdtMap()
    {
        Load("2-1");
        nGuiAttempt.AttemptUsed();
        nGuiAttempt.AttemptUsed();
        UnbiasedTime.Offset = TimeSpan.FromMinutes(2.5);
        var label = Counter();
        Assert.Equal("8\r\n7:29", label.text);

        int maps = 0;
        Messenger.AddListener("UpdtMap", () => maps++);
        UnbiasedTime.Offset = TimeSpan.FromMinutes(10) + TimeSpan.FromSeconds(1);
        Host.Frame();
        Host.Frame();
        Assert.Equal("9\r\n9:58", label.text);
        Assert.Equal(1, maps);
        Assert.Equal(9, Saved<int>("attempts"));
        Assert.Single(Queue());
    }

    [Fact]
    public void Restores_chain_from_unbiased_now_and_stop_at_ten()
    {
        Load("2-1");
        UnbiasedTime.Offset = TimeSpan.FromHours(1);
        for (int i = 0; i < 3; i++) nGuiAttempt.AttemptUsed();
        var q = Queue();
        Assert.InRange((q[0] - DateTime.Now).TotalMinutes, 69.9, 70);
        Assert.Equal(new[] { 10.0, 10.0 }, q.Skip(1).Select((t, i) => (t - q[i]).TotalMinutes));

        nGuiAttempt.AttemptAdd(2);
        var label = Counter();
        int maps = 0;
        Messenger.AddListener("UpdtMap", () => maps++);
        UnbiasedTime.Offset = TimeSpan.FromHours(2);
        Host.Run(0.5f);
        Assert.Equal("10", label.text);
        Assert.Equal(1, maps);
        Assert.Equal(10, Saved<int>("attempts"));
        Assert.Empty(Queue());
    }

    [Fact]
    public void Free_levels_skip_check_menu_and_none_left()
    {
        Load("1-3");
        nGuiAttempt.AttemptUsed();
        Assert.Equal(10, Saved<int>("attempts"));
        nGuiAttempt.AttemptUsed(true);
        Load("1-6");
        nGuiAttempt.AttemptUsed();
        Load("3dMenu");
        nGuiAttempt.AttemptUsed();
        Assert.Equal(7, Saved<int>("attempts"));
        Assert.Equal(3, Queue().Length);

        Store("attempts", 0);
        Assert.False(nGuiAttempt.AttemptsAvailable());
        nGuiAttempt.AttemptUsed();
        Assert.Equal(0, Saved<int>("attempts"));
        Assert.Equal(3, Queue().Length);
    }

    [Fact]
    public void AttemptAdd_with_and_without_limit()
    {
        Load("2-1");
        nGuiAttempt.AttemptUsed();
        var label = Counter();
        nGuiAttempt.AttemptAdd(3, true);
        Host.Frame();
        Assert.Equal("12", label.text);
        Assert.Empty(Queue());
        nGuiAttempt.AttemptAdd(1, true);
        Assert.Equal(12, Saved<int>("attempts"));
        nGuiAttempt.AttemptAdd(1);
        Assert.Equal(13, Saved<int>("attempts"));
        Assert.True(nGuiAttempt.AttemptsAvailable());
    }

    [Fact]
    public void Last_attempt_schedules_one_notification_for_when_all_are_back()
    {
        Load("2-1");
        Store("attempts", 2);
        nGuiAttempt.AttemptUsed();
        Assert.Empty(EtceteraAndroid.Notifications);
        nGuiAttempt.AttemptUsed();
        Assert.InRange((Assert.Single(EtceteraAndroid.Notifications).FireTime - DateTime.Now).TotalMinutes, 19.9, 20);
        Store("attempts", 1);
        nGuiAttempt.AttemptUsed();
        Assert.InRange((Assert.Single(EtceteraAndroid.Notifications).FireTime - DateTime.Now).TotalMinutes, 29.9, 30);

        nGuiAttempt.SetWeekNotification();
        nGuiAttempt.SetWeekNotification();
        nGuiAttempt.SetLoteryNotification();
        nGuiAttempt.SetLoteryNotification();
        var days = EtceteraAndroid.Notifications.Skip(1).Select(n => Math.Round((n.FireTime - DateTime.Now).TotalDays, 2));
        Assert.Equal(new[] { 7.0, 1.0 }, days);
    }
}
