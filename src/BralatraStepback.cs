/*
 * On enable, disables its collider and hides its first child.
 */
using UnityEngine;

public class BralatraStepback : MonoBehaviour {
	
	private void OnEnable() {
		collider.enabled = false;
		transform.GetChild(0).gameObject.SetActive(false);
	}
}
