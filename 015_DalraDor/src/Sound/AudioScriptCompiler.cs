/*
 * Turns audio script text into an AudioScript tree. The text is split into lines with comments and
 * tabs removed, and each line becomes one statement chosen by its first word. A while line
 * recursively compiles the following lines into its body until an end line; both levels share the
 * line index, so the outer loop resumes after that end. Times are stored in hundredths of a second
 * and volumes in the range 0–100.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Sound
{
	internal class AudioScriptCompiler
	{
		/// <summary>
		/// Keys are matched case-sensitively, so "Play" is not a command.
		/// </summary>
		static Dictionary<string, AudioScript.Command> CommandMap;

		static AudioScriptCompiler()
		{
			CommandMap = new Dictionary<string, AudioScript.Command>();
			CommandMap.Add("play", AudioScript.Command.Play);
			CommandMap.Add("loop", AudioScript.Command.Loop);
			CommandMap.Add("while", AudioScript.Command.While);
			CommandMap.Add("end", AudioScript.Command.End);
			CommandMap.Add("volume", AudioScript.Command.Volume);
			CommandMap.Add("fade", AudioScript.Command.Fade);
			CommandMap.Add("wait", AudioScript.Command.Wait);
			CommandMap.Add("stop", AudioScript.Command.Stop);
			CommandMap.Add("send", AudioScript.Command.Send);
			CommandMap.Add("join", AudioScript.Command.Join);
		}

		public static AudioScript Compile(string source)
		{
			string[] lines = GetLines(source);
			DeleteComment(lines);

			if (lines.Length == 0) return null;
			int index = 0;
			return Compile(lines, ref index);
		}

		/// <summary>
		/// Blank lines and lines whose first word is not a command are dropped; an end at the top
		/// level stops compiling, and any lines after it are ignored.
		/// </summary>
		private static AudioScript Compile(string[] lines, ref int index)
		{
			if (lines.Length <= index) return null;

			AudioScript script = new AudioScript();

			while (index < lines.Length)
			{
				AudioScript.Statement stmt = GetStatement(lines, ref index);
				if (stmt != null)
				{
					if (stmt.command == AudioScript.Command.End)
					{
						break;
					}
					script.ApendStatement(stmt);
				}
			}

			// 先頭のwhileの回数を入れる
			script.ResetCursor();
			return script;
		}

		private static string[] GetLines(string source)
		{
			// CRLF is folded to LF first so that it does not produce an extra empty line; a lone
			// CR still splits.
			return source.Replace("\r\n", "\n").Split(new Char[] { '\n', '\r' });
		}

		private static void DeleteComment(string[] lines)
		{
			for (int i = 0; i < lines.Length; i++)
			{
				// Everything from the first // onward is dropped, even inside a file name; tabs
				// become spaces so the space split in GetStatement also separates tab-delimited
				// words.
				int index = lines[i].IndexOf("//");
				if (index != -1)
				{
					lines[i] = lines[i].Remove(index);
				}
				lines[i] = lines[i].Replace("\t", " ");
			}
		}

		private static AudioScript.Statement GetStatement(string[] lines, ref int index)
		{
			string line = lines[index++];
			string[] prm = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (prm.Length == 0) return null;
			if (CommandMap.ContainsKey(prm[0])==false) return null;

			AudioScript.Statement statement = new AudioScript.Statement();
			statement.command = CommandMap[prm[0]];

			switch (statement.command)
			{
				case AudioScript.Command.Play:
				case AudioScript.Command.Loop:
					// 再生系[入力形式：play ファイル名　音量　　[初期値：音量100]    [値：0-100]]
					if (prm.Length >= 2) statement.filename = prm[1];
					if (prm.Length >= 3)
					{
						statement.prm1 = GetParamVolume(prm[2], 100);
					}
					else
					{
						statement.prm1 = 100;
					}
					break;
				case AudioScript.Command.While:
					// 次のEndまでをループさせる    [入力形式：while 回数]
					if (prm.Length >= 2) statement.prm1 = GetParamInt(prm[1], -1);
					// The nested Compile advances index past the body and its end line.
					statement.script = Compile(lines, ref index);
					break;
				case AudioScript.Command.Volume:
					// 音量変更    [入力形式：volume 音量　　[値：0-100]]
					if (prm.Length >= 2)
					{
                        statement.prm1 = GetParamVolume(prm[1], 100);
					}
					break;
				case AudioScript.Command.Fade:
					// フェード  [入力形式：fade x y　x:フェード時間［0-∞/f0-fn］　[初期値：0.0]
					// y:フェード終了時の音量［初期値：0］　[値：0-100]]
					if (prm.Length >= 2) statement.prm1 = GetParamTime(prm[1]);
					if (prm.Length >= 3)
					{
                        statement.prm2 = GetParamVolume(prm[2], 0);
					}
					break;
				case AudioScript.Command.Wait:
					// 指定時間待機	[入力形式：wait x	x:待機時間 [0-∞/f0-fn]　[0.0-]]
					if (prm.Length >= 2) statement.prm1 = GetParamTime(prm[1]);
					break;
				case AudioScript.Command.Stop:
					// フェード＆ストップ	[stop x　x:フェード時間[0-∞/f0-fn]　[0.0-]]
					if (prm.Length >= 2) statement.prm1 = GetParamTime(prm[1]);
					break;
				case AudioScript.Command.Join:
					// 指定曲終了で一時停止	join	[x秒以内　x:タイムアウト指定（整数／f0-fn）[0.0-]]
					if (prm.Length >= 2) statement.prm1 = GetParamTime(prm[1]);
					break;

			}

			return statement;
		}

		// 時間指定のパラメータを取得する
		// 形式10.0／f0-f1000
		private static int GetParamTime(string timeParam)
		{
			if (String.IsNullOrEmpty(timeParam))
			{
				return 0;
			}

			int value = 0;
			if (timeParam[0] == 'f' || timeParam[0] == 'F')
			{
				// Frame counts assume 60 per second: f30 gives 30 * 100 / 60 = 50, half a second;
				// the integer division rounds down, so f1 gives 1.
				value = (int.Parse(timeParam.Substring(1)) * 100) / 60;
			}
			else
			{
				// Seconds are parsed with the invariant culture, so 1.5 gives 150 in any locale; a
				// malformed value throws out of Compile.
				value = (int)(float.Parse(timeParam, System.Globalization.CultureInfo.InvariantCulture) * 100);
			}

			return value;
		}

		private static int GetParamVolume(string volumeParam, int defaultVolume=100)
		{
			if (String.IsNullOrEmpty(volumeParam))
			{
				return defaultVolume;
			}
			int value = int.Parse(volumeParam);
			// Out-of-range volumes are clamped: 150 becomes 100 and -5 becomes 0.
			if (value < 0) { value = 0; }
			if (value > 100) { value = 100; }
			return value;
		}

		private static int GetParamInt(string intParam, int defaultInt)
		{
			if (String.IsNullOrEmpty(intParam))
			{
				return defaultInt;
			}
			return int.Parse(intParam);
		}
	}
}
