/*
 * Retry button: OnEnable routes the switch menu to the loading panel when attempts remain, or to
 * the donate panel, set to return here, when none do; OnClick spends one attempt and reloads the
 * current scene as a retry.
 */
using System.Collections.Generic;
using UnityEngine;

public class BralatraRetry : MonoBehaviour
{
	public UIPanel LoadingPanel;
	public UIPanel ThisPanel;
	public UIPanel DonatePanel;
	public BralatraDonate Donate;
	
	private NGUISwitchMenu _switchMenu;
	private bool _haveAttempts;
	private void Awake()
	{
		_switchMenu = GetComponent<NGUISwitchMenu>();
	}


	void OnEnable()
	{
		_haveAttempts = nGuiAttempt.AttemptsAvailable();
		if (!_haveAttempts)
		{
			_switchMenu.nextPanelObject = DonatePanel.gameObject;
			Donate.LastPanel = ThisPanel;
			return;
		}
		_switchMenu.nextPanelObject = LoadingPanel.gameObject;
	}

	private void OnClick()
	{
		if (!_haveAttempts)
		{
			return;
		}
		nGuiAttempt.AttemptUsed();
		NguiLoading.LevelName = Application.loadedLevelName;
		NguiLoading.IsRetry = true;
		var dict = new Dictionary<string, string>(2);
		dict.Add("Level", Application.loadedLevelName);
		dict.Add("Mode", "Retry");
		FlurryAndroid.endTimedEvent("Level time");
	}
}
