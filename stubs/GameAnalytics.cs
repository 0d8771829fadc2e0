// Stand-in for the GameAnalytics SDK: records events; command-centre values from GA_COMMAND_CENTER.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Start, Complete, Fail }

    public enum GAResourceFlowType { Source, Sink }

    public static class GameAnalytics
    {
        public static List<string> events = new List<string>();
        static bool m_Initialized;
        static Action m_Updated;

        static bool Ready { get { return m_Initialized && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GA_COMMAND_CENTER")); } }

        public static event Action OnCommandCenterUpdatedEvent
        {
            add { m_Updated += value; if (Ready) value(); }
            remove { m_Updated -= value; }
        }

        public static void Initialize()
        {
            m_Initialized = true;
            Debug.Log("GameAnalytics: Initialize");
            if (Ready && m_Updated != null)
                m_Updated();
        }

        static void Add(string e)
        {
            events.Add(e);
            Debug.Log("GameAnalytics: " + e);
        }

        public static void NewDesignEvent(string id) { Add("design:" + id); }
        public static void NewDesignEvent(string id, float value) { Add("design:" + id + ":" + value); }
        public static void NewProgressionEvent(GAProgressionStatus status, string p1) { Add("progression:" + status + ":" + p1); }
        public static void NewProgressionEvent(GAProgressionStatus status, string p1, string p2) { Add("progression:" + status + ":" + p1 + ":" + p2); }
        public static void NewProgressionEvent(GAProgressionStatus status, string p1, string p2, int score) { Add("progression:" + status + ":" + p1 + ":" + p2 + ":" + score); }

        public static void NewResourceEvent(GAResourceFlowType flow, string currency, float amount, string itemType, string itemId)
        {
            Add("resource:" + flow + ":" + currency + ":" + amount + ":" + itemType + ":" + itemId);
        }

        public static void SetCustomDimension01(string value) { Add("dimension01:" + value); }
        public static void SetCustomDimension02(string value) { Add("dimension02:" + value); }

        /// <summary>
        /// Parses the variable as key=value pairs split on ';' and returns the rest of the first
        /// pair starting with key and '=', so "a=1;b=2" gives "2" for b. An unset variable or
        /// absent key gives null.
        /// </summary>
        public static string GetCommandCenterValueAsString(string key)
        {
            var s = Environment.GetEnvironmentVariable("GA_COMMAND_CENTER");
            if (s != null)
                foreach (var pair in s.Split(';'))
                    if (pair.StartsWith(key + "="))
                        return pair.Substring(key.Length + 1);
            return null;
        }
    }
}
