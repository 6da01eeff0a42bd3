/*
 * Wraps Unity AudioClips whose PCM data is decoded on demand from Ogg Vorbis data with NVorbis,
 * alongside a plain wrapper around an existing clip. Each Ogg loader holds a stream and a
 * VorbisReader and builds its clip with AudioClip.Create, handing Unity ReaderCallback to pull
 * samples and PositionCallback to seek. The looping variant declares a clip of int.MaxValue frames
 * and performs the intro/loop wrap itself inside ReaderCallback, working in sample frames. Dispose
 * releases the reader, the stream and the clip. After Dispose, ReaderCallback outputs silence and
 * PositionCallback does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Sound
{
	/// <summary>
	/// 音のデータの情報
	/// </summary>
	public class AudioClipLoader
	{
		public AudioClip AudioClip { get; protected set; }
		/// <summary>
		/// Only the looping variant changes this: MakeAudioClip clears it, and ReaderCallback sets
		/// it once a non-looping clip has read to its end.
		/// </summary>
		public bool LoadedAllData { get; protected set; }

		public virtual bool Loop { get; set; }
		/// <summary>
		/// The base reports zero; the Ogg loaders report the length from their VorbisReader, or
		/// zero when none was opened.
		/// </summary>
		public virtual float TotalTime { get { return 0f; } }


		public AudioClipLoader()
		{
		}

		public AudioClipLoader(AudioClip audioClip)
		{
			SetAudioClip(audioClip);
        }

		public virtual void Dispose()
		{
		}

		public void SetAudioClip(AudioClip audioClip)
		{
			AudioClip = audioClip;
        }

		public virtual AudioClipLoader Duplicate()
		{
			// The copy shares the same AudioClip object rather than creating a new clip.
			return new AudioClipLoader(AudioClip);
        }
	}


	public class AudioClipLoaderOgg : AudioClipLoader
	{
		private string AudioName = "";
		private System.IO.Stream DataStream = null;
		private NVorbis.VorbisReader VorbisReader = null;
		/// <summary>
		/// True for a stream the caller passed in with duplicate set; Dispose then leaves that
		/// stream open.
		/// </summary>
		private bool Duplicated = false;
		private bool Closed = false;

		public override float TotalTime { 
			get {
				float time = 0;
				if (VorbisReader != null)
				{
					time = (float)VorbisReader.TotalTime.TotalSeconds;
				}
				return time;
			}
		}


		public AudioClipLoaderOgg(byte[] data, string name)
		{
			Duplicated = false;
			// The byte array is wrapped in a MemoryStream that this loader disposes.
			DataStream = new System.IO.MemoryStream(data);
			AudioName = name;
			AudioClip = MakeAudioClip();
		}

		public AudioClipLoaderOgg(System.IO.Stream stream, string name, bool duplicate=false)
		{
			Duplicated = duplicate;
			DataStream = stream;
			AudioName = name;
			AudioClip = MakeAudioClip();
		}

		public override void Dispose()
		{
			// Closed is set first so that any callback Unity makes during teardown outputs silence
			// instead of touching the disposed reader.
			Closed = true;
			if (VorbisReader != null)
			{
				VorbisReader.Dispose();
				VorbisReader = null;
			}

			if (!Duplicated)
			{
				if (DataStream != null)
				{
					DataStream.Dispose();
					DataStream = null;
				}
            }

			if (AudioClip != null)
			{
				AudioClip.UnloadAudioData();
				GameObject.Destroy(AudioClip);
				AudioClip = null;
			}
		}


		private AudioClip MakeAudioClip()
		{
			// Returns null when there is no stream or NVorbis cannot parse it; the error is only
			// logged, so the loader is left with a null AudioClip.
			if (DataStream == null) return null;

			// Oggのデータを読み込み
			try
			{
				VorbisReader = new NVorbis.VorbisReader(DataStream, false);
			}
			catch (System.Exception e)
			{
				VorbisReader = null;
				Debug.Log("Error : VorbisReader : " + e.Message);
				return null;
            }

			bool stream = true;
            // Files under 10 seconds are created with stream false, longer ones are streamed; a
            // 9.5 s file is therefore not streamed.
            if (VorbisReader.TotalTime.TotalSeconds < 10)
			{
				stream = false;
			}

			// The clip length is the file's TotalSamples, so the clip ends at the real end of the
			// track.
			return AudioClip.Create(AudioName, (int)VorbisReader.TotalSamples, VorbisReader.Channels, VorbisReader.SampleRate, stream,
				new AudioClip.PCMReaderCallback(ReaderCallback), new AudioClip.PCMSetPositionCallback(PositionCallback));
        }

		private void ReaderCallback(float[] buffer)
		{
			if (Closed)
			{
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = 0.0f;
                }
                return;
            }

			if (VorbisReader == null) return;

			// ReadSamples counts interleaved floats; whatever it could not fill at the end of the
			// file is zeroed below, so Unity gets silence instead of stale buffer contents.
			var size = VorbisReader.ReadSamples(buffer, 0, buffer.Length);
			for (int i = size; i < buffer.Length; ++i)
			{
				buffer[i] = 0.0f;
			}
		}

		private void PositionCallback(int position)
		{
			if (Closed) return;

			// 再生位置を変更
			if (VorbisReader == null) return;
			// Unity gives the new position in sample frames, which is the unit DecodedPosition
			// uses.
			VorbisReader.DecodedPosition = position;
		}

		/// <summary>
		/// Copies the whole encoded stream into a new MemoryStream, then restores this stream's
		/// position so this loader's decoding continues where it was; the copy gets its own reader
		/// and clip and is disposed by the new loader.
		/// </summary>
		public override AudioClipLoader Duplicate()
		{
			// データをコピー
			System.IO.MemoryStream ws=new System.IO.MemoryStream();
			var pos=DataStream.Position;
			DataStream.Position=0;
			DataStream.CopyTo(ws);
			DataStream.Seek(pos, System.IO.SeekOrigin.Begin);
			ws.Seek(0, System.IO.SeekOrigin.Begin);
			return new AudioClipLoaderOgg(ws, AudioName);
        }
	}


	internal class AudioClipLoaderOggLoop : AudioClipLoader
	{
		private string AudioName = "";
		private System.IO.Stream DataStream = null;
		private NVorbis.VorbisReader VorbisReader = null;
		
		/// <summary>
		/// Decode position in frames, tracked beside the reader so ReaderCallback knows how far it
		/// is from LoopingSamples.
		/// </summary>
		private long CurrentSamples = 0;

		private float IntroBoundary = -1.0f;
		private float LoopingBoundary = -1.0f;
		/// <summary>
		/// Active loop start and end in frames; IntroSamples -1 means the wrap goes back to frame
		/// 0. The Tmp copies keep the constructor's values so Loop can restore them after looping
		/// was switched off.
		/// </summary>
		private long IntroSamples = -1;
		private long LoopingSamples = -1;
		private long TmpIntroSamples = -1;
		private long TmpLoopingSamples = -1;
		private bool CanLoop = false;

		private const uint LoopingSampleSize = 2147483647; // 0x7fffffff
		/// <summary>
		/// Frames delivered since the last reset, compared against LoopingSampleSize, the same
		/// int.MaxValue length the clip is declared with.
		/// </summary>
		private uint LoadedSampleSize;
        private bool SkipSetPosition = false;
		private bool Closed = false;

		public override float TotalTime
		{
			get
			{
				float time = 0;
				if (VorbisReader != null)
				{
					time = (float)VorbisReader.TotalTime.TotalSeconds;
				}
				return time;
			}
		}

		public override bool Loop { 
			get {
				return CanLoop;
			}
			// Switching looping on restores the constructor's sample points unless they were
			// negative; switching it off moves the loop end to the last frame. With points
			// 300/1000 in a 5000-frame file, off sets LoopingSamples to 5000 and on puts it back
			// to 1000.
			set {
				if (CanLoop != value)
				{
					CanLoop = value;

					if (CanLoop)
					{
						if (TmpIntroSamples >=0)
						{
							IntroSamples = TmpIntroSamples;
                        }
                        if (TmpLoopingSamples >= 0)
						{
							LoopingSamples = TmpLoopingSamples;
						}
					}
					else
					{
						LoopingSamples = VorbisReader.TotalSamples;
					}
				}
			}
		}

		public AudioClipLoaderOggLoop(byte[] data, string name, float intro, float looping, int introsample, int loopingsample, bool loop)
		{
			DataStream = new System.IO.MemoryStream(data);
			AudioName = name;

			IntroBoundary = intro;
			LoopingBoundary = looping;
			IntroSamples = introsample;
			LoopingSamples = loopingsample;
			TmpIntroSamples = introsample;
			TmpLoopingSamples = loopingsample;

			// A negative time boundary discards its sample value: with intro -1 the wrap returns
			// to frame 0, and with looping -1 MakeAudioClip uses the full track length.
			if (IntroBoundary < 0) IntroSamples = -1;
			if (LoopingBoundary < 0) LoopingSamples = -1;
			CanLoop = loop;
			AudioClip = MakeAudioClip();
		}


		public AudioClipLoaderOggLoop(System.IO.Stream stream, string name, float intro, float looping, int introsample, int loopingsample, bool loop)
		{
			DataStream = stream;
			AudioName = name;

			IntroBoundary = intro;
			LoopingBoundary = looping;
			IntroSamples = introsample;
			LoopingSamples = loopingsample;
			TmpIntroSamples = introsample;
			TmpLoopingSamples = loopingsample;

			if (IntroBoundary < 0) IntroSamples = -1;
			if (LoopingBoundary < 0) LoopingSamples = -1;
			CanLoop = loop;
			AudioClip = MakeAudioClip();
		}

		public override void Dispose()
		{
			Closed = true;

			if (VorbisReader != null)
			{
				VorbisReader.Dispose();
				VorbisReader = null;
            }
			// Unlike AudioClipLoaderOgg, this disposes DataStream even when the caller supplied
			// it.
			if (DataStream != null)
			{
				DataStream.Dispose();
				DataStream = null;
			}

			// Exceptions from unloading or destroying the clip are dropped, so Dispose always
			// completes.
			try
			{
                if (AudioClip != null)
				{
					AudioClip.UnloadAudioData();
				    GameObject.Destroy(AudioClip);
                    AudioClip = null;
				}
			}
			catch { }
		}

		private AudioClip MakeAudioClip()
		{
			if (DataStream == null) return null;

			// Oggのデータを読み込み
			try
			{
				VorbisReader = new NVorbis.VorbisReader(DataStream, false);
			}
			catch (System.Exception e)
			{
				VorbisReader = null;
				Debug.Log("Error : VorbisReader : " + e.Message);
				return null;
			}

			// NVorbis 0.10.5 seeks (PositionCallback) only once it has read the pages, as reading the length does
			_ = VorbisReader.TotalSamples;

			bool stream = true;

            if (LoopingBoundary < 0)
			{
				// 長さ指定なしは曲の長さ
				LoopingBoundary = (float)VorbisReader.TotalTime.TotalSeconds;
				LoopingSamples = VorbisReader.TotalSamples;
			}

			if (CanLoop == false)
			{
				// ループしない場合は最初から再生してすべて指定箇所で止める
				IntroSamples = 0;
				LoopingSamples = VorbisReader.TotalSamples;
			}

			LoadedAllData = false;
			LoadedSampleSize = 0;
			SkipSetPosition = false;
			// The clip is declared int.MaxValue frames long so Unity keeps requesting data; where
			// playback ends or wraps is decided in ReaderCallback, not by the clip length.
			return AudioClip.Create(AudioName, int.MaxValue, VorbisReader.Channels, VorbisReader.SampleRate, stream, 
				new AudioClip.PCMReaderCallback(ReaderCallback), new AudioClip.PCMSetPositionCallback(PositionCallback));
        }

		private void ReaderCallback(float[] buffer)
		{
			if (Closed)
            {
				for (int i = 0; i < buffer.Length; i++)
				{
					buffer[i] = 0.0f;
				}
				return;
            }

			if (VorbisReader == null) return;

			var nextGetSize = 0;

			if (!LoadedAllData)
			{
				// Interleaved floats left before the loop end; stereo with LoopingSamples 1000 and
				// CurrentSamples 900 gives (1000 - 900) * 2 = 200.
				int remainSampleSize = (int)(LoopingSamples - CurrentSamples) * VorbisReader.Channels;
				int bufferSize = buffer.Length;
				while (bufferSize > 0 && LoadedAllData==false)
				{
					int sampleSize = bufferSize;
					if (sampleSize > remainSampleSize) sampleSize = remainSampleSize;
					int readSampleSize = 0;
					if (remainSampleSize > 0)
					{
						readSampleSize = VorbisReader.ReadSamples(buffer, nextGetSize, sampleSize);
					}

					// Reaching the loop end, or a read that returns nothing, ends the data when
					// not looping, and every later buffer is silence; when looping, the reader
					// seeks back instead.
					if (readSampleSize >= remainSampleSize || readSampleSize <= 0)
					{
						if (CanLoop == false)
						{
							LoadedAllData = true;
                        }
						else
						{
							CurrentSamples = 0;
							if (IntroSamples != -1)
							{
								// Any overshoot past the loop end carries into the intro: with
								// IntroSamples 300, LoopingSamples 1000 and the decoder at 1000,
								// playback resumes at 300 + (1000 - 1000) = 300.
								CurrentSamples = IntroSamples + (VorbisReader.DecodedPosition - LoopingSamples);
							}
							VorbisReader.DecodedPosition = CurrentSamples;
							remainSampleSize = (int)(LoopingSamples - CurrentSamples) * VorbisReader.Channels;
                        }
					}
					else
					{
						CurrentSamples += readSampleSize / VorbisReader.Channels;
					}
					nextGetSize = nextGetSize + readSampleSize;
					remainSampleSize = remainSampleSize - readSampleSize;
					bufferSize -= readSampleSize;
					LoadedSampleSize += (uint)(readSampleSize / VorbisReader.Channels);

					// When the delivered frame count reaches the clip's declared length, a looping
					// clip sets SkipSetPosition so that the next PositionCallback leaves the
					// decoder and CurrentSamples where the loop logic put them.
					if (LoadedSampleSize >= LoopingSampleSize)
					{
						// アンローリング中にstreamNPCMTimelineをもう一度呼ぶと更新処理がおかしくなる。
                        // setPositionを呼んでいない時にsetPositionの更新処理に入ると
						// 1バッファデータが抜けるのでその回避用
                        if (CanLoop)
						{
							SkipSetPosition = true;
						}

						LoadedSampleSize = 0;
                    }
				}
			}
			// Fills whatever was not written this call with silence.
			for (int i = nextGetSize; i < buffer.Length; ++i)
			{
				buffer[i] = 0.0f;
			}
		}

		private void PositionCallback(int position)
		{
			if (Closed) return;
			if (!SkipSetPosition)
			{
				// 再生位置を変更
				if (VorbisReader != null)
				{
					VorbisReader.DecodedPosition = position;
				}
				CurrentSamples = position;
			}
			// The flag is cleared even when a call was skipped, so only one position change is
			// ignored.
			SkipSetPosition = false;
		}

		public override AudioClipLoader Duplicate()
		{
			return null;
		}
	}
}
