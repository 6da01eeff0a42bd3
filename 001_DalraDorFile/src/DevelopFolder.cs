/*
 * Declares a current path and folder info, neither assigned here.
 */
namespace DalraDor.File
{
	public class DevelopFolder
	{
		const string infoFileName = "config/folder.json";

		public string CurrentPath { get; private set; }

		FolderInfo folderInfo;

		public DevelopFolder()
		{
		}
	}
}
