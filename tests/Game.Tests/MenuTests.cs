/*
 * Drives the menu scripts through a 3dMenu scene built by hand. Each test writes values into the
 * BRALATRA_Obj2 store with Save, loads the menu with Menu, acts through SendMessage, clicks, taps
 * or time, and reads results back with Saved or from the widgets. The constructor turns off the
 * first-launch flag through reflection and calls Scenes, which registers Build as the 3dMenu
 * factory. Build lays out five level buttons on a map behind a mist, two chapter gates, two doors
 * with camera targets, and the panels the switcher toggles. The fields keep the pieces the
 * assertions read and are replaced on every menu load.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using FB = Facebook.StandIn;

public class MenuTests : GameTest
{
    GameObject main, selector, lotery, game, comics, doors, mapPanel, donate, loader;
    BralatraSwithPanelOnLoad gui; BralatraUnlockChapter unlock; nGuiPrePlay pre; Transform cam2, mist;
    nGuiProgressbar bar; SwitchCameraPos next; UILabel stars;

    public MenuTests()
    {
        // Private static flag cleared so the first-launch path runs only in the test that sets it
        // back to true.
        Static(typeof(BralatraSwithPanelOnLoad), "_firstLaunch", false);
        Scenes();
    }

    void Scenes()
    {
        // Clears the singleton left by an earlier build before the build list and factory are
        // registered again.
        BralatraSwithPanelOnLoad.Instance = null;
        Host.BuildScenes.AddRange(new[] { "Loader", "3dMenu", "1-1", "2-1" });
        Host.Scenes["3dMenu"] = Build;
    }

    /// <summary>
    /// Sets a private static field by name; GetField returns null for a wrong name, so the call
    /// then throws.
    /// </summary>
    static void Static(Type t, string f, object v) => t.GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, v);

    /// <summary>
    /// Creates an object under parent, or at the root when parent is null, with the given active
    /// state.
    /// </summary>
    static GameObject Go(GameObject parent, bool on = true, string n = "x")
    {
        var g = new GameObject(n);
        g.transform.parent = parent?.transform;
        g.SetActive(on);
        return g;
    }

    static T A<T>(GameObject parent, bool on = true, string n = "x") where T : Component => Go(parent, on, n).AddComponent<T>();

    static UISprite S(GameObject parent) => A<UISprite>(parent);

    /// <summary>
    /// Takes alternating keys and values, for example Save("attempts", 5, "Ticket", 3), and saves
    /// once at the end; an odd count throws on the missing value.
    /// </summary>
    static void Save(params object[] kv)
    {
        for (int i = 0; i < kv.Length; i += 2) new SafeNS("BRALATRA_Obj2").Set((string)kv[i], kv[i + 1]);
        SafeNS.Save();
    }

    /// <summary>
    /// Reloads the store before reading, so values the game saved are picked up.
    /// </summary>
    static T Saved<T>(string key) { SafeNS.Load(); return new SafeNS("BRALATRA_Obj2").Get<T>(key); }

    // The menu scene with the objects these scripts touch; the GUI root survives level loads.
    void Build()
    {
        var root = Go(null);
        gui = root.AddComponent<BralatraSwithPanelOnLoad>();
        gui.LevelInfo = ScriptableObject.CreateInstance<LevelInfo>();
        // Chapter and Level come from the name's digits, as in ScreenTest.Kept.
        var names = new[] { "1-1", "1-2", "1-3", "2-1", "3-1" };
        foreach (var n in names)
            gui.LevelInfo.LevelInfos.Add(new LevelInfo.LevelData { Name = n, Chapter = n[0] - '0', Level = n[2] - '0' });
        // P makes a panel under root unless another parent is given.
        UIPanel P(bool on = true, GameObject parent = null) => A<UIPanel>(parent ?? root, on);
        main = (gui.MainMenu = P()).gameObject;
        selector = (gui.ChapterSelector = P(false)).gameObject;
        gui.ConnectToFB = P(false); gui.Loading = P();
        game = (gui.Game = P(false)).gameObject;
        (gui.Fader = A<BralatraFader>(game)).gameObject.AddComponent<UILabel>();
        gui.LevelNum = A<UILabel>(root); gui.HiScore = A<UILabel>(root); gui.HiScoreSprite = S(root);
        gui.MusicMenu = A<AudioSource>(root); gui.MusicGame = A<AudioSource>(root); gui.MusicWin = A<AudioSource>(root);
        // Components under this inactive object only supply fields; Unity runs no scripts on an
        // inactive object.
        var off = Go(root, false);
        gui.PrePlay2 = A<nGuiPrePlay>(off); gui.PathBonusButton = A<NguiBonusButton>(off);
        bar = gui.StarProgressbar = A<nGuiProgressbar>(off);
        bar.Star1Sprite = bar.Star2Sprite = bar.Star3Sprite = bar.Alarm = S(off);
        bar.AlarmAudioSource = A<AudioSource>(off);
        gui.ComicsPerChapter = new[] { A<nGuiComics>(off) };
        comics = (gui.ComicsPerChapter[0].ThisPanel = P(false)).gameObject;
        var lot = A<BralatraLotery>(root, false);
        gui.Lotery = (lotery = lot.gameObject).AddComponent<UIPanel>();
        lot.Wait = lot.Error = lot.Later = S(lotery);
        lot.Cases = new Transform[0]; lot.Colliders = new Collider[0];
        lot.ColliderBack = A<BoxCollider>(lotery); lot.Lots = Go(lotery);
        var u = (unlock = A<BralatraUnlockChapter>(root, false)).gameObject;
        u.AddComponent<UIPanel>();
        (unlock.HideGO = A<BoxCollider>(u).gameObject).AddComponent<UISprite>();
        (unlock.UnlockWidget = S(u)).gameObject.AddComponent<BoxCollider>();
        // Three ticket sprites, each paired with an avatar loader on its own texture.
        unlock.Tickets = new[] { S(u), S(u), S(u) };
        unlock.AvatarLoaders = unlock.Tickets.Select(t => A<UITexture>(u).gameObject.AddComponent<AvatarLoader>()).ToArray();
        var gd = A<BralatraGenericDonate>(A<UICamera>(root).gameObject, false);
        gd.gameObject.AddComponent<UIPanel>();
        gd.TitleLabel = gd.DescriptionLabel = A<UILabel>(gd.gameObject);
        gd.WaitWidget = gd.NoConnectionWidget = gd.IconSprite = S(gd.gameObject);
        gd.Button = A<BoxCollider>(gd.gameObject).gameObject;
        var p = (pre = gui.PrePlay = A<nGuiPrePlay>(root, false)).gameObject;
        p.AddComponent<UIPanel>();
        pre.Title = A<UILabel>(p);
        pre.ErrorWidget = pre.ErrorNoWiFi = pre.ErrorNotAuthorized = pre.WaitWidget = S(p);
        pre.ItemGameObject = S(p).gameObject;
        pre.Grid = A<UIGrid>(A<SpringPanel>(p).gameObject.AddComponent<UIScrollView>().gameObject);
        pre.Star1 = S(p); pre.Star2 = S(p); pre.Star3 = S(p);
        var dn = A<BralatraDonate>(root, false);
        var donatePanel = (donate = dn.gameObject).AddComponent<UIPanel>();
        var mp = P(true, selector);
        // A clip region 200 wide gives half a view of 100, which is part of the camera clamp: 2000
        // − 100 − 56.5 = 1843.5.
        mp.baseClipRegion = new Vector4(0, 0, 200, 100);
        cam2 = A<UIDraggableCamera>(mapPanel = mp.gameObject).transform;
        var map = gui.Map = A<Map>(mapPanel);
        map.SecondCamera = cam2; cam2.GetComponent<UIDraggableCamera>().rootForBounds = map.transform;
        var m = map.Mist = A<Mist>(map.gameObject);
        // The Constraint child sits 150 to the right of the mist, so with the mist at 2000 the
        // drag bounds end at 2150.
        Go((mist = m.transform).gameObject, true, "Constraint").transform.localPosition = new Vector3(150, 0, 0);
        // Mist positions by chapter: with chapter 2 the furthest one open, the mist sits at the
        // second entry, 2000.
        m.PositionsPerChapter = new[] { 1000f, 2000f, 3000f, 3500f };
        m.ChaptersIcons = new[] { Go(root), Go(root), Go(root) };
        (stars = A<UILabel>(selector)).gameObject.AddComponent<StarsProgress>().Chapter = 1;
        foreach (var n in names)
        {
            var l = A<BralatraGuiLevel>(map.gameObject, true, n.Substring(2));
            var b = l.gameObject;
            // Chapter 1 buttons are 100 apart (1-1 at 0, 1-2 at 100, 1-3 at 200); the others sit
            // at (chapter − 1) × 1000 + 500, so 2-1 is at 1500 and 3-1 at 2500.
            b.transform.localPosition = new Vector3(n[0] == '1' ? (n[2] - '1') * 100 : (n[0] - '1') * 1000 + 500, 0, 0);
            l.ChapterNum = n[0] - '0';
            b.AddComponent<NGUISwitchMenu>().currentPanelObject = mapPanel;
            b.AddComponent<UIButtonScale>(); b.AddComponent<UIButtonOffset>(); b.AddComponent<UIPlaySound>();
            // Eight sprites: on-stars at 0 to 2, off-stars at 3 to 5, the lock at 6, and
            // Background at 7. Lock reads a child by these indexes.
            var s = Enumerable.Range(0, 8).Select(i => A<UISprite>(b, true, i == 7 ? "Background" : "s").gameObject).ToArray();
            l.Go1StarOn = s[0]; l.Go2StarOn = s[1]; l.Go3StarOn = s[2]; l.GoLock = s[6];
            l.Go1StarOff = s[3]; l.Go2StarOff = s[4]; l.Go3StarOff = s[5];
            l.ThisPanel = mp; l.DonatePanel = donatePanel; l.Donate = dn; l.PrePlay = pre;
        }
        for (int ch = 2; ch <= 3; ch++)
        {
            var g = A<nGuiGate>(map.gameObject);
            g.Chapter = ch; g.UnlockChapter = unlock;
            g.LockSprite = g.gameObject.AddComponent<UISprite>();
            g.gameObject.AddComponent<BoxCollider>();
            // Gates sit at ch × 1000 − 600: 1400 for chapter 2 and 2400 for chapter 3.
            g.transform.localPosition = new Vector3(ch * 1000 - 600, 0, 0);
        }
        // The 3D chapter selector: a door per chapter in front of the camera's view of it.
        A<Camera>(root);
        var fingers = A<FingerUpDetector>(root);
        doors = P().gameObject;
        var views = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            var d = A<Door>(root);
            // Doors at x 0 and x 10 with z 5; each door's view is at the same x with z 0, and its
            // inside target at z 20.
            d.transform.position = new Vector3(i * 10, 0, 5);
            d.gameObject.AddComponent<BoxCollider>();
            d.Chapter = i + 1; d.Detector = fingers; d.UnlockChapter = unlock;
            d.DonatePanel = new[] { donatePanel };
            (d.BackCollider = A<BoxCollider>(root)).center = Vector3.up * 100;
            d.Sound = A<AudioSource>(root);
            d.DoorTransform = Go(d.gameObject).transform;
            d.ChapterSelectorPanel = doors.GetComponent<UIPanel>();
            var sw = d.gameObject.AddComponent<NGUISwitchMenu>();
            sw.currentPanelObject = doors; sw.nextPanelObject = selector;
            var inside = Go(root).transform;
            inside.position = new Vector3(i * 10, 0, 20);
            d.gameObject.AddComponent<SwitchCameraPos>().Target = new[] { inside };
            (views[i] = Go(root).transform).position = new Vector3(i * 10, 0, 0);
        }
        next = A<SwitchCameraPos>(doors);
        // next and prev are paired, share the two views, and move in opposite directions.
        var prev = next.Pair = A<SwitchCameraPos>(doors);
        next.Target = prev.Target = views;
        next.SwitchMode = SwitchCameraPos.Mode.Next; prev.SwitchMode = SwitchCameraPos.Mode.Prev;
        next.Sprite = S(doors); prev.Sprite = S(doors);
        next.Sprites = prev.Sprites = new[] { S(doors), S(doors) };
    }

    /// <summary>
    /// Loads the menu and runs a frame; with map set, it turns on the chapter selector and runs one
    /// more frame so the map can set itself up.
    /// </summary>
    void Menu(bool map = false)
    {
        Application.LoadLevel("3dMenu");
        Host.Frame();
        if (map) selector.SetActive(true);
        Host.Frame();
    }

    /// <summary>
    /// Finds a button, including inactive ones, by chapter number and object name: "2-1" means
    /// ChapterNum 2 and name "1".
    /// </summary>
    GameObject Level(string chLvl) => gui.Map.GetComponentsInChildren<BralatraGuiLevel>(true)
        .First(l => l.ChapterNum + "-" + l.name == chLvl).gameObject;

    /// <summary>
    /// Alpha of a child sprite of the button: 6 is the lock, and 1 and 2 are the second and third
    /// on-stars.
    /// </summary>
    float Lock(string chLvl, int child = 6) => Level(chLvl).transform.GetChild(child).GetComponent<UISprite>().alpha;

    static bool NoExceptions => !Host.Log.Any(l => l.Contains("Exception:"));

    [Fact]
    public void First_launch_defaults_music_and_daily_lottery()
    {
        // Two launches with the first-launch flag set: the first with nothing saved, the second
        // after music was saved off and the lottery was marked as done.
        using var server = new GameServerHost();
        server.Start();
        Server.Url = server.Url;
        for (int launch = 0; launch < 2; launch++)
        {
            Static(typeof(BralatraSwithPanelOnLoad), "_firstLaunch", true);
            Menu();
            var until = DateTime.UtcNow.AddSeconds(10);
            // Steps frames for up to 10 s of real time, until the internet time line is logged.
            while (!Host.Log.Any(l => l.StartsWith("Internet time")) && DateTime.UtcNow < until) { Host.Frame(); Thread.Sleep(5); }
            // Attempts default to 10.
            Assert.Equal(10, Saved<int>("attempts"));
            Assert.True(gui.MusicMenu.isPlaying && !gui.MusicGame.isPlaying);
            // Music is muted only on the second launch, and the lottery replaces the main menu
            // only on the first.
            Assert.Equal(launch == 1, gui.MusicMenu.mute);
            Assert.Equal(launch == 0, lotery.activeSelf && !main.activeSelf);
                TimeActivator.Save("lotery", 1, 0, DateTime.UtcNow);
            Save("music", false);
            // Reset and Restart clear the host; Scenes then registers the menu again for the next
            // launch.
            Host.Reset();
            Restart();
            Scenes();
        }
    }

    [Fact]
    public void TargetChapter_opens_selector_centred_with_unlock_panel()
    {
        // Chapter 2 is open; TargetChapter 3 with UnclockNextChapter opens the selector at once
        // and the chapter 3 unlock panel within 0.6 s.
        Save("_unlckch2", true, "attempts", 5);
        BralatraSwithPanelOnLoad.TargetChapter = 3;
        BralatraSwithPanelOnLoad.UnclockNextChapter = true;
        Menu();
        Assert.True(selector.activeSelf && !main.activeSelf);
        Host.Run(0.6f);
        Assert.True(unlock.gameObject.activeSelf && unlock.Chapter == 3);
        // Gate 3 at 2400 stops at mist 2000 less half the view and 56.5.
        Assert.Equal(1843.5f, cam2.localPosition.x, 2);
        Assert.True(NoExceptions);
    }

    [Fact]
    public void Level_load_shows_number_comics_once_high_score_resets_bar()
    {
        // A high score of 1234.4 must show as "1234".
        Save("lvl_1-1_hs", 1234.4, "attempts", 5);
        Menu();
        // A non-zero LevelTime that the level load must reset to 0.
        bar.LevelTime = 7;
        Application.LoadLevel("1-1");
        Host.Run(0.1f);
        Assert.Equal("1-1", gui.LevelNum.text);
        // The first load of a chapter shows its comics; the second load of the same level goes
        // straight to the game panel.
        Assert.True(comics.activeSelf && !game.activeSelf);
        Assert.Equal("1234", gui.HiScore.text);
        Assert.True(bar.LevelTime == 0 && gui.MusicGame.isPlaying && !gui.MusicMenu.isPlaying);
        comics.SetActive(false);
        Application.LoadLevel("1-1");
        Host.Run(0.1f);
        Assert.True(game.activeSelf && !comics.activeSelf && NoExceptions);
    }

    [Fact]
    public void Map_opens_at_saved_offset_clamped_by_mist_and_counts_stars()
    {
        // Chapter 1 counts only 1-1 and 1-20, 3 + 2 = 5 of 60; GetStarsAll gives 6, that is 3 + 2
        // + 1, leaving out the 5-1 entry.
        Save("_unlckch2", true, "mapOffsetCh", 3, "mapOffsetLvl", 1, "lvl_1-1_stars", 3, "lvl_1-20_stars", 2, "lvl_2-5_stars", 1, "lvl_5-1_stars", 3);
        Menu(true);
        Assert.Equal("5/60", stars.text);
        Assert.Equal(6, StarsProgress.GetStarsAll());
        // The saved offset points at 3-1 (x 2500), but with only chapter 2 open the camera is held
        // at 1843.5 and the mist stays at 2000.
        Assert.Equal(1843.5f, cam2.localPosition.x, 2);
        Assert.Equal(2000, mist.localPosition.x);
        var drag = cam2.GetComponent<UIDraggableCamera>();
        Assert.True(drag.UseCustomBounds && drag.CustomBounds.max.x == 2150);
        Assert.True(gui.Map.Mist.ChaptersIcons[1].activeSelf && !gui.Map.Mist.ChaptersIcons[2].activeSelf);
        Save("_unlckch3", true, "_unlckch4", true);
        selector.SetActive(false);
        selector.SetActive(true);
        // With chapters 3 and 4 open, re-enabling the selector lets the camera reach 3-1 at 2500.
        Assert.Equal(2500, cam2.localPosition.x, 2);
    }

    [Fact]
    public void Level_buttons_lock_without_previous_stars_or_chapter()
    {
        // 1-1 has 2 stars and no attempts are left.
        Save("lvl_1-1_stars", 2, "attempts", 0);
        Menu(true);
        // 1-1 shows its first two stars and no lock; 1-2 opens through 1-1's stars; 1-3 stays
        // locked without stars on 1-2, and 2-1 without chapter 2.
        Assert.True(Lock("1-1", 1) == 1 && Lock("1-1", 2) == 0 && Lock("1-1") == 0);
        Assert.True(Lock("1-2") == 0 && Lock("1-3") == 1 && Lock("2-1") == 1);
        NguiLoading.LevelName = null;
        // A locked button does nothing: the map stays and no level is chosen.
        Level("1-3").SendMessage("OnClick");
        Assert.True(mapPanel.activeSelf && NguiLoading.LevelName == null);
        // With zero attempts, an open level leads to donate, with the map panel as its way back.
        Level("1-2").SendMessage("OnClick");
        Assert.True(donate.activeSelf && !pre.gameObject.activeSelf);
        Assert.Same(mapPanel.GetComponent<UIPanel>(), donate.GetComponent<BralatraDonate>().LastPanel);
    }

    [Fact]
    public void Gate_locks_until_previous_chapter_done_three_tickets_unlock()
    {
        // Three tickets are saved; gate 2 stays locked until 1-20 has a star, and the gate
        // re-checks only when it is enabled again.
        Save("attempts", 5, "Ticket", 3);
        Menu(true);
        var gate = gui.Map.GetComponentsInChildren<nGuiGate>().First(g => g.Chapter == 2);
        Assert.True(gate.LockSprite.alpha == 1 && !gate.GetComponent<Collider>().enabled);
        Save("lvl_1-20_stars", 1);
        gate.gameObject.SetActive(false);
        gate.gameObject.SetActive(true);
        Assert.True(gate.LockSprite.alpha == 0 && gate.GetComponent<Collider>().enabled);
        // The click opens the unlock panel, spends all three tickets and unlocks chapter 2.
        gate.SendMessage("OnClick");
        Assert.True(unlock.gameObject.activeSelf && !gate.gameObject.activeSelf);
        Assert.True(Saved<int>("Ticket") == 0 && Saved<bool>("_unlckch2") && Lock("2-1") == 0);
    }

    [Fact]
    public void Unlock_polls_friend_tickets_unlocks_with_three_senders_Ask_Buy()
    {
        // A logged-in user with three ticket requests from two senders.
        FB.Me = new FacebookUser { Id = "me" };
        FB.SessionValid = true;
        void Ticket(string from) => FB.Requests.Add(new FacebookRequest { FromId = from, FromName = from, Message = "", Data = "Ticket" });
        Ticket("a"); Ticket("a"); Ticket("b");
        Menu();
        unlock.Chapter = 2;
        unlock.gameObject.SetActive(true);
        Host.Run(0.1f);
        // The duplicate request from "a" is consumed, leaving 2, and two ticket sprites light up.
        Assert.Equal(2, FB.Requests.Count);
        Assert.Equal(new[] { 1f, 1f, 0f }, unlock.Tickets.Select(t => t.alpha));
        // A third sender completes the unlock between 14.6 and 15.6 s, and then all requests are
        // consumed.
        Ticket("c");
        Host.Run(14.5f);
        Assert.False(Saved<bool>("_unlckch2"));
        Host.Run(1);
        Assert.True(Saved<bool>("_unlckch2") && NoExceptions);
        Assert.Empty(FB.Requests);
        // Once the chapter is open, a new request is left alone for 16 s.
        Ticket("d");
        Host.Run(16);
        Assert.Single(FB.Requests);
        // Ask opens an apprequests dialog with data TicketRequest; Buy closes the panel and opens
        // the generic donate with the ticket icon.
        unlock.SendMessage("Ask");
        Assert.Equal("TicketRequest", FB.Dialogs.Single(d => d.Key == "apprequests").Value["data"]);
        unlock.SendMessage("Buy");
        Assert.True(!unlock.gameObject.activeSelf && UnityEngine.Object.FindObjectOfType<BralatraGenericDonate>().IconSprite.spriteName == "ticket");
    }

    /// <summary>
    /// Presses and releases finger 0 at the screen centre, with one frame between the two.
    /// </summary>
    static void Tap()
    {
        var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        FingerGestures.StandInTouch(0, true, centre);
        Host.Frame();
        FingerGestures.StandInTouch(0, false, centre);
    }

    [Fact]
    public void Door_opens_open_chapter_arrows_move_camera_locked_door_unlock()
    {
        Menu();
        // The camera starts at the first door's view, so prev's sprite is hidden.
        Assert.Equal(0, next.Pair.Sprite.alpha);
        // Tapping opens door 1; after 2 s the camera is inside at z 20 and the selector shows.
        Tap();
        Assert.True(Door.IsOpening);
        Host.Run(2);
        Assert.True(selector.activeSelf && !doors.activeSelf);
        Assert.Equal(20, Camera.main.transform.position.z, 3);
        doors.SetActive(true);
        // Two Next clicks end at the second view, x 10, without wrapping; next's sprite hides and
        // prev's shows.
        next.OnClick();
        next.OnClick();
        Assert.Equal(10, Camera.main.transform.position.x, 3);
        Assert.Equal(new[] { "Chsel_SmallBullet", "Chsel_BigBullet" }, next.Sprites.Select(s => s.spriteName));
        Assert.True(next.Sprite.alpha == 0 && next.Pair.Sprite.alpha == 1);
        // Tapping the locked chapter 2 door opens its unlock panel instead of the selector.
        Tap();
        Assert.True(unlock.gameObject.activeSelf && !doors.activeSelf && unlock.Chapter == 2);
    }

    [Fact]
    public void Back_from_level_returns_to_menu_chapter_selector()
    {
        // The 2-1 scene holds a back button whose next panel is an inactive loader object.
        Host.Scenes["2-1"] = () =>
        {
            var b = A<NGUISwitchMenu>(null, true, "ToMenu");
            b.gameObject.AddComponent<BralatraSwitchChapterPanel>();
            b.nextPanelObject = loader = Go(null, false);
        };
        Save("attempts", 5, "tutor_spol_2-1", true);
        Menu();
        Application.LoadLevel("2-1");
        Host.Run(0.1f);
        // Going back activates the loader; loading the level it names then keeps a single switcher
        // and opens the chapter selector.
        GameObject.Find("ToMenu").SendMessage("OnClick");
        Assert.True(loader.activeSelf);
        Application.LoadLevel(NguiLoading.LevelName);
        Host.Run(0.1f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<BralatraSwithPanelOnLoad>());
        Assert.True(selector.activeSelf && !main.activeSelf);
    }

    [Fact]
    public void Level_button_opens_preplay_Play_spends_attempt_past_tutorial_Close()
    {
        // Chapter 2 is open and 2-1 has 2 stars, so the pre-play panel shows two Win_Star sprites
        // and one star_off and saves 1 as the map offset level.
        Save("attempts", 5, "lvl_2-1_stars", 2, "_unlckch2", true);
        Menu(true);
        Level("2-1").SendMessage("OnClick");
        Assert.True(pre.gameObject.activeSelf && NguiLoading.LevelName == "2-1" && pre.Title.text.EndsWith(" 2-1"));
        Assert.Equal(1, Saved<int>("mapOffsetLvl"));
        Assert.Equal(new[] { "Win_Star", "Win_Star", "star_off" }, new[] { pre.Star1, pre.Star2, pre.Star3 }.Select(s => s.spriteName));
        // Play spends one attempt (5 to 4) and hides the map; Close brings the map back.
        pre.SendMessage("Play");
        Assert.True(Saved<int>("attempts") == 4 && !mapPanel.activeSelf);
        pre.SendMessage("Close");
        Assert.True(mapPanel.activeSelf && !pre.gameObject.activeSelf);
        // Playing 1-1 does not spend an attempt: attempts stay at 4.
        Level("1-1").SendMessage("OnClick");
        pre.SendMessage("Play");
        Assert.Equal(4, Saved<int>("attempts"));
    }
}
