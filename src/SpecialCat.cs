/*
 * A cat that ends the round as a loss when a MovablePlayer first walks into its trigger. The
 * player gets the cat's animator and wizg sound for its game-over, the idle sound and sleep
 * particles stop, an achievement is incremented and the game manager is told of the loss. While
 * enabled, the cat also listens for the Win message and stops its idle sound in runner mode.
 * Awake, also run by Init, finds the animator, the particles and the two sounds among its
 * children.
 */
using UnityEngine;

public class SpecialCat : BralatraSpecial {

    [SerializeField, HideInInspector]
    private Animator _animator;

    [SerializeField, HideInInspector]
    private AudioSource _idle;

    [SerializeField, HideInInspector]
    private AudioSource _wizg;

    [SerializeField, HideInInspector]
    private ParticleSystem _zzz;

    /// <summary>
    /// This is set on the first player entry and not cleared here, so the cat reacts only once.
    /// </summary>
    private bool _triggered;

    public void OnMovableEnter(BralatraMovable movable) {
        if (movable is MovablePlayer)
        {
            movable.GameOver(_animator, _wizg);
            OnStepOnCatStuff();
        }
    }

    private void OnStepOnCatStuff() {
        _idle.Stop();
        _zzz.Stop();
        // Clear removes particles already emitted, so they vanish at once instead of fading out.
        _zzz.Clear();

        PlayGameServices.incrementAchievement("YOUR_ACHIEVEMENT_ID", 1);
        BralatraGameManager.Instance.OnGameOver(false);
    }

    public override GameObject GetPrefab() {
        var prefab = Resources.Load("Cat", typeof(GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException("Cat");

        return prefab;
    }

    public override void Setup() {
        var go = transform.GetChild(0).gameObject;

        go.transform.Parent(transform);
        go.name = "Cat";
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init() {
        Awake();
    }

    private void Awake() {
        _animator = GetComponentInChildren<Animator>();

        var sources = GetComponentsInChildren<AudioSource>();

        foreach (var source in sources)
        {
            // Sources are told apart by GameObject name; any other name is ignored.
            if (source.gameObject.name == "wizg")
            {
                _wizg = source;
            }
            else if (source.gameObject.name == "urchanie")
            {
                _idle = source;
            }
        }

        _zzz = GetComponentInChildren<ParticleSystem>();
    }

    void OnEnable()
    {
        Messenger.AddListener("Win", OnWin);
    }

    void OnDisable()
    {
        Messenger.RemoveListener("Win", OnWin);
    }

    void OnWin()
    {
        if (!BralatraGameManager.IsRunner)
        {
            return;
        }

        _idle.Stop();
    }

    void OnTriggerEnter(Collider col)
    {
        var player = col.transform.parent.GetComponent<MovablePlayer>();

        if (player != null && !_triggered)
        {
            _triggered = true;
            OnMovableEnter(player);
        }
    }

    void OnTriggerExit(Collider col) {}
}
