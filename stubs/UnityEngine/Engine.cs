// Plain stand-in for the Unity engine API (which cannot run here): Application, Time, Debug and other engine-wide services.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown
	}

	public static class Application
	{
		/// <summary>The game's data folder; the host sets it (Unity derives it from the executable).</summary>
		public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
		/// <summary>Writable per-user folder; the host or a test may point it elsewhere.</summary>
		public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DalraDor");
		public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static bool runInBackground { get; set; }
		public static bool isPlaying => true;
		public static SystemLanguage systemLanguage
		{
			get
			{
				var c = CultureInfo.CurrentUICulture;
				if (c.TwoLetterISOLanguageName == "zh") return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				var word = new CultureInfo(c.TwoLetterISOLanguageName).EnglishName.Split(' ')[0];
				return Enum.TryParse(word, out SystemLanguage l) ? l : SystemLanguage.Unknown;
			}
		}
		public static event Func<bool> wantsToQuit;
		internal static bool AllowQuit()
		{
			if (wantsToQuit == null) return true;
			foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return false;
			return true;
		}
		/// <summary>Asks the player loop to stop at the end of the current frame.</summary>
		public static void Quit() => PlayerLoop.RequestQuit();
		/// <summary>No browser here: the request is logged.</summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
		public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
	}

	public class AsyncOperation : YieldInstruction
	{
		volatile bool m_done;
		bool m_invoked;
		Action<AsyncOperation> m_completed;
		public bool isDone => m_done;
		public float progress => m_done ? 1f : 0f;
		/// <summary>Raised on the frame after the operation finishes; a handler added after that runs at once.</summary>
		public event Action<AsyncOperation> completed
		{
			add { if (m_invoked) value(this); else m_completed += value; }
			remove { m_completed -= value; }
		}
		/// <summary>Marks the operation done (from any thread); the completed handlers run on the next frame.</summary>
		internal void Finish()
		{
			m_done = true;
			PlayerLoop.Post(() => { m_invoked = true; var c = m_completed; m_completed = null; c?.Invoke(this); });
		}
	}
}
