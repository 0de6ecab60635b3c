/*
 * Drives the level's time bar in two modes. In the normal mode, Update turns elapsed LevelTime
 * into CurrentScore, pushes the score fraction into the slider, and dims each star marker once the
 * fraction drops below its threshold. When the bar reaches zero it starts DoGameOver, and a
 * positive FreezeTime pauses the clock meanwhile. The "RunnerBegin" message switches to runner
 * mode, which hides the stars and alarm and moves player and enemy markers along the bar by their
 * positions. Along the way it steps achievements by how far objects move and shows a one-time
 * comic in chapter 1. Reset restores stars, clock and alarm for a new try.
 */
using System;
using System.Collections;
using System.Linq;
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class nGuiProgressbar : MonoBehaviour
{
    public UISprite Star1Sprite;
    public UISprite Star2Sprite;
    public UISprite Star3Sprite;
    public UISprite EnemySprite;
    public UISprite PlayerSprite;
    public UISprite ForeSprite;
    public Vector2 Bounds;
    public UISprite Frozen;
    public UISprite Alarm;
    public AudioSource AlarmAudioSource;
    public nGuiComics TimeComicsPanel;

    private UISlider _slider;
    private UIWidget _widget;
    private static float _freezeTime = 0;

    [HideInInspector]
    public float LevelTime;

    /// <summary>
    /// Static, so shared by every instance. Any value at or below zero is stored as 0 and sends
    /// "UpdtBonus", including the reset in Awake.
    /// </summary>
    public static float FreezeTime
    {
        get { return _freezeTime; }
        set
        {
            _freezeTime = value;
            if (_freezeTime <= 0)
            {
                _freezeTime = 0;
                Messenger.Invoke("UpdtBonus");
            }
        }
    }

    void Awake()
    {
        Messenger.AddListener("RunnerBegin", OnRunnerBegin);
        FreezeTime = 0;
        Frozen.alpha = 0;
        _slider = GetComponent<UISlider>();
        // This added widget fades the whole bar.
        _widget = gameObject.AddComponent<UIWidget>();

        // Each star marker sits on the bar at its threshold fraction.
        SetPosition(Star1Sprite.transform, BralatraRoot.Instance.Star1);
        SetPosition(Star2Sprite.transform, BralatraRoot.Instance.Star2);
        SetPosition(Star3Sprite.transform, BralatraRoot.Instance.Star3);
    }

    void OnEnable()
    {
        var saveSafe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool found;
        // The saved flag counts only if it was found. In the editor the comic always shows again.
        _comicsShowed = saveSafe.Get<bool>("timeComicsShowed", out found);
        _comicsShowed = found && _comicsShowed;
        if (Application.isEditor)
            _comicsShowed = false;

        // The bar starts hidden in scenes whose lowercase name contains "r", until OnRunnerBegin
        // sets it visible.
        if (Application.loadedLevelName.ToLowerInvariant().Contains("r"))
        {
            _widget.alpha = 0;
        }
        else
        {
            _widget.alpha = 1;
        }
        EnemySprite.alpha = 0;
        PlayerSprite.alpha = 0;
        ForeSprite.alpha = 1;

        Alarm.alpha = 1;
        AlarmAudioSource.mute = false;
        Alarm.cachedTransform.localPosition = Vector3.zero;
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("RunnerBegin", OnRunnerBegin);
    }

    private void OnRunnerBegin()
    {
        Star1Sprite.alpha = 0;
        Star2Sprite.alpha = 0;
        Star3Sprite.alpha = 0;
        Alarm.alpha = 0;
        AlarmAudioSource.mute = true;
        EnemySprite.alpha = 1;
        PlayerSprite.alpha = 1;
        ForeSprite.alpha = 0;
        _widget.alpha = 1;
    }

    void SetPosition(Transform t, float v)
    {
        // Maps a fraction v linearly from Bounds.y (v = 0) to Bounds.x (v = 1). Example: with
        // Bounds (200, -200), v = 0.25 gives 400 * 0.25 - 200 = -100. Only x changes.
        float dist = Bounds.x - Bounds.y;
        var val = dist * v + Bounds.y;
        t.localPosition = new Vector3(val, t.localPosition.y, t.localPosition.z);
    }

    private float _distAcc;
    void Update()
    {
        if (BralatraGameManager.IsGameOver)
            return;
        if (BralatraGameManager.IsFinished)
            return;
        if (nGuiComics.ComicsRunning)
            return;
        else
        {
            if (BralatraGameManager.IsRunner)
            {
                LevelTime += Time.deltaTime;

                // Positions are divided by TotalHeight - 5, so a position of TotalHeight - 5 puts
                // the marker at Bounds.x.
                var pos = SleepRunner.Instance.PlayerPos / (SleepRunner.Instance.TotalHeight-5);
                SetPosition(PlayerSprite.cachedTransform,pos);
                pos = SleepRunner.Instance.EnemyPos / (SleepRunner.Instance.TotalHeight-5);
                SetPosition(EnemySprite.cachedTransform,pos);
            }
            else
            {
                // While frozen, the clock and score stop and the overlay fades with the remaining
                // time: 10 s left is full opacity, 5 s is half.
                if (FreezeTime > 0)
                {
                    if (BralatraMovingStarted.MovingStarted)
                        FreezeTime -= Time.deltaTime;
                    Frozen.alpha = FreezeTime/10f;
                    return;
                }
            
                
                if (BralatraMovingStarted.MovingStarted)
                    LevelTime += Time.deltaTime;

                Frozen.alpha = 0;
                // Only entries whose Movable is not interacting are measured.
                var stuff = BralatraGameManager.Instance.InitInfos.Where(inf => !inf.Movable.Interacting);
               
                if (!stuff.Any())
                    return;
                
                // Largest displacement since the last frame; moves under 0.001 are ignored. Each
                // whole unit accumulated steps four achievements by one and keeps the remainder,
                // so 1.3 leaves 0.3.
                var maxDistance = stuff.Max(inf => (inf.AnimatorTransform.position - inf.LastPosition).magnitude);
                if (maxDistance >= 0.001f)
                    _distAcc += maxDistance;
                if (_distAcc >= 1)
                {
                    PlayGameServices.incrementAchievement("CgkIqPvoi4YZEAIQBQ", 1);
                    PlayGameServices.incrementAchievement("CgkIqPvoi4YZEAIQBw", 1);
                    PlayGameServices.incrementAchievement("CgkIqPvoi4YZEAIQBg", 1);
                    PlayGameServices.incrementAchievement("CgkIqPvoi4YZEAIQCA", 1);

                    _distAcc %= 1;
                }
                // LastPosition is refreshed for every entry, interacting ones included, so the
                // next frame measures only that frame's movement.
                foreach (var inf in BralatraGameManager.Instance.InitInfos)
                    inf.LastPosition = inf.AnimatorTransform.position;

                // Score falls linearly from MaxScore to 0 over RunnerTime seconds. With MaxScore
                // 1000 and RunnerTime 60, at 15 s the score is 750 and the slider 0.75.
                BralatraRoot.Instance.CurrentScore = BralatraRoot.Instance.MaxScore*Mathf.Clamp01(1 - LevelTime / BralatraRoot.Instance.RunnerTime);
                if (BralatraRoot.Instance.CurrentScore<0)
                    BralatraRoot.Instance.CurrentScore = 0;
                
                var value = BralatraRoot.Instance.CurrentScore/BralatraRoot.Instance.MaxScore;
                _slider.value = value;
                _slider.ForceUpdate();

                // Shown once in chapter 1 when the bar drops below half. The saved flag stops it
                // from showing again, and ComicsRunning pauses this Update while it runs.
                if (!_comicsShowed && value<0.5f)
                {
                    var chapter = -1;
                    BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName,out chapter);
                    if (chapter == 1)
                    {
                        nGuiComics.ComicsRunning = true;
                        TimeComicsPanel.Panel = null;
                        TimeComicsPanel.ThisPanel.Show();

                        var saveSafe = new SafeNS("BRALATRA_Obj2");
                        SafeNS.Load();
                        saveSafe.Set("timeComicsShowed", true);
                        SafeNS.Save();
                        _comicsShowed = true;
                    }
                }

                // A marker loses one alpha per second once below its threshold, stopping as soon
                // as it reaches 0.5 or less.
                if (value < BralatraRoot.Instance.Star1 && Star1Sprite.alpha > 0.5f) 
                    Star1Sprite.alpha -= Time.deltaTime;
                if (value < BralatraRoot.Instance.Star2 && Star2Sprite.alpha > 0.5f)
                    Star2Sprite.alpha -= Time.deltaTime;
                if (value < BralatraRoot.Instance.Star3 && Star3Sprite.alpha > 0.5f)
                    Star3Sprite.alpha -= Time.deltaTime;
                // _isGameOver makes game over start once per try, until Reset clears it.
                if (_slider.value <= 0 && !_isGameOver)
                {
                    _isGameOver = true;
                    StartCoroutine(DoGameOver());
                }
            }
        }
    }

    public void Reset ()
    {
        LevelTime = 0;
        Star3Sprite.alpha = Star2Sprite.alpha = Star1Sprite.alpha = 1;
        _isGameOver = false;
        AlarmAudioSource.Stop();
        // Stops the ping-pong alarm swing that DoGameOver may have left running.
        if (_tween != null)
        {
            _tween.style = UITweener.Style.Once;
            _tween.ResetToBeginning();
        }
        Alarm.cachedTransform.localRotation = Quaternion.identity;
    }

    private bool _isGameOver;
    private TweenRotation _tween;
    private bool _comicsShowed;

    IEnumerator DoGameOver()
    {
        BralatraGameManager.Instance.OnGameOver(true);
        AlarmAudioSource.Play();
        // The alarm swings between -30 and 30 degrees for 3 seconds, then is stopped and
        // straightened.
        _tween = TweenRotation.Begin(Alarm.cachedGameObject,0.2f, Quaternion.Euler(0, 0, 30));
        _tween.from = new Vector3(0, 0, -30);
        _tween.style = UITweener.Style.PingPong;
        
        yield return new WaitForSeconds(3);

        AlarmAudioSource.Stop();
        if (_tween != null)
        {
            _tween.style = UITweener.Style.Once;
            _tween.ResetToBeginning();
        }
        Alarm.cachedTransform.localRotation = Quaternion.identity;
    }
}
