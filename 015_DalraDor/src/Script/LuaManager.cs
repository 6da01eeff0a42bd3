using System;

using System.IO;

using System.Collections.Generic;

using DalraDor;
using DalraDor.Input;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.LuaStateInterop;

namespace DalraDor.Script
{
	/// <summary>
	/// Luaスクリプト管理クラス
	/// 複数ファイルの読み込みや、管理をする
	/// </summary>
	public class LuaManager : SingletonClass<LuaManager>
	{
		/// <summary>
		/// Registers the assemblies so that their types become usable from Lua as userdata; this
		/// must happen before scripts touch those types.
		/// </summary>
		protected override void _Initialize()
		{
			//内部のクラスをLua側から使用できるように登録
			UserData.RegisterAssembly(typeof(LuaAPI).Assembly);
			UserData.RegisterAssembly(typeof(LuaGraphicManager).Assembly);
			UserData.RegisterAssembly(typeof(LuaImageManager).Assembly);
			UserData.RegisterAssembly(typeof(LuaLayerManager).Assembly);

			UserData.RegisterAssembly(typeof(LuaGraphic).Assembly);
			UserData.RegisterAssembly(typeof(LuaImage).Assembly);
			UserData.RegisterAssembly(typeof(LuaLayer).Assembly);
		}

		/// <summary>
		/// Groupの取得
		/// 
		/// </summary>
		/// <param name="name">Group名</param>
		/// <returns></returns>
		public LuaGroup Group(string name)
		{
			if (Groups.TryGetValue(name, out var groupInstance))
				return groupInstance;
			return null;
		}

		/// <summary>
		/// 指定したGroupが存在するかどうかチェック
		/// </summary>
		/// <param name="name">Group名</param>
		/// <returns></returns>
		public bool ExistsGroup(string name)
		{
			return Groups.ContainsKey(name);
		}

		/// <summary>
		/// Groupの登録
		/// 存在する場合はそのインスタンスを返す
		/// </summary>
		/// <param name="name">Group名</param>
		/// <returns></returns>
		public LuaGroup AddGroup(string name)
		{
			if (!Groups.TryGetValue(name, out var groupQueue))
			{
				groupQueue = new LuaGroup(name);
				Groups.Add(name, groupQueue);
			}

			return groupQueue;
		}

		/// <summary>
		/// スクリプトを追加した上で実行するが、GroupではなくTaskとして直で走らせる単純なスクリプトが該当する
		/// </summary>
		/// <param name="path">パス</param>
		public void ExecScript(string path)
		{
			var luaTask = new LuaTask();
			luaTask.Load(path);
		}

		/// <summary>
		/// スクリプトが属するGroupの作成（存在する場合は、そのインスタンスを返す）
		/// </summary>
		/// <param name="groupName">Group名</param>
		/// <param name="path">スクリプトのパス</param>
		/// <returns></returns>
		public LuaTask AddScript(string groupName, string path)
		{
			// The task key is the file name without extension in lower case, so "Dir/Title.lua" is
			// stored as "title"; RemoveScript must derive the key the same way.
			var taskName = Path.GetFileNameWithoutExtension(path).ToLower();
			return LuaGroup.GetInstance(groupName).AddTask(taskName, path);
		}

		/// <summary>
		/// 指定したスクリプトの削除
		/// </summary>
		/// <param name="groupName">Group名</param>
		/// <param name="path">スクリプトのパス</param>
		/// <returns></returns>
		public bool RemoveScript(string groupName, string path)
		{
			var taskName = Path.GetFileNameWithoutExtension(path).ToLower();
			return LuaGroup.GetInstance(groupName).RemoveTask(taskName);
		}


		/// <summary>
		/// C#内での指定で、Sceneグループにスクリプトを読み込む
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="fileName">スクリプトファイル名</param>
		/// <returns></returns>
		public bool LoadFromScene(string name, string fileName)
		{
			if (LuaGroup.GetInstance("Scene").AddTask(name, fileName) != null)
				return true;
			return false;
		}

		/// <summary>
		/// C#内での指定で、Sceneグループのスクリプトを解除
		/// </summary>
		/// <param name="name">名前</param>
		/// <returns></returns>
		public bool ReleaseFromScene(string name)
		{
			return LuaGroup.GetInstance("Scene").RemoveTask(name);
		}

		/// <summary>
		/// C#内での指定で、Sceneグループにコマンドを送る
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="command">スクリプトに送るコマンド</param>
		/// <returns></returns>
		public bool CommandFromScene(string name, string[] command)
		{
			var task = LuaGroup.GetInstance("Scene")[name];
			if (task == null) return false;
			task.Command(command);
			return true;
		}

		/// <summary>
		/// Sceneグループのスクリプトを解放する
		/// </summary>
		public void OnReleaseSceneTask()
		{
			LuaGroup.GetInstance("Scene").RemoveTask();
		}

		/// <summary>
		/// Update処理
		/// </summary>
		/// <param name="deltaTime">更新時間</param>
		public void Update(float deltaTime)
		{
			UpdateFlow();
		}

		/// <summary>
		/// Flowグループの更新
		/// </summary>
		private void UpdateFlow()
		{
			UpdateGroup("Flow", delegate (LuaTask task)
			{
				task.Update();
			});
		}
		private void UpdateUI()
		{
			UpdateGroup("UI", delegate (LuaTask task)
			{
				task.Update();
			});
		}

		/// <summary>
		/// 指定したGroup内のスクリプトに対してUpdateを行う
		/// Updateは、入力がかかるものの比較用
		/// </summary>
		/// <param name="groupName"></param>
		/// <param name="action"></param>
		private void UpdateGroup(string groupName, Action<LuaTask> action)
		{
			var group = Group(groupName);
			if (group == null) return;

			var removeKeyList = new List<string>();

			foreach (var taskValue in group)
			{
				var task = taskValue.Value;

				if (CheckExitTask(task))
					removeKeyList.Add(taskValue.Key);
				else
					action(task);
			}

			foreach (var key in removeKeyList)
				group.RemoveTask(key);
		}


		/// <summary>
		/// スクリプトが終了したかどうかチェック
		/// 終了要請がかかっていた場合、終了処理を行う
		/// </summary>
		/// <param name="task"></param>
		/// <returns></returns>
		private bool CheckExitTask(LuaTask task)
		{
			if (!task.CheckExit()) return false;

			task.Release();

			return true;
		}

		Dictionary<string, LuaGroup> Groups = new Dictionary<string, LuaGroup>();
	}
}
