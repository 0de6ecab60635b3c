/*
 * PluginTest gives the store tests panel builders, a filler that gives unset public reference
 * fields blank children, a loader for a named level holding the panel switcher, and access to the
 * saves and Ads' private ignore flag. StoreTests drives the donate panel, the generic bonus
 * purchase and the ad banner through SendMessage and Host frames, then checks what the payment,
 * analytics, social and ad classes recorded. Persistence is checked by reading a new SafeNS after
 * Restart, so only saved values count. Paying tests set IAP.StandInPays first; the others leave
 * purchases failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Stand-ins and game statics as on a fresh install (GameTest.Launch): unpaid, signed out, no banner.
public abstract class PluginTest : GameTest
{
    /// <summary>
    /// The ad test writes false through this handle before its last build, between the cloud-slot
    /// and local-save cases.
    /// </summary>
    protected static readonly FieldInfo IgnoreAds = typeof(Ads).GetField("_ignoreAds", BindingFlags.NonPublic | BindingFlags.Static);

    protected static SafeNS Saves()
    {
        // A new SafeNS on each call, so reads after Restart see only what was saved.
        return new SafeNS(BralatraGameManager.AppName);
    }

    protected static T Child<T>(Transform parent, string name) where T : Component
    {
        return (T)Child(parent, name, typeof(T));
    }

    /// <summary>
    /// A Transform request returns the new object's own transform, since a GameObject already has
    /// one and can't take a second.
    /// </summary>
    static Component Child(Transform parent, string name, Type type)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return type == typeof(Transform) ? go.transform : go.AddComponent(type);
    }

    /// <summary>
    /// For each public instance field that is unset (or a destroyed Unity object) and is a
    /// GameObject, or a component type declared outside the assembly of Ads, adds a child named
    /// after the field and assigns it; other fields are left for the test.
    /// </summary>
    protected static T Fill<T>(T c) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) as UnityEngine.Object == null
                && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && t.Assembly != typeof(Ads).Assembly))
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

    /// <summary>
    /// Registers a scene builder under name, loads it and runs one frame so the builder has run
    /// before the test continues.
    /// </summary>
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

    /// <summary>
    /// A hidden donate panel with its fields filled, an Off object holding a BoxCollider and six
    /// price labels under it; Prices[5] is checked later.
    /// </summary>
    protected static BralatraDonate Donate(UIPanel last)
    {
        var d = Panel("Donate", false).gameObject.AddComponent<BralatraDonate>();
        d.ThisPanel = d.GetComponent<UIPanel>();
        Fill(d).Off.AddComponent<BoxCollider>();
        d.LastPanel = last;
        d.Prices = Enumerable.Range(0, 6).Select(i => Child<UILabel>(d.Off.transform, "Price" + i)).ToArray();
        return d;
    }
}

public class StoreTests : PluginTest
{
    [Fact]
    public void Donate_from_RemoveAds_unpaid_fails_grants_nothing_and_returns_after_3s_of_real_time()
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
        var d = r.Donate;
        r.SendMessage("OnClick");
        Assert.True(d.gameObject.activeSelf && !menu.gameObject.activeSelf);
        // Time is frozen, so the return below must follow real time: still shown at 2.85 s, back
        // on the menu by 3.05 s.
        Time.timeScale = 0f;
        Host.Frame();
        Assert.Equal(1f, d.Label.alpha);
        Assert.False(d.Wait.activeSelf || d.Off.activeSelf);
        // Unpaid, the buy logs an "IAP Error" analytics event carrying the pack's SKU.
        d.SendMessage("AttemptsBuy3");
        Host.Frame();
        var e = FlurryAndroid.Events.Last();
        Assert.Equal("IAP Error " + BralatraDonate.PurchaseSkuAttempts3, e.Name + " " + e.Parameters["SKU"]);
        Host.Run(2.85f);
        Assert.True(d.gameObject.activeSelf);
        Host.Run(0.2f);
        Assert.True(menu.gameObject.activeSelf && !d.gameObject.activeSelf);
        // A failed buy must leave nothing in the saves.
        Restart();
        Assert.Equal(0, Saves().Count);

        // Once happy is saved, showing the menu again hides the RemoveAds button.
        Saves().Set("happy", true);
        SafeNS.Save();
        menu.Hide();
        menu.Show();
        Host.Frame();
        Assert.False(r.gameObject.activeSelf);
    }

    [Fact]
    public void Donate_paid_packs_grant_what_their_sku_says_and_make_play_ad_free()
    {
        IAP.StandInPays = PlayGameServices.SignedIn = true;
        var skus = new[] { "getattempt1", "getattempt2", "getattempt3", "icebomb", "speedup", "path" };
        // Prices use a non-breaking space, yet the label must read "5 €" with a plain one.
        IAP.StandInProducts = skus.Select((s, i) => new IAPProduct { productId = "belvevio.sleepwalkers." + s, price = i + "\u00A0€" }).ToList();
        BuildAds();
        UIPanel last = null;
        BralatraDonate d = null;
        Host.Build(() => d = Donate(last = Panel("Menu", false)));
        // Saves start empty, so the running totals mean the three attempt packs add 10, 30 and 50;
        // freeze, path and speedup give 3, 7 and 5.
        foreach (var (buy, key, total) in new[] { ("AttemptsBuy1", "attempts", 10), ("AttemptsBuy2", "attempts", 40),
            ("AttemptsBuy3", "attempts", 90), ("BuyFreeze", "FreezeTime", 3), ("BuyPath", "ShowPath", 7), ("BuySpeedup", "SpeedUp", 5) })
        {
            d.ThisPanel.Show();
            Host.Frame();
            Assert.Equal("5 €", d.Prices[5].text);
            d.SendMessage(buy);
            Host.Frame();
            Restart();
            Assert.Equal(total, Saves().Get(key, out _));
        }
        // After paid packs, happy is saved locally and in cloud slot 1, no banner exists although
        // Ads was built first, and the last panel is shown.
        Assert.True(Saves().Get<bool>("happy"));
        Assert.Equal("happy", PlayGameServices.CloudSlots[1]);
        Assert.False(AdMobAndroid.BannerCreated);
        Assert.True(last.gameObject.activeSelf);
    }

    [Fact]
    public void Donate_closing_after_a_finished_level_goes_to_the_menu_on_its_chapter()
    {
        BralatraDonate d = null;
        // Loaded as level "2-1", so closing must target chapter 2.
        Level("2-1", () => d = Donate(null));
        var loading = BralatraSwithPanelOnLoad.Instance.Loading;
        BralatraGameManager.IsFinished = true;
        d.ThisPanel.Show();
        Host.Frame();
        d.SendMessage("Close");
        Assert.True(loading.gameObject.activeSelf);
        Assert.Equal(2, BralatraSwithPanelOnLoad.TargetChapter);
        Assert.Equal("3dMenu", NguiLoading.LevelName);
    }

    [Fact]
    public void Donate_ask_opens_the_request_dialog_and_quest_opens_the_balance_quest()
    {
        // A valid session with a user id lets Ask reach the request dialog, which must be the only
        // one opened.
        Facebook.StandIn.Me = new FacebookUser { Id = "1" };
        Facebook.StandIn.SessionValid = true;
        BralatraDonate d = null;
        Host.Build(() =>
        {
            d = Donate(null);
            var q = Panel("Quest", false).gameObject.AddComponent<BralatraQuestBalance>();
            q.ThisPanel = q.GetComponent<UIPanel>();
            Fill(q).Ball.gameObject.AddComponent<UIWidget>();
            q.Target.gameObject.AddComponent<UIWidget>();
            d.Quest = q;
        });
        d.ThisPanel.Show();
        d.SendMessage("AttemptsAsk");
        var dialog = Facebook.StandIn.Dialogs.Single();
        Assert.Equal("apprequests AttemptRequest", dialog.Key + " " + dialog.Value["data"]);
        Host.Frame();
        // After a frame the ask is recorded under askAttempt.
        Assert.NotNull(Saves().Get<string>("askAttempt"));

        d.SendMessage("AttemptsQuest");
        Assert.True(d.Quest.gameObject.activeSelf && !d.gameObject.activeSelf);
        Assert.Same(d.ThisPanel, d.Quest.LastPanel);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception:"));
    }

    [Fact]
    public void GenericDonate_shows_the_bonus_paused_fails_unpaid_and_paid_ticket_sets_3()
    {
        var log = new List<string>();
        // Records broadcast order: one Pause on show and one Resume on close are expected.
        Messenger.AddListener("Pause", () => log.Add("Pause"));
        Messenger.AddListener("Resume", () => log.Add("Resume"));
        BralatraGenericDonate g = null;
        UIPanel game = null;
        Host.Build(() =>
        {
            var root = new GameObject("UI Root").AddComponent<UICamera>().transform;
            g = Child<BralatraGenericDonate>(root, "Generic");
            g.gameObject.AddComponent<UIPanel>();
            g.gameObject.SetActive(false);
            Fill(g).Button.AddComponent<UISprite>();
            g.Button.AddComponent<BoxCollider>();
            game = Child<UIPanel>(root, "Game");
        });
        BralatraGenericDonate.Instance.Show(game, Bonus.BonusType.FreezeTime);
        Assert.Equal("Freeze|Stops the time for a while|freez", g.TitleLabel.text + "|" + g.DescriptionLabel.text + "|" + g.IconSprite.spriteName);
        Assert.False(game.gameObject.activeSelf);
        Host.Run(0.5f);
        // Unpaid, half a second after showing, the no-connection widget is fully visible.
        Assert.Equal(1f, g.NoConnectionWidget.alpha);
        g.SendMessage("Close");
        Assert.True(game.gameObject.activeSelf);
        Assert.Equal(new[] { "Pause", "Resume" }, log);

        IAP.StandInPays = true;
        IAP.StandInProducts.Add(new IAPProduct { productId = BralatraDonate.PurchaseSkuTicket, price = "2\u00A0€" });
        // With 2 tickets saved, the test expects 3 after a paid buy.
        Saves().Set("Ticket", 2);
        SafeNS.Save();
        g.Show(game, Bonus.BonusType.Ticket);
        Host.Run(0.5f);
        Assert.Equal("2 €", g.ButtonLabel.text);
        g.SendMessage("Buy");
        Host.Frame();
        Assert.True(game.gameObject.activeSelf);
        Restart();
        Assert.Equal(3, Saves().Get("Ticket", out _));
        Assert.True(Saves().Get<bool>("happy"));
    }

    /// <summary>
    /// Ads creates its banner on Awake and hides it when disabled.
    /// </summary>
    static void BuildAds()
    {
        Host.Build(() =>
        {
            var a = new GameObject("Ads").AddComponent<Ads>();
            a.CreateOnAwake = a.HideOnDisable = true;
        });
    }

    [Fact]
    public void Ads_banner_follows_enable_and_disable_unless_happy_is_saved_or_in_cloud_slot_1()
    {
        BuildAds();
        Assert.True(AdMobAndroid.BannerVisible);
        UnityEngine.Object.FindObjectOfType<Ads>().gameObject.SetActive(false);
        // Disabling hides the banner but keeps it created.
        Assert.True(AdMobAndroid.BannerCreated && !AdMobAndroid.BannerVisible);

        // Cleared first, so each later check sees only that build's banner.
        AdMobAndroid.destroyBanner();
        PlayGameServices.SignedIn = true;
        PlayGameServices.CloudSlots[1] = "happy";
        BuildAds();
        Assert.False(AdMobAndroid.BannerCreated);

        IgnoreAds.SetValue(null, false);
        PlayGameServices.CloudSlots.Clear();
        Saves().Set("happy", true);
        SafeNS.Save();
        BuildAds();
        Assert.False(AdMobAndroid.BannerCreated);
    }
}
