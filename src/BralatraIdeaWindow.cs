/*
 * Shows the stored "lamps" count in StarsCount, with a missing key shown as 0, reloading on enable
 * and on each LampsAdded message. Clicking hides this panel, opens the donate panel and records
 * this panel as the donate screen's LastPanel.
 */
using UnityEngine;

public class BralatraIdeaWindow : MonoBehaviour {
	
	public UILabel StarsCount;
	
	public UIPanel DonatePanel;
	public BralatraDonate Donate;
	public UIPanel ThisPanel;
	
	private void OnEnable() {
		Messenger.AddListener("LampsAdded", DoUpdate);
		DoUpdate();
	}
	
	private void OnDisable() {
		Messenger.RemoveListener("LampsAdded", DoUpdate);
	}
	
	private void DoUpdate() {
		var nsSafe = new SafeNS("BRALATRA_Obj2"); 
        SafeNS.Load();
		bool exists;
	    int starsCount = 0;
        starsCount = nsSafe.Get<int>("lamps", out exists);
        if (!exists) starsCount = 0;
		StarsCount.text = starsCount.ToString("0");
	}
	
	private void OnClick() {
		Donate.LastPanel = ThisPanel;
		ThisPanel.Hide();
		DonatePanel.Show();
	}
}
