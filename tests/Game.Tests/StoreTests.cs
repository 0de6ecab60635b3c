using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Plugin stand-ins and game statics start as on a fresh install: unpaid, signed out, no banner.
public abstract class PluginTest : GameTest
{
    protected PluginTest()
    {
        IAP.StandInPays = false;
        IAP.StandInProducts = new List<IAPProduct>();
        IAP.Purchases.Clear();
        PlayGameServices.SignedIn = PlayGameServices.StandInSignInFails = false;
        PlayGameServices.CloudSlots.Clear();
        PlayGameServices.StandInResetAchievements();
        PlayGameServices.AchievementsShown = 0;
        AdMobAndroid.destroyBanner();
        AdMobAndroid.RefreshCount = 0;
        FlurryAndroid.Events.Clear();
        Facebook.StandIn.Dialogs.Clear();
        Facebook.StandIn.SessionValid = false;
        Facebook.StandIn.Me = null;
        BralatraGameManager.IsFinished = false;
        BralatraSwithPanelOnLoad.Instance = null;
        BralatraSwithPanelOnLoad.TargetChapter = -1;
        typeof(Ads).GetField("_ignoreAds", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        foreach (var t in new[] { typeof(GPGManager), typeof(FacebookManager) })
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                f.SetValue(null, null);
    }

    public override void Dispose() { foreach (var l in Host.Log) if (l.Contains("Exception") || l.Contains("rror")) System.IO.File.AppendAllText("/tmp/wt7log.txt", GetType().Name + ": " + l.Split('\n')[0] + "\n"); base.Dispose(); } //TMP
    protected static SafeNS Saves()
    {
        return new SafeNS(BralatraGameManager.AppName);
    }

    protected static T Child<T>(Transform parent, string name) where T : Component
    {
        return (T)Child(parent, name, typeof(T));
    }

    static Component Child(Transform parent, string name, Type type)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return type == typeof(Transform) ? go.transform : go.AddComponent(type);
    }

    // Gives every unset object/widget/audio/particle field its own child, as the scene's objects would be.
    protected static T Fill<T>(T c) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) as UnityEngine.Object == null && !f.IsDefined(typeof(HideInInspector)) && (t == typeof(GameObject) || t == typeof(Transform)
                || typeof(UIRect).IsAssignableFrom(t) || t == typeof(AudioSource) || t == typeof(ParticleSystem)))
            {
                var child = Child(c.transform, f.Name, t == typeof(GameObject) ? typeof(Transform) : t);
                f.SetValue(c, t == typeof(GameObject) ? child.gameObject : child);
            }
        }
        return c;
    }

    protected static UIPanel Panel(string name, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        return go.AddComponent<UIPanel>();
    }

    // A level scene: the persistent panel switcher with its level list, then the scene's own objects.
    protected static void Level(string name, Action build)
    {
        Host.Scenes[name] = () =>
        {
            var s = Panel("Switch", false).gameObject.AddComponent<BralatraSwithPanelOnLoad>();
            s.LevelInfo = ScriptableObject.CreateInstance<LevelInfo>();
            foreach (var n in new[] { "1-1", "1-2", "2-1" })
                s.LevelInfo.LevelInfos.Add(new LevelInfo.LevelData { Name = n, Chapter = n[0] - '0', Level = n[2] - '0' });
            s.LevelInfo.Init();
            s.Loading = Panel("Loading", false);
            BralatraSwithPanelOnLoad.Instance = s;
            build();
        };
        Application.LoadLevel(name);
        Host.Frame();
    }

    protected static BralatraDonate Donate(UIPanel last)
    {
        var d = Panel("Donate", false).gameObject.AddComponent<BralatraDonate>();
        d.ThisPanel = d.GetComponent<UIPanel>();
        d.LastPanel = last;
        Fill(d).Off.AddComponent<BoxCollider>();
        d.Prices = Enumerable.Range(0, 6).Select(i => Child<UILabel>(d.Off.transform, "Price" + i)).ToArray();
        return d;
    }
}

public class StoreTests : PluginTest
{
    [Fact]
    public void Donate_opened_unpaid_shows_the_failure_and_closes_after_3s_of_real_time()
    {
        UIPanel last = null;
        BralatraDonate d = null;
        Host.Build(() => d = Donate(last = Panel("Menu", false)));
        d.ThisPanel.Show();
        Time.timeScale = 0f;
        Host.Frame();
        Assert.Equal(1f, d.Label.alpha);
        Assert.False(d.Wait.activeSelf || d.Off.activeSelf);
        Host.Run(2.9f);
        Assert.True(d.gameObject.activeSelf);
        Host.Run(0.2f);
        Assert.False(d.gameObject.activeSelf);
        Assert.True(last.gameObject.activeSelf);
    }

