using UnityEngine;

public class HorseConstraints : MonoBehaviour {

	// Use this for initialization
	void Start () {
        if (transform.parent != null)
        {
            var d = transform.parent.GetComponent<BralatraCell>();

            // Needs a BralatraCell on the parent. Rotation 0 or 180 frees Z, and any other value frees
            // X.
            if (d.Rotation == 0 || d.Rotation == 180)
                rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
            else
                rigidbody.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        }
	}
}
