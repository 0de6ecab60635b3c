/*
 * Copies Source's position onto this object every frame, in local or world space depending on
 * UseLocal, so it follows Source with no offset.
 */
using UnityEngine;

public class AlignPosition : MonoBehaviour
{
    public bool UseLocal;
    public Transform Source;
    Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    void Update()
    {
        if (UseLocal)
            _transform.localPosition = Source.localPosition;
        else
            _transform.position = Source.position;
    }
}
