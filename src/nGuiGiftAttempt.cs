/*
 * A per-friend button that sends a Facebook bulb request at most once per day, tracked by
 * TimeActivator under "_gift_{FriendId}".
 */
using UnityEngine;
using System.Collections.Generic;

public class nGuiGiftAttempt : MonoBehaviour {
	
	public string FriendId;
	public string FriendName;
	
	private UISprite   _sprite;
	private Collider _collider;
	
	private void Awake() {
		_sprite = GetComponent<UISprite>();
		_collider = GetComponent<Collider>();
	}

	private void OnEnable() {
		// FriendId "-1" leaves the slot invisible and unclickable.
		if (FriendId == "-1") {
			_sprite.alpha = 0;
			_collider.enabled = false;
		} else {
			if (TimeActivator.IsTimeExpired(string.Format("_gift_{0}", FriendId))) {
				_sprite.alpha = 1;
				_collider.enabled = true;
			} else {
				_sprite.alpha = 0.5f;
				_collider.enabled = false;
			}
		}
	}
	
	private void OnClick() {
		// Checked again on click, so no request is sent while the cooldown is still running.
		if (!TimeActivator.IsTimeExpired(string.Format("_gift_{0}", FriendId))) {
			return;
		}
		var parameters = new Dictionary<string, string>();
        parameters.Add("message", string.Format(I2.Loc.ScriptLocalization.code_msg_bulb_get, BralatraFacebook.Name));
        parameters.Add("data", nGuiMessageButton.AppRequest.RequestType.ExtraAttempt.ToString());
		parameters.Add("to", FriendId);
		parameters.Add("frictionless", "1");
		FacebookAndroid.showDialog("apprequests", parameters);
		// Starts a one-day cooldown, then OnEnable redraws the button dimmed and with its collider
		// off.
		TimeActivator.Save(string.Format("_gift_{0}", FriendId), 1, 0);
		PlayGameServices.incrementAchievement(BralatraShowAwards.AchievementLampsPresented, 1);
		OnEnable();
	}
}
