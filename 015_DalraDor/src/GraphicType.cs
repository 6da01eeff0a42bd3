/*
 * Names each sound channel kind and gives how many channels of each exist: 2 for Bgm and 10 each
 * for Se and Pcm.
 */
using System.Collections.Generic;

namespace DalraDor
{
	public enum SoundType
	{
		Bgm,
		Se,
		Pcm,
	}

	public static class SoundTypeExtend
	{
		private static Dictionary<SoundType, string> nameString = new Dictionary<SoundType, string>()
		{
			{ SoundType.Bgm, "bgm" },
			{ SoundType.Se, "se" },
			{ SoundType.Pcm, "pcm" },
		};

		public static string NameString(this SoundType type)
		{
			return nameString[type];
		}

		public static int MaxCount(this SoundType type)
		{
			// Values outside the three cases return 0.
			int count = 0;

			switch (type)
			{
				case SoundType.Bgm:
					count = 2;
					break;

				case SoundType.Se:
					count = 10;
					break;

				case SoundType.Pcm:
					count = 10;
					break;
			}

			return count;
		}

	}
}
