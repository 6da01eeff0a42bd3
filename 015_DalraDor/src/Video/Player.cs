/*
 * Represents one named video that may or may not hold one of the manager's pooled Unity
 * VideoPlayers. While LinkedVideoPlayerIndex is non-negative, properties and controls forward to
 * that VideoPlayer; otherwise cached fields answer, and Play and Pause drive a Stopwatch as
 * virtual playback. ReadVideo asks the manager for a slot, and the manager calls back
 * AttachVideoPlayer, which copies the cached settings onto the VideoPlayer and hooks its events.
 * Stop, SetOwner(null), a failed load and eviction by the manager all go through
 * DetachVideoPlayer, which releases the slot and clears the file name, so ReadVideo must run again
 * before Play does anything.
 */
using System;
using UnityEngine.Video;

namespace DalraDor.Video
{
	public class Player
	{
		internal PlaneVideoGameObject OwnerGameObject;

		private VideoPlayerManager manager = SingletonMonoBehaviour<VideoPlayerManager>.Instance;
		public string Key { get; private set; } = "";
		/// <summary>
		/// -1 means no pooled VideoPlayer is linked (virtual); otherwise it indexes the manager's
		/// PlayerObjects and AllocatedPlayers lists.
		/// </summary>
		internal int LinkedVideoPlayerIndex = -1;

		private string VideoFileName = null!;
		
		private UnityEngine.Color32 Color = new UnityEngine.Color32(255, 255, 255, 255);

		/// <summary>
		/// Set by Play and cleared on each attach; until it is set, CanDetachVideoPlayer keeps the
		/// slot from being reclaimed.
		/// </summary>
		private bool isStarted = false;
		/// <summary>
		/// Used only for virtual playback; Play starts or resumes it without resetting, and
		/// ReadVideo and DetachVideoPlayer drop it.
		/// </summary>
		private System.Diagnostics.Stopwatch VirtualPlayTime = null!;

		/// <summary>
		/// Caller callbacks relayed from the linked VideoPlayer by the Event* handlers below, so
		/// they fire only while a VideoPlayer is attached.
		/// </summary>
		public VideoPlayer.EventHandler started = null!;
		public VideoPlayer.EventHandler prepareCompleted = null!;
		public VideoPlayer.EventHandler loopPointReached = null!;
		public VideoPlayer.ErrorEventHandler errorReceived = null!;

		/// <summary>
		/// Tells the manager whether this player's slot may be reclaimed: an unlinked player always
		/// may, a linked one only once it has been played, has prepared and is no longer playing.
		/// For example, a non-looping clip that ran to its end reports true, while a clip that is
		/// loaded but not yet played reports false.
		/// </summary>
		internal bool CanDetachVideoPlayer { get {
			var player = GetVideoPlayer();
			if (player != null)
			{
				if (isStarted == false)
					return false;
				if (player.isPrepared == false)
					return false;
				if (player.isPlaying)
					return false;
				return true;
			}
			return true;
		} }


		#region VideoPlayer

		public bool IsVirtual { get => LinkedVideoPlayerIndex < 0; }

		/// <summary>
		/// Zero while virtual, just as frame below is -1 and canSetTime is false.
		/// </summary>
		public uint width { get => GetVideoPlayer() ?.width ?? 0; }
		public uint height { get => GetVideoPlayer() ?.height ?? 0; }
		
		public double time { get { 
				var player = GetVideoPlayer();
				if (player != null) return player.time;
				return 0; } 
			set { 
				var player = GetVideoPlayer(); 
				if (player != null) player.time = value;
			} }

		public bool canSetTime { get => GetVideoPlayer() ?.canSetTime ?? false; }

		/// <summary>
		/// Setters of this kind write the cached field as well as any linked VideoPlayer, so the
		/// value survives detaching and is reapplied by AttachVideoPlayer.
		/// </summary>
		public float playbackSpeed { get => _playbackSpeed;
			set {
				var player = GetVideoPlayer();
				if (player != null) player.playbackSpeed = value;
				_playbackSpeed = value;
			} }

		public bool canSetPlaybackSpeed { get => GetVideoPlayer() ?.canSetPlaybackSpeed ?? false; }

		private float _playbackSpeed = 1f;

		public bool isLooping { get => _isLooping;
			set {
				var player = GetVideoPlayer();
				if (player != null) player.isLooping = value;
				_isLooping = value;
			} }

		/// <summary>
		/// The setter touches only the cached flag, so the value shows only while no VideoPlayer is
		/// linked.
		/// </summary>
		public bool isPaused { get => GetVideoPlayer() ?.isPaused ?? _isPaused; set => _isPaused = value; }

		public bool isPlaying { get => GetVideoPlayer() ?.isPlaying ?? _isPlaying; }