    [Fact]
    public void Donate_purchase_unpaid_fails_the_same_way_and_grants_nothing()
    {
        BralatraDonate d = null;
        Host.Build(() => d = Donate(Panel("Menu", false)));
        d.ThisPanel.Show();
        d.SendMessage("AttemptsBuy3");
        Host.Frame();
        var e = FlurryAndroid.Events.Last();
        Assert.Equal("IAP Error", e.Name);
        Assert.Equal(BralatraDonate.PurchaseSkuAttempts3, e.Parameters["SKU"]);
        Assert.Equal(1f, d.Label.alpha);
        Host.Run(3.1f);
        Assert.False(d.gameObject.activeSelf);
        Restart();
        Assert.Equal(0, Saves().Count);
    }

    [Fact]
    public void Donate_paid_packs_grant_what_their_sku_says_and_make_play_ad_free()
    {
        IAP.StandInPays = PlayGameServices.SignedIn = true;
        var skus = new[] { "getattempt1", "getattempt2", "getattempt3", "icebomb", "speedup", "path" };
        IAP.StandInProducts = skus.Select((s, i) => new IAPProduct { productId = "belvevio.sleepwalkers." + s, price = i + "\u00A0€" }).ToList();
        AdMobAndroid.createBanner("unit", AdMobAndroidAd.BANNER, AdMobAdPlacement.BOTTOM_CENTER);
        UIPanel last = null;
        BralatraDonate d = null;
        Host.Build(() => d = Donate(last = Panel("Menu", false)));
        foreach (var (buy, key, total) in new[] { ("AttemptsBuy1", "attempts", 10), ("AttemptsBuy2", "attempts", 40),
            ("AttemptsBuy3", "attempts", 90), ("BuyFreeze", "FreezeTime", 3), ("BuyPath", "ShowPath", 7), ("BuySpeedup", "SpeedUp", 5) })
        {
            d.ThisPanel.Show();
            Host.Frame();
            Assert.Equal("5 €", d.Prices[5].text);
            d.SendMessage(buy);
            Host.Frame();
            Assert.False(d.gameObject.activeSelf);
            Restart();
            Assert.Equal(total, Saves().Get(key, out _));
        }
        Assert.True(Saves().Get<bool>("happy"));
        Assert.Equal("happy", PlayGameServices.CloudSlots[1]);
        Assert.False(AdMobAndroid.BannerCreated);
        Assert.True(last.gameObject.activeSelf);
    }

    [Fact]
    public void Donate_closing_after_a_finished_level_goes_to_the_menu_on_its_chapter()
    {
        BralatraDonate d = null;
        Level("2-1", () => d = Donate(null));
        var loading = BralatraSwithPanelOnLoad.Instance.Loading;
        BralatraGameManager.IsFinished = true;
        d.ThisPanel.Show();
        Host.Frame();
        d.SendMessage("Close");
        Assert.True(loading.gameObject.activeSelf);
        Assert.Equal(2, BralatraSwithPanelOnLoad.TargetChapter);
        Assert.Equal("3dMenu", NguiLoading.LevelName);
        Assert.Null(BralatraSwithPanelOnLoad.Instance);
        Assert.False(d.gameObject.activeSelf);

        Level("3dMenu", () => d = Donate(Panel("Chapters", false)));
        d.ThisPanel.Show();
        d.SendMessage("Close");
        Assert.False(BralatraGameManager.IsFinished);
        Assert.True(d.LastPanel.gameObject.activeSelf);
    }

    [Fact]
    public void Donate_ask_opens_the_request_dialog_and_quest_opens_the_balance_quest()
    {
        Facebook.StandIn.Me = new FacebookUser { Id = "1", Name = "Ann" };
        Facebook.StandIn.SessionValid = true;
        BralatraDonate d = null;
        Host.Build(() =>
        {
            d = Donate(null);
            var q = Panel("Quest", false).gameObject.AddComponent<BralatraQuestBalance>();
            q.ThisPanel = q.GetComponent<UIPanel>();
            Fill(q).Ball.gameObject.AddComponent<UIWidget>();
            q.Target.gameObject.AddComponent<UIWidget>();
            q.Widgets = new UIWidget[0];
            q.Cols = new Collider[0];
            d.Quest = q;
        });
        d.ThisPanel.Show();
        d.SendMessage("AttemptsAsk");
        var dialog = Facebook.StandIn.Dialogs.Single();
        Assert.Equal("apprequests", dialog.Key);
        Assert.Equal("AttemptRequest", dialog.Value["data"]);
        Host.Frame();
        Assert.NotNull(Saves().Get<string>("askAttempt"));

        d.SendMessage("AttemptsQuest");
        Host.Frame();
        Assert.True(d.Quest.gameObject.activeSelf);
        Assert.False(d.gameObject.activeSelf);
        Assert.Same(d.ThisPanel, d.Quest.LastPanel);
        Assert.Equal("Hold the ball for 30 seconds", d.Quest.TitleLabel.text);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception:"));
    }

