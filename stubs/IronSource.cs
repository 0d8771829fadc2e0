// Stand-in for the IronSource ads SDK: answers at once and logs each call.
using System;
using UnityEngine;

/// <summary>
/// Carries no data, whereas the SDK's placement reports the reward's name and amount.
/// </summary>
public class IronSourcePlacement { }

public enum IronSourceBannerSize { SMART }

public enum IronSourceBannerPosition { BOTTOM }

public static class IronSourceEvents
{
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;

    internal static void InterstitialClosed() { if (onInterstitialAdClosedEvent != null) onInterstitialAdClosedEvent(); }
    internal static void BannerLoaded() { if (onBannerAdLoadedEvent != null) onBannerAdLoadedEvent(); }

    internal static void Rewarded()
    {
        if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(new IronSourcePlacement());
        if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent();
    }
}

public class IronSource
{
    public static readonly IronSource Agent = new IronSource();

    public bool interstitialReady { get; private set; }
    public string bannerState { get; private set; }
    bool m_Inited;
    bool m_VideoOff;

    static void Log(string s) { Debug.Log("IronSource: " + s); }

    public void init(string appKey) { m_Inited = true; Log("init " + appKey); }
    public void validateIntegration() { Log("validateIntegration"); }
    public void setConsent(bool consent) { Log("setConsent " + consent); }
    public void onApplicationPause(bool paused) { Log("onApplicationPause " + paused); }
    public void loadInterstitial() { interstitialReady = true; Log("loadInterstitial"); }
    public bool isInterstitialReady() { Log("isInterstitialReady " + interstitialReady); return interstitialReady; }

    public void showInterstitial()
    {
        Log("showInterstitial");
        if (!interstitialReady)
            return;
        interstitialReady = false;
        IronSourceEvents.InterstitialClosed();
    }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        Log("loadBanner");
        bannerState = "displayed";
        IronSourceEvents.BannerLoaded();
    }

    void Banner(string state)
    {
        Log(state + " banner");
        if (bannerState != null && bannerState != "destroyed")
            bannerState = state;
    }

    public void displayBanner() { Banner("displayed"); }
    public void hideBanner() { Banner("hidden"); }
    public void destroyBanner() { Banner("destroyed"); }

    public void SetRewardedVideoAvailable(bool available) { m_VideoOff = !available; }

    /// <summary>
    /// True once init has run unless SetRewardedVideoAvailable(false) was called, with no ad
    /// loaded, whereas the SDK answers true only once a video has loaded.
    /// </summary>
    public bool isRewardedVideoAvailable()
    {
        Log("isRewardedVideoAvailable");
        return m_Inited && !m_VideoOff;
    }

    public void showRewardedVideo()
    {
        Log("showRewardedVideo");
        if (m_Inited && !m_VideoOff)
            IronSourceEvents.Rewarded();
    }
}
