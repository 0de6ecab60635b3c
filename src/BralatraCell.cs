/*
 * One square of a 15 by 15 board with coordinates 0 to 14, reached through BralatraRoot. It stores
 * four wall flags with a GameObject per side, an optional special and movable among its children,
 * and serialized prefab names, rotation and obstacle. Each wall setter looks at the neighbour
 * across that side so that a wall between two cells is held by only one of them. Rotation turns
 * the cell's contents to the stored yaw.
 */
using System;
using UnityEngine;
using Object = System.Object;

public class BralatraCell : MonoBehaviour
{
    [SerializeField] private bool _wallLeft;

    public bool IsAttached { get; set; }
    public bool HasAttachement { get; set; }
    public Vector2 AttachementOffset { get; set; }

    public bool WallLeft
    {
        get
        {
            return _wallLeft;
        }
        set
        {
            // If the neighbour already holds the shared wall, both flags end up false whatever
            // value was passed, so setting a wall there clears it instead. _wallLeft is set to
            // false before the neighbour's setter runs, so that setter sees no wall here and takes
            // its plain branch instead of calling back.
            if (Left != null && Left.WallRight)
            {

                Left.WallRight = _wallLeft = false;
            }
            else
            {
                _wallLeft = value;
            }
            // The wall object must already be assigned, normally through SetWall, because the
            // setter calls SetActive on it.
            _wallLeftGo.SetActive(_wallLeft);
        }
    }

    [SerializeField] private bool _wallRight;

    public bool WallRight
    {
        get
        {
            return _wallRight;
        }
        set
        {
            // Same rule as WallLeft, mirrored to the right neighbour's left wall.
            if (Right != null && Right.WallLeft)
            {

                Right.WallLeft = _wallRight = false;
            }
            else
            {
                _wallRight = value;
            }
            _wallRightGo.SetActive(_wallRight);
        }
    }

    [SerializeField] private bool _wallUp;

    public bool WallUp
    {
        get
        {
            return _wallUp;
        }
        set
        {
            // Same shared-wall rule with the cell above (Y + 1); WallDown below uses the cell at Y
            // - 1.
            if (Up != null && Up.WallDown)
            {

                Up.WallDown = _wallUp = false;
            }
            else
            {
                _wallUp = value;
            }
            _wallUpGo.SetActive(_wallUp);
        }
    }

    [SerializeField] private bool _wallDown;

    public bool WallDown
    {
        get
        {
            return _wallDown;
        }
        set
        {
            if (Down != null && Down.WallUp)
            {

                Down.WallUp = _wallDown = false;
            }
            else
            {
                _wallDown = value;
            }
            _wallDownGo.SetActive(_wallDown);
        }
    }

    [SerializeField] public GameObject _wallLeftGo;
    [SerializeField] public GameObject _wallRightGo;
    [SerializeField] public GameObject _wallUpGo;
    [SerializeField] public GameObject _wallDownGo;

    [SerializeField] [HideInInspector] private BralatraSpecial _special;
    [SerializeField] private Point2 _coords;

    [SerializeField] [HideInInspector] private string _prefabWallLeft;
    [SerializeField] [HideInInspector] private string _prefabWallRight;
    [SerializeField] [HideInInspector] private string _prefabWallUp;
    [SerializeField] [HideInInspector] private string _prefabWallDown;
    [SerializeField] [HideInInspector] private string _prefabFloor;
    [SerializeField] [HideInInspector] private int _rotation;
    [SerializeField] [HideInInspector] private String _obstacle;

