using UnityEngine;

/// <summary>
/// Represent a segment/partial of a game level. Each segment ScriptableObject contains string data
/// describing the level.
/// </summary>
public class Segment : ScriptableObject
{
    public string Data;
}