		public bool isPrepared { get => GetVideoPlayer() ?.isPrepared ?? _isPrepared; }

		private bool _waitForFirstFrame = true;

		public bool waitForFirstFrame { get => _waitForFirstFrame; set {
				var player = GetVideoPlayer();
				if (player != null) player.waitForFirstFrame = value;
				_waitForFirstFrame = value;
			} }

		public long frame { get => GetVideoPlayer() ?.frame ?? -1; }

		private VideoAudioOutputMode _audioOutputMode = VideoAudioOutputMode.Direct;
		public VideoAudioOutputMode audioOutputMode { get => _audioOutputMode; set {
				var player = GetVideoPlayer();
				if (player != null) player.audioOutputMode = value;
				_audioOutputMode = value;
			} }

		private VideoRenderMode _renderMode = VideoRenderMode.RenderTexture;
		public VideoRenderMode renderMode { get => _renderMode; set {
				var player = GetVideoPlayer();
				if (player != null) player.renderMode = value;
				_renderMode = value;
			} }

		/// <summary>
		/// Not cached: a value set while virtual is dropped, and the getter then yields null.
		/// </summary>
		public UnityEngine.RenderTexture targetTexture { get => GetVideoPlayer()?.targetTexture!; set { 
				var player = GetVideoPlayer();
				if (player != null) player.targetTexture = value;
			} }


		private void EventStarted(UnityEngine.Video.VideoPlayer videoPlayer)
		{
			if (started != null) started(videoPlayer);
		}

		private void EventPrepareCompleted(UnityEngine.Video.VideoPlayer videoPlayer)
		{
			_isPrepared = true;
			if (prepareCompleted != null) prepareCompleted(videoPlayer);
		}

		private void EventLoopPointReached(UnityEngine.Video.VideoPlayer videoPlayer)
		{
			if (loopPointReached != null) loopPointReached(videoPlayer);
		}

		private void EventErrorReceived(UnityEngine.Video.VideoPlayer videoPlayer, string message)
		{
			if (errorReceived != null) errorReceived(videoPlayer, message);
		}

		/// <summary>
		/// AddEvent and DeleteEvent must stay paired, so that a pooled VideoPlayer handed to
		/// another Player stops calling back into this one.
		/// </summary>
		private void AddEvent(UnityEngine.Video.VideoPlayer videoPlayer)
		{
			videoPlayer.errorReceived += EventErrorReceived;
			videoPlayer.started += EventStarted;
			videoPlayer.prepareCompleted += EventPrepareCompleted;
			videoPlayer.loopPointReached += EventLoopPointReached;
		}

		private void DeleteEvent(UnityEngine.Video.VideoPlayer videoPlayer)
		{
			videoPlayer.errorReceived -= EventErrorReceived;
			videoPlayer.started -= EventStarted;
			videoPlayer.prepareCompleted -= EventPrepareCompleted;
			videoPlayer.loopPointReached -= EventLoopPointReached;
		}

		#endregion

		public void Pause()
		{
			var player = GetVideoPlayer();
			if (player != null)
			{
				player.Pause();
				return;
			}

			// Virtual pause: only a running stopwatch is stopped, so a second Pause leaves the
			// flags unchanged.
			if (VirtualPlayTime != null)
			{
				if (VirtualPlayTime.IsRunning)
				{
					VirtualPlayTime.Stop();
					_isPlaying = false;
					_isPaused = true;
				}
			}
		}

		public void Play()
		{
			// There is nothing to play until ReadVideo has set a file name, and detaching clears
			// it again.
			if (VideoFileName == null)
				return;

			var playerGameObject = GetPlayerGameObject();
			if (playerGameObject != null)
			{
				isStarted = true;
				playerGameObject.Play();
				return;
			}

			
			isStarted = true;
			_isPlaying = true;
			_isPaused = false;
			// No VideoPlayer could be had, so elapsed time is tracked on the stopwatch instead; a
			// Play after Pause resumes from the stopped time.
			if (VirtualPlayTime == null) VirtualPlayTime = new System.Diagnostics.Stopwatch();
			VirtualPlayTime.Start();
		}

		public void Prepare()
		{
			var player = GetVideoPlayer();
			if (player != null)
				player.Prepare();
		}

		public void Stop()
		{
			var player = GetVideoPlayer();
			if (player != null) player.Stop();
			_isPlaying = false;
			_isPaused = false;

			// Stopping also returns the pooled VideoPlayer to the manager and clears the file
			// name.
			DetachVideoPlayer();
		}

		public void SetDirectAudioVolume(ushort trackIndex, float volume)
		{
			var player = GetVideoPlayer();
			if (player != null) player.SetDirectAudioVolume(trackIndex, volume);
		}

		public Player(string key)
		{
			Key = key;
		}

