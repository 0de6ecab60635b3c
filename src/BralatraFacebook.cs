/*
 * Runs menu-scene startup for Facebook login, Play Games sign-in and purchases, then collects the
 * player's profile. Once a session opens, profile and friends requests go out together. Each
 * successful callback adds one to FacebookStatus, and reaching 3 raises OnFacebookAuthorized.
 * Profile data feeds server login, the score upload and Flurry user attributes. Friend avatars are
 * fetched one at a time through the shared _ids and _idx. Outside menu scenes the component only
 * picks the language and keeps the screen sleep setting current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vellatix;
using Vellatix.Json;
using I2.Loc;
using Prime31;
using UnityEngine;
using Object = UnityEngine.Object;

public class BralatraFacebook : MonoBehaviour
{
	public GameObject Button;
	public nGuiStayTuned StayTuned;

	public static event Action OnFacebookAuthorized;
	public static bool LoggedIn { get; private set; }
	public static bool IsConnectionEstablished
	{
		get { return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
	}

	private string[] _ids;
	private int _idx;
	private bool _isMenu;

	public static bool IsAuthorized
	{
		get { return FacebookAndroid.isSessionValid(); }
	}

	public static string Id { get; private set; }
	public static string Name { get; private set; }
	public static Texture2D Avatar { get; private set; }
	public static Dictionary<string, nGuiPrePlay.Friend> Friends { get; private set; }

	private bool _sesFired;

	public const int NotAuthorized = 0;
	private static int _facebookStatus;

	/// <summary>
	/// The session-open, profile and friends handlers each add one step. Only a value of exactly 3
	/// raises the event, e.g. 0 → session 1 → profile 2 → friends 3. When OnEnable sets 3 directly
	/// for an existing session, later increments pass 3 without raising it again.
	/// </summary>
	public static int FacebookStatus
	{
		get { return _facebookStatus; }
		set
		{
			_facebookStatus = value;
			if (_facebookStatus == 3)
				if (OnFacebookAuthorized != null) OnFacebookAuthorized();
		}
	}

	/// <summary>
	/// Starts at 1 so the first Update already applies the sleep setting; after that the check runs
	/// about once per second.
	/// </summary>
	private float _t = 1f;

	private void Update()
	{
		_t += RealTime.deltaTime;
		if (_t >= 1)
		{
			_t = 0;
			// The screen may dim in menus, when the game is nearly paused (timeScale below 0.05)
			// or after the level is finished; during play it stays awake.
			if (Application.loadedLevelName.ToLowerInvariant().Contains("menu") || Time.timeScale < 0.05f || BralatraGameManager.IsFinished)
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			else
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}

	private void OnEnable()
	{
		print(LocalizationManager.CurrentLanguage);
		if (Application.systemLanguage == SystemLanguage.Russian
		    || Application.systemLanguage == SystemLanguage.Ukrainian
		    || Application.systemLanguage == SystemLanguage.Belarusian)
			LocalizationManager.CurrentLanguage = "Russian (Russia)";
		else
			LocalizationManager.CurrentLanguage = "English (United States)";

		_isMenu = Application.loadedLevelName.ToLowerInvariant().Contains("menu");

		// Everything below runs only in scenes whose name contains "menu"; OnDisable checks the
		// same flag, so it removes only the handlers added here.
		if (!_isMenu) return;

		FacebookManager.sessionOpenedEvent += FacebookManagerOnSessionOpenedEvent;
		FacebookAndroid.init(enableLifecycleEvents: true);

		IAP.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

		if (!PlayGameServices.isSignedIn())
		{
			GPGManager.authenticationSucceededEvent += GpgManagerOnAuthenticationSucceededEvent;
			PlayGameServices.authenticate();
		}
		else
		{
			GpgManagerOnAuthenticationSucceededEvent(string.Empty);
		}

		// A valid session with network access counts as fully authorized at once (status 3) and
		// hides the login button; otherwise status resets to 0.
		if (IsConnectionEstablished && IsAuthorized)
		{
			FacebookStatus = 3;
			LoggedIn = true;
			Button.Hide();
		}
		else
		{
			FacebookStatus = 0;
			LoggedIn = false;
			Button.Show();
		}

		StartCoroutine(Wait());
	}

	private void OnDisable()
	{
		if (!_isMenu) return;
		FacebookManager.sessionOpenedEvent -= FacebookManagerOnSessionOpenedEvent;
		GPGManager.authenticationSucceededEvent -= GpgManagerOnAuthenticationSucceededEvent;
	}

	void OnApplicationPause(bool status)
	{
		if (status)
			OnApplicationQuit();
	}

	void OnApplicationQuit()
	{
		nGuiAttempt.SetNotification();
		nGuiAttempt.SetWeekNotification();
	}

	IEnumerator Wait()
	{
		yield return new WaitForSeconds(2);
		// Covers a session that was already valid when no sessionOpenedEvent arrived within two
		// seconds, so profile and friends are still requested; _sesFired stops a second run.
		if (LoggedIn && !_sesFired)
			FacebookManagerOnSessionOpenedEvent();
	}

	private void FacebookManagerOnSessionOpenedEvent()
	{
		print("Session opened");

		FacebookStatus++;
		_sesFired = true;
		if (Button != null) Button.Hide();
		LoggedIn = true;
		CloseFbConnectPanel();

		Facebook.instance.getMe(FbMeReceived);
		Facebook.instance.graphRequest("me/friends?fields=id,first_name,installed", HTTPVerb.GET, FriendsComplete);
	}

	public void CloseFbConnectPanel()
	{
		BralatraSwithPanelOnLoad.Instance.ConnectToFB.Hide();
	}

	private void FriendsComplete(string s, object o)
	{
		if (s != null)
		{
			Debug.LogError(s);
			return;
		}

		FacebookStatus++;

		// Keeps only friends flagged as installed, keyed by Id; a duplicate Id makes ToDictionary
		// throw. The keys are copied into _ids so the avatar chain can walk them by index.
		Friends = nGuiPrePlay.Friend.ParseFriends(o)
		                         .Where(f => f.Installed)
		                         .ToDictionary(f => f.Id);
		_ids = Friends.Keys.ToArray();
		_idx = 0;
		if (_ids.Length > 0)
			Facebook.instance.fetchProfileImageForUserId(_ids[_idx], FriendsComplete);
	}

	private void FriendsComplete(Texture2D texture2D)
	{
		if (texture2D != null)
		{
			// The entry is read, given its avatar and written back, so the dictionary holds the
			// updated value; a null texture is skipped but the chain still advances.
			var friend = Friends[_ids[_idx]];
			friend.Avatar = texture2D;
			Friends[_ids[_idx]] = friend;
		}
		// With three ids, callbacks arrive for indexes 0, 1 and 2; after the third, _idx becomes 3
		// and no request follows.
		if (++_idx < _ids.Length)
			Facebook.instance.fetchProfileImageForUserId(_ids[_idx], FriendsComplete);
	}

	private void FbMeReceived(string s, FacebookMeResult facebookMeResult)
	{
		if (s != null)
		{
			Debug.LogError(s);
			return;
		}

		FacebookStatus++;

		Id = facebookMeResult.id;
		Name = facebookMeResult.first_name;
		Facebook.instance.fetchProfileImageForUserId(Id, t2d => { Avatar = t2d; });

		Server.Login(Id, LoggedInToServer);
		print("User ID received: " + Id);
		SendAllLevelsData();

		FlurryAndroid.setUserID(facebookMeResult.id);

		// 255 stands for any gender other than male (1) or female (0).
		var gender = (byte) 255;
		if (facebookMeResult.gender == "male")
			gender = 1;
		else if (facebookMeResult.gender == "female")
			gender = 0;

		FlurryAndroid.setGender(gender);
		print(String.Format("My Gender {0:X}", gender));

		Facebook.instance.graphRequest("me?fields=birthday", HTTPVerb.GET, MeBirthday);
	}

	private void MeBirthday(string s, object o)
	{
		if (s != null)
		{
			Debug.LogError(s);
			return;
		}

		// A non-dictionary response, a missing key or a value not in MM/dd/yyyy form ends here
		// without setting an age.
		var aHash = o as Dictionary<string, object>;
		object birthdayValue;
		if (aHash == null || !aHash.TryGetValue("birthday", out birthdayValue)) return;
		var birthday = birthdayValue as string;
		print(String.Format("Birthday is {0}", birthday));

		// Adds the elapsed span to year 1 and takes the year minus one. A span of 30 years and a
		// few days lands in year 31, giving 30; if this year's birthday is still ahead, the span
		// falls short of the next whole year.
		var firstDay = (new DateTime(1, 1, 1));
		DateTime bday;
		if (!DateTime.TryParseExact(birthday, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out bday)) return;
		var diffSpan = (DateTime.Now - bday);
		var age = (firstDay + diffSpan).Year - 1;

		print(String.Format("My age is {0}", age));

		FlurryAndroid.setAge(age);
	}

	private void SendAllLevelsData()
	{
		var ns = new SafeNS(BralatraGameManager.AppName);
		bool res;
		var lst = new List<MassScoreItem>(51);
		// Scans chapters 0–9 and levels 0–29, skipping scores never saved; each score is truncated
		// to int.
		for (int i = 0; i < 10; i++)
		{
			for (int j = 0; j < 30; j++)
			{
				var score = ns.Get<double>(string.Format("lvl_{0}-{1}_hs", i, j), out res);
				if (!res) continue;
				lst.Add(new MassScoreItem()
				        {
					        Chapter = i,
					        Level = j,
					        Score = (int) score
				        });
			}
		}
		Server.ScoreReport(Id, lst, b => print("-_-_- Login score send: " + b));
	}

	private void ServerOnGetSavesCompleted(string s)
	{
		if (string.IsNullOrEmpty(s))
			return;
	}

	void LoggedInToServer(JsonHash jsonHash)
	{
		var count = jsonHash.GetInt("count", 0);
		print(String.Format("Logged in {0} consecutive days", count));
		var ns = new SafeNS(BralatraGameManager.AppName);
		SafeNS.Load();
		bool res;
		var stored = ns.Get("_days", out res);
		// если новее или первый раз
		if (res && count <= stored) return;
		// A reward panel appears only when a new milestone of 3, 5, 7 or 10 consecutive days is
		// reached. With 5 stored, a count of 6 shows nothing and keeps 5, while 7 shows the panel
		// and stores 7.
		if (count == 3 || count == 5 || count == 7 || count == 10)
		{
			ns.Set("_days", count);
			SafeNS.Save();
			StayTuned.Days = count;
			StayTuned.Show();
		}
	}

	private void FacebookConnect()
	{
		FacebookAndroid.loginWithPublishPermissions(new[] {"email", "user_birthday"});
	}

	private void GpgManagerOnAuthenticationSucceededEvent(string s)
	{
		print("GpgAuthenticationSucceeded");
		// Completing one achievement reveals the next in its chain. Every id used here must be
		// present in the metadata, because the dictionary indexer throws on a missing key.
		var allAchievementMetadata = PlayGameServices.getAllAchievementMetadata()
		                                             .ToDictionary(a => a.achievementId, a => a);
		var meta = allAchievementMetadata["YOUR_ACHIEVEMENT_ID_1"];
		if (meta.completedSteps == meta.numberOfSteps)
			PlayGameServices.revealAchievement("YOUR_ACHIEVEMENT_ID_2");
		meta = allAchievementMetadata["YOUR_ACHIEVEMENT_ID_2"];
		if (meta.completedSteps == meta.numberOfSteps)
			PlayGameServices.revealAchievement("YOUR_ACHIEVEMENT_ID_3");
		meta = allAchievementMetadata["YOUR_ACHIEVEMENT_ID_3"];
		if (meta.completedSteps == meta.numberOfSteps)
			PlayGameServices.revealAchievement("YOUR_ACHIEVEMENT_ID_4");
		meta = allAchievementMetadata["YOUR_ACHIEVEMENT_ID_5"];
		if (meta.completedSteps == meta.numberOfSteps)
			PlayGameServices.revealAchievement("YOUR_ACHIEVEMENT_ID_6");
		meta = allAchievementMetadata["YOUR_ACHIEVEMENT_ID_6"];
		if (meta.completedSteps == meta.numberOfSteps)
			PlayGameServices.revealAchievement("YOUR_ACHIEVEMENT_ID_7");
		meta = allAchievementMetadata["YOUR_ACHIEVEMENT_ID_7"];
		if (meta.completedSteps == meta.numberOfSteps)
			PlayGameServices.revealAchievement("YOUR_ACHIEVEMENT_ID_8");
	}
}

public struct MassScoreItem
{
	public int Chapter;
	public int Level;
	public int Score;

	/// <summary>
	/// Chapter 2 and Level 14 give "2-14".
	/// </summary>
	public string Lvl
	{
		get { return string.Format("{0}-{1}", Chapter, Level); }
	}
}
