/*
 * Describes what a script step is currently waiting on: a StatusType, a duration for time waits,
 * and optional string parameters. Clear, Set and SetTime each reset Param to null, so SetParam has
 * to come after them. Clone produces an independent WaitStatus with its own Param array, and
 * IsBreakStatus picks out seven of the statuses.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Module.DalraDor2
{
	public class WaitStatus
	{
		/// <summary>ステータスの種類</summary>
		public enum StatusType
		{
			/// <summary>何も待っていない</summary>
			None,
			/// <summary>決まった時間の時間待ち</summary>
			WaitTime,
			/// <summary>エフェクトの終了待ち</summary>
			Effect,
			/// <summary>パーティクルの終了待ち</summary>
			Particle,
			/// <summary>SE終了待ち</summary>
			Se,
			/// <summary>PCM終了待ち</summary>
			Pcm,
			/// <summary>キー入力待ち</summary>
			Key,
			/// <summary>入力待ち</summary>
			Input,
			/// <summary>BGM終了待ち</summary>
			Bgm,
			/// <summary>アニメーションの終了待ち</summary>
			Animation3D,
			/// <summary>ページ待ち</summary>
			Page,
			/// <summary>Break</summary>
			Break,

			/// <summary>モード変更</summary>
			ModeChange,
			/// <summary>ゲーム終了</summary>
			Quit,
			/// <summary>無過去ゲーム終了へ移行</summary>
			QuitMemories,
			/// <summary>タイトルクエリ移行</summary>
			QuitTitle,

			/// <summary>ジャンプの停止開始待ち</summary>
			JumpStop,
			Move,
			MoveProc,

			/// <summary>ビデオ再生の終了待ち</summary>
			Video,
			/// <summary>ビデオの読み込み待ち</summary>
			VideoLoad,
			/// <summary>ビデオの再生待ち</summary>
			VideoPlay,

			/// <summary>マウスプレビューリング</summary>
			MplPre,
			/// <summary>マウスタグリング</summary>
			Mpl,

			/// <summary>タグチック命令 空きスロット0 なし/あり</summary>
			TagTick,
			/// <summary>タグチック命令 空きスロット0 あり</summary>
			TagTickDelay,

			/// <summary>バックトレース再開</summary>
			BtTask,

			SelLogRet,
		}

		/// <summary>ステータスの種類</summary>
		public StatusType Status { get; private set; }

		/// <summary>何も待っていないか</summary>
		public bool IsNone { get { return Status == StatusType.None; } }

		/// <summary>待っている時間</summary>
		public float WaitTime { get; private set; }
		/// <summary>パラメーター</summary>
		public string[] Param { get; private set; }

		/// <summary>コンストラクタ</summary>
		public WaitStatus()
		{
			Clear();
		}
		/// <summary>コンストラクタ ステータスのタイプを指定</summary>
		/// <param name="type">ステータスのタイプ</param>
		/// <param name="time">時間</param>
		public WaitStatus(StatusType type, float time = 0.0f)
		{
			// time defaults to 0, so new WaitStatus(StatusType.Key) gives a Key status with
			// WaitTime 0.
			Set(type, time);
		}
		/// <summary>コンストラクタ 時間待ちの時間を指定</summary>
		/// <param name="time">時間待ち時間</param>
		public WaitStatus(float time)
		{
			// Yields a WaitTime status; WaitStatus(2.5f) means Status WaitTime with WaitTime 2.5.
			SetTime(time);
		}

		/// <summary>クリア</summary>
		public void Clear()
		{
			Status = StatusType.None;
			WaitTime = 0.0f;
			Param = null;
		}

		/// <summary>セットする</summary>
		/// <param name="type">ステータスのタイプ</param>
		/// <param name="time">時間</param>
		public void Set(StatusType type, float time = 0.0f)
		{
			Status = type;
			WaitTime = time;
			Param = null;
		}

		/// <summary>時間を設定する</summary>
		/// <param name="time">時間</param>
		public void SetTime(float time)
		{
			Status = StatusType.WaitTime;
			WaitTime = time;
			Param = null;
		}

		/// <summary>
		/// The array is stored as given, not copied, so later changes made by the caller show
		/// through; Clone is what copies it.
		/// </summary>
		public void SetParam(params string[] param)
		{
			Param = param;
		}

		public virtual WaitStatus Clone()
		{
			// The copy is a plain WaitStatus built through Clear and then overwritten by
			// CopyMember.
			var result = new WaitStatus();
			result.CopyMember( this );
			return result;
		}

		protected virtual void CopyMember( WaitStatus src )
		{
			Status = src.Status;
			WaitTime = src.WaitTime;
			if( src.Param == null ) {
				Param = null;
			}else {
				// The fresh array holds the same string references; strings are immutable, so
				// clone and source share no mutable state.
				Param = new string[src.Param.Length];
				src.Param.CopyTo( Param, 0 );
			}
		}

		public bool IsBreakStatus()
		{
			// True for Break, ModeChange, the three Quit variants, JumpStop and Video; WaitTime,
			// Key and the rest return false.
			switch( Status ) {
				case StatusType.Break:
				case StatusType.ModeChange:
				case StatusType.Quit:
				case StatusType.QuitMemories:
				case StatusType.QuitTitle:
				case StatusType.JumpStop:
				case StatusType.Video:
					return true;
			}
			return false;
		}
	}
}
