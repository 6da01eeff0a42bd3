using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// The platform the game was set up for (DalraDor.InitializePlatform sets it at start).
	/// </summary>
	public static class Platform
	{
		public enum platform
		{
			Unknown,
			Windows,
			windows64 = Windows,	// the name DalraDor.InitializePlatform sets; DevelopManager reads it as Windows
			Macintosh,
			Standalone,
			Android,
			iOS,
		}

		static platform current = platform.Unknown;

		public static void Set(platform value)
		{
			current = value;
		}

		public static platform Get()
		{
			return current;
		}

		static bool? runningOnUnity = null;

		/// <summary>
		/// True when the engine runtime answers (Unity, or the stand-in that plays its part); its
		/// native calls, JsonUtility among them, throw outside it.
		/// </summary>
		public static bool IsRunningOnUnity()
		{
			if (runningOnUnity == null)
			{
				try
				{
					var unused = Application.platform;
					runningOnUnity = true;
				}
				catch
				{
					runningOnUnity = false;
				}
			}
			return runningOnUnity.Value;
		}
	}
}
