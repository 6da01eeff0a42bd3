/*
 * Binds a UI container to one Lua script task from the "UI" group, and its factory overrides
 * create the Lua-aware root, layers, arrays and objects. LoadScript sets a creation callback on
 * the group around AddScript, so SetupLuaTable can give the new task its owner and UI API and bind
 * the root layer, every object and every LuaArrayUI to it. Update advances the task and then each
 * object. When the task reports exit, the container removes itself from its manager and disposes,
 * which also removes the task from the group. OnLoaded calls into Task, so it needs a successful
 * LoadScript first.
 */
using System;
using System.Collections.Generic;
using DalraDor.Script;
using MoonSharp.Interpreter;

namespace DalraDor.UI
{
	/// <summary>
	/// Screen whose objects, arrays and layers are bound to one script task in the "UI" group. It
	/// closes itself once that script's API reports exit; the released task keeps the exit code for the caller.
	/// </summary>
	public class LuaContainerUI : UIContainer
	{
		private LuaUIManager uiManager;
		private LuaManager luaManager;

		public LuaTask Task { get; private set; }
		private LuaGroup luaGroup;

		private LuaAPI Api;
		private Table luaGlobalTable;

		public LuaContainerUI(UIManager manager)
			: base(manager)
		{
			uiManager = manager as LuaUIManager;
			luaManager = SingletonClass<LuaManager>.Instance;
			luaGroup = LuaGroup.GetInstance("UI");
		}

		public override void Dispose()
		{
			if (Task != null)
			{
				// The task is removed from the group by its file name before the base class
				// disposes the layer tree and images.
				luaGroup.RemoveTask(Task.FileName);
			}
			base.Dispose();
		}

		public override void Update(float deltaTime)
		{
			if (!IsActive)
			{
				return;
			}

			Task?.Update();

			// 全オブジェクトのアップデート
			foreach (var item in Objects)
			{
				item.Value?.Update(deltaTime);
			}

			// 終了処理
			if (Task?.Lua != null && Task.CheckExit())
			{
				Manager.RemoveContainer(this);
				this.Dispose();
			}
		}

		/// <summary>
		/// Runs from the UIContainer constructor, before this class's constructor body assigns
		/// uiManager, luaManager and luaGroup, so it must not use them.
		/// </summary>
		internal override RootUILayer CreateRoot()
		{
			var root = new LuaRootUILayer(this);
			// Hangs this container's whole layer tree below the root layer of the default 2D
			// visual layer set.
			var parent = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
			root.SetParentLayer(parent);
			return root;
		}

		internal override UILayer CreateLayer()
		{
			return new LuaUILayer();
		}

		internal override IArrayUI CreateArray()
		{
			return new LuaArrayUI();
		}

		internal override IObjectUI CreateObject()
		{
			return new LuaObjectUI(this);
		}

		internal override IButtonUI CreateButton()
		{
			return new LuaButtonUI(this);
		}
		internal override IColorBoardUI CreateColorBoard()
		{
			return new LuaColorBoardUI(this);
		}

		internal override ISceneImageUI CreateSceneImage()
		{
			return new LuaSceneImageUI(this);
		}

		internal override bool LoadScript(string name)
		{
			base.LoadScript(name);
			// スクリプトロード
			var file_name = "UI/" + name + ".lua";

			// Create Action
			luaGroup.OnCreateAction = (task) =>
			{
				SetupLuaTable(task);
			};

			var task = luaManager.AddScript("UI", file_name);

			luaGroup.OnCreateAction = null;

			if (task == null)
			{
				return false;
			}

			// Task and Api are assigned only on success, so Task stays null after a failed first
			// load and callers must check the result before OnLoaded.
			Task = task;
			Api =  task.Lua.api;

			return true;
		}

		internal override void OnLoaded()
		{
			// onLoadの呼び出し
			Task.CallAction("onLoad", Array.Empty<object>());
		}

		private void SetupLuaTable(LuaTask task)
		{
			task.Owner = this;

			// ScriptAPIをgameTableに登録
			task.Lua.uiApi?.SetupUI(this);

			luaGlobalTable = task.Lua.GlobalTable;

			// Root
			(RootLayer as LuaRootUILayer)?.SetupLua(task);

			// Object
			SetupObjects<IObjectUI>(Objects, task);

			// Array登録
			foreach (var item in Arrays)
			{
				string name = item.Key;
				// Arrays that are not LuaArrayUI are skipped; each Lua array is given its
				// dictionary key as its name before it is bound.
				if (item.Value is LuaArrayUI ui)
				{
					ui.Name = name;
					ui.SetupLua(task);
				}
			}
		}

		private void SetupObjects<T>(Dictionary<string, T> dic, LuaTask task)
			where T : IObjectUI
		{
			foreach (var item in dic)
			{
				string name = item.Key;
				T _ui = item.Value;
				SetupObject(_ui, task, name);
			}
		}

		private void SetupObject(IObjectUI _ui, LuaTask task, string name)
		{
			_ui.Setup(task);
		}

		/// <summary>
		/// For objects made after loading: binds them to the current Task, which is null until
		/// LoadScript has succeeded.
		/// </summary>
		public void SetupObject(IObjectUI _ui)
		{
			var task = Task;
			_ui.Setup(task);
		}

		public Table GetLuaTable(string name)
		{
			// Named objects and arrays are searched first, then layers; a match that does not
			// implement ILuaUI, or no match at all, gives null.
			if (GetFromName(name) is ILuaUI ui)
			{
				return ui.LuaTable.Table;
			}
			if (GetLayer(name) is ILuaUI layer)
			{
				return layer.LuaTable.Table;
			}

			return null;
		}
	}
}
