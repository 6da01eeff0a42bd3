/*
 * Wraps one MoonSharp Script: creating it registers the cs and ui API objects as globals and
 * installs the script loader and log output. LoadSource runs code into the globals, and the
 * CallAction and CallFunction overloads resolve a function by name, plain, dotted or inside a
 * table, convert C# arguments to DynValues and call it, logging errors instead of throwing.
 * OtherCall lets a script call a function in another task found through LuaManager by group and
 * file name, passing only nil, booleans, numbers, strings and userdata across.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using MoonSharp.Interpreter.Interop;

using DalraDor;
using DalraDor.File;
using DalraDor.Input;

namespace DalraDor.Script
{
	/// <summary>
	/// Luaスクリプトで実行するスクリプト
	/// 
	/// Luaスクリプトの制御以外に、Luaスクリプトから制御可能な情報を登録する機能を持つ
	/// </summary>
	public class LuaInstance
	{
		/// <summary>
		/// Null when created with the parameterless constructor.
		/// </summary>
		public LuaTask ParentTask { get; private set; }

		protected LuaScriptLoader ScriptLoader;

		/// <summary>
		/// APIs registered by AddAPI, keyed by lower-case name; Dispose disposes each of them.
		/// </summary>
		public Dictionary<string, ILuaAPI> APIs { get; private set; } = new Dictionary<string, ILuaAPI>();

		public MoonSharp.Interpreter.Script Script { get; private set; }
		public Table GlobalTable { get; private set; }
		public LuaAPI api { get; private set; }
		public LuaUI uiApi { get; private set; }

		public string SourceFileName { get; private set; } = "";

		/// <summary>
		/// Set by every call through a Closure overload: false when no function was found, true
		/// otherwise, even if the call then failed.
		/// </summary>
		public bool ExistsClosure { get; private set; }

		public LuaInstance()
		{
			CreateInstance();
		}

		public LuaInstance(LuaTask parentTask)
		{
			ParentTask = parentTask;
			CreateInstance();
		}

		private void CreateInstance()
		{
			Script = new MoonSharp.Interpreter.Script();
			GlobalTable = Script.Globals;

			// The API objects are built before registration so AddAPI can publish them as globals.
			api = new LuaAPI(this);
			uiApi = new LuaUI(this);

			AddAPI("cs", api);
			AddAPI("ui", uiApi);

			SetOptions();
		}

		public void Dispose()
		{
			foreach (var api in APIs)
				api.Value.Dispose();
		}

		public void AddAPI(string name, ILuaAPI api)
		{
			// Each API is reachable from Lua under both a lower- and an upper-case name, so "Cs"
			// becomes cs and CS; registering the same name twice throws from Dictionary.Add.
			name = name.ToLower();
			APIs.Add(name, api);
			Script.Globals[name] = api;
			Script.Globals[name.ToUpper()] = api;
		}

		private void SetOptions()
		{
			ScriptLoader = new LuaScriptLoader();
			Script.Options.ScriptLoader = ScriptLoader;
			Script.Options.DebugPrint = DebugPrint;
			Script.Options.UseLuaErrorLocations = false; //trueにすると、エラーログは出るが、エラー回避でスクリプトを継続したとき、エラーが大量に発生してエラーログを圧迫する
		}

		public Table CreateTable(string tableName = null)
		{
			var table = new Table(Script);

			// With a name the table is also published as a global; without one it is only
			// returned.
			if (!string.IsNullOrEmpty(tableName))
				Script.Globals[tableName] = table;

			return table;
		}

		public void AddGlobalVariable(string name, object variable)
		{
			Script.Globals[name] = variable;
		}

		public void AddVariable(Table table, string name, object variable)
		{
			table[name] = variable;
		}

		public void SetSourceBaseDir(string dirPath)
		{
			ScriptLoader.BaseDirPath = dirPath;
		}

		public void SetSourceFileName(string fileName)
		{
			// Example: "title" or "title.txt" becomes "title.lua"; it prefixes every logged error.
			SourceFileName = Path.ChangeExtension(fileName, ".lua");
			api.SetName(fileName);
		}

		public bool LoadSource(string sourceCode, Table table = null)
		{
			// Without a table the code runs with the script globals as its environment.
			table = (table == null) ? GlobalTable : table;
			try
			{
				Script.DoString(sourceCode, table);
				return true;
			}
			catch (Exception e)
			{
				SetError(e);
			}
			return false;
		}

		public void CallAction(string functionName, params object[] args)
		{
			// A missing function becomes a null closure, which only clears ExistsClosure.
			var function = GetFunction(functionName, args);
			CallAction(function?.Function, args);
		}

		public void CallAction(Table table, string functionName, params object[] args)
		{
			var function = GetFunction(table, functionName, args);
			CallAction(function?.Function, args);
		}

		public void CallAction(Closure func, params object[] args)
		{
			ExistsClosure = (func == null) ? false : true;
			if (func == null) return;

			var argCount = args.Length;
			var argList = new DynValue[argCount];
			for (int i = 0; i < argCount; i++)
			{
				DynValue dynValue;
				// If an argument cannot be converted the call is skipped with nothing logged.
				if (!TryNewDynValue(args[i], out dynValue))
					return;
				argList[i] = dynValue;
			}

			try
			{
				// Return values are discarded; script errors are logged with the source file name.
				Script.Call(func, argList);
			}
			catch (Exception e)
			{
				SetError(e);
			}
		}

		public T CallFunction<T>(string functionName, params object[] args)
		{
			var function = GetFunction(functionName, args);
			return CallFunction<T>(function?.Function, args);
		}

		public DynValue CallFunction(string functionName, params object[] args)
		{
			var function = GetFunction(functionName, args);
			return CallFunction(function?.Function, args);
		}

		public T CallFunction<T>(Table table, string functionName, params object[] args)
		{
			var function = GetFunction(table, functionName, args);
			return CallFunction<T>(function?.Function, args);
		}

		public DynValue CallFunction(Table table, string functionName, params object[] args)
		{
			var function = GetFunction(table, functionName, args);
			return CallFunction(function?.Function, args);
		}

		public T CallFunction<T>(Closure func, params object[] args)
		{
			ExistsClosure = (func == null) ? false : true;
			if (func == null) return default(T);

			var value = _CallFunction(func, args);
			var convert = ConvertDynValue(value);

			T ret;
			// The check is on the boxed result of ConvertDynValue, where Lua numbers are double:
			// CallFunction<double> on a function returning 3 gives 3.0, but CallFunction<int>
			// gives 0.
			if (convert is T)
			{
				ret = (T)convert;
				return ret;
			}
			return default(T);
		}

		public DynValue CallFunction(Closure func, params object[] args)
		{
			ExistsClosure = (func == null) ? false : true;
			// Unlike the generic overload, null is returned for a missing function, a failed
			// argument conversion or an error.
			if (func == null) return null;

			return _CallFunction(func, args);
		}


		private DynValue _CallFunction(Closure func, params object[] args)
		{
			var argCount = args.Length;
			var argList = new DynValue[argCount];
			for (int i = 0; i < argCount; i++)
			{
				DynValue dynValue;
				if (!TryNewDynValue(args[i], out dynValue))
					return null;
				argList[i] = dynValue;
			}

			try
			{
				return Script.Call(func, argList);
			}
			catch (Exception e)
			{
				SetError(e);
			}
			return null;
		}

		public bool TryNewDynValue(object value, out DynValue dynValue)
		{
			// Null becomes nil explicitly; other values go through DynValue.FromObject and fail
			// only if it returns null.
			if (value == null)
			{
				dynValue = DynValue.NewNil();
				return true;
			}

			dynValue = DynValue.FromObject(Script, value);
			return (dynValue == null) ? false : true;
		}

		/// <summary>
		/// Maps a DynValue to its CLR value; for userdata the UserData wrapper is returned rather
		/// than the wrapped object, and unlisted types give null.
		/// </summary>
		public object ConvertDynValue(DynValue value)
		{
			if (value == null) return null;

			switch (value.Type)
			{
				case DataType.Nil: return null;
				case DataType.Boolean: return value.Boolean;
				case DataType.Number: return value.Number;
				case DataType.String: return value.String;
				case DataType.Function: return value.Function;
				case DataType.Table: return value.Table;
				case DataType.Tuple: return value.Tuple;
				case DataType.UserData: return value.UserData;
			}

			return null;
		}

		public DynValue GetFunction(string functionName, params object[] args)
		{
			return GetFunction(Script.Globals, functionName, args);
		}

		public DynValue GetFunction(Table table, string functionName, params object[] args)
		{
			var function = GetValue(table, functionName);
			if (function != null && function.Type == DataType.Function)
				return function;
			return null;
		}

		public DynValue GetValue(Table table, string name)
		{
			// Dotted names walk nested tables: "menu.item.open" reads menu from the table, then
			// item, then open. RawGet bypasses metatables, and a missing or non-table step gives
			// null.
			var index = name.IndexOf('.');
			if (index < 0)
				return table.RawGet(name);
			var top = name.Substring(0, index);
			name = name[(index + 1)..name.Length];

			var chieldItem = table.RawGet(top);
			var chieldTable = chieldItem?.Table;
			if (chieldTable != null)
				return GetValue(chieldTable, name);

			return null;
		}

		public DynValue OtherCall(string groupName, string fileName, string functionName, params DynValue[] args)
		{
			var managerInstance = global::SingletonClass<LuaManager>.Instance;
			var group = managerInstance.Group(groupName);
			// Every failure, from an unknown group or task to a void result, comes back as nil
			// rather than as an error.
			if (group == null) return DynValue.NewNil();

			// The group indexer lowercases the file name and strips its directory and extension.
			var task = group[fileName];
			if (task == null) return DynValue.NewNil();

			var ret = task.Lua.CallFunctionFromOther(functionName, args);
			if (ret == null || ret.Type == DataType.Void) return DynValue.NewNil();

			return ret;
		}

		public DynValue CallFunctionFromOther(string functionName, params DynValue[] args)
		{
			var convertArgs = ConvertArgsFromDynValue(args);
			// One unconvertible argument cancels the whole call.
			if (convertArgs == null) return DynValue.NewNil();
			return CallFunction(functionName, convertArgs);
		}

		private bool TryConvertFromDynValue(DynValue value, out object obj)
		{
			switch (value.Type)
			{
				// Nil returns early because the final check treats a null result as failure.
				case DataType.Nil: obj = null; return true;
				case DataType.Boolean: obj = value.Boolean; break;
				case DataType.Number: obj = value.Number; break;
				case DataType.String: obj = value.String; break;
				// Userdata crosses as the wrapped C# object; tables, functions and other types are
				// rejected.
				case DataType.UserData: obj = value.UserData.Object; break;
				default:
					obj = null; break;
			}

			// Booleans and numbers box to non-null values, so false and 0 still convert.
			return (obj == null) ? false : true;
		}

		private object[] ConvertArgsFromDynValue(params DynValue[] args)
		{
			var objs = new object[args.Length];
			var index = 0;
			foreach (var arg in args)
			{
				object obj;
				if (!TryConvertFromDynValue(arg, out obj))
					return null;
				objs[index++] = obj;
			}

			return objs;
		}

		public void SetError(Exception e)
		{
			DebugPrint(SourceFileName + " : " + CreateErrorMessage(e));
		}

		public string CreateErrorMessage(Exception e)
		{
			var msgEx = e as InterpreterException;
			// Exceptions not from the interpreter are logged with their message only.
			if (msgEx == null) return e.Message;

			InterpreterException ex = null;

			switch (e)
			{
				case DynamicExpressionException ex2: ex = ex2; break;
				case ScriptRuntimeException ex2: ex = ex2; break;
				case SyntaxErrorException ex2: ex = ex2; break;
				case InternalErrorException ex2: ex = ex2; break;

			}

			// The prefix names the kind of interpreter error; other interpreter exception types
			// get an empty prefix.
			var mode = (ex is DynamicExpressionException) ? "式評価"
				: ex is ScriptRuntimeException ? "実行時"
				: ex is SyntaxErrorException ? "構文"
				: ex is InternalErrorException ? "内部"
				: "";

			var text = new System.Text.StringBuilder();

			text.Append($"{mode}エラー : {msgEx.DecoratedMessage}");

			// The call stack is appended only when MoonSharp captured one.
			if (msgEx.CallStack?.Count > 0)
			{
				text.AppendLine("\nCallStack :");
				foreach (var v in msgEx.CallStack)
					text.AppendLine(v.ToString());
			}
			return text.ToString();
		}

		private void DebugPrint(string message)
		{
			DalraDor.Log(message);
		}
	}
}
