/*
 * Runs the game headless from a console. Main takes the platform named after --platform, or
 * IPhonePlayer, and Start registers GameScene.Build as scene 0, loads it and steps two frames.
 * Each non-blank input line then goes to Command, and ScreenText prints the result. Command turns
 * taps, drags, button presses, waits and pause toggles into touches given to the engine, direct
 * button clicks and fixed 1/60 s frames. GameScene builds the object tree and wires
 * GameController's public and private fields, parsing Levels.json once into static packs that
 * later builds reuse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Ketchapp;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    public static void Main (string[] args) {
        // A trailing --platform with nothing after it also falls back to IPhonePlayer, because the
        // index check needs one more argument.
        int i = Array.IndexOf(args, "--platform");
        Start(i >= 0 && i + 1 < args.Length ? args[i + 1] : "IPhonePlayer");
        Console.WriteLine(ScreenText());
        string line;
        // Stops at end of input or at a line that trims to quit; blank lines are skipped without a
        // command or a new printout.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
            if (line.Trim() != "") {
                Command(line);
                Console.WriteLine(ScreenText());
            }
        }
        // Both ways out of the loop end here. The engine is told to quit on end of input as well
        // as on a typed quit, which never reaches Command inside the loop.
        Command("quit");
    }

    public static void Start (string platform) {
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // RuntimePlatform member, so a misspelt platform stops the run before the scene loads.
        Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), platform);
        EngineHost.RegisterScene(0, GameScene.Build);
        SceneManager.LoadScene(0);
        Frames(2);
    }

    /// <summary>
    /// Each frame advances game time by exactly 1/60 s, whatever real time has passed; n of zero or
    /// less steps nothing.
    /// </summary>
    static void Frames (int n) {
        for (int i = 0; i < n; i++) {
            EngineHost.Frame(1f / 60);
        }
    }

    /// <summary>
    /// Touches are given in world units and converted to screen pixels with the main camera. Each
    /// call holds or releases for one frame.
    /// </summary>
    static void Touch (bool held, Vector3 world) {
        EngineHost.SetTouch(held, Camera.main.WorldToScreenPoint(world));
        Frames(1);
    }

    public static void Command (string line) {
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Tokens that do not parse as invariant-culture floats are dropped, so the numbers shift
        // left. "tap 1 x 2" yields n = [1, 2] and is still a tap, while "tap 1,5 2" yields only
        // [2] and is rejected.
        float[] n = a.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN)
            .Where(v => !float.IsNaN(v)).ToArray();
        // The first argument as raw text, or empty when there is none; press, gdpr and promo match
        // on it.
        string arg = a.Length > 1 ? a[1] : "";
        // The line must hold at least one non-space token, or a[0] throws; Main passes only lines
        // that are not blank.
        switch (a[0]) {
            // The when guards count parsed numbers, so too few or too many fall through to the
            // unknown-command message, e.g. "tap 3" or "wait 1 2".
            case "tap" when n.Length == 2:
                Touch(true, new Vector3(n[0], n[1]));
                // Press and release at the same point take two frames: one held, one released.
                Touch(false, new Vector3(n[0], n[1]));
                break;
            case "drag" when n.Length == 4:
                Vector3 from = new Vector3(n[0], n[1]), to = new Vector3(n[2], n[3]);
                // Thirteen held samples, i = 0 to 12, run from start to end, so "drag 0 0 1.2 0"
                // moves the finger 0.1 units per frame. The end is then held once more before the
                // release, 15 frames in all.
                for (int i = 0; i <= 12; i++) {
                    Touch(true, Vector3.Lerp(from, to, i / 12f));
                }
                Touch(true, to);
                Touch(false, to);
                break;
            case "press" when a.Length == 2:
                Press(arg);
                break;
            case "wait" when n.Length == 1:
                // Seconds become frames at 60 per second: "wait 0.5" steps 30 frames, and a
                // negative time steps none.
                Frames((int)Math.Round(n[0] * 60));
                break;
            case "pause":
            case "resume":
                // Any tokens after pause or resume are ignored.
                EngineHost.Pause(a[0] == "pause");
                Frames(1);
                break;
            // Only lowercase yes or no are accepted; anything else is reported as unknown.
            case "gdpr" when arg == "yes" || arg == "no":
                KetchappPromo.AnswerGDPR(arg == "yes");
                break;
            case "promo" when arg == "close":
                KetchappPromo.ClosePromotion();
                break;
            case "quit":
                // Reached from Main's last call and from lines such as "quit now", which Main does
                // not treat as its quit line.
                EngineHost.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// Matches by GameObject name and takes the first button found when several share it. The
    /// listeners are invoked directly rather than through a touch, so nothing on screen has to be
    /// hit, and two frames follow before the printout.
    /// </summary>
    static void Press (string name) {
        Button b = Object.FindObjectsOfType<Button>().FirstOrDefault(x => x.gameObject.name == name);
        if (b == null) {
            Console.WriteLine("no button on screen: " + name);
        }
        else if (!b.interactable) {
            Console.WriteLine("button disabled: " + name);
        }
        else {
            b.onClick.Invoke();
            Frames(2);
        }
    }

    /// <summary>
    /// Lists UI texts, then text meshes, then line renderers that have points, then every button
    /// with its state. Each group comes in the order the engine returns its objects.
    /// </summary>
    public static string ScreenText () {
        var sb = new StringBuilder("== screen ==");
        foreach (Text t in Object.FindObjectsOfType<Text>()) {
            AddText(sb, t.gameObject.name, t.text);
        }
        foreach (TextMesh t in Object.FindObjectsOfType<TextMesh>()) {
            AddText(sb, t.gameObject.name, t.text);
        }
        foreach (LineRenderer l in Object.FindObjectsOfType<LineRenderer>()) {
            if (l.positionCount > 0) {
                sb.Append("\nline " + l.gameObject.name + ":");
                for (int i = 0; i < l.positionCount; i++) {
                    // Coordinates get at most two decimals and a dot, whatever the machine
                    // culture: a point at (1.5, -0.333) prints as " (1.5 -0.33)".
                    sb.Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.##} {1:0.##})", l.GetPosition(i).x, l.GetPosition(i).y));
                }
            }
        }
        foreach (Button b in Object.FindObjectsOfType<Button>()) {
            // Disabled buttons are still listed and marked, matching what Press reports for them.
            sb.Append("\nbutton " + b.gameObject.name + (b.interactable ? "" : " (disabled)"));
        }
        return sb.ToString();
    }

    static void AddText (StringBuilder sb, string name, string text) {
        if (!string.IsNullOrEmpty(text)) {
            // Rich-text tags such as <b> are stripped and newlines become spaces, so each text
            // stays on one output line; null or empty texts are left out.
            sb.Append("\ntext " + name + ": " + Regex.Replace(text, "<[^>]*>", "").Replace("\n", " "));
        }
    }
}

public static class GameScene
{
    /// <summary>
    /// Parsed once per process. Rebuilding the scene reuses the same pack and level objects.
    /// </summary>
    static LevelPack s_tutorial, s_main;
    static List<BonusLevel> s_bonus;

    public static void Build () {
        if (s_main == null) {
            LoadLevels();
        }
        // GlobalManager and CustomIAP share one object.
        Go("GlobalManager", null, true, typeof(GlobalManager), typeof(CustomIAP));
        Camera cam = C<Camera>("Main Camera");
        cam.orthographic = true;
        cam.orthographicSize = 5;
        cam.backgroundColor = new Color(0.33f, 0.62f, 0.86f);
        cam.transform.position = new Vector3(0, 0, -10);
        Go("EventSystem", null, true, typeof(EventSystem));
        Go("GlobalShaders", null, true, typeof(GlobalShaders));

        Paper paper = C<Paper>("Paper");
        ShopController shop = C<ShopController>("Shop");
        // The order matters. SelectSkin gets the index in this array, and ShopController treats
        // the first entry as always unlocked. Pack is set from the count before each add, so
        // Paper, Dragon, PirateMap and Newspaper are pack 1 and the other three pack 2.
        string[] skins = { "Paper", "Dragon", "PirateMap", "Newspaper", "Cloth", "Candy", "Stamp" };
        shop.skins = new List<ShopController.Skin>();
        foreach (string s in skins) {
            // Each skin gets its own material on the Paper shader, named after the skin.
            var mat = new Material(Shader.Find("Paper"));
            mat.name = s;
            shop.skins.Add(new ShopController.Skin { name = s, mat = mat, pack = shop.skins.Count < 4 ? 1 : 2 });
        }

        GameController gc = C<GameController>("GameController");
        gc.paper = paper;
        gc.shop = shop;
        gc.tutorialPack = s_tutorial;
        gc.levelPack = s_main;
        gc.levels = s_main.levels;
        gc.bonusLevels = s_bonus;
        gc.accuracyDots = new List<Vector3>();
        // Private fields are written by reflection through Set; each name must match a
        // GameController field exactly.
        Set(gc, "m_levelPack", s_main);
        Set(gc, "m_goalMeshDebug", C<MeshFilter>("goalMeshDebug"));
        Set(gc, "m_goalTexture", new RenderTexture(64, 64, 0));
        Set(gc, "m_paperTexture", new RenderTexture(64, 64, 0));
        // The rate-us template sits under an inactive Prefabs object, so it stays hidden while
        // GameController holds it.
        Set(gc, "m_rateUsPrefab", Txt("RateUs", Go("Prefabs", null, false), "rate us?").gameObject);

        // level is a plain line. The completed and start lines each get a FillingLineController
        // that copies level's points when animated and calls WinRoutine or LevelStarted once
        // filled.
        gc.level = Line("level", null, null);
        gc.levelCompletedLine = Line("levelCompletedLine", gc.level, gc.WinRoutine);
        gc.levelStartLine = Line("levelStartLine", gc.level, gc.LevelStarted);
        gc.acc = C<TextMesh>("acc");
        gc.winParticle = C<ParticleSystem>("winParticle");
        gc.gemsBumpParticle = C<ParticleSystem>("gemsBumpParticle");
        gc.gemsEmitter = C<ParticleSystem>("gemsEmitter");
        gc.pressFinger = C<SpriteRenderer>("pressFinger").gameObject;
        gc.bgPrefab = C<SpriteRenderer>("bgPrefab").gameObject;
        // Two blank 64 by 64 sprites each for the backgrounds and the more-button skins.
        gc.bgSprites = new[] { Blank(), Blank() };
        gc.moreButtonSkins = new[] { Blank(), Blank() };
        gc.bonusLevelSkin = C<SpriteRenderer>("bonusLevelSkin", null, false);
        gc.shopSkinGodRays = Go("shopSkinGodRays", null, false, typeof(SpriteRenderer), typeof(Animator));
        // hiddenItem gets three children: glow, created inactive, then item and cover.
        GameObject hidden = gc.hiddenItem = Go("hiddenItem", null, true);
        Go("glow", hidden, false);
        C<SpriteRenderer>("item", hidden);
        C<SpriteRenderer>("cover", hidden);

        GameObject canvas = Go("Canvas", null, true, typeof(CanvasScaler));
        // Every screen below is parented to SafeArea, which carries iPhoneXPanelFix, under the
        // canvas.
        GameObject safe = Go("SafeArea", canvas, true, typeof(RectTransform), typeof(iPhoneXPanelFix));

        GameObject menu = gc.menuUI = Ui("menuUI", safe);
        GameObject custom = gc.customizeButton = Btn("customizeButton", menu, gc.OpenShop);
        C<Image>("icon", custom);
        C<Image>("shine", custom);
        C<Image>("newBadge", custom, false);
        gc.noAdsButton = Btn("noAdsButton", menu, gc.TryRemoveAds);
        gc.restoreButton = Btn("restoreButton", menu, gc.TryRestore);
        Btn("pressButton", menu, gc.PressRoutine);

        GameObject play = gc.gameplayUI = Ui("gameplayUI", safe);
        gc.levelLabelField = Txt("levelLabelField", play, "");
        gc.remainingUi = Ui("remainingUi", play);
        // Five icons named foldIcon0 to foldIcon4; bossHp below gets three the same way.
        gc.foldIcons = Images("foldIcon", gc.remainingUi, 5);
        gc.bonusRemainingUi = Ui("bonusRemainingUi", play);
        gc.bonusLevelLabelField = Txt("bonusLevelLabelField", gc.bonusRemainingUi, "bonus level");
        gc.bossHp = Images("bossHp", gc.bonusRemainingUi, 3);
        // A false argument creates the button inactive. Unity's FindObjectsOfType skips inactive
        // objects, so ScreenText does not list it and Press cannot reach it until the game
        // activates it.
        gc.restartButton = Btn("restartButton", play, gc.RestartLevel, false);
        gc.skipButton = Btn("skipButton", play, gc.TrySkipLevel);
        gc.outOfMovesLabel = Txt("outOfMovesLabel", play, "out of moves!", false, typeof(Animator)).gameObject;
        gc.bonusLevelLabel = Txt("bonusLevelLabel", play, "", false, typeof(Animator)).gameObject;
        GameObject tutorial = gc.tutorial = Ui("tutorial", play);
        Go("hand", tutorial, true, typeof(Image), typeof(Animator));
        C<Image>("arrow", tutorial);
        Txt("tutorialText", tutorial, "swipe to fold");

        GameObject over = gc.gameoverUI = C<Image>("gameoverUI", safe, false).gameObject;
        gc.gameoverUI_Label = Txt("gameoverUI_Label", over, "");
        GameObject gems = gc.gameoverRewardGemsContainer = Ui("gameoverRewardGemsContainer", over);
        C<Image>("gemIcon", gems);
        C<Image>("gem", Txt("rewardGems", gems, "", true, typeof(TextCounterController)).gameObject);
        gc.gameoverUI_noAdsButton = Btn("gameoverUI_noAdsButton", over, gc.TryRemoveAds, false);
        // Parented to the gameplay screen, not to gameoverUI like the claim and no-thanks buttons,
        // though all three call GameoverAction.
        gc.gameoverRestartButton = Btn("gameoverRestartButton", play, gc.GameoverAction, false);
        gc.gameoverClaimButton = Btn("gameoverClaimButton", over, gc.GameoverAction, false);
        gc.gameoverClaimMoreButton = Btn("gameoverClaimMoreButton", over, gc.TryGetMoreGems, false);
        gc.gameoverNoThanksButton = Btn("gameoverNoThanksButton", over, gc.GameoverAction, false);
        gc.telbetorSquarePos = C<RectTransform>("telbetorSquarePos", over);

        GameObject shopUi = gc.shopUI = Ui("shopUI", safe);
        gc.shopUI_GemsButton = Btn("shopUI_GemsButton", shopUi, gc.TryGetGems);
        Txt("gemsButtonLabel", gc.shopUI_GemsButton, "");
        gc.shopUI_UnlockRandomButton = Btn("shopUI_UnlockRandomButton", shopUi, shop.UnlockRandomSkin);
        Txt("unlockButtonLabel", gc.shopUI_UnlockRandomButton, "");
        Btn("closeShopButton", shopUi, gc.CloseShop);
        for (int i = 0; i < skins.Length; i++) {
            // Each lambda captures its own copy k. Capturing the shared loop variable i would give
            // every button the final value 7, one past the last skin.
            int k = i;
            Btn("skin_" + skins[i], shopUi, () => shop.SelectSkin(k));
        }

        gc.gemsCounter = Txt("gemsCounter", safe, "", true, typeof(TextCounterController));
        gc.ui_InputLocker = C<Image>("ui_InputLocker", safe, false).gameObject;
    }

    static GameObject Go (string name, GameObject parent, bool active, params Type[] comps) {
        var go = new GameObject(name);
        if (parent != null) {
            go.transform.SetParent(parent.transform);
        }
        go.SetActive(active);
        foreach (Type t in comps) {
            go.AddComponent(t);
        }
        return go;
    }

    /// <summary>
    /// Makes a new object named name that carries only T, and returns that component.
    /// </summary>
    static T C<T> (string name, GameObject parent = null, bool active = true) where T : Component {
        return Go(name, parent, active, typeof(T)).GetComponent<T>();
    }

    static GameObject Ui (string name, GameObject parent) {
        return Go(name, parent, true, typeof(RectTransform));
    }

    static GameObject Btn (string name, GameObject parent, UnityAction click, bool active = true) {
        GameObject go = Go(name, parent, active, typeof(Image), typeof(Button), typeof(Animator));
        go.GetComponent<Button>().onClick.AddListener(click);
        return go;
    }

    static Text Txt (string name, GameObject parent, string text, bool active = true, params Type[] more) {
        // Text is added first, then the extra components in the order given, such as an Animator
        // or TextCounterController.
        Text t = Go(name, parent, active, new[] { typeof(Text) }.Concat(more).ToArray()).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static Image[] Images (string name, GameObject parent, int n) {
        return Enumerable.Range(0, n).Select(i => C<Image>(name + i, parent)).ToArray();
    }

    /// <summary>
    /// Each line gets its own Sprites/Default material and is closed back to its first point. Only
    /// a line with a source gets a FillingLineController.
    /// </summary>
    static LineRenderer Line (string name, LineRenderer source, UnityAction filled) {
        LineRenderer line = C<LineRenderer>(name);
        line.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        line.loop = true;
        if (source != null) {
            var fill = line.gameObject.AddComponent<FillingLineController>();
            fill.source = source;
            fill.onFilled.AddListener(filled);
        }
        return line;
    }

    /// <summary>
    /// GetField searches only non-public instance fields, so a public or misspelt name gives null
    /// and SetValue then throws NullReferenceException. A value of the wrong type throws
    /// ArgumentException.
    /// </summary>
    static void Set (GameController gc, string field, object value) {
        typeof(GameController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gc, value);
    }

    static Sprite Blank () {
        // A 64 by 64 texture at 100 pixels per unit makes a 0.64-unit square sprite pivoted at its
        // centre.
        return Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100);
    }

    static void LoadLevels () {
        // Levels.json is read from the executable's folder and must hold tutorial and main packs
        // and a bonus array. A missing property makes GetProperty throw KeyNotFoundException.
        JsonElement root = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Levels.json"))).RootElement;
        s_tutorial = Pack(root.GetProperty("tutorial"));
        s_main = Pack(root.GetProperty("main"));
        s_bonus = root.GetProperty("bonus").EnumerateArray().Select(e => {
            var b = ScriptableObject.CreateInstance<BonusLevel>();
            b.name = e.GetProperty("name").GetString();
            b.texture = Blank();
            // Bonus stages use the same level format as pack levels.
            b.stages = e.GetProperty("stages").EnumerateArray().Select(Level).ToArray();
            return b;
        }).ToList();
    }

    static LevelPack Pack (JsonElement e) {
        var p = ScriptableObject.CreateInstance<LevelPack>();
        p.name = e.GetProperty("name").GetString();
        // looped and configRandomized must be JSON booleans, or GetBoolean throws.
        p.looped = e.GetProperty("looped").GetBoolean();
        p.configRandomized = e.GetProperty("configRandomized").GetBoolean();
        p.levels = e.GetProperty("levels").EnumerateArray().Select(Level).ToList();
        return p;
    }

    static LevelData Level (JsonElement e) {
        var d = ScriptableObject.CreateInstance<LevelData>();
        d.name = e.GetProperty("name").GetString();
        d.guid = e.GetProperty("guid").GetString();
        // goalContour is an array of points, each [x, y] or [x, y, z]; the cast to Vector2 drops
        // z.
        d.goalContour = e.GetProperty("goalContour").EnumerateArray().Select(v => (Vector2)V(v)).ToList();
        JsonElement p;
        // bonusGoalPinPosition is required only when bonusGoalPosition is present; without it,
        // both keep their defaults.
        if (e.TryGetProperty("bonusGoalPosition", out p)) {
            d.bonusGoalPosition = V(p);
            d.bonusGoalPinPosition = V(e.GetProperty("bonusGoalPinPosition"));
        }
        return d;
    }

    static Vector3 V (JsonElement e) {
        // The third element is optional: [1.5, 2] gives (1.5, 2, 0). Elements past the third are
        // ignored.
        return new Vector3(e[0].GetSingle(), e[1].GetSingle(), e.GetArrayLength() > 2 ? e[2].GetSingle() : 0);
    }
}
