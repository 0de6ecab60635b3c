/*
 * Runs a tilt-balance mini-game in which gyro input moves Ball and the player must keep it over
 * Target, which drifts, bounces off the Area borders and shrinks while hold time builds. OnEnable
 * calibrates input and starts the Enable coroutine, which resets the round, and Begin starts play.
 * Update then moves the ball every frame and, while running, moves the target and checks the hit.
 * Leaving the target ends the round through GameOver and OnLose, which returns to LastPanel after
 * five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BralatraQuestBalance : MonoBehaviour
{
	/// <summary>
	/// _oX and _oY offset the centre of the play area; Update's bounds tests subtract them before
	/// comparing with Area.
	/// </summary>
	private const float _oX = 36f;
	private const float _oY = -15f;
	/// <summary>
	/// Target half-size at scale 1; it insets the spawn range and, times _scale, gives the edge
	/// distance in the bounce tests.
	/// </summary>
	private const float _sptS = 50f;

	public Vector2 Area = new Vector2(220, 10);
	public Transform Target;
	public Transform Ball;
	public float TargetSpeed = 1f;
	public float Speed = 1f;
	public UISprite FilledSprite;
	public GameObject Lose;
	public GameObject Win;
	public GameObject Child;
	public GameObject Intro;
	public UIWidget[] Widgets;
	public Collider[] Cols;
	
    public UILabel TitleLabel;

	[HideInInspector]
	public UIPanel LastPanel;
	public UIPanel ThisPanel;

	private Vector3 _initScale;
	public float _time;
	private Vector3 _dir;
	private float _scale = 1f;

	private BralatraInput _input = new BralatraInput();

	/// <summary>
	/// Setting true restores the target's original scale, shows Lose and hides Child; setting false
	/// only stores the flag.
	/// </summary>
	private bool GameOver { get { return _gameOver; }
		set { _gameOver = value;
		if (value)
		{
			
			Target.localScale = _initScale;
			Lose.Show();
			Child.Hide();
		}}
	}
	private bool GameWin { 
		get { return _gameWin; }
		set { _gameWin = value;
			if (value)
			{
				
				Target.localScale = _initScale;
			Win.Show();
			Child.Hide();
			Intro.Hide();}
		}}
	private bool _gameOver;
	private bool _gameWin;

	private bool _isRunning;
    private bool _shared = false;
    private bool _sharedTw = false;

	private void RewardAttempt()
	{
		nGuiAttempt.AttemptAdd(5);
		Messenger.Invoke("LampsAdded");
		print("Attempt added");
		Close();
	}

	/// <summary>
	/// A missing key counts as 0, so the first reward stores 1; RewardIcebomb and RewardSpeedup do
	/// the same for their bonus types.
	/// </summary>
	private void RewardPath()
	{
		SafeNS ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		bool b;
		int cUrrent = ns.Get(Bonus.BonusType.ShowPath.ToString(), out b);
		if (!b) cUrrent = 0;
		cUrrent++;
		ns.Set(Bonus.BonusType.ShowPath.ToString(), cUrrent);
		SafeNS.Save();
		print("Path added: " + cUrrent);
		Close();
	}
	private void RewardIcebomb()
	{
		SafeNS ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		bool b;
		int cUrrent = ns.Get(Bonus.BonusType.FreezeTime.ToString(), out b);
		if (!b) cUrrent = 0;
		cUrrent++;
		ns.Set(Bonus.BonusType.FreezeTime.ToString(), cUrrent);
		SafeNS.Save();
		print("Icebomb added: "+ cUrrent);
		Close();
	}
	private void RewardSpeedup()
	{
		SafeNS ns = new SafeNS("BRALATRA_Obj2");
		SafeNS.Load();
		bool b;
		int cUrrent = ns.Get(Bonus.BonusType.SpeedUp.ToString(), out b);
		if (!b) cUrrent = 0;
		cUrrent++;
		ns.Set(Bonus.BonusType.SpeedUp.ToString(), cUrrent);
		SafeNS.Save();
		print("Speedup added: " + cUrrent);
		Close();
	}
	private void Close()
	{
		LastPanel.Show();
		ThisPanel.Hide();
	}
	/// <summary>
	/// The ball snaps onto the target so the first hit test passes, and colliders are switched off
	/// for the round.
	/// </summary>
	private void Begin()
	{
		Ball.localPosition = Target.localPosition;
		foreach (var widget in Widgets)
		{
			widget.alpha = 0.5f;
		}
		foreach (var col in Cols)
		{
			col.enabled = false;
		}

		_isRunning = true;

		Child.Show();

		TimeActivator.Save("balance");
	}
	private void Share()
	{
        var parameters = new Dictionary<string,string>
        {
            {"link", "https://play.google.com/store/apps/details?id=com.example.Sleepwalkers"},
            {"name", "Google Play"},
            {"picture", "http://media.example/Icon_128.png"},
            {"caption", "Sleepwalkers"},
            {"description", I2.Loc.ScriptLocalization.code_soc_fb}
        };
        FacebookAndroid.showDialog( "stream.publish", parameters );
    }
	private void ShareTwitter()
	{
		TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
		if (TwitterAndroid.isLoggedIn())
		{
			TwitterAndroid.postStatusUpdate(I2.Loc.ScriptLocalization.code_soc_tw + " http://short.example/game");
		}
		else
		{
			TwitterAndroid.showLoginDialog();
		}
	}
	

    private void OnEnable()
	{
        TitleLabel.text = string.Format(I2.Loc.ScriptLocalization.code_quest_title, 30);

		nGuiMessageButton.CanShow = false;
        BralatraInput.StartCalibration();
		BralatraInput.Calibrate();
		BralatraInput.Calibrate();
		BralatraInput.Calibrate();
		BralatraInput.StopCalibration();
        _shared = _sharedTw = false;
		// OnLose zeroes these alphas, so they are restored on every opening.
		Ball.GetComponent<UIWidget>().alpha = 1;
		Target.GetComponent<UIWidget>().alpha = 1;
        StartCoroutine("Enable");
		// Each subscription is removed in OnDisable, so handlers don't pile up over repeated
		// openings.
		FacebookManager.dialogCompletedWithUrlEvent += FacebookManagerOnDialogCompletedWithUrlEvent;
		TwitterManager.loginSucceededEvent += TwitterManagerOnLoginSucceededEvent;
		TwitterManager.requestDidFinishEvent += TwitterManagerOnRequestDidFinishEvent;
	}

	private void OnDisable()
	{
		nGuiMessageButton.CanShow = true;
		FacebookManager.dialogCompletedWithUrlEvent -= FacebookManagerOnDialogCompletedWithUrlEvent;
		TwitterManager.loginSucceededEvent -= TwitterManagerOnLoginSucceededEvent;
		TwitterManager.requestDidFinishEvent -= TwitterManagerOnRequestDidFinishEvent;
	}

	private void TwitterManagerOnLoginSucceededEvent(string obj)
	{
		print("Twitter logged succeed");
		TwitterAndroid.postStatusUpdate(I2.Loc.ScriptLocalization.code_soc_tw + " http://short.example/game");
	}

	private void TwitterManagerOnRequestDidFinishEvent(object o)
	{
		print(string.Format("OnTwitterFinish '{0}'", o));
		_sharedTw = true;
		// Each share cuts 10 seconds from 30: one share gives 20, both give 10.
		int time = 30;
		if (_shared) time = time - 10;
		if (_sharedTw) time = time - 10;
        TitleLabel.text = string.Format(I2.Loc.ScriptLocalization.code_quest_title, time);

		TimeActivator.Save("twShare");
        Messenger.Invoke("UpdateTA");
	}

	private void FacebookManagerOnDialogCompletedWithUrlEvent(string s)
	{
		// A null or empty URL leaves the flag and title unchanged.
		if (string.IsNullOrEmpty(s)) return;
		_shared = true;
		int time = 30;
		if (_shared) time = time - 10;
		if (_sharedTw) time = time - 10;
        TitleLabel.text = string.Format(I2.Loc.ScriptLocalization.code_quest_title, time);
		print("Shared: " + s);
		TimeActivator.Save("fbShare");
        Messenger.Invoke("UpdateTA");
	}

    private IEnumerator Enable()
    {
        yield return new WaitForEndOfFrame();
        _input.Init();
		_input.Reset();
		FilledSprite.fillAmount = 0;
        GameOver = false;
        GameWin = false;
        _isRunning = false;
        Lose.Hide();
        Win.Hide();
        Child.Show();
        Intro.Show();
		_time = 0;
		foreach (var widget in Widgets)
		{
			widget.alpha = 1f;
		}
		foreach (var col in Cols)
		{
			col.enabled = true;
		}
        FilledSprite.fillAmount = 0;
        // Captured before any shrinking, so the GameOver and GameWin setters can restore it.
        _initScale = Target.localScale;
	    // With the default Area.x of 220, x is drawn from -170 to 170 and shifted by _oX, giving
	    // -134 to 206.
	    Target.localPosition = new Vector3(Random.Range(-Area.x + _sptS, Area.x - _sptS) + _oX, Random.Range(-Area.y + _sptS, Area.y - _sptS) + _oY, 0);
	    Ball.localPosition = Target.localPosition;
        _dir = Random.insideUnitCircle;
    }

    private IEnumerator OnLose()
	{
		Ball.GetComponent<UIWidget>().alpha = 0;
		Target.GetComponent<UIWidget>().alpha = 0;
        yield return new WaitForSeconds(5f);
        Close();
        yield break;
    }

	private void Update()
	{
		// The ball follows tilt even before Begin and after the round ends; input x drives
		// horizontal and z vertical movement.
		_input.GetGyroInput();
        var ballPos = new Vector3(_input.Direction.x, _input.Direction.z, 0) * Speed * Time.deltaTime + Ball.localPosition;

        // The move is kept only if the ball, treated as 11 units in radius, stays inside the area.
        if (ballPos.x - _oX - 11f > -Area.x && Mathf.Abs(ballPos.y - _oY) + 11f < Area.y && ballPos.x - _oX + 11f < Area.x)
		{
            Ball.localPosition = ballPos;
		}

		if (GameOver || GameWin || !_isRunning)
			return;
		
        if (_scale < 0.3f)
        {
			GameOver = true;
            return;
        }
        var tm = 30f;
        if (_shared) tm = tm - 10;
        if (_sharedTw) tm = tm - 10;
        // Progress is measured against 30 seconds whatever the shares; scale falls from 1 to 0.6,
        // so at _time 15 it is 0.8. Drift speed grows with progress, so the target starts still.
        var progress = _time / 30f;
        _scale = (1 - progress) * 0.4f + 0.6f;
		Target.localScale = _initScale*_scale;
		Target.localPosition += _dir * TargetSpeed * progress * Time.deltaTime;
		// Only one wall is handled per frame; the direction is mirrored and the target pushed back
		// so its scaled edge touches the wall.
		if (Target.localPosition.y - _oY + _sptS * _scale > Area.y)
		{
			_dir = Vector3.Reflect(_dir, UnityEngine.Vector3.up);
			var pos = Target.localPosition;
			pos.y = Area.y + _oY - (_sptS * _scale);
			Target.localPosition = pos;
		} else 
		if (Target.localPosition.y - _oY - _sptS * _scale < -Area.y)
		{
			_dir = Vector3.Reflect(_dir, Vector3.down);
			var pos = Target.localPosition;
			pos.y = -Area.y + _oY + (_sptS * _scale);
			Target.localPosition = pos;
		} else
		if (Target.localPosition.x - _oX + _sptS * _scale > Area.x)
		{
			_dir = Vector3.Reflect(_dir, Vector3.right);
			var pos = Target.localPosition;
			pos.x = Area.x + _oX - (_sptS * _scale);
			Target.localPosition = pos;
		} else
		if (Target.localPosition.x - _oX - _sptS * _scale < -Area.x)
		{
			_dir = Vector3.Reflect(_dir, Vector3.left);
			var pos = Target.localPosition;
			pos.x = -Area.x + _oX + (_sptS * _scale);
			Target.localPosition = pos;
		}

		// Squared distance avoids a square root; the hit radius is 40 at full size and 24 at scale
		// 0.6.
		var dist = (Target.localPosition - Ball.localPosition).sqrMagnitude;
		if (dist < Mathf.Pow(40f * _scale, 2))
		{
			_time += Time.deltaTime;
			FilledSprite.fillAmount = _time/tm;
			if (_time >= tm)
			{
				GameWin = true;
			}
		}
		else
		{
			// Only one OnLose starts, because GameOver makes later frames return early.
			StartCoroutine(OnLose());
			GameOver = true;
		}
	}
}
