/*
 * Concrete file type that only passes its path to the shared base.
 */
namespace DalraDor.TaskUtility
{
	/// <summary>
	/// ファイル。ゲームで使用可能なデータへ変換。実態はAssetDataオブジェクト
	/// </summary>
	public class BridgeFile : BridgeFileBase
	{

		public BridgeFile ( string path ) : base( path )
		{
		}
	}

}
