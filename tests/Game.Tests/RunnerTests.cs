/*
 * Runner tests build levels with RunnerLevel (aliased R), load them through R.Play, advance Host
 * time, and check cells, players, the monster and scores. Every test starts from R.Fresh, and
 * Dispose calls Fresh again. Cells are read from r.Cells in row-major order through the helper C.
 * Y, Burnt and NoExceptions shorten the checks that repeat across tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using R = RunnerLevel;

// Runner levels (built by RunnerLevel.cs): segments, track, rows, the run, bears and finish.
public class RunnerTests : GameTest
{
    public RunnerTests()
    {
        R.Fresh();
    }

    public override void Dispose()
    {
        R.Fresh();
        base.Dispose();
    }

    /// <summary>
    /// The level has a 5-row start (rows 0 to 4), one 2-row middle segment with chance 100, and a
    /// 2-row finish.
    /// </summary>
    static SleepRunner Plain(System.Action<SleepRunner> set, params (int, float, MovableGroup)[] players)
    {
        return R.Play(R.Rows(0, 4), new[] { R.Rows(0, 1) }, new[] { 100f }, R.Rows(0, 1), set, players);
    }

    /// <summary>
    /// Row-major lookup: with three lanes, C(r, 2, 1) reads Cells[2 + 1 * 3] = Cells[5].
    /// </summary>
    static BralatraCell C(SleepRunner r, int x, int y) { return r.Cells[x + y * r.Width]; }

    static float Y(SleepRunner r, int x, int y) { return C(r, x, y).transform.position.y; }

    /// <summary>
    /// Burnt reads the player's Animator "Burn" flag, which the tests expect to be set on the
    /// player that is caught or falls.
    /// </summary>
    static bool Burnt(Transform player) { return player.GetComponent<Animator>().GetBool("Burn"); }

    static void NoExceptions() { Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception")); }

    [Fact]
    public void Segments_save_then_load_gives_the_same_cells_shifted_paired_and_linked()
    {
        // The level r only provides a runner to load into. The seg edited below is loaded
        // separately, starting at row 20.
        var r = Plain(null, (1, 1f, MovableGroup.Green));
        var seg = R.Edit(() =>
        {
            R.Put<SpecialTeleport>(R.Cell(0, 0), t => t.Group = MovableGroup.Red);
            R.Put<SpecialTeleport>(R.Cell(2, 0), t => t.Group = MovableGroup.Red);
            var button = R.Put<SpecialButton>(R.Cell(1, 0), b => { b.Lock = SpecialButton.LockType.TimeOut; b.Timeout = 2f; });
            R.Put<SpecialFan>(R.Cell(0, 1), f => { f.Radius = 2f; f.Angle = 45f; f.NoWind = true; });
            R.Cell(1, 1);
            R.Put<SpecialTrack>(R.Cell(2, 1), t => t.PlayOnAwake = false);
            R.Put<SpecialFinishRunner>(R.Cell(0, 2));
            var pulsed = R.Cell(1, 2, 180);
            R.Put<SpecialPulse>(pulsed, p => { p.InitPhase = 1.5f; p.PulsePeriod = 4f; });
            button.Target = R.Interior(pulsed, "Barrier", new Vector3(0f, 0f, 0.25f)).GetComponent<InteractiveBarier>();
            R.Put<MovablePlayer>(R.Cell(2, 2), m => m.Group = MovableGroup.Green);
        });
        // The saved data must begin with the config header, and loading it from row 20 must return
        // 2.
        Assert.StartsWith("{\"config\":16}", seg.Data);
        Assert.Equal(2, RunnerHelper.Load(seg, 20, Object.Instantiate));

        // The two Red teleports must point at each other. Reversing the pair must equal each one's
        // private _otherSide; (BindingFlags)36 is Instance (4) combined with NonPublic (32).
        var tp = new[] { 2, 0 }.Select(x => C(r, x, 20).Special).ToArray();
        Assert.Equal(tp, tp.Reverse().Select(t => typeof(SpecialTeleport).GetField("_otherSide", (System.Reflection.BindingFlags)36).GetValue(t)));
        var button2 = (SpecialButton)C(r, 1, 20).Special;
        // The pulsed cell (1, 2) lands at row 22. The loaded button's Target must be the barrier
        // under that loaded cell, not the one in the editor.
        var barrier = C(r, 1, 22).transform.FindChild("Interior");
        Assert.Equal((SpecialButton.LockType.TimeOut, 2f), (button2.Lock, button2.Timeout));
        Assert.Same(barrier.GetComponent<InteractiveBarier>(), button2.Target);
        Assert.Equal(("Barrier", 180, new Vector3(0f, 0f, 0.25f)), (C(r, 1, 22).Obstacle, C(r, 1, 22).Rotation, barrier.localPosition));
        var fan = (SpecialFan)C(r, 0, 21).Special;
        var pulse = (SpecialPulse)C(r, 1, 22).Special;
        Assert.Equal((2f, 45f, true, 1.5f, 4f), (fan.Radius, fan.Angle, fan.NoWind, pulse.InitPhase, pulse.PulsePeriod));
        Assert.False(((SpecialTrack)C(r, 2, 21).Special).PlayOnAwake);
        Assert.IsType<SpecialFinishRunner>(C(r, 0, 22).Special);
        Assert.Equal(MovableGroup.Green, C(r, 2, 22).GetComponentsInChildren<MovablePlayer>(true)[0].Group);
        // All nine loaded cells sit at their Coords and start inactive, waiting to rise.
        Assert.All(Enumerable.Range(0, 9).Select(i => C(r, i % 3, 20 + i / 3)), c => Assert.True(c.transform.position == c.Coords * 1f && !c.gameObject.activeSelf));
    }

    [Fact]
    public void Track_is_start_then_segments_by_chance_never_twice_in_a_row_then_finish()
    {
        // The start is rows 0 to 3 (12 cells), with three sofas and four score adders in lane 0.
        var start = R.Rows(0, 3, () =>
        {
            R.Interior(R.At(0, 1), "Sofa", Vector3.zero);
            R.At(1, 3).Rotation = R.At(2, 1).Rotation = 90;
            R.Interior(R.At(1, 3), "Sofa", Vector3.zero);
            R.Interior(R.At(2, 1), "Sofa", Vector3.zero);
            for (int y = 0; y < 4; y++)
                R.Put<SpecialScoreAdder>(R.At(0, y));
        });
        // Rotation marks which segment fills a row: a is two cells at 90, b is three cells at 180.
        // The third segment has chance 0, so no row may carry its rotation of 0.
        var a = R.Edit(() => { R.Cell(0, 0, 90); R.Cell(0, 1, 90); });
        var b = R.Edit(() => { R.Cell(0, 0, 180); R.Cell(0, 1, 180); R.Cell(0, 2, 180); });
        var finish = R.Rows(0, 1, () => R.Put<SpecialFinishRunner>(R.At(1, 1)));
        var r = R.Play(start, new[] { a, b, R.Rows(0, 0) }, new[] { 50f, 50f, 0f }, finish, s => s.TotalHeight = 30, (1, 1f, MovableGroup.Green));
        // Each row must differ in rotation from the previous one. prev / 90 + 1 gives the length
        // of that segment, 2 for a and 3 for b, and advances both row and cells. For example, a at
        // row 4 moves to row 6 with 14 cells.
        int row = 4, prev = 0, cells = 12;
        for (; row < 30; row += prev / 90 + 1, cells += prev / 90 + 1)
        {
            Assert.Contains(C(r, 0, row).Rotation, new[] { 90, 180 }.Except(new[] { prev }));
            prev = C(r, 0, row).Rotation;
        }
        // The finish's special at (1, 1) lands at row + 1, and its six cells bring the count to
        // cells + 6.
        Assert.IsType<SpecialFinishRunner>(C(r, 1, row + 1).Special);
        Assert.Equal((row + 6, cells + 6), (r.TotalHeight, r.Cells.Count));
        // Big interiors carry the cell they reach into (along their rotation), not past the lanes.
        Assert.Same(C(r, 0, 1).transform, C(r, 0, 2).transform.parent);
        Assert.True(C(r, 0, 2).IsAttached && C(r, 0, 1).HasAttachement && C(r, 2, 3).IsAttached);
        Assert.Equal(new Vector2(1f, 0f), C(r, 1, 3).AttachementOffset);
        Assert.False(C(r, 2, 1).HasAttachement || C(r, 0, 2).HasAttachement);
        // Of the four score adders, the test expects three enabled.
        Assert.Equal(3, BralatraRoot.Instance.GetComponentsInChildren<ScoreAdder>(true).Count(s => s.Enabled()));
        NoExceptions();

        R.Fresh();
        // With b at chance 0, only a can follow a. The test expects the log line "After 10 rounds"
        // and a placed again at row 6, right after a at row 4.
        r = R.Play(start, new[] { a, b }, new[] { 100f, 0f }, finish, null, (1, 1f, MovableGroup.Green));
        Assert.Equal(90, C(r, 0, 6).Rotation);
        Assert.Contains(Host.Log, l => l.Contains("After 10 rounds"));
    }

    [Fact]
    public void Rows_rise_one_a_frame_ahead_of_the_leader_and_far_behind_go_back_to_the_pool()
    {
        // The 15-row start is followed by the sofa segment. Its sofa at (1, 5) ends up at (1, 20),
        // reaching into (1, 21).
        var sofa = R.Rows(0, 14, () => R.Interior(R.At(1, 5), "Sofa", Vector3.zero));
        var r = R.Play(R.Rows(0, 14), new[] { sofa }, new[] { 100f }, R.Rows(0, 1), s => { s.PlayerSpeed = 2f; s.TotalHeight = 20; }, (1, 1f, MovableGroup.Green));
        Assert.Equal(39, Object.FindObjectsOfType<PoolDespawn>().Length);
        // At load, row 12 already stands at y 0 while row 13 is still hidden.
        Assert.True(C(r, 2, 12).gameObject.activeSelf && Y(r, 2, 12) == 0f && !C(r, 0, 13).gameObject.activeSelf);
        var first = Object.FindObjectsOfType<PoolDespawn>().First(p => p.Cell == C(r, 1, 0));

        // Row 13 appears from below -4 while row 14 stays hidden, and it settles at y 0 within 1.5
        // s.
        Assert.True(Host.RunUntil(() => C(r, 0, 13).gameObject.activeSelf, 5f));
        Assert.True(Y(r, 2, 13) < -4f && !C(r, 0, 14).gameObject.activeSelf);
        Host.Run(1.5f);
        Assert.Equal(0f, Y(r, 2, 13));

        // The cell a big interior reaches into rises with it.
        Assert.True(Host.RunUntil(() => C(r, 1, 20).gameObject.activeSelf, 10f));
        // The reached-into cell is active through its parent and shares that parent's height while
        // lane 0 of its row is still hidden.
        Assert.True(C(r, 1, 21).gameObject.activeInHierarchy && !C(r, 0, 21).gameObject.activeSelf);
        Assert.True(Y(r, 1, 21) < 0f && Y(r, 1, 21) == Y(r, 1, 20));
        Host.Run(1.5f);
        Assert.Equal(new Vector3(1f, 0f, 21f), C(r, 1, 21).transform.position);

        // Once the player passes z 27, rows 0 and 14 are gone and row 22 is up. The tile first
        // under (1, 0) must now serve a cell past row 13.
        Assert.True(Host.RunUntil(() => r.PlayerPos > 27f, 20f));
        Assert.False(C(r, 1, 14).gameObject.activeSelf || C(r, 0, 0).gameObject.activeSelf);
        Assert.True(C(r, 1, 22).gameObject.activeSelf);
        Assert.True(first.Cell.Coords.Y > 13 && first.gameObject.activeSelf);
        NoExceptions();
    }

    [Fact]
    public void Run_forward_and_sideways_after_the_intro_the_main_camera_takes_over()
    {
        // begun records the RunnerBegin message. The joystick pushes right for the whole test.
        bool begun = false;
        var r = Plain(s => s.MosterSpeed = 0.5f, (1, 1f, MovableGroup.Green));
        Messenger.AddListener("RunnerBegin", () => begun = true);
        var player = r.Players[0];
        var pause = Object.FindObjectOfType<UIRoot>().transform.GetChild(0).FindChild("[P] Game").GetChild(0).gameObject;
        nGuiJoystick.Input = new Vector2(1f, 0f);
        Host.Run(2.9f);
        // At 2.9 s the intro is still running: x is still 1, z reads 3.3 after rounding to one
        // decimal, the back camera is on and pause is hidden.
        Assert.Equal((1f, 3.3f), (player.position.x, Mathf.Round(player.position.z * 10f) / 10f));
        Assert.False(begun || r.MainCamera.gameObject.activeSelf || pause.activeSelf || !r.BackCamera.gameObject.activeSelf);
        // By 3.1 s the run has begun, the main camera is on and the pause button is shown.
        Host.Run(0.2f);
        Assert.True(begun && r.MainCamera.gameObject.activeSelf && pause.activeSelf && !r.BackCamera.gameObject.activeSelf);
        Host.Run(1f);
        // One second of sideways input must put x between 2 and 2.4. The main camera z must follow
        // PlayerPos, and the monster z must follow EnemyPos, about 0.5 * Time.time.
        Assert.InRange(player.position.x, 2f, 2.4f);
        Assert.Equal((r.PlayerPos, r.EnemyPos), (r.MainCamera.transform.position.z, r.Monster.position.z));
        Assert.Equal(0.5f * Time.time, r.EnemyPos, 1);
        NoExceptions();
    }

    [Fact]
    public void Monster_eases_to_the_rearmost_lane_and_catches_it_within_08_behind_and_1_aside()
    {
        // The Blue player at z 1.5 is rearmost, so it is the one caught. The catch happens when
        // EnemyPos + 0.8 is within 0.1 of its z, and the monster turns angry.
        var r = Plain(s => s.MosterSpeed = 2f, (1, 3f, MovableGroup.Green), (1, 1.5f, MovableGroup.Blue));
        Assert.True(Host.RunUntil(() => BralatraGameManager.IsGameOver, 2f));
        Assert.InRange(r.EnemyPos + 0.8f - r.Players[1].position.z, 0f, 0.1f);
        Assert.True(Burnt(r.Players[1]) && !Burnt(r.Players[0]));
        Assert.True(r.Monster.GetChild(0).GetComponent<Animator>().GetBool("angry"));

        R.Fresh();
        // With the rearmost player in lane 2, the monster must move past x 1 to catch it.
        r = Plain(s => s.MosterSpeed = 2f, (0, 3f, MovableGroup.Green), (2, 1.5f, MovableGroup.Blue));
        Assert.True(Host.RunUntil(() => BralatraGameManager.IsGameOver, 3f));
        Assert.True(Burnt(r.Players[1]) && r.Monster.position.x > 1f);
    }

    [Fact]
    public void Caught_with_no_attempts_left_opens_the_donate_panel_and_the_menu_of_the_chapter_is_next()
    {
        // Zero attempts are saved before play, so being caught opens Donate. The next load is
        // 3dMenu at chapter 1, and the panel instance is cleared.
        new SafeNS(BralatraGameManager.AppName).Set("attempts", 0);
        SafeNS.Save();
        Plain(s => s.MosterSpeed = 2f, (1, 1.5f, MovableGroup.Green));
        var donate = BralatraSwithPanelOnLoad.Instance.Donate;
        Assert.True(Host.RunUntil(() => donate.gameObject.activeSelf, 8f));
        Assert.Equal(("3dMenu", 1), (NguiLoading.LevelName, BralatraSwithPanelOnLoad.TargetChapter));
        Assert.Null(BralatraSwithPanelOnLoad.Instance);
    }

    [Fact]
    public void Empty_cells_rise_with_a_floor_tile_whose_renderer_is_hidden()
    {
        // Cell (1, 14) gets the "_Empty_" floor. When row 14 rises, its tiles in x order must show
        // renderers on, off, on.
        var r = R.Play(R.Rows(0, 14, () => R.At(1, 14).PrefabFloor = "_Empty_"), new[] { R.Rows(0, 1) }, new[] { 100f }, R.Rows(0, 1),
            s => s.PlayerSpeed = 2f, (1, 1f, MovableGroup.Green));
        Assert.True(Host.RunUntil(() => C(r, 1, 14).gameObject.activeSelf, 10f));
        var tiles = Object.FindObjectsOfType<PoolDespawn>().Where(p => p.Cell.Coords.Y == 14).OrderBy(p => p.Cell.Coords.X);
        Assert.Equal(new[] { true, false, true }, tiles.Select(p => p.renderer.enabled));
        NoExceptions();
    }

    [Fact]
    public void Fall_with_no_ground_under_the_player_ends_the_game()
    {
        // Eight rows of 24 cells, skipping i = 16, leave a hole at (1, 5) in the player's lane.
        var holed = R.Edit(() =>
        {
            for (int i = 0; i < 24; i++)
                if (i != 16)
                    R.Cell(i % 3, i / 3);
        });
        var player = R.Play(holed, new[] { R.Rows(0, 1) }, new[] { 100f }, R.Rows(0, 1), null, (1, 1f, MovableGroup.Green)).Players[0];
        // No fall after 3 s, but within the next 3 s. The fall happens at z 4.5 to 4.6, where the
        // hole begins.
        Host.Run(3f);
        Assert.False(BralatraGameManager.IsGameOver);
        Assert.True(Host.RunUntil(() => BralatraGameManager.IsGameOver, 3f));
        Assert.InRange(player.position.z, 4.5f, 4.6f);
        // Falling burns the player, turns gravity on and disables its collider, so it drops below
        // -1 within a second.
        Assert.True(Burnt(player) && player.GetComponent<Rigidbody>().useGravity && !player.GetComponent<Collider>().enabled);
        Host.Run(1f);
        Assert.True(player.position.y < -1f);
        NoExceptions();
    }

    [Fact]
    public void Bears_shown_score_once_and_the_finish_scores_3000_a_bear_plus_the_time_share()
    {
        // Four bears stand in lane 1, rows 3 to 6. Two players in that lane run to the finish at
        // speed 2.
        var r = R.Play(R.Rows(0, 9, () =>
        {
            for (int y = 3; y < 7; y++)
                R.Put<SpecialScoreAdder>(R.At(1, y));
        }), new[] { R.Rows(0, 1) }, new[] { 100f }, R.Rows(0, 1, () => R.Put<SpecialFinishRunner>(R.At(1, 1))),
            s => s.PlayerSpeed = 2f, (1, 1.5f, MovableGroup.Green), (1, 1.5f, MovableGroup.Blue));
        var bears = BralatraRoot.Instance.GetComponentsInChildren<ScoreAdder>(true);
        // Exactly one bear starts disabled. It must survive the run under its cell, whose Special
        // is still set.
        var hidden = bears.Single(b => !b.Enabled());
        var door = BralatraRoot.Instance.GetComponentsInChildren<RunnerFinishDoor>(true)[0].transform;
        var win = BralatraSwithPanelOnLoad.Instance.Win;
        var f = win.GetComponent<FinishController>();
        Assert.True(Host.RunUntil(() => win.gameObject.activeSelf, 15f));
        // The three shown bears score once each and are destroyed, so Unity's null check is false
        // for them.
        Assert.Equal(3, BralatraGameManager.Instance.Score);
        Assert.True(hidden && hidden.transform.parent.parent.GetComponent<BralatraCell>().Special);
        Assert.Equal(3, bears.Count(b => !b));
        Assert.True(BralatraGameManager.IsFinished && !r.Monster.gameObject.activeSelf);
        Assert.Equal(0f, door.localEulerAngles.z, 3);
        // The finish totals 3000 per bear plus 30 / LevelTime * 1000, truncated. For example, a
        // LevelTime of 60 gives 9000 + 500 = 9500.
        Assert.Equal((int)(3 * 3000 + 30f / BralatraInputManager.Instance.LevelTime * 1000), FinishController.TotalScore);
        var shown = new List<int>();
        // ScoreLabel is sampled every frame for 4 s. The values must never fall, must pass between
        // 3000 and 6000, and must end at the total.
        Host.RunUntil(() => { shown.Add(int.Parse(f.ScoreLabel.text)); return false; }, 4f);
        Assert.Equal(FinishController.TotalScore, shown.Last());
        Assert.Equal(shown.OrderBy(v => v), shown);
        Assert.Contains(shown, v => v > 3000 && v < 6000);
        Assert.Equal(1f, f.Bear3.alpha);
        NoExceptions();
    }
}
