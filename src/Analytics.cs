using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

public class Analytics {

	/// <summary>
	/// These are plain classes with public fields marked [Serializable], so Unity's serializer
	/// includes every field.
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
			/// The nonce field sits apart from the UUID, presumably for ordering events from one
			/// player.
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
		static bool m_Sending;
		static bool m_Disabled;
		static bool m_LoggingEnabled;
		static List <Event> m_EventQueue;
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
		/// The body is empty, so these arguments have no effect and no state is set up.
		/// </summary>
		public static void Initialize(bool suppressEditor = true, bool logging = false)
		{
			
		}

		static string DataFilePath()
		{
			return m_DataFilePath;
		}

		static void CreateEvent(string type, string levelGuid = null, string levelName = null, int levelPercentage = 0)
		{
			


		}

		public static void TrySendingEvents()
		{
			

		}

		/// <summary>
		/// These hooks have empty bodies, so calling them at any point records and sends nothing.
		/// </summary>
		public static void LevelStartEvent(LevelData level)
		{
		}

		public static void LevelCompleteEvent(LevelData level, int percentage)
		{
		}

		public static void LevelFailedEvent(LevelData level)
		{
		}

		public static void LevelSkipSuggestedEvent(LevelData level)
		{

		}

		public static void LevelSkippedEvent(LevelData level)
		{

		}

		public static void LevelRestartEvent(LevelData level)
		{

		}

		public static void ApplicationPauseEvent()
		{

		}

		public static void ApplicationResumeEvent()
		{

		}

		public static void ApplicationStartEvent()
		{

		}

		public static void ApplicationQuitEvent()
		{

		}
	}
