/*
 * Builds one scene holding many small game and UI behaviours, runs it through the host's frame
 * loop, and checks the visible effect of each on transforms, rigidbodies, materials, panels and
 * messages. Before the build it primes global state the behaviours read when they start:
 * calibration, an accelerometer reading, a signed-in games service, an inactive game manager
 * injected by reflection, and a Messenger listener. Assertions follow frame order: checks after
 * the first and second frames, timed checks after the first bubble stops floating plus 1.5 s, then
 * pause, close-panel and invoke-button interactions. The test ends by requiring a log with no
 * exception lines.
 */
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SmallBehavioursTests : GameTest
{
    /// <summary>
    /// Objects are created through ToolsTests.Add, so both test classes build them the same way.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component { return ToolsTests.Add<T>(name, parent); }

    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, so F then throws on
    /// .transform. Callers only name objects they know are active.
    /// </summary>
    static Transform F(string name) { return GameObject.Find(name).transform; }

    static T Get<T>(string name) { return F(name).GetComponent<T>(); }

    /// <summary>
    /// Angles are compared with DeltaAngle so wrapped values such as 359.95 and -0.05 count as
    /// equal, within 0.1 degree.
    /// </summary>
    static void Angle(float expected, float actual) { Assert.InRange(Mathf.DeltaAngle(expected, actual), -0.1f, 0.1f); }

    /// <summary>
    /// Reaches the private static _manager field so the test can install its own manager object.
    /// </summary>
    static readonly FieldInfo Manager = typeof(BralatraGameManager).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static);

    [Fact]
    public void Small_behaviours_do_their_work_in_the_frame_loop_by_their_rules()
    {
        BralatraInput.StartCalibration();
        Input.acceleration = new Vector3(0.2f, -0.1f, -0.9f);
        PlayGameServices.SignedIn = true;
        var gm = new GameObject("GM");
        // The object is inactive before AddComponent, so Unity does not run the manager's Awake.
        gm.SetActive(false);
        Manager.SetValue(null, gm.AddComponent<BralatraGameManager>());
        BralatraBubbleGenerator gen = null;
        Transform clouds = null, bird = null, grid = null;
        GameObject step = null, hidden = null, map3D = new GameObject("Map3D");
        // Map3D starts inactive so the Map3DActivator's effect after the first frame can be seen.
        map3D.SetActive(false);
        var got = new List<string>();
        Callback<string> heard = got.Add;
        Messenger<string>.AddListener("Tapped", heard);
        GameObject a = null, b = null;
        NGUISwitchMenu sw = null;
        nGuiInvoke inv = null;
        Screen.width = 800;
        Host.Build(() =>
        {
            // After the build "Fancy" can no longer be found.
            Add<DisableOnLowEndDevices>("Fancy");
            gen = Add<BralatraBubbleGenerator>("Bubbles");
            gen.down = Add<Transform>("Down", gen.transform);
            gen.up = Add<Transform>("Up", gen.transform);
            gen.up.localPosition = Vector3.up;
            gen.bubble = Add<BralatraBubbleController>("Bubble", gen.transform).gameObject;
            gen.bubble.GetComponent<BralatraBubbleController>().up = gen.up;
            // Setting min equal to max for both interval and scale removes randomness, so the two
            // bubbles behave predictably.
            gen.numberBubble = 2;
            gen.intervalMin = gen.intervalMax = 100f;
            gen.minScale = gen.maxScale = 1f;

            var cg = Add<BralatraCloudGenerator>("Clouds");
            cg.Source = new GameObject("Cloud", typeof(UISprite));
            cg.Sprites = new[] { "c" };
            // Both ranges are (90, 90), which fixes every cloud's angle and radius at 90. Child 2
            // therefore lands at x = -90, with the width 30 taken from atlas sprite "c".
            cg.AngleRange = cg.RadiusRange = new Vector2(90, 90);
            clouds = cg.transform;
            Add<CameraParalax>("Camera");
            Add<RotateY>("Spin").Speed = new Vector3(0, 90, 0);
            var water = Add<MeshRenderer>("Water");
            water.gameObject.AddComponent<scroll>();
            var glow = Add<MeshRenderer>("Glow");
            glow.sharedMaterial = water.sharedMaterial;
            // Glow starts with Water's material. The later check shows Glow reporting queue 3100
            // while Water keeps 2000.
            glow.gameObject.AddComponent<SetRenderQueue>().renderQueue = 3100;
            var spinner = Add<nGuiWaitRotator>("Spinner");
            spinner.Steps = 8;
            spinner.Speed = 0.3f;
            var scaler = Add<UIWidget>("Scaler");
            scaler.width = 320;
            scaler.gameObject.AddComponent<GuiScaler>().TargetTransform = Add<Transform>("Scaled");
            Add<AlignPosition>("Align").Source = gen.up;

            var cell = Add<BralatraCell>("Cell");
            // The cell is turned 90 degrees, and the bird's spawned prefab later shows that 90
            // degree y angle.
            cell.Rotation = 90;
            var horse = new GameObject("Horse", typeof(Rigidbody), typeof(HorseConstraints), typeof(ConstrainsLocalSpace));
            horse.transform.parent = cell.transform;
            horse.GetComponent<Rigidbody>().useGravity = false;
            // The horse gets velocity (1,1,1) and no gravity. After running, it must have y = 0,
            // equal x and z beyond 2, velocity (1,0,1), and only Y and Z rotation frozen.
            horse.GetComponent<Rigidbody>().velocity = Vector3.one;
            horse.GetComponent<ConstrainsLocalSpace>().Position = new Vector3(1, 0, 1);
            horse.GetComponent<ConstrainsLocalSpace>().Rotation = Vector3.one;
            bird = Add<MovableNeutral>("Bird", cell.transform).transform;
            Add<Animator>("Inner", bird);
            new GameObject("Body", typeof(Rigidbody), typeof(OffsetCOOM));
            // The "COM" child sits one unit down, and the body's centerOfMass is expected to match
            // it.
            Add<Transform>("COM", F("Body")).localPosition = Vector3.down;
            new GameObject("Sleeper", typeof(Rigidbody), typeof(SleepRigidbody));
            // The "Leg" rigidbody under "Sleeper" is asleep after the first frame, and Sleeper
            // stays at the origin.
            Add<Rigidbody>("Leg", F("Sleeper"));
            new GameObject("Pushed", typeof(Rigidbody), typeof(BralatraApplyForce)).GetComponent<Rigidbody>().useGravity = false;
            // The kinematic door is moved after the second frame. That move is expected to
            // complete exactly one step of the achievement.
            new GameObject("Door", typeof(Rigidbody), typeof(BoxCollider), typeof(InteriorAchievement)).GetComponent<Rigidbody>().isKinematic = true;

            Add<Map3DActivator>("Map").Target = map3D;
            var deact = Add<NGuiBehaviourDeactivator>("Deactivator");
            // With a delay of two frames, the dummy is still enabled after frame one. After frame
            // two it is disabled and "Hidden" is inactive.
            deact.DelayFrames = 2;
            deact.BehavioursToDeactivate = new MonoBehaviour[] { Add<RotateY>("Dummy") };
            deact.GameObjectsToDeactivate = new[] { hidden = new GameObject("Hidden") };
            step = new GameObject("Stepback", typeof(BoxCollider), typeof(BralatraStepback));
            Add<Transform>("Arrow", step.transform);
            // The Lot whose booster is None ends with no child, while "Gift" keeps its "Prize".
            Add<Transform>("Prize", Add<Lot>("Lot").transform);
            Get<Lot>("Lot").BoosterType = Bonus.BonusType.None;
            Add<Transform>("Prize", Add<Lot>("Gift").transform);

            var view = new GameObject("View", typeof(UIScrollView), typeof(UIPanel), typeof(SpringPanel));
            // A 400x600 clip with 100-high cells is expected to leave the grid at y 250 with
            // restrictWithinPanel turned off.
            view.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, 0, 400, 600);
            var top = Add<nGuiGridTopAlign>("Top");
            grid = (top.Grid = Add<UIGrid>("Grid", view.transform)).transform;
            top.Grid.cellHeight = 100;
            top.ScrollView = view.GetComponent<UIPanel>();
            var pre = top.PrePlay = Add<nGuiPrePlay>("PrePlay");
            // Every pre-play widget slot points at one shared "Wait" widget.
            pre.ErrorWidget = pre.ErrorNoWiFi = pre.ErrorNotAuthorized = pre.WaitWidget = Add<UIWidget>("Wait", pre.transform);
            pre.ItemGameObject = pre.WaitWidget.gameObject;
            pre.Grid = top.Grid;
            a = new GameObject("A");
            b = new GameObject("B", typeof(UIPanel));
            b.SetActive(false);
            sw = Add<NGUISwitchMenu>("Pause");
            sw.currentPanelObject = a;
            sw.nextPanelObject = b;
            sw.gameObject.AddComponent<nGuiOnPause>();
            Add<BralatraHidePanel>("Close").Panel = b.GetComponent<UIPanel>();
            inv = Add<nGuiInvoke>("Button");
        });
        Screen.width = 1280;
        Assert.Null(GameObject.Find("Fancy"));
        // The atlas is added after the build and before "Do" is sent, so the cloud sprite has its
        // 30x20 size when the clouds are generated.
        var atlas = Add<UIAtlas>("Atlas");
        atlas.spriteList.Add(new UISpriteData { name = "c", width = 30, height = 20 });
        Get<UISprite>("Cloud").atlas = atlas;
        clouds.SendMessage("Do");
        // The first bubble is captured before any frame so its whole lifecycle can be followed.
        var first = gen.Stack.Peek();
        var dummy = Get<RotateY>("Dummy");
        Host.Frame();
        Assert.True(first.isFloating && first.Active && dummy.enabled && !step.GetComponent<Collider>().enabled);
        Assert.True(map3D.activeSelf && Get<Rigidbody>("Leg").IsSleeping() && !step.transform.GetChild(0).gameObject.activeSelf);
        Host.Frame();
        Assert.False(dummy.enabled || hidden.activeSelf);
        F("Door").position = Vector3.right;
        var prefab = new GameObject("NeutralBird");
        Host.RegisterResource("Misc/NeutralBird", prefab);
        Assert.Same(prefab, bird.GetComponent<MovableNeutral>().GetPrefab());
        bird.GetComponent<MovableNeutral>().Setup();
        Assert.Equal("NeutralBird", bird.GetChild(0).name);
        Angle(90f, bird.GetChild(0).localEulerAngles.y);

        // The test waits up to 10 s for the bubble to stop floating, then 1.5 s more. By then it
        // must be inactive, back on the stack (count 2) and parked at y -1000.
        Assert.True(Host.RunUntil(() => !first.isFloating, 10f));
        Host.Run(1.5f);
        Assert.True(!first.Active && gen.Stack.Count == 2 && first.transform.localPosition.y == -1000f);
        Assert.Equal(4, clouds.childCount);
        Assert.Equal(new Vector2(-90, 30), new Vector2(clouds.GetChild(2).localPosition.x, clouds.GetChild(2).GetComponent<UISprite>().width));
        // Rates derived from Time.time: clouds turn 5 degrees per second on z, "Spin" turns 90 on
        // y, and the water offset moves 0.5 per second on both axes.
        Angle(5f * Time.time, clouds.localEulerAngles.z);
        Assert.Equal(0.222f, F("Camera").position.x, 3);
        Angle(90f * Time.time, F("Spin").localEulerAngles.y);
        Assert.Equal(new Vector2(Time.time, Time.time) * 0.5f, Get<Renderer>("Water").sharedMaterial.mainTextureOffset);
        Assert.Equal(new[] { 3100, 2000 }, new[] { Get<Renderer>("Glow").sharedMaterial.renderQueue, Get<Renderer>("Water").sharedMaterial.renderQueue });
        Assert.Equal(Vector3.one * 0.5f, F("Scaled").localScale);
        Assert.Equal(Vector3.up, F("Align").position);
        var horse = Get<Rigidbody>("Horse");
        var h = horse.transform.position;
        Assert.True(h.x > 2f && h.y == 0f && h.z == h.x && horse.velocity == new Vector3(1, 0, 1), "horse " + h);
        Assert.Equal(RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ, horse.constraints);
        Assert.Equal(Vector3.down, Get<Rigidbody>("Body").centerOfMass);
        Assert.Equal(Vector3.zero, F("Sleeper").position);
        Assert.Equal(1, PlayGameServices.Achievements["YOUR_ACHIEVEMENT_ID"].completedSteps);
        Assert.Equal(250f, grid.localPosition.y);
        Assert.False(grid.parent.GetComponent<UIScrollView>().restrictWithinPanel);
        Assert.True(F("Lot").childCount == 0 && F("Gift").childCount == 1);
        var wait = F("Spinner");
        float z = wait.localEulerAngles.z;
        // With 8 steps the spinner turns in 45 degree increments, so z must be a positive multiple
        // of 45 within about 0.1.
        Assert.True(z > 1f && Mathf.Repeat(z + 0.01f, 45f) < 0.1f, "wait " + z);

        var pushed = Get<Rigidbody>("Pushed");
        // Once zeroed, the velocity stays zero over 0.2 s. After Reset, a single frame gives
        // exactly Vector3.forward.
        pushed.velocity = Vector3.zero;
        Host.Run(0.2f);
        Assert.Equal(Vector3.zero, pushed.velocity);
        pushed.GetComponent<BralatraApplyForce>().Reset();
        Host.Frame();
        Assert.Equal(Vector3.forward, pushed.velocity);
        // The chained assignment disables both components. Re-enabling the rotator resets it to
        // identity, and the disabled activator deactivates Map3D.
        Get<Map3DActivator>("Map").enabled = wait.GetComponent<nGuiWaitRotator>().enabled = false;
        wait.GetComponent<nGuiWaitRotator>().enabled = true;
        F("Deactivator").gameObject.SetActive(false);
        // Deactivating the deactivator re-enables the dummy behaviour, but "Hidden" stays
        // inactive.
        Assert.True(!map3D.activeSelf && wait.localRotation == Quaternion.identity && dummy.enabled && !hidden.activeSelf);
        // Pausing at time scale 0.5, or while the switch is Locked, does not switch panels. Only
        // the pause at scale 1 while unlocked swaps A for B.
        Time.timeScale = 0.5f;
        Host.Pause(true);
        Time.timeScale = 1f;
        sw.Locked = true;
        Host.Pause(true);
        sw.Locked = false;
        Host.Pause(false);
        Assert.True(a.activeSelf);
        Host.Pause(true);
        Assert.True(b.activeSelf && !a.activeSelf);
        F("Close").SendMessage("OnClick");
        Assert.False(b.activeSelf);

        // A is still inactive from the pause switch, and OnPress leaves it that way. OnClick then
        // activates it.
        inv.TargetObject = a;
        inv.TargetBehaviour = sw;
        inv.SetActive = inv.NewActivState = true;
        inv.MethodName = "DoSwitch";
        inv.SendMessage("OnPress");
        Assert.False(a.activeSelf);
        inv.SendMessage("OnClick");
        Assert.True(a.activeSelf && sw.enabled);
        // With no target object, NewActivState applies to the target behaviour, so the switch
        // component gets disabled.
        inv.TargetObject = null;
        inv.NewActivState = false;
        inv.SendMessage("OnClick");
        Assert.False(sw.enabled);
        // With SetActive off, the click calls DoSwitch on the switch behaviour and turns A off
        // again.
        inv.TargetObject = sw.gameObject;
        inv.SetActive = false;
        inv.SendMessage("OnClick");
        Assert.True(b.activeSelf && !a.activeSelf);
        // "Tapped" is sent three ways with parameter "x", and the list shows exactly one delivery
        // reached the Messenger listener.
        inv.TargetObject = null;
        inv.MethodName = "Tapped";
        inv.Parametr = "x";
        inv.SendMessage("OnClick");
        inv.UseMessenger = true;
        inv.SendMessage("OnClick");
        inv.enabled = false;
        inv.Do();
        Messenger<string>.RemoveListener("Tapped", heard);
        Assert.Equal(new[] { "x" }, got);
        Assert.Equal("", string.Join("\n", Host.Log.Where(l => l.Contains("Exception"))));
        // Both objects are torn down and a frame runs, so their disable and destroy code also runs
        // under the test.
        F("PrePlay").gameObject.SetActive(false);
        Object.Destroy(bird.gameObject);
        Host.Frame();
    }
}
