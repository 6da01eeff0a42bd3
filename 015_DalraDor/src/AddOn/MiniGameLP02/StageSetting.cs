/*
 * Loads point and chain tables through Unity serialization and builds id-keyed dictionaries after
 * deserialization, keeping the first of any duplicate ids. Each chain entry's five fields become
 * an array ended by -1, together with a count of the leading valid entries. Find never returns
 * null, because unknown ids get one shared placeholder table. IncPointCount and ResetPointCount
 * maintain a hit counter on each entry.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization.Json;
	using UnityEngine;

	using global::DalraDor;
	using global::DalraDor.Script;


	/// <summary>
	///ゲーム固有設定
	/// </summary>
	public class StageSetting : ISerializationCallbackReceiver
	{
		[System.Serializable]
		public class PointTable
		{
			[SerializeField]
			public int ID;
			public int Point;
			public int Tension;
			public int Pleasure;
			public int Love;
			/// <summary>
			/// Runtime counter only; ResetPointCount sets it back to 0.
			/// </summary>
			[NonSerialized]
			public int PointCount;
		}

		[System.Serializable]
		public class ChainTable
		{
			[SerializeField]
			public int ID;
			public int Chain1 = -1;
			public int Chain2 = -1;
			public int Chain3 = -1;
			public int Chain4 = -1;
			public int Chain5 = -1;
			[NonSerialized]
			public int[] Chain;
			public int count;
		}

		[SerializeField]
		private List<PointTable> pointTable;
		[SerializeField]
		private List<ChainTable> chainTable;

		[NonSerialized]
		public Dictionary<int, PointTable> pointMap;
		public Dictionary<int, ChainTable> chainMap;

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
			pointMap = new Dictionary<int, PointTable>();
			foreach( PointTable table in pointTable ){
				if( pointMap.ContainsKey( table.ID ) == false ){
					pointMap.Add( table.ID, table );
				}
			}

			chainMap = new Dictionary<int, ChainTable>();
			foreach( ChainTable table in chainTable ){
				// Six slots are used so that index 5 is always a -1 terminator, even when all five
				// chains are set.
				table.Chain = new int[6];
				table.Chain[0] = table.Chain1;
				table.Chain[1] = table.Chain2;
				table.Chain[2] = table.Chain3;
				table.Chain[3] = table.Chain4;
				table.Chain[4] = table.Chain5;
				table.count = 0;
				table.Chain[5] = -1;
				// count stops at the first -1: Chain1=4, Chain2=7, Chain3=-1 and Chain4=9 give a
				// count of 2, and 9 lies past the end.
				for( int i=0 ; i<5 ; i++ ){
					if( table.Chain[i] == -1 ){
						break;
					}
					table.count++;
				}
				if( chainMap.ContainsKey( table.ID ) == false ){
					chainMap.Add( table.ID, table );
				}
			}
		}

		/// <summary>
		/// ポイントテーブルの取得
		/// </summary>
		/// <returns>ポイントテーブルを返す</returns>
		/// <param name="id">ポイントID</param>
		public PointTable Find( int id )
		{
			if( pointMap.ContainsKey( id ) == false ){
				// Unknown ids return emptyPoint, whose values are all zero, so callers need no
				// null check.
				return emptyPoint;
			}
			return pointMap[id];
		}

		/// <summary>
		/// ポイントカウンターのリセット
		/// </summary>
		public void ResetPointCount()
		{
			// Walks the serialized list, so every entry is cleared, including duplicates left out
			// of pointMap; emptyPoint is not in this list.
			foreach( PointTable references in pointTable ){
				references.PointCount = 0;
			}
		}

		/// <summary>
		/// ポイントカウンターのインクリメント
		/// </summary>
		/// <param name="id">ポイントID</param>
		public void IncPointCount( int id )
		{
			// For an unknown id, the increment lands on the shared emptyPoint.
			PointTable ret = Find( id );
			if( ret != null ){
				ret.PointCount++;
			}
		}
		/// <summary>
		/// Shared placeholder that Find returns for unknown ids.
		/// </summary>
		private PointTable emptyPoint = new PointTable();
	}
}
