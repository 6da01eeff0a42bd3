/*
 * Layer that gets its Lua table from LuaTableUI once SetupLua hands it the container's task.
 */
using DalraDor.Script;

namespace DalraDor.UI
{
	public class LuaUILayer : UILayer, ILuaUI
	{
		public LuaTask LuaTask { get; private set; }

		public LuaTableUI LuaTable { get; protected set; }

		public void SetupLua(LuaTask luaTask)
		{
			LuaTask = luaTask;
			LuaTable = LuaTableUI.Create(this);
		}
	}

}
