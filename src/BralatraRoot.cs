using UnityEngine;

/// <summary>
/// Root of a level: holds the 15x15 board of cells (slot x + y * 15) and the level's scoring
/// settings.
/// </summary>
public class BralatraRoot : MonoBehaviour
{
    private const int Size = 15;
    private static BralatraRoot _root;

    public int Width = Size;
    public float MaxScore = 1000f;
    // Seconds until the score drains to 0.
    public float RunnerTime = 60f;
    // Fractions of MaxScore for 3, 2 and 1 stars.
    public float Star1 = 0.9f;
    public float Star2 = 0.6f;
    public float Star3 = 0.3f;
    [HideInInspector]
    public float CurrentScore;

    [SerializeField] [HideInInspector] private BralatraCell[] _cells = new BralatraCell[Size * Size];

    public static BralatraRoot Instance
    {
        get
        {
            // A destroyed root compares equal to null, so a new level's root is found again.
            if (_root == null)
                _root = (BralatraRoot)FindObjectOfType(typeof(BralatraRoot));
            return _root;
        }
    }

    public BralatraCell this[int index]
    {
        get { return _cells[index]; }
        set { _cells[index] = value; }
    }

    public BralatraCell this[int x, int y]
    {
        get { return _cells[x + y * Size]; }
        set { _cells[x + y * Size] = value; }
    }

    private void Awake()
    {
        _root = this;
    }

    /// <summary>
    /// Refills the slots from the child cells by their Coords; cells outside the board are left out.
    /// </summary>
    public void CollectCells()
    {
        _cells = new BralatraCell[Size * Size];
        foreach (var cell in GetComponentsInChildren<BralatraCell>(true))
        {
            var c = cell.Coords;
            if (c != null && c.X >= 0 && c.X < Size && c.Y >= 0 && c.Y < Size)
                this[c.X, c.Y] = cell;
        }
    }
}
