/*
 * Exposes a UI array to Lua as a table whose numbered entries are its object elements' tables, and
 * forwards element clicks to that table's onClick function.
 */
using System;

namespace DalraDor.UI
{
	public class LuaArrayUI : UIArray, ILuaUI
	{
		public string Name { get; set; }

		public Script.LuaTask LuaTask { get; protected set; }

		public CsLayerBase Layer { get { return null; } }

		public LuaTableUI LuaTable { get; private set; }

		public MoonSharp.Interpreter.Table Table { get { return LuaTable.Table; } }

		public LuaArrayUI() : base()
		{
		}

		public void SetupLua(Script.LuaTask task)
		{
			LuaTask = task;

			// Name and LuaTask must be set first, because LuaTableUI reads both to build and
			// register the table.
			LuaTable = LuaTableUI.Create(this);

			try
			{
				int index = 1;

				// Only LuaObjectUI elements fill slots, at consecutive indices from 1, so other
				// element types leave no gap.
				foreach(var element in _List)
				{
					switch(element)
					{
					case LuaObjectUI obj:

						Table[index++] = obj.Table;

						break;
					}
				}
			}
			catch(Exception e)
			{
				var msg = e.Message;
			}
		}

		public override int Add(IObjectUI _ui)
		{
			return base.Add(_ui);
		}

		public void Click(IObjectUI ui)
		{
			int index = FindIndex(ui);

			if(index < 0){ return; }

			LuaTask.Lua.CallAction(Table, "onClick", index);
		}
	}
}
