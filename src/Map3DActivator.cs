/*
 * Sets Target active when this object is enabled and inactive when it is disabled, the other way
 * round when Inverse is set.
 */
using UnityEngine;

public class Map3DActivator : MonoBehaviour
{
    public GameObject Target;
    public bool Inverse;

	void OnEnable()
	{
        Target.SetActive(!Inverse);
	}

    void OnDisable()
    {
        if(Target != null)
            Target.SetActive(Inverse);
    }
}
