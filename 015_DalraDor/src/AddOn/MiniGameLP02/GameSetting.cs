/*
 * Holds stage settings and a color-to-id table read through Unity serialization, and rebuilds
 * lookup dictionaries from the serialized lists after each deserialization. Colors are keyed as
 * opaque RGB and stages by name; in both maps the first entry wins over later duplicates.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// ゲーム固有設定
	/// </summary>
	public class GameSetting : ISerializationCallbackReceiver
	{
		[System.Serializable]
		public class ColorTable
		{
			[SerializeField]
			public int ID;
			public int R;
			public int G;
			public int B;
		}

		[System.Serializable]
		public class Setting
		{
			[SerializeField]
			public int StageNo;
			public string StageName;
			public string Script;
			public string BGM;
			public string VoiceTable;
			public string StageTable;
			public float PlayTime;
		}

		[SerializeField]
		public string TestStage;
		[SerializeField]
		private List<ColorTable> listColorTable;
		[SerializeField]
		private List<Setting> listSetting;

		/// <summary>
		/// Both maps are rebuilt from the lists in OnAfterDeserialize.
		/// </summary>
		[NonSerialized]
		public Dictionary<Color32,int> colorTable;
		public Dictionary<string, Setting> settingTable;

		/// <summary>
		/// シリアライズ時の処理
		/// </summary>
		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// デシリアライズ時の処理
		/// </summary>
		public void OnAfterDeserialize()
		{
			// 色テーブル
			colorTable = new Dictionary<Color32,int>();
			foreach( ColorTable e in listColorTable ){
				// Alpha is forced to 255, so lookups must use fully opaque colors to match; R, G
				// and B are expected to fit in a byte.
				Color32 color = new Color32( (byte)e.R, (byte)e.G, (byte)e.B, 255 );
				if( colorTable.ContainsKey( color ) == false ){
					colorTable.Add( color, e.ID );
				}
			}

			// セッティングテーブル
			settingTable = new Dictionary<string, Setting>();
			foreach( Setting e in listSetting ){
				if( settingTable.ContainsKey( e.StageName ) == false ){
					settingTable.Add( e.StageName, e );
				}
			}
		}

		/// <summary>
		/// 設定の取得
		/// </summary>
		/// <returns>設定を返す</returns>
		/// <param name="stage">ステージ名</param>
		public Setting FindSetting( string stage )
		{
			// Returns null both before deserialization has built the table and for an unknown
			// stage name.
			if( settingTable == null ){
				return null;
			}
			if( settingTable.ContainsKey( stage ) == false ){
				return null;
			}
			return settingTable[stage];
		}
	}
}
