/*
 * Tests the attempt counter: using attempts, the saved queue of refill times, the counter label,
 * free levels, and the notifications for refills. LevelTest starts each test from the default
 * save. It loads a level by switching to an empty scene and building a panels object that knows
 * four levels. It also offers helpers to fill widget fields, create objects, and write saved
 * values and read them back. Assertions measure times against DateTime.Now, while
 * UnbiasedTime.Offset shifts the time the attempt code sees.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// A fresh install (the game's default save) in a loaded level, with the panels object a level keeps.
public abstract class LevelTest : GameTest
{
    /// <summary>
    /// Set by Load and destroyed by the next Load, so a test holds at most one panels object.
    /// </summary>
    protected BralatraSwithPanelOnLoad Panels;

    protected LevelTest()
    {
        Input.acceleration = new Vector3(0f, 0f, -1f);
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
    }

    /// <summary>
    /// Exception lines are gathered before base.Dispose and asserted after it, so teardown still
    /// runs when the assertion fails.
    /// </summary>
    public override void Dispose()
    {
        var errors = string.Join("\n", Host.Log.Where(l => l.Contains("Exception:")));
        base.Dispose();
        Assert.Equal("", errors);
    }

    protected void Load(string level)
    {
        if (Panels != null) UnityEngine.Object.DestroyImmediate(Panels.gameObject);
        // The scene itself builds nothing; the panels object and its LevelInfo are created after
        // one frame in the loaded level.
        Host.Scenes[level] = () => { };
        Application.LoadLevel(level);
        Host.Frame();
        Host.Build(() =>
        {
            Panels = Fill(Make<BralatraSwithPanelOnLoad>("Panels"));
            Panels.LevelInfo = ScriptableObject.CreateInstance<LevelInfo>();
            // Names must end in digit, dash, digit: the third-last character gives the chapter and
            // the last gives the level, so "r2-2" is chapter 2, level 2 and "1-6" is chapter 1,
            // level 6.
            foreach (var n in new[] { "1-3", "1-6", "2-1", "r2-2" })
                Panels.LevelInfo.LevelInfos.Add(new LevelInfo.LevelData { Name = n, Chapter = n[n.Length - 3] - '0', Level = n[n.Length - 1] - '0' });
        });
    }

    // Gives each unset widget, sound or object field its own child, as the scene's objects would be.
    protected static T Fill<T>(T c) where T : Component
    {
        // Only public fields still holding null are filled, so fields already set and value-type
        // fields are left alone.
        foreach (var f in c.GetType().GetFields().Where(f => f.GetValue(c) == null))
        {
            // GameObject fields get a UISprite object, and any other type that is neither
            // AudioSource nor a UIWidget is skipped.
            var t = f.FieldType == typeof(GameObject) ? typeof(UISprite) : f.FieldType;
            if (t != typeof(AudioSource) && !typeof(UIWidget).IsAssignableFrom(t)) continue;
            var x = Make<Transform>(f.Name, c).gameObject.AddComponent(t);
            // Sprites also get a BoxCollider, which Look and Click rely on; a GameObject field
            // named Button becomes a child Button with a UISprite and a collider.
            if (t == typeof(UISprite)) x.gameObject.AddComponent<BoxCollider>();
            f.SetValue(c, f.FieldType == typeof(GameObject) ? x.gameObject : x);
        }
        return c;
    }

    protected static T Make<T>(string name, Component parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.SetActive(active);
        // An existing component is reused, so Make<Transform> returns the object's own transform
        // instead of adding another.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Writes go under the game's AppName, the same place Saved reads from.
    /// </summary>
    protected static void Store<T>(string key, T value) { Safe2.SetSingle(BralatraGameManager.AppName, key, value); }

    protected static T Saved<T>(string key)
    {
        // Restarts before every read, so each Saved call in a test is also a restart.
        Restart();
        T v;
        Safe2.GetSingle(BralatraGameManager.AppName, key, out v);
        return v;
    }

    // A button's look: its alpha, and whether it takes clicks.
    protected static string Look(Component b) { return b.GetComponent<UIWidget>().alpha + " " + b.GetComponent<Collider>().enabled; }

    /// <summary>
    /// DontRequireReceiver keeps a click on an object with no OnClick handler from raising an
    /// error.
    /// </summary>
    protected static void Click(Component c) { c.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
}

public class AttemptsTests : LevelTest
{
    /// <summary>
    /// Counts UpdtMap messages sent after Counter registers its listener.
    /// </summary>
    int _maps;

    static DateTime[] Queue()
    {
        // Entries are DateTime.ToBinary values joined by underscores; empty entries are dropped,
        // so an empty string gives no times.
        return Saved<string>("attempts_list").Split('_', StringSplitOptions.RemoveEmptyEntries).Select(s => DateTime.FromBinary(long.Parse(s))).ToArray();
    }

    static int Minutes(ScheduledNotification n) { return (int)Math.Round((n.FireTime - DateTime.Now).TotalMinutes); }

    /// <summary>
    /// Builds the attempts widget, with Fill supplying its StarsCount label, then starts counting
    /// UpdtMap and runs one frame before returning the label.
    /// </summary>
    UILabel Counter()
    {
        UILabel label = null;
        Host.Build(() => label = Fill(Make<nGuiAttempt>("Attempts")).StarsCount);
        Messenger.AddListener("UpdtMap", () => _maps++);
        Host.Frame();
        return label;
    }

    [Fact]
    public void Used_attempts_count_down_come_back_with_UpdtMap_and_stop_at_ten()
    {
        Load("2-1");
        // With the clock an hour ahead, three uses queue returns at 70, 80 and 90 minutes from
        // real now: 10 minutes after the shifted time, then 10 apart.
        UnbiasedTime.Offset = TimeSpan.FromHours(1);
        for (int i = 0; i < 3; i++) nGuiAttempt.AttemptUsed();
        var q = Queue();
        Assert.InRange((q[0] - DateTime.Now).TotalMinutes, 69.9, 70);
        Assert.Equal(new[] { 10.0, 10.0 }, q.Skip(1).Select((t, i) => (t - q[i]).TotalMinutes));
        // At 62.5 minutes the first return is 7.5 minutes away, so the label is expected to read 7
        // attempts and 7:29.
        UnbiasedTime.Offset = TimeSpan.FromMinutes(62.5);
        var label = Counter();
        Assert.Equal("7\r\n7:29", label.text);

        // At 4201 s, one second past the first return, the count is expected at 8 with 9:58 to the
        // next, one UpdtMap sent and two entries left.
        UnbiasedTime.Offset = TimeSpan.FromSeconds(4201);
        Host.Run(0.05f);
        Assert.Equal("8\r\n9:58 1 8 2", label.text + " " + _maps + " " + Saved<int>("attempts") + " " + Queue().Length);

        // One more attempt plus two hours makes every return due, so the label is just 10, with no
        // timer line, and the queue is empty.
        nGuiAttempt.AttemptAdd(1);
        UnbiasedTime.Offset = TimeSpan.FromHours(2);
        Host.Run(0.5f);
        Assert.Equal("10 2 0", label.text + " " + _maps + " " + Queue().Length);
        // An add with true stays at 10, while a plain add of 3 goes past it to 13.
        nGuiAttempt.AttemptAdd(1, true);
        Assert.Equal(10, Saved<int>("attempts"));
        nGuiAttempt.AttemptAdd(3);
        Assert.Equal(13, Saved<int>("attempts"));
    }

    [Fact]
    public void Free_levels_skip_check_menu_and_none_left()
    {
        // 1-3 is expected to be free: a plain use there keeps 10, while the use with true still
        // counts.
        Load("1-3");
        nGuiAttempt.AttemptUsed();
        Assert.Equal(10, Saved<int>("attempts"));
        nGuiAttempt.AttemptUsed(true);
        Load("1-6");
        nGuiAttempt.AttemptUsed();
        // Uses on 1-6 and the menu count too, so three counted uses leave 7.
        Load("3dMenu");
        nGuiAttempt.AttemptUsed();
        Assert.True(Saved<int>("attempts") == 7 && nGuiAttempt.AttemptsAvailable());

        // At zero no attempt is available, and another use changes neither the count nor the three
        // queued returns.
        Store("attempts", 0);
        Assert.False(nGuiAttempt.AttemptsAvailable());
        nGuiAttempt.AttemptUsed();
        Assert.Equal("0 3", Saved<int>("attempts") + " " + Queue().Length);
    }

    [Fact]
    public void Last_attempt_schedules_one_notification_for_when_all_are_back()
    {
        Load("2-1");
        // With 2 left, the first use schedules nothing and the last schedules one notification 20
        // minutes out, two returns of 10.
        Store("attempts", 2);
        nGuiAttempt.AttemptUsed();
        Assert.Empty(EtceteraAndroid.Notifications);
        nGuiAttempt.AttemptUsed();
        Assert.Equal(20, Minutes(Assert.Single(EtceteraAndroid.Notifications)));
        // Setting 1 and using it adds a third queued return, and the single notification moves to
        // 30 minutes.
        Store("attempts", 1);
        nGuiAttempt.AttemptUsed();
        Assert.Equal(30, Minutes(Assert.Single(EtceteraAndroid.Notifications)));

        // Two calls of each still add just one week notification at 7 × 1440 minutes and one
        // SetLoteryNotification notification at 1440.
        for (int i = 0; i < 2; i++)
        {
            nGuiAttempt.SetWeekNotification();
            nGuiAttempt.SetLoteryNotification();
        }
        Assert.Equal(new[] { 30, 7 * 1440, 1440 }, EtceteraAndroid.Notifications.Select(Minutes));
    }
}
