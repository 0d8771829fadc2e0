/*
 * Drives one play of the paper-folding game from scene load to the next reload. Start reads
 * progress from PlayerPrefs, picks a tutorial, regular or bonus goal, and SetupLevel draws its
 * contour and hands it to WinChecker. Each fold reports back through FoldComplete, which scores
 * overlap against the pass rate, advances bonus stages, or ends the level on a win or when folds
 * run out; Update meanwhile starts play on tap, tracks live accuracy and animates camera, UI and
 * rewards. Winning or skipping writes the next level's number, hue, angle and flip to PlayerPrefs,
 * and Restart reloads scene 0 so Start rebuilds everything from those values. Gem rewards,
 * rewarded videos, the shop view and analytics events hang off these same transitions.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Ketchapp;
using UnityEngine.UI;
using System.Linq;
using TapticPlugin;

public class GameController : MonoBehaviour
{
    #region Public Fields

    /// <summary>
    /// Singleton handle assigned in Awake; each scene reload replaces it with the new instance.
    /// </summary>
    public static GameController Instance;

    public LineRenderer level;
    public LineRenderer levelCompletedLine;
    public LineRenderer levelStartLine;
    public Paper paper;

    public GameObject remainingUi;
    public GameObject bonusRemainingUi;

    public Text levelLabelField;
    public Text bonusLevelLabelField;

    public GameObject gameoverUI;
    public Text gameoverUI_Label;
    public GameObject gameoverUI_noAdsButton;
    public GameObject gameoverRewardGemsContainer;

    public GameObject restartButton;
    public GameObject skipButton;

    public GameObject outOfMovesLabel;
    public GameObject bonusLevelLabel;
    public GameObject customizeButton;
    public GameObject noAdsButton;
    public GameObject restoreButton;

    public ParticleSystem winParticle;
    public ParticleSystem gemsBumpParticle;

    public TextMesh acc;

    public GameObject tutorial;

    public GameObject menuUI;
    public GameObject shopUI;
    public GameObject shopUI_GemsButton;
    public GameObject shopUI_UnlockRandomButton;
    public GameObject gameplayUI;
    /// <summary>
    /// True from the first tap handled in Update until FoldComplete ends the level; gates live
    /// accuracy scoring and the finger marker.
    /// </summary>
    public bool playing = false;
    /// <summary>
    /// Grace timer: Update sets it to 0.5 s whenever overlap reaches the pass rate and counts it
    /// down to 0 otherwise, so a fold that ends inside that window still counts as a win in
    /// FoldComplete.
    /// </summary>
    private float sinceWinTime = 0f;

    public List<Vector3> accuracyDots;
    public List<LevelData> levels;
    public LevelPack tutorialPack;
    public LevelPack levelPack;
    public List<BonusLevel> bonusLevels;

    /// <summary>
    /// Pack the regular level comes from: the tutorial pack while the saved level number is within
    /// its level count, else levelPack.
    /// </summary>
    private LevelPack pickFrom;

    #endregion

    #region private

    [SerializeField] private MeshFilter m_goalMeshDebug;
    [SerializeField] private RenderTexture m_goalTexture;
    [SerializeField] private RenderTexture m_paperTexture;
    private WinChecker m_winChecker;

    [SerializeField] private LevelPack m_levelPack;
    [SerializeField] private GameObject m_rateUsPrefab;
    private LevelData m_currentLevel;
    private bool m_levelFailed;
    public GameObject pressFinger;
    private float targetFingerScale;

    public ParticleSystem gemsEmitter;
    public UnityEngine.UI.Text gemsCounter;

    public GameObject ui_InputLocker;
    public ShopController shop;

    public GameObject shopSkinGodRays;

    /// <summary>
    /// These sizes are divided by cameraSizeAspectMultiplier in Start, so narrow screens get a
    /// larger orthographic size.
    /// </summary>
    private float shopCameraScale = 6;
    private float defaultCameraSize = 5;
    private float cameraSizeAspectMultiplier = 1;

    /// <summary>
    /// Saved level number read in Start; it also drives the bonus cadence, the tutorial on levels 1
    /// and 3, the background sprite and analytics names.
    /// </summary>
    private int levelNumber = 1;
    private int bonusLevelNumber = 1;
    /// <summary>
    /// Set when the pack has looped past its end on a non-bonus level; such levels get a rotated,
    /// possibly mirrored goal and no tutorial.
    /// </summary>
    private bool levelOverdose;

    private bool isPlayingBonus;

    private Vector3 levelCompletePaperPosDiff = Vector3.zero;
    private bool canLerpPaper = false;

    /// <summary>
    /// Stage index inside a bonus level; FoldComplete increments it after every win, and only bonus
    /// play reads it back.
    /// </summary>
    private int bonusLevelStep = 0;
    public SpriteRenderer bonusLevelSkin;

    /// <summary>
    /// Selects the analytics item id used when GameoverAction finally pays the level reward.
    /// </summary>
    private bool multipliedGemsByWatchingVideo = false;

    /// <summary>
    /// Folds left on a regular level; starts at 5 on each scene load, and reaching 0 without a win
    /// ends the level.
    /// </summary>
    private int folds = 5;

    /// <summary>
    /// When true, the tutorial is hidden, skipping needs no video and a finger marker follows
    /// touches.
    /// </summary>
    public bool pressBuild = true;

    public GameObject hiddenItem;
    [HideInInspector]
    public bool hiddenItemCollected = false;

    /// <summary>
    /// Which reward RewardedVideoCompleted grants; each Try method sets it just before showing the
    /// video.
    /// </summary>
    private RewardedVideoTarget rewardedVideoTarget = RewardedVideoTarget.SKIP;

    public GameObject bgPrefab;
    public Sprite[] bgSprites;

    public Image[] foldIcons;
    public Image[] bossHp;

    #endregion private

    public RectTransform telbetorSquarePos;

    /// <summary>
    /// Gems offered on the win screen: set in WinRoutine, multiplied by 5 after a watched video and
    /// paid out in GameoverAction.
    /// </summary>
    int remainingRewardGems;
    /// <summary>
    /// Set in Start after enough restarts; Update then slides the skip button into view.
    /// </summary>
    private bool suggestSkip = false;

    public GameObject gameoverRestartButton;
    public GameObject gameoverClaimButton;
    public GameObject gameoverClaimMoreButton;
    public Sprite[] moreButtonSkins;
    public GameObject gameoverNoThanksButton;

    /// <summary>
    /// Overlap percentage needed to win; the 90 here is replaced by the global pass rate in
    /// SetupLevel.
    /// </summary>
    private int completePercentage = 90;

    private float levelTime;
    /// <summary>
    /// Time.time when the goal line was shown, so its scrolling texture starts from offset 0.
    /// </summary>
    private float timeOffset;

    public void TryRemoveAds () {
        GlobalManager.GetInstance().GetComponent<CustomIAP>().Purchase("com.telbetor.origame.noads");
    }

    public void TryRestore () {
        GlobalManager.GetInstance().GetComponent<CustomIAP>().Restore();
    }

    /// <summary>
    /// Hides both no-ads buttons and, on iOS, removes the promo square.
    /// </summary>
    public void AdsRemoved () {
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            KetchappPromo.RemoveSquare();
        }
        noAdsButton.SetActive(false);
        gameoverUI_noAdsButton.SetActive(false);
    }

    /// <summary>
    /// The locker is an overlay that blocks UI input while active, so passing false shows it.
    /// </summary>
    public void ToggleUIInput (bool allow) {
        ui_InputLocker.SetActive(!allow);
    }

    public LevelData CurrentLevel {
        get {
            return m_currentLevel;
        }
    }

    /// <summary>
    /// Credits count gems at once through RefreshGems, then plays the visual part: the emitter
    /// moves to source on x and y, bursts 13 times 0.1 s apart, and the win-screen counter runs
    /// down to 0. Burst size is 2 × max(1, count / 50) with integer division, so 120 gems gives 2 ×
    /// 2 = 4 particles per burst. The return value 13 × 0.1 + 0.2 = 1.5 s is the length of the
    /// show; GameoverAction waits that long before reloading.
    /// </summary>
    public float RewardGems (GameObject source, int count, string evtItemType, string evtItemId) {
        RefreshGems(count, evtItemType, evtItemId);

        Vector3 emitterPos = source.transform.position;
        // Keeps the emitter's own z so only its x and y follow the source.
        emitterPos.z = gemsEmitter.transform.position.z;
        gemsEmitter.transform.position = emitterPos;

        var mainEmitter = gemsEmitter.emission;
        mainEmitter.enabled = true;

        float delayHapticTotal = 0.1f * 13;

        mainEmitter.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0, 2f * Mathf.Max(1, count / 50), 13, 0.1f) });
        // DONT EDIT THIS!!! YES, IT REALLY HAS TO BE 13!!!
        for (int i = 0; i < 13; i++) {
            // One light haptic per burst, scheduled from 0.2 s to 1.4 s.
            Invoke("TopUpGems", 0.2f + 0.1f * i);
        }

        gemsEmitter.Play();

        gameoverRewardGemsContainer.transform.GetChild(1).GetComponent<TextCounterController>().Animate(count, 0);

        return delayHapticTotal + 0.2f;
        
    }

    /// <summary>
    /// Fixed 5-gem reward with a single 5-particle burst and no counter or haptic schedule; used
    /// for the hidden item.
    /// </summary>
    public void RewardGemsOnce (GameObject source, string evtItemType, string evtItemId) {
        RefreshGems(5, evtItemType, evtItemId);

        Vector3 emitterPos = source.transform.position;
        emitterPos.z = gemsEmitter.transform.position.z;
        gemsEmitter.transform.position = emitterPos;

        var mainEmitter = gemsEmitter.emission;
        mainEmitter.enabled = true;
        mainEmitter.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0, 5f, 1, 0.1f) });

        gemsEmitter.Play();
    }

    public void TopUpGems () {
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Light);
    }

    /// <summary>
    /// Adds diff, negative to spend, to the gems stored in PlayerPrefs and animates the counter
    /// from the old to the new total. With an empty item type, or with diff 0 as Start passes to
    /// redraw the counter, no GameAnalytics resource event is sent; otherwise gains are logged as a
    /// source and spending as a sink with a positive amount.
    /// </summary>
    public void RefreshGems (int diff, string evtItemType = "", string evtItemId = "") {
        int oldGems = PlayerPrefs.GetInt("gems", 0);
        int newGems = oldGems + diff;

        if (evtItemType != string.Empty) {
            if (diff > 0) {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
               GameAnalyticsSDK.GAResourceFlowType.Source,
               "Gems",
               diff,
               evtItemType,
               evtItemId);
            }
            else if (diff < 0) {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
               GameAnalyticsSDK.GAResourceFlowType.Sink,
               "Gems",
               Mathf.Abs(diff),
               evtItemType,
               evtItemId);
            }
        }

        PlayerPrefs.SetInt("gems", newGems);

        gemsCounter.GetComponent<TextCounterController>().Animate(oldGems, newGems);
    }

    /// <summary>
    /// Video reward for the shop's gems button; the payout happens in RewardedVideoCompleted.
    /// </summary>
    public void TryGetGems () {
        rewardedVideoTarget = RewardedVideoTarget.GEMS_SHOP;
        CustomUtils.ShowRewardedVideo();
    }

    /// <summary>
    /// Offer to multiply the win-screen reward; the GEMS_GAMEOVER branch of RewardedVideoCompleted
    /// multiplies it and then pays it.
    /// </summary>
    public void TryGetMoreGems () {
        if(isPlayingBonus) {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ClaimMoreBonus:Accept");
        }
        else {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ClaimMore:Accept");
        }
        rewardedVideoTarget = RewardedVideoTarget.GEMS_GAMEOVER;
        CustomUtils.ShowRewardedVideo();
    }

    /// <summary>
    /// Turns the current scene into the shop view: camera lowered, paper shown at half scale under
    /// slowed god rays, paper locked and goal line hidden. CloseShop leaves it by reloading the
    /// whole scene.
    /// </summary>
    public void OpenShop () {
        hiddenItem.gameObject.SetActive(false);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("shop_opened");

        Vector3 camTargetPos = Camera.main.transform.position;
        camTargetPos.y = -3.45f;
        Camera.main.transform.position = camTargetPos;

        paper.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        shopSkinGodRays.SetActive(true);
        shopSkinGodRays.transform.localScale = new Vector3(0.625f, 0.625f, 1f);
        shopSkinGodRays.GetComponent<Animator>().speed = 0.25f;

        paper.Lock();
        level.gameObject.SetActive(false);

        menuUI.SetActive(false);
        gameplayUI.SetActive(false);
        shopUI.SetActive(true);
    }

    /// <summary>
    /// Resets both shop buttons to Idle, then features one of them: the unlock button when a skin
    /// can still be bought in the current pack, otherwise the video-gems button if a video is
    /// ready.
    /// </summary>
    public void RefreshUnlockSkinButtonState () {
        shopUI_GemsButton.GetComponent<Animator>().Play("Idle", -1, 0);
        shopUI_GemsButton.transform.localScale = Vector3.one;
        shopUI_UnlockRandomButton.GetComponent<Animator>().Play("Idle", -1, 0);
        shopUI_UnlockRandomButton.transform.localScale = Vector3.one;

        shopUI_GemsButton.GetComponent<Button>().interactable = CustomUtils.IsRewardedVideoReady();

        if (shop.CanUnlockNewSkinsInCurrentPack()) {
            shopUI_UnlockRandomButton.GetComponent<Animator>().Play("Feature", -1, 0);
            shopUI_UnlockRandomButton.GetComponent<Button>().interactable = true;
        }
        else {
            shopUI_UnlockRandomButton.GetComponent<Button>().interactable = false;
            if (CustomUtils.IsRewardedVideoReady()) {
                shopUI_GemsButton.GetComponent<Animator>().Play("Feature", -1, 0);
            }
        }

        // Price is gemsPerSkin × packId; 100 per skin in pack 3 shows 300.
        shopUI_UnlockRandomButton.transform.GetChild(0).GetComponent<Text>().text = "" + GlobalManager.GetInstance().gemsPerSkin * (1 + (shop.packId - 1));
        shopUI_GemsButton.transform.GetChild(0).GetComponent<Text>().text = "+" + GlobalManager.GetInstance().gemsPerVideo;
    }

    /// <summary>
    /// Previews a skin on the paper with a closer camera; locked skins are shown on paper put into
    /// its dead state.
    /// </summary>
    public void ApplySkin (Material skin, bool locked = false) {
        Camera.main.orthographicSize = 5.75f / cameraSizeAspectMultiplier;

        paper.SetSkin(skin);
        paper.ResetShaders();

        if(locked) {
            paper.Die(true);
        }
    }

    public void CloseShop () {
        Restart();
    }

    /// <summary>
    /// Even-odd ray cast on the x/y plane: it walks every edge (previous vertex, current vertex),
    /// starting with the closing edge from the last vertex, and flips c each time a horizontal ray
    /// going right from the point crosses that edge. An odd number of crossings means inside; z is
    /// ignored.
    /// </summary>
    public bool IsPointInPolygon (Vector3 point, Vector3[] polygon) {
        var length = polygon.Length;
        var j = 0;
        var c = false;

        float px = point.x;
        float py = point.y;

        float vertx_j;
        float verty_j;
        float vertx_i;
        float verty_i;
        Vector3 vertex;

        var i = length - 1;
        // Needs at least one vertex; with an empty array this index is -1 and throws.
        vertex = polygon[i];
        vertx_i = vertex.x;
        verty_i = vertex.y;
        while (j < length) {
            vertx_j = vertx_i;
            verty_j = verty_i;
            vertex = polygon[j++];
            vertx_i = vertex.x;
            verty_i = vertex.y;
            // The division only runs when the two vertices lie on opposite sides of py, so their y
            // values differ. For a unit square and point (0.5, 0.5), only the two vertical edges
            // straddle y and only the one at x = 1 lies to the right, giving one flip: inside.
            c ^= ((verty_i > py) ^ (verty_j > py) && px - vertx_i < (py - verty_i) * (vertx_j - vertx_i) / (verty_j - verty_i));
        }

        return c;
    }

    /// <summary>
    /// Takes the offset from pivot, rotates it by the Euler angles in degrees and adds the pivot
    /// back.
    /// </summary>
    Vector3 RotatePointAroundPivot (Vector3 point, Vector3 pivot, Vector3 angle) {
        Vector3 dir = point - pivot;
        dir = Quaternion.Euler(angle) * dir;
        point = dir + pivot;
        return point;
    }

    #region Unity Flow

    /// <summary>
    /// Awake runs before any Start in the loaded scene, so Instance is ready for other objects'
    /// Start methods.
    /// </summary>
    private void Awake () {
        Instance = this;

        ServerConfig.Initialize(false);
    }

    #endregion

    /// <summary>
    /// Counts taps toward press mode; Start turns pressBuild on once the total is 10 or more.
    /// </summary>
    public void PressRoutine () {
        GlobalManager.GetInstance().pressTaps += 1;
    }

    /// <summary>
    /// Video-completion callback registered in Start; dispatches on the target chosen before the
    /// video was shown. In the game-over case the reward grows fivefold, for example 40 to 200, the
    /// counter animates between the two values, the offer and the pending No thanks button are
    /// removed, and GameoverAction pays out one second later.
    /// </summary>
    private void RewardedVideoCompleted () {
        if (rewardedVideoTarget == RewardedVideoTarget.SKIP) {
            SkipLevel();
        }
        if (rewardedVideoTarget == RewardedVideoTarget.GEMS_SHOP) {
            RewardGems(shopUI_GemsButton, GlobalManager.GetInstance().gemsPerVideo, "Shop", "gems-for-video");
            RefreshUnlockSkinButtonState();
        }
        if (rewardedVideoTarget == RewardedVideoTarget.GEMS_GAMEOVER) {
            int prev = remainingRewardGems;
            remainingRewardGems *= 5;
            multipliedGemsByWatchingVideo = true;
            gameoverRewardGemsContainer.transform.GetChild(1).GetComponent<TextCounterController>().Animate(prev, remainingRewardGems);
            gameoverClaimMoreButton.SetActive(false);
            gameoverNoThanksButton.SetActive(false);
            CancelInvoke("ShowNoThanks");
            Invoke("GameoverAction", 1f);
        }
    }

    public enum RewardedVideoTarget {
        SKIP, GEMS_SHOP, GEMS_GAMEOVER
    }

    /// <summary>
    /// Rebuilds the whole level state from PlayerPrefs after every scene load: screen fit, which
    /// goal to play, tutorial, background hue, skip offer, skin and bonus UI. SetupLevel must run
    /// after isPlayingBonus, bonusLevelNumber and levelOverdose are set, because it reads them to
    /// place the goal.
    /// </summary>
    private void Start () {
        
        CustomUtils.OnVideoCompleted = RewardedVideoCompleted;

        // Press mode is fixed for the rest of this scene at load time.
        pressBuild = GlobalManager.GetInstance().pressTaps >= 10;

        m_winChecker = new WinChecker(m_goalTexture, m_paperTexture);

        gameplayUI.SetActive(true);
        menuUI.SetActive(true);
        shopUI.SetActive(false);

        Application.targetFrameRate = 60;

        Input.multiTouchEnabled = false;

        // Screens wider than this width/height ratio make the canvas match height; narrower ones
        // shrink the multiplier instead. A ratio of 0.5 gives 0.5 / 0.5633803 ≈ 0.8875, so the
        // default camera size 5 becomes about 5.63.
        float edge = 0.5633803f;
        var aspectRatio = 1f * Screen.width / Screen.height;
        if (aspectRatio > edge) {
            gameoverUI.transform.parent.parent.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }
        else {
            cameraSizeAspectMultiplier = aspectRatio / edge;
        }

        shopCameraScale /= cameraSizeAspectMultiplier;
        defaultCameraSize /= cameraSizeAspectMultiplier;

        // Starts at the shop size; Update eases it back to defaultCameraSize.
        Camera.main.orthographicSize = shopCameraScale;

        levelNumber = PlayerPrefs.GetInt("level", 1);

        pickFrom = levelPack;

        if (levelNumber <= tutorialPack.levels.Count) {
            pickFrom = tutorialPack;
        }

        // Every levelsPerBonus-th level is a bonus level.
        if ((levelNumber % GlobalManager.GetInstance().levelsPerBonus) == 0) {
            isPlayingBonus = true;
            remainingUi.SetActive(false);
            bonusRemainingUi.SetActive(true);

            // With 5 levels per bonus, level 10 gives index 10 / 5 − 1 = 1, the second bonus
            // level.
            int bonusLevelIndex = Mathf.Max(0, Mathf.FloorToInt(levelNumber / GlobalManager.GetInstance().levelsPerBonus - 1));
            if (bonusLevelIndex >= bonusLevels.Count) {
                // Past the end of the list, bonus levels repeat in cycles of bonusLevels.Count.
                // Each cycle gets its own shuffle seeded by the cycle number, so the order is the
                // same on every run and no bonus repeats within a cycle. With 3 bonus levels and
                // index 7: seed 7 / 3 = 2, then entry 7 % 3 = 1 of that shuffle.
                int rseed = Mathf.FloorToInt(bonusLevelIndex / bonusLevels.Count);
                // The global random state is saved here and restored below, so this seeded draw
                // does not change later random values such as the next level's hue.
                UnityEngine.Random.State prevRand = UnityEngine.Random.state;
                UnityEngine.Random.InitState(rseed);
                List<int> availableIndexes = new List<int>();
                List<int> randomizedIndexes = new List<int>();
                for (int i = 0; i < bonusLevels.Count; i++) {
                    availableIndexes.Add(i);
                }

                for (int i = 0; i < bonusLevels.Count; i++) {
                    int rrand = UnityEngine.Random.Range(0, availableIndexes.Count);
                    rrand = Mathf.Clamp(rrand, 0, availableIndexes.Count - 1);
                    randomizedIndexes.Add(availableIndexes[rrand]);
                    availableIndexes.RemoveAt(rrand);
                }

                bonusLevelNumber = randomizedIndexes[bonusLevelIndex % bonusLevels.Count];
                UnityEngine.Random.state = prevRand;
            }
            else {
                bonusLevelNumber = bonusLevelIndex;
            }

            acc.gameObject.SetActive(false);
        }
        else {
            isPlayingBonus = false;
            remainingUi.SetActive(true);
            bonusRemainingUi.SetActive(false);
        }

        // Regular levels past the pack's loop are marked so SetupLevel rotates and may mirror
        // their goal.
        levelOverdose = (pickFrom.IsExceededLoop() && !isPlayingBonus);

        // A bonus level starts at stage bonusLevelStep, which is 0 after each scene load.
        SetupLevel(isPlayingBonus ? bonusLevels[bonusLevelNumber].stages[bonusLevelStep] : pickFrom.GetCurrentLevel());

        // The tutorial shows only on levels 1 and 3, outside press mode and outside looped levels;
        // level 3 switches the animation and text to multi-fold guidance.
        if (!levelOverdose) {
            if (levelNumber == 3 || levelNumber == 1) {
                if (!pressBuild) {
                    tutorial.SetActive(true);
                    if (levelNumber == 3) {
                        tutorial.transform.GetChild(0).GetComponent<Animator>().Play("Tutorial2_1");
                        tutorial.transform.GetChild(2).GetComponent<Text>().text = "fold multiple times\nto fit the goal";
                    }
                }
                else {
                    tutorial.SetActive(false);
                }
            }
            else {
                tutorial.SetActive(false);
            }
        }
        else {
            tutorial.SetActive(false);
        }

        // From level 2 on, the background takes the hue saved by IncrementLevelRoutine and keeps
        // the scene's own saturation and value.
        float colH, colS, colV;
        Color.RGBToHSV(Camera.main.backgroundColor, out colH, out colS, out colV);
        if (PlayerPrefs.GetInt("level", 1) > (1)) {
            Camera.main.backgroundColor = Color.HSVToRGB(PlayerPrefs.GetFloat("levelColor"), colS, colV);
        }

        levelLabelField.text = "level " + PlayerPrefs.GetInt("level", 1);

        // Skip is suggested only on regular levels, with a video ready, after at least
        // skipAttempts restarts; restartCount is reset whenever a level is won or skipped.
        if (!isPlayingBonus && CustomUtils.IsRewardedVideoReady() && PlayerPrefs.GetInt("restartCount", 0) >= GlobalManager.GetInstance().skipAttempts) {
            suggestSkip = true;
            Analytics.LevelSkipSuggestedEvent(m_currentLevel);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("skipoffer_level_" + levelNumber);
        }

        shop.RefreshSelectedSkin(true);

        if (shop.CanUnlockNewSkins()) {
            customizeButton.transform.GetChild(2).gameObject.SetActive(true);
        }
        else {
            customizeButton.GetComponent<Animator>().Play("Idle");
        }

        paper.SetSkin(shop.GetSelectedSkin().mat);
        paper.ResetShaders();

        // Bonus setup: label after 0.25 s, all boss pips dimmed, pips beyond the stage count
        // hidden, and every pip shifted right by 37.5 per hidden one. With 5 pips and 3 stages, 2
        // are hidden and all move by 75.
        if (isPlayingBonus) {
            Invoke("BonusLevelRoutine", 0.25f);
            for (int i = 0; i < bossHp.Length; i++) {
                bossHp[i].color = new Color(0, 0, 0, 0.25f);
            }

            float offsetStage = 0f;
            for(int i = 0; i < bossHp.Length; i ++) {
                if(i >= bonusLevels[bonusLevelNumber].stages.Length) {
                    offsetStage += 37.5f;
                    bossHp[i].gameObject.SetActive(false);
                }
            }

            for(int i = 0; i < bossHp.Length; i ++) {
                Vector2 newPos = bossHp[i].GetComponent<RectTransform>().anchoredPosition;
                newPos.x += offsetStage;
                bossHp[i].GetComponent<RectTransform>().anchoredPosition = newPos;
            }

            GenerateBg();
        }

        // Diff 0 only redraws the current gem total.
        RefreshGems(0);

        noAdsButton.SetActive(CustomUtils.AdsEnabled());
        if (Application.platform == RuntimePlatform.Android) {
            restoreButton.SetActive(false);
        }
        hiddenItem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Copies the goal contour into the level line, hands the goal to WinChecker and places the
    /// accuracy label and gem bump at the contour's average position. Called from Start for the
    /// first goal and from FoldComplete for each later bonus stage.
    /// </summary>
    private void SetupLevel (LevelData currLevel) {
        m_currentLevel = currLevel;

        level.positionCount = m_currentLevel.goalContour.Count;

        completePercentage = GlobalManager.GetInstance().passrate;

        // Looped regular levels use the angle (90, 180 or 270) and flip saved by
        // IncrementLevelRoutine; the flip mirrors x before the rotation about z.
        int randomizedLevelAngle = PlayerPrefs.GetInt("randomizedLevelAngle", 90);
        bool levelFlip = PlayerPrefs.GetInt("levelFlip", 0) == 1;

        Vector3 target = Vector3.zero;

        for (int i = 0; i < m_currentLevel.goalContour.Count; i++) {
            if (levelOverdose && !isPlayingBonus) {
                var oldPos = m_currentLevel.goalContour[i];
                if(levelFlip) {
                    oldPos.x *= -1;
                }
                level.SetPosition(i, Quaternion.Euler(0, 0, randomizedLevelAngle) * (oldPos));
            }
            else{
                level.SetPosition(i, m_currentLevel.goalContour[i]);
            }
            // Sum of the drawn points, divided by the count below; it uses the transformed points,
            // so the centre follows any rotation.
            target += level.GetPosition(i);
        }

        // UpdateGoal runs only after every position is set, since it receives the finished line.
        m_goalMeshDebug.mesh = m_winChecker.UpdateGoal(level, m_currentLevel);

        target /= level.positionCount;
        acc.transform.position = (Vector2)target;
        acc.color = new Color(1, 1, 1, 0);

        gemsBumpParticle.transform.position = target;

        // Later bonus stages hide the goal and play the start-line fill instead; LevelStarted is
        // what shows the goal line again and restarts its scroll timer.
        if (isPlayingBonus && bonusLevelStep > 0) {
            level.gameObject.SetActive(false);
            levelStartLine.gameObject.SetActive(true);
            levelStartLine.loop = false;
            levelStartLine.GetComponent<FillingLineController>().Animate();
            level.material.SetTextureOffset("_MainTex", new Vector2(0, 0));
        }
        else {
            levelStartLine.gameObject.SetActive(false);
        }
    }

    public void LevelStarted () {
        timeOffset = Time.time;
        level.gameObject.SetActive(true);
    }

    /// <summary>
    /// Lays an 11 × 11 grid of background tiles (c and r both run 0 to 10) across −7..7 on each
    /// axis, 1.4 apart, with even rows shifted 0.7 right, at z 400. Each tile takes the background
    /// colour with value lowered by 0.05, and the sprite cycles with the level number. The prefab
    /// is hidden afterwards, so only the copies stay visible.
    /// </summary>
    private void GenerateBg () {
        float width = 7;
        float height = 7;
        int count = 10;

        bgPrefab.GetComponent<SpriteRenderer>().sprite = bgSprites[levelNumber % bgSprites.Length];

        for (int c = 0; c <= count; c++) {
            for (int r = 0; r <= count; r++) {
                GameObject bg = Instantiate(bgPrefab);
                bg.transform.position = new Vector3(-width + (((width * 2) / count) * c) + ((r % 2 == 0) ? ((width * 2f / count) / 2f) : 0f), -height + (((height * 2) / count) * r), 400);
                float colH, colS;
                float v = 0f;
                Color.RGBToHSV(Camera.main.backgroundColor, out colH, out colS, out v);
                bg.GetComponent<SpriteRenderer>().color = Color.HSVToRGB(colH, colS, v - 0.05f);
            }
        }
        bgPrefab.SetActive(false);
    }

    /// <summary>
    /// Called after each fold. Regular levels spend one fold and dim the spent icons. The overlap
    /// then decides: a pass, or a fold ending inside the 0.5 s grace window, wins or advances a
    /// bonus stage; running out of folds fails; a failing fold on a bonus level is undone. Bonus
    /// levels never spend folds, so they cannot fail this way.
    /// </summary>
    public void FoldComplete () {
        // The level 3 tutorial moves to its second step after the first fold and closes after the
        // second; the level 1 tutorial closes after the first fold.
        if (!levelOverdose) {
            if (levelNumber == 1 || levelNumber == 3) {
                if (!pressBuild) {
                    if (levelNumber == 3) {
                        if (folds == 5) {
                            tutorial.transform.GetChild(0).GetComponent<Animator>().Play("Tutorial2_2");
                        }
                    }
                    if (folds < 5 || levelNumber == 1) {
                        tutorial.gameObject.SetActive(false);
                    }
                }
            }
        }

        if (!isPlayingBonus) {
            TapticPlugin.TapticManager.Impact(ImpactFeedback.Light);

            folds -= 1;

            // Icon i stays white while more than i folds remain; with 3 left, icons 0 to 2 are
            // white and the rest faded.
            for (int i = 0; i < foldIcons.Length; i ++) {
                foldIcons[i].color = (folds > i) ? Color.white : new Color(1, 1, 1, 0.25f);
            }
        }

        if (CheckOverlapPercentage() >= completePercentage || sinceWinTime > 0) {
            if (isPlayingBonus) {
                if (!Input.GetKey(KeyCode.Space)) {
                    // Holding Space skips the scripted finishing fold, and a zero
                    // bonusGoalPosition means that stage has none.
                    if (!bonusLevels[bonusLevelNumber].stages[bonusLevelStep].bonusGoalPosition.Equals(Vector3.zero)) {
                        paper.FinishFold(
                            bonusLevels[bonusLevelNumber].stages[bonusLevelStep].bonusGoalPosition,
                            bonusLevels[bonusLevelNumber].stages[bonusLevelStep].bonusGoalPinPosition);
                    }
                }
            }

            // Incremented on every win, regular levels included; on a bonus level it counts
            // cleared stages, which the pips below read.
            bonusLevelStep += 1;
            // Ends the level on any regular win or after the last bonus stage; otherwise the next
            // stage's goal is loaded into the same scene.
            if (!isPlayingBonus || bonusLevelStep == bonusLevels[bonusLevelNumber].stages.Length) {
                if (isPlayingBonus) {
                    // Update then glides paper and lines toward the negated bounds centre plus
                    // 0.75 up.
                    levelCompletePaperPosDiff = level.GetComponent<Renderer>().bounds.center;
                    canLerpPaper = true;

                    paper.OnBossFinished();

                    var posOrigin = paper.transform.position + (Vector3.up * 0.75f);

                    posOrigin.x = 0;
                    posOrigin.z = Camera.main.transform.position.z + 10;

                    bonusLevelSkin.transform.position = posOrigin;

                    Sprite texture = bonusLevels[bonusLevelNumber].texture;
                    bonusLevelSkin.sprite = texture;

                    Vector3 texSize = texture.bounds.size;
                    Bounds unityMeshSize = paper.GetBounds();
                    var maxSize = Mathf.Max(unityMeshSize.size.x, unityMeshSize.size.y);

                    // The finished-bonus sprite is scaled in proportion to the larger side of the
                    // paper's bounds, times 1.04.
                    var sizeScale = maxSize / 3.022673f;

                    float scaleDampen = 1.04f;

                    bonusLevelSkin.transform.localScale = bonusLevelSkin.transform.localScale * (sizeScale * scaleDampen);

                    if (hiddenItem.activeSelf) hiddenItem.SetActive(false);
                }
                levelCompletedLine.GetComponent<FillingLineController>().Animate();
                paper.Lock();
                playing = false;
                level.startColor = level.endColor = Color.green;

                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game");
            }
            else {
                SetupLevel(bonusLevels[bonusLevelNumber].stages[bonusLevelStep]);
            }

            if (isPlayingBonus) {
                TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);

                for (int i = 0; i < bossHp.Length; i++) {
                    // Pips for cleared stages turn white.
                    bossHp[i].color = bonusLevelStep > i ? Color.white : new Color(0, 0, 0, 0.25f);
                }
                // Short zoom-in; Update eases the camera back.
                Camera.main.orthographicSize = 4.85f / cameraSizeAspectMultiplier;

                gemsBumpParticle.Emit(10);
            }
        }
        else if (folds == 0) {
            // Out of folds without a pass: the paper is shown dead, input is locked and the fail
            // UI is raised.
            paper.Die();
            paper.Lock();
            playing = false;
            FailRoutine();
            restartButton.GetComponent<Animator>().Play("Feature", -1, 0);

            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game");
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("failed_percentage", CheckOverlapPercentage());
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
                GameAnalyticsSDK.GAProgressionStatus.Fail, 
                "game", 
                "level" + levelNumber, 
                (int) CheckOverlapPercentage());
        }
        else if (isPlayingBonus) {
            // Bonus stages allow unlimited attempts, so a failing fold is reverted.
            paper.RevertFold();
        }
    }

    /// <summary>
    /// Sends the failure analytics only once per scene but replays the out-of-moves label on every
    /// call; Update calls it again on each tap after failing.
    /// </summary>
    public void FailRoutine () {
        if (!m_levelFailed) {
            Analytics.LevelFailedEvent(m_currentLevel);
        }

        m_levelFailed = true;

        outOfMovesLabel.SetActive(true);
        outOfMovesLabel.GetComponent<Animator>().Play("Appear", -1, 0f);
        
        gameoverRestartButton.SetActive(true);
    }

    public void BonusLevelRoutine () {
        bonusLevelLabel.SetActive(true);
        bonusLevelLabel.GetComponent<Animator>().Play("Appear", -1, 0);
        bonusLevelLabel.GetComponent<Text>().text = "bonus!";
    }

    /// <summary>
    /// hide is handed to the label's Animator; WinRoutine passes false when showing the bonus
    /// level's name.
    /// </summary>
    public void BonusLevelReveal (string message, bool hide = true) {
        bonusLevelLabel.SetActive(true);
        bonusLevelLabel.GetComponent<Animator>().SetBool("hide", hide);
        bonusLevelLabel.GetComponent<Animator>().Play("Appear", -1, 0);
        bonusLevelLabel.GetComponent<Text>().text = message;
    }

    /// <summary>
    /// Shows the win screen: promo square, zoom, particles and a level label in the background
    /// colour. Progress is written through IncrementLevelRoutine before any reward is claimed.
    /// </summary>
    public void WinRoutine () {
        restartButton.GetComponent<Button>().interactable = false;

        if (Application.platform == RuntimePlatform.IPhonePlayer && CustomUtils.AdsEnabled() && levelNumber % GlobalManager.GetInstance().levelsPerKetchappSquare == 0 && !isPlayingBonus) {
            KetchappPromo.ShowSquare(telbetorSquarePos.transform.position, Camera.main);
        }

        Camera.main.orthographicSize = 4.5f / cameraSizeAspectMultiplier;

        Analytics.LevelCompleteEvent(m_currentLevel, (int)CheckOverlapPercentage());

        Vector3 particlePos = winParticle.transform.position;
        particlePos.x = 0;
        particlePos.y = -0.93f;
        winParticle.transform.position = particlePos;
        
        winParticle.Play();
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);

        gameoverUI.SetActive(true);

        gameoverUI_Label.text = "level " + PlayerPrefs.GetInt("level", 1) + "\n<color='#" + ColorUtility.ToHtmlStringRGB(Camera.main.backgroundColor) + "'>complete!</color>";

        // The no-ads offer appears on about 75% of regular wins after level 3, and only if ads are
        // on.
        if(!isPlayingBonus && UnityEngine.Random.value > 0.25f && levelNumber > 3) {
            gameoverUI_noAdsButton.SetActive(CustomUtils.AdsEnabled());
        }

        IncrementLevelRoutine();

        Invoke("SecondaryTaptic", 0.1f);

        // Every levelsPerEarnMore-th level and every bonus level offer the video multiplier, with
        // No thanks shown after 3 s; otherwise, or with no video ready, the plain claim button
        // appears.
        if(CustomUtils.IsRewardedVideoReady()) {
            if(levelNumber % GlobalManager.GetInstance().levelsPerEarnMore == 0 || isPlayingBonus) {
                if(isPlayingBonus) {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ClaimMoreBonus:Suggest");
                }
                else {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ClaimMore:Suggest");
                }
                gameoverClaimMoreButton.SetActive(true);
                Invoke("ShowNoThanks", 3f);
            }
            else {
                gameoverClaimButton.SetActive(true);
            }
        }
        else {
            gameoverClaimButton.SetActive(true);
        }

        // On bonus-cadence levels the rating prompt is shown only while GlobalManager's
        // askedForReview is false and the player has not rated.
        if (levelNumber % GlobalManager.GetInstance().levelsPerBonus == 0) {
            if (!GlobalManager.GetInstance().askedForReview) {
                if (PlayerPrefs.GetInt("RatedUs?", 0) == 0) {
                    ShowRateUsAndroid();
                }
                GlobalManager.GetInstance().askedForReview = true;
            }
        }

        // Regular wins lose 10% of the reward per percent of overlap below 100, with overlap
        // floored at 98: 50 gems at 98% gives 50 − (int)(50 × 0.1 × 2) = 40, and anything under
        // 98% pays the same 40. Bonus wins pay double.
        remainingRewardGems = GlobalManager.GetInstance().gemsPerLevel;
        if (!isPlayingBonus) {
            remainingRewardGems -= (int) (GlobalManager.GetInstance().gemsPerLevel * 0.1f * (100 - Mathf.Clamp((int) CheckOverlapPercentage(), 98, 100)));
        }
        else {
            remainingRewardGems *= 2;
        }
        gameoverRewardGemsContainer.transform.GetChild(1).GetComponent<TextCounterController>().Animate(0, remainingRewardGems);

        // Bonus wins swap the paper for the finished bonus sprite and hide the regular label and
        // backdrop image.
        if (isPlayingBonus) {
            BonusLevelReveal(bonusLevels[bonusLevelNumber].name, false);
            gameoverUI_Label.gameObject.SetActive(false);
            bonusLevelLabelField.text = "level complete!";
            gameoverUI.GetComponent<Image>().enabled = false;
            paper.gameObject.SetActive(false);
            bonusLevelSkin.gameObject.SetActive(true);
        }
    }

    public void ShowRateUsAndroid() {
        Instantiate(m_rateUsPrefab);
    }

    void ShowNoThanks () {
        gameoverNoThanksButton.SetActive(true);
    }

    public void OnRewardFreeGemsForNotification () {

    }

    /// <summary>
    /// Waits before asking for notification permission.
    /// </summary>
    IEnumerator AskForNotificationWithDelay (float delay) {
        yield return new WaitForSeconds(delay);
        NotificationBoss.Init();
    }

    /// <summary>
    /// Writes the next level's progress to PlayerPrefs: level number + 1, a random background hue,
    /// restart count reset, a goal angle of 90, 180 or 270 (Range(1, 4) excludes 4) and a 50% flip.
    /// Only regular levels advance the pack, since bonus levels are not drawn from it.
    /// </summary>
    void IncrementLevelRoutine () {
        // From level 3 on, asks for notification permission 1.8 s later if it is not yet allowed.
        if(levelNumber >= 3 && !NotificationBoss.IsAllowedToNotify()) {
            StartCoroutine(AskForNotificationWithDelay(1.8f));
        }

        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game", "level" + levelNumber);
        PlayerPrefs.SetInt("level", PlayerPrefs.GetInt("level", 1) + 1);
        PlayerPrefs.SetFloat("levelColor", UnityEngine.Random.value);
        PlayerPrefs.SetInt("restartCount", 0);

        PlayerPrefs.SetInt("randomizedLevelAngle", UnityEngine.Random.Range(1, 4) * 90);
        PlayerPrefs.SetInt("levelFlip", UnityEngine.Random.value > 0.5f ? 1 : 0);

        if (!isPlayingBonus) {
            pickFrom.SwitchToNextLevel();
        }
    }

    void SecondaryTaptic () {
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);
    }

    private void OnApplicationPause (bool paused) {
        if(paused) {
            Analytics.ApplicationPauseEvent();
        }
        else {
            Analytics.ApplicationResumeEvent();
        }
    }

    private void OnApplicationQuit () {
        Analytics.ApplicationQuitEvent();
    }

    /// <summary>
    /// Reloads scene 0, so Start runs again on a fresh controller and rebuilds the level from
    /// PlayerPrefs; every in-memory field of this instance is lost. An interstitial is shown first
    /// when allowed and ready.
    /// </summary>
    public void Restart () {
        if (CustomUtils.CanShowAds() && CustomUtils.IsInterstitielReady()) {
            CustomUtils.ShowInterstitiel();
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer && CustomUtils.AdsEnabled()) {
            KetchappPromo.RemoveSquare();
            // On promo levels the square is fetched again before the reload.
            if (levelNumber % GlobalManager.GetInstance().levelsPerKetchappSquare == 0) {
                KetchappPromo.FetchSquare();
            }
        }

        GC.Collect();

        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Counts this restart toward the skip suggestion checked in Start.
    /// </summary>
    public void RestartLevel () {
        Analytics.LevelRestartEvent(m_currentLevel);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("restart_level_" + levelNumber);
        PlayerPrefs.SetInt("restartCount", PlayerPrefs.GetInt("restartCount", 0) + 1);
        Restart();
    }

    /// <summary>
    /// Handles the end screen: after a failure it restarts the level; after a win it pays
    /// remainingRewardGems and reloads once the gem animation length returned by RewardGems has
    /// passed.
    /// </summary>
    public void GameoverAction () {
        if (m_levelFailed) {
            RestartLevel();
        }
        else {
            string rewardItemId = "lvl-complete-reward";
            if (isPlayingBonus) {
                rewardItemId = "lvl-complete-reward-bonus";
            }
            // The item id records whether the payout was multiplied by a video and whether it came
            // from a bonus level.
            if (multipliedGemsByWatchingVideo) {
                rewardItemId = "lvl-complete-mult-reward";
                if (isPlayingBonus) {
                    rewardItemId = "lvl-complete-mult-reward-bonus";
                }
            }

            Invoke("Restart", RewardGems(
                gameoverRewardGemsContainer.transform.GetChild(1).GetChild(0).gameObject,
                remainingRewardGems,
                "Gameplay",
                rewardItemId));

            // Claiming while No thanks is visible is logged as declining the multiplier; the video
            // path hides that button first, so it is not logged there.
            if(this.gameoverNoThanksButton.activeSelf) {
                if(isPlayingBonus) {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ClaimMoreBonus:Deny");
                }
                else {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ClaimMore:Deny");
                }
            }

            // Hiding the buttons stops a second claim during the delay before Restart.
            gameoverClaimButton.SetActive(false);
            gameoverClaimMoreButton.SetActive(false);
            gameoverNoThanksButton.SetActive(false);
        }
    }

    /// <summary>
    /// In press mode skipping is immediate; otherwise it happens when the video completes.
    /// </summary>
    public void TrySkipLevel () {
        rewardedVideoTarget = RewardedVideoTarget.SKIP;
        if (pressBuild) {
            SkipLevel();
        }
        else {
            CustomUtils.ShowRewardedVideo();
        }
    }

    /// <summary>
    /// Advances progress exactly as a win does, without a reward, then reloads.
    /// </summary>
    public void SkipLevel () {
        Analytics.LevelSkippedEvent(m_currentLevel);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("skip_level_" + levelNumber);
        IncrementLevelRoutine();
        Restart();
    }

    /// <summary>
    /// Recomputed from the paper on every call; Update calls it every frame while playing.
    /// </summary>
    private float CheckOverlapPercentage () {
        return m_winChecker.CalculateWinPercentage(paper);
    }

    /// <summary>
    /// Per-frame input and animation, including the live overlap check that feeds the grace timer.
    /// </summary>
    private void Update () {
        levelTime += Time.deltaTime;

        bool uiInputAllowed = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null;

        // After failing, each tap outside selected UI replays the fail label.
        if (folds == 0 && m_levelFailed && uiInputAllowed && Input.GetMouseButtonDown(0)) {
            FailRoutine();
        }

        if (!playing) {
            // && binds tighter than ||, so on levels 1 to 3 play starts without a tap, while later
            // levels wait for a tap not on selected UI; either way only from the menu and never in
            // the shop.
            if(Input.GetMouseButtonDown(0) && uiInputAllowed || levelNumber <= 3) {
                if(!shopUI.activeSelf && menuUI.activeSelf) {
                    if(Application.platform == RuntimePlatform.IPhonePlayer && levelNumber > 3) {
                        GlobalManager.GetInstance().LockKetchappPromo();
                    }
                    menuUI.SetActive(false);
                    Analytics.LevelStartEvent(m_currentLevel);
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "game");
                    GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "game", "level" + levelNumber);
                    restartButton.SetActive(true);
                    playing = true;
                }
            }
        }

        if(!m_levelFailed && level.gameObject.activeSelf) {
            // Scrolls the goal line's texture left one unit per second since LevelStarted.
            level.material.SetTextureOffset("_MainTex", new Vector2(0 - (Time.time - timeOffset), 0));
        }

        // The camera always eases back to defaultCameraSize, twice as fast in the shop, so the
        // sizes set elsewhere act as short zooms.
        if (shopUI.activeSelf) {
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, defaultCameraSize, Time.deltaTime * 8);
        }
        else {
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, defaultCameraSize, Time.deltaTime * 4);
        }

        if (canLerpPaper) {
            Vector3 paperPos = paper.transform.position;
            // The paper glides toward −levelCompletePaperPosDiff + 0.75 up at z 0, and the goal
            // and completed lines follow at z −499.
            paperPos = Vector3.Lerp(paperPos, (levelCompletePaperPosDiff * -1) + (Vector3.up * 0.75f), Time.deltaTime * 4f);

            Vector3 newPaperPos = paperPos;
            newPaperPos.z = 0;
            paper.transform.position = newPaperPos;

            newPaperPos.z = -499;
            level.transform.position =
                levelCompletedLine.transform.position =
                    newPaperPos;
        }

        Color accCache = acc.color;

        if (playing) {
            float baseAcc = CheckOverlapPercentage();
            // At or above the pass rate the line and label turn green and the grace timer restarts
            // at 0.5 s; below it the timer runs down to 0 and they turn white.
            if(baseAcc >= completePercentage) {
                sinceWinTime = 0.5f;
                level.startColor = level.endColor = accCache = Color.green;
            }
            else {
                if(sinceWinTime >= 0) {
                    sinceWinTime -= Time.deltaTime;
                    sinceWinTime = Mathf.Clamp(sinceWinTime, 0, float.MaxValue);
                }
                level.startColor = level.endColor = accCache = Color.white;
            }
            acc.text = "" + (int)baseAcc + "%";
        }

        // The accuracy label fades in only while a finger is held during play.
        if (playing && Input.GetMouseButton(0) && uiInputAllowed) {
            accCache.a = 1;
        }
        else {
            accCache.a = 0;
        }
        acc.color = Color.Lerp(acc.color, accCache, Time.deltaTime * 8f);

        // The skip button slides to y −55 when suggested and stays at 155 otherwise.
        float targetHeight = suggestSkip ? -55 : 155;

        skipButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, Mathf.Lerp(skipButton.GetComponent<RectTransform>().anchoredPosition.y, targetHeight, Time.deltaTime * 4));

        // A failed goal line fades toward dark gray.
        if(!playing && folds == 0 && m_levelFailed) {
            level.endColor = Color.Lerp(level.endColor, new Color(0.25f, 0.25f, 0.25f), Time.deltaTime);
            level.startColor = level.endColor;
        }

        // Press mode: a finger marker appears at the touch at scale 0.5, follows the pointer and
        // shrinks to 0 on release or outside play.
        if (pressBuild) {
            if (Input.GetMouseButtonUp(0)) {
                targetFingerScale = 0;
            }
            if (Input.GetMouseButtonDown(0)) {
                Vector3 fingerWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                fingerWorldPos.z = -499.5f;
                pressFinger.transform.position = fingerWorldPos;
                targetFingerScale = 0.5f;
            }
            if (!playing) {
                targetFingerScale = 0f;
            }
            if (Input.GetMouseButton(0)) {
                Vector3 shouldBePos = pressFinger.transform.position;
                shouldBePos = Vector3.Lerp(shouldBePos, Camera.main.ScreenToWorldPoint(Input.mousePosition), Time.deltaTime * 16f);
                shouldBePos.z = -499.5f;
                pressFinger.transform.position = shouldBePos;
            }
            pressFinger.transform.localScale = Vector3.Lerp(pressFinger.transform.localScale, Vector3.one * targetFingerScale, Time.deltaTime * 8f);
        }

        if(playing && !menuUI.activeSelf && hiddenItem.activeSelf) {
            // The hidden item counts as found once its x/y point is no longer inside the paper;
            // the flag makes the heavy haptic and the delayed reward happen only once.
            if(!paper.IsPointInsidePaper(new Vector2(hiddenItem.transform.position.x, hiddenItem.transform.position.y))) {
                if(!hiddenItemCollected) {
                    TapticPlugin.TapticManager.Impact(ImpactFeedback.Heavy);
                    hiddenItemCollected = true;
                    Invoke("RewardHidden", 1f);
                    hiddenItem.transform.GetChild(0).gameObject.SetActive(true);
                    Vector3 pos = hiddenItem.transform.position;
                    pos.z = -100;
                    hiddenItem.transform.position = pos;
                    SpriteRenderer sr1 = hiddenItem.transform.GetChild(1).GetComponent<SpriteRenderer>();
                    SpriteRenderer sr2 = hiddenItem.transform.GetChild(2).GetComponent<SpriteRenderer>();
                    sr1.sortingOrder += 5;
                    sr2.sortingOrder += 5;
                }
            }

            if(hiddenItemCollected) {
                // After collection the item grows to 1.75 while its first sprite shrinks and its
                // second fades to white.
                hiddenItem.transform.localScale = Vector3.Lerp(hiddenItem.transform.localScale, Vector3.one * 1.75f, Time.deltaTime * 4f);
                hiddenItem.transform.GetChild(1).localScale = Vector3.Lerp(hiddenItem.transform.GetChild(1).localScale, Vector3.one * 0.2f, Time.deltaTime * 8f);
                hiddenItem.transform.GetChild(2).GetComponent<SpriteRenderer>().color = Color.Lerp(hiddenItem.transform.GetChild(2).GetComponent<SpriteRenderer>().color, Color.white, Time.deltaTime * 6f);
            }
        }
    }

    /// <summary>
    /// Runs 1 s after collection: hides the item and pays 5 gems from its position.
    /// </summary>
    void RewardHidden () {
        TapticPlugin.TapticManager.Impact(ImpactFeedback.Medium);
        hiddenItem.SetActive(false);
        RewardGemsOnce(hiddenItem, "Gameplay", "hidden-item");
    }
}
