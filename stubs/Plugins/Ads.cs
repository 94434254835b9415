// Stand-ins for the ad plug-ins (ChartboostSDK, AdsManager): an ad service that has no ad to show,
// and says so in the log.
using UnityEngine;

namespace ChartboostSDK
{
    public class Chartboost { }
}

public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;

    void Awake()
    {
        instance = this;
    }

    public void LoadInterstitialAd()
    {
        Debug.Log("AdsManager: no interstitial ad to show");
    }

    public void LoadRewardedVideoAd()
    {
        Debug.Log("AdsManager: no rewarded video ad to show");
    }
}
