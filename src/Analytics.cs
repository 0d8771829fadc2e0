/*
 * Records gameplay and application events tagged with a persistent player id and a rising nonce.
 * It mirrors the pending queue in a JSON file so the queue survives restarts, and posts the whole
 * queue to the URL held in the ANALYTICS_URL environment variable. Initialize must run first:
 * before it, the hooks drop events and sending returns early because the queue is null. At most
 * one request is in flight, and only events whose ids the server returns are removed from the
 * queue and the file.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.IO;

public class Analytics {

	/// <summary>
	/// Shape of both the saved file and the POST body: the player id plus every queued event.
	/// </summary>
	[System.Serializable]
		private class EventBatch
		{
			public string playerUuid;
			public List<Event> events;
		}

		[System.Serializable]
		private class Event
		{
			public string playerUuid;
			public string eventUuid;

			/// <summary>
			/// Taken from the persisted counter, so it keeps rising across sessions; timestamp is
			/// Unix milliseconds in UTC.
			/// </summary>
			public int nonce;
			public long timestamp;

			public string type;
			public string levelGuid;
			public string levelName;
			public int levelPercentage;
		}

		static private string m_DataFilePath;

		static string m_UUID = null;
		static bool m_Initialized;
		static bool m_SuppressEditor;
		static int m_EventNextNonce;
		/// <summary>
		/// True while a request is in flight, so a second send cannot start until the response
		/// arrives.
		/// </summary>
		static bool m_Sending;
		/// <summary>
		/// Only checked when creating events, so events already queued can still be sent after
		/// Disable.
		/// </summary>
		static bool m_Disabled;
		static bool m_LoggingEnabled;
		static List <Event> m_EventQueue;
		/// <summary>
		/// Maps eventUuid to the queued event so that ids returned by the server can be matched and
		/// removed.
		/// </summary>
		static Dictionary <string, Event> m_EventDictionary;

		[System.Serializable]
		private class EventBatchSubmitResult
		{
			public List<string> result;
		}

		public static void Disable()
		{
			m_Disabled = true;
		}

		/// <summary>
		/// Loads the queue kept in the data file, so unsent events survive a restart.
		/// </summary>
		public static void Initialize(bool suppressEditor = true, bool logging = false)
		{
			m_SuppressEditor = suppressEditor;
			m_LoggingEnabled = logging;
			m_DataFilePath = Path.Combine(Application.persistentDataPath, "analytics.json");
			if (!PlayerPrefs.HasKey("analytics_uuid"))
				PlayerPrefs.SetString("analytics_uuid", Guid.NewGuid().ToString());
			m_UUID = PlayerPrefs.GetString("analytics_uuid");
			// PlayerPrefs.GetInt yields 0 when the key is missing, so a fresh install numbers its
			// events from 0.
			m_EventNextNonce = PlayerPrefs.GetInt("analytics_nonce");
			m_EventQueue = File.Exists(DataFilePath()) ? JsonUtility.FromJson<EventBatch>(File.ReadAllText(DataFilePath())).events : new List<Event>();
			m_EventDictionary = new Dictionary<string, Event>();
			foreach (var e in m_EventQueue)
				m_EventDictionary[e.eventUuid] = e;
			m_Initialized = true;
			TrySendingEvents();
		}

		static string DataFilePath()
		{
			return m_DataFilePath;
		}

		static string BatchJson()
		{
			return JsonUtility.ToJson(new EventBatch { playerUuid = m_UUID, events = m_EventQueue });
		}

		static void CreateEvent(string type, string levelGuid = null, string levelName = null, int levelPercentage = 0)
		{
			if (!m_Initialized || m_Disabled || (m_SuppressEditor && Application.isEditor))
				return;
			var e = new Event
			{
				playerUuid = m_UUID,
				eventUuid = Guid.NewGuid().ToString(),
				nonce = m_EventNextNonce++,
				timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				type = type,
				levelGuid = levelGuid,
				levelName = levelName,
				levelPercentage = levelPercentage
			};
			PlayerPrefs.SetInt("analytics_nonce", m_EventNextNonce);
			if (m_LoggingEnabled)
				Debug.Log("Analytics: " + JsonUtility.ToJson(e));
			m_EventQueue.Add(e);
			m_EventDictionary[e.eventUuid] = e;
			// Saving before sending lets the event survive a crash or a failed request.
			File.WriteAllText(DataFilePath(), BatchJson());
			TrySendingEvents();
		}

		public static void TrySendingEvents()
		{
			var url = Environment.GetEnvironmentVariable("ANALYTICS_URL");
			if (m_Sending || m_EventQueue == null || m_EventQueue.Count == 0 || string.IsNullOrEmpty(url))
				return;
			m_Sending = true;
			var request = new UnityWebRequest(url, "POST");
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(BatchJson()));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			request.SendWebRequest().completed += op =>
			{
				// Cleared before the reply is handled, so the retry below is not blocked by its
				// own flag.
				m_Sending = false;
				// On an error the events stay queued for the next try.
				if (!request.isNetworkError && !request.isHttpError)
				{
					int count = m_EventQueue.Count;
					Event e;
					// The reply lists accepted event ids. For example, with 3 events queued and 2
					// ids returned, the count drops from 3 to 1 and the remaining event is sent
					// again at once. Unknown ids are skipped, and if nothing was removed no retry
					// follows, which ends the loop.
					foreach (var id in JsonUtility.FromJson<EventBatchSubmitResult>(request.downloadHandler.text).result)
						if (m_EventDictionary.TryGetValue(id, out e))
						{
							m_EventDictionary.Remove(id);
							m_EventQueue.Remove(e);
						}
					File.WriteAllText(DataFilePath(), BatchJson());
					if (m_EventQueue.Count < count)
						TrySendingEvents();
				}
				request.Dispose();
			};
		}

		/// <summary>
		/// Each hook queues one event; before Initialize they do nothing.
		/// </summary>
		public static void LevelStartEvent(LevelData level)
		{
			CreateEvent("level_start", level.guid, level.name);
		}

		public static void LevelCompleteEvent(LevelData level, int percentage)
		{
			// The only hook that fills levelPercentage; the others leave CreateEvent's default of
			// 0.
			CreateEvent("level_complete", level.guid, level.name, percentage);
		}

		public static void LevelFailedEvent(LevelData level)
		{
			CreateEvent("level_failed", level.guid, level.name);
		}

		public static void LevelSkipSuggestedEvent(LevelData level)
		{
			CreateEvent("level_skip_suggested", level.guid, level.name);
		}

		public static void LevelSkippedEvent(LevelData level)
		{
			CreateEvent("level_skipped", level.guid, level.name);
		}

		public static void LevelRestartEvent(LevelData level)
		{
			CreateEvent("level_restart", level.guid, level.name);
		}

		public static void ApplicationPauseEvent()
		{
			CreateEvent("application_pause");
		}

		public static void ApplicationResumeEvent()
		{
			CreateEvent("application_resume");
		}

		public static void ApplicationStartEvent()
		{
			CreateEvent("application_start");
		}

		public static void ApplicationQuitEvent()
		{
			CreateEvent("application_quit");
		}
	}
