// Plain stand-in for the Unity engine API (which cannot run here): video playback as state, no decoding or drawing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
	/// <summary>
	/// Plays video as plain state stepped once per frame from PlayerLoop.BeforeFrame. Prepare or
	/// Play queues the player, the next tick opens the URL file or clip, a pending start raises
	/// started, and time grows by deltaTime times playbackSpeed until length. Nothing is decoded,
	/// so frame only counts ticks, and width, height and length come only from the MP4 header scan.
	/// </summary>
	public enum VideoSource { VideoClip = 0, Url = 1 }
	public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
	public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

	/// <summary>A video's length and size, read from an MP4 header (mvhd / tkhd); other containers give zero.</summary>
	public sealed class VideoClip : Object
	{
		public string originalPath { get; internal set; }
		public double length { get; internal set; }
		public uint width { get; internal set; }
		public uint height { get; internal set; }

		internal static VideoClip Read(string name, Stream s)
		{
			var clip = new VideoClip { name = name };
			if (s != null) using (s) Scan(clip, new BinaryReader(s), s.Length);
			return clip;
		}

		static uint BE(BinaryReader r) { var b = r.ReadBytes(4); return b.Length < 4 ? 0 : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }

		static void Scan(VideoClip clip, BinaryReader r, long end)
		{
			var s = r.BaseStream;
			while (s.Position + 8 <= end)
			{
				long start = s.Position, size = BE(r);
				string kind = new string(r.ReadChars(4));
				if (size == 1) size = (long)((ulong)BE(r) << 32 | BE(r));
				if (size < 8 || start + size > end) return;
				if (kind == "moov" || kind == "trak") Scan(clip, r, start + size);
				else if (kind == "mvhd")
				{
					int version = r.ReadByte(); r.ReadBytes(3 + (version == 1 ? 16 : 8));
					uint scale = BE(r);
					double duration = version == 1 ? (double)((ulong)BE(r) << 32 | BE(r)) : BE(r);
					if (scale > 0) clip.length = duration / scale;
				}
				else if (kind == "tkhd" && clip.width == 0)
				{
					s.Position = start + size - 8;
					clip.width = BE(r) >> 16; clip.height = BE(r) >> 16;
				}
				s.Position = start + size;
			}
		}
	}

	/// <summary>
	/// Prepare opens the source on the next frame (prepareCompleted, or errorReceived when it is missing); Play starts
	/// it (started), time advances with the frames, the end raises loopPointReached and loops or stops.
	/// </summary>
	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);

		static readonly List<VideoPlayer> s_players = new List<VideoPlayer>();
		static VideoPlayer() { PlayerLoop.BeforeFrame += Tick; }

		VideoClip m_opened;
		bool m_preparing, m_prepared, m_playing, m_startPending;
		double m_time;
		long m_frame = -1;

		public event EventHandler started, prepareCompleted, loopPointReached;
		public event ErrorEventHandler errorReceived;

		public VideoSource source { get; set; }
		public string url { get; set; }
		public VideoClip clip { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool waitForFirstFrame { get; set; } = true;
		public bool isLooping { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		/// <summary>
		/// Fixed true in this stub, as is canSetTime, while Unity reports whether the platform and
		/// source allow the change.
		/// </summary>
		public bool canSetPlaybackSpeed => true;
		public bool canSetTime => true;
		public VideoRenderMode renderMode { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public VideoAspectRatio aspectRatio { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Renderer targetMaterialRenderer { get; set; }
		public bool isPrepared => m_prepared;
		public bool isPlaying => m_playing;
		public bool isPaused => m_prepared && !m_playing && !m_startPending;
		public uint width => m_opened?.width ?? 0;
		public uint height => m_opened?.height ?? 0;
		public double length => m_opened?.length ?? 0;
		public long frame => m_frame;
		public double time { get => m_time; set { m_time = Math.Max(0, value); } }
		readonly Dictionary<ushort, float> m_volumes = new Dictionary<ushort, float>();
		public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_volumes[trackIndex] = volume;
		public float GetDirectAudioVolume(ushort trackIndex) => m_volumes.TryGetValue(trackIndex, out var v) ? v : 1f;

		public void Prepare()
		{
			if (m_prepared || m_preparing) return;
			m_preparing = true;
			if (!s_players.Contains(this)) s_players.Add(this);
		}
		public void Play()
		{
			m_startPending = true;
			if (!m_prepared) Prepare();
			else if (!s_players.Contains(this)) s_players.Add(this);
		}
		public void Pause() { m_playing = m_startPending = false; }
		public void Stop()
		{
			m_playing = m_startPending = m_prepared = m_preparing = false;
			m_time = 0; m_frame = -1; m_opened = null;
			s_players.Remove(this);
		}

		void Open()
		{
			m_preparing = false;
			string path = source == VideoSource.Url ? LocalPath(url) : null;
			if (source == VideoSource.Url && (path == null || !File.Exists(path)))
			{
				m_startPending = false;
				errorReceived?.Invoke(this, "Can't play movie [" + url + "]");
				return;
			}
			m_opened = source == VideoSource.Url ? VideoClip.Read(Path.GetFileNameWithoutExtension(path), File.OpenRead(path)) : clip;
			if (m_opened == null) { m_startPending = false; errorReceived?.Invoke(this, "No video clip set"); return; }
			m_prepared = true;
			prepareCompleted?.Invoke(this);
		}

		static string LocalPath(string url) => string.IsNullOrEmpty(url) ? null : Networking.UnityWebRequest.LocalPath(url);

		static void Tick()
		{
			foreach (var v in s_players.ToArray())
			{
				if (IsDead(v)) { s_players.Remove(v); continue; }
				if (v.m_preparing) v.Open();
				if (!v.m_prepared) continue;
				if (v.m_startPending) { v.m_startPending = false; v.m_playing = true; v.started?.Invoke(v); }
				if (!v.m_playing) continue;
				v.m_frame++;
				v.m_time += Time.deltaTime * v.playbackSpeed;
				if (v.m_time < v.length) continue;
				v.loopPointReached?.Invoke(v);
				if (v.isLooping && v.length > 0) v.m_time %= v.length;
				else { v.m_playing = false; v.m_time = v.length; }
			}
		}
	}
}
