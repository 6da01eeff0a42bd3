/*
 * Gives Lua read and write access to one visual status. Each property reads or writes a field of
 * the set's newVisualStatus, converting between Unity vectors or colors and Lua array tables.
 * Getters build fresh tables in the LuaInstance's script, so editing a returned table changes
 * nothing until it is assigned back.
 */
using DalraDor.Script;
using DalraDor.Status;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.UI
{
	[MoonSharpUserData]
	public class LuaStatusUI
	{
		private readonly LuaInstance Lua;
		private readonly CommonVisualStatusSet VisualStatusSet;

		/// <summary>
		/// Resolved on each access, so it follows whatever object the set holds as newVisualStatus
		/// at that moment.
		/// </summary>
		private CommonVisualStatus Status { get { return VisualStatusSet.newVisualStatus; } }

		public DynValue anchor
		{
			get
			{
				return FromVector3(Status.Anchor);
			}

			set
			{
				Status.Anchor = ToVector3(value);
			}
		}

		public DynValue pos
		{
			get
			{
				return FromVector3(Status.Position);
			}

			set
			{
				Status.Position = ToVector3(value);
			}
		}

		public DynValue scale
		{
			get
			{
				return FromVector3(Status.Scale);
			}

			set
			{
				Status.Scale = ToVector3(value);
			}
		}

		public DynValue rotate
		{
			get
			{
				return FromVector3(Status.Rotate);
			}

			set
			{
				Status.Rotate = ToVector3(value);
			}
		}

		public DynValue shift
		{
			get
			{
				return FromVector3(Status.Shift);
			}

			set
			{
				Status.Shift = ToVector3(value);
			}
		}

		public DynValue color
		{
			get
			{
				return FromColor32(Status.Color);
			}

			set
			{
				Status.Color = ToColor32(value);
			}
		}

		public DynValue tone
		{
			get
			{
				return FromColor(Status.Tone);
			}

			set
			{
				Status.Tone = ToColor(value);
			}
		}

		public DynValue disp
		{
			get
			{
				return DynValue.NewBoolean(Status.IsDisplay);
			}

			set
			{
				Status.IsDisplay = ToBool(value);
			}
		}

		public LuaStatusUI(LuaInstance lua, CommonVisualStatusSet visualStatusSet)
		{
			Lua = lua;
			VisualStatusSet = visualStatusSet;
		}

		private bool ToBool(DynValue dynValue)
		{
			var value = dynValue.Boolean;

			return value;
		}

		private DynValue FromVector3(Vector3 value)
		{
			var x = DynValue.NewNumber(value.x);
			var y = DynValue.NewNumber(value.y);
			var z = DynValue.NewNumber(value.z);

			// Produces a Lua array {x, y, z} at indices 1 to 3.
			return DynValue.NewTable(Lua.Script, x, y, z);
		}

		private Vector3 ToVector3(DynValue dynValue)
		{
			var table = dynValue.Table;

			// A value that is not a table, such as nil, yields Vector3.zero.
			if(table != null)
			{
				var vector = new float[3];

				// Lua arrays start at 1, hence i + 1, and Lua numbers arrive as double. Reading
				// stops at the first missing or non-number entry and leaves the later components
				// 0, so {1, 2} gives (1, 2, 0).
				for(int i = 0; i < 3; i++)
				{
					var value = table[i + 1];

					if(value is double iValue)
					{
						vector[i] = (float)iValue;
					}
					else
					{
						break;
					}
				}

				return new Vector3(vector[0], vector[1], vector[2]);
			}

			return Vector3.zero;
		}

		private DynValue FromColor32(Color32 color)
		{
			var r = DynValue.NewNumber(color.r);
			var g = DynValue.NewNumber(color.g);
			var b = DynValue.NewNumber(color.b);
			var a = DynValue.NewNumber(color.a);

			return DynValue.NewTable(Lua.Script, r, g, b, a);
		}

		private Color32 ToColor32(DynValue dynValue)
		{
			var table = dynValue.Table;

			if(table != null)
			{
				// Channels start at 0, 0, 0, 255, so {255, 128} yields opaque (255, 128, 0, 255);
				// a value that is not a table yields opaque white.
				var color = new byte[] {0, 0, 0, 0xFF};

				for(int i = 0; i < 4; i++)
				{
					var value = table[i + 1];

					if(value is double iValue)
					{
						color[i] = (byte)(int)iValue;
					}
					else
					{
						break;
					}
				}

				return new Color32(color[0], color[1], color[2], color[3]);
			}

			return new Color32(255, 255, 255, 255);
		}

		private DynValue FromColor(Color color)
		{
			var r = DynValue.NewNumber(color.r);
			var g = DynValue.NewNumber(color.g);
			var b = DynValue.NewNumber(color.b);
			var a = DynValue.NewNumber(color.a);

			return DynValue.NewTable(Lua.Script, r, g, b, a);
		}

		private Color32 ToColor(DynValue dynValue)
		{
			var table = dynValue.Table;

			if(table != null)
			{
				// Same partial-read rule as ToColor32 on a 0 to 1 scale: missing channels are 0
				// and alpha is 1, and the Color converts to the Color32 return type.
				var vector = new float[] {0, 0, 0, 1f};

				for(int i = 0; i < 4; i++)
				{
					var value = table[i + 1];

					if(value is double iValue)
					{
						vector[i] = (float)iValue;
					}
					else
					{
						break;
					}
				}

				return new Color(vector[0], vector[1], vector[2], vector[3]);
			}

			return new Color(1f, 1f, 1f, 1f);
		}
	}
}
