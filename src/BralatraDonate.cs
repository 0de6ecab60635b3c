/*
 * Drives an in-app purchase panel. On enable it blocks the buttons under Off, shows Wait and
 * requests prices for six products, which are written into Prices when they arrive. A buy button
 * stores the chosen SKU in _purchasingSku and starts a consumable purchase. The completion
 * callback reads that SKU back, logs an analytics event, grants attempts or bonus counts in the
 * SafeNS store and closes the panel. A failure shows Label for three seconds and then closes;
 * Close returns to LastPanel, or to the menu scene when a finished level is still loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class BralatraDonate : MonoBehaviour
{

    internal const string Key = "LICENSE_PUBLIC_KEY_PLACEHOLDER";
    public const string PurchaseSkuAttempts1 = "belvevio.sleepwalkers.getattempt1";
    public const string PurchaseSkuAttempts2 = "belvevio.sleepwalkers.getattempt2";
    public const string PurchaseSkuAttempts3 = "belvevio.sleepwalkers.getattempt3";
    public const string PurchaseSkuFreeze = "belvevio.sleepwalkers.icebomb";
    public const string PurchaseSkuPath = "belvevio.sleepwalkers.path";
    public const string PurchaseSkuSpeedup = "belvevio.sleepwalkers.speedup";
    public const string PurchaseSkuTicket = "belvevio.sleepwalkers.ticket";

    public UIPanel ThisPanel;
    public GameObject Wait;
    public GameObject Off;
    public UILabel Label;
    [HideInInspector]
    public UIPanel LastPanel;
    public BralatraQuestBalance Quest;

    public UILabel[] Prices;



    /// <summary>
    /// Set by Buy and read by OnPurchaseConsumableProductComplete, so it names the product of the
    /// latest Buy call when the callback runs.
    /// </summary>
    string _purchasingSku;

    void Fail()
    {
        Label.alpha = 1f;
        Off.Hide();
        Wait.Hide();
        StartCoroutine("Error");
        
    }

    /// <summary>
    /// Counts RealTime.deltaTime rather than scaled time, so the three-second error display still
    /// ends when Time.timeScale is zero.
    /// </summary>
    IEnumerator Error()
    {
        var t = 0f;
        while (t < 3f)
        {
            t += RealTime.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        Close();
    }

    /// <summary>
    /// In the editor this unlocks the buttons after about one second of real time, producing the
    /// same state OnProductDataReceived sets on success.
    /// </summary>
    IEnumerator Purchase2Visibility()
    {
        yield return new WaitForEndOfFrame();

        if (Application.isEditor)
        {
            var t = 0f;
            while (t < 1f)
            {
                t += RealTime.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            Off.Show();
            Array.ForEach(Off.GetComponentsInChildren<Collider>(), (c) => { c.enabled = true; });
            Wait.Hide();
            Label.alpha = 0f;
        }

        
    }

    #region btns

    /// <summary>
    /// Opens a Facebook app-request dialog whose data field marks it as an attempt request; while
    /// the panel is enabled, its completion is handled by
    /// FacebookManagerOnDialogCompletedWithUrlEvent.
    /// </summary>
    void AttemptsAsk()
    {
        var dict = new Dictionary<string, string>();
        dict.Add("message", string.Format(ScriptLocalization.code_msg_bulb_ask, BralatraFacebook.Name));
        dict.Add("data", nGuiMessageButton.AppRequest.RequestType.AttemptRequest.ToString());

        FacebookAndroid.showDialog("apprequests", dict);
    }

    void AttemptsBuy1()
    {
        Buy(PurchaseSkuAttempts1);
    }

    void AttemptsBuy2()
    {
        Buy(PurchaseSkuAttempts2);
    }

    void AttemptsBuy3()
    {
        Buy(PurchaseSkuAttempts3);
    }

    void BuyFreeze()
    {
        Buy(PurchaseSkuFreeze);
    }

    void BuyPath()
    {
        Buy(PurchaseSkuPath);
    }

    void BuySpeedup()
    {
        Buy(PurchaseSkuSpeedup);
    }

    #endregion

    #region handlers

    /// <summary>
    /// Hides Off and Label and shows Wait until the store callback either restores the panel or
    /// fails it.
    /// </summary>
    void Buy(string sku)
    {
        Label.alpha = 0f;
        Off.Hide();
        Wait.Show();
        _purchasingSku = sku;

        IAP.purchaseConsumableProduct(sku, OnPurchaseConsumableProductComplete);
    }

    void OnPurchaseConsumableProductComplete(bool succeed, string error) {
		Debug.Log("IAP: Purchase succeed: "+succeed + ". " + (string.IsNullOrEmpty(error) ? string.Empty : error));

        // The event gets an Error entry only on failure and an SKU entry in both cases.
        var dict = new Dictionary<string, string>(2);
        if (!succeed)
        {
            dict.Add("Error", error);
        }
        dict.Add("SKU", _purchasingSku);

        FlurryAndroid.logEvent(succeed ? "IAP" : "IAP Error", dict);

		
        if (!succeed) {
            Fail();
            return;
        }

        Off.Show();
        Array.ForEach(Off.GetComponentsInChildren<Collider>(), (c) => { c.enabled = true; });
        Wait.Hide();

        // Grants 10, 30 or 50 attempts, or adds 3 freeze, 7 path or 5 speed-up bonuses; an
        // unmatched SKU grants nothing but still runs the steps below.
        switch (_purchasingSku)
        {
            case PurchaseSkuAttempts1:
                nGuiAttempt.AttemptAdd(10, false);
                break;
            case PurchaseSkuAttempts2:
                nGuiAttempt.AttemptAdd(30, false);
                break;
            case PurchaseSkuAttempts3:
                nGuiAttempt.AttemptAdd(50, false);
                break;
            case PurchaseSkuFreeze:
                IncrementBonus(Bonus.BonusType.FreezeTime, (i) => i + 3);
                break;
            case PurchaseSkuPath:
                IncrementBonus(Bonus.BonusType.ShowPath, (i) => i + 7);
                break;
            case PurchaseSkuSpeedup:
                IncrementBonus(Bonus.BonusType.SpeedUp, (i) => i + 5);
                break;
        }


        // After every successful purchase this sets the "happy" flag, reports it to Play Game
        // Services, removes the AdMob banner and advances an achievement.
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        ns.Set("happy", true);
        SafeNS.Save();
        PlayGameServices.setStateData("happy", 1);
        AdMobAndroid.destroyBanner();
        PlayGameServices.incrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 1);

        Close();
    }

	/// <summary>
	/// A null list counts as failure. Prices needs at least six labels, and its order differs from
	/// the request order: index 4 is speed-up and index 5 is path.
	/// </summary>
	void OnProductDataReceived( List<IAPProduct> iapProducts){
        if (iapProducts == null)
        {
            Fail();
        }
        else
        {
            Off.Show();
            Array.ForEach(Off.GetComponentsInChildren<Collider>(), (c) => { c.enabled = true; });
            Wait.Hide();
            Label.alpha = 0f;
            foreach (var p in iapProducts)
            {
                // Non-breaking spaces in the store's price string become plain spaces before
                // display.
                var price1 = p.price.Replace("\u00A0", " ");
                var price2 = System.Text.Encoding.Unicode.GetString(System.Text.Encoding.Unicode.GetBytes(price1));
                switch (p.productId)
                {
                    case PurchaseSkuAttempts1:
                        Prices[0].text = price2;
                        break;
                    case PurchaseSkuAttempts2:
                        Prices[1].text = price2;
                        break;
                    case PurchaseSkuAttempts3:
                        Prices[2].text = price2;
                        break;
                    case PurchaseSkuFreeze:
                        Prices[3].text = price2;
                        break;
                    case PurchaseSkuSpeedup:
                        Prices[4].text = price2;
                        break;
                    case PurchaseSkuPath:
                        Prices[5].text = price2;
                        break;
                }
            }
        }
    }

    #endregion

    #region methods

    /// <summary>
    /// Reads the counter stored under the bonus type's name, treats a missing entry as 0, passes
    /// the value through incremenator and saves it. For example, an unset FreezeTime with (i) =&gt;
    /// i + 3 becomes 3.
    /// </summary>
    public static void IncrementBonus(Bonus.BonusType bonus, Func<int, int> incremenator)
    {
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool isset;
        var value = ns.Get<int>(bonus.ToString(), out isset);
        if (!isset)
        {
            value = 0;
        }
        value = incremenator(value);
        ns.Set(bonus.ToString(), value);
        SafeNS.Save();
    }

    /// <summary>
    /// Hands control to the quest panel and records this panel as its way back.
    /// </summary>
    void AttemptsQuest()
    {
        Quest.LastPanel = ThisPanel;
        Quest.ThisPanel.Show();
        ThisPanel.Hide();
    }

    void Close()
    {
        // A finished level whose scene name lacks "menu" is left by pointing LastPanel at the
        // loading panel, storing the current chapter and setting "3dMenu" as the next scene.
        // Inside a menu scene the flag is only cleared.
        if (BralatraGameManager.IsFinished)
        {
            if (Application.loadedLevelName.ToLowerInvariant().Contains("menu")) //is Chapter select
            {
                BralatraGameManager.IsFinished = false;
            }
            else
            {
                LastPanel = BralatraSwithPanelOnLoad.Instance.Loading;
                int ch;
                BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out ch);
                BralatraSwithPanelOnLoad.TargetChapter = ch;

                BralatraSwithPanelOnLoad.Instance = null;
                NguiLoading.LevelName = "3dMenu";
            }
        }

        if (LastPanel != null)
        {
            LastPanel.Show();
        }
        // Tells the level buttons to recompute their lock and star state, since attempts or
        // bonuses may have changed.
        Messenger.Invoke("UpdtMap");
        ThisPanel.Hide();
    }
    #endregion

    protected void OnEnable()
    {
        // Stays false while this panel is enabled and is set back to true in OnDisable.
        nGuiMessageButton.CanShow = false;

        FacebookManager.dialogCompletedWithUrlEvent += FacebookManagerOnDialogCompletedWithUrlEvent;

        Label.alpha = 0;
        Wait.Show();
        // The buttons stay unclickable until product data arrives or the editor coroutine runs.
        Array.ForEach(Off.GetComponentsInChildren<Collider>(), (c) => { c.enabled = false; });
        if (Application.isEditor)
        {
            StartCoroutine("Purchase2Visibility");
        }

        IAP.requestProductData(
            new string[] { "tt" },
            new string[]
            {
                PurchaseSkuAttempts1, PurchaseSkuAttempts2, PurchaseSkuAttempts3, PurchaseSkuFreeze,
                PurchaseSkuPath, PurchaseSkuSpeedup
            }, OnProductDataReceived);



    }

    void OnDisable()
    {
        nGuiMessageButton.CanShow = true;

        FacebookManager.dialogCompletedWithUrlEvent -= FacebookManagerOnDialogCompletedWithUrlEvent;
    }

    /// <summary>
    /// Stores a moment one day ahead, as DateTime.ToBinary text, under "askAttempt", whatever
    /// result string the dialog returns.
    /// </summary>
    void FacebookManagerOnDialogCompletedWithUrlEvent(string s)
    {
        print(s);
        SafeNS ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();

        ns.Set("askAttempt", DateTime.UtcNow.AddDays(1).ToBinary().ToString());
        SafeNS.Save();
    }
}
