/*
 * Lights up a chapter object once every level in the chapter has all its stars. The CheckChapter
 * message recomputes that state and unlocks an achievement. When the object then becomes visible,
 * the material's _Emis value fades up.
 */
using UnityEngine;
using System.Collections;

[System.Obsolete("NOT use this", true)]
public class CompleteChapter : MonoBehaviour {

    public int Chapter;
    public int TotalStars = 60;

    private Material _material;
    private bool _state;

    void Awake ()
    {
        // Because sharedMaterial is used, the _Emis changes reach every renderer that shares this
        // material.
        _material = renderer.sharedMaterial;
        _material.SetFloat("_Emis", 0);
    }

    void OnEnable()
    {
        Messenger.AddListener("CheckChapter", OnCheck);
    }

    void OnDisable()
    {
        Messenger.RemoveListener("CheckChapter", OnCheck);
    }

    void OnCheck()
    {
        // The chapter counts as full when its stars equal three per level, for example 60 stars
        // for 20 levels.
        _state = StarsProgress.GetStarsForChapter(Chapter) == 3 * BralatraSwithPanelOnLoad.Instance.LevelInfo.LevelsAt(Chapter);

        if (_state)
            PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER", true);
    }
	
    void OnBecameVisible()
    {
        if (_state)
            StartCoroutine("dodo");
    }

    IEnumerator dodo ()
    {
        for (float i = 0; i < 1.0f; )
        {
            // This ramps from 0 to just under 1 over about one second of frame time.
            _material.SetFloat("_Emis", i);
            yield return new WaitForEndOfFrame();
            i += Time.deltaTime;
        }
    }
}
