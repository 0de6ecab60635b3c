/*
 * Drives one level button on the chapter map. Awake reads the chapter and level from the object
 * name. DoUpdate runs on enable and on every "UpdtMap" message, reading saved stars and attempts
 * from SafeNS. From these it picks the background and shows stars or a lock. It also points
 * NGUISwitchMenu at the pre-play panel or, when no attempts are left, at the donate panel. OnClick
 * then fills the pre-play panel and saves the clicked level as the map position.
 */
using System.Globalization;
using I2.Loc;
using UnityEngine;

[ExecuteInEditMode]
public class BralatraGuiLevel : MonoBehaviour
{
    /// <summary>
    /// Set from the scene name in play mode only; when true, the button gets the runner background.
    /// </summary>
    private bool IsRunner = false;

    public int ChapterNum = 1;

    public GameObject Go1StarOn;
    public GameObject Go1StarOff;
    public GameObject Go2StarOn;
    public GameObject Go2StarOff;
    public GameObject Go3StarOn;
    public GameObject GoLock;
    public GameObject Go3StarOff;
    public UIPanel LoadingPanel;
    public UIPanel ThisPanel;
    public UIPanel DonatePanel;
    public BralatraDonate Donate;
    public nGuiPrePlay PrePlay;



    private int _levelNum;

    /// <summary>
    /// True when the button is locked or no attempts remain; OnClick does nothing in that case.
    /// </summary>
    private bool _locked;

    NGUISwitchMenu switchMenu;
    UIButtonScale uiButtonScale;
    UIPlaySound uiButtonSound;
    UIButtonOffset uiButtonOffset;

    private GameObject _cachedGameObject;

    private Transform _cachedTransform;

