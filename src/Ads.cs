/*
 * Controls an Android banner ad over this component's lifecycle: Awake can create it, and OnEnable
 * and OnDisable hide or show it according to the public flags. Before any show, NeedAd checks a
 * stored "happy" value and then cloud state key 1. Once either is true, a static flag skips ads
 * for every instance for the rest of the session.
 */
using UnityEngine;

public class Ads : MonoBehaviour
{
    public bool CreateOnAwake;
    public bool HideOnEnable;
    public bool ShowOnEnable = true;
    public bool HideOnDisable;
    public bool ShowOnDisable;

    static bool _ignoreAds = false;
    /// <summary>
    /// A missing key clears happy and counts as false. Only a true result sticks in _ignoreAds; a
    /// false one leaves it false, so the lookups run again on the next call.
    /// </summary>
    bool NeedAd()
    {
        if(_ignoreAds)
            return false;

        SafeNS ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool happy;
        bool value = ns.Get<bool>("happy", out happy);
        if(!happy)
            value = false;

        if (!value)
        {
            string data = PlayGameServices.stateDataForKey(1);
            if (!string.IsNullOrEmpty(data) && data == "happy")
                value = true;
        }
        _ignoreAds = value;
        return !value;
    }

    void Awake()
    {
        if (!CreateOnAwake)
            return;

        if (!NeedAd())
            return;

        AdMobAndroid.setTagForChildDirectedTreatment(true);
        AdMobAndroid.createBanner( "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", AdMobAndroidAd.BANNER, AdMobAdPlacement.BOTTOM_CENTER );

    }

    void OnEnable()
    {
        if (HideOnEnable)
        {
            AdMobAndroid.hideBanner(true);
            return;
        }
            

        if (!NeedAd())
            return;

        if (ShowOnEnable)
        {
            AdMobAndroid.hideBanner(false);
            AdMobAndroid.refreshAd();
        }
    }

    void OnDisable()
    {
        // Hiding does not return here, so if both HideOnDisable and ShowOnDisable are set and an
        // ad is needed, the banner ends up shown.
        if (HideOnDisable)
            AdMobAndroid.hideBanner(true);

        if (!NeedAd())
            return;

        if (ShowOnDisable)
            AdMobAndroid.hideBanner(false);
    }
}
