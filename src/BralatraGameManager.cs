/*
 * Controls one level's win and loss flow. Awake registers this instance as the singleton, collects
 * finish markers and players, logs the level and stores its map offsets. CheckAllFinished restarts
 * ShowWinPanel, which declares a win only when every SpecialFinish reports finished and the game
 * is not over. OnGameOver starts GameOver, which either retries the level using an attempt or,
 * with none left, opens the donate panel and sends loading back to the menu.
 */
using System.Collections;
using System.Linq;
 using UnityEngine;
using Object = UnityEngine.Object;

public class BralatraGameManager : MonoBehaviour
{
	public const string AppName = "BRALATRA_Obj2";

	public const float GridStep = 1f;

	public UIPanel GamePanel
	{
		get { return BralatraSwithPanelOnLoad.Instance.Game; }
	}

	public UIPanel WinPanel
	{
		get { return BralatraSwithPanelOnLoad.Instance.Win; }
	}

	public UIPanel LoadingPanel
	{
		get { return BralatraSwithPanelOnLoad.Instance.Loading; }
	}

	public BralatraDonate Donate
	{
		get { return BralatraSwithPanelOnLoad.Instance.Donate; }
	}

	public System.Collections.Generic.List<InitInfo> InitInfos = new System.Collections.Generic.List<InitInfo>(2);

	private SpecialFinish[] _finishes;

	private MovablePlayer[] _players;
	private MovablePlayer[] _playersNoIgnore;


	public MovablePlayer[] MovablePlayers
	{
		get { return _players; }
	}

	[System.Serializable]
	public class Jag
	{
		public MovableGroup Color;
		public Vector3[] Vector3S;
	}

	[SerializeField] public Jag[] Path;

	private static BralatraGameManager _manager = null;

	public static BralatraGameManager Instance
	{
		get
		{
			// Falls back to a scene search until Awake assigns _manager.
			return _manager ?? (_manager = (BralatraGameManager) FindObjectOfType(typeof(BralatraGameManager)));
		}
	}

	public static bool IsFinished;
	private static float _speedUpTime;
	private bool _isGameOver;

	public static bool IsGameOver
	{
		get { return Instance._isGameOver; }
	}

	public static float SpeedUpTime
	{
		get { return _speedUpTime; }
		// Values at or below zero clamp to 0 and send "UpdtBonus" on every such assignment, not
		// only when the value first reaches zero.
		set
		{
			_speedUpTime = value;
			if (_speedUpTime <= 0)
			{
				_speedUpTime = 0;
				Messenger.Invoke("UpdtBonus");
			}
		}
	}

	public static bool IsRunner;
	public int Score;
	/// <summary>
	/// All over an empty array is true, so a level with no SpecialFinish counts as finishable.
	/// </summary>
	public bool WillFinish { get { return _finishes.All(s => s.IsFinished); } }

