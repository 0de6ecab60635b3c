/*
 * Tests for several game tools run inside the test Host. Coder2 saves a resource-backed object
 * tree to JSON and loads it into another object. ScoreSer writes a constants source file and
 * resets its defaults, and MecanimEvents forwards renamed state start and end messages to a
 * receiver. Clock places its arms and calls its bird with comics paused and running, and
 * SplinePathWidget builds quads along a spline. Objects are created inside Host.Build and then
 * driven with Host.Frame or Host.Run, and the nested Tag component is both the encodable payload
 * and the message recorder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ToolsTests : GameTest
{
    /// <summary>
    /// Tag stores N under "n" through the OnEncode and OnDecode hooks, and appends each drop or
    /// idle message name to Got in arrival order.
    /// </summary>
    public class Tag : MonoBehaviour
    {
        public int N;
        public List<string> Got = new List<string>();
        void OnEncode(Coder2 c) { c.Encode("n", N); }
        void OnDecode(Coder2 c) { N = c.DecodeInt("n"); }
        void OnDropStart() { Got.Add("DropStart"); }
        void OnDropEnd() { Got.Add("DropEnd"); }
        void OnIdleStart() { Got.Add("IdleStart"); }
        void OnIdleEnd() { Got.Add("IdleEnd"); }
    }

    /// <summary>
    /// Creates an object under parent, or at the root when parent is null. It returns the T already
    /// on that object, such as its Transform, or else adds a new T.
    /// </summary>
    internal static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    [Fact]
    public void Coder2_saves_a_room_with_its_children_and_loads_it_back()
    {
        // Only "Props/Box" is registered as a resource; the room's own "Props/Room" path is not.
        var prefab = new GameObject("Box", typeof(ResourceRef), typeof(Tag));
        Host.RegisterResource("Props/Box", prefab);
        GameObject room = null, room2 = null;
        Host.Build(() =>
        {
            room = Add<Tag>("Room").gameObject;
            room.GetComponent<Tag>().N = 1;
            room.AddComponent<ResourceRef>().path = "Props/Room";
            var box = Add<ResourceRef>("Box 1", room.transform);
            box.path = "Props/Box";
            box.gameObject.AddComponent<Tag>().N = 7;
            box.transform.position = new Vector3(1, 2, 3);
            box.transform.rotation = Quaternion.Euler(0, 90, 0);
            Add<ResourceRef>("Nested", box.transform).path = "Props/Box";
            room2 = Add<Tag>("Room2").gameObject;
        });
        // The room's own components are saved first and its children are added to the same coder.
        // The Hash then becomes JSON text, which Load applies to room2.
        var coder = Coder2.Save(room);
        Coder2.SaveChildren(room, coder);
        var json = MiniJSON.JsonEncode(coder.Hash);

        Coder2.Load(room2, json);

        // room2 takes N=1 from the room and gets a single direct child with the box's name, N=7,
        // position within 1e-4 and a 90 degree yaw to two decimals.
        Assert.Equal(1, room2.GetComponent<Tag>().N);
        Assert.Equal(1, room2.transform.childCount);
        var child = room2.transform.GetChild(0);
        Assert.Equal("Box 1", child.name);
        Assert.Equal(7, child.GetComponent<Tag>().N);
        Assert.True((child.position - new Vector3(1, 2, 3)).magnitude < 1e-4f);
        Assert.Equal(90f, child.eulerAngles.y, 2);
    }

    [Fact]
    public void ScoreSer_writes_the_constants_source_and_restores_defaults()
    {
        var old = Application.dataPath;
        // dataPath points at the prefs directory so the file lands in its "[S] Scripts" folder. It
        // is restored before any assertion can throw.
        Application.dataPath = PrefsDir;
        var dir = Directory.CreateDirectory(Path.Combine(PrefsDir, "[S] Scripts")).FullName;
        var ser = new ScoreSer { TimeMaxScore = 10, BearCost = 20, StepsMaxScore = 30 };
        ser.Serialize();
        Application.dataPath = old;
        // One CRLF-terminated constant line is written per field, in the order TimeMaxScore,
        // BearCost, StepsMaxScore.
        Assert.Equal("public class BralatraConst\r\n{\r\n    public const int TimeMaxScore = 10;\r\n    public const int BearCost = 20;\r\n" +
            "    public const int StepsMaxScore = 30;\r\n}\r\n", File.ReadAllText(Path.Combine(dir, "BralatraConst.cs")));
        // None of the written values come back; the fields are reset to 3000, 1000 and 3000.
        ser.Deserialize();
        Assert.Equal(new[] { 3000, 1000, 3000 }, new[] { ser.TimeMaxScore, ser.BearCost, ser.StepsMaxScore });
    }

    [Fact]
    public void MecanimEvents_sends_renamed_start_and_end_of_listed_states()
    {
        MecanimEvents ev = null;
        Tag rec = null;
        Host.Build(() =>
        {
            rec = Add<Tag>("Receiver");
            ev = Add<MecanimEvents>("Gem");
            // The controller starts in "Rest", moves to "GemDrop" when Drop is true and to "Idle"
            // when Drop is false.
            ev.gameObject.AddComponent<Animator>().controller =
                new AnimatorController("Rest", 0.1f).When("Drop", true, "GemDrop").When("Drop", false, "Idle");
            // The rule makes the GemDrop state report under the name "Drop", giving OnDropStart
            // and OnDropEnd, while Idle keeps its own name.
            ev.rules = new[] { "Drop=GemDropStart" };
            ev.Log = true;
            ev.EventNames = new List<string> { "GemDrop", "Idle" };
            ev.targetReceiver = rec.transform;
        });
        Host.Run(0.1f);
        var anim = ev.GetComponent<Animator>();
        anim.SetBool("Drop", true);
        Host.Run(0.3f);
        anim.SetBool("Drop", false);
        Host.Run(0.3f);
        anim.SetBool("Drop", true);
        Host.Run(0.3f);
        // Trace: Drop true gives DropStart; false gives IdleStart before DropEnd, so the new
        // state's start comes before the old state's end; true again gives DropStart before
        // IdleEnd.
        Assert.Equal(new[] { "DropStart", "IdleStart", "DropEnd", "DropStart", "IdleEnd" }, rec.Got);
    }

    [Fact]
    public void Clock_starts_at_a_random_time_turns_and_calls_its_bird_but_not_during_comics()
    {
        Clock clock = null;
        Host.Build(() =>
        {
            clock = Add<Clock>("Clock");
            clock.gameObject.AddComponent<AudioSource>();
            clock.Animator = clock.gameObject.AddComponent<Animator>();
            clock.Animator.controller = new AnimatorController("Idle").When("Bird", true, "ClockBird").When("Bird", false, "Idle");
            clock.HourArrow = Add<Transform>("Hour", clock.transform);
            clock.MinuteArrow = Add<Transform>("Minute", clock.transform);
            clock.HourDuration = 1f;
        });
        // Even with comics running, the first frame places the arms on a whole minute (a multiple
        // of 6 degrees) and, after removing the hour arm's m/12 minute share, on a whole hour (a
        // multiple of 30 degrees).
        nGuiComics.ComicsRunning = true;
        Host.Frame();
        float m = Deg(clock.MinuteArrow), h = Deg(clock.HourArrow) - m / 12f;
        Assert.True(Mathf.Abs(m / 6f - Mathf.Round(m / 6f)) < 0.01f && Mathf.Abs(h / 30f - Mathf.Round(h / 30f)) < 0.01f);
        // While comics run, 120 frames pass with no Bird frame and no minute arm movement.
        Assert.Equal(0, Birds(clock, 120));
        Assert.Equal(m, Deg(clock.MinuteArrow));

        nGuiComics.ComicsRunning = false;
        // After comics stop, 210 frames give 3 or 4 frames with Bird set, and the minute arm moves
        // about 84 degrees, within one degree.
        Assert.InRange(Birds(clock, 210), 3, 4);
        Assert.InRange(Mathf.DeltaAngle(m + 84f, Deg(clock.MinuteArrow)), -1f, 1f);
    }

    /// <summary>
    /// Deg negates the local y rotation and wraps it into 0..360. The 0.001 offset keeps a reading
    /// just above zero from wrapping near 360, so y=0.0004 gives 0.0006, not 359.9996.
    /// </summary>
    static float Deg(Transform t) { return Mathf.Repeat(0.001f - t.localEulerAngles.y, 360f); }

    /// <summary>
    /// Counts frames in which the Bird parameter is true, not separate calls.
    /// </summary>
    static int Birds(Clock clock, int frames)
    {
        int birds = 0;
        for (int i = 0; i < frames; i++) { Host.Frame(); if (clock.Animator.GetBool("Bird")) birds++; }
        return birds;
    }

    [Fact]
    public void SplinePathWidget_fills_quads_along_the_spline_and_refills_when_it_changes_outside_play()
    {
        SplinePathWidget w = null;
        Transform end = null;
        Host.Build(() =>
        {
            // The widget sits under a panel on a UIRoot and uses a 32 by 32 "path" sprite. Its
            // spline runs from P0 at the origin to P1, ten units along x, with a step of 2.5.
            var panel = Add<UIRoot>("Root").gameObject.AddComponent<UIPanel>();
            var atlas = Add<UIAtlas>("Atlas");
            atlas.texture = new Texture2D(64, 64);
            atlas.spriteList.Add(new UISpriteData { name = "path", width = 32, height = 32 });
            var go = new GameObject("Path");
            go.transform.parent = panel.transform;
            go.AddComponent<CurvySpline>();
            w = go.AddComponent<SplinePathWidget>();
            w.atlas = atlas;
            w.spriteName = "path";
            w.SplineStep = 2.5f;
            Add<Transform>("P0", go.transform);
            end = Add<Transform>("P1", go.transform);
            end.localPosition = new Vector3(10, 0, 0);
        });
        Host.Frame();
        // Ten units at 2.5 per step gives 4 quads of 4 vertices, so 16 vertices.
        Assert.Equal(16, w.geometry.verts.Count());
        Assert.Equal(new Vector3(10, 25, 0), w.geometry.verts.ElementAt(13));
        Assert.Equal(new Vector2(0f, 0.5f), w.geometry.uvs.First());

        // Outside play, moving P1 alone leaves 16 vertices. Only Spline.Refresh plus a frame
        // rebuilds the mesh to 32, which is 20 units over 2.5 per step, times 4 vertices.
        Application.isPlaying = false;
        end.localPosition = new Vector3(20, 0, 0);
        Host.Frame();
        Assert.Equal(16, w.geometry.verts.Count());
        w.Spline.Refresh();
        Host.Frame();
        Assert.Equal(32, w.geometry.verts.Count());
        Assert.Equal(new Vector3(20, 25, 0), w.geometry.verts.ElementAt(29));
    }
}
