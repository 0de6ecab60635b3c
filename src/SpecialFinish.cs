/*
 * A finish tile for one colour group. A MovablePlayer that can finish and stays in the trigger is
 * sent to bed in this tile's cell and reserves the tile by its instance id; other players are then
 * ignored until it leaves. If the player's group matches, IsFinished becomes true and the game
 * manager checks whether all finishes are done. The reserving player's trigger exit, or OnFromBed,
 * frees the tile and clears the flag for a matching group. On the Win message the lowered bed
 * rises and the Fin object is hidden.
 */
using UnityEngine;

public class SpecialFinish : BralatraSpecial {

    [SerializeField]
    private bool _isFinished;

    [SerializeField]
    private MovableGroup _group = MovableGroup.Red;

    private Collider _collider;
    private Transform _bed;
    private GameObject _fin;
    private int _reservedBy = -1;

    public MovableGroup Group {
        get { return _group; }
        set
        {
            // Magenta and groups beyond Yellow are rejected, leaving the previous group in place.
            if (value == MovableGroup.Magenta)
            {
                return;
            }

            if (value > MovableGroup.Yellow)
            {
                return;
            }

            _group = value;
        }
    }

    public MoveDirection Orientation {
        get {
            // The angle is truncated to an int and mapped in 20-degree windows: 355 gives Up, 182
            // Down and 270 Left. Any other angle, such as 90 or 45, gives Right.
            var y = (int) transform.localRotation.eulerAngles.y;
            if (Mathf.Abs(y) > 360)
            {
                y %= 360;
            }
            if (y < 0)
            {
                y += 360;
            }

            if (y > 350 || y < 10)
            {
                return MoveDirection.Up;
            }

            if (y > 170 && y < 190)
            {
                return MoveDirection.Down;
            }

            if (y > 260 && y < 280)
            {
                return MoveDirection.Left;
            }

            return MoveDirection.Right;
        }
    }

    public bool IsFinished {
        get { return _isFinished; }
        private set
        {
            _isFinished = value;

            // Only setting true asks the manager to check all finishes; setting false does not.
            if (value)
            {
                BralatraGameManager.Instance.CheckAllFinished();
            }
        }
    }

    public void OnMovableEnter(BralatraMovable movable) {
        // A Magenta movable never finishes, even on a tile of the same group.
        if (movable.Group != MovableGroup.Magenta && Group == movable.Group)
        {
            IsFinished = true;
        }
    }

    public void OnMovableExit(BralatraMovable movable) {
        if (movable.Group == Group)
        {
            IsFinished = false;
        }
    }

    public override GameObject GetPrefab() {
        // Red loads FinishPlayer/FinishRed; the exception carries just the file name.
        var name = string.Format("Finish{0}", Group);
        var prefab = Resources.Load(string.Format("FinishPlayer/{0}", name), typeof (GameObject)) as GameObject;

        if (prefab == null)
            throw new System.IO.FileNotFoundException(name);

        return prefab;
    }

    public override void Setup() {
        var name = string.Format("Finish{0}", Group);
        var go = transform.GetChild(0).gameObject;

        go.name = name;
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
    }

    public override void Init() {
        Awake();
    }

    protected virtual void Awake() {
        Group = Group;

        if (transform.childCount == 0)
        {
            return;
        }

        _collider = GetComponentInChildren<Collider>();
        _bed = transform.GetChild(0).FindChild("bed");
        // The bed starts 0.35 below, and OnWin tweens it back to zero over one second after a
        // half-second delay.
        _bed.localPosition = new Vector3(0, -0.35f, 0);
        _fin = transform.GetChild(0).FindChild("Fin").gameObject;
    }

    protected virtual void OnEnable()
    {
        Messenger.AddListener("Win", OnWin);
    }

    protected virtual void OnDisable() {
        Messenger.RemoveListener("Win", OnWin);
    }

    void OnWin()
    {
        var tween = TweenPosition.Begin(_bed.gameObject, 1, Vector3.zero);
        tween.delay = 0.5f;
        tween.method = UITweener.Method.EaseOut;

        NGUITools.SetActive(_fin, false);
    }

    void OnTriggerStay(Collider col) {
        // A value of -1 marks the tile free.
        if (_reservedBy != -1)
        {
            return;
        }

        var player = col.transform.parent.GetComponent<MovablePlayer>();

        if (player != null && player.CanFinish)
        {
            var cell = transform.parent.GetComponent<BralatraCell>();

            player.GoBed(cell);
            _reservedBy = player.GetInstanceID();
            OnMovableEnter(player);
        }
    }

    void OnFromBed(MovablePlayer movablePlayer) {
        // This restores trigger mode on the cached child collider before freeing the tile.
        _collider.isTrigger = true;
        _reservedBy = -1;
        OnMovableExit(movablePlayer);
    }

    void OnTriggerExit(Collider col) {
        var player = col.transform.parent.GetComponent<MovablePlayer>();

        // Only the reserving player's exit frees the tile; other players passing through change
        // nothing.
        if (player != null && player.GetInstanceID() == _reservedBy)
        {
            _reservedBy = -1;
            OnMovableExit(player);
        }
    }
}
