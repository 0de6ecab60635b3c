/*
 * Tests the daily lottery panel against a local GameServerHost whose clock the tests control
 * through _now, so a server day can pass without real waiting. Prefab registers a Lot template
 * with a child model under its own name, and Open builds the panel wired to those templates. Pump
 * waits until a condition on the panel holds. The first test plays a full round and then moves
 * _now forward to check the lock. The second stops the server to reach the timeout, and the third
 * checks the draw rules of GetRandom.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class LotteryTests : GameTest
{
    readonly GameServerHost _server = new GameServerHost();
    /// <summary>
    /// The server's current time; tests move it forward with AddHours.
    /// </summary>
    DateTime _now = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
    BralatraLotery _lottery;
    UIPanel _last;

    public LotteryTests()
    {
        // The server reads the clock through this lambda, so every later change to _now takes
        // effect at once.
        _server.Clock = () => _now;
        _server.Start();
        // Points the game's server client at this local host.
        Server.Url = _server.Url;
    }

    public override void Dispose()
    {
        _server.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Registered as a resource under its name, "lot" plus the type; min and max are the lot's
    /// chance range.
    /// </summary>
    static Lot Prefab(Bonus.BonusType type, float min, float max)
    {
        Lot lot = null;
        Host.Build(() =>
        {
            var go = new GameObject("lot" + type);
            // The child model is what the last test checks: copies of an empty lot lose it, and
            // other lots keep it.
            new GameObject("model").transform.parent = go.transform;
            lot = go.AddComponent<Lot>();
            lot.BoosterType = type; lot.ChanceMin = min; lot.ChanceMax = max;
            Host.RegisterResource(go.name, go);
        });
        return lot;
    }

    void Open(params Lot[] lots)
    {
        Host.Build(() =>
        {
            var go = new GameObject("Lotery");
            var l = _lottery = go.AddComponent<BralatraLotery>();
            l.ThisPanel = go.AddComponent<UIPanel>();
            l.LastPanel = _last = new GameObject("Menu").AddComponent<UIPanel>();
            l.Wait = Child<UIWidget>(go, "Wait");
            l.Error = Child<UIWidget>(go, "Error");
            l.Later = Child<UIWidget>(go, "Later");
            l.Lots = Child<Transform>(go, "Lots").gameObject;
            for (int i = 0; i < 3; i++)
                l.Cases[i] = Child<Transform>(Child<Transform>(Child<Transform>(go, "Case").gameObject, "Pivot").gameObject, "Lid");
            // Three case colliders, which the panel enables once a choice can be made.
            l.Colliders = Enumerable.Range(0, 3).Select(i => Child<BoxCollider>(go, "Col")).ToArray<Collider>();
            l.ColliderBack = Child<BoxCollider>(go, "Back");
            l.Lot = lots;
        });
    }

    [Fact]
    public void Choosing_a_case_grants_its_lots_and_locks_for_a_server_day()
    {
        Open(Prefab(Bonus.BonusType.FreezeTime, 0, 100));
        // Ready means the first case collider is enabled and the wait widget is hidden.
        Assert.True(Pump(() => _lottery.Colliders[0].enabled && _lottery.Wait.alpha == 0f));
        Assert.True(_lottery.Lots.activeSelf);

        // With timeScale at 0, the opening of the case must still finish, and a Close sent during
        // it leaves the panel open.
        Time.timeScale = 0f;
        _lottery.SendMessage("Chose2");
        _lottery.SendMessage("Close");
        Assert.True(_lottery.gameObject.activeSelf);
        Assert.True(Host.RunUntil(() => _lottery.ColliderBack.enabled, 10f));
        Host.Run(2f);

        // Reloads the store to read the granted bonus: a single FreezeTime lot with chance 0 to
        // 100 gives exactly 1.
        SafeNS.Load();
        Assert.Equal(1, new SafeNS(BralatraGameManager.AppName).Get<int>("FreezeTime"));
        Assert.Equal(3, _lottery.GetComponentsInChildren<Lot>().Length);
        // The lock is still in force 23 hours later by server time.
        Assert.False(TimeActivator.IsTimeExpired("lotery", _now.AddHours(23)));
        _lottery.SendMessage("Close");
        Assert.False(_lottery.gameObject.activeSelf);
        Assert.True(_last.gameObject.activeSelf);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception:"));

        // At +23 h the Later widget shows and no lots are made; at +25 h the panel is ready again
        // with Later hidden.
        _now = _now.AddHours(23);
        _lottery.gameObject.SetActive(true);
        Assert.True(Pump(() => _lottery.Later.alpha == 1f));
        Assert.False(_lottery.Lots.activeSelf);
        Assert.Empty(_lottery.GetComponentsInChildren<Lot>());

        _lottery.gameObject.SetActive(false);
        _now = _now.AddHours(2);
        _lottery.gameObject.SetActive(true);
        Assert.True(Pump(() => _lottery.Colliders[0].enabled && _lottery.Wait.alpha == 0f));
        Assert.Equal(0f, _lottery.Later.alpha);
    }

    [Fact]
    public void No_answer_in_five_seconds_shows_the_error()
    {
        // With the server disposed, the request gets no answer, and the error must appear only
        // after at least 5 s of real time, with no case selectable.
        _server.Dispose();
        Open(Prefab(Bonus.BonusType.FreezeTime, 0, 100));

        Assert.True(Pump(() => _lottery.Error.alpha == 1f));
        Assert.True(Time.realtimeSinceStartup >= 5f);
        Assert.DoesNotContain(_lottery.Colliders, c => c.enabled);
    }

    [Fact]
    public void GetRandom_draws_by_chance_with_at_most_one_empty_lot()
    {
        var speed = Prefab(Bonus.BonusType.SpeedUp, 0, 40);
        var empty = Prefab(Bonus.BonusType.None, 40, 100);
        var path = Prefab(Bonus.BonusType.ShowPath, 0, 100);
        Open(speed, empty, path);

        // Forty draws with SpeedUp 0–40, None 40–100 and ShowPath 0–100: ShowPath is in every
        // draw, SpeedUp and None never appear together, exactly one draw holds None, and every
        // draw before it has two lots.
        var draws = Enumerable.Range(0, 40).Select(_ => _lottery.GetRandom()).ToList();
        Assert.All(draws, d => Assert.Contains(path, d));
        Assert.DoesNotContain(draws, d => d.Contains(speed) && d.Contains(empty));
        Assert.Equal(1, draws.Count(d => d.Contains(empty)));
        Assert.All(draws.TakeWhile(d => !d.Contains(empty)), d => Assert.Equal(2, d.Length));

        // Within one frame, copies of the empty lot lose their model child, while SpeedUp copies
        // keep theirs.
        var model = ((GameObject) UnityEngine.Object.Instantiate(empty.gameObject)).transform;
        var kept = ((GameObject) UnityEngine.Object.Instantiate(speed.gameObject)).transform;
        Host.Frame();
        Assert.Equal(0, model.childCount);
        Assert.Equal(1, kept.childCount);
    }
}
