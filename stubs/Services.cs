// Stand-ins for the ad and analytics services (AdMob interstitials, Supersonic rewarded video, Google
// Universal Analytics). They are not rebuilt: each logs what it was asked and shows nothing.
using UnityEngine;

public class AdmobAd
{
    static AdmobAd instance = new AdmobAd();

    public static AdmobAd Instance() { return instance; }

    public void Init(string adUnitId) { Debug.Log("AdmobAd: Init " + adUnitId); }

    public void LoadInterstitialAd() { Debug.Log("AdmobAd: LoadInterstitialAd"); }
}

public static class Supersonic
{
    public static void init() { Debug.Log("Supersonic: init"); }

    public static void initRewardedVideo(string appKey, string userId) { Debug.Log("Supersonic: initRewardedVideo " + appKey + " " + userId); }

    public static void showRewardedVideo() { Debug.Log("Supersonic: showRewardedVideo"); }
}

public class Analytics
{
    public static Analytics gua = new Analytics();

    public void sendEventHit(string category, string action, string label = null, long value = 0)
    {
        Debug.Log("Analytics: " + category + " / " + action + (label == null ? "" : " / " + label) + (value == 0 ? "" : " / " + value));
    }
}
