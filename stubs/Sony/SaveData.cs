// Stand-in for the PS4 save-data plugin (Sony.PS4.SaveData and its FileOps, Mounting, Icon parts),
// which cannot be had here: the types the project takes (a MountPoint with its folder, a FileOperationRequest
// that works on it); Mounting and Icon are only imported.

namespace Sony.PS4.SaveData
{
	public class MountPointName
	{
		public string Data { get; }
	}

	public class MountPoint
	{
		public MountPointName PathName { get; } = new MountPointName();
	}
}

namespace Sony.PS4.SaveData.Mounting { internal static class NamespaceMarker { } }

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

namespace Sony.PS4.SaveData.Icon { internal static class NamespaceMarker { } }