    static BralatraGenericDonate Generic(out UIPanel game)
    {
        BralatraGenericDonate g = null;
        UIPanel p = null;
        Host.Build(() =>
        {
            var root = new GameObject("UI Root").AddComponent<UICamera>().transform;
            g = Child<BralatraGenericDonate>(root, "Generic");
            g.gameObject.AddComponent<UIPanel>();
            g.gameObject.SetActive(false);
            Fill(g).Button.AddComponent<UISprite>();
            g.Button.AddComponent<BoxCollider>();
            p = Child<UIPanel>(root, "Game");
        });
        game = p;
        return g;
    }

    [Fact]
    public void GenericDonate_shows_the_bonus_pauses_the_game_and_shows_the_failure_unpaid()
    {
        var log = new List<string>();
        Callback pause = () => log.Add("Pause"), resume = () => log.Add("Resume");
        Messenger.AddListener("Pause", pause);
        Messenger.AddListener("Resume", resume);
        var g = Generic(out var game);
        BralatraGenericDonate.Instance.Show(game, Bonus.BonusType.FreezeTime);
        Assert.Equal("Freeze|Stops the time for a while|freez", g.TitleLabel.text + "|" + g.DescriptionLabel.text + "|" + g.IconSprite.spriteName);
        Assert.False(game.gameObject.activeSelf);
        Host.Run(0.5f);
        Assert.Equal(1f, g.NoConnectionWidget.alpha);
        Assert.Equal(0f, g.WaitWidget.alpha);
        Assert.False(g.Button.GetComponent<Collider>().enabled);
        g.SendMessage("Buy");
        Host.Frame();
        Assert.Equal("IAP Error", FlurryAndroid.Events.Last().Name);
        g.SendMessage("Close");
        Assert.True(game.gameObject.activeSelf);
        Assert.Equal(new[] { "Pause", "Resume" }, log);
        Messenger.RemoveListener("Pause", pause);
        Messenger.RemoveListener("Resume", resume);
        Restart();
        Assert.Equal(0, Saves().Count);
    }

    [Fact]
    public void GenericDonate_paid_ticket_purchase_sets_3_tickets()
    {
        IAP.StandInPays = true;
        IAP.StandInProducts.Add(new IAPProduct { productId = BralatraDonate.PurchaseSkuTicket, price = "2\u00A0€" });
        Saves().Set("Ticket", 2);
        var g = Generic(out var game);
        g.Show(game, Bonus.BonusType.Ticket);
        Host.Run(0.5f);
        Assert.Equal("2 €", g.ButtonLabel.text);
        Assert.True(g.Button.GetComponent<Collider>().enabled);
        g.SendMessage("Buy");
        Host.Frame();
        Assert.True(game.gameObject.activeSelf);
        Restart();
        Assert.Equal(3, Saves().Get("Ticket", out _));
        Assert.True(Saves().Get<bool>("happy"));
    }

    [Fact]
    public void RemoveAds_opens_the_store_until_happy_is_saved_then_hides_itself()
    {
        UIPanel menu = null;
        nGuiRemoveAds r = null;
        Host.Build(() =>
        {
            r = Child<nGuiRemoveAds>((menu = Panel("Menu")).transform, "RemoveAds");
            r.Sprite = Child<UISprite>(r.transform, "Sprite");
            r.ThisPanel = menu;
            r.TargetPanel = (r.Donate = Donate(null)).ThisPanel;
        });
        r.SendMessage("OnClick");
        Assert.Same(menu, r.Donate.LastPanel);
        Assert.False(menu.gameObject.activeSelf);
        Assert.True(r.TargetPanel.gameObject.activeSelf);

        Saves().Set("happy", true);
        SafeNS.Save();
        menu.Show();
        Host.Frame();
        Assert.False(r.gameObject.activeSelf);
    }

    static void BuildAds(bool hideOnDisable = false)
    {
        Host.Build(() =>
        {
            var a = new GameObject("Ads").AddComponent<Ads>();
            a.CreateOnAwake = true;
            a.HideOnDisable = hideOnDisable;
        });
    }

    [Fact]
    public void Ads_banner_is_created_on_awake_shown_on_enable_and_hidden_on_disable()
    {
        BuildAds(true);
        Assert.True(AdMobAndroid.BannerVisible);
        Assert.Equal(1, AdMobAndroid.RefreshCount);
        UnityEngine.Object.FindObjectOfType<Ads>().gameObject.SetActive(false);
        Assert.True(AdMobAndroid.BannerCreated);
        Assert.False(AdMobAndroid.BannerVisible);
    }

    [Fact]
    public void Ads_none_when_happy_is_in_cloud_slot_1_or_in_the_saves()
    {
        PlayGameServices.SignedIn = true;
        PlayGameServices.CloudSlots[1] = "happy";
        BuildAds();
        Assert.False(AdMobAndroid.BannerCreated);

        typeof(Ads).GetField("_ignoreAds", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        PlayGameServices.CloudSlots.Clear();
        Saves().Set("happy", true);
        SafeNS.Save();
        BuildAds();
        Assert.False(AdMobAndroid.BannerCreated);
    }
}
