using UnityEngine;

/// <summary>
/// Singleton that lives across scene loads and holds the ad units that GameBehaviour shows.
/// </summary>
public class AdsManager : MonoBehaviour
{
    public RewardedAds rewardedAds;
    public InterstitialAds interstitialAds;
    public BannerAds bannerAds;

    public static AdsManager Instance { get; private set; }

    /// <summary>
    /// A second instance destroys itself so only the first one survives.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
