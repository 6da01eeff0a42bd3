/*
 * Shared record of values passed between the mini game and its script. It covers timing, hit
 * results, scores, rank, and requests such as the next block, a voice to play or a stage table
 * change. The helper methods only set request fields. Reset clears everything except randNum, so
 * randint keeps avoiding its last value across resets.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using UnityEngine;

	/// <summary>
	/// スクリプトとの受け渡しパラメータ
	/// </summary>
	public class ScriptParam
	{
		public float timeCurrent;
		public float timeRemain;
		public float timeRatio;
		public int hitID;
		public int hitLevel;
		public int point;
		public int tension;
		public int mission;
		public int pleasure;
		public int love;
		public bool press;
		public int currentScore;
		public int currentTension;
		public int currentMission;
		public int currentLevel;
		public int currentRank;
		public int rankVoice;
		public string nextBlock;
		public string image;
		public string clickableMap;
		public string pushBom;
		public int enableBom;
		public int playVoiceID;
		public bool isChangeStageTable;
		public string stageTable;
		public string log;
		public int randNum;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ScriptParam()
		{
			// Only these fields get explicit values here; the strings stay null until Reset sets
			// them to empty.
			isChangeStageTable = false;
			currentRank = 0;
			currentLevel = 0;
			randNum = -1;
		}

		/// <summary>
		/// リセット
		/// </summary>
		public void Reset()
		{
			timeCurrent = 0.0f;
			timeRemain = 0.0f;
			timeRatio = 0.0f;
			hitID = 0;
			hitLevel = 0;
			point = 0;
			tension = 0;
			mission = 0;
			pleasure = 0;
			love = 0;
			press = false;
			currentScore = 0;
			currentTension = 0;
			currentMission = 0;
			currentLevel = 0;
			currentRank = 0;
			rankVoice = 0;
			nextBlock = "";
			image = "";
			clickableMap = "";
			pushBom = "";
			enableBom = 0;
			playVoiceID = 0;
			isChangeStageTable = false;
			stageTable = "";
			log = "";
		}

		/// <summary>
		/// 次のブロックの設定
		/// </summary>
		/// <param name="next">ブロック名</param>
		public void SetNext( string next )
		{
			nextBlock = next;
		}

		/// <summary>
		/// ボムの有効化
		/// </summary>
		public void EnableBom()
		{
			enableBom = 1;
		}

		/// <summary>
		/// ボイス再生の指定
		/// </summary>
		/// <param name="id">ボイスID</param>
		public void PlayVoice( int id )
		{
			playVoiceID = id;
		}

		/// <summary>
		/// ステージテーブルの変更
		/// </summary>
		/// <param name="table">テーブル名</param>
		public void ChangeStageTable( string table )
		{
			// The flag stays true until Reset clears it.
			isChangeStageTable = true;
			stageTable = table;
		}

		/// <summary>
		/// 前回と異なる乱数の取得
		/// </summary>
		/// <returns>s以上e以下の乱数を返す</returns>
		/// <param name="s">最小値</param>
		/// <param name="e">最大値</param>
		public int randint( int s, int e )
		{
			// When s is not below e, s is returned and randNum is left unchanged.
			if( s >= e ){
				return s;
			}
			// Unity's integer Random.Range excludes its maximum, so passing e+1 makes e reachable.
			int value = Random.Range( s, e+1 );
			// Rerolls until the value differs from the last one: with s=1, e=3 and a last value of
			// 2, only 1 or 3 can come back. randNum is shared by all ranges, so a last value
			// outside the current range never blocks.
			while( value == randNum ){
				value = Random.Range( s, e+1 );
			}
			randNum = value;
			return value;
		}
	}
}
