/*
 * Root layer for a Lua container: SetupLua records the task and binds each registered LuaUILayer
 * to it, while layers of other types are skipped. The root has no Lua table of its own, so
 * LuaTable is always null.
 */
using DalraDor.Script;

namespace DalraDor.UI
{
	public class LuaRootUILayer : RootUILayer, ILuaUI
	{
		LuaContainerUI Container;

		public LuaTask LuaTask { get; private set; }
		public LuaTableUI LuaTable { get { return null; } }

		public LuaRootUILayer(LuaContainerUI parentContainer)
		{
			Container = parentContainer;
		}

		protected override void AddLayer(UILayer layer, string name)
		{
			base.AddLayer(layer, name);
		}

		public void SetupLua(LuaTask luaTask)
		{
			LuaTask = luaTask;
			foreach (var item in Layers)
			{
				if( item.Value is LuaUILayer layer)
				{
					layer.SetupLua(luaTask);
				}
			}
		}
	}
}
