/*
 * Base class for moving objects in a level. Awake records the instance id, subscribes to "Win",
 * caches the transform and animator, registers player instances with the game manager, and then
 * calls the OnAwake hook. Subclasses supply Group, Update, the prefab, Setup and GameOver.
 * OnDestroy removes the "Win" listener.
 */
using UnityEngine;

public abstract class BralatraMovable: MonoBehaviour
{

  public abstract MovableGroup Group { get; set; }

  public int ID { get; private set; }
  protected AudioSource _audioSourceImpact;
  protected Animator Animator;

  public Transform AnimatorTransform { get { return _animatorTransform; } }
  protected Transform _transform;
  protected Transform _animatorTransform;

  protected AnimatorStateInfo currentBase;
  protected bool _finished;
  protected bool _gameOver = false;
  protected Animator _catAnimator;
  protected AudioSource _catWizg;
  

  protected AnimatorStateInfo nextBase;

  protected abstract void Update();

  public abstract GameObject GetPrefab();
  public abstract void Setup();

  public abstract void GameOver(Animator animator, AudioSource wizg);

  void Awake()
  {
    ID = GetInstanceID();
    // Assigning Group to itself makes the subclass setter run once during Awake with its current
    // value.
    Group = Group;

    Messenger.AddListener("Win", OnWin);

    _transform = transform;
    Animator = GetComponentInChildren<Animator>();
    // Without an Animator the movable's own transform stands in for the animator's.
    _animatorTransform = _transform;
    if (Animator != null)
    {
      _animatorTransform = Animator.transform;
    }

    var initInfo = new InitInfo();
    initInfo.Transform = _transform;
    initInfo.AnimatorTransform = _animatorTransform;
    initInfo.Rotation = _animatorTransform.localRotation;
    initInfo.Animator = Animator;
    initInfo.LastPosition = _animatorTransform.position;
    initInfo.Movable = this as MovablePlayer;

    // Only players are registered: the readers of InitInfos use each one's MovablePlayer.
    if (initInfo.Movable != null)
      BralatraGameManager.Instance.InitInfos.Add(initInfo);

    // Runs last, so overrides can rely on the cached transforms, the animator and the
    // registration.
    OnAwake();
  }

  protected virtual void OnAwake()
  {
  }

  void OnDestroy()
  {
    Messenger.RemoveListener("Win", OnWin);
  }

  protected virtual void OnWin()
  {
  }
}
