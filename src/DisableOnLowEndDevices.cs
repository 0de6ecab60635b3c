/*
 * Deactivates its GameObject at startup when NguiLoading reports an old device.
 */
using UnityEngine;

public class DisableOnLowEndDevices : MonoBehaviour {
	
	void Awake () {
		if (NguiLoading.IsOldDevice())
			gameObject.SetActive(false);
	}
}
