/*
 * Like a named layer, plus read-only access to a LuaTask and a LuaTableUI.
 */
using DalraDor.Script;

namespace DalraDor.UI
{
	public interface ILuaUI
	{
		string				Name { get; set; }
		CsLayerBase			Layer { get; }
		LuaTask				LuaTask { get; }
		LuaTableUI			LuaTable { get; }
	}
}
