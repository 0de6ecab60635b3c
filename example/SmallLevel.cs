/*
 * Builds one small test level in code, in the shape its scene would have: a UI holder with all its
 * panels, labels and audio wired, the managers, a root with a 6x3 grid of cells, and the pieces
 * placed by a content callback. Register maps every level name to the same builder, and Load
 * enters a level through Application.LoadLevel, which runs that builder. The piece helpers
 * (Player, Bed, Cat, Heater) index the grid that the current Build made, so they are only usable
 * from inside content. Walk then drives the built player with joystick input frame by frame.
 */
using System;
using UnityEngine;

// The objects of one small level as its scene holds them, given their settings as the scene would:
// the panel holder (levels, panels, labels, audio), the managers, a board of cells with a player and
// the bed of its group. Placeholder prefabs and art are blank. The start and the tests build from here.
public static class SmallLevel
{
    /// <summary>
    /// The default level for Load, and the level whose saved keys Program reads.
    /// </summary>
    public const string Name = "2-2";
    public const string Menu = "3dMenu";
    // Build order: 0 the first scene, 1 the menu (the holder treats index 1 as the menu), then the levels.
    public static readonly string[] Levels = { "1-4", "1-5", "2-2", "2-3", "r2-3" };
    // The player's animator controller: it goes to the bed state once "Sleep" is set.
    public static readonly AnimatorController PlayerController = new AnimatorController("Idle").When("Sleep", true, "Hrap");

    /// <summary>
    /// Cell transforms from the latest Build, indexed [x, y] with x in 0..5 and y in 0..2; each
    /// piece helper reads it, so calling one before Build, or with coordinates outside that range,
    /// has no cell to use.
    /// </summary>
    static Transform[,] _cells;

    // Registers every level's builder under its name; content places the pieces (default: Default).
    public static void Register(Action content = null)
    {
        // Clearing first keeps repeated Register calls from stacking entries. The order gives
        // start index 0, the menu 1, and the levels 2 to 6, so "2-2" is at index 4.
        Host.BuildScenes.Clear();
        Host.BuildScenes.Add("start");
        Host.BuildScenes.Add(Menu);
        foreach (string name in Levels)
        {
            Host.BuildScenes.Add(name);
            // Every level gets the same board; a null content is swapped for Default when the
            // level builds, not when it registers.
            Host.Scenes[name] = () => Build(content ?? Default);
        }
    }

    // Enters a level the way the game does, through Application.LoadLevel (OnLevelWasLoaded -> LoadComplete).
    public static void Load(string name = Name)
    {
        Application.LoadLevel(name);
        // One Host frame runs before Load returns, so the caller reads the level after that frame.
        Host.Frame();
    }

    public static void Default()
    {
        // Player and bed share group Green and row 1, three cells apart along x.
        Player(1, 1, MovableGroup.Green);
        Bed(4, 1, MovableGroup.Green);
    }

    public static void Build(Action content)
    {
        // The UI holder is made before the managers and the root.
        Holder();
        Go("GameManager", null).AddComponent<BralatraGameManager>();
        Go("InputManager", null).AddComponent<BralatraInputManager>();
        var root = Go("Root", null).AddComponent<BralatraRoot>();
        // With MaxScore 1000, the star fractions give 900 for three stars, 600 for two and 300 for
        // one, and the score drains to 0 over 30 seconds.
        root.MaxScore = 1000f;
        root.RunnerTime = 30f;
        root.Star1 = 0.9f;
        root.Star2 = 0.6f;
        root.Star3 = 0.3f;
        // The 6x3 grid sits in the corner of the root's 15x15 slots; the other slots stay empty.
        _cells = new Transform[6, 3];
        for (int x = 0; x < 6; x++)
        {
            for (int y = 0; y < 3; y++)
            {
                var cell = Add<BralatraCell>("Cell" + x + "-" + y, root.transform);
                cell.Coords = new Point2(x, y);
                // Grid y becomes world z, so cell (4, 1) stands at (4, 0, 1), and Walk steers in
                // the x/z plane to match.
                cell.transform.position = new Vector3(x, 0f, y);
                _cells[x, y] = cell.transform;
            }
        }
        // Content must place pieces before CollectCells, which reads every cell's Coords into the
        // root's slots, e.g. cell (4, 1) into slot 4 + 1 * 15 = 19.
        content();
        root.CollectCells();
    }

    public static MovablePlayer Player(int x, int y, MovableGroup group)
    {
        // Go zeroes the local position, so the player sits exactly on its cell.
        var player = Add<MovablePlayer>("Player", _cells[x, y]);
        player.Group = group;
        // The animator child is named after the group, e.g. "PlayerGreen", and carries the body,
        // collider and controller.
        var animator = Add<Animator>("Player" + group, player.transform);
        animator.controller = PlayerController;
        var body = animator.gameObject.AddComponent<Rigidbody>();
        body.mass = 25f;
        body.drag = 10f;
        body.useGravity = false;
        animator.gameObject.AddComponent<SphereCollider>().radius = 0.3f;
        animator.gameObject.AddComponent<BralatraMovingStarted>();
        var fire = Go("Fire", animator.transform);
        Add<ParticleEmitter>("Flame", fire.transform);
        // The fire child is built with its emitter but starts inactive.
        fire.SetActive(false);
        return player;
    }

