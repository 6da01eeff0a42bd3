using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Utility;

namespace DalraDor.Config
{
	/// <summary>
	/// ゲーム設定情報
	/// </summary>
	public class GameSetting : ISerializationCallbackReceiver
	{
		/// <summary>
		/// One entry per RGST command. prmstr is a value ANDed with parameters and prmcnt counts
		/// command arguments.
		/// </summary>
		[Serializable]
		public class Regident
		{
			/// <summary>
			/// スクリプトファイル名
			/// </summary>
			[SerializeField]
			public string script;

			/// <summary>
			/// コマンド引数カウント
			/// </summary>
			public int prmcnt;

			/// <summary>
			/// パラメーターAND値
			/// </summary>
			public int prmstr;
		}

		/// <summary>
		/// RGSTコマンド情報
		/// </summary>
		[SerializeField]
		public List<Regident> regident = new List<Regident>();

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}
}
