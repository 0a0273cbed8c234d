// Stand-in for the ad service's ad units, not the service: each show is logged and counted, and the
// banner keeps whether it is shown, so AdsManager runs without the ad service.
using UnityEngine;

public class AdUnit : MonoBehaviour
{
    /// <summary>
    /// How many times this ad was shown.
    /// </summary>
    public int shown;

    protected void Show(string ad)
    {
        shown++;
        Debug.Log(ad + " ad shown");
    }
}

public class RewardedAds : AdUnit
{
    public void ShowRewardedAd()
    {
        Show("Rewarded");
    }
}

public class InterstitialAds : AdUnit
{
    public void ShowInterstitialAd()
    {
        Show("Interstitial");
    }
}

public class BannerAds : AdUnit
{
    public bool isShown;

    public void ShowBannerAd()
    {
        isShown = true;
        Show("Banner");
    }

    public void HideBannerAd()
    {
        isShown = false;
        Debug.Log("Banner ad hidden");
    }
}