    public static SpecialFinish Bed(int x, int y, MovableGroup group)
    {
        var bed = Add<SpecialFinish>("Finish", _cells[x, y]);
        bed.Group = group;
        var box = bed.gameObject.AddComponent<BoxCollider>();
        // The bed's box is a trigger: it reports overlaps without pushing the player.
        box.isTrigger = true;
        box.size = new Vector3(0.6f, 1f, 0.6f);
        // The model child is named after the group, e.g. "FinishGreen", with "bed" and "Fin"
        // children under it.
        var model = Go("Finish" + group, bed.transform);
        Go("bed", model.transform);
        Go("Fin", model.transform);
        return bed;
    }

    public static SpecialCat Cat(int x, int y)
    {
        var cat = Add<SpecialCat>("Cat", _cells[x, y]);
        // The cat's collider is also a trigger.
        cat.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        var model = Add<Animator>("Cat", cat.transform);
        // The cat model gets two audio children and a particle child.
        Add<AudioSource>("wizg", model.transform);
        Add<AudioSource>("urchanie", model.transform);
        Add<ParticleSystem>("zzz", model.transform);
        return cat;
    }

    // The heater's trigger is its model's collider, part of the tile's (kinematic) body.
    public static SpecialPulse Heater(int x, int y)
    {
        var heater = Add<SpecialPulse>("Heater", _cells[x, y]);
        heater.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var model = Add<BoxCollider>("Heater", heater.transform);
        model.isTrigger = true;
        Add<MeshRenderer>("heat", model.transform);
        return heater;
    }

    // Steers with the joystick toward target (the player's animator child follows it) until done.
    public static bool Walk(Vector3 target, Func<bool> done, float maxSeconds = 20f)
    {
        Transform player = UnityEngine.Object.FindObjectOfType<MovablePlayer>().AnimatorTransform;
        // Each frame the input is set before done is checked. From (1, 0, 1) to (4, 0, 1) the
        // offset is (3, 0, 0) and the input (1, 0); within 0.05 units the input drops to zero so
        // the player stops rather than overshooting back and forth.
        bool ok = Host.RunUntil(() =>
        {
            Vector3 d = target - player.position;
            nGuiJoystick.Input = d.magnitude > 0.05f ? new Vector2(d.x, d.z).normalized : Vector2.zero;
            return done();
        }, maxSeconds);
        // Input is zeroed whether the goal was met or time ran out, so the player does not keep
        // walking in later frames.
        nGuiJoystick.Input = Vector2.zero;
        return ok;
    }

