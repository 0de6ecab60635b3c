/*
 * Drives BralatraInput every frame, keeps a level timer and plays an idle sound after the player
 * has been still. Pause, Pause2, lose and Resume messages arrive through Messenger and toggle
 * _paused. Only Pause and Resume change Time.timeScale. Input is polled before the pause check, so
 * movement can stop the idle sound even while paused.
 */
using UnityEngine;

public class BralatraInputManager : MonoBehaviour
{
  private static BralatraInputManager _manager;
  private bool _paused = false;
  public readonly BralatraInput Input = new BralatraInput();

  private float _time = 0f;
  public float LevelTime
  {
    get { return _time; }
    set { _time = value; }
  }

  private float _delay;

  public static BralatraInputManager Instance
  {
    // Falls back to a scene search when Instance is read before this object's Awake has run.
    get { return _manager ?? (_manager = (BralatraInputManager)FindObjectOfType(typeof(BralatraInputManager))); }
  }

  private void Awake()
  {
    _manager = this;
    Input.Init();
  }

  private void OnDestroy()
  {
  }

  /// <summary>
  /// Listeners are added on enable and removed on disable, so the two lists must stay matched.
  /// </summary>
  private void OnEnable()
  {
    Messenger.AddListener("Pause", OnPause);
    Messenger.AddListener("Pause2", OnPause2);
    // A loss pauses timing and the idle sound but leaves timeScale running, the same as Pause2.
    Messenger.AddListener("lose", OnPause2);
    Messenger.AddListener("Resume", OnResume);
  }

  private void OnDisable()
  {
    Messenger.RemoveListener("Pause", OnPause);
    Messenger.RemoveListener("Pause2", OnPause2);
    Messenger.RemoveListener("lose", OnPause2);
    Messenger.RemoveListener("Resume", OnResume);
  }

  void OnPause()
  {
    _paused = true;
    Time.timeScale = 0;
  }

  void OnPause2()
  {
    _paused = true;
  }

  void OnResume()
  {
    _paused = false;
    Time.timeScale = 1f;
  }

  /// <summary>
  /// The Obsolete attribute with true turns any call to this method into a build error.
  /// </summary>
  [System.Obsolete("Not use this", true)]
  public void Move(MoveDirection dir)
  {
    if (BralatraGameManager.Instance.WillFinish)
      return;
    if (NguiLoading.StillLoading)
      return;
    if (nGuiComics.ComicsRunning)
      return;

    BralatraSwithPanelOnLoad.Instance.Bormotanie.Stop();
    Messenger<MoveDirection>.Invoke("Move", dir);
    _delay = 0;

    PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID_1", 1);
    PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID_2", 1);
    PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID_3", 1);
    PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID_4", 1);
  }


  private void Update()
  {
    // While loading, nothing runs, including the input poll.
    if (NguiLoading.StillLoading)
      return;
    Input.GetInput();
    if (Input.Magnitude > 0f)
    {
      _delay = 0;
      BralatraSwithPanelOnLoad.Instance.Bormotanie.Stop();
    }
    if (_paused)
      return;
    if (nGuiComics.ComicsRunning)
      return;

    _time += Time.deltaTime;
    // _delay counts idle seconds; any nonzero input magnitude resets it to 0.
    _delay += Time.deltaTime;

    if (_delay > 3f)
    {
      // The counter resets whether or not the sound starts, so the check repeats roughly every 3
      // seconds of idleness.
      _delay = 0;
      if (!BralatraSwithPanelOnLoad.Instance.Bormotanie.isPlaying && !BralatraGameManager.Instance.WillFinish)
      {
        BralatraSwithPanelOnLoad.Instance.Bormotanie.Play();
      }
    }
  }
}
