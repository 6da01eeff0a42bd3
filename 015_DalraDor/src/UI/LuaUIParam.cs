/*
 * Fills a UIParam from a Lua table, one string key at a time, and turns any nested table into an
 * object array of its values.
 */
using MoonSharp.Interpreter;
using System.Linq;

namespace DalraDor.UI
{
	public class LuaUIParam : UIParam
	{
		public bool SetFromTable(Table table)
		{
			var keys = table.Keys;
			bool result = true;
			foreach (var key in keys)
			{
				// A non-string key stops the loop and makes the call return false; keys read
				// before it stay set.
				if (key.Type != DataType.String)
				{
					result = false;
					break;
				}
				var key_name = key.String;
				// &= keeps the loop going after a failed key, so later keys are still set but the
				// result stays false.
				result &= SetValue(key_name, table.Get(key_name));
			}
			return result;
		}


		private bool SetValue(string key, DynValue value)
		{
			var obj = value.ToObject();
			if (obj is Table table)
			{
				obj = ConvertTableToArray(table);
			}
			return base.SetValue(key, obj);
		}


		private object[] ConvertTableToArray(Table table)
		{
			// Only the values are kept, in the table's enumeration order, and the keys are
			// dropped.
			var values = table.Values;
			var objects = new object[values.Count()];
			int i = 0;
			foreach (var item in values)
			{
				objects[i++] = item.ToObject();
			}
			return objects;
		}
	}
}
