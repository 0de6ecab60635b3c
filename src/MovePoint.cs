/*
 * Draws an editor gizmo line from this point to the next numbered sibling point, coloured by its
 * group, so a chain of points shows as a path.
 */
using System;
using UnityEngine;

public class MovePoint : MonoBehaviour
{
    public bool IsBreakAfter;
    public MovableGroup ColorGroup;

    private void OnDrawGizmos()
    {
        // A point flagged as a break draws nothing, so the drawn chain stops here.
        if (this.IsBreakAfter)
            return;

        switch (this.ColorGroup)
        {
            case MovableGroup.Ignore:
                Gizmos.color = Color.gray;
                break;
            case MovableGroup.Red:
                Gizmos.color = Color.red;
                break;
            case MovableGroup.Green:
                Gizmos.color = Color.green;
                break;
            case MovableGroup.Blue:
                Gizmos.color = Color.blue;
                break;
            default:
                // Any group value outside the four handled ones throws instead of drawing.
                throw new ArgumentOutOfRangeException();
        }

        // The name must be "prefix_number", e.g. "Point_3", which looks for a sibling "Point_4"; a
        // name without "_" or with a non-integer second part throws here or on the next line.
        var split = this.name.Split('_');
        var nextNum = int.Parse(split[1]) + 1;
        var next = this.transform.parent.FindChild(string.Format("{0}_{1}", split[0], nextNum));
        if (next == null)
            return;

        // The line is raised 0.1 units so it is not hidden by the ground or the objects.
        var offset = new Vector3(0f, 0.1f);
        Gizmos.DrawLine(this.transform.position + offset, next.position + offset);
    }
}
