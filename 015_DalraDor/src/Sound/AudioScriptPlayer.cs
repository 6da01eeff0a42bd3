/*
 * Steps through a compiled sound script frame by frame and exposes the resulting file, loop and
 * volume changes as flags for a caller to apply. A script comes from CreateOneshot or LoadScript,
 * Play arms it, and Decode must then be called every frame with the elapsed time. Decode first
 * advances any running fade, then resolves a pending Wait or Join, then runs statements until one
 * suspends execution or the script ends. The filename and volume change flags are cleared at the
 * start of each Decode, so they describe only that call. SoundPlaying is written by the caller,
 * read by untimed waits, and cleared when a Stop fade completes.
 */
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Sound
{
	internal class AudioScriptPlayer
	{
		public bool Playing { get; private set; }
		public bool Pausing { get; private set; }
		public bool IsChangeFilename { get; private set; }
		public bool IsLoop { get; private set; }
		public bool IsChangeLoop { get; private set; }
		public bool IsChangeVolume { get; private set; }

		public string SoundLabel { get; set; } = "";
		public string Filename { get; private set; } = "";
		public float Volume { get; private set; } = 1.0f;

		/// <summary>
		/// Counts Send statements executed since the last Play, which resets it to zero.
		/// </summary>
		public int SendCount { get; private set; }

		public bool SoundPlaying { get; set; }

		private AudioScript AudioScript;

		/// <summary>
		/// JoinCount counts external Join() calls and waitJoinCount counts Join statements reached;
		/// a Join statement blocks Decode until the first catches up with the second.
		/// </summary>
		private int JoinCount = 0;
		private int waitJoinCount = 0;

		private bool ModeWait;
		private float WaitTime;
		private float WaitRemainTime;
		private bool FadeExec;
		private float FadeStartVolume;
		private float FadeEndVolume;
		float FadeEndTime;
		float FadeTime;
		private bool FadeStop;
		private bool ModeWaitJoin;

		public bool IsVoice { get; set; }

		public AudioScriptPlayer()
		{
		}

		public void CreateOneshot(string filename, bool loop)
		{
			// Each call builds a fresh script, and the label is applied before CreateOneshot.
			AudioScript = new AudioScript();
			AudioScript.SetSoundLabel(SoundLabel);
			AudioScript.CreateOneshot(filename, loop);
			IsVoice = AudioScript.IsVoice();
		}

		public bool LoadScript(string filename)
		{
			var script = FileManager.Instance.ReadString("SOUNDSCRIPT", filename);
			// If the file can't be read, the previous AudioScript stays in place; a failed compile
			// instead leaves it null, so Play then returns false.
			if (script == null)
			{
				return false;
			}

			AudioScript = AudioScriptCompiler.Compile(script);
			if (AudioScript == null)
			{
				return false;
			}

			AudioScript.SetSoundLabel(SoundLabel);
			IsVoice = AudioScript.IsVoice();

			return true;
		}

		public bool Play()
		{
			if (AudioScript == null)
			{
				return false;
			}

			// Play does not touch the script cursor; only Stop calls ResetCursor.
			Playing = true;
			SendCount = 0;

			ModeWaitJoin = false;
			ModeWait = false;
			Pausing = false;

			return true;
		}

		public void Stop()
		{
			if (AudioScript != null)
			{
				AudioScript.ResetCursor();
			}

			ModeWait = false;
			WaitTime = 0.0f;
			WaitRemainTime = 0.0f;
			ModeWaitJoin = false;
			Playing = false;
			Pausing = false;
		}

		public void Pause()
		{
			Pausing = true;
		}

		public void Replay()
		{
			Pausing = false;
		}

		public void Join()
		{
			JoinCount++;
		}

		public void Decode(float deltaTime)
		{
			IsChangeFilename = false;
			IsChangeVolume = false;

			// The flags were already cleared above, so a stopped or paused player reports no
			// changes, and its fade and wait timers freeze.
			if (Playing == false || Pausing == true)
				return;

			if (FadeExec == true)
			{
				FadeTime += deltaTime;
				// Example: a Fade with prm1 150 gives FadeEndTime 1.5; after 0.75 s t is 0.5, so
				// fading 1.0 to 0.2 yields 0.6. Mathf.Lerp clamps t, so overshooting lands exactly
				// on the end volume.
				float t = FadeTime / FadeEndTime;
				Volume = Mathf.Lerp(FadeStartVolume, FadeEndVolume, t);
				IsChangeVolume = true;
				if (t >= 1.0f)
				{
					FadeExec = false;
					// Only a fade started by a Stop statement clears SoundPlaying, which also
					// releases an untimed wait.
					if (FadeStop)
					{
						SoundPlaying = false;
					}
				}
			}

			if (ModeWait)
			{
				// A positive WaitTime counts down in seconds; the -1 sentinel instead waits until
				// SoundPlaying becomes false.
				if (WaitTime > 0)
				{
					WaitRemainTime -= deltaTime;
					if (WaitRemainTime <= 0.0f)
					{
						ModeWait = false;
					}
				}
				else
				{
					if (SoundPlaying == false)
					{
						ModeWait = false;
					}
				}

				if (ModeWait)
				{
					return;
				}

				// The cursor was left on the Wait statement, so it is stepped past only now, and
				// the statement loop below resumes within the same frame.
				AudioScript.MoveNext();
			}

			if (ModeWaitJoin)
			{
				// Example: after the second Join statement waitJoinCount is 2, so Decode returns
				// here until Join() has been called twice in total.
				if (waitJoinCount > JoinCount)
				{
					return;
				}

				ModeWaitJoin = false;
				AudioScript.MoveNext();
			}

			bool loop = false;
			while (loop == false)
			{
				var stat = AudioScript.GetStatement();
				if (stat == null)
				{
					// A null statement marks the end of the script.
					Playing = false;
					return;
				}

				switch (stat.command)
				{
				case AudioScript.Command.Play:
					Filename = stat.filename;
					IsChangeFilename = true;
					Volume = ToVolume(stat.prm1);
					IsChangeVolume = true;
					IsLoop = false;
					IsChangeLoop = true;
					break;

				case AudioScript.Command.Loop:
					Filename = stat.filename;
					IsChangeFilename = true;
					Volume = ToVolume(stat.prm1);
					IsChangeVolume = true;
					IsLoop = true;
					IsChangeLoop = true;
					break;

				case AudioScript.Command.Volume:
					Volume = ToVolume(stat.prm1);
					IsChangeVolume = true;
					break;

				case AudioScript.Command.Fade:
					FadeStartVolume = Volume;
					FadeEndVolume = ToVolume(stat.prm2);
					// Times are in hundredths of a second, so prm1 200 gives a 2-second fade to
					// the volume in prm2.
					FadeEndTime = (float)stat.prm1 / 100.0f;
					FadeTime = 0.0f;
					FadeStop = false;
					FadeExec = true;
					break;

				case AudioScript.Command.Wait:
					ModeWait = true;
					if (stat.prm1 <= 0)
					{
						// Zero or negative durations become -1, meaning wait for the sound to
						// finish rather than for a time.
						WaitTime = -1;
					}
					else
					{
						WaitTime = (float)stat.prm1 / 100.0f;
					}
					WaitRemainTime = WaitTime;
					// Setting loop ends the statement loop without MoveNext, so the Wait stays
					// current until the wait ends.
					loop = true;
					break;

				case AudioScript.Command.Stop:
					FadeStartVolume = Volume;
					FadeEndVolume = 0.0f;
					FadeEndTime = (float)stat.prm1 / 100.0f;
					FadeTime = 0.0f;
					FadeStop = true;
					FadeExec = true;
					break;

				case AudioScript.Command.Send:
					SendCount++;
					break;

				case AudioScript.Command.Join:
					waitJoinCount++;
					ModeWaitJoin = true;
					// Like Wait, Join suspends with the cursor still on itself; it advances once
					// the join count is met.
					loop = true;
					break;
				}

				// Statements that don't suspend, including any unmatched command, are stepped over
				// here.
				if (loop == false)
				{
					AudioScript.MoveNext();
				}
			}
		}

		/// <summary>
		/// Percent to gain with no clamping: 80 gives 0.8 and 150 gives 1.5.
		/// </summary>
		private float ToVolume(int volume)
		{
			return (float)volume / 100.0f;
		}
	}
}
