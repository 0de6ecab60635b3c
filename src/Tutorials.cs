/*
 * Shows a tutorial panel once per scene and chains it to follow-up tutorials. Start skips a
 * tutorial already marked as seen. Otherwise delay waits for comics and loading, pauses time and
 * moves the whole chain under the first UI camera. When the animation finishes, Close is allowed.
 * OnClose restores time, shows the next tutorial or the game panel, and destroys this one.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class Tutorials : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every tutorial; it is cleared only when the last one closes or
    /// one is skipped as already seen.
    /// </summary>
    public static bool IsRunning = false;

    public GameObject TapLabel;
    public GameObject ExtraGO;
    public Tutorials NexTutorial;

    bool _delay;

    nGuiTextureAnimation _textureAnimation;

    // crutch for blocking closing tutorial while animation isn't finished
    public bool DoNotBlockClosingMethod;

    public bool ResetNextTutorial;

    public string CustomSaveKeySuffix = string.Empty;

    void Awake()
    {
        IsRunning = true;
        _textureAnimation = GetComponentInChildren<nGuiTextureAnimation>();
        _textureAnimation.enabled = false;
        _textureAnimation.renderer.enabled = false;
        if (ExtraGO != null)
        {
            ExtraGO.SetActive(false);
        }
    }

    void Start()
    {
        IsRunning = true;
        var ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool isOk;
        int c;
        int l;
        BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out c, out l);
        // E.g. chapter 2, level 5 and suffix "b" give tutor_2-5b.
        var key = string.Format("tutor_{0}-{1}{2}", c, l, CustomSaveKeySuffix);
        var fl = ns.Get<bool>(key, out isOk);
        if (!isOk)
        {
            fl = false;
        }
        if (fl)
        {
            OnClose();
            IsRunning = false;
            return;
        }
        // Marked as seen before display, so leaving partway through does not replay it.
        ns.Set<bool>(key, true);
        SafeNS.Save();
        _textureAnimation.BaseAnimationFinished += TextureAnimationOnAnimationFinished;
        StartCoroutine("delay");
    }

    void OnDisable()
    {
        _textureAnimation.BaseAnimationFinished -= TextureAnimationOnAnimationFinished;
    }

    void TextureAnimationOnAnimationFinished()
    {
        TapLabel.gameObject.SetActive(true);

        _delay = true;
    }

    IEnumerator delay()
    {
        yield return new WaitForEndOfFrame();
        var uiPanel = GetComponent<UIPanel>();
        uiPanel.alpha = 0f;

        while (nGuiComics.ComicsRunning || NguiLoading.StillLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        
        uiPanel.alpha = 1f;
        // Game time pauses while the tutorial is shown; OnClose sets it back to 1.
        Time.timeScale = 0;
        transform.parent = UICamera.list[0].transform;
        transform.localScale = Vector3.one;
        transform.localPosition = new Vector3(0, 0, 0);
        var tut = NexTutorial;
        // ResetNextTutorial clears a link only after reading it, so this walk continues past that
        // tutorial while its own OnClose later ends the chain.
        while (tut != null)
        {
            tut.transform.parent = UICamera.list[0].transform;
            tut.transform.localScale = Vector3.one;
            tut.transform.localPosition = new Vector3(0, 0, 0);
            var tut1 = tut.NexTutorial;
            if (tut.ResetNextTutorial)
            {
                tut.NexTutorial = null;
            }
            tut = tut1;
        }
        TapLabel.SetActive(false);
        _textureAnimation.renderer.enabled = true;
        _textureAnimation.enabled = true;
        if (ExtraGO != null)
        {
            ExtraGO.SetActive(true);
        }
    }

    public void Close()
    {
        // Close is ignored until the animation has finished, unless DoNotBlockClosingMethod is
        // set.
        if (!DoNotBlockClosingMethod && !_delay)
        {
            return;
        }

        if (ExtraGO != null)
        {
            ExtraGO.SetActive(false);
        }

        // The last tutorial fades out over 0.5 seconds and OnClose runs from the tween callback; a
        // chained one closes at once.
        if (NexTutorial == null)
        {
            var tween = TweenAlpha.Begin(gameObject, 0.5f, 0f);
            tween.eventReceiver = gameObject;
            tween.callWhenFinished = "OnClose";
        }
        else
        {
            OnClose();
        }
    }

    void OnClose()
    {
        Time.timeScale = 1;
        if (NexTutorial == null)
        {
            IsRunning = false;
            if (nGuiComics.GamePanelToShow != null)
            {
                nGuiComics.GamePanelToShow.Show();
            }
        }
        else
        {
            NexTutorial.Show();
        }
        Destroy(gameObject);
    }
}
