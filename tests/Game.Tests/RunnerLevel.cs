using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// A runner level ("r2-3") as its scene holds it: the start's holder, managers and players (example/SmallLevel), the
// monster, two cameras and a SleepRunner whose segments are data saved (RunnerHelper.Save) from a BralatraRoot built
// as the level editor would. Placeholder prefabs are blank objects with the children the code looks up.
public static class RunnerLevel
{
    static Transform _edit;

    // A program start: no objects or listeners, the game's statics as at launch, default saves, a fixed seed.
    public static void Fresh()
    {
        GameTest.Launch();
        BralatraSwithPanelOnLoad.ApplyDefaultSave();
        UnityEngine.Random.seed = 5;
        Host.Build(Prefabs);
    }

    // Players are (lane, z, group) where they stand at the start.
    public static SleepRunner Play(Segment start, Segment[] segments, float[] chances, Segment finish, Action<SleepRunner> set, params (int x, float z, MovableGroup g)[] players)
    {
        SmallLevel.Register(() =>
        {
            // The pause button sits in "[P] Game" under the UI root's first child.
            SmallLevel.Go("Pause", SmallLevel.Go("[P] Game", Object.FindObjectOfType<UIRoot>().transform.GetChild(0)).transform).AddComponent<nGuiOnPause>();
            var r = SmallLevel.Go("Runner", null).AddComponent<SleepRunner>();
            r.MainCamera = SmallLevel.Go("Main Camera", null).AddComponent<Camera>();
            r.BackCamera = SmallLevel.Go("Back Camera", null).AddComponent<Camera>();
            r.Monster = SmallLevel.Go("Monster", null).transform;
            SmallLevel.Go("Model", r.Monster).AddComponent<Animator>();
            r.Players = players.Select(p =>
            {
                var a = SmallLevel.Player(0, 0, p.g).GetComponentInChildren<Animator>().transform;
                a.position = new Vector3(p.x, 0f, p.z);
                return a;
            }).ToArray();
            r.SegmentStart = start;
            r.SegmentsEasyToHard = segments;
            r.SegmentsChance = chances;
            r.SegmentFinish = finish;
            r.TotalHeight = 10;
            r.MosterSpeed = 0.3f;
            set?.Invoke(r);
        });
        SmallLevel.Load("r2-3");
        Host.Frame();
        return SleepRunner.Instance;
    }

    // The level editor: cells under a BralatraRoot of their own, saved into a segment.
    public static Segment Edit(Action content)
    {
        Host.Build(() =>
        {
            _edit = SmallLevel.Go("Editor", null).AddComponent<BralatraRoot>().transform;
            content();
        });
        Segment segment;
        RunnerHelper.Save(out segment);
        Object.DestroyImmediate(_edit.gameObject);
        return segment;
    }

    // Rows first..last of the three lanes.
    public static Segment Rows(int first, int last, Action content = null)
    {
        return Edit(() =>
        {
            for (int i = first * 3; i < last * 3 + 3; i++)
                Cell(i % 3, i / 3);
            content?.Invoke();
        });
    }

    public static BralatraCell Cell(int x, int y, int rotation = 0)
    {
        var cell = SmallLevel.Go("Cell", _edit).AddComponent<BralatraCell>();
        cell.Coords = new Point2(x, y);
        cell.transform.position = new Vector3(x, 0f, y);
        cell.PrefabFloor = "default";
        cell.Rotation = rotation;
        return cell;
    }

    public static BralatraCell At(int x, int y)
    {
        return _edit.GetComponentsInChildren<BralatraCell>().First(c => c.Coords.X == x && c.Coords.Y == y);
    }

    // A special (or movable) as the editor places one: the component and its settings, its model, Setup.
    public static T Put<T>(BralatraCell cell, Action<T> set = null) where T : MonoBehaviour
    {
        var item = SmallLevel.Go(typeof(T).Name, cell.transform).AddComponent<T>();
        set?.Invoke(item);
        dynamic d = item;
        ((GameObject)Object.Instantiate(d.GetPrefab())).transform.parent = item.transform;
        d.Setup();
        if (item is BralatraSpecial)
            cell.Special = item as BralatraSpecial;
        return item;
    }

    public static Transform Interior(BralatraCell cell, string name, Vector3 offset)
    {
        cell.Obstacle = name;
        var t = ((GameObject)Object.Instantiate(Resources.Load("Interior/" + name))).transform;
        t.name = "Interior";
        t.parent = cell.transform;
        t.localPosition = offset;
        t.localRotation = Quaternion.Euler(0f, cell.Rotation, 0f);
        return t;
    }

    static void Prefabs()
    {
        var floor = Asset("Runner_Floor_Wood", typeof(PoolDespawn), typeof(MeshRenderer)).AddComponent<BoxCollider>();
        floor.center = new Vector3(0f, -0.05f, 0f);
        floor.size = new Vector3(1f, 0.1f, 1f);
        var bear = Asset("Misc/Bear", typeof(MeshRenderer), typeof(BoxCollider)).AddComponent<ScoreAdder>();
        bear.IdleParticle = SmallLevel.Go("Idle", bear.transform).AddComponent<ParticleSystem>();
        var finish = Asset("FinishPlayer/RunnerFinish", typeof(BoxCollider)).AddComponent<BralatraUpwardOnTriggerEnterEvent>();
        finish.SendStay = finish.GetComponent<BoxCollider>().isTrigger = true;
        finish.SendEnter = finish.SendExit = false;
        finish.GetComponent<BoxCollider>().size = new Vector3(3f, 1f, 1f);
        SmallLevel.Go("Door", finish.transform).AddComponent<RunnerFinishDoor>();
        SmallLevel.Go("Emitter", SmallLevel.Go("Fire", Asset("FinishPlayer/PlayerGreen", typeof(Animator), typeof(Rigidbody)).transform).transform).AddComponent<ParticleEmitter>();
        Asset("TP/TpBidirectRed");
        SmallLevel.Go("heat", Asset("Misc/Tan", typeof(BoxCollider)).transform).AddComponent<MeshRenderer>();
        Asset("Misc/NewRunningTrackSlow", typeof(BoxCollider));
        SmallLevel.Go("btn", Asset("Misc/ButtonClock").transform).AddComponent<MeshRenderer>();
        var head = SmallLevel.Go("head", SmallLevel.Go("base", Asset("Misc/Attractor_Fan").transform).transform);
        head.AddComponent<Animator>();
        SmallLevel.Go("mesh", SmallLevel.Go("wind", head.transform).transform).AddComponent<MeshRenderer>();
        var sofa = Asset("Interior/Sofa", typeof(BoxCollider), typeof(InteriorAchievement)).AddComponent<Rigidbody>();
        sofa.GetComponent<InteriorAchievement>().IsBig = true;
        sofa.useGravity = false;
        var barrier = Asset("Interior/Barrier", typeof(MeshRenderer), typeof(InteractiveBarier)).transform;
        SmallLevel.Go("Door", barrier);
        SmallLevel.Go("Box", barrier).AddComponent<BoxCollider>();
        SmallLevel.Go("Flare", barrier).AddComponent<LensFlare>();
    }

    static GameObject Asset(string path, params Type[] components)
    {
        var go = new GameObject(path.Split('/').Last(), components);
        Host.RegisterResource(path, go);
        return go;
    }
}
