// Stand-in for the PS4 save-data plugin (Sony.PS4.SaveData and its FileOps, Mounting, Icon parts),
// which cannot be had here. Plain work over a local folder: SaveDataMounter.Mount gives a MountPoint for a
// folder, a FileOperationRequest works on it, SaveDataIcon.SaveIcon writes icon0.png there.
using System.IO;

namespace Sony.PS4.SaveData
{
	public class MountPointName
	{
		public string Data { get; internal set; }
	}

	public class MountPoint
	{
		public MountPointName PathName { get; } = new MountPointName();
	}
}

namespace Sony.PS4.SaveData.Mounting
{
	public static class SaveDataMounter
	{
		/// <summary>Mounts a save-data folder, creating it when absent.</summary>
		public static MountPoint Mount(string folder)
		{
			var mp = new MountPoint();
			mp.PathName.Data = Directory.CreateDirectory(folder).FullName;
			return mp;
		}
	}
}

namespace Sony.PS4.SaveData.FileOps
{
	public class FileOperationResponse
	{
	}

	public abstract class FileOperationRequest
	{
		public abstract void DoFileOperations(MountPoint mp, FileOperationResponse response);
	}
}

namespace Sony.PS4.SaveData.Icon
{
	public static class SaveDataIcon
	{
		/// <summary>Writes the save-data icon (PNG bytes) into the mounted folder.</summary>
		public static void SaveIcon(MountPoint mp, byte[] pngBytes)
		{
			File.WriteAllBytes(Path.Combine(mp.PathName.Data, "icon0.png"), pngBytes);
		}
	}
}
