using DalraDor.File;
using UnityEngine;

namespace DalraDor.Config
{
	/// <summary>
	/// Field initializers are the values used when GameInfo.json is missing. Brand and Title feed
	/// the save path macros.
	/// </summary>
	public class GameInformation : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ブランド名
		/// </summary>
		[SerializeField]
		public string Brand = "ブランド名";

		/// <summary>
		/// タイトル名
		/// </summary>
		public string Title = "ゲームタイトル";

		/// <summary>
		/// パッケージ名
		/// </summary>
		public string Package = "パッケージ名";

		/// <summary>
		/// ゲームバージョン
		/// </summary>
		public int GameVersion = 100;

		/// <summary>
		/// セーブバージョン
		/// </summary>
		public int SaveVersion = 100;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}
}