		public void SetOwner(PlaneVideoGameObject owner)
		{
			OwnerGameObject = owner;

			
			// Losing the owner stops and releases the slot, since the pooled object is parented
			// under the owner.
			if (owner == null)
			{
				Stop();
				return;
			}

			var playerGameObject = GetPlayerGameObject();
			if (playerGameObject != null)
			{
				// Moves an already linked pooled object under the new owner, which also activates
				// it, and halts its playback.
				playerGameObject.SetParentGameObject(owner.gameObject);
				playerGameObject.VideoPlayer.Stop();
			}
		}

		private UnityEngine.Video.VideoPlayer? GetVideoPlayer(bool tryAlloc = false)
		{
			return manager.GetVideoPlayer(this, tryAlloc);
		}

		private PlayerGameObject GetPlayerGameObject()
		{
			// Never allocates, unlike GetVideoPlayer(true), and returns null while virtual.
			return manager.GetPlayerGameObject(this, false);
		}

		public bool ReadVideo(string filename)
		{
			// The file name is cleared before allocating so that AttachVideoPlayer, called back by
			// the manager inside GetVideoPlayer(true), returns before loading; the file is then
			// loaded once, below.
			VirtualPlayTime = null!;
			VideoFileName = null!;
			_isPrepared = false;
			var videoPlayer = GetVideoPlayer(true);

			VideoFileName = filename;
			if (videoPlayer != null)
			{
				if (ReadVideo(videoPlayer))
					return true;
				// A failed load gives the slot back at once.
				DetachVideoPlayer();
			}
			else
			{
				DalraDor.Log("Video " + filename + " : 再生数オーバーのため再生しません");
			}
			// After a failure the player is unlinked, so isPrepared reads this field and reports
			// true instead of staying false.
			_isPrepared = true; // 失敗
			return false;
		}

		private bool _isLooping = false;

		private bool _isPaused = false;

		private bool _isPlaying = false;
		private bool _isPrepared = false;
		
		private bool ReadVideo(VideoPlayer videoPlayer)
		{
			Log("ReadVideo : " + VideoFileName);
			// FileManager sets up the VideoPlayer for the file under MOVIE. On success, playback
			// is held paused while Prepare loads it, and the pooled object is flagged to rebuild
			// its mesh; the index is already set at this point, so GetPlayerGameObject finds the
			// object.
			if (SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadVideo("MOVIE", VideoFileName, videoPlayer))
			{
				videoPlayer.Pause();
				videoPlayer.Prepare();

				GetPlayerGameObject().SetUpdateMesh();
				return true;
			}
			return false;
		}

		private void InitializeParam()
		{
			_isPrepared = false;

			isStarted = false;
		}
		#region FromManager

		/// <summary>
		/// Called by the manager after it reserves slot index. The index is stored first because
		/// every later GetVideoPlayer call here depends on it; the cached settings are then copied
		/// across and the events hooked before any load starts.
		/// </summary>
		internal void AttachVideoPlayer(int index, VideoPlayer videoPlayer)
		{
			LinkedVideoPlayerIndex = index;
			InitializeParam();
			// Set Param


			videoPlayer.isLooping = _isLooping;

			videoPlayer.playbackSpeed = _playbackSpeed;

			videoPlayer.waitForFirstFrame = _waitForFirstFrame;

			videoPlayer.renderMode = _renderMode;

			videoPlayer.audioOutputMode = _audioOutputMode;

			AddEvent(videoPlayer);

			if (VideoFileName == null)
				return;

			if (ReadVideo(videoPlayer) == false)
			{
				Log("ReadVideoError : " + VideoFileName);
				DetachVideoPlayer();
				return;
			}
		}

		/// <summary>
		/// Must run while LinkedVideoPlayerIndex is still set, because GetVideoPlayer and
		/// manager.DetachPlayer both find the slot through it. Afterwards the player is virtual,
		/// with isPrepared reporting true and no file name, so Play does nothing until ReadVideo
		/// runs again.
		/// </summary>
		internal void DetachVideoPlayer()
		{
			string flag = _isPrepared ? "true" : "false";
			Log("Detach : " + VideoFileName + " : prepared " + flag);
			var videoPlayer = GetVideoPlayer();
			if (videoPlayer != null)
			{
				DeleteEvent(videoPlayer);
				manager.DetachPlayer(this);
			}
			LinkedVideoPlayerIndex = -1;

			_isPrepared = true;
			VideoFileName = null!;
			VirtualPlayTime = null!;
		}


		#endregion

		private void Log(string msg)
		{
			// Prefixes the slot index and key, for example "VideoPlayer 0 [intro] : ReadVideo :
			// a.mp4".
			DalraDor.Log(
				String.Format("VideoPlayer {0} [{1}] : {2}",
				LinkedVideoPlayerIndex,
				Key,
				msg));
		}
	}
}
