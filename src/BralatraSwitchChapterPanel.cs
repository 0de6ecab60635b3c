/*
 * Button that leaves a level for the chapter map, first showing chapter-end comics when they are
 * due.
 */
using UnityEngine;

public class BralatraSwitchChapterPanel : MonoBehaviour
{
	private NGUISwitchMenu _switchMenu;
	private bool _needShowComics;

	private int ch, lvl;

	private void Awake()
	{
		_switchMenu = GetComponent<NGUISwitchMenu>();
		_switchMenu.Locked = true;
	}

	private void OnEnable()
	{

		// Comics apply only to finished scenes named r…-3 in chapters 1 and 2; ch and lvl are read
		// beforehand so OnClick always has them.
		bool need = Application.loadedLevelName.StartsWith("r") && Application.loadedLevelName.EndsWith("-3");
		_needShowComics = false;
		BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out ch, out lvl);
		if (!BralatraGameManager.IsFinished)
			return;
		print("NEED SHOW COMICS (MENU): " + need);
		if (need && ch < 3)
		{
			_needShowComics = BralatraNext.CheckComiks(ch, false);
			print("---NEED COMICS " + _needShowComics);
			if (_needShowComics)
				_switchMenu.nextPanelObject = BralatraSwithPanelOnLoad.Instance.ChapterEndComics[ch - 1].gameObject;
		}
    }

	private void OnClick()
	{
		if (_needShowComics)
			BralatraNext.CheckComiks(ch, true);
		// The menu loader reads this zero-based chapter to centre its map.
		BralatraSwithPanelOnLoad.TargetChapter = ch - 1;
		BralatraSwithPanelOnLoad.Instance = null;
		NguiLoading.LevelName = "3dMenu";
	    _switchMenu.DoSwitch();
	}
}
