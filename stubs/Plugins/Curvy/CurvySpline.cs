// Stand-in for the Curvy spline library's CurvySpline: a polyline through the control point Transforms (the ControlPoints list, else the children in order).
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
    public List<Transform> ControlPoints = new List<Transform>();

    public bool Refreshed { get; set; }

    public event Action<CurvySpline> OnRefresh;

    public void Refresh()
    {
        Refreshed = true;
        if (OnRefresh != null) OnRefresh(this);
    }

    List<Vector3> Points()
    {
        var points = new List<Vector3>();
        if (ControlPoints.Count > 0)
            ControlPoints.ForEach(t => points.Add(t.position));
        else
            foreach (Transform t in transform)
                points.Add(t.position);
        return points;
    }

    static float Length(List<Vector3> p)
    {
        var length = 0f;
        for (int i = 1; i < p.Count; i++)
            length += Vector3.Distance(p[i - 1], p[i]);
        return length;
    }

    // Segment index and the distance into it at tf (0..1 of the whole length).
    static int Locate(List<Vector3> p, float tf, out float into)
    {
        var d = Mathf.Clamp01(tf) * Length(p);
        for (int i = 1; i < p.Count; i++)
        {
            var seg = Vector3.Distance(p[i - 1], p[i]);
            if (d <= seg || i == p.Count - 1)
            {
                into = Mathf.Min(d, seg);
                return i - 1;
            }
            d -= seg;
        }
        into = 0f;
        return -1;
    }

    public Vector3 Interpolate(float tf)
    {
        var p = Points();
        if (p.Count == 0)
            return transform.position;
        float into;
        var i = Locate(p, tf, out into);
        return i < 0 ? p[0] : Vector3.MoveTowards(p[i], p[i + 1], into);
    }

    public Vector3 GetTangent(float tf)
    {
        var p = Points();
        float into;
        var i = Locate(p, tf, out into);
        return i < 0 ? Vector3.zero : (p[i + 1] - p[i]).normalized;
    }

    // The game declares the CurvyClamping enum itself (src/CurvyClamping.cs), so it arrives here as an Enum, read by name.
    public Vector3 MoveBy(ref float tf, ref int direction, float distance, Enum clamping)
    {
        var length = Length(Points());
        var t = tf + (length > 0f ? direction * distance / length : direction);
        switch (clamping.ToString())
        {
            case "Loop":
                t = Mathf.Repeat(t, 1f);
                break;
            case "PingPong":
                if (t > 1f || t < 0f)
                {
                    t = t > 1f ? 2f - t : -t;
                    direction = -direction;
                }
                t = Mathf.Clamp01(t);
                break;
            default:
                t = Mathf.Clamp01(t);
                break;
        }
        tf = t;
        return Interpolate(tf);
    }
}
