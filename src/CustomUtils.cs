/*
 * Wraps the IronSource ad SDK, Game Center sign-in and an ads-removed flag kept in PlayerPrefs.
 * InitAds initializes the SDK for iOS or Android and subscribes handlers that forward ad events to
 * the public Action callbacks. Those handlers also throttle ads through a shared last-ad timestamp
 * and reload interstitials after each close. CanShowAds, ShowBanner and the banner-loaded handler
 * all read the ads flag, so RemoveAds also stops later banners.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using GameAnalyticsSDK;

public class CustomUtils {

	public static void InitGameCenter() {
		Social.localUser.Authenticate((bool success) => {});
	}

	public static Action OnBannerLoaded;
	public static Action OnVideoCompleted;
	public static Action OnVideoCanceled;
	public static Action OnInterstitielClosed;

	/// <summary>
	/// Set when the class is initialized and again after every interstitial or rewarded video
	/// closes.
	/// </summary>
	private static DateTime lastAdsTime = DateTime.Now;
	public static int SECONDS_PER_AD = 30;

	private static void UpdateAdTimestamp() {
		lastAdsTime = DateTime.Now;
	}

	public static bool CanShowAds() {
		if (AdsEnabled()) {
			// With SECONDS_PER_AD at 30, an ad closed 20 seconds ago gives false and one closed 31
			// seconds ago gives true.
			if ((DateTime.Now - lastAdsTime).TotalSeconds >= SECONDS_PER_AD) {
				return true;
			}
		}
		return false;
	}

	public static bool AdsEnabled() {
		// A missing key counts as 1, so ads stay on until RemoveAds stores 0.
		return PlayerPrefs.GetInt("ads", 1) == 1;
	}

	public static void RemoveAds() {
		PlayerPrefs.SetInt("ads", 0);
		CustomUtils.DestroyBanner ();
		GameAnalytics.SetCustomDimension02("noads");
	}

	//--------------Ironsource----------------
	public static void InitAds()
	{
		// initiatiate IronSource
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			IronSource.Agent.init ("YOUR_IOS_APP_KEY");
		} else if (Application.platform == RuntimePlatform.Android) {
			IronSource.Agent.init ("YOUR_ANDROID_APP_KEY");
		}

		IronSource.Agent.validateIntegration();

		// InitAds should run once, because each call adds another copy of every handler below.
		IronSourceEvents.onBannerAdLoadedEvent += () => {
			if (OnBannerLoaded != null) OnBannerLoaded();

			if(GlobalManager.GetInstance().promotionActive){
					IronSource.Agent.hideBanner();
			}

			// Covers a banner whose load finished after RemoveAds ran.
			if(AdsEnabled() == false){
				DestroyBanner();
			}
		};
		
		IronSourceEvents.onInterstitialAdClosedEvent += () => {
			UpdateAdTimestamp();
			if (OnInterstitielClosed != null) OnInterstitielClosed();
			FetchInterstitiel();
		};

		IronSourceEvents.onRewardedVideoAdRewardedEvent += (IronSourcePlacement x) => {
			// Set when the reward fires. The close handler pays out only if this came first, then
			// resets it for the next video.
			videoRewardConfirmed = true;	
		};

		IronSourceEvents.onRewardedVideoAdClosedEvent += () => {
			UpdateAdTimestamp();
			if (videoRewardConfirmed && OnVideoCompleted != null) {
				OnVideoCompleted();
			}
			videoRewardConfirmed = false;
		};

		FetchInterstitiel();
	}

	private static bool videoRewardConfirmed = false;
	//--------------Ironsource----------------

	public enum CustomAdFunction{
		HEYZAP_PAUSE_EXPENSIVE_WORK,
		HEYZAP_RESUME_EXPENSIVE_WORK,
		HEYZAP_SHOW_TEST_SUITE
	}

	private static Action<bool> onInterstitialLoaded;
	private static Action onInterstitialLoadFailed;
	private static Action interstitialClosed;
	private static Action<IronSourcePlacement> onVideoClosed;
	private static Action videoRewardClosed;

	public static void CallCustomAdFunction(CustomAdFunction func) {
		switch (func) {
			case CustomAdFunction.HEYZAP_PAUSE_EXPENSIVE_WORK:
				break;
			case CustomAdFunction.HEYZAP_RESUME_EXPENSIVE_WORK:
				break;
			
			case CustomAdFunction.HEYZAP_SHOW_TEST_SUITE:
				break;
			}
	}

	//---- Interstitials

	public static void FetchInterstitiel(){
		IronSource.Agent.loadInterstitial();
	}

	public static void ShowInterstitiel() {
		IronSource.Agent.showInterstitial();
	}

	//--- Banners

	public static void ShowBanner(){

		if(AdsEnabled() == false)
			return;

		IronSource.Agent.loadBanner(IronSourceBannerSize.SMART, IronSourceBannerPosition.BOTTOM);
	}


	public static void DestroyBanner(){
		 IronSource.Agent.destroyBanner();
	}

	//--- Videos

	public static void FetchRewardedVideo(){
	}

	public static void ShowRewardedVideo(){
		
		//Ironsource need automatic reload
		IronSource.Agent.showRewardedVideo();
		FetchRewardedVideo();
	}

	//---

	public static bool IsInterstitielReady() {

		bool isReady = false;

		isReady = IronSource.Agent.isInterstitialReady();

		if(isReady == false){
			// A check that finds no ad ready also starts a load, so a later call can succeed.
			FetchInterstitiel(); //make sure to load
		}

		return isReady;
	}

	public static bool IsRewardedVideoReady() {
		bool isReady = false;

		isReady = IronSource.Agent.isRewardedVideoAvailable();

		if(isReady == false)
			FetchRewardedVideo(); //make sure to load

		return isReady;
	}

}
