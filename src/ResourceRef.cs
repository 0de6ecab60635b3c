/*
 * Holds a path string for other code to read from this object.
 */
using UnityEngine;

public class ResourceRef : MonoBehaviour
{
    public string path;
}
