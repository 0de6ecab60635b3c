/*
 * Drives the purchase panel for a single bonus. Show fills the labels from the chosen Bonus and
 * swaps panels. Enabling the panel pauses the game and asks the store for the bonus SKU's price,
 * which either unlocks the buy button or switches to the no-connection state. A completed purchase
 * grants the bonus, marks the player as a buyer locally and in Play Games, removes the banner and
 * returns to the previous panel.
 */
using System;
using System.Collections.Generic;
 using System.Text;
using UnityEngine;

public class BralatraGenericDonate : MonoBehaviour {
	private static BralatraGenericDonate _instance;
	public static BralatraGenericDonate Instance
	{
		get
		{
		    // The search includes inactive children of the current UI camera. The result is cached
		    // only when exactly one match is found, so with duplicates the property warns and
		    // returns null on every call.
		    if (_instance == null)
            {
                var t = UICamera.current.GetComponentsInChildren<BralatraGenericDonate>(true);
                if (t.Length == 1)
                    _instance = t[0];
                if (t.Length > 1)
                    Debug.LogWarning("More than one BralatraGenericDonate found. Please check for duplicates", t[0].gameObject);
            } 
            return _instance;
		}
	}

	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UISprite IconSprite;
	public UILabel ButtonLabel;
	public GameObject Button;
	public UIWidget WaitWidget;
	public UIWidget NoConnectionWidget;

	private UIPanel _lastPanel;
	private static string Key 
	{ 
		get
		{
			return "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		} 
	}
	
	private Bonus _bonus;
	private UIPanel _thisPanel;
	private UIPanel ThisPanel
	{
		get
		{
			if (_thisPanel == null)
			{
				// The panel is taken from Instance, not necessarily from this component's own
				// object.
				_thisPanel = Instance.GetComponent<UIPanel>();
			}
			return _thisPanel;
		}
		set { _thisPanel = value; }
	}


	private void Close()
	{
		_lastPanel.Show();
		ThisPanel.Hide();
	}

	/// <summary>
	/// Must run before the panel is enabled, because OnEnable reads _bonus.Sku and Close relies on
	/// the _lastPanel set here.
	/// </summary>
	public void Show(UIPanel currentPanel, Bonus.BonusType bonusType)
	{
		_bonus = Bonus.GetBonus(bonusType);
		TitleLabel.text = _bonus.Title;
		DescriptionLabel.text = _bonus.Descriprion;
		IconSprite.spriteName = _bonus.SpriteIconName;

		_lastPanel = currentPanel;

		_lastPanel.Hide();
		ThisPanel.Show();
	}

	private void Fail()
	{
		TweenAlpha.Begin(WaitWidget.gameObject, 0.2f, 0f);
		TweenAlpha.Begin(Button, 0.2f, 0f);
		TweenAlpha.Begin(NoConnectionWidget.gameObject, 0.2f, 1f);
	}

	private void Buy()
    {
        IAP.purchaseConsumableProduct(_bonus.Sku, OnPurchaseConsumableProductComplete);
    }

    protected void OnEnable()
    {
		Messenger.Invoke("Pause");
		// The button stays invisible and unclickable until a price arrives.
		TweenAlpha.Begin(Button, 0.01f, 0f);
		Button.GetComponent<Collider>().enabled = false;
		WaitWidget.alpha = 1f;
		NoConnectionWidget.alpha = 0f;
        IAP.requestProductData(new [] { "tt" }, new [] { _bonus.Sku }, OnProductDataReceived);
    }

	private void OnDisable()
	{
		Messenger.Invoke("Resume");
	}

    private void OnPurchaseConsumableProductComplete(bool succeed, string error)
    {
        Debug.Log(string.Format("IAP: Purchase succeed: {0}. {1}", succeed, string.IsNullOrEmpty(error) ? string.Empty : error));
        var data = new Dictionary<string, string>(2);
        // A failure is logged under a separate event, together with its error and the SKU, and
        // leaves the panel open in the no-connection state.
        if (!succeed)
        	data.Add("Error", error);
        data.Add("SKU", _bonus.Sku);
        FlurryAndroid.logEvent(succeed ? "IAP" : "IAP Error", data);
        if (!succeed)
        {
        	Fail();
        	return ;
        }

        // Consumables add to the stored count, except the ticket, which is set to 3 whatever its
        // current value. An unknown SKU grants nothing but still runs the steps below.
        switch (_bonus.Sku)
        {
	        case "belvevio.sleepwalkers.icebomb":
		        BralatraDonate.IncrementBonus(Bonus.BonusType.FreezeTime, i => i + 3);
		        break;
	        case "belvevio.sleepwalkers.path":
		        BralatraDonate.IncrementBonus(Bonus.BonusType.ShowPath, i => i + 7);
		        break;
	        case "belvevio.sleepwalkers.speedup":
		        BralatraDonate.IncrementBonus(Bonus.BonusType.SpeedUp, i => i + 5);
		        break;
        	case "belvevio.sleepwalkers.ticket":
	        	BralatraDonate.IncrementBonus(Bonus.BonusType.Ticket, i => 3);
		        break;
        }

		var ns = new SafeNS(BralatraGameManager.AppName);
		SafeNS.Load();
		ns.Set("happy", true);
		SafeNS.Save();
	    PlayGameServices.setStateData("happy", 1);
		AdMobAndroid.destroyBanner();
	    PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID_9", 1);
		Close();
    }

    private void OnProductDataReceived(List<IAPProduct> iapProducts)
    {
	    if (iapProducts != null && iapProducts.Count > 0)
	    {
		    TweenAlpha.Begin(Button, 0.2f, 1f);
		    Button.GetComponent<Collider>().enabled = true;
			TweenAlpha.Begin(WaitWidget.gameObject, 0.2f, 0f);
			// Only the first product's price is shown, with non-breaking spaces turned into plain
			// ones.
			var str = iapProducts[0].price.Replace("\u00A0", " ");
			ButtonLabel.text = Encoding.Unicode.GetString(Encoding.Unicode.GetBytes(str));
	    }
	    else
	    {
	    	Fail();
	    }
    }
}
