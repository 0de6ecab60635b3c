using UnityEngine;
using System.Collections;

/// <summary>
/// Владеет загрузочной панелью.
/// </summary>

public class BralatraSwithPanelOnLoad : MonoBehaviour
{
	#region Singleton
	private static BralatraSwithPanelOnLoad _instance;

	public static BralatraSwithPanelOnLoad Instance { get { return _instance; }
		set { _instance = value; }
	}
	#endregion
	#region Properties
	public LevelInfo LevelInfo;
	public UIPanel ConnectToFB;
	public UIPanel Loading;
	public UIPanel Game;
	public UIPanel Win;
	public BralatraDonate Donate;
	public Map Map;
	public nGuiComics[] ComicsPerChapter;
	public nGuiComics MonsterCommics;

	public UIPanel MainMenu;
	public UIPanel ChapterSelector;
	public UIPanel Lotery;
	public BralatraFader Fader;
	public UILabel LevelNum;
	public UILabel HiScore;
	public UISprite HiScoreSprite;
	public nGuiProgressbar StarProgressbar;

	public AudioSource MusicMenu;
	public AudioSource MusicGame;
	public AudioSource MusicWin;
	public AudioSource Bormotanie;
	public AudioSource Hrap;

	public NguiBonusButton PathBonusButton;
	public nGuiPrePlay PrePlay;
	public nGuiPrePlay PrePlay2;


    public UIPanel[] ChapterEndComics;

	public static int TargetChapter = -1;
	private bool _isOrig = true;
	#endregion

	public static void ApplyDefaultSave()
	{
		SafeNS ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		ns.Set("attempts", 10);
		ns.Set("_notify", true);
		ns.Set("inputMode", 1);
		ns.Set("music", true);
		ns.Set("sound", true);
		NguiSound.VolumeMusic = true;
		var names = System.Enum.GetNames(typeof(Bonus.BonusType));
		foreach (string name in names)
		{
			if (name == Bonus.BonusType.Ticket.ToString() 
				|| name == Bonus.BonusType.None.ToString()) continue;
			ns.Set(name, 3);
		}
		SafeNS.Save();
	}
	private static bool _firstLaunch = true;

