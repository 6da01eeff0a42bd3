/*
 * Builds the Lua table for one UI object and publishes it as a global named after the UI's Name.
 * The table holds the fields name and api, and also status when the UI is a LuaUILayer or a
 * LuaObjectUI. The UI's LuaTask and Name must be set before construction.
 */
using DalraDor.Script;
using DalraDor.Status;
using MoonSharp.Interpreter;

namespace DalraDor.UI
{
	public class LuaTableUI
	{
		private ILuaUI ParentUI;

		private LuaTask LuaTask;

		public Table Table { get; private set; }

		public LuaApiUI Api { get; private set; }

		private LuaInstance Lua { get { return LuaTask.Lua; } }

		private string Name { get { return ParentUI.Name; } }

		public static LuaTableUI Create(ILuaUI ui)
		{
			return new LuaTableUI(ui);
		}

		public LuaTableUI(ILuaUI ui)
		{
			ParentUI = ui;
			LuaTask = ui.LuaTask;

			CreateTable();
		}

		private void CreateTable()
		{
			Api = new LuaApiUI(ParentUI);

			Table = new Table(Lua.Script);
			// A second UI with the same Name replaces the earlier global.
			Lua.GlobalTable[Name] = Table;

			Table["name"] = Name;
			Table["api"] = Api;

			var visualStatusSet = GetStatus(ParentUI);

			if(visualStatusSet != null)
			{
				var luaStatus = new LuaStatusUI(Lua, visualStatusSet);

				Table["status"] = luaStatus;
			}
		}

		private CommonVisualStatusSet GetStatus(ILuaUI ui)
		{
			switch(ui)
			{
			case LuaUILayer layer:

				return layer.VisualStatusSet;

			case LuaObjectUI obj:

				return obj.VisualStatusSet;

			default:

				return null;
			}
		}
	}
}
