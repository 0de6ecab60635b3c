/*
 * Detects, in non-runner levels, the first time this object moves more than 0.5 units from where
 * it stood at Awake. It then logs a timed Flurry event with the level name and sets a static flag,
 * which each Awake clears.
 */
using System.Collections.Generic;
using UnityEngine;

public class BralatraMovingStarted : MonoBehaviour
{
  public static bool MovingStarted = false;
  private Transform _transform;
  private Vector3 _initPos;

	void Awake ()
	{
	  MovingStarted = false;
	  _transform = transform;
	  _initPos = _transform.position;
	}

  private void Update()
  {
    if (BralatraGameManager.IsRunner)
      return;
    if (MovingStarted)
      return;
    // Compares squared distance with 0.25, which avoids a square root.
    if ((_initPos - _transform.position).sqrMagnitude > Mathf.Pow(0.5f, 2f))
    {
      if (!MovingStarted)
      {
        var prop = new Dictionary<string, string>(2);
        prop.Add("LevelStarted", Application.loadedLevelName);
        FlurryAndroid.logEvent("Level time", prop, true);
      }
      MovingStarted = true;
    }
  }
}
