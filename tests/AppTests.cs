/*
 * Drives whole runs through player commands. It checks the rate-us prompt, the notification
 * permission flow with its analytics dimension, the seconds-away event on resume, saving on quit,
 * and the start-up effects of safe area, shader globals, device model and Game Center sign-in.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Unity.Notifications;
using UnityEngine;
using Xunit;
using GA = GameAnalyticsSDK.GameAnalytics;

public class AppTests
{
    /// <summary>
    /// Two drags that the tests use to win the current level, each followed by a wait.
    /// </summary>
    const string Fold1 = "drag 1 0 -1 0", Fold2 = "drag -0.75 1 -0.75 -1";

    [Fact]
    public void RateUsOnceARunOnBonusWinsAndNotificationsAsked () {
        Game.Fresh();
        PlayerPrefs.SetInt("level", 5);
        Game.Start();
        string win = Game.Run("tap 0 0", Fold1, "wait 2", Fold2, "wait 3");
        Assert.Contains("RateUs(Clone)", win);
        Assert.True(NotificationCenter.Authorized);
        Game.Run("wait 10");
        Assert.Single(NotificationCenter.Scheduled);
        Assert.Contains("dimension01:notification_enabled", GA.events);
        Game.Run("press gameoverClaimMoreButton", "wait 3");
        // Skips levels 6 to 9 so the next win is level 10, which must not bring RateUs back within
        // the same run.
        for (int level = 6; level < 10; level++) {
            Game.Run("press skipButton", "wait 0.1");
        }
        win = Game.Run("tap 0 0", Fold1, "wait 2", Fold2, "wait 3");
        Assert.Contains("level 10", win);
        Assert.Contains("level complete!", win);
        Assert.DoesNotContain("RateUs", win);
    }

    [Fact]
    public void DeniedNotificationsAreAskedAfterLevel3ThenClearedAndRecorded () {
        Game.Fresh(notifications: "deny");
        PlayerPrefs.SetInt("level", 2);
        PlayerPrefs.SetInt("LevelPack_tutorial_LevelIndex", 1);
        Game.Start();
        Game.Run("drag 1.4 1.4 -1.4 -1.4", "wait 4");
        // Still null after the level 2 win, so permission is not asked before level 3.
        Assert.Null(NotificationCenter.Authorized);
        Assert.Contains("level 3 complete!", Game.Run("press gameoverClaimButton", "wait 2", Fold1, Fold2, "wait 4"));
        Assert.False(NotificationCenter.Authorized);
        // A scheduled notification is added so the check below can see the denied state clear it
        // after 10 s.
        NotificationCenter.Scheduled.Add(new Notification());
        Assert.DoesNotContain("dimension01:notification_disabled", GA.events);
        Game.Run("wait 10");
        Assert.Empty(NotificationCenter.Scheduled);
        Assert.Contains("dimension01:notification_disabled", GA.events);
    }

    [Fact]
    public void ResumeRecordsWholeSecondsAwayAndQuitSaves () {
        Game.Fresh();
        Game.Start();
        Game.Run("pause");
        // Being away 1100 ms is recorded as 1, the whole seconds.
        Thread.Sleep(1100);
        Game.Run("resume");
        Assert.Contains("design:app_resumed:1", GA.events);
        string prefs = Path.Combine(Application.persistentDataPath, "prefs.json");
        // Deleting the file first proves that quit writes the prefs again.
        File.Delete(prefs);
        Game.Run("quit");
        Assert.Contains("update1", File.ReadAllText(prefs));
    }

    [Fact]
    public void ShadersMoveSafeAreaFollowsIphoneXKnownAndGameCenterAsked () {
        Game.Fresh();
        // Worked example: 96 / 1920 = 0.05 gives anchorMin.y, and (96 + 1728) / 1920 = 0.95 gives
        // anchorMax.y.
        Screen.safeArea = new Rect(0, 96, 1080, 1728);
        var log = new StringWriter();
        TextWriter stdout = Console.Out;
        // Output is captured during Start because the Social stub logs its sign-in attempt to the
        // console.
        Console.SetOut(log);
        GameController gc = Game.Start();
        Console.SetOut(stdout);
        // Screen is static, so the full safe area is put back before later tests.
        Screen.safeArea = new Rect(0, 0, 1080, 1920);
        Assert.Contains("Social: authenticate", log.ToString());
        var safe = (RectTransform)gc.menuUI.transform.parent;
        Assert.Equal(0.05f, safe.anchorMin.y, 3);
        Assert.Equal(0.95f, safe.anchorMax.y, 3);
        string[] keys = { "DragonGlossTime", "GreenGlossTime", "SlimeColorHue" };
        float[] before = keys.Select(Shader.GetGlobalFloat).ToArray();
        Game.Run("wait 0.1");
        Assert.All(keys.Select((k, i) => Shader.GetGlobalFloat(k) != before[i]), Assert.True);
        SystemInfo.deviceModel = "iPhone10,3";
        bool x = iPhoneXPanelFix.isIphoneX();
        SystemInfo.deviceModel = "iPhone8,1";
        Assert.True(x);
        Assert.False(iPhoneXPanelFix.isIphoneX());
    }
}
