/*
 * Shows the current scene's chapter and level on this label as "chapter-level". It waits until no
 * comic or tutorial is running, holds the label fully visible for Delay seconds and then fades it
 * out.
 */
using UnityEngine;
using System.Collections;

public class BralatraFader : MonoBehaviour {

    public float Delay = .5f;
    public float FadeSpeed = 1f;

    [HideInInspector]
    public bool Showed;

    private UILabel _label;

    private void Awake() {
        _label = this.GetComponent<UILabel>();
        _label.alpha = 0f;
    }

    void OnEnable() {
        Enable();
    }

    public void Enable() {
        // Showed is not cleared in this class, so after the first run any later enable leaves the
        // label hidden.
        if (Showed) {
            return;
        }
        Showed = true;
        if (_label == null) {
            _label = this.GetComponent<UILabel>();
        }
        int ch, lvl;
        BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out ch, out lvl);
        _label.text = string.Format("{0}-{1}", ch, lvl);

        StopAllCoroutines();
        StartCoroutine("Fade");
    }

    void OnDisable()
    {
        _label.alpha = 0f;
        StopAllCoroutines();
    }

	IEnumerator Fade(){
        while (nGuiComics.ComicsRunning || Tutorials.IsRunning)
        {
            yield return null;
        }
        _label.alpha = 1f;
        yield return new WaitForSeconds(Delay);
        // Alpha drops by FadeSpeed per second, so a FadeSpeed of 2 fades the label out in about
        // half a second.
        var t = 1f;
        while (t > 0f)
        {
            _label.alpha = t;
            t -= Time.deltaTime * FadeSpeed;
            yield return new WaitForEndOfFrame();
        }
        _label.alpha = 0f;
    }
}