    public BralatraCell Left
    {
        get
        {
            // Edge cells return null; any index inside the board goes to BralatraRoot.
            return Coords.X <= 0 ? null : BralatraRoot.Instance[Coords.X - 1, Coords.Y];
        }
    }
    public BralatraCell Right
    {
        get
        {
            // Right and Up stop at 14, so the board has 15 cells on each axis.
            return Coords.X >= 14 ? null : BralatraRoot.Instance[Coords.X + 1, Coords.Y];
        }
    }
    public BralatraCell Up
    {
        get
        {
            return Coords.Y >= 14 ? null : BralatraRoot.Instance[Coords.X, Coords.Y + 1];
        }
    }
    public BralatraCell Down
    {
        get
        {
            // For example, a cell at (3, 0) has no lower neighbour, so WallDown just stores the
            // value it is given.
            return Coords.Y <= 0 ? null : BralatraRoot.Instance[Coords.X, Coords.Y - 1];
        }
    }
    public int Rotation
    {
        get
        {
            return _rotation;
        }
        set
        {
            _rotation = value;
            // Movable's own yaw is read but the result is written to its first child; only y
            // changes, and x and z are kept.
            if (Movable != null)
            {
                var t = Movable.transform.localRotation.eulerAngles;
                t.y = Rotation;
                Movable.transform.GetChild(0).localRotation = Quaternion.Euler(t);
            }
            if (Special != null)
            {
                // For a special, its own transform is rotated rather than a child.
                var t = Special.transform.localRotation.eulerAngles;
                t.y = Rotation;
                Special.transform.localRotation = Quaternion.Euler(t);
            }
            // Interior is turned only when Obstacle is not "none"; a missing Interior child is
            // skipped.
            if (Obstacle != "none")
            {
                var interiorObj = transform.FindChild("Interior");
                if (interiorObj != null)
                {
                    var euler = interiorObj.localRotation.eulerAngles;
                    euler.y = Rotation;
                    interiorObj.localRotation = Quaternion.Euler(euler);
                }
            }
        }
    }
    public BralatraSpecial Special
    {
        get
        {
            return _special;
        }
        set
        {
            _special = value;
        }
    }
    public BralatraMovable Movable
    {
        get
        {
            // Looked up on each access rather than cached, so it follows whatever movable is
            // currently a child.
            return GetComponentInChildren<BralatraMovable>();
        }
    }
    public String Obstacle
    {
        get
        {
            return _obstacle;
        }
        set
        {
            _obstacle = value;
        }
    }

    public String PrefabWallLeft
    {
        get
        {
            return _prefabWallLeft;
        }
        set
        {
            _prefabWallLeft = value;
        }
    }
    public String PrefabWallRight
    {
        get
        {
            return _prefabWallRight;
        }
        set
        {
            _prefabWallRight = value;
        }
    }
    public String PrefabWallUp
    {
        get
        {
            return _prefabWallUp;
        }
        set
        {
            _prefabWallUp = value;
        }
    }
    public String PrefabWallDown
    {
        get
        {
            return _prefabWallDown;
        }
        set
        {
            _prefabWallDown = value;
        }
    }
    public String PrefabFloor
    {
        get
        {
            return _prefabFloor;
        }
        set
        {
            _prefabFloor = value;
        }
    }

    public Point2 Coords
    {
        get
        {
            return _coords;
        }
        set
        {
            _coords = value;
        }
    }

    public Rigidbody[] Rigidbodies { get; private set; }

    public void CollectRigidbodies()
    {
        // Snapshot taken at call time; call it again after the children change.
        Rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
    }

    /// <summary>
    /// Attaches the wall object for one side and immediately shows or hides it according to the
    /// stored flag; any other direction throws.
    /// </summary>
    public void SetWall(MoveDirection side, GameObject go)
    {
        switch (side)
        {
            case MoveDirection.Left:
                _wallLeftGo = go;
                _wallLeftGo.SetActive(_wallLeft);
                break;
            case MoveDirection.Up:
                _wallUpGo = go;
                _wallUpGo.SetActive(_wallUp);
                break;
            case MoveDirection.Right:
                _wallRightGo = go;
                _wallRightGo.SetActive(_wallRight);
                break;
            case MoveDirection.Down:
                _wallDownGo = go;
                _wallDownGo.SetActive(_wallDown);
                break;
            default:
                throw new ArgumentOutOfRangeException("side");
        }
    }

    private void Awake()
    {
        // Overwrites any serialized special with the one found among the children, or null if
        // there is none.
        _special = GetComponentInChildren<BralatraSpecial>();
    }
}
