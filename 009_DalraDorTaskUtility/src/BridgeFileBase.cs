/*
 * Tracks one file's load and expand lifecycle as a state value plus a reference count. A file
 * starts in WaitForLoad, and a driver such as FileLoadTask moves it through Loading, FileLoaded
 * and WaitForExpand. SetComplete then picks WaitForMainThreadProcess or Complete, depending on
 * IsNeedMainThreadProcess. Subclasses override Load, Expand and MainThreadProcess to do the real
 * work, and the base versions only report whether the current state fits that step.
 */
using System;

namespace DalraDor.TaskUtility
{
	/// <summary>
	/// ファイル。ゲームで使用可能なデータへ変換。実態はAssetDataオブジェクト
	/// </summary>
	public abstract class BridgeFileBase : IDisposable
	{

		/// <summary>
		/// ロード・展開の状態
		/// </summary>
		public enum States
		{
			Unknown,
			Cancel,
			Error,
			WaitForLoad,
			Loading,
			FileLoaded,
			WaitForExpand,
			Expanding,
            WaitForMainThreadProcess,
            Complete,//NOTE 完成
		}

		/// <summary>
		/// パス
		/// </summary>
		public string FilePath
		{
			get;
			protected set;
		}

		/// <summary>
		/// キャッシュされたデータに接続するための鍵となる
		/// </summary>
		public virtual string FileKey => FilePath;

		/// <summary>
		/// データの展開が必要か
		/// </summary>
		public bool IsNeedExpand
		{
			get;
			protected set;
		}

		/// <summary>
		/// メインスレッドでの処理が必要か
		/// </summary>
		public bool IsNeedMainThreadProcess
		{
			get;
			protected set;
		}

		/// <summary>
		/// 使用する準備が出来た
		/// </summary>
		public bool IsCompleted
		{
			// Error and WaitForMainThreadProcess also count as completed, so
			// BridgeFileGroup.IsCompleted turns true once every file has failed or finished its
			// background steps.
			get
			{
				switch ( State )
				{
					case States.Error:
					case States.WaitForMainThreadProcess:
					case States.Complete:
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// メインスレッドの作業待ち
		/// </summary>
		public bool IsWaitMainThreadProcess => State == States.WaitForMainThreadProcess;

		/// <summary>
		/// エラーか
		/// </summary>
		public bool IsError => State == States.Error;


		/// <summary>
		/// FileLoadTask.Add sets this the first time the file is queued; a second Add marks the
		/// file Complete instead of loading it again.
		/// </summary>
		public bool UsedFlag;

		/// <summary>
		/// ロード・展開の状態
		/// </summary>
		public States State
		{
			get; protected set;
		} = States.Unknown;

		/// <summary>
		/// 参照カウント
		/// </summary>
		public int ReferenceCount { get; private set; } = 1;


		public BridgeFileBase ( string path )
		{
			this.FilePath = path;

			this.State = States.WaitForLoad;
		}

		public virtual void Dispose ()
		{
		}

		public void SetState( States state ) => this.State = state;
		public void SetLoading() => this.State = States.Loading;
		public void SetExpanding() => this.State = States.Expanding;
		public void SetComplete ()
		{
			if ( IsNeedMainThreadProcess )
			{
				this.State = States.WaitForMainThreadProcess;
			}
			else
			{
				this.State = States.Complete;
			}
		}
		public void SetError() => this.State = States.Error;

		/// <summary>
		/// AssetDataを読み込む
		/// </summary>
		public virtual bool Load()
		{
			return State == States.Loading;
		}

		/// <summary>
		/// AssetDataを解凍する
		/// </summary>
		public virtual bool Expand () => State == States.WaitForExpand;

		/// <summary>
		/// AssetDataのメインスレッドでの処理
		/// </summary>
		public virtual bool MainThreadProcess()
		{
			// Only a file in WaitForMainThreadProcess moves to Complete; any other state returns
			// false and is left unchanged, so a group can call this on every file.
			if ( State != States.WaitForMainThreadProcess ) return false;

			State = States.Complete;
			return true;
		}

		/// <summary>
		/// 参照カウントをプラスする
		/// </summary>
		/// <param name="count"></param>
		public void CountUp ( int count = 1 )
		{
			ReferenceCount += count;
		}

		/// <summary>
		/// 参照カウントをマイナスする
		/// </summary>
		/// <param name="count"></param>
		public bool CountDown ( int count = 1 )
		{
			// Example: with a count of 1, CountDown() leaves 0 and returns true; a count driven
			// below zero is clamped to 0, so true means no references remain.
			ReferenceCount -= count;
			if ( ReferenceCount > 0 )
			{
				return false;
			}
			else
			{
				ReferenceCount = 0;
				return true;
			}
		}

	}

}
