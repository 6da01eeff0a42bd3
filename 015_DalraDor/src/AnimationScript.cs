/*
 * Runs a binary animation script against a frame clock. Load parses a header and a table of
 * entries, each a command code plus eight typed parameters. Decode then steps Cursor through those
 * entries for as long as the elapsed frames, scaled by Speed, reach the current wait. Image and
 * Wait consume time and set the next wait; the other commands change the 64 registers, move the
 * cursor, or edit the PatternInfo being built. Each run compares that PatternInfo with a snapshot
 * taken at its start, and Decode copies it out and returns true only when ID, alpha, visibility or
 * position changed. Images registered by ID after Load are looked up through IDToImage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
	//アニメーションスクリプトクラス
	public class AnimationScript
	{
		/// <summary>
		/// The order of members fixes each code matched against the integer read from the data:
		/// Image is 0, Set 1 and so on up to Sub at 17.
		/// </summary>
		enum Command
		{
			Image,				//スクリプトで指定された画像を有効にする
			Set,				//<No>に<パラメータ>を代入する
			Loop,				//<カウンタ>が0以外なら<No>に飛ぶとともにカウンタをデクリメント
			Jump,				//<No>に飛ぶ
			If,					//<パラメータ>が0以外なら<No>に飛ぶ
			Ife,				//<パラメータ>が等しければ<No>に飛ぶ
			Ifn,				//<パラメータ>が等しくなければ<No>に飛ぶ
			Ifg,				//<パラメータ>が大きければ<No>に飛ぶ
			Ifs,				//<パラメータ>が小さければ<No>に飛ぶ
			Ifge,				//<パラメータ>が大きいか等しければ<No>に飛ぶ
			Ifse,				//<パラメータ>が小さいか等しければ<No>に飛ぶ
			Max,				//最大画像枚数をレジスタに代入する
			Blend,				//ブレンド値を変更する
			Disp,				//表示/非表示の切り替え
			Pos,				//描画座標を変更する
			Wait,				//指定したフレームだけウエイトを掛ける
			Add,				//<レジスタ>に<パラメータ>を加算する
			Sub,				//<レジスタ>から<パラメータ>を減算する
		}
		/// <summary>
		/// NUM is 0, VAR 1 and LABEL 2; GetParam returns Data itself for NUM and LABEL,
		/// Register[Data] for VAR, and 0 for any other type.
		/// </summary>
		enum ParameterType
		{
			NUM,		//数値
			VAR,		//レジスタ
			LABEL,		//ラベル
		}
		/// <summary>
		/// Occupies 8 bytes in the data: a 4-byte type followed by a 4-byte value.
		/// </summary>
		private struct AnmScriptParam
		{
			public	int		Type;						//パラメータタイプ
			public	int 	Data;						//データ/レジスタ名/ラベル
		}
		/// <summary>
		/// Occupies 68 bytes in the data: a 4-byte command followed by eight 8-byte parameters.
		/// </summary>
		private class AnmScriptTimeLine
		{
			public	int								Command;	//命令
			public	AnmScriptParam[]				Param;		//パラメータ
			public AnmScriptTimeLine()
			{
			}
		}

		private int		nTimeLineMax = 0;					//タイムラインの数
		private uint	Version = 0;						//データバージョン
		private uint	StartFrame = 0;						//開始時点のフレーム数
		/// <summary>
		/// Frames that must pass after BeforeFrame before the cursor advances again; 0 after a
		/// reset, so the next Decode executes at once.
		/// </summary>
		private int		NextFrame = 0;						//次の場面までの時間
		/// <summary>
		/// Index of the last executed entry; it starts at -1 because DecodeScript increments before
		/// reading.
		/// </summary>
		private int		Cursor = 0;							//スクリプト実行ポインタ
		/// <summary>
		/// Frame at which the current wait began; Image and Wait advance it by each completed wait
		/// so leftover time is not lost between calls.
		/// </summary>
		private uint	BeforeFrame = 0;					//前回処理したフレーム
		/// <summary>
		/// Value the Max command copies into a register; set only through SetMaxID.
		/// </summary>
		private int		MaxID = 0;							//現在の画像ID上限
		/// <summary>
		/// Multiplies the elapsed frame count before it is compared with NextFrame.
		/// </summary>
		private float	Speed = 1.0f;						//再生速度

		/// <summary>
		/// Compared with the first four bytes of the data, read with BitConverter.
		/// </summary>
		const	uint				HeaderID = 0x4D4E41;
		List<AnmScriptTimeLine>		TimeLine = new List<AnmScriptTimeLine>();
		/// <summary>
		/// Script registers addressed by index 0 to 63, both by VAR parameters and by the register
		/// operands of Set, Loop, Max, Add and Sub.
		/// </summary>
		int[]						Register = new int[64];
		Dictionary<int, object>		ImageCollection = new Dictionary<int, object>();
		/// <summary>
		/// PatternInfo built by the commands; InfoBefore holds its state from the start of each
		/// DecodeScript run for the change check.
		/// </summary>
		PatternInfo					Info = new PatternInfo();
		PatternInfo					InfoBefore = new PatternInfo();
		public AnimationScript()
		{
			nTimeLineMax = 0;
			Version = 0;
			StartFrame = 0;
			NextFrame = 0;
			Cursor = 0;
			BeforeFrame = 0;
			MaxID = 0;
			Speed = 1.0f;
			ResetRegister();
			ResetInfo();
		}
		~AnimationScript()
		{
			Unload();
			ImageCollection = null;
		}

		//---------------------------------------------------------
		//	スクリプトの読み込み
		//---------------------------------------------------------
		public bool Load(byte[] scritpData)
		{
			// Clearing first makes a second Load replace the timeline instead of appending to it.
			Unload();
			//ヘッダーチェック
			uint id = BitConverter.ToUInt32(scritpData, 0);
			if (id != HeaderID)
			{
				DalraDor.Log("AnimationScript : データ形式が違います");
				return	false;
			}
			//タイムラインの数
			nTimeLineMax = BitConverter.ToInt32(scritpData, 8);
			// A zero or negative count fails after Unload has already emptied everything.
			if (nTimeLineMax <= 0)
			{
				DalraDor.Log("AnimationScript : タイムライン数が不正です");
				return	false;
			}
			//バージョン
			Version = BitConverter.ToUInt32(scritpData, 4);
			//実データ
			int index = 8+24;
			// Entries start at byte 32, past the ID, the version and a 24-byte block that begins
			// with the count. Entry i therefore starts at 32 + 68*i, so entry 2 starts at byte
			// 168.
			int	ptr = index;
			for (int i = 0; i < nTimeLineMax; i ++)
			{
				AnmScriptTimeLine	timeline = new AnmScriptTimeLine();
				// Eight parameters are read for every command, whether or not it uses them.
				timeline.Param = new AnmScriptParam[8];
				timeline.Command = BitConverter.ToInt32(scritpData, ptr);	ptr += 4;
				for (int j = 0; j < 8; j ++)
				{
					timeline.Param[j].Type = BitConverter.ToInt32(scritpData, ptr);	ptr += 4;
					timeline.Param[j].Data = BitConverter.ToInt32(scritpData, ptr);	ptr += 4;
				}
				TimeLine.Add(timeline);
			}

			// StartFrame and BeforeFrame remain 0 from Unload, so unless SetStartFrame is called,
			// the first Decode adopts its own frame as the base.
			ResetCursor();
			ResetRegister();
			return	true;
		}

		//---------------------------------------------------------
		//	スクリプトの破棄
		//---------------------------------------------------------
		public bool Unload()
		{
			//アニメスクリプトのデータを破棄する
			TimeLine.Clear();
			nTimeLineMax = 0;
			Version = 0;
			StartFrame = 0;
			NextFrame = 0;
			BeforeFrame = 0;
			ResetRegister();
			// Load calls Unload, so images must be registered again after every Load.
			ImageCollection.Clear();
			ResetInfo();
			return	true;
		}

		//---------------------------------------------------------
		//	開始時点でのフレーム設定
		//---------------------------------------------------------
		public bool SetStartFrame(uint baseFrame)
		{
			// Both values move together so elapsed time is measured from this frame. A base of 0
			// counts as unset, and Decode replaces it with the first frame it receives.
			StartFrame = baseFrame;
			BeforeFrame = baseFrame;
			return	true;
		}

		//---------------------------------------------------------
		//	スクリプトのリセット
		//---------------------------------------------------------
		public bool ResetCursor()
		{
			// -1 so that the pre-increment in DecodeScript reads entry 0 first.
			Cursor = -1;
			NextFrame = 0;
			ResetInfo();
			return	true;
		}

		//---------------------------------------------------------
		//	画像データ登録
		//---------------------------------------------------------
		public bool RegistImageData(int imageID, object imageObject)
		{
			// Dictionary.Add throws on an ID that is already registered.
			ImageCollection.Add(imageID, imageObject);
			return	true;
		}

		//---------------------------------------------------------
		//	指定フレームの情報を実行する
		//---------------------------------------------------------
		public bool Decode(uint frame, PatternInfo patternInfo)
		{
			//前回実行時間以降の変更は無いとみなす
			if (frame == 0xFFFFFFFF)
			{
				// uint.MaxValue means no new time: elapsed frames become 0 and only entries whose
				// wait is already 0 execute.
				frame = BeforeFrame;
			}
			// A base of 0 is treated as not yet set.
			if (BeforeFrame == 0)
			{
				BeforeFrame = frame;
			}
			bool	bNew = DecodeScript(frame);
			if (bNew == true)
			{
				// patternInfo is written only when something visible changed; CopyInfo ignores a
				// null target.
				CopyInfo(Info, patternInfo);
			}
			return	bNew;
		}

		//---------------------------------------------------------
		//	画像IDから画像オブジェクトに変換する
		//---------------------------------------------------------
		public object IDToImage(int imageID)
		{
			object	image;
			// Unregistered IDs, including the -1 set by ResetInfo, give null.
			if (ImageCollection.TryGetValue(imageID, out image) == false)
			{
				return	null;
			}
			return	image;
		}

		//---------------------------------------------------------
		//	レジスタ初期化
		//---------------------------------------------------------
		public void ResetRegister()
		{
			for (int i = 0; i < 64; i ++)
			{
				Register[i] = 0;
			}
		}

		//---------------------------------------------------------
		//	レジスタに値をセットする
		//---------------------------------------------------------
		public bool SetRegister(int no, int num)
		{
			//no(0-63)
			if (no < 0 || no >= 64)
			{
				// Out-of-range indices are rejected without writing anything.
				return	false;
			}
			Register[no] = num;
			return	true;
		}

		//---------------------------------------------------------
		//	スクリプト実行の再生スピードを変更する
		//---------------------------------------------------------
		public bool SetSpeed(float speed)
		{
			// No range check is made; 2.0 makes 10 real frames count as 20.
			Speed = speed;
			return	true;
		}

		//---------------------------------------------------------
		//	最大画像IDを設定
		//---------------------------------------------------------
		public void SetMaxID(int max)
		{
			MaxID = max;
		}

		//-----------------------------------------------------------------------------
		//	出力用PatternInfo取得
		//-----------------------------------------------------------------------------
		public PatternInfo GetInfo(ref PatternInfo patternInfo)
		{
			// The returned object is the internal Info itself, so it reflects later Decode calls;
			// the optional argument receives a field copy instead.
			if (patternInfo != null)
			{
				CopyInfo(Info, patternInfo);
			}
			return	Info;
		}

		//-----------------------------------------------------------------------------
		//	PatternInfoコピー
		//-----------------------------------------------------------------------------
		private void CopyInfo(PatternInfo from, PatternInfo to)
		{
			if (to == null)
			{
				return;
			}
			to.ID       =   from.ID;
			to.Alpha    =   from.Alpha;
			to.Disp     =   from.Disp;
			// Vector2Int is a struct, so the position is copied by value.
			to.Position =   from.Position;
		}

		//-----------------------------------------------------------------------------
		//	PatternInfoを比較し差があるかを判定する
		//-----------------------------------------------------------------------------
		private bool CompareInfo(PatternInfo infoA, PatternInfo infoB)
		{
			// Any one of the four fields differing counts as a change.
			if (infoB.ID != infoA.ID)				{	return	true;	}
			if (infoB.Alpha != infoA.Alpha)			{	return	true;	}
			if (infoB.Disp != infoA.Disp)			{	return	true;	}
			if (infoB.Position != infoA.Position)	{	return	true;	}
			return	false;
		}

		//-----------------------------------------------------------------------------
		//	指定フレームの情報を実行する
		//-----------------------------------------------------------------------------
		private bool DecodeScript(uint frameOriginal)
		{
			// Unsigned subtraction, then a cast; frame 1050 with base 1000 gives 50.
			int		frame = (int)(frameOriginal - BeforeFrame);
			AnmScriptParam[]	nsp;
			bool	bNew = false;

			//この情報を保存しておき、後で比較することで、
			//描画するデータが変更されたかを知る
			CopyInfo(Info, InfoBefore);

			//これ以上実行する情報が無い
			if (Cursor >= nTimeLineMax)
			{
				// With the script finished, Info is left unchanged and false is returned.
				return	bNew;
			}

			//次回実行フレームに達したら実行する
			frame = (int)(frame * Speed);
			// Commands other than Image and Wait leave frame and NextFrame untouched, so a run of
			// them executes within a single call until the next wait is reached.
			while (frame >= NextFrame)
			{
				//スクリプトを進めて行く
				Cursor ++;

				//終端か
				if (Cursor >= nTimeLineMax)
				{
					// Cursor stays at nTimeLineMax, so later calls return early above.
					break;
				}
				nsp = TimeLine[Cursor].Param;
				int ncm = TimeLine[Cursor].Command;
				switch(ncm)
				{
				case (int)Command.Image:						//スクリプトで指定された画像を有効にする
					// Consumes the wait that just ended, e.g. base 1000, wait 10, elapsed 25
					// becomes base 1010, elapsed 15 before the new wait is set.
					BeforeFrame	 = BeforeFrame + (uint)NextFrame;
					frame				-= NextFrame;
					Info.ID = GetParam(nsp[0]);
					// Parameters 1 and 2 give the wait range; Unity's integer Random.Range
					// excludes the maximum, so 10 and 20 yield 10 to 19, and equal values give
					// exactly 10.
					int lim = GetParam(nsp[2]) - GetParam(nsp[1]);
					if (lim != 0)
					{
						NextFrame = UnityEngine.Random.Range(0, lim) + GetParam(nsp[1]);
					}
					else
					{
						NextFrame = GetParam(nsp[1]);
					}
					break;
				case (int)Command.Set:						//<No>に<パラメータ>を代入する
					// Parameter 0 names the register; it receives a random value from [p1, p2), or
					// p1 when the two are equal.
					lim = GetParam(nsp[2]) - GetParam(nsp[1]);
					if (lim != 0)
					{
						lim = UnityEngine.Random.Range(0, lim) + GetParam(nsp[1]);
						Register[GetParam(nsp[0])] = lim;
					}
					else
					{
						Register[GetParam(nsp[0])] = GetParam(nsp[1]);
					}
					break;
				case (int)Command.Loop:						//<カウンタ>が0以外なら<No>に飛ぶとともにカウンタをデクリメント
					int work = GetParam(nsp[0]);
					// A positive counter is decremented and execution continues with the next
					// entry; a counter of zero or less jumps to parameter 1.
					if (Register[work] > 0)
					{
						Register[work] --;
					}
					else
					{
						// The target minus one, because the loop increments before reading: label
						// 5 sets Cursor 4 and entry 5 runs next. Jump and every If form store
						// their targets the same way.
						Cursor = GetParam(nsp[1]) - 1;
					}
					break;
				case (int)Command.Jump:						//<No>に飛ぶ
					Cursor = GetParam(nsp[0]) - 1;
					break;
				case (int)Command.If:						//<パラメータ>が0以外なら<No>に飛ぶ
					// Only values above zero jump; negative values fall through.
					if (GetParam(nsp[0]) > 0)
					{
						Cursor = GetParam(nsp[1]) - 1;
					}
					break;
				case (int)Command.Ife:						//<パラメータ>が等しければ<No>に飛ぶ
					// The comparison forms share a layout: parameters 0 and 1 are compared as
					// signed integers and parameter 2 is the target.
					int	param0 = GetParam(nsp[0]);
					int	param1 = GetParam(nsp[1]);
					if (param0 == param1)
					{
						Cursor = GetParam(nsp[2]) - 1;
					}
					break;
				case (int)Command.Ifn:						//<パラメータ>が等しくなければ<No>に飛ぶ
					param0 = GetParam(nsp[0]);
					param1 = GetParam(nsp[1]);
					if (param0 != param1)
					{
						Cursor = GetParam(nsp[2]) - 1;
					}
					break;
				case (int)Command.Ifg:						//<パラメータ>が大きければ<No>に飛ぶ
					param0 = GetParam(nsp[0]);
					param1 = GetParam(nsp[1]);
					if (param0 > param1)
					{
						Cursor = GetParam(nsp[2]) - 1;
					}
					break;
				case (int)Command.Ifs:						//<パラメータ>が小さければ<No>に飛ぶ
					param0 = GetParam(nsp[0]);
					param1 = GetParam(nsp[1]);
					if (param0 < param1)
					{
						Cursor = GetParam(nsp[2]) - 1;
					}
					break;
				case (int)Command.Ifge:						//<パラメータ>が大きいか等しければ<No>に飛ぶ
					param0 = GetParam(nsp[0]);
					param1 = GetParam(nsp[1]);
					if (param0 >= param1)
					{
						Cursor = GetParam(nsp[2]) - 1;
					}
					break;
				case (int)Command.Ifse:						//<パラメータ>が小さいか等しければ<No>に飛ぶ
					param0 = GetParam(nsp[0]);
					param1 = GetParam(nsp[1]);
					if (param0 <= param1)
					{
						Cursor = GetParam(nsp[2]) - 1;
					}
					break;
				case (int)Command.Max:						//最大画像枚数をレジスタに代入する
					Register[GetParam(nsp[0])] = MaxID;
					break;
				case (int)Command.Blend:					//ブレンド値を変更する
					// The raw value is stored without clamping; ResetInfo starts it at 255.
					Info.Alpha = GetParam(nsp[0]);
					break;
				case (int)Command.Disp:						//表示/非表示の切り替え
					// Any nonzero value shows the image.
					Info.Disp = (GetParam(nsp[0]) == 0) ? false : true;
					break;
				case (int)Command.Pos:						//描画座標を変更する
					Info.Position.x = GetParam(nsp[0]);
					Info.Position.y = GetParam(nsp[1]);
					break;
				case (int)Command.Wait:
					// Same time handling as Image, but the range comes from parameters 0 and 1 and
					// the image ID is left alone.
					BeforeFrame	 = BeforeFrame + (uint)NextFrame;
					frame				-= NextFrame;
					lim = GetParam(nsp[1]) - GetParam(nsp[0]);
					if (lim != 0)
					{
						NextFrame = UnityEngine.Random.Range(0, lim) + GetParam(nsp[0]);
					}
					else
					{
						NextFrame = GetParam(nsp[0]);
					}
					break;
				case (int)Command.Add:
					// Parameter 0 is the register index and parameter 1 the amount.
					int iRegister = GetParam(nsp[0]);
					int num = GetParam(nsp[1]);
					Register[iRegister] += num;
					break;
				case (int)Command.Sub:
					iRegister = GetParam(nsp[0]);
					num = GetParam(nsp[1]);
					Register[iRegister] -= num;
					break;
				// An unknown command ends the call with false; Info edits already made are kept
				// but not reported, and the next call resumes after this entry.
				default:
					//ここに来るのは中途半端なスクリプトのみ...
					//終了を通知し、描画は行わない
					return	false;
				}
			}

			//進行にかかわるパメータしか含まれてないと判定できれば
			//描画する必要はない
			if (CompareInfo(Info, InfoBefore) == true)
			{
				// Only a visible difference from the snapshot is reported as new.
				bNew = true;
			}
			return	bNew;
		}

		//---------------------------------------------------------
		//	レジスタ取得
		//---------------------------------------------------------
		private int GetParam(AnmScriptParam scriptParam)
		{
			int	value = 0;
			int type = scriptParam.Type;
			switch (type)
			{
			case (int)ParameterType.NUM:		//数値
			case (int)ParameterType.LABEL:		//ラベル
				value = scriptParam.Data;
				break;
			case (int)ParameterType.VAR:		//レジスタの値
				// Data is used as a register index.
				value = Register[scriptParam.Data];
				break;
			}
			return	value;
		}

		//---------------------------------------------------------
		//	情報のリセット
		//---------------------------------------------------------
		private void ResetInfo()
		{
			// No image is selected until an Image command runs; the image starts fully opaque,
			// visible and at the origin.
			Info.ID = -1;
			Info.Alpha = 255;
			Info.Disp = true;
			Info.Position.x = 0;
			Info.Position.y = 0;
		}

        #region PatternInfo Class
        /// <summary>
        /// A mutable class; GetInfo hands out the live instance by reference.
        /// </summary>
        public class PatternInfo
        {
            public int		ID;				//描画する画像のID
            public int		Alpha;			//この画像を描くときのブレンド値
            public bool		Disp;			//描画するかどうか
            public Vector2Int	Position;		//描画座標
            public PatternInfo()
			{
			}
        }
        #endregion
    }
}
