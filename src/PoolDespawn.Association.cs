using UnityEngine;

public partial class PoolDespawn
{
    /// <summary>
    /// A big interior (InteriorAchievement.IsBig) covers its own cell and the next one along its
    /// length: forward turned by the cell's Rotation plus the model's RotationOffset around its
    /// RotationAxis. offset is that step in cells (x, row); false when there is no big interior or
    /// no runner cell there.
    /// </summary>
    public static bool NeedAssociation(Transform cellTransform, out Vector2 offset)
    {
        offset = Vector2.zero;
        var cell = cellTransform.GetComponent<BralatraCell>();
        // Cells lie inactive until spawned, so inactive children are searched too.
        foreach (var interior in cellTransform.GetComponentsInChildren<InteriorAchievement>(true))
        {
            if (!interior.IsBig)
                continue;
            var dir = Quaternion.AngleAxis(cell.Rotation + interior.RotationOffset, interior.RotationAxis) * Vector3.forward;
            offset = new Vector2(Mathf.Round(dir.x), Mathf.Round(dir.z));
            int x = cell.Coords.X + (int)offset.x;
            int y = cell.Coords.Y + (int)offset.y;
            var runner = SleepRunner.Instance;
            if (offset != Vector2.zero && x >= 0 && x < runner.Width && runner.Cells.ContainsKey(x + y * runner.Width))
                return true;
        }
        offset = Vector2.zero;
        return false;
    }
}
