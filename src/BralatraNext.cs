/*
 * Handles the "Next" button on the end-of-level panel. OnEnable chooses which panel NGUISwitchMenu
 * opens next: the donate panel when no attempts are left and this is not a chapter's last level,
 * the chapter-end comics when they are still unseen, and otherwise loading. OnClick re-runs that
 * choice. It then either records the comics as seen and returns to the main menu with the next
 * chapter, or moves to the next level, spending an attempt outside chapter 1's first five levels.
 */
using UnityEngine;

public class BralatraNext : MonoBehaviour
{
    public const int LastChapter = 3;

    public UIPanel LoadingPanel;
    public UIPanel ThisPanel;
    public UIPanel DonatePanel;
    public BralatraDonate Donate;

    private int ch, lvl;
    private NGUISwitchMenu _switchMenu;
    private bool _haveAttempts;
    private bool _needShowComics;
    private bool isLastLvl;

    void Awake()
    {
        _switchMenu = GetComponent<NGUISwitchMenu>();
    }

    /// <summary>
    /// Returns true while the chapter's stored flag is absent or false, meaning the comics are
    /// still unseen. With save set, it also stores the flag but still returns true on that call.
    /// </summary>
    public static bool CheckComiks(int ch, bool save)
    {
        var trKey = string.Format("ChapterEndAnim_{0}", ch);
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool done;
        var needShowComics = ns.Get<bool>(trKey, out done);
        if (!done)
            needShowComics = false;

        if (!needShowComics && save)
        {
            ns.Set<bool>(trKey, true);
            SafeNS.Save();
        }

		return !needShowComics;
    }

    void OnEnable()
    {
        // A chapter's last level is recognized only by a scene name that starts with "r" and ends
        // with "-3".
        isLastLvl = Application.loadedLevelName.StartsWith("r") && Application.loadedLevelName.EndsWith("-3");
        _needShowComics = false;
        _haveAttempts = nGuiAttempt.AttemptsAvailable();

        if (!_haveAttempts && !isLastLvl)
        {
            _switchMenu.nextPanelObject = DonatePanel.gameObject;
            Donate.LastPanel = ThisPanel;
            return;
        }


        _switchMenu.nextPanelObject = LoadingPanel.gameObject;
        BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out ch, out lvl);


        print("NEED SHOW COMICS (NEXT): " + isLastLvl);
        if (isLastLvl && ch < LastChapter)
        {   
            _needShowComics = CheckComiks(ch, false);

            print("---NEED COMICS " + _needShowComics);
            if (_needShowComics)
            {
                // Chapters are 1-based, so chapter 1 uses ChapterEndComics[0].
                _switchMenu.nextPanelObject = BralatraSwithPanelOnLoad.Instance.ChapterEndComics[ch - 1].gameObject;
            }
        }
    }

    public void OnClick()
    {
        // Re-evaluated on click so that the attempts and the comics flag reflect the current
        // state.
        OnEnable();

        if (_needShowComics)
        {
            CheckComiks(ch, true);
            ch++;
            SetupForMainMenu();
            return;
        }


        if (!_haveAttempts && !isLastLvl)
            return;

        // Advanced before branching. For a last level, the incremented value is not used, because
        // the main menu gets only the chapter.
        lvl++;

        if (isLastLvl)
        {
            ch++;
            SetupForMainMenu();
        }
        else
        {
            // In chapter 1, moving to levels 2–5 is free and level 6 onward costs an attempt;
            // every move in other chapters costs one.
            if (ch != 1 || lvl > 5)
                nGuiAttempt.AttemptUsed(skipCheck: true);

            NguiLoading.LevelName = BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneName(ch, lvl);
        }
    }

  private void SetupForMainMenu()
  {
    BralatraSwithPanelOnLoad.UnclockNextChapter = true;
    BralatraSwithPanelOnLoad.TargetChapter = ch;
    BralatraSwithPanelOnLoad.Instance = null;
    // Loading the menu scene with UnclockNextChapter and TargetChapter set hands the next chapter
    // over to the menu.
    NguiLoading.LevelName = "3dMenu";
  }
}
