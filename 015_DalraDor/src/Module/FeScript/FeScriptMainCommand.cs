/*
 * Builds the name-to-handler table for commands that start a script line. These cover control
 * flow, waits, object creation, child scenes, scripts and add-ons, system and config settings,
 * images and saving. Each handler receives the player f, the object list o and the parameters p,
 * and returns a WaitStatus. Most handlers wrap an action in Done, which returns the player's
 * current WaitStatus so the script carries on in whatever state the player already holds.
 * Value-returning commands write through Out, which evaluates an assignment expression in
 * VariableData. The static helpers are internal and are reused by FeScriptObjectCommand.
 */
using System.Collections.Generic;
using System.Linq;
using DalraDor.Config;
using DalraDor.Module.DalraDor2;
using DalraDor.Value;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// 行の先頭がコマンド名のコマンド（param[0] はコマンド名）。
	/// 値を返すコマンドは代入先の変数（\0, #10, $3 など）を受け、式「変数 = 値」で書き込む。
	/// 時間はフレーム数（60fps）。if / else の条件は空白を含まない一つの式。
	/// </summary>
	public class FeScriptMainCommand : FeScriptCommandTable<FeScriptMainCommand>
	{
		protected override void _Initialize()
		{
			// The table is replaced whole on each initialization. Wait lengths are frames divided
			// by 60, so "wait 30" becomes a 0.5 second WaitStatus.
			FeScriptCommands = new Dictionary<string, FeScriptCommandDelegate>
			{
				// if 条件 [コマンド] / else [コマンド] / endif
				{ "if", (f, o, p) =>
				{
					// A missing condition counts as false.
					bool condition = p.GetBool(1, false);
					f.SeekIf(condition);
					// Words after the condition are joined back with spaces and run as one
					// command: for ["if", cond, "goto", "A"], Length 4 gives the two words "goto
					// A".
					if (condition && p.Length > 2) f.PlayCommand(p.Join(" ", 2, p.Length - 2));
					return f.WaitStatus;
				} },
				{ "else", (f, o, p) =>
				{
					// The inline command runs only when SeekElse returns false.
					if (!f.SeekElse() && p.Length > 1) f.PlayCommand(p.Join(" ", 1, p.Length - 1));
					return f.WaitStatus;
				} },
				{ "endif", (f, o, p) => Done(f, f.ResetIfElseCondition) },
				{ "goto", (f, o, p) => Done(f, () => f.JumpCurrentTag(p.GetString(1))) },
				{ "call", (f, o, p) => Done(f, () => f.CallTag(p.GetString(1), p.Length > 2 ? Ints(p, 2) : null)) },
				{ "return", (f, o, p) => Done(f, f.BreakTag) },
				// 待ち
				{ "wait", (f, o, p) => new WaitStatus(p.GetInt(1) / 60f) },
				{ "waitmotion", (f, o, p) => new WaitStatus(WaitStatus.StatusType.Effect) },
				{ "waitkey", (f, o, p) => new WaitStatus(WaitStatus.StatusType.Key) },
				{ "break", (f, o, p) => new WaitStatus(WaitStatus.StatusType.Break) },
				// オブジェクト
				{ "create", Create },
				{ "keyblock", (f, o, p) => Done(f, () => f.ObjectManager.ChangeKeyBlock(p.GetInt(1), p.GetInt(2), p.GetInt(3))) },
				// 子プロ
				// シーン（CS2）を子プロとして起動する（ScriptFlow がシーンを始めるのと同じ手順）。ラベルがなければシーンセレクトで選んだもの
				{ "execkcs", (f, o, p) => Done(f, () =>
				{
					// Only one child scene at a time; the command is ignored while one exists.
					if (f.ChildScriptTask != null) return;
					// Without a label, it falls back to the scene-select file. A null module, or a
					// result that is not a TaskCs2Scene, launches nothing.
					if (ModuleDalraDor2.DalraDor2?.LoadScene(p.GetString(1) ?? GlobalData.Instance.sceneSelectFile) is TaskCs2Scene task)
					{
						// The parent is set before loading starts, and the task is registered with
						// the player last.
						task.SetParent(f.MyScriptTask);
						task.GetPlayer().StartLoadScript(f.MyScriptTask);
						f.ChangeSceneTask(task);
					}
				}) },
				{ "execfes", (f, o, p) => Done(f, () => f.BoolChildFeScript(p.GetString(1), Ints(p, 2))) },
				{ "execscript", (f, o, p) => Done(f, () => f.BoolChildScript(p.GetString(1), p.GetString(2), Ints(p, 3))) },
				{ "exitfes", (f, o, p) => Done(f, f.ExitChildFesTask) },
				{ "exitkcs", (f, o, p) => Done(f, f.ExitChildKcsTask) },
				// アドオン（シーンの AddOn の子）を子プロとして起動する。残りの引数は Initialize へ
				// （// は行内コメントになるので、引数の / は \/ とも書ける：file:\/\/\/data）
				{ "execaddon", (f, o, p) => Done(f, () =>
				{
					// Only one add-on at a time.
					if (f.ChildGameObject != null) return;
					// Looks up the child by name under the "AddOn" object; a missing object or
					// component leaves ChildGameObject null, and nothing starts.
					f.ChildGameObject = GameObject.Find("AddOn")?.transform.Find(p.GetString(1) ?? "")?.GetComponent<global::DalraDor.AddOn.AddOnGameObject>();
					// Mathf.Max keeps the count at zero or more, so an add-on with no extra
					// arguments gets an empty array.
					f.ChildGameObject?.Initialize(Enumerable.Range(2, Mathf.Max(0, p.Length - 2)).Select(i => p.GetString(i).Replace("\\/", "/")).ToArray());
				}) },
				{ "exitaddon", (f, o, p) => Done(f, f.ExitChildAddOnTask) },
				{ "exitscript", (f, o, p) => Done(f, f.ExitChildScript) },
				{ "exitchild", (f, o, p) => Done(f, f.ExitChildTask) },
				{ "isactive", (f, o, p) => Done(f, () => Out(p, 1, f.IsActiveChildScript())) },
				{ "exit", (f, o, p) => Done(f, () => f.MyScriptTask.SetExitCode(p.GetInt(1))) },
				// 入力・システム
				{ "clearclick", (f, o, p) => Done(f, f.ClearClickVariable) },
				{ "resetframe", (f, o, p) => Done(f, f.ResetFrameCounter) },
				{ "inhandler", (f, o, p) => Done(f, () => Out(p, 1, f.InHandler())) },
				{ "bgpri", (f, o, p) => Done(f, () => f.SetBGButtonPriority(p.GetInt(1))) },
				{ "getbgpri", (f, o, p) => Done(f, () => Out(p, 1, f.GetBGButtonPriority())) },
				{ "messagebox", (f, o, p) => Done(f, () => f.MessageBox(p.GetInt(1), p.GetInt(2), p.GetString(3), p.GetString(4))) },
				{ "updateconfig", (f, o, p) => Done(f, f.UpdateConfig) },
				{ "soundconfig", (f, o, p) => Done(f, () => f.IsUpdateSoundConfig = true) },
				{ "getmenu", (f, o, p) => Done(f, () => Out(p, 1, f.PermissionMenu())) },
				{ "getskip", (f, o, p) => Done(f, () => Out(p, 1, f.IsCs2ModeSkip())) },
				{ "getauto", (f, o, p) => Done(f, () => Out(p, 1, f.IsCs2ModeAuto())) },
				{ "skipmode", (f, o, p) => Done(f, () => f.KeySkipStatus.Set((KeySkipStatus.SkipMode)p.GetInt(1))) },
				{ "enterskip", (f, o, p) => Done(f, f.KeySkipStatus.EnterSkip) },
				{ "stopskip", (f, o, p) => Done(f, f.KeySkipStatus.StopSkip) },
				{ "setglobal", (f, o, p) => Done(f, () => f.SetGlobalVariable(p.GetInt(1), p.GetInt(2))) },
				{ "getglobal", (f, o, p) => Done(f, () => Out(p, 2, f.GetGlobalVariable(p.GetInt(1)))) },
				// 画像
				{ "preload", (f, o, p) => Done(f, () => f.AddPreload(p.GetString(1))) },
				{ "release", (f, o, p) => Done(f, () => f.ReleaseImage(p.GetString(1))) },
				{ "imagepos", (f, o, p) => Done(f, () => OutXY(p, 3, f.GetImagePos(p.GetString(1), p.GetInt(2)))) },
				{ "imagesize", (f, o, p) => Done(f, () => OutXY(p, 3, f.GetImageSize(p.GetString(1), p.GetInt(2)))) },
				{ "releaseref", (f, o, p) => Done(f, () => f.ReleaseReferenceGraphic(p.GetInt(1))) },
				{ "clearref", (f, o, p) => Done(f, f.ClearReferenceGraphic) },
				// 設定・セーブ・タイトルへ戻る（コンフィグ画面・セーブ画面から）。音量と比率は百分率、サウンドはラベルで指定
				{ "sndvolume", (f, o, p) => Done(f, () => ConfigData.Instance.Sound.SetVolume(p.GetString(1), null, p.GetInt(2) / 100f)) },
				{ "sndmute", (f, o, p) => Done(f, () => ConfigData.Instance.Sound.SetMute(p.GetString(1), null, p.GetBool(2, true))) },
				{ "sndvoicemute", (f, o, p) => Done(f, () => ConfigData.Instance.Sound.SetVoiceMute(p.GetString(1), null, p.GetBool(2, true))) },
				{ "sndplay", (f, o, p) => Done(f, () => ConfigData.Instance.Sound.SetEnablePlay(p.GetString(1), null, p.GetBool(2, true))) },
				{ "sndvpratio", (f, o, p) => Done(f, () => ConfigData.Instance.Sound.SetVoicePlayingRatio(p.GetString(1), null, p.GetInt(2) / 100f)) },
				{ "language", (f, o, p) => Done(f, () => ConfigData.Instance.Language.ChangeLanguageFromID(p.GetInt(1))) },
				{ "windowsize", (f, o, p) => Done(f, () => DalraDor.Instance.ChangeWindowResolution(new Vector2(p.GetInt(1), p.GetInt(2)), p.GetBool(3, false))) },
				{ "operateinactive", (f, o, p) => Done(f, () => DalraDor.Instance.OperateInactive(p.GetBool(1, true))) },
				{ "preventscreensaver", (f, o, p) => Done(f, () => DalraDor.Instance.PreventScreensaver(p.GetBool(1, true))) },
				{ "getconfig", (f, o, p) => Done(f, () =>
				{
					// An unknown section or field leaves the target variable untouched.
					var field = ConfigField(p, out object config);
					if (field != null) Out(p, 3, field.GetValue(config));
				}) },
				{ "setconfig", (f, o, p) => Done(f, () =>
				{
					var field = ConfigField(p, out object config);
					// The integer is converted to the field type, so 1 becomes true for a bool
					// field and 1.0 for a float field.
					field?.SetValue(config, System.Convert.ChangeType(p.GetInt(3), field.FieldType));
				}) },
				{ "save", (f, o, p) => Done(f, () => Out(p, 2, ModuleDalraDor2.DalraDor2.SaveData(p.GetInt(1), false))) },
				{ "returntitle", (f, o, p) => Done(f, () => DalraDor.Instance.returnTitle = true) },
			};
		}

		/// <summary>create 型名 [名前[数]]：作ったオブジェクトだけを初期化する</summary>
		static WaitStatus Create(FeScriptPlayer f, List<FeScriptObject> o, CommandParam p)
		{
			var manager = f.ObjectManager;
			string objName = p.GetString(2) ?? "$";
			// Only the base name is needed here to list objects already present under it.
			manager.GetObjectName(objName, out string name, out _);
			// A null list becomes an empty one, so that every created object counts as new.
			var before = manager.GetObjects(name) ?? new List<FeScriptObject>();
			if (manager.CreateObject(p.GetString(1), objName))
			{
				// Only objects absent from the list taken before CreateObject get Initialize. If
				// the later lookup returns null, it falls back to that list, and nothing is
				// initialized.
				foreach (var obj in manager.GetObjects(name) ?? before)
				{
					if (obj != null && !before.Contains(obj)) obj.Initialize();
				}
			}
			return f.WaitStatus;
		}

		/// <summary>getconfig / setconfig 設定名（Text, Effect, Graphic） 値の名前：整数・真偽・実数の値だけ（ほかは null）</summary>
		static System.Reflection.FieldInfo ConfigField(CommandParam p, out object config)
		{
			var data = ConfigData.Instance;
			// Only the Text, Effect and Graphic sections are reachable; any other name gives null.
			config = p.GetString(1) switch { "Text" => data.Text, "Effect" => data.Effect, "Graphic" => data.Graphic, _ => null };
			var field = config?.GetType().GetField(p.GetString(2) ?? "");
			// IsPrimitive admits int, bool, float and the like, but rejects strings and enums.
			return field != null && field.FieldType.IsPrimitive ? field : null;
		}

		static WaitStatus Done(FeScriptPlayer f, System.Action action)
		{
			// The action runs first, so the returned WaitStatus reflects any change the action
			// made to the player.
			action();
			return f.WaitStatus;
		}

		/// <summary>no 番目からの引数を整数の配列にする</summary>
		internal static int[] Ints(CommandParam p, int no)
		{
			// With Length 5 and no 2, this reads indices 2, 3 and 4. When no is past the end, it
			// returns an empty array.
			return Enumerable.Range(no, Mathf.Max(0, p.Length - no)).Select(i => p.GetInt(i)).ToArray();
		}

		/// <summary>no 番目の引数が指す変数に値（文字列・整数・真偽）を代入する。引数がなければ何もしない</summary>
		internal static void Out(CommandParam p, int no, object value)
		{
			string name = p.GetStringBeta(no);
			if (name == null) return;
			// Strings are quoted; everything else goes through Convert.ToInt32, so true becomes 1,
			// false becomes 0, and a float is rounded to an integer.
			string text = value is string s ? "\"" + s + "\"" : System.Convert.ToInt32(value).ToString();
			// For example, value 3 with target \0 evaluates "\0 = 3".
			VariableData.Instance.CalcExpression(name + " = " + text, out _);
		}

		internal static void OutXY(CommandParam p, int no, Vector2 value)
		{
			// Each axis is cast, which truncates toward zero, and written to arguments no and
			// no+1.
			Out(p, no, (int)value.x);
			Out(p, no + 1, (int)value.y);
		}

		/// <summary>0xAABBGGRR の整数（初期化パラメータの COLOR と同じ）</summary>
		internal static Color32 GetColor(CommandParam p, int no)
		{
			uint c = (uint)p.GetInt(no);
			// The lowest byte is red: 0xFF0000FF gives r=255, g=0, b=0, a=255. A negative integer
			// keeps its bits through the uint cast, so -1 gives opaque white.
			return new Color32((byte)c, (byte)(c >> 8), (byte)(c >> 16), (byte)(c >> 24));
		}

		/// <summary>no 番目の引数のオブジェクト（obj, obj[1], @）</summary>
		internal static FeScriptObject GetObject(FeScriptPlayer f, CommandParam p, int no)
		{
			string name = p.GetString(no);
			// It takes the first non-null match. A missing argument or no match gives null.
			return name == null ? null : f.FindObjects(name)?.FirstOrDefault(x => x != null);
		}
	}
}
