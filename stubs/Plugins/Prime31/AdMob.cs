// Stand-in for Prime31's AdMob plugin (AdMobAndroid): the banner's created/hidden state is kept; nothing is drawn.
public enum AdMobAndroidAd
{
    BANNER,
    SMART_BANNER
}

public enum AdMobAdPlacement
{
    TOP_CENTER,
    BOTTOM_CENTER
}

public static class AdMobAndroid
{
    public static bool BannerCreated;
    public static bool BannerHidden;
    public static string AdUnitId;
    public static AdMobAndroidAd AdType;
    public static AdMobAdPlacement Placement;
    public static bool ChildDirected;
    public static int RefreshCount;

    public static bool BannerVisible
    {
        get { return BannerCreated && !BannerHidden; }
    }

    public static void setTagForChildDirectedTreatment(bool isChildDirectedTreatment)
    {
        ChildDirected = isChildDirectedTreatment;
    }

    public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement)
    {
        AdUnitId = adUnitId;
        AdType = type;
        Placement = placement;
        BannerCreated = true;
        BannerHidden = false;
    }

    public static void hideBanner(bool shouldHide)
    {
        BannerHidden = shouldHide;
    }

    /// <summary>
    /// Only counts refreshes of a created banner, while the plugin fetches a new ad.
    /// </summary>
    public static void refreshAd()
    {
        if (BannerCreated)
            RefreshCount++;
    }

    public static void destroyBanner()
    {
        BannerCreated = false;
        BannerHidden = false;
    }
}
