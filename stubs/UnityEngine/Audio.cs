// Plain stand-in for the Unity engine API (which cannot run here): audio clips and sources as state, no sound output.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

	/// <summary>
	/// A clip knows its length, channels and rate. A created clip pulls its PCM through the reader callback: all at once
	/// when not streamed (as Unity does), or as an AudioSource plays it when streamed.
	/// </summary>
	public sealed class AudioClip : Object
	{
		public delegate void PCMReaderCallback(float[] data);
		public delegate void PCMSetPositionCallback(int position);

		internal PCMReaderCallback m_reader;
		internal PCMSetPositionCallback m_setPosition;
		internal float[] m_data;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public bool isStreamed { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
		{
			if (channels <= 0 || frequency <= 0 || lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
			var clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, isStreamed = stream, m_reader = pcmreadercallback, m_setPosition = pcmsetpositioncallback };
			if (!stream) clip.LoadAudioData();
			return clip;
		}

		public bool LoadAudioData()
		{
			if (isStreamed || m_data != null || m_reader == null) return true;
			m_setPosition?.Invoke(0);
			var all = new float[samples * channels];
			for (int at = 0; at < all.Length;)
			{
				var chunk = new float[Math.Min(4096 * channels, all.Length - at)];
				m_reader(chunk);
				chunk.CopyTo(all, at);
				at += chunk.Length;
			}
			m_data = all;
			return true;
		}

		public bool UnloadAudioData() { m_data = null; return true; }

		/// <summary>A clip described by an Ogg Vorbis header (channels, rate, length from the last granule); not decoded.</summary>
		internal static AudioClip FromOgg(string name, byte[] d)
		{
			if (d == null || d.Length < 58 || d[0] != 'O' || d[1] != 'g' || d[2] != 'g' || d[3] != 'S') return null;
			int p = 27 + d[26];
			if (p + 16 > d.Length || d[p] != 1 || d[p + 1] != 'v') return null;
			var clip = new AudioClip { name = name, channels = d[p + 11], frequency = BitConverter.ToInt32(d, p + 12) };
			for (int i = d.Length - 14; i >= 0; i--)
				if (d[i] == 'O' && d[i + 1] == 'g' && d[i + 2] == 'g' && d[i + 3] == 'S') { clip.samples = (int)BitConverter.ToInt64(d, i + 6); break; }
			return clip;
		}
	}

	/// <summary>Plays a clip as state: time advances with the frames, a streamed clip's reader is pulled, the end stops or loops.</summary>
	public sealed class AudioSource : Behaviour
	{
		static readonly List<AudioSource> s_sources = new List<AudioSource>();
		static AudioSource() { PlayerLoop.BeforeFrame += Tick; }
		AudioClip m_clip;
		float m_time;
		bool m_playing, m_paused;

		public AudioClip clip { get => m_clip; set { if (!ReferenceEquals(m_clip, value)) { Stop(); m_clip = value; } } }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public bool mute { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying => m_playing && !m_paused;
		public float time
		{
			get => m_time;
			set { m_time = m_clip == null ? 0 : Mathf.Clamp(value, 0, m_clip.length); Seek(); }
		}

		void Seek() { if (m_clip != null && m_clip.isStreamed) m_clip.m_setPosition?.Invoke((int)(m_time * m_clip.frequency)); }

		public void Play()
		{
			if (m_clip == null) return;
			if (!m_playing) Seek();
			m_playing = true; m_paused = false;
			if (!s_sources.Contains(this)) s_sources.Add(this);
		}
		public void Pause() { if (m_playing) m_paused = true; }
		public void Stop() { m_playing = m_paused = false; m_time = 0; s_sources.Remove(this); }

		static void Tick()
		{
			foreach (var s in s_sources.ToArray())
			{
				if (IsDead(s)) { s_sources.Remove(s); continue; }
				if (!s.isPlaying || !s.isActiveAndEnabled) continue;
				var c = s.m_clip;
				float step = Time.deltaTime * s.pitch;
				if (c.isStreamed && c.m_reader != null)
				{
					int frames = Math.Min((int)(step * c.frequency), c.samples - (int)(s.m_time * c.frequency));
					try { if (frames > 0) c.m_reader(new float[frames * c.channels]); }
					catch (Exception ex) { PlayerLoop.Errors.Add(ex); Debug.LogException(ex); }
				}
				s.m_time += step;
				if (s.m_time < c.length) continue;
				if (s.loop && c.length > 0) { s.m_time %= c.length; s.Seek(); }
				else s.Stop();
			}
		}
	}
}
