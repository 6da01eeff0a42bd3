/*
 * Supplies Lua source to MoonSharp's loader. A path starting with "./" is rebased onto BaseDirPath
 * when one is set. The path is then lowercased and read through a FileTag for "LUA". Every result
 * goes into a static cache that all loader instances share, and existence checks and loads both
 * use it.
 */
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using DalraDor.File;

namespace DalraDor.Script
{
	/// <summary>
	/// 各種Luaファイル読み込み部
	/// Luaファイルを再帰させて読み込むときに使用
	/// </summary>
	public class LuaScriptLoader : ScriptLoaderBase
	{
		static Dictionary<string, string> ModuleCaches = new Dictionary<string, string>();

		public string BaseDirPath;

		public LuaScriptLoader()
		{
			//モジュール読み込み予定のパス
			ModulePaths = new string[] {
				"modules/?.lua",
				"?.lua",
				"modules/event/?.lua",
			};
		}

		private string NormalizeFilePath(string path)
		{
			if (string.IsNullOrEmpty(BaseDirPath)) return path;
			if (!path.StartsWith("./")) return path;
			// With BaseDirPath "scenes", the path "./util.lua" becomes "scenes/util.lua".
			return $"{BaseDirPath}/{path[2..path.Length]}";
		}

		public override bool ScriptFileExists(string path)
		{
			path = NormalizeFilePath(path);
			return LoadFileWithCache(path) != null;
		}

		public override object LoadFile(string path, Table globalContext)
		{
			path = NormalizeFilePath(path);
			return LoadFileWithCache(path);
		}

		private static string LoadFileWithCache(string path)
		{
			//Lua側でpathを大文字で指定することがあるが、file側では小文字で管理しているため、小文字に変換する
			path = path.ToLower();
			if (ModuleCaches.TryGetValue(path, out var source))
				return source;

			var dirPath = "";

			var fileTag = new FileTag("LUA", dirPath);
			source = fileTag.ReadFile(path);
			// A null read is cached as well, so a missing file makes later lookups return null
			// without reading again.
			ModuleCaches[path] = source;
			return source;
		}
	}
}
