// Stand-in for Unity's engine: Debug, Application (as in the editor's play mode), Screen (720x1280), QualitySettings,
// SleepTimeout, SystemLanguage.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Write(EngineLoop.Log, message); }
		public static void LogWarning(object message) { Write(EngineLoop.Log, "Warning: " + message); }
		public static void LogError(object message)
		{
			EngineLoop.ErrorCount++;
			Write(EngineLoop.ErrorLog, "Error: " + message);
		}
		public static void LogException(Exception exception)
		{
			EngineLoop.ErrorCount++;
			Write(EngineLoop.ErrorLog, "Exception: " + exception);
		}

		static void Write(System.IO.TextWriter writer, object message)
		{
			if (writer != null) writer.WriteLine(message == null ? "Null" : message.ToString());
		}
	}

	public static class Application
	{
		public static bool isEditor { get { return true; } }
		public static string identifier { get { return "com.torterix.dragdefence"; } }
		public static string version { get { return "1.0.0"; } }
		public static int targetFrameRate { get; set; } = -1;

		// from the environment (LC_ALL, else LANG): ko* Korean, else English
		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LC_ALL");
				if (string.IsNullOrEmpty(lang)) lang = Environment.GetEnvironmentVariable("LANG") ?? "";
				if (lang.StartsWith("ko")) return SystemLanguage.Korean;
				return SystemLanguage.English;
			}
		}

		/// <summary>
		/// This only logs the URL. Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 720;
		public static int height { get; private set; } = 1280;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		/// <summary>
		/// The fullscreen argument is ignored; only the reported size changes.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum SystemLanguage { English = 10, Korean = 23 }
}
