/*
 * A flag component that lets a rigidbody object press SpecialButton triggers.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SpecialButtonCanPush : MonoBehaviour {
    public bool CanPushButton = true;
}
