// Stand-in for the UnbiasedTime plugin: the device's local time, shifted by UnbiasedTime.Offset (a host setting, e.g. to let time pass).
using System;
using UnityEngine;

public class UnbiasedTime : MonoBehaviour
{
    public static TimeSpan Offset;
    static UnbiasedTime _instance;

    public static UnbiasedTime Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("UnbiasedTime");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<UnbiasedTime>();
            }
            return _instance;
        }
    }

    public DateTime Now()
    {
        return DateTime.Now + Offset;
    }
}
