/*
 * Builds small levels from SpecialsLevel helpers, then drives them by setting the joystick input
 * and advancing the Host clock until a condition holds or a time runs out. Fresh runs in the
 * constructor and in Dispose, and again at the top of each pass in the looping tests, so objects
 * and statics from one run never reach the next. Checks read positions from the animator
 * transform, animator parameters, material properties, achievement steps and log lines, and
 * reflection only where a private field has to be read or seeded.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static SpecialsLevel;

// The level specials acting on players through the stand-in physics, in the start's small level.
public class SpecialsTests : GameTest
{
    public SpecialsTests() { Fresh(); }

    public override void Dispose()
    {
        Fresh();
        base.Dispose();
    }

    /// <summary>
    /// Cell (x, y) lies at world (x, 0, y), so landing on cell (5,1) is checked below as being near
    /// (5, 0, 1).
    /// </summary>
    static Vector3 Pos(MovablePlayer p) => p.AnimatorTransform.position;
    static Animator Anim(Component c) => c.GetComponentInChildren<Animator>();
    /// <summary>
    /// Takes the first MeshRenderer at or below the component; for a button that is the "btn" mesh
    /// SpecialsLevel.Button adds.
    /// </summary>
    static Material Glow(Component c) => c.GetComponentInChildren<MeshRenderer>().material;

    /// <summary>
    /// Holds the stick until done is true or seconds pass, then centers it so later Host runs don't
    /// keep walking, and fails if any log line so far starts with "Exception"; returns whether done
    /// was reached.
    /// </summary>
    static bool Steer(float x, float y, Func<bool> done, float seconds = 3f)
    {
        nGuiJoystick.Input = new Vector2(x, y);
        bool ok = Host.RunUntil(done, seconds);
        nGuiJoystick.Input = Vector2.zero;
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
        return ok;
    }

    [Fact]
    public void Teleport_lifts_a_player_to_the_other_end_while_others_stand_still_and_a_one_way_end_sends_nobody()
    {
        PlayGameServices.SignedIn = true;
        MovablePlayer a = null, b = null;
        Play(() =>
        {
            a = Player(1, 1); b = Player(0, 2, MovableGroup.Blue);
            // a walks +x onto the red end at (2,1), paired with (5,1); blue b stands at (0,2);
            // (5,2) is a one-way blue end and (3,0) its partner.
            Teleport(2, 1, MovableGroup.Red); Teleport(5, 1, MovableGroup.Red); Teleport(5, 2, MovableGroup.Blue, false); Teleport(3, 0, MovableGroup.Blue);
        });
        // The stick stays held into the next Steer, which records the highest y during the lift
        // and returns once a is released.
        nGuiJoystick.Input = new Vector2(1f, 0f);
        Assert.True(Host.RunUntil(() => a.Interacting, 3f));
        Vector3 other = Pos(b);
        float top = 0f;
        Assert.True(Steer(1f, 0f, () => { top = Mathf.Max(top, Pos(a).y); return !a.Interacting; }));
        Assert.Equal(5f, top, 0);
        // Input was applied the whole time, yet b must not walk and must drift less than 0.3.
        Assert.Equal(0f, Anim(b).GetFloat("WalkSpeed"));
        Assert.True((Pos(b) - other).magnitude < 0.3f);
        Assert.True((Pos(a) - new Vector3(5f, 0f, 1f)).magnitude < 0.1f);
        Assert.All(new[] { 1, 2, 3, 4 }, i => Assert.Equal(3, PlayGameServices.Achievements["ACHIEVEMENT_ID_TELEPORT_" + i].completedSteps));
        // The end it landed on sends nobody back until the player has left it; a one-way end sends nobody.
        Host.Run(1f);
        // Steps onto the one-way end at (5,2); reaching it isn't asserted, but half a second later
        // a must still not be interacting.
        Steer(0f, 1f, () => Pos(a).z > 1.9f);
        Host.Run(0.5f);
        Assert.False(a.Interacting);
        // Walking back onto (5,1), now that a has left it, starts a transfer that ends near x = 2,
        // the red partner (2,1).
        Assert.True(Steer(0f, -1f, () => a.Interacting));
        Assert.True(Host.RunUntil(() => !a.Interacting, 2f));
        Assert.Equal(2f, Pos(a).x, 1);
    }

    [Fact]
    public void Magnet_pulls_players_in_its_radius_weaker_with_the_squared_distance_or_pushes_when_inverse()
    {
        foreach (bool inverse in new[] { false, true })
        {
            Fresh();
            MovablePlayer near = null, far = null;
            // near is 2 cells from the magnet, inside radius 2.5; far at (0,0) is about 3.16 away,
            // outside, so it must stay at the origin.
            Play(() => { near = Player(1, 1); far = Player(0, 0); Magnet(3, 1, 2.5f, inverse); });
            Host.Frame();
            // After one frame the force is (1 - d²/r²)·deltaTime = (1 - 4/6.25)·dt = 0.36·dt,
            // checked to 5 decimals.
            Assert.Equal((1f - 4f / 6.25f) * Time.deltaTime, near.ExternalForce.magnitude, 5);
            Host.Run(1f);
            // One second later a pull has moved near past 1.2 toward x = 3, a push back below 0.8.
            Assert.True(inverse ? Pos(near).x < 0.8f : Pos(near).x > 1.2f);
            Assert.Equal(Vector3.zero, Pos(far));
        }
    }

    [Fact]
    public void Fan_blows_along_its_lane_unless_walled_off_or_windless_and_sweeps_unless_NoTurn()
    {
        MovablePlayer open = null, walled = null, calm = null;
        SpecialFan windless = null, sweeping = null;
        Play(() =>
        {
            open = Player(2, 0); walled = Player(2, 1); calm = Player(2, 2);
            // Three fans at x = 0 face +x (yaw 90) along rows 0 to 2 toward players at x = 2; the
            // wall at (1,1) stands between fan and player in row 1, and row 2's fan starts
            // windless.
            Fan(0, 0, 90f, true); Fan(0, 1, 90f, true); windless = Fan(0, 2, 90f, true, true);
            Wall(1, 1);
            sweeping = Fan(5, 2, 0f, false);
        });
        // Head yaw, read through model, base and head as SpecialsLevel.Fan nests them; DeltaAngle
        // maps 330 to -30.
        Func<SpecialFan, float> yaw = f => Mathf.DeltaAngle(0f, f.transform.GetChild(0).GetChild(0).GetChild(0).localEulerAngles.y);
        float lo = 0f, hi = 0f;
        // Never returns true, so each RunUntil runs its full time while widening the recorded yaw
        // range.
        Func<bool> sweep = () => { lo = Mathf.Min(lo, yaw(sweeping)); hi = Mathf.Max(hi, yaw(sweeping)); return false; };
        Host.RunUntil(sweep, 1f);
        Assert.True(Pos(open).x > 2.3f);
        Assert.Equal(0f, Pos(open).z, 2);
        Assert.Equal(2f, Pos(walled).x, 3);
        Assert.Equal(2f, Pos(calm).x, 3);
        // Clearing NoWind after start must let the calm player be blown past 2.3 within the next
        // 9.5 s.
        windless.NoWind = false;
        Host.RunUntil(sweep, 9.5f);
        Assert.True(Pos(calm).x > 2.3f);
        // Over the 10.5 s run the sweeping head must span -30 to 30 while the NoTurn head stays at
        // 0.
        Assert.Equal(-30f, lo, 1);
        Assert.Equal(30f, hi, 1);
        Assert.Equal(0f, yaw(windless));
    }

    [Fact]
    public void Track_pushes_bodies_and_a_player_off_its_front_keeps_a_push_for_a_distance_longer_when_fast()
    {
        foreach (bool fast in new[] { false, true })
        {
            Fresh();
            MovablePlayer a = null;
            Rigidbody ball = null;
            // The player starts on the track at (1,0); the ball sits on a second track at (1,2);
            // both run along +x.
            Play(() => { a = Player(1, 0); Track(1, 0, fast); ball = Body("Ball", 1, 2, false); Track(1, 2, fast); });
            Assert.True(Host.RunUntil(() => a.ExternalVelocity != Vector3.zero, 2f));
            float from = Pos(a).x;
            Assert.True(Host.RunUntil(() => a.ExternalVelocity == Vector3.zero, 3f));
            // Distance covered while pushed after leaving the front: 0.3 to 0.6 slow, 1.25 to 1.6
            // fast.
            Assert.InRange(Pos(a).x - from, fast ? 1.25f : 0.3f, fast ? 1.6f : 0.6f);
            var force = ball.GetComponent<BralatraApplyForce>();
            // The ball gets a BralatraApplyForce lasting 0.15 s slow or 0.65 s fast, with x force
            // 1.7, and ends past x = 2.
            Assert.Equal(fast ? 0.65f : 0.15f, force.Duration);
            Assert.Equal(1.7f, force.Force.x, 3);
            Assert.True(ball.position.x > 2f);
        }
    }

    [Fact]
    public void Button_pressed_by_a_player_or_pusher_opens_its_barrier_and_a_pusher_keeps_it_on_a_release()
    {
        MovablePlayer a = null;
        InteractiveBarier bar = null;
        Play(() => { a = Player(1, 1); bar = Barrier(4, 0, false); Button(2, 1, SpecialButton.LockType.NoLock, bar); });
        // Walking +x over the button at (2,1): NoLock turns the barrier on while pressed and off
        // once the player walks off it.
        Assert.True(Steer(1f, 0f, () => bar.SwitchState));
        Assert.True(Steer(1f, 0f, () => !bar.SwitchState));
        // A canPush box on the button cell presses it; walking back over the button must never
        // switch the barrier off, and moving the box to z = 2.5, off the cell, releases it.
        Rigidbody box = Body("Box", 2, 1, true);
        Host.Run(0.1f);
        Assert.True(bar.SwitchState);
        Assert.True(Steer(-1f, 0f, () => { Assert.True(bar.SwitchState); return Pos(a).x < 1.3f; }));
        box.position = new Vector3(2f, 0f, 2.5f);
        Host.Run(0.1f);
        Assert.False(bar.SwitchState);
    }

    [Fact]
    public void Button_lock_modes_map_presses_to_its_state_and_a_timeout_blinks_before_it_ends()
    {
        var b = new SpecialButton[5];
        // LockType is cast from the index, so the column i holds the i-th lock mode; only the
        // LockOff button starts on.
        Play(() => { for (int i = 0; i < 5; i++) b[i] = Button(i, 0, (SpecialButton.LockType)i, on: i == 2); });
        // NoLock, LockOn, LockOff (set on), TimeOut, Toggle under: release, press, press held, release, press.
        string[] expected = { "01101", "01111", "10000", "01111", "01110" };
        for (int i = 0; i < 5; i++)
            Assert.Equal(expected[i], string.Concat(new[] { false, true, true, false, true }.Select(v => { b[i].State = v; return b[i].State ? "1" : "0"; })));
        b[3].Timeout = 1f;
        b[3].State = true;
        b[3].State = false;
        // Elapsed 0.02, 0.62, 1.12 s after the press and release: State must stay on while under
        // 0.5 s or while the glow is 1, so on, on blinking, then off dark.
        foreach (var step in new[] { (0.02f, 0f), (0.6f, 1f), (0.5f, 0f) })
        {
            Host.Run(step.Item1);
            Assert.Equal(step.Item1 < 0.5f || step.Item2 > 0f, b[3].State);
            Assert.Equal(step.Item2, Glow(b[3]).GetFloat("_Emis"));
        }
    }

    [Fact]
    public void Button_targets_barriers_open_or_close_the_door_swings_the_heater_pauses_tracks_stop_or_run()
    {
        InteractiveBarier bar = null, inv = null;
        InteractiveDoorRotating door = null;
        SpecialPulse heater = null;
        SpecialTrack belt = null, idle = null;
        var buttons = new SpecialButton[6];
        Play(() =>
        {
            // Six targets, one NoLock button each on row 1 at x = 0..5; idle is a track with
            // PlayOnAwake off.
            bar = Barrier(0, 0, false); inv = Barrier(1, 0, true); door = Door(2, 0); belt = Track(3, 0, false); idle = Track(5, 0, false, false);
            heater = SmallLevel.Heater(1, 2);
            var targets = new ISwitchable[] { bar, inv, door, heater, belt, idle };
            for (int i = 0; i < 6; i++)
                buttons[i] = Button(i, 1, SpecialButton.LockType.NoLock, targets[i]);
        });
        // Whether the first collider at or below the target is enabled: the barrier's Box, the
        // heater's collider, a track's belt trigger.
        Func<Component, bool> blocks = c => c.GetComponentInChildren<Collider>().enabled;
        Host.Run(0.5f);
        foreach (bool on in new[] { false, true, false })
        {
            foreach (var b in buttons)
                b.State = on;
            Host.Run(1.1f);
            // Pressed: plain barrier open, inverse barrier closed, heater paused, running belt
            // stopped, idle track running; released, each flips.
            Assert.Equal(new[] { !on, on, !on, !on, on }, new Component[] { bar, inv, heater, belt, idle }.Select(blocks));
            // Yaw of each first child: barrier door 270 when open, inverse barrier 270 when
            // released, door wing 90 when pressed.
            Assert.Equal(new[] { on ? 270f : 0f, on ? 0f : 270f, on ? 90f : 0f }, new Component[] { bar, inv, door }.Select(c => Mathf.Round(c.transform.GetChild(0).localEulerAngles.y)));
            Assert.Equal(on ? 0.79f : 0f, bar.GetComponentInChildren<LensFlare>().brightness);
            Assert.Equal(on, Glow(heater).GetColor("_Emission").r == 0f);
        }
    }

    [Fact]
    public void Pulse_ramps_up_holds_ramps_down_and_goes_dark_its_collider_off_only_then_and_burns_one_player_once()
    {
        SpecialPulse heater = null;
        MovablePlayer a = null, b = null;
        var random = new SpecialPulse[3];
        Play(() =>
        {
            (heater = SmallLevel.Heater(2, 1)).PulsePeriod = 1f;
            a = Player(0, 0); b = Player(0, 0, MovableGroup.Blue); SmallLevel.Heater(0, 0);
            for (int i = 0; i < 3; i++)
                (random[i] = SmallLevel.Heater(4, i)).RandomPhaseAtStart = true;
        });
        // Reads each random heater's private _t, evaluated lazily on the next line; all three must
        // differ and lie in [0, 20).
        var phases = random.Select(p => (float)typeof(SpecialPulse).GetField("_t", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p));
        Assert.Equal(3, phases.Where(t => t >= 0f && t < 20f).Distinct().Count());
        // Seconds to run, then the glow: 0.5 part-lit on a ramp, 1 full, 0 dark.
        foreach (var step in new[] { (0.05f, 0.5f), (0.45f, 1f), (0.75f, 0.5f), (0.35f, 0f), (0.8f, 0.5f) })
        {
            Host.Run(step.Item1);
            float r = Glow(heater).GetColor("_Emission").r;
            Assert.True(step.Item2 == 0.5f ? r > 0.01f && r < 0.67f : Mathf.Abs(r - 0.68f * step.Item2) < 0.001f);
            // The first child's collider must be enabled whenever the glow is above 0.
            Assert.Equal(step.Item2 > 0f, heater.transform.GetChild(0).GetComponent<Collider>().enabled);
        }
        // It burns only the first player it touches, once.
        Assert.True(Anim(a).GetBool("Burn") ^ Anim(b).GetBool("Burn"));
        Assert.Single(Host.Log, l => l.StartsWith("Game Over"));
    }

    /// <summary>
    /// Records E on enter, X on exit and one S per unbroken run of stays, so a pass through a
    /// trigger reads "ESX".
    /// </summary>
    class Heard : MonoBehaviour
    {
        public string Got = "";
        void OnTriggerEnter(Collider c) { Got += "E"; }
        void OnTriggerStay(Collider c) { Got += Got.EndsWith("S") ? "" : "S"; }
        void OnTriggerExit(Collider c) { Got += "X"; }
    }

    [Fact]
    public void Upward_relay_hands_the_trigger_messages_it_is_set_to_send_to_its_parent_or_grandparent()
    {
        Heard parent = null, grand = null;
        Host.Build(() =>
        {
            // near sits right under Parent and also sends stay; far sits under Model under Grand,
            // sends to its grandparent and drops enter.
            var near = Relay(parent = new GameObject("Parent").AddComponent<Heard>());
            var far = Relay(grand = new GameObject("Grand").AddComponent<Heard>());
            far.transform.parent = new GameObject("Model").transform;
            far.transform.parent.parent = grand.transform;
            near.SendStay = far.SecondParent = true;
            far.SendEnter = false;
            var ball = new GameObject("Ball", typeof(SphereCollider)).AddComponent<Rigidbody>();
            ball.useGravity = false;
            ball.position = new Vector3(-2f, 0f, 0f);
            // The ball moves 2 units per second from x = -2, so within 2 s it crosses both
            // triggers at the origin.
            ball.velocity = new Vector3(2f, 0f, 0f);
        });
        Host.Run(2f);
        Assert.Equal("ESX", parent.Got);
        Assert.Equal("X", grand.Got);
    }

    /// <summary>
    /// A trigger box child of owner carrying the relay.
    /// </summary>
    static BralatraUpwardOnTriggerEnterEvent Relay(Component owner)
    {
        var go = new GameObject("Trigger", typeof(BoxCollider));
        go.GetComponent<BoxCollider>().isTrigger = true;
        go.transform.parent = owner.transform;
        return go.AddComponent<BralatraUpwardOnTriggerEnterEvent>();
    }

    [Fact]
    public void PlayerImpact_plays_alternating_steps_as_the_player_walks_and_none_at_rest()
    {
        MovablePlayer a = null;
        // A 0.01 s step clip makes each step show as a short play in the frame check.
        Play(() => { a = Player(0, 1); Anim(a).gameObject.AddComponent<PlayerImpact>().StepClip = new AudioClip("step", 0.01f); });
        var feet = Anim(a).GetComponents<AudioSource>();
        string steps = "";
        // feet[0] counts as L and feet[1] as R; a frame where neither plays adds nothing, and it
        // never ends a RunUntil.
        Func<bool> listen = () => { steps += feet[0].isPlaying ? "L" : feet[1].isPlaying ? "R" : ""; return false; };
        Host.Run(0.6f);
        Steer(1f, 0f, listen, 1.5f);
        Host.RunUntil(listen, 2f);
        int count = steps.Length;
        // About one step per 0.1 to 0.13 units past 0.3: at x = 1.6 that is 10 to 15 steps.
        Assert.InRange(count, (int)((Pos(a).x - 0.3f) / 0.13f), (int)((Pos(a).x - 0.3f) / 0.1f) + 2);
        // Steps must alternate starting with R: "RLRL…" cut to count.
        Assert.Equal(string.Concat(Enumerable.Repeat("RL", count)).Substring(0, count), steps);
        // A further second at rest must add no step.
        Host.RunUntil(listen, 1f);
        Assert.Equal(count, steps.Length);
    }

    [Fact]
    public void Cat_stops_its_idle_sound_on_a_win_only_in_a_runner_level()
    {
        foreach (bool runner in new[] { false, true })
        {
            Fresh();
            SpecialCat cat = null;
            Play(() => cat = SmallLevel.Cat(2, 1));
            // The idle source is made to loop and play so the check can see whether Win stops it.
            var idle = cat.GetComponentsInChildren<AudioSource>().First(s => s.name == "urchanie");
            idle.loop = true;
            idle.Play();
            // As the runner level sets it and the game manager broadcasts once every bed is taken.
            BralatraGameManager.IsRunner = runner;
            Messenger.Invoke("Win");
            Assert.Equal(!runner, idle.isPlaying);
        }
    }
}