	private void Awake()
	{
		if (_firstLaunch)
		{
#if UNITY_ANDROID
			if (NguiLoading.IsOldDevice())
			{
				QualitySettings.SetQualityLevel(0, true);
			}
#endif
			_firstLaunch = false;
			if (!PlayerPrefs.HasKey("BRALATRA_Obj2"))
			{
				ApplyDefaultSave();
			}

			Server.Time(TimeReceived);
		}
		if (_instance == null)
        {
            LevelInfo.Init();
			_instance = this;
			DontDestroyOnLoad(gameObject);
			Init();
		}
        else if (_instance != this)
        {
            Destroy(gameObject);
        }

    }
	private void TimeReceived(string s)
	{
		s = s.Replace('T', ' ');
		s = s.Substring(0, s.LastIndexOf('.')) + "Z";
		var serverTime = System.DateTime.ParseExact(s, new[] { "s", "u" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
		Debug.Log("Internet time is: " + serverTime);
		Debug.Log("Local time is: " + System.DateTime.Now);
		Debug.Log("UTC time is: " + System.DateTime.UtcNow);
		if (Application.internetReachability != NetworkReachability.NotReachable
			&& TimeActivator.IsTimeExpired("lotery", serverTime)
			&& Application.loadedLevelName.ToLowerInvariant().Contains("menu"))
		{
			Lotery.GetComponent<BralatraLotery>().LastPanel = MainMenu;
			MainMenu.Hide();
			Lotery.Show();
		}
	}

	private void OnEnable()
	{
		Messenger.AddListener("Win", OnWin);
		Messenger.AddListener("Music", MusicChanged);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener("Win", OnWin);
		Messenger.RemoveListener("Music", MusicChanged);
	}

	private void OnWin()
	{
		MusicGame.Stop();
		MusicWin.Play();
	}

	private void MusicChanged()
	{
		MusicGame.mute = !NguiSound.VolumeMusic;
		MusicMenu.mute = !NguiSound.VolumeMusic;
		MusicWin.mute = !NguiSound.VolumeMusic;

	}

	public void OnApplicationPause(bool pause)
	{
		if (!pause && Application.loadedLevelName.ToLowerInvariant().Contains("menu"))
		{
			MusicMenu.Play();
		}
	}
	private void Init()
	{
		if (Application.loadedLevelName.ToLowerInvariant().Contains("menu"))
		{
			Safe2.BaseKey = "BRALATRA_Obj2";
			Safe2.Load();
			bool e;
			var mem = Safe2.Get<bool>("music", out e);
			bool vsbrogetMusic = !e || mem;
			NguiSound.VolumeMusic = vsbrogetMusic;

			mem = Safe2.Get<bool>("sound", out e);
			bool vsbrogetSnd = !e || mem;

			AudioListener.volume = vsbrogetSnd ? 1 : 0;
			NGUITools.soundVolume = vsbrogetSnd ? 1 : 0;
		}
		MusicChanged();

		if (Application.loadedLevelName.ToLowerInvariant().Contains("menu"))
		{
			MusicMenu.Play();
			MusicGame.Stop();
			MusicWin.Stop();
			if (TargetChapter != -1)
			{
				MainMenu.Hide();
				ChapterSelector.Show();
				Map.CenterOnChapter(TargetChapter, UnclockNextChapter);
				TargetChapter = -1;
				UnclockNextChapter = false;
			}
		}
		else
		{
			if (!MusicGame.isPlaying)
                MusicGame.Play();
			MusicMenu.Stop();
			MusicWin.Stop();
		}
	}
    public static bool UnclockNextChapter = false;
	private void OnLevelWasLoaded(int level)
	{
        Tutorials.IsRunning = false;

		PrePlay.AlreadyLoaded = false;
		PrePlay2.AlreadyLoaded = false;
		PathBonusButton.OnLevelLoaded();
		Time.timeScale = 1f;
		if (level != 1)
		{
			_isOrig = false;
		}

		if (level == 1 && !_isOrig)
		{
			Destroy(gameObject);
		}
	    StartCoroutine("dodo", level);
	    BralatraGameManager.IsFinished = false;
	}

	private IEnumerator dodo(int level)
	{
		while (NguiLoading.StillLoading)
		{
			yield return new WaitForEndOfFrame();
		}
		Messenger.Invoke("LoadComplete");

		LoadComplete();
	}

	private void LoadComplete()
	{
		NGUITools.SetActive(Loading.gameObject, false);
		if (TargetChapter == -1
			&& !_isOrig)
		{
			bool _e;
			SafeNS _safe = new SafeNS("BRALATRA_Obj2");
			SafeNS.Load();
			Fader.Showed = false;


			int level, lvl;
			LevelInfo.GetSceneParams(Application.loadedLevelName, out level, out lvl);
			LevelNum.text = string.Format("{0}-{1}", level, lvl);

			string pref = "tutor_spol_" + string.Format("{0}-{1}", level, lvl);
			var _tutorText = _safe.Get<bool>(pref, out _e);
			if (!_e)
			{
				_tutorText = false;
			}

			if (!_tutorText && lvl == 1 && !NguiLoading.IsRetry)
            {
                ComicsPerChapter[level - 1].Panel = Game;
                Extensions.Show(ComicsPerChapter[level - 1].ThisPanel);
				_safe.Set(pref, true);
                SafeNS.Save();
				nGuiComics.ComicsRunning = true;
			}
			else if (!_tutorText && level == 1 && lvl == 6)
			{
				MonsterCommics.Panel = Game;
				Extensions.Show(MonsterCommics.ThisPanel);
				_safe.Set(pref, true);
                SafeNS.Save();
				nGuiComics.ComicsRunning = true;
				Time.timeScale = 0;

			}
			else
			{
				NGUITools.SetActive(Game.gameObject, true);
				Fader.Enable();
			}
			NguiLoading.IsRetry = false;

			var time = _safe.Get<double>(string.Format("lvl_{0}-{1}_hs", level, lvl), out _e);
			HiScore.text = _e ? time.ToString("0") : string.Empty;
			HiScoreSprite.alpha = _e ? 1 : 0;

			StarProgressbar.Reset();
		}
		Init();
	}

	private void GPGSLoadCloud()
    {
        SafeNS.BaseKey = "BRALATRA_Obj2";
        SafeNS.LoadCloud();
    }

	private void Exit()
	{
		Application.Quit();
	}

	private void GPGManager_authenticationFailedEvent(string obj)
	{
		print(obj);
	}

	private void GpgManagerOnAuthenticationSucceededEvent(string s)
	{
		PlayGameServices.loadCloudDataForKey(0, false);
	}

	private void GPGManager_loadCloudDataForKeySucceededEvent(int arg1, string arg2)
	{
		Debug.Log("CloudDataForKeySucceeded");
		SafeNS.LoadCloud();
	}

	private void GPGManager_loadCloudDataForKeyFailedEvent(string obj)
	{
		Debug.Log("CloudDataForKeyFailed: " + obj);
		SafeNS.LoadCloud();
	}
}