	public void Awake()
	{
		_speedUpTime = 0f;
		IsFinished = false;
		// IsRunner is cleared only for scene names that do not start with "r"; for names that do,
		// it keeps its previous value.
		if (!Application.loadedLevelName.StartsWith("r"))
			IsRunner = false;
		_manager = this;
		_finishes = FindObjectsOfType<SpecialFinish>();
		_players = FindObjectsOfType<MovablePlayer>().Where(p => p.Group != MovableGroup.Ignore).ToArray();
		_playersNoIgnore = _players.Where(p => p.Group != MovableGroup.Ignore).ToArray();

		var data = new System.Collections.Generic.Dictionary<string, string>(1);
		data.Add("level", Application.loadedLevelName);
		FlurryAndroid.logEvent("Bulb Used", data);

		int i1, i2;
		BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out i1, out i2);
		var ns = new SafeNS(AppName);
		SafeNS.Load();
		ns.Set("mapOffsetCh", i1);
		ns.Set("mapOffsetLvl", i2);
		SafeNS.Save();
	}


	private bool _byAlarm;

	public void CheckAllFinished()
	{
		// Restarting by name keeps at most one pending check, and the end-of-frame wait lets every
		// finish update its state first.
		StopCoroutine("ShowWinPanel");
		StartCoroutine("ShowWinPanel");
	}

	private IEnumerator ShowWinPanel()
	{
		yield return new WaitForEndOfFrame();
		if (_finishes.Any(s => !s.IsFinished)) yield break;
		if (_isGameOver) yield break;
		print("CheckAllFinished");
		if (GamePanel != null)
			NGUITools.SetActive(GamePanel.gameObject, false);
		else
			Debug.LogWarning("GamePanel not set!", this);

		IsFinished = true;
		if (IsRunner)
			SleepRunner.Instance.Monster.gameObject.SetActive(false);
		Messenger.Invoke("Win");
		print("ALL finished");

		yield return new WaitForEndOfFrame();
		var initInfos = InitInfos.Where(ii => ii.Movable.Group != MovableGroup.Ignore);
		if (!IsRunner)
		{
			while (initInfos.Any(i => i.Animator.GetCurrentAnimatorStateInfo(0).nameHash != MovablePlayer.BedHrap)) yield return new WaitForEndOfFrame();
			BralatraSwithPanelOnLoad.Instance.Hrap.Play();
		}

		yield return new WaitForSeconds(1.15f);
		if (WinPanel != null)
			NGUITools.SetActive(WinPanel.gameObject, true);
		else
			Debug.LogWarning("WinPanel not set!", this);
	}

	public void OnGameOver(bool byAlarm = false)
	{
		Messenger.Invoke("lose");
		_isGameOver = true;
		_byAlarm = byAlarm;
		print("Game Over; " + Time.frameCount);
		try
		{
			var data = new System.Collections.Generic.Dictionary<string, string>(2);
			data.Add("Level", Application.loadedLevelName);
			data.Add("Mode", "GameOver");
			FlurryAndroid.endTimedEvent(
				"Level time");
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);
		}
		StartCoroutine("GameOver");
	}

	private IEnumerator GameOver()
	{
		yield return new WaitForEndOfFrame();
		// A loss by alarm leaves the game panel visible.
		if (!_byAlarm)
		{
			if (GamePanel != null)
				NGUITools.SetActive(GamePanel.gameObject, false);
			else
				Debug.LogWarning("GamePanel not set!", this);
		}

		yield return new WaitForSeconds(4f);

		var attemptsAvailable = nGuiAttempt.AttemptsAvailable();
		if (!attemptsAvailable)
		{
			if (Donate != null)
			{
				Donate.LastPanel = LoadingPanel;
				NGUITools.SetActive(Donate.ThisPanel.gameObject, true);
			}
			else
				Debug.LogWarning("DonatePanel not set!", this);

			// Scene names like "r3-7" or "3-7" give chapter 3, which is stored zero-based as 2. A
			// name without a leading number makes int.Parse throw.
			var strings = Application.loadedLevelName.TrimStart('r').Split('-');
			BralatraSwithPanelOnLoad.TargetChapter = int.Parse(strings[0]) - 1;
			BralatraSwithPanelOnLoad.Instance = null;
			NguiLoading.LevelName = "3dMenu";
			yield break;
		}
		// With attempts left, the same level reloads as a retry and one attempt is used up.
		NguiLoading.LevelName = Application.loadedLevelName;
		NguiLoading.IsRetry = true;
		nGuiAttempt.AttemptUsed(false);

		if (GamePanel != null)
			NGUITools.SetActive(GamePanel.gameObject, false);
		else
			Debug.LogWarning("GamePanel not set!", this);

		if (LoadingPanel != null)
			NGUITools.SetActive(LoadingPanel.gameObject, true);
		else
			Debug.LogWarning("LoadingPanel not set!", this);
	}
}
