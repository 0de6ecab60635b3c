using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

// Level specials placed into SmallLevel's cells as a scene holds them (call inside its content): each gets
// the children and components its Awake looks up, blank otherwise; cells keep their Special.
public static class SpecialsLevel
{
    // A program start: no objects or listeners, the game's statics as at launch.
    public static void Fresh()
    {
        GameTest.Launch();
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
    }

    public static void Play(Action content)
    {
        SmallLevel.Register(content);
        SmallLevel.Load();
    }

    // The player's model is on layer 2 (Ignore Raycast), as in its prefab.
    public static MovablePlayer Player(int x, int y, MovableGroup group = MovableGroup.Green)
    {
        var player = SmallLevel.Player(x, y, group);
        player.GetComponentInChildren<Animator>().gameObject.layer = 2;
        return player;
    }

    // The trigger is on the model and reaches the teleport through the upward relay.
    public static SpecialTeleport Teleport(int x, int y, MovableGroup group, bool canTeleport = true)
    {
        var tp = Special<SpecialTeleport>(x, y);
        tp.Group = group;
        tp.CanTeleport = canTeleport;
        Trigger(Go((canTeleport ? "TpBidirect" : "TpX") + group, tp.transform), 0.5f).AddComponent<BralatraUpwardOnTriggerEnterEvent>();
        return tp;
    }

    public static SpecialMagnet Magnet(int x, int y, float radius, bool inverse)
    {
        var magnet = Special<SpecialMagnet>(x, y);
        magnet.Radius = radius;
        magnet.Inverse = inverse;
        return magnet;
    }

    // Model, base, rotating head (Animator), its wind and the wind's mesh.
    public static SpecialFan Fan(int x, int y, float yaw, bool noTurn, bool noWind = false)
    {
        var fan = Special<SpecialFan>(x, y);
        fan.Radius = 3f;
        fan.NoTurn = noTurn;
        fan.NoWind = noWind;
        fan.transform.localEulerAngles = new Vector3(0f, yaw, 0f);
        var model = Go("Attractor_Fan", fan.transform);
        model.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        var head = Go("head", Go("base", model.transform).transform);
        head.AddComponent<Animator>();
        Go("windMesh", Go("wind", head.transform).transform).AddComponent<MeshRenderer>();
        return fan;
    }

    public static void Wall(int x, int y)
    {
        var wall = Go("Wall", Cell(x, y)).AddComponent<BoxCollider>();
        wall.center = new Vector3(0f, 0.75f, 0f);
        wall.size = new Vector3(0.2f, 1.5f, 1f);
    }

    // Runs along +x; the belt's trigger is a grandchild relaying stay and exit to the track.
    public static SpecialTrack Track(int x, int y, bool fast, bool playOnAwake = true)
    {
        var track = Special<SpecialTrack>(x, y);
        track.Speed = fast ? SpecialTrack.RunningTrackSpeed.Fast : SpecialTrack.RunningTrackSpeed.Slow;
        track.PlayOnAwake = playOnAwake;
        track.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
        var model = Go("RunningTrack" + track.Speed, track.transform);
        model.AddComponent<Animation>();
        var relay = Trigger(Go("belt", model.transform), 1f).AddComponent<BralatraUpwardOnTriggerEnterEvent>();
        relay.SecondParent = relay.SendStay = true;
        relay.SendEnter = false;
        return track;
    }

    public static SpecialButton Button(int x, int y, SpecialButton.LockType lockType, ISwitchable target = null, bool on = false)
    {
        var button = Special<SpecialButton>(x, y);
        button.Lock = lockType;
        button.Target = target;
        typeof(SpecialButton).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(button, on);
        Trigger(button.gameObject, 0.5f);
        var model = Go("Button", button.transform);
        model.AddComponent<AudioSource>();
        Go("btn", model.transform).AddComponent<MeshRenderer>();
        return button;
    }

    public static InteractiveBarier Barrier(int x, int y, bool inverse)
    {
        var barrier = Go("Barrier", Cell(x, y)).AddComponent<InteractiveBarier>();
        barrier.InverseState = inverse;
        barrier.gameObject.AddComponent<MeshRenderer>();
        Go("Door", barrier.transform);
        Go("Box", barrier.transform).AddComponent<BoxCollider>();
        Go("Flare", barrier.transform).AddComponent<LensFlare>();
        return barrier;
    }

    public static InteractiveDoorRotating Door(int x, int y)
    {
        var door = Go("Door", Cell(x, y)).AddComponent<InteractiveDoorRotating>();
        Go("Wing", door.transform);
        return door;
    }

    // A loose body (box, ball), able to hold buttons down when canPush.
    public static Rigidbody Body(string name, int x, int y, bool canPush)
    {
        var body = Go(name, Cell(x, y)).AddComponent<Rigidbody>();
        body.useGravity = false;
        body.mass = 10f;
        body.drag = 2f;
        body.gameObject.AddComponent<SphereCollider>().radius = 0.2f;
        if (canPush)
            body.gameObject.AddComponent<SpecialButtonCanPush>();
        return body;
    }

    static Transform Cell(int x, int y)
    {
        return GameObject.Find("Cell" + x + "-" + y).transform;
    }

    static T Special<T>(int x, int y) where T : BralatraSpecial
    {
        var special = Go(typeof(T).Name, Cell(x, y)).AddComponent<T>();
        Cell(x, y).GetComponent<BralatraCell>().Special = special;
        return special;
    }

    static GameObject Trigger(GameObject go, float size)
    {
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(size, 1f, size);
        return go;
    }

    static GameObject Go(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }
}
