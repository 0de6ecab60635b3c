/*
 * Keeps a map gate locked until the previous chapter's level is recorded, and deactivates it once
 * its chapter is unlocked; clicking opens the chapter unlock panel.
 */
using UnityEngine;

public class nGuiGate : MonoBehaviour {
	
	public int PseudoLevelNum = 21;
	public int Chapter;
	
	public BralatraUnlockChapter UnlockChapter;
	
	public UISprite LockSprite;
	
	[System.NonSerialized][HideInInspector]public Transform CachedTransform;
	
	private void Awake() {
		CachedTransform = transform;
	}

	private void OnEnable() {
		bool exists;
		var nsSafe = new SafeNS("BRALATRA_Obj2");
		// Only the key's presence counts: with Chapter 3 and PseudoLevelNum 21 it looks for
		// "lvl_2-20_stars".
		nsSafe.Get<bool>(string.Format("lvl_{0}-{1}_stars", Chapter - 1, PseudoLevelNum - 1), out exists);
		print(exists);
		LockSprite.alpha = exists ? 0f : 1f;
		collider.enabled = exists;
		// Added first, so that UpdateItem deactivating the gate removes it again in OnDisable.
		Messenger.AddListener("UpdtMap", UpdateItem);
		UpdateItem();
	}
	
	private void OnDisable() {
		Messenger.RemoveListener("UpdtMap", UpdateItem);
	}
	
	private void UpdateItem() {
		bool exists;
		var nsSafe = new SafeNS("BRALATRA_Obj2");
        var isUnlocked = nsSafe.Get<bool>(string.Format("_unlckch{0}", Chapter), out exists);
		if (!exists) isUnlocked = false;
		// An unlocked chapter deactivates the gate, both on enable and on each UpdtMap message.
		if (isUnlocked) {
			gameObject.SetActive(false);
		}
	}
	
	public void ShowUnlockPanel(bool force) {
		var nsSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
		bool exists;
        var isUnlocked = nsSafe.Get<bool>(string.Format("_unlckch{0}", Chapter), out exists);
		if (!exists) isUnlocked = false;
		
		// force shows the panel even for a chapter already unlocked.
		if (!isUnlocked || force) {
			UnlockChapter.Chapter = Chapter;
			UnlockChapter.Show();
		}
	}
	
	private void OnClick() {
		ShowUnlockPanel(false);
	}
}
