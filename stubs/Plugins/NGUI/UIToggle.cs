// Stand-in for NGUI's UIToggle: an on/off value; a change runs onChange with UIToggle.current set to the toggle.
// A tap (OnClick sent by the host) flips it.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value)
            {
                return;
            }
            mIsActive = value;
            UIToggle prev = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = prev;
            }
        }
    }

    private void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }
}
