/*
 * Runs two background workers over queues of files. The loading worker calls Load on each file in
 * order and then either completes it or hands it to the expanding queue. The expanding worker
 * calls Expand, then completes or fails each file. When a worker ends, it restarts itself if items
 * remain and it was not cancelled. CheckTask restarts idle workers while items are waiting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalraDor.TaskUtility
{
	/// <summary>
	/// ファイルをロードするタスク
	/// </summary>
	public class FileLoadTask
	{

		//Task
		private Task LoadingTask;
		private CancellationTokenSource loadingCancelSource;
		private CancellationToken loadingCancelToken;


		//Task
		private Task ExpandingTask;
		private bool IsExpanding = false;
		private CancellationTokenSource expandingCancelSource;
		private CancellationToken expandingCancelToken;

		/// <summary>
		/// Guards the check-and-set of LoadingTask and IsExpanding so that two concurrent starts
		/// cannot both create a worker.
		/// </summary>
		private readonly object startLock = new object();

		//BridgeBuffer
		private BridgeBuffer LoadingBridgeBuffer = new BridgeBuffer();
		private BridgeBuffer ExpandingBridgeBuffer = new BridgeBuffer();

		public FileLoadTask ()
		{
			//Bufferにデータが入った時に接続する
			this.LoadingBridgeBuffer.AddQueueEvent += this.AddQueueEvent;
		}

		public void Add( BridgeFileBase file )
		{
			// A file that was already queued once is not loaded again; it is marked Complete right
			// away.
			if ( file.UsedFlag )
			{
				file.SetState( BridgeFileBase.States.Complete );
				return;
			}

			file.UsedFlag = true;
			this.LoadingBridgeBuffer.Add( file );
		}

		public void Add( BridgeFileGroup group )
		{
			foreach ( var file in
				group.Files )
			{
				this.Add( file );
			}
		}

		//タスクをキャンセルする。
		public void CancelTask()
		{
			if ( LoadingTask != null )
			{
				loadingCancelSource.Cancel();
			}

			if ( ExpandingTask != null )
			{
				expandingCancelSource.Cancel();
			}
		}

		/// <summary>
		/// 外部で状態を再チェックする場合はこちらを使用する。
		/// </summary>
		public void CheckTask()
		{
			if ( LoadingBridgeBuffer.Count > 0 )
			{
				if ( LoadingTask == null )
				{
					StartLoadingTaskAsync();
				}
			}

			if ( ExpandingBridgeBuffer.Count > 0 )
			{
				if ( ExpandingTask == null )
				{
					StartExpandingTaskAsync();
				}
			}
		}


		private void AddQueueEvent( object sender , AddQueueEventArgs e )
		{
			if ( LoadingTask == null )
			{
				StartLoadingTaskAsync();
			}
		}

		/// <summary>
		/// キューに入った順番に処理を始める。
		/// </summary>
		public async void StartLoadingTaskAsync()
		{
			lock ( startLock )
			{
			if ( LoadingTask != null ) return;

			loadingCancelSource = new CancellationTokenSource();
			loadingCancelToken = loadingCancelSource.Token;

			//AsyncOrTask
			LoadingTask = Task.Run( () =>
				{
					LoadingTaskMain();
				} );
			}

			await LoadingTask;

			bool loadingCancelled;
			lock ( startLock )
			{
			loadingCancelled = loadingCancelSource.IsCancellationRequested;
			LoadingTask = null;
			loadingCancelSource.Dispose();
			loadingCancelSource = null;
			}

			// A cancelled run does not restart even when items are still queued; CheckTask can
			// start it later.
			if ( !loadingCancelled && LoadingBridgeBuffer.Count > 0 )
			{
				StartLoadingTaskAsync();
			}
		}

		private void LoadingTaskMain()
		{
			object item = default;
			while ( true )
			{
				// Items are peeked and dequeued only after handling, so a file still in Loading
				// stays at the head and is rechecked every 1 ms. Load must move the file out of
				// Loading, or this loop keeps waiting on it.
				if ( !LoadingBridgeBuffer.TryPeek( out item ) )
				{
					break;
				}

				if ( item is BridgeFileBase file )
				{
					if ( loadingCancelToken.IsCancellationRequested )
					{
						// On cancel, the head file is marked Cancel and left in the buffer, and
						// the loop ends without dequeuing it.
						file.SetState( BridgeFileBase.States.Cancel );
						break;
					}

					if ( file.State == BridgeFileBase.States.WaitForLoad )
					{
						LoadFile( file );
					}

					if ( file.State == BridgeFileBase.States.Loading )
					{
						Thread.Sleep( 1 );
						continue;
					}

					if ( file.State == BridgeFileBase.States.FileLoaded )
					{
						if ( !file.IsNeedExpand )
						{
							file.SetComplete();
						}
						else
						{
							file.SetState( BridgeFileBase.States.WaitForExpand );
						}
					}

					// A file that needs expansion is queued for the expanding worker, which is
					// started here unless it is already running.
					if ( file.State == BridgeFileBase.States.WaitForExpand )
					{
						ExpandingBridgeBuffer.Add( file );
						StartExpandingTaskAsync();
					}

				}

				LoadingBridgeBuffer.Dequeue();

			}
		}

		private void LoadFile( BridgeFileBase file )
		{
			file.SetState( BridgeFileBase.States.Loading );
			if ( !file.Load() )
			{
				file.SetError();
			}
		}

		/// <summary>
		/// ファイルを展開するタスク(開始はLoadと同時)
		/// </summary>
		private async void StartExpandingTaskAsync()
		{
			lock ( startLock )
			{
			if ( IsExpanding ) return;
			IsExpanding = true;
			}

			expandingCancelSource = new CancellationTokenSource();
			expandingCancelToken = expandingCancelSource.Token;

			ExpandingTask = Task.Run( () =>
				{
					ExpandingTaskMain();
				} );

			await ExpandingTask;

			bool expandingCancelled = expandingCancelToken.IsCancellationRequested;
			expandingCancelSource?.Dispose();
			expandingCancelSource = null;

			ExpandingTask = null;
			IsExpanding = false;

			if ( !expandingCancelled && ExpandingBridgeBuffer.Count > 0 )
			{
				StartExpandingTaskAsync();
			}
		}

		private void ExpandingTaskMain()
		{
			object item = default;
			// Cancellation is checked before each item, so an expand already in progress runs to
			// its end first.
			while ( !expandingCancelToken.IsCancellationRequested )
			{
				if ( !ExpandingBridgeBuffer.TryPeek( out item ) )
				{
					return;
				}

				if ( item is BridgeFileBase file )
				{
					ExpandFile( file );
				}

				ExpandingBridgeBuffer.Dequeue();
			}
		}

		private void ExpandFile( BridgeFileBase file )
		{
			// Success goes through SetComplete, so files that need main-thread work end in
			// WaitForMainThreadProcess rather than Complete.
			if ( !file.Expand() )
			{
				file.SetError();
			}
			else
				file.SetComplete();
		}

	}
}
