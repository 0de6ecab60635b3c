/*
 * Server flows are run through Server calls, and Pump drives frames until a condition holds. The
 * tests cover Facebook login with high-score upload, login-streak rewards, the server-time
 * lottery, level score reports, the pre-play friends list, and merging server saves. LogIn is the
 * shared setup. It gives the Facebook user two installed friends, builds the panels object kept
 * across loads, loads the menu, and waits for the login and friend avatar steps in the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ServerFlowTests : ServerTest
{
    /// <summary>
    /// One SafeNS namespace under AppName is shared by every test in the class.
    /// </summary>
    static readonly SafeNS Ns = new SafeNS(BralatraGameManager.AppName);
    BralatraSwithPanelOnLoad _panels;

    static LevelInfo Levels()
    {
        // Holds only level 1-2, chapter 1 level 2, and Init runs after the level is added.
        var info = ScriptableObject.CreateInstance<LevelInfo>();
        info.LevelInfos.Add(new LevelInfo.LevelData { Name = "1-2", Chapter = 1, Level = 2 });
        info.Init();
        return info;
    }

    static ScoreItem[] Scores(string level, params string[] ids)
    {
        ScoreItem[] items = null;
        // items stays null until the callback fires, which ends the Pump.
        Server.Scores(level, ids, s => items = s.ToArray());
        Pump(() => items != null);
        return items;
    }

    static void Report(string id, int score, int level = 2)
    {
        bool? done = null;
        // Reports chapter 1 with id as both ids. Only a true result ends the wait.
        Server.ScoreReport(id, id, 1, level, score, b => done = b);
        Pump(() => done == true);
    }

    // The player opens the menu with a valid Facebook session; the game logs in to its server.
    BralatraFacebook LogIn()
    {
        Facebook.StandIn.Me = new FacebookUser { Id = "me", Name = "Ann", Birthday = new DateTime(2000, 1, 2), Avatar = new Texture2D(1, 1) { name = "a" } };
        Facebook.StandIn.Friends.Clear();
        Facebook.StandIn.Friends.Add(new FacebookUser { Id = "f1", Name = "Bo", Installed = true, Avatar = new Texture2D(1, 1) { name = "b" } });
        Facebook.StandIn.Friends.Add(new FacebookUser { Id = "f2", Name = "Cy", Installed = true });
        Facebook.StandIn.SessionValid = true;
        _panels = Make<BralatraSwithPanelOnLoad>(false);
        // Kept across the menu load and registered as Instance by hand.
        Object.DontDestroyOnLoad(_panels.gameObject);
        Fill(_panels, "ConnectToFB");
        _panels.LevelInfo = Levels();
        BralatraSwithPanelOnLoad.Instance = _panels;
        BralatraFacebook fb = null;
        Host.Scenes["menu"] = () => Host.Build(() => fb = Fill(Make<BralatraFacebook>(), "Button"));
        Application.LoadLevel("menu");
        // Waits for the score send and the day streak in the log, and for friend f1's avatar to
        // arrive.
        Pump(() => Host.Log.Any(l => l.Contains("Login score send: True")) && Host.Log.Any(l => l.Contains("consecutive days"))
            && BralatraFacebook.Friends.ContainsKey("f1") && BralatraFacebook.Friends["f1"].Avatar != null);
        return fb;
    }

    [Fact]
    public void Facebook_login_logs_in_to_the_server_and_sends_all_saved_high_scores_at_once()
    {
        // One score is saved as a double and one as an int, and the level 3-4 is not in LevelInfo.
        // Both must still reach the server after login.
        Ns.Set("lvl_1-2_hs", 500.0);
        Ns.Set("lvl_3-4_hs", 700);
        SafeNS.Save();

        var fb = LogIn();

        Assert.False(fb.Button.activeSelf || _panels.ConnectToFB.gameObject.activeSelf);
        Assert.Contains("Logged in 1 consecutive days", Host.Log);
        Assert.Equal(500, Scores("1-2", "me").Single().score);
        Assert.Equal(700, Scores("3-4", "me").Single().score);
    }

    [Fact]
    public void Login_streak_shows_stay_tuned_on_days_3_5_7_10_once_each_granting_one_booster()
    {
        // Two logins per day over days 0 to 10. StayTuned must appear only on days 3, 5, 7 and 10,
        // once each, leaving one Lot and SpeedUp at 4.
        var fb = Make<BralatraFacebook>();
        fb.StayTuned = Fill(Make<nGuiStayTuned>(false), "Description TapLabel");
        fb.StayTuned.Lotery = Make<BralatraLotery>(false);
        var lot = Make<Lot>(false);
        lot.BoosterType = Bonus.BonusType.SpeedUp;
        fb.StayTuned.Lotery.Lot = new[] { lot };
        var shown = new List<int>();
        for (int day = 0; day < 11; day++)
        {
            var now = Day0.AddDays(day);
            // The server clock is moved; the device clock is not.
            Srv.Clock = () => now;
            for (int again = 0; again < 2; again++)
            {
                var done = false;
                Server.Login("me", h => { fb.SendMessage("LoggedInToServer", h); done = true; });
                Pump(() => done);
                if (fb.StayTuned.gameObject.activeSelf)
                {
                    shown.Add(fb.StayTuned.Days);
                    fb.StayTuned.SendMessage("Close");
                }
            }
        }
        Assert.Equal(new[] { 3, 5, 7, 10 }, shown);
        Assert.Single(fb.StayTuned.GetComponentsInChildren<Lot>(true));
        bool found;
        Assert.Equal(4, Ns.Get("SpeedUp", out found));
    }

    BralatraSwithPanelOnLoad LoadMenu()
    {
        // Sets the private static _firstLaunch to true by reflection before loading the menu.
        typeof(BralatraSwithPanelOnLoad).GetField("_firstLaunch", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        BralatraSwithPanelOnLoad menu = null;
        Host.Scenes["menu"] = () => { };
        Application.LoadLevel("menu");
        Host.Frame();
        Host.Build(() =>
        {
            menu = Fill(Make<BralatraSwithPanelOnLoad>(), "Lotery MainMenu MusicMenu MusicGame MusicWin");
            menu.LevelInfo = Levels();
            // The lottery and its Lots start inactive, so the test can see the server time open
            // them.
            menu.Lotery.gameObject.SetActive(false);
            var lottery = Fill(menu.Lotery.gameObject.AddComponent<BralatraLotery>(), "Wait Error Later Lots");
            lottery.Cases = new[] { Make<UIWidget>().transform, Make<UIWidget>().transform, Make<UIWidget>().transform };
            lottery.Colliders = new Collider[] { Make<BoxCollider>() };
            lottery.ColliderBack = Make<BoxCollider>();
            lottery.Lots.SetActive(false);
        });
        return menu;
    }

    [Fact]
    public void Server_time_opens_the_lottery_on_the_menu_and_a_draw_locks_it_for_a_server_day()
    {
        // Locked for an hour of server time; this device's clock is years behind the server's.
        TimeActivator.Save("lotery", 0, 1, Day0);
        // The lock ends at Day0 + 1 h and the server reads Day0 + 2 h, so after two time lookups
        // the lottery opens over the hidden main menu.
        Srv.Clock = () => Day0.AddHours(2);
        var menu = LoadMenu();
        var lottery = menu.Lotery.GetComponent<BralatraLotery>();
        Pump(() => Host.Log.Count(l => l.Contains("Internet time is")) == 2);
        Assert.True(lottery.Lots.activeSelf);
        Assert.False(menu.MainMenu.gameObject.activeSelf);
        Assert.Same(menu.MainMenu, lottery.LastPanel);

        Pump(() => lottery.Wait.alpha == 0);
        // A draw at server time Day0 + 2 h locks the lottery for 24 h: still locked at Day0 + 25
        // h, expired at Day0 + 26 h.
        lottery.SendMessage("Chose1");
        Assert.False(TimeActivator.IsTimeExpired("lotery", Day0.AddHours(25)));
        Assert.True(TimeActivator.IsTimeExpired("lotery", Day0.AddHours(26)));
    }

    [Fact]
    public void Finishing_a_level_while_logged_in_reports_its_score()
    {
        LogIn();
        // The level scene holds a root at 900 of 1000 and a filled FinishController. Loading it
        // must post 900 to the server.
        Host.Scenes["1-2"] = () => Host.Build(() =>
        {
            var root = Make<BralatraRoot>();
            root.CurrentScore = 900;
            root.MaxScore = 1000;
            Fill(Make<FinishController>(), "Star1 Star2 Star3 Bear1 Bear2 Bear3 NewHS ParticlesStar1 ParticlesStar2 ParticlesStar3 WinSplashes ScoreLabel AudioStars AudioHiScore");
        });
        Application.LoadLevel("1-2");
        Pump(() => Host.Log.Contains("Score posted: True"));
        Assert.Equal(900, Scores("1-2", "me").Single().score);
    }

    /// <summary>
    /// Creates a named child of parent with the extra components and returns the added T.
    /// </summary>
    static T Under<T>(Transform parent, string name, params Type[] more) where T : Component
    {
        var go = new GameObject(name, more);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Builds one row template holding a name label, a score label, a gift and an avatar two levels
    /// deep under "frame", set to show level 1-2.
    /// </summary>
    nGuiPrePlay PrePlay()
    {
        var pre = Fill(Make<nGuiPrePlay>(false), "ErrorWidget ErrorNoWiFi ErrorNotAuthorized WaitWidget");
        pre.Grid = Under<UIGrid>(Make<UIScrollView>().transform, "Grid");
        var item = Under<UIWidget>(pre.Grid.transform, "Item").transform;
        pre.ItemGameObject = item.gameObject;
        pre.NameLabel = Under<UILabel>(item, "Name");
        pre.ScoreLabel = Under<UILabel>(item, "Score");
        Under<AvatarLoader>(new GameObject("frame").transform, "Avatar", typeof(UITexture)).transform.parent.parent = item;
        pre.Gift = Under<nGuiGiftAttempt>(item, "Gift", typeof(UISprite), typeof(BoxCollider));
        pre.ChapterN = 1;
        pre.LevelN = 2;
        return pre;
    }

    [Fact]
    public void PrePlay_lists_friends_with_scores_and_the_best_of_my_scores_highest_first()
    {
        // The local 500 is below my server 600, so my row shows 600. Bo's 800 row comes first.
        Ns.Set("lvl_1-2_hs", 500.0);
        SafeNS.Save();
        Report("f1", 800);
        Report("me", 600);
        LogIn();
        var pre = PrePlay();
        pre.gameObject.SetActive(true);
        Pump(() => pre.WaitWidget.alpha == 0);

        Assert.Equal(new[] { "Bo 800 f1 b", "Me 600 -1 a" }, Rows(pre));
        pre.gameObject.SetActive(false);
        Report("me", 700, 3);
        // Level 3 has no local score, so only my server 700 is listed.
        pre.LevelN = 3; // no local high score
        pre.gameObject.SetActive(true);
        Pump(() => pre.WaitWidget.alpha == 0);
        Assert.Equal(new[] { "Me 700 -1 a" }, Rows(pre));
        pre.gameObject.SetActive(false);
    }

    // Each shown row as "name score gift-id avatar".
    static string[] Rows(nGuiPrePlay pre)
    {
        // Sorting the active rows by object name gives the order the test checks. Each row joins
        // its labels, the gift FriendId and the avatar texture name.
        return pre.Grid.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).OrderBy(t => t.name).Select(r =>
            string.Join(" ", r.GetComponentsInChildren<UILabel>().Select(l => l.text)) + " " + r.GetComponentInChildren<nGuiGiftAttempt>().FriendId
            + " " + r.GetComponentInChildren<UITexture>().mainTexture.name).ToArray();
    }

    [Fact]
    public void PrePlay_in_a_finished_level_adds_me_with_the_level_total_and_reuses_its_rows()
    {
        Report("f1", 800);
        LogIn();
        Host.Scenes["1-2"] = () => { };
        Application.LoadLevel("1-2");
        Host.Frame();
        // A finished level with TotalScore 900, set through reflection, puts me first at 900 ahead
        // of Bo's 800.
        BralatraGameManager.IsFinished = true;
        typeof(FinishController).GetProperty("TotalScore").SetValue(null, 900);
        var pre = PrePlay();
        pre.gameObject.SetActive(true);
        Pump(() => pre.WaitWidget.alpha == 0);
        var rows = Rows(pre);
        Assert.Equal(new[] { "Me 900 -1 a", "Bo 800 f1 b" }, rows);

        // Reopening must rebuild the same rows without another /scores? request.
        var asked = Host.Log.Count(l => l.Contains("/scores?"));
        pre.gameObject.SetActive(false);
        pre.gameObject.SetActive(true);
        Host.Run(1);
        Assert.Equal(rows, Rows(pre));
        Assert.Equal(asked, Host.Log.Count(l => l.Contains("/scores?")));
        pre.gameObject.SetActive(false);
    }

    [Fact]
    public void PrePlay_without_connection_or_login_shows_which()
    {
        // With no session and status 2, NotAuthorized shows and becomes the status.
        Facebook.StandIn.SessionValid = false;
        BralatraFacebook.FacebookStatus = 2;
        var pre = PrePlay();
        pre.gameObject.SetActive(true);
        Host.Run(1);
        Assert.Equal((0f, 1f), (pre.ErrorNoWiFi.alpha, pre.ErrorNotAuthorized.alpha));
        Assert.Equal(BralatraFacebook.NotAuthorized, BralatraFacebook.FacebookStatus);

        // Without internet, NoWiFi shows in place of NotAuthorized.
        Application.internetReachability = NetworkReachability.NotReachable;
        pre.gameObject.SetActive(false);
        pre.gameObject.SetActive(true);
        Host.Run(1);
        Assert.Equal((1f, 0f), (pre.ErrorNoWiFi.alpha, pre.ErrorNotAuthorized.alpha));
        BralatraFacebook.FacebookStatus = 3; // runs OnEnable again
        pre.gameObject.SetActive(false);
        nGuiMessageButton.CanShow = true;
        // Setting status 3 while the panel is inactive must leave CanShow true.
        BralatraFacebook.FacebookStatus = 3;
        Assert.True(nGuiMessageButton.CanShow);
    }

    [Fact]
    public void Saves_from_the_server_merge_into_the_store()
    {
        Ns.Set("attempts", 3);
        Ns.Set("music", true);
        // The server JSON overwrites attempts with 9 and leaves music untouched.
        SafeNS.ApplyServerSaves("{\"attempts\":9}");
        Assert.Equal((9, true), (Ns.Get<int>("attempts"), Ns.Get<bool>("music")));
    }
}
