/*
 * Caches loaded SoundFile objects under a key made from the lowercased file name and an id, so
 * each key shares one instance. Open loads the file on first use and otherwise adds a reference.
 * Close drops a reference and disposes and forgets the file at zero, so each successful Open needs
 * a matching Close.
 */
using System.Collections.Generic;

namespace DalraDor.Sound
{
	public class SoundFileManager
	{
		Dictionary<string, SoundFile> LoadedSoundCollection = new Dictionary<string, SoundFile>();

		public bool Open(string soundLabel, string filename, int id, float introTime = -1, float loopingTime = -1, int introSample = -1, int loopingSample = -1, bool loop = false)
		{
			filename = filename.ToLower();

			string soundName = MakeSoundName(filename, id);
			if (LoadedSoundCollection.ContainsKey(soundName))
			{
				// For an existing entry the loop flag and loop points passed in are ignored.
				LoadedSoundCollection[soundName].AddRef();
				return true;
			}

			// 新規の場合
			SoundFile tempSoundFile = new SoundFile();
			// The loop flag is set before Load so the new loader starts with it.
			tempSoundFile.IsLoop = loop;

			var isLoaded = tempSoundFile.Load(soundLabel, filename, introTime, loopingTime, introSample, loopingSample);
			if (!isLoaded)
			{
				// A failed load is not cached, so the next Open tries again.
				return false; // ロードに失敗
			}
			LoadedSoundCollection.Add(soundName, tempSoundFile);

			return true;
		}

		public void Close(string filename, int id)
		{
			filename = filename.ToLower();

			string soundName = MakeSoundName(filename, id);
			if (LoadedSoundCollection.ContainsKey(soundName))
			{
				if (LoadedSoundCollection[soundName].Release() <= 0)
				{
					LoadedSoundCollection[soundName].Dispose();
					LoadedSoundCollection.Remove(soundName);
				}
			}

			return;
		}

		public SoundFile GetSound(string filename, int id)
		{
			filename = filename.ToLower();
			var soundName = MakeSoundName(filename, id);

			SoundFile soundFile = null;
			if(LoadedSoundCollection.ContainsKey(soundName))
			{
				soundFile = LoadedSoundCollection[soundName];
			}

			return soundFile;
		}

		public bool IsLoadedAllData(string filename, int id)
		{
			var soundFile = GetSound( filename, id );

			if (soundFile == null)
			{
				// An unknown sound counts as fully loaded.
				return true;
			}

			return soundFile.LoadedAllData;
		}
		
		string MakeSoundName(string filename, int id)
		{
			// Example: "bgm01.ogg" with id 3 gives "bgm01.ogg-3".
			return $"{filename}-{id}";
		}
	}
}
