/*
 * At start, puts every Rigidbody on this object and its children to sleep.
 */
using UnityEngine;

public class SleepRigidbody : MonoBehaviour
{	
	void Start ()
	{	
		Rigidbody[] rigidbodies = this.GetComponentsInChildren<Rigidbody>();
		
		foreach (Rigidbody body in rigidbodies)
		{
			body.Sleep();
		}
	}

}
