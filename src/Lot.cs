/*
 * Stores a booster type and a chance range. On Awake, when the type is None, it destroys its first
 * child.
 */
using UnityEngine;

public class Lot : MonoBehaviour
{
    public Bonus.BonusType BoosterType;
	public float ChanceMin;
	public float ChanceMax = 50;

    void Awake()
    {
        if (BoosterType == Bonus.BonusType.None)
        {
            Destroy(transform.GetChild(0).gameObject);
        }
    }
}
