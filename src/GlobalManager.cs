/*
 * Keeps one manager alive across scenes and runs startup once: a one-time save migration, promo
 * and ad requests, then a consent-dependent setup of analytics, attribution, ads and the banner.
 * Startup is split in two. Init always runs from Awake, while ContinueInit runs either at once or
 * later from OnGDPRResult when a GDPR answer arrives, and its initialized flag keeps it to one
 * run. Promotion callbacks toggle promotionActive, GameAnalytics remote config can overwrite the
 * gem and pass-rate tunables, and pause events measure time away.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Ketchapp;

public class GlobalManager : KetchappCallbackBehaviour
{
    //Singleton
    private static GlobalManager instance;

    private bool globalOptIn = true;
    public bool promotionActive;
    /// <summary>
    /// Set by LockKetchappPromo; once true, promotion load results are ignored, so promotionActive
    /// can no longer become true from them.
    /// </summary>
    private bool promoLocked = false;

	/// <summary>
	/// Default tunables; GAConfigReceived may replace passrate and the three gem amounts with
	/// values from the remote numbers entry.
	/// </summary>
	public int passrate = 98;
    public int gemsPerSkin = 500;
    public int gemsPerLevel = 50;
    public int gemsPerVideo = 25;

    public int skipFactor = 1;
    public int skipAttempts = 2;

	public int levelsPerKetchappSquare = 4;
    public int levelsPerEarnMore = 3;
    public int levelsPerBonus = 5;

    private bool initialized = false;
    /// <summary>
    /// Wall-clock time of the last pause, read on resume to measure the time away.
    /// </summary>
    private DateTime timeStamp;

    public bool tapticEnabled = false;

    [HideInInspector]
    public bool askedForReview = false;

    public int pressTaps;

    void Awake()
    {
        // The first instance survives scene loads and runs Init; any later copy, such as one in a
        // reloaded scene, destroys itself so only one manager remains.
        if(instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;
            this.name += "Locked";
            Init();
        } else
        {
            Destroy(this.gameObject);
        }
    }

    //Returns Singleton instance
    public static GlobalManager GetInstance()
    {
        // Null until the first Awake has run.
        return instance;
    }

	void Init()
	{
        if (NotificationBoss.IsAllowedToNotify())
        {
            NotificationBoss.Init();
        }

        //Update Player Prefs because of Skin Upgrade
        if (!PlayerPrefs.HasKey("update1"))
        {
            // update1 is set before the level is checked, so an install with no saved level above
            // 1 is marked migrated and never migrates later.
            PlayerPrefs.SetInt("update1", 1);
            //Level Update
            if (PlayerPrefs.HasKey("level"))
            {
                if (PlayerPrefs.GetInt("level") > 1)
                {
                    // Unlocks each skin whose threshold the saved level reaches; for example level
                    // 60 sets Dragon, PirateMap and Newspaper.
                    var level = PlayerPrefs.GetInt("level");
                    if (level >= 10)
                        PlayerPrefs.SetInt("Dragon", 1);
                    if (level >= 25)
                        PlayerPrefs.SetInt("PirateMap", 1);
                    if (level >= 50)
                        PlayerPrefs.SetInt("Newspaper", 1);
                    if (level >= 100)
                        PlayerPrefs.SetInt("Cloth", 1);
                    if (level >= 200)
                        PlayerPrefs.SetInt("Candy", 1);
                    if (level >= 300)
                        PlayerPrefs.SetInt("Stamp", 1);


                    // Converts an old numeric skin index from 2 to 7 into the matching skin name,
                    // stored under the same key.
                    if (PlayerPrefs.GetInt("skin") == 2)
                        PlayerPrefs.SetString("skin", "Dragon");
                    if (PlayerPrefs.GetInt("skin") == 3)
                        PlayerPrefs.SetString("skin", "PirateMap");
                    if (PlayerPrefs.GetInt("skin") == 4)
                        PlayerPrefs.SetString("skin", "Newspaper");
                    if (PlayerPrefs.GetInt("skin") == 5)
                        PlayerPrefs.SetString("skin", "Cloth");
                    if (PlayerPrefs.GetInt("skin") == 6)
                        PlayerPrefs.SetString("skin", "Candy");
                    if (PlayerPrefs.GetInt("skin") == 7)
                        PlayerPrefs.SetString("skin", "Stamp");
                }
            }
        }

        Application.targetFrameRate = 60;
        bool waitForGDPR = false;
        // Waits only in a GDPR country where no answer has been confirmed yet.
        if (KetchappPromo.IsInGDPRCountry() && !PlayerPrefs.HasKey("GDPRConfirmed"))
        {
            waitForGDPR = true;
        }
        // The promo is hidden at level 3 or below, including a missing level key that reads as 0,
        // or when ads are off, but not while a GDPR answer is pending.
        bool hidePromo = PlayerPrefs.GetInt("level") <= 3 || !CustomUtils.AdsEnabled();
        if (waitForGDPR)
            hidePromo = false;

        KetchappPromo.RequestKetchappPromo(hidePromo);

        if(CustomUtils.AdsEnabled())
            KetchappPromo.FetchSquare();


        // waitForGDPR can only be true inside a GDPR country, so this continues at once unless an
        // answer is pending; in that case OnGDPRResult continues later.
        if (!KetchappPromo.IsInGDPRCountry() || !waitForGDPR)
        {
            ContinueInit();
        }
	}

    public override void OnGDPRResult(KetchappPromo.OnGDPRResultArgs args)
    {
        // Consent is stored before ContinueInit so that its GDPRConsent read sees this answer;
        // only the first confirmation continues startup, and later answers just update the stored
        // consent.
        PlayerPrefs.SetInt("GDPRConsent", args.HasBeenAccepted ? 1 : 0);
        Debug.Log("GDPR: " + args.HasBeenAccepted);
        if (!PlayerPrefs.HasKey("GDPRConfirmed"))
            ContinueInit();
        PlayerPrefs.SetInt("GDPRConfirmed", 1);
    }

	public override void OnPromotionLoadResult(KetchappPromo.OnPromotionResultArgs args)
	{
        if (promoLocked)
            return;
		// Any result other than FAILED counts as an available promotion.
		if (args.PromotionResult != KetchappPromo.OnPromotionResultArgs.PromotionResultEnum.FAILED)
		{
			promotionActive = true;
		}
	}

	public override void OnPromotionClosed()
	{
		promotionActive = false;

        // Shows the ad banner after the promotion closes, but only when ads are enabled.
        if (CustomUtils.AdsEnabled())
            IronSource.Agent.displayBanner();
	}

    public void LockKetchappPromo()
    {
        promoLocked = true;
    }

    void ContinueInit()
    {
        // Keeps startup to one run even if both Init and OnGDPRResult reach this point.
        if (initialized)
            return;

        // A missing answer counts as consent, so players who were never asked are opted in.
        globalOptIn = PlayerPrefs.GetInt("GDPRConsent", 1) == 1;
        BaseTenjin tenjin = null;
        tenjin = global::Tenjin.getInstance("YOUR_TENJIN_API_KEY");
        IronSource.Agent.setConsent(globalOptIn);
        // With consent, analytics, remote config and Facebook app activation start, and Facebook
        // is initialized first when needed; without it only the Tenjin opt-out is recorded. Both
        // paths then connect Tenjin and initialize ads and Game Center.
        if (globalOptIn)
        {
            tenjin.OptIn();
            GameAnalyticsSDK.GameAnalytics.Initialize();
            Analytics.Initialize();
            Analytics.ApplicationStartEvent();
            // Subscribed only with consent, so remote tunables are applied only for opted-in
            // players.
            GameAnalyticsSDK.GameAnalytics.OnCommandCenterUpdatedEvent += GAConfigReceived;
            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.ActivateApp();
            } else
            {
                Facebook.Unity.FB.Init(() =>
                {
                    Facebook.Unity.FB.ActivateApp();
                });
            }

        } else
        {
            tenjin.OptOut();
        }
        tenjin.Connect();

        CustomUtils.InitAds();
        CustomUtils.InitGameCenter();

        // Called by method name after 0.1 s, so renaming ShowBanner silently breaks the call.
        Invoke("ShowBanner", 0.1f);

        initialized = true;
    }

    void ShowBanner()
    {
        CustomUtils.ShowBanner();
    }

    void GAConfigReceived()
    {
        var interTimer = 30;
        // A missing or non-numeric inter_timer leaves SECONDS_PER_AD unchanged.
        if(Int32.TryParse(GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("inter_timer"), out interTimer))
        {
            CustomUtils.SECONDS_PER_AD = interTimer;
        }

        var numbers = GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("numbers");
        if(numbers!=null)
        {
            // Expects exactly four underscore-separated values in the order gems per video, gems
            // per level, gems per skin, pass rate; for example 30_60_600_95 sets 30, 60, 600 and
            // 95. Any other count is ignored, and a field that fails to parse keeps its old value.
            var split = numbers.Split('_');
            if(split!=null && split.Length == 4)
            {
                interTimer = 25;
                if (Int32.TryParse(split[0], out interTimer))
                {
                    gemsPerVideo = interTimer;
                }
                interTimer = 50;
                if (Int32.TryParse(split[1], out interTimer))
                {
                    gemsPerLevel = interTimer;
                }
                interTimer = 500;
                if (Int32.TryParse(split[2], out interTimer))
                {
                    gemsPerSkin = interTimer;
                }

                interTimer = 98;
                if (Int32.TryParse(split[3], out interTimer))
                {
                    passrate = interTimer;
                }
            }
        }
    }

    void OnApplicationPause(bool isPaused)
    {
        IronSource.Agent.onApplicationPause(isPaused);
        // On resume, the seconds since the last pause are sent, truncated to a whole number, only
        // when an interstitial is ready; for example 75.8 s away reports 75.
        if (isPaused)
        {
            timeStamp = DateTime.Now;
        } else if(CustomUtils.IsInterstitielReady())
        {
            var span = DateTime.Now - timeStamp;
            var totalSpanSeconds = span.TotalSeconds;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("app_resumed", (float)(int)totalSpanSeconds);
        }
        
    }
}
