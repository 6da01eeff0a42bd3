/*
 * Runs one Lua script in its own LuaInstance. Load splits the path, reads the source through
 * FileTag "LUA", compiles it and records whether a global Update function exists. Each Update call
 * resumes the running coroutines from a snapshot. It then starts an "Update" coroutine when none
 * by that name was active, so a script's Update runs as a coroutine driven once per call. Release
 * returns claimed input keys to LayerInputManager and disposes events, and it disposes the
 * instance only when the script loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.LuaStateInterop;

using DalraDor;
using DalraDor.File;
using DalraDor.Input;
using DalraDor.Sound;

namespace DalraDor.Script
{
	/// <summary>
	/// LUAスクリプトの起動と単体の動作を管理するクラス
	/// </summary>
	public class LuaTask : IScriptTask
	{
		public LuaInstance Lua { get; private set; }

		public bool IsEnable { get; private set; }

		public string DirPath { get; private set; }
		public string FileName { get; private set; }
		public string FilePath
		{
			get
			{
				return Path.Combine(DirPath, FileName);
			}
		}

		public LuaEvents Events { get; private set; }

		/// <summary>
		/// Holds the key IDs this task claimed from LayerInputManager. Each value is true, so only
		/// the keys matter.
		/// </summary>
		public Dictionary<int, bool> UseKeys { get; private set; } = new Dictionary<int, bool>();

		/// <summary>
		/// Stays -1 until CheckExit sees the API's exit flag and copies its code.
		/// </summary>
		public int ExitCode { get; private set; } = -1;

		bool existUpdateFunction;

		public object Owner = null;	//持ち主（このLuaTaskを保持するオブジェクト等）

		public LuaTask()
		{
			CreateInstance();
			Events = new LuaEvents(this);
		}

		public void Release()
		{
			// Keys and events are released even when loading failed. The instance is disposed only
			// when IsEnable is true, so after a failed load Lua stays non-null.
			RemoveKeys();
			if (Events != null)
			{
				Events.Dispose();
				Events = null;
			}

			if (!IsEnable) return;
			RemoveInstance();
		}

		public void EndTask()
		{
			Release();
		}

		public void Update()
		{
			// The check runs before resuming. If the Update coroutine finishes during this call,
			// it is started again on the next call, not in this one.
			bool exists = FindCoroutine("Update", out var coroutine);
			// Iterating a copy lets _ResumeCoroutine remove finished coroutines from Coroutines
			// safely. All stops at the first resume that returns false, so coroutines after one
			// that ended wait until the next Update.
			var copy = new List<LuaCoroutine>(Coroutines);
			copy.All(coroutine => _ResumeCoroutine(coroutine));

			if (!exists && existUpdateFunction)
				StartCoroutine("Update");
		}

		/// <summary>
		/// LuaTaskで使用するキー処理を追加
		/// </summary>
		/// <param name="keyID"></param>
		public void AddUseKey(int keyID)
		{
			if (UseKeys.ContainsKey(keyID)) return;
			// The key is recorded only when the manager accepts it. A repeat ID already held by
			// this task returns early without a second claim.
			bool success = SingletonClass<LayerInputManager>.Instance.AddUniqueKey(keyID);
			if (success)
				UseKeys.Add(keyID, true);
		}

		public InputStatus GetRawInput(int uniqueKey)
		{
			// Gives null for keys this task did not claim, or when the manager has no state for
			// the key.
			if (UseKeys.ContainsKey(uniqueKey))
				return SingletonClass<LayerInputManager>.Instance.GetState(uniqueKey)?.InputStatus;
			return null;
		}

		void RemoveKeys()
		{
			var instance = SingletonClass<LayerInputManager>.Instance;
			foreach (var v in UseKeys)
			{
				var keyID = v.Key;
				instance.RemoveKey(keyID);
			}
			UseKeys.Clear();
		}

		void OnLoaded()
		{
			existUpdateFunction = Lua.GetFunction("Update") != null;
		}

		public Table CreateTable(string tableName = null)
		{
			return Lua.CreateTable(tableName);
		}

		/// <summary>
		/// スクリプトの読み込み
		/// </summary>
		/// <param name="path"></param>
		/// <param name="table"></param>
		/// <returns></returns>
		public bool Load(string path, Table table = null)
		{
			SetFilePath(path);
			return LoadFromFile(table);
		}

		bool SetFilePath(string path)
		{
			var dirPath = Path.GetDirectoryName(path);
			var fileName = Path.GetFileName(path);

			DirPath = dirPath;
			FileName = fileName;
			return true;
		}
		bool LoadFromFile(Table table)
		{
			var fileName = FilePath;
			var source = new FileTag("LUA").ReadFile(fileName);

			// IsEnable is cleared before compiling, so any failed load leaves the task disabled
			// and Command refuses it.
			IsEnable = false;

			// The base dir and file name are set before the null check so that the failure log can
			// name the file.
			Lua.SetSourceBaseDir(DirPath);
			Lua.SetSourceFileName(fileName);
			if (source == null)
			{
				DalraDor.Log(Lua.SourceFileName + " : Luaスクリプトのファイルが読めませんでした");
				return false;
			}

			if (!Lua.LoadSource(source, table))
			{
				DalraDor.Log(Lua.SourceFileName + " : Luaスクリプトのコンパイルに失敗しました");
				return false;
			}

			// OnLoaded needs the compiled globals to find Update, so it runs only after LoadSource
			// succeeds.
			OnLoaded();
			IsEnable = true;
			return true;
		}

		public void CallAction(string functionName, params object[] args)
		{
			Lua.CallAction(functionName, args);
		}

		public T CallFunction<T>(string functionName, params object[] args)
		{
			return Lua.CallFunction<T>(functionName, args);
		}

		public bool Command(string[] commands)
		{
			if (!IsEnable) return false;
			if (commands == null) return false;
			if (commands.Length < 1) return false;

			// For example, {"move", "3"} calls cmd_move with "3". A one-element array passes no
			// arguments.
			var functionName = "cmd_" + commands[0];
			if (Lua.GetFunction(functionName) == null)
			{
				DalraDor.Log("LuaTask : function \"" + functionName + "\" not found");
				return false;
			}

			try
			{
				Lua.CallAction(functionName, commands[1..]);
			}
			catch (Exception e)
			{
				DalraDor.Log("LuaTask : Exception error \"" + functionName + "\" : " + e.Message);
				return false;
			}

			return true;
		}

		public void AddEvent(string name, string functionname = null, int priority = 0)
		{
			// When no function name is given, the event name doubles as the Lua function name.
			functionname = functionname ?? name;
			Events.Add(name, functionname, priority);
		}

		public void AddEvent(string name, Closure func, int priority = 0)
		{
			Events.Add(name, func, priority);
		}

		public void CallEvent(string name, params object[] args)
		{
			Events.CallAction(name, args);
		}


		#region Coroutine関連

		List<LuaCoroutine> Coroutines = new List<LuaCoroutine>();

		/// <summary>
		/// 指定した名前のコルーチンを検索する
		/// </summary>
		/// <param name="name"></param>
		/// <param name="coroutine"></param>
		/// <returns></returns>
		private bool FindCoroutine(string name, out LuaCoroutine coroutine)
		{
			coroutine = Coroutines.FirstOrDefault((LuaCoroutine x) => x.FunctionName == name);
			return coroutine != null;
		}

		/// <summary>
		/// コルーチンの開始
		/// </summary>
		/// <param name="functionName"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public bool StartCoroutine(string functionName, params object[] args)
		{
			// Named coroutines are unique, so a start request for one that is already in the list
			// returns false. The Closure overload has no such check.
			if (FindCoroutine(functionName, out var coroutine))
				return false;

			coroutine = new LuaCoroutine(this, functionName);
			return _StartCoroutine(coroutine, args);
		}

		/// <summary>
		/// コルーチンの開始（匿名メソッドを指定する場合）
		/// </summary>
		/// <param name="func"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public LuaCoroutine StartCoroutine(Closure func, params object[] args)
		{
			var coroutine = new LuaCoroutine(this, func);

			if (_StartCoroutine(coroutine, args))
				return coroutine;

			return null;
		}

		/// <summary>
		/// コルーチンの再開
		/// </summary>
		/// <param name="functionName"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public bool ResumeCoroutine(string functionName, params object[] args)
		{
			return FindCoroutine(functionName, out var coroutine) && _ResumeCoroutine(coroutine, args);
		}

		/// <summary>
		/// コルーチンの再開 or 開始
		/// </summary>
		/// <param name="functionName"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public bool RepeatCoroutine(string functionName, params object[] args)
		{
			if (FindCoroutine(functionName, out var coroutine))
				return _ResumeCoroutine(coroutine, args);
			else
				return _StartCoroutine(functionName, args);
		}

		/// <summary>
		/// コルーチンの開始
		/// </summary>
		/// <param name="functionName">コルーチンとして呼び出す関数名</param>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool _StartCoroutine(string functionName, params object[] args)
		{
			var coroutine = new LuaCoroutine(this, functionName);
			return _StartCoroutine(coroutine, args);
		}

		/// <summary>
		/// コルーチンの開始（共通）
		/// </summary>
		/// <param name="coroutine"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool _StartCoroutine(LuaCoroutine coroutine, params object[] args)
		{
			// A failed start is logged with the formatted exception when there is one, otherwise
			// with the coroutine's message. The coroutine is never added.
			if (!coroutine.Start(args))
			{
				var exception = coroutine.ErrorException;
				var errorMessage = (exception != null) ? Lua.CreateErrorMessage(exception) : coroutine.ErrorMessage;
				DalraDor.Log(Lua.SourceFileName + " : " + errorMessage);
				return false;
			}
			Coroutines.Add(coroutine);
			// A coroutine that finishes on its first run is removed again at once.
			PostProcessCoroutine(coroutine);
			return true;
		}

		/// <summary>
		/// コルーチンの再開（共通）
		/// </summary>
		/// <param name="coroutine"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool _ResumeCoroutine(LuaCoroutine coroutine, params object[] args)
		{
			//スキップフラグが立った場合、最後まで実行する
			if (coroutine.IsSkipWait)
			{
				// After skipping, control falls through to removal, so a skipped coroutine always
				// leaves the list.
				SkipCoroutine(coroutine, args);
			}
			else
			{
				//時間待ち処理中ならtrue
				if (coroutine.UpdateWait())
					return true;

				// This is reached only when no wait is pending. A coroutine that is still waiting
				// returns true without being resumed.
				if (coroutine.Resume(args))
				{
					PostProcessCoroutine(coroutine);
					return true;
				}
			}

			//コルーチン終了
			Coroutines.Remove(coroutine);
			// Returning false here is what ends the All loop in Update.
			return false;
		}

		/// <summary>
		/// コルーチン終了処理
		/// </summary>
		/// <param name="coroutine"></param>
		private void PostProcessCoroutine(LuaCoroutine coroutine)
		{
			if (!coroutine.IsRunning)
			{
				Coroutines.Remove(coroutine);
			}
		}

		/// <summary>
		/// コルーチンをスキップして最後まで実行する
		/// 通常時以外に、モーション待ちの時も自動でスキップする
		/// </summary>
		/// <param name="coroutine"></param>
		/// <param name="args"></param>
		private void SkipCoroutine(LuaCoroutine coroutine, params object[] args)
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			// Each step cancels a motion wait by terminating its layers' motions. The 1000 ms cap
			// ends the loop, and the caller then removes the coroutine even if it has not
			// finished.
			while (coroutine.Resume(args))
			{
				SkipWait(coroutine.luaWait);

				//実行に時間がかかりすぎる場合（1秒を超えた場合）は強制的にやめる
				if (stopwatch.ElapsedMilliseconds > 1000)
				{
					DalraDor.Log(Lua.SourceFileName + " " + coroutine.FunctionName
						+ " : 実行時間が長すぎるため強制停止しました");
					return;
				}
			}
		}

		/// <summary>
		/// 待ち時間スキップ処理
		/// </summary>
		/// <param name="wait"></param>
		private void SkipWait(LuaWait wait)
		{
			if (wait is LuaWaitByMotion motionWait)
				SkipMotion(motionWait.TargetLayers);
		}

		/// <summary>
		/// モーションスキップ
		/// </summary>
		/// <param name="layers"></param>
		private void SkipMotion(CsLayerBase[] layers)
		{
			foreach (var layer in layers)
				layer.TerminateMotion();
		}

		#endregion

		#region LuaInstance制御系

		private void CreateInstance()
		{
			Lua = new LuaInstance(this);
		}

		private void RemoveInstance()
		{
			if (Lua != null)
			{
				Lua.Dispose();
				Lua = null;
			}
			IsEnable = false;
		}

		/// <summary>
		/// スクリプトが終了したかどうかチェック
		/// </summary>
		/// <returns></returns>
		public bool CheckExit()
		{
			// This reads Lua.api, so it relies on Lua still existing and must be called before
			// RemoveInstance clears it.
			if (!Lua.api.IsExit) return false;

			ExitCode = Lua.api.ExitCode;
			return true;
		}

		public void ChangeLanguage()
		{
		}


		#endregion
	}
}
