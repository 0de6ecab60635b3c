/*
 * Runs the menu's social features against the FB alias and a local game server started per test,
 * checking what reaches the profile statics, analytics, saved attempts, the request list and sent
 * dialogs. The constructor seeds the user Ann and two friends and starts the server. Dispose
 * deactivates whatever components were built, stops the server and unhooks the authorization
 * counter. Menu registers a builder for the menu level and loads it, so each test sets up
 * requests, attempts or session state first and calls Menu afterwards. Host.Run, RunUntil and Pump
 * advance frames or wait for background results.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using I2.Loc;
using UnityEngine;
using Xunit;
using FB = Facebook.StandIn;

// The social network in the menu: login, profile, friends, app requests and their messages, gifts.
public class SocialTests : GameTest
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own server and seeded
    /// users.
    /// </summary>
    readonly GameServerHost _server = new GameServerHost();
    /// <summary>
    /// Bob has Installed set. The friend "300" does not and is left out of
    /// BralatraFacebook.Friends.
    /// </summary>
    readonly FacebookUser _bob = new FacebookUser { Id = "200", Name = "Bob", Installed = true, Avatar = new Texture2D(2, 2) };
    BralatraFacebook _fb;
    nGuiMessageButton _badge;
    nGuiMessages _msgs;
    int _authorized;
    /// <summary>
    /// The handler is kept in a field so Dispose can remove the same delegate from the static
    /// event.
    /// </summary>
    readonly Action _count;

    public SocialTests()
    {
        // A birthday 30 years and one day ago gives a computed age of 30, which Flurry is expected
        // to receive.
        FB.Me = new FacebookUser { Id = "100", Name = "Ann", Gender = "female", Birthday = DateTime.Today.AddYears(-30).AddDays(-1), Avatar = new Texture2D(4, 4) };
        FB.Friends.AddRange(new[] { _bob, new FacebookUser { Id = "300", Avatar = new Texture2D(3, 3) } });
        _server.Start();
        Server.Url = _server.Url;
        BralatraFacebook.OnFacebookAuthorized += _count = () => _authorized++;
    }

    public override void Dispose()
    {
        // Null entries are skipped because some tests never build these components.
        foreach (var c in new MonoBehaviour[] { _fb, _badge, _msgs })
            if (c != null) c.gameObject.SetActive(false);
        _server.Dispose();
        BralatraFacebook.OnFacebookAuthorized -= _count;
        base.Dispose();
    }

    void Menu(bool session = true)
    {
        FB.SessionValid = session;
        // The builder runs when the menu level loads. "UI Root" is inactive before AddComponent,
        // so that component's Awake does not run there.
        Host.Scenes[SmallLevel.Menu] = () =>
        {
            _fb = new GameObject("Facebook").AddComponent<BralatraFacebook>();
            _fb.Button = new GameObject("Connect");
            var holder = new GameObject("UI Root");
            holder.SetActive(false);
            BralatraSwithPanelOnLoad.Instance = holder.AddComponent<BralatraSwithPanelOnLoad>();
            BralatraSwithPanelOnLoad.Instance.ConnectToFB = new GameObject("ConnectToFB").AddComponent<UIPanel>();

            var panel = new GameObject("Messages");
            // The messages panel starts hidden, and tests wait for the component to open it.
            panel.SetActive(false);
            _msgs = panel.AddComponent<nGuiMessages>();
            panel.AddComponent<UIPanel>();
            _msgs.Grid = Child<UIGrid>(panel, "Grid");
            _msgs.ScrollView = panel.AddComponent<UIScrollView>();
            _msgs.Toggle = Child<UIToggle>(_msgs.Grid.gameObject, "Toggle");
            _msgs.Label = Child<UILabel>(_msgs.Toggle.gameObject, "Text");
            _msgs.Sprite = Child<UITexture>(_msgs.Toggle.gameObject, "Avatar").gameObject.AddComponent<AvatarLoader>();

            _badge = new GameObject("MessageButton").AddComponent<nGuiMessageButton>();
            _badge.ChapterSelectorPanel = new GameObject("Chapters").AddComponent<UIPanel>();
            _badge.MessagePanel = panel.GetComponent<UIPanel>();
            _badge.Label = Child<UILabel>(_badge.gameObject, "Count");
            _badge.Sprite = Child<UISprite>(_badge.gameObject, "Badge");
            _badge.Collider = _badge.gameObject.AddComponent<BoxCollider>();
        };
        Application.LoadLevel(SmallLevel.Menu);
        Host.Run(0.05f);
    }

    static void NoExceptions()
    {
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception:"));
    }

    static FacebookRequest Request(string from, string data, double hoursAgo = 0)
    {
        // The request time is set in UTC, hoursAgo before now, which is what the 24-hour repeat
        // checks compare against.
        var r = new FacebookRequest { FromId = from, FromName = from, Data = data, CreatedTime = DateTime.UtcNow.AddHours(-hoursAgo) };
        FB.Requests.Add(r);
        return r;
    }

    static int Attempts
    {
        // The getter loads storage first so it sees what the game saved. The setter saves right
        // after writing.
        get { SafeNS.Load(); return new SafeNS(BralatraGameManager.AppName).Get<int>("attempts"); }
        set { new SafeNS(BralatraGameManager.AppName).Set("attempts", value); SafeNS.Save(); }
    }

    [Fact]
    public void Session_in_the_menu_reads_profile_and_friends_and_reports_to_analytics_and_server()
    {
        // A high score of 800 for level 1-4 is stored before login and later read back from the
        // server.
        new SafeNS(BralatraGameManager.AppName).Set("lvl_1-4_hs", 800.0);
        SafeNS.Save();
        // A Ukrainian system language is expected to select Russian; with the default language
        // another test gets English (United States).
        Application.systemLanguage = SystemLanguage.Ukrainian;
        Menu();
        Assert.Equal(1, _authorized);
        Assert.Equal("Russian (Russia)", LocalizationManager.CurrentLanguage);
        Assert.False(_fb.Button.activeSelf);
        Host.Run(2.1f);
        Assert.True(Pump(() => Host.Log.Contains("-_-_- Login score send: True") && Host.Log.Contains("Logged in 1 consecutive days")));
        Assert.False(BralatraSwithPanelOnLoad.Instance.ConnectToFB.gameObject.activeSelf);
        Assert.Equal(new[] { "100", "Ann" }, new[] { BralatraFacebook.Id, BralatraFacebook.Name });
        Assert.Same(FB.Me.Avatar, BralatraFacebook.Avatar);
        Assert.Equal(new[] { "200" }, BralatraFacebook.Friends.Keys);
        Assert.Same(_bob.Avatar, BralatraFacebook.Friends["200"].Avatar);
        Assert.Equal(("100", (byte)0, 30), (FlurryAndroid.UserId, FlurryAndroid.Gender, FlurryAndroid.Age));
        // A full session ends at status 6, with exactly one authorization event.
        Assert.Equal((6, 1), (BralatraFacebook.FacebookStatus, _authorized));
        int score = 0;
        Server.Scores("1-4", new[] { "100" }, items => score = items.Single().score);
        Assert.True(Pump(() => score == 800));
        NoExceptions();
    }

    [Fact]
    public void Login_button_authorizes_at_step_3_and_fails_without_an_account()
    {
        // With no account, connecting leaves the button visible, the user logged out and the
        // status at 0. Once Me is restored, a second connect reaches status 3.
        var me = FB.Me;
        FB.Me = null;
        Menu(session: false);
        _fb.SendMessage("FacebookConnect");
        Host.Run(3f);
        Assert.True(_fb.Button.activeSelf);
        Assert.False(BralatraFacebook.LoggedIn);
        Assert.Equal(0, BralatraFacebook.FacebookStatus);

        FB.Me = me;
        _fb.SendMessage("FacebookConnect");
        Assert.True(Pump(() => BralatraFacebook.FacebookStatus == 3));
        Assert.Equal(1, _authorized);
        Assert.True(BralatraFacebook.LoggedIn && !_fb.Button.activeSelf);
    }

    [Fact]
    public void Screen_sleeps_only_in_menus_on_pause_or_after_a_finish()
    {
        // Each check advances 1.1 s before reading the timeout, so the per-frame setting has been
        // applied.
        Func<int> after = () => { Host.Run(1.1f); return Screen.sleepTimeout; };
        Menu();
        Assert.Equal(SleepTimeout.SystemSetting, after());
        Assert.Equal("English (United States)", LocalizationManager.CurrentLanguage);
        Host.Scenes[SmallLevel.Name] = () => _fb = new GameObject("Facebook").AddComponent<BralatraFacebook>();
        Application.LoadLevel(SmallLevel.Name);
        Assert.Equal(SleepTimeout.NeverSleep, after());
        Time.timeScale = 0f;
        Assert.Equal(SleepTimeout.SystemSetting, after());
        Time.timeScale = 1f;
        Assert.Equal(SleepTimeout.NeverSleep, after());
        BralatraGameManager.IsFinished = true;
        Assert.Equal(SleepTimeout.SystemSetting, after());
    }

    [Fact]
    public void Messages_drop_repeats_within_24h_show_the_badge_and_accepted_ones_are_answered_and_deleted()
    {
        // Bob's ExtraAttempt from 1 h ago repeats the one from 2 h ago inside 24 h and is deleted.
        // The badge then shows 3, and there are three message toggles.
        Attempts = 3;
        Request("200", "ExtraAttempt", 2);
        var repeat = Request("200", "ExtraAttempt", 1);
        Request("200", "AttemptRequest");
        Request("300", "TicketRequest");
        var ticket = Request("300", "Ticket");
        Menu();
        Assert.True(Host.RunUntil(() => _msgs.gameObject.activeSelf, 1f));
        Host.Run(0.1f);
        Assert.DoesNotContain(repeat, FB.Requests);
        Assert.Equal("3", _badge.Label.text);
        Assert.True(_badge.Collider.enabled && _badge.Sprite.alpha == 1f);
        var toggles = _msgs.GetComponentsInChildren<UIToggle>();
        Assert.Equal(new[] { "0", "1", "2" }, toggles.Select(t => t.name));
        foreach (var t in toggles)
            t.value = true;
        FB.Requests.RemoveAll(r => r.Data == "AttemptRequest"); // its delete fails
        Accept();
        Assert.False(_msgs.gameObject.activeSelf);
        // Accepting raises attempts from 3 to 4, answers with ExtraAttempt to Bob and Ticket to
        // 300, deletes the accepted requests except the Ticket, and closes the panel.
        Assert.Equal(4, Attempts);
        Assert.Equal(new[] { ticket }, FB.Requests);
        Assert.Equal(new[] { "ExtraAttempt:200", "Ticket:300" }, FB.Dialogs.Select(d => d.Value["data"] + ":" + d.Value["to"]));
        Assert.False(_badge.Collider.enabled);

        // No new badge appears after 14 s, but one does by 15.1 s, so the next poll falls in that
        // window.
        Request("300", "AttemptRequest");
        Host.Run(14f);
        Assert.False(_badge.Collider.enabled);
        Host.Run(1.1f);
        Assert.Equal("1", _badge.Label.text);
        NoExceptions();
    }

    [Fact]
    public void Messages_keep_a_repeat_after_24h_open_once_when_allowed_and_stop_at_the_attempt_limit()
    {
        // At 10 attempts, accepting an ExtraAttempt leaves the count at 10. A repeat 30 h old is
        // kept, and CanShow false keeps the panel closed until it is allowed.
        Attempts = 10;
        nGuiMessageButton.CanShow = false;
        Request("200", "ExtraAttempt", 30);
        Request("200", "ExtraAttempt");
        Menu();
        Host.Run(16f);
        Assert.Equal(2, FB.Requests.Count);
        Assert.Equal("2", _badge.Label.text);
        Assert.False(_msgs.gameObject.activeSelf);

        nGuiMessageButton.CanShow = true;
        Assert.True(Host.RunUntil(() => _msgs.gameObject.activeSelf, 16f));
        Host.Run(0.1f);
        _msgs.GetComponentsInChildren<UIToggle>().First(t => t.name == "0").value = true;
        Accept();
        Assert.Equal(10, Attempts);
        Assert.Single(FB.Requests);
        Host.Run(16f);
        Assert.Equal("1", _badge.Label.text);
        Assert.False(_msgs.gameObject.activeSelf);
    }

    // The Accept button's tap, delivered during a frame as NGUI's camera does.
    void Accept()
    {
        // Invoke with zero delay runs Accept during the next frame, and the short run lets that
        // frame and its requests complete.
        _msgs.Invoke("Accept", 0f);
        Host.Run(0.1f);
    }

    [Fact]
    public void Gift_sends_an_attempt_once_a_day_and_avatars_show_cached_or_fetched()
    {
        Menu();
        Host.Run(2.1f);
        Assert.True(Host.RunUntil(() => BralatraFacebook.Friends["200"].Avatar != null, 1f));
        nGuiGiftAttempt gift = null, empty = null;
        AvatarLoader avatar = null;
        var silhouette = new Texture2D(1, 1);
        Host.Build(() =>
        {
            gift = Gift("200");
            // Friend id "-1" gives a gift button with its collider off and alpha 0.
            empty = Gift("-1");
            avatar = Child<UITexture>(gift.gameObject, "Avatar").gameObject.AddComponent<AvatarLoader>();
            avatar.Siluet = silhouette;
        });
        Assert.True(gift.GetComponent<Collider>().enabled);
        Assert.False(empty.GetComponent<Collider>().enabled);
        Assert.Equal(0f, empty.GetComponent<UISprite>().alpha);

        // Two clicks still send a single dialog. The button fades to 0.5, its collider is
        // disabled, and the "_gift_200" timer has not expired 23 h later.
        gift.SendMessage("OnClick");
        gift.SendMessage("OnClick");
        var sent = Assert.Single(FB.Dialogs).Value;
        Assert.Equal(("ExtraAttempt", "200"), (sent["data"], sent["to"]));
        Assert.Equal(0.5f, gift.GetComponent<UISprite>().alpha);
        Assert.False(gift.GetComponent<Collider>().enabled);
        Assert.False(TimeActivator.IsTimeExpired("_gift_200", DateTime.UtcNow.AddHours(23)));

        var texture = avatar.GetComponent<UITexture>();
        // A cached avatar is shown at once. An uncached one shows the silhouette until it is
        // fetched two frames later. After the rapid 200, 300, 200 sequence the last request wins.
        avatar.LoadAvatar("200");
        Assert.Same(_bob.Avatar, texture.mainTexture);
        avatar.LoadAvatar("300");
        Assert.Same(silhouette, texture.mainTexture);
        Host.Frame();
        Host.Frame();
        Assert.Same(FB.Friends[1].Avatar, texture.mainTexture);
        avatar.LoadAvatar("200"); avatar.LoadAvatar("300"); avatar.LoadAvatar("200");
        Host.Frame();
        Host.Frame();
        Assert.Same(_bob.Avatar, texture.mainTexture);
    }

    [Fact]
    public void Shares_take_10s_off_the_quest_and_lock_their_button_and_asks_send_requests()
    {
        BralatraQuestBalance q = null;
        TimeActivator fb = null, tw = null;
        BralatraDonate donate = null;
        BralatraUnlockChapter unlock = null;
        Host.Build(() =>
        {
            q = new GameObject("Quest").AddComponent<BralatraQuestBalance>();
            q.Target = Child<UISprite>(q.gameObject, "Target").transform;
            q.Ball = Child<UISprite>(q.gameObject, "Ball").transform;
            q.FilledSprite = Child<UISprite>(q.gameObject, "Fill");
            q.TitleLabel = Child<UILabel>(q.gameObject, "Title");
            q.Lose = q.Win = q.Child = q.Intro = new GameObject("Part");
            q.Widgets = new UIWidget[0];
            q.Cols = new Collider[0];
            // Each share button gets a TimeActivator keyed by its own name, plus an "Icon" sprite
            // whose alpha shows the lock.
            Func<string, TimeActivator> button = key =>
            {
                var b = Child<UIButtonMessage>(q.gameObject, key).gameObject.AddComponent<TimeActivator>();
                Child<UISprite>(b.gameObject, "Icon");
                b.Key = key;
                return b;
            };
            fb = button("fbShare");
            tw = button("twShare");
            donate = new GameObject("Donate").AddComponent<BralatraDonate>();
            donate.Label = Child<UILabel>(donate.gameObject, "Label");
            donate.Wait = donate.Off = new GameObject("Wait");
            unlock = new GameObject("Unlock").AddComponent<BralatraUnlockChapter>();
            unlock.HideGO = Child<UIWidget>(unlock.gameObject, "Hide").gameObject;
            unlock.UnlockWidget = Child<UIWidget>(unlock.gameObject, "Unlocked");
            unlock.UnlockWidget.gameObject.AddComponent<BoxCollider>();
            unlock.Tickets = new UISprite[0];
            unlock.AvatarLoaders = Enumerable.Range(0, 3).Select(i => Child<UITexture>(unlock.gameObject, "Av").gameObject.AddComponent<AvatarLoader>()).ToArray();
        });
        // The session is marked valid before the first frame so the share and ask calls see a
        // logged-in user.
        FB.SessionValid = true;
        Host.Frame();
        q.SendMessage("Share");
        Host.Run(0.1f);
        // Each share lowers the hold time by 10 s and locks only its own button; the Twitter share
        // lowers it again, from 20 to 10.
        Assert.Equal("Hold the ball for 20 seconds", q.TitleLabel.text);
        Assert.Equal(0.5f, fb.GetComponentInChildren<UISprite>().alpha);
        Assert.False(fb.GetComponent<UIButtonMessage>().enabled);
        Assert.True(tw.GetComponent<UIButtonMessage>().enabled);
        TwitterAndroid.StandIn.User = "ann";
        q.SendMessage("ShareTwitter");
        Host.Run(0.1f);
        Assert.Equal("Hold the ball for 10 seconds", q.TitleLabel.text);
        Assert.False(tw.GetComponent<UIButtonMessage>().enabled);

        q.gameObject.SetActive(false);
        donate.SendMessage("AttemptsAsk");
        unlock.SendMessage("Ask");
        Host.Run(0.1f);
        // The first recorded dialog is skipped, leaving the attempt ask and the ticket ask in that
        // order. The attempt ask also starts a timer that is still running 23 h later.
        Assert.Equal(new[] { "AttemptRequest", "TicketRequest" }, FB.Dialogs.Skip(1).Select(d => d.Value["data"]));
        Assert.False(TimeActivator.IsTimeExpired("askAttempt", DateTime.UtcNow.AddHours(23)));
        NoExceptions();
        donate.gameObject.SetActive(false);
    }

    static nGuiGiftAttempt Gift(string id)
    {
        // The gift sits on a "Gift" child with a sprite and a collider under a new unnamed parent,
        // and gets the given friend id.
        var g = Child<UISprite>(new GameObject(), "Gift").gameObject.AddComponent<nGuiGiftAttempt>();
        g.gameObject.AddComponent<BoxCollider>();
        g.FriendId = id;
        return g;
    }
}
