#if UNITY_EDITOR || UNITY_STANDALONE

using DalraDor.File;

namespace DalraDor.Script
{
	internal class TextLoaderUnity : TextLoader
	{
		private FileManager fileManager = null;

		public TextLoaderUnity()
		{
			fileManager = FileManager.Instance;
		}

		#region LoaderBaseの実装
		public override string Load( string tagName, string fileName )
		{
			return fileManager.ReadString( tagName, fileName );
		}
		#endregion
	}
}

#endif
