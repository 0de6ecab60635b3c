// Stand-in for NGUI's NGUITools: activation helpers, parent search, sound volume, colour helpers.
using UnityEngine;

public static class NGUITools
{
    private static float mVolume = 1f;

    /// <summary>
    /// Kept in memory only in this stub, while NGUI's soundVolume also loads and saves the value
    /// through PlayerPrefs.
    /// </summary>
    public static float soundVolume
    {
        get { return mVolume; }
        set { mVolume = value; }
    }

    public static Color ApplyPMA(Color c)
    {
        return new Color(c.r * c.a, c.g * c.a, c.b * c.a, c.a);
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }

    // Activating also activates the children when none of them is active; deactivating hides the object.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null)
        {
            return;
        }
        if (state)
        {
            Activate(go.transform);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private static void Activate(Transform t)
    {
        t.gameObject.SetActive(true);
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).gameObject.activeSelf)
            {
                return;
            }
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Activate(t.GetChild(i));
        }
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            SetActive(t.GetChild(i).gameObject, state);
        }
    }
}
