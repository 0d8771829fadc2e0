/*
 * Creates one persistent hidden object that, on Awake, schedules a single reminder 24 hours ahead
 * with a random text after cancelling earlier ones. Init adds the component at most once. The
 * component checks authorization; if it is missing, it requests it and checks again after 10
 * seconds, cancelling all notifications if permission is still denied. The outcome is reported to
 * GameAnalytics as a custom dimension.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Collections;
using Unity.Notifications;

public class NotificationBoss : MonoBehaviour
{
    static GameObject m_NotificationBoss = null;
    static bool m_IsInitialized = false;
    static bool m_IsDebug = false;

    static List<string> m_TextOptions = new List<string>
    {
        "Are you cheating on me with another game? 😉",
        "Your paper won't fold itself... 😉"
    };

    public static void Init()
    {
        // The static flag persists across scene loads, so repeated calls do nothing.
        if (m_IsInitialized)
            return;

        if (m_NotificationBoss == null)
        {
            m_NotificationBoss = new GameObject();
            m_NotificationBoss.name = "Notification Boss";
            DontDestroyOnLoad(m_NotificationBoss);

            m_NotificationBoss.AddComponent<NotificationBoss>();
        }

        m_IsInitialized = true;
    }

    void Awake()
    {
        StartCoroutine(AwakeRoutine());
    }

    IEnumerator AwakeRoutine()
    {
        if (IsAllowedToNotify())
        {
            GameAnalyticsSDK.GameAnalytics.SetCustomDimension01("notification_enabled");
            // Cancelling first keeps only one pending reminder per launch.
            ClearAndCancelAllNotifications();
            ScheduleNotification();
        }
        else
        {
            RequestPermission();

            // Gives the player 10 seconds to answer the permission request before checking again.
            yield return new WaitForSeconds(10f);

            if (IsAllowedToNotify())
            {
                GameAnalyticsSDK.GameAnalytics.SetCustomDimension01("notification_enabled");
                ClearAndCancelAllNotifications();
                ScheduleNotification();
            } else
            {
                ClearAndCancelAllNotifications();
                GameAnalyticsSDK.GameAnalytics.SetCustomDimension01("notification_disabled");
            }
        }

        yield return null;
    }



    public static void RequestPermission()
    {
        NotificationCenter.RequestAuthorization();
    }

    // A reminder a day later.
    public static void ScheduleNotification()
    {
        // An integer upper bound is exclusive in Random.Range, so either of the two texts can be
        // chosen.
        NotificationCenter.Schedule(new Notification
        {
            Text = m_TextOptions[Random.Range(0, m_TextOptions.Count)],
            FireTime = System.DateTime.Now.AddHours(24)
        });
    }

    public static bool IsAllowedToNotify()
    {
        return NotificationCenter.IsAuthorized();
    }

    public static void ClearAndCancelAllNotifications()
    {
        NotificationCenter.CancelAll();
    }
}