    static void Holder()
    {
        var h = Go("UI Root", null).AddComponent<BralatraSwithPanelOnLoad>();
        Transform t = h.transform;
        t.gameObject.AddComponent<UIRoot>();
        h.LevelInfo = ScriptableObject.CreateInstance<LevelInfo>();
        for (int i = 0; i < Levels.Length; i++)
        {
            // "1-4" gives chapter 1, level 4; "r2-3" loses its r and gives chapter 2, and the
            // StartsWith check sets its level to 4.
            string[] parts = Levels[i].TrimStart('r').Split('-');
            // "r2-3" is the runner level listed after 2-3 (chapter 2, level 4).
            int level = Levels[i].StartsWith("r") ? 4 : int.Parse(parts[1]);
            h.LevelInfo.LevelInfos.Add(new LevelInfo.LevelData { Name = Levels[i], Chapter = int.Parse(parts[0]), Level = level });
        }
        h.MusicMenu = Add<AudioSource>("MusicMenu", t);
        h.MusicGame = Add<AudioSource>("MusicGame", t);
        h.MusicWin = Add<AudioSource>("MusicWin", t);
        h.Bormotanie = Add<AudioSource>("Bormotanie", t);
        h.Hrap = Add<AudioSource>("Hrap", t);
        h.LevelNum = Add<UILabel>("LevelNum", t);
        h.HiScore = Add<UILabel>("HiScore", t);
        h.HiScoreSprite = Add<UISprite>("HiScoreSprite", t);
        // Hidden builds each panel inactive, while the holder still keeps a reference to it.
        h.PrePlay = Hidden<nGuiPrePlay>("PrePlay", t);
        h.PrePlay2 = Hidden<nGuiPrePlay>("PrePlay2", t);
        h.PathBonusButton = Hidden<NguiBonusButton>("PathBonus", t);
        h.ChapterEndComics = new[] { Hidden<UIPanel>("ChapterEnd1", t), Hidden<UIPanel>("ChapterEnd2", t) };

        // The fader and the star progress bar live inside the hidden Game panel.
        h.Game = Hidden<UIPanel>("Game", t);
        h.Fader = Add<BralatraFader>("Fader", h.Game.transform);
        h.Fader.gameObject.AddComponent<UILabel>();
        h.StarProgressbar = Progressbar(h.Game.transform);

        h.Loading = Hidden<UIPanel>("Loading", t);
        // The loading panel carries the loader itself, with its tip label, slider and two picture
        // textures as children.
        var loading = h.Loading.gameObject.AddComponent<NguiLoading>();
        loading.TipOfDayLabel = Add<UILabel>("Tip", h.Loading.transform);
        loading.Tips = new TextAsset("");
        loading.Slider = Add<UISlider>("Slider", h.Loading.transform);
        loading.UiTexture1 = Add<UITexture>("Picture1", h.Loading.transform);
        loading.UiTexture2 = Add<UITexture>("Picture2", h.Loading.transform);
        loading.Prefixes = new[] { "c1_", "c2_" };

        var donatePanel = Hidden<UIPanel>("Donate", t);
        // The donate component sits on its own panel and refers back to it.
        h.Donate = donatePanel.gameObject.AddComponent<BralatraDonate>();
        h.Donate.ThisPanel = donatePanel;
        h.Donate.Wait = Go("Wait", donatePanel.transform);
        h.Donate.Off = Go("Off", donatePanel.transform);
        h.Donate.Label = Add<UILabel>("Label", donatePanel.transform);

        h.Win = Hidden<UIPanel>("Win", t);
        Transform w = h.Win.transform;
        var f = h.Win.gameObject.AddComponent<FinishController>();
        f.Star1 = Add<UISprite>("Star1", w);
        f.Star2 = Add<UISprite>("Star2", w);
        f.Star3 = Add<UISprite>("Star3", w);
        f.Bear1 = Add<UISprite>("Bear1", w);
        f.Bear2 = Add<UISprite>("Bear2", w);
        f.Bear3 = Add<UISprite>("Bear3", w);
        f.NewHS = Add<UISprite>("NewHS", w);
        f.ParticlesStar1 = Add<ParticleSystem>("Particles1", w);
        f.ParticlesStar2 = Add<ParticleSystem>("Particles2", w);
        f.ParticlesStar3 = Add<ParticleSystem>("Particles3", w);
        f.WinSplashes = Add<UILabel>("WinTitle", w);
        f.ScoreLabel = Add<UILabel>("Score", w);
        f.AudioStars = Add<AudioSource>("AudioStars", w);
        f.AudioHiScore = Add<AudioSource>("AudioHiScore", w);
        // Next and Retry get the same loading, win and donate references, and each one's switch
        // menu treats the Win panel as the current panel.
        var next = Add<BralatraNext>("Next", w);
        next.LoadingPanel = h.Loading;
        next.ThisPanel = h.Win;
        next.DonatePanel = donatePanel;
        next.Donate = h.Donate;
        next.gameObject.AddComponent<NGUISwitchMenu>().currentPanelObject = h.Win.gameObject;
        var retry = Add<BralatraRetry>("Retry", w);
        retry.LoadingPanel = h.Loading;
        retry.ThisPanel = h.Win;
        retry.DonatePanel = donatePanel;
        retry.Donate = h.Donate;
        retry.gameObject.AddComponent<NGUISwitchMenu>().currentPanelObject = h.Win.gameObject;
    }

    static nGuiProgressbar Progressbar(Transform parent)
    {
        var go = Go("Progressbar", parent);
        go.AddComponent<UISlider>();
        var bar = go.AddComponent<nGuiProgressbar>();
        // The bar's star, enemy, player, fore, frozen and alarm sprites are all children of the
        // bar object.
        bar.Bounds = new Vector2(200f, -200f);
        bar.Star1Sprite = Add<UISprite>("Star1", go.transform);
        bar.Star2Sprite = Add<UISprite>("Star2", go.transform);
        bar.Star3Sprite = Add<UISprite>("Star3", go.transform);
        bar.EnemySprite = Add<UISprite>("Enemy", go.transform);
        bar.PlayerSprite = Add<UISprite>("Player", go.transform);
        bar.ForeSprite = Add<UISprite>("Fore", go.transform);
        bar.Frozen = Add<UISprite>("Frozen", go.transform);
        bar.Alarm = Add<UISprite>("Alarm", go.transform);
        bar.AlarmAudioSource = Add<AudioSource>("AlarmSound", go.transform);
        return bar;
    }

    public static GameObject Go(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Without a parent the object stays at the scene's top level.
        if (parent != null)
            go.transform.parent = parent;
        // A zero local position puts a child at its parent's origin.
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Go(name, parent).AddComponent<T>();
    }

    static T Hidden<T>(string name, Transform parent) where T : Component
    {
        var c = Add<T>(name, parent);
        // The object is deactivated after AddComponent, so the component exists but its object
        // starts inactive.
        c.gameObject.SetActive(false);
        return c;
    }
}