    public Transform CachedTransform
    {
        set { _cachedTransform = value; }
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = base.transform;
            }
            return _cachedTransform;
        }
    }


    void Awake()
    {
        switchMenu = this.GetComponent<NGUISwitchMenu>();
        uiButtonScale = this.GetComponent<UIButtonScale>();
        uiButtonOffset = this.GetComponent<UIButtonOffset>();
        uiButtonSound = this.GetComponent<UIPlaySound>();
        _cachedGameObject = base.gameObject;
        CachedTransform = base.transform;

        int lvlnum;
        // Names take the form "chapter-level", so "2-7" gives chapter 2, level 7. A bare number
        // such as "7" keeps the inspector's ChapterNum. A non-numeric level part stops Awake
        // before it reaches OnEnable.
        var x = gameObject.name.Split('-');
        var name = x.Length < 2 ? gameObject.name : x[1];
        if (!int.TryParse(name, out lvlnum))
        {
            Debug.LogWarning("Can't parse GO name to Int. It should be numeric.", this);
            return;
        }
        _levelNum = lvlnum;
        if (x.Length >= 2)
        {
            ChapterNum = int.Parse(x[0]);
        }
        if (Application.isPlaying)
        {
            // Runner levels are those whose scene name contains an "r" in any case.
            IsRunner = BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneName(ChapterNum, _levelNum).ToLowerInvariant().Contains("r");
        }

        OnEnable();
    }

    void OnEnable()
    {
        Messenger.AddListener("UpdtMap", DoUpdate);
        DoUpdate();
    }

    void OnDisable()
    {
        Messenger.RemoveListener("UpdtMap", DoUpdate);
    }

    void DoUpdate()
    {
        // Unsubscribes once the button object has been destroyed.
        if (_cachedGameObject == null)
        {
            Messenger.RemoveListener("UpdtMap", DoUpdate);
            return;
        }
        NGUITools.SetActive(_cachedGameObject, true);

        var text = GetComponentInChildren<UILabel>();
        if (text != null)
        {
            text.text = _levelNum.ToString(CultureInfo.InvariantCulture);
        }

        if (IsRunner)
        {
            transform.FindChild("Background").GetComponent<UISprite>().spriteName = "LvlSel_BkgRunner";
        }

        // Assigned after the runner background, so the first five levels of chapter 1 always use
        // the tutorial background.
        if (ChapterNum == 1 && _levelNum <= 5)
        {
            transform.FindChild("Background").GetComponent<UISprite>().spriteName = "LvlSel_Tutors";
        }

        bool isset;
        var ns = new SafeNS("BRALATRA_Obj2");
        ns.Get(string.Format("lvl_{0}-{1}_stars", ChapterNum, _levelNum - 1), out isset);
        // prevLvl is true for a level above 1 whose predecessor has a stars record; prevCh is true
        // for chapter 1 or a chapter whose unlock flag is set.
        var prevLvl = _levelNum > 1 && isset;
        var prevCh = ChapterNum == 1 || ns.Get<bool>(string.Format("_unlckch{0}", ChapterNum));

        ns.Get(string.Format("lvl_{0}-{1}_stars", ChapterNum, _levelNum), out isset);
        var locked = !isset;

        var attempts = ns.Get("attempts", out isset);
        if (!isset)
        {
            attempts = 0;
        }
        //if hasnt stars and not a demo path or cant play 
        if (locked && _levelNum != 1 && !prevLvl || !prevCh)
        {
            // The lock applies when the chapter is locked, or when this level has no stars record,
            // is not level 1 and its predecessor has none either. Because && binds before ||, a
            // locked chapter is enough on its own.
            Go1StarOff.GetComponent<UISprite>().alpha = 0f;
            Go2StarOff.GetComponent<UISprite>().alpha = 0f;
            Go3StarOff.GetComponent<UISprite>().alpha = 0f;

            Go1StarOn.GetComponent<UISprite>().alpha = 0f;
            Go2StarOn.GetComponent<UISprite>().alpha = 0f;
            Go3StarOn.GetComponent<UISprite>().alpha = 0f;

            GoLock.GetComponent<UISprite>().alpha = 1f;

            _locked = true;

            switchMenu.Locked = true;
            uiButtonScale.enabled = false;
            uiButtonOffset.enabled = false;
            // Locked buttons keep their sound component but play it at zero volume.
            uiButtonSound.volume = 0f;
        }
        else
        {
            var curstars = StarsProgress.GetStarsForLevel(ChapterNum, _levelNum);

            Go1StarOff.GetComponent<UISprite>().alpha = 1f;
            Go2StarOff.GetComponent<UISprite>().alpha = 1f;
            Go3StarOff.GetComponent<UISprite>().alpha = 1f;

            Go1StarOn.GetComponent<UISprite>().alpha = curstars >= 1 ? 1f : 0f;
            Go2StarOn.GetComponent<UISprite>().alpha = curstars >= 2 ? 1f : 0f;
            Go3StarOn.GetComponent<UISprite>().alpha = curstars >= 3 ? 1f : 0f;

            GoLock.GetComponent<UISprite>().alpha = 0f;
            // An open level with zero or unsaved attempts still counts as locked for OnClick and
            // sends the button to the donate panel, which returns here.
            _locked = attempts == 0;

            switchMenu.Locked = false;
            uiButtonScale.enabled = true;
            uiButtonOffset.enabled = true;
            uiButtonSound.volume = 1f;

            if (!_locked)
            {
                switchMenu.nextPanelObject = PrePlay.gameObject;
            }
            else
            {
                switchMenu.nextPanelObject = DonatePanel.gameObject;
                Donate.LastPanel = ThisPanel;
            }
        }
    }

    #region clic handler
    void OnClick()
    {
        if (_locked)
        {
            return;
        }

        // Passes the level to the pre-play panel and sets which scene the loader will open.
        PrePlay.ChapterN = ChapterNum;
        PrePlay.LevelN = _levelNum;
        PrePlay.LastPanel = ThisPanel;

        var scene = BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneName(ChapterNum, _levelNum);
        NguiLoading.LevelName = scene;

        PrePlay.Title.text = string.Format("{0} {1}-{2}", ScriptLocalization.code_preplay_title, ChapterNum,
            _levelNum);

        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        // Saves this level's chapter and number under the map offset keys.
        ns.Set("mapOffsetCh", ChapterNum);
        ns.Set("mapOffsetLvl", _levelNum);
        SafeNS.Save();

    } 


    #endregion
}
