/*
 * Gives tests one way into the game. Fresh puts the engine, saved prefs, environment variables and
 * SDK stubs back to a known state, Start runs the player's scene, and Run feeds player commands
 * and returns the screen text. Fresh must come before Start. All of this is process-wide static
 * state, so parallel test runs are turned off for the assembly.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game through the player's scene, on a fresh engine and fresh saved state.
static class Game
{
    public static void Fresh (string gaConfig = null, string gdpr = null, string notifications = null, string analyticsUrl = null) {
        EngineHost.Reset();
        // Set before PlayerPrefs is used, because the prefs file lives under persistentDataPath,
        // which reads this variable.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests"));
        PlayerPrefs.DeleteAll();
        // A null argument removes the variable, so the defaults clear anything an earlier test
        // set.
        Environment.SetEnvironmentVariable("GA_COMMAND_CENTER", gaConfig);
        Environment.SetEnvironmentVariable("KETCHAPP_GDPR", gdpr);
        Environment.SetEnvironmentVariable("NOTIFICATIONS_PERMISSION", notifications);
        Environment.SetEnvironmentVariable("ANALYTICS_URL", analyticsUrl);
        GameAnalyticsSDK.GameAnalytics.events.Clear();
        IronSource.Agent.SetRewardedVideoAvailable(true);
        Unity.Notifications.NotificationCenter.Authorized = null;
        Unity.Notifications.NotificationCenter.Scheduled.Clear();
        Set(typeof(NotificationBoss), "m_IsInitialized", false);
        CustomUtils.SECONDS_PER_AD = 30;
    }

    public static GameController Start (string platform = "IPhonePlayer") {
        Player.Start(platform);
        return GameController.Instance;
    }

    public static string Run (params string[] commands) {
        foreach (string c in commands) {
            Player.Command(c);
        }
        return Player.ScreenText();
    }

    // Reaches a private member (field, or method when args are given) of an object or a type.
    public static object Get (object o, string name) {
        // A Type argument means a static member read with a null target. An unknown name makes
        // GetField return null, so the call throws.
        Type t = o as Type ?? o.GetType();
        return t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o is Type ? null : o);
    }

    public static void Set (object o, string name, object value) {
        Type t = o as Type ?? o.GetType();
        t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(o is Type ? null : o, value);
    }

    public static object Call (object o, string name, params object[] args) {
        Type t = o as Type ?? o.GetType();
        return t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(o is Type ? null : o, args);
    }
}
