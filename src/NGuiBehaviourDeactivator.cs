/*
 * When enabled, disables a set of behaviours and GameObjects, either at once or after DelayFrames
 * frames. When disabled, it turns them back on unless ManualMode or DoNoReactivate is set.
 * Re-activation always re-enables the behaviours but reactivates the GameObjects only when
 * ReactivateGOs is set.
 */
using System.Collections;
using Vellatix;
using UnityEngine;

public class NGuiBehaviourDeactivator : MonoBehaviour
{
    public int DelayFrames;
    public bool ManualMode;
    public bool DoNoReactivate;
    public bool ReactivateGOs;
    public MonoBehaviour[] BehavioursToDeactivate;
    public GameObject[] GameObjectsToDeactivate;
	void OnEnable ()
    {
	    if (DelayFrames == 0)
	    {
            FnDeactivate();
            
        }
	    else
	    {
            StartCoroutine(delay());
	    }
	}

    void OnDisable()
    {
        if (ManualMode) return;
        if (DoNoReactivate) return;
        FnActivate();
    }

    IEnumerator delay()
    {
        int c = DelayFrames;
        // The do-while yields at least once, so DelayFrames of 1 or any negative value waits
        // exactly one frame.
        do
        {
            yield return null;
            c--;
        } while (c > 0);

        FnDeactivate();
    }

    public void FnActivate()
    {
        BehavioursToDeactivate.ForEach(b=>
            b.enabled = true);
        if (ReactivateGOs)
            GameObjectsToDeactivate.ForEach(g=> 
                g.SetActive(true));
    }

    public void FnDeactivate()
    {
        BehavioursToDeactivate.ForEach(b => 
            b.enabled = false);
        GameObjectsToDeactivate.ForEach(g =>
            g.SetActive(false));
    }
}
