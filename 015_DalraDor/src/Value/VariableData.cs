/*
 * A singleton that owns one ValueData holding integer and string variable stores, evaluates
 * expressions against it, and turns script parameter strings into floats, ints, bytes, bools,
 * percentages, times, vectors and colors. Each GetParam method first tries a literal or an
 * @-relative form, then falls back to evaluating the whole string as an expression, and records
 * success in IsOK. It also reads and writes the leading slots of each store as save data, capped
 * by a limit per type. Initialize must run first, since it creates Data and the limits the other
 * members use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DalraDor.Value
{
	public class VariableData : SingletonClass<VariableData>
	{
		public enum Type
		{
			Int,
			String
		}

		private const int defaultSaveDataLimit = 512;

		/// <summary>
		/// Number of Type members (2), the valid range for indices into saveDataLimit.
		/// </summary>
		private int TypeCount = Enum.GetValues(typeof(Type)).Length;

		/// <summary>
		/// Indexed by (int)Type: slot 0 for Int, slot 1 for String.
		/// </summary>
		private List<int> saveDataLimit;

		public ValueData Data { get; private set; }

		public bool IsOK { get; private set; }

		public void Initialize()
		{
			Data = new ValueData();

			// Each limit starts at 512 or at the store's capacity, whichever is smaller.
			saveDataLimit = new List<int>()
			{
				Math.Min(defaultSaveDataLimit, Data.IntVariable.Capacity),
				Math.Min(defaultSaveDataLimit, Data.StrVariable.Capacity)
			};
		}

		public int GetCapacity(Type type)
		{
			var variable = GetVariable(type);

			if(variable != null)
			{
				return variable.Capacity;
			}

			// A type value outside the enum reports capacity 0.
			return 0;
		}

		public bool SetCapacity(Type type, int capacity, bool isNew = false)
		{
			var variable = GetVariable(type);

			if(variable != null)
			{
				return variable.SetCapacity(capacity, isNew);
			}

			return false;
		}

		public bool SetCapacity(int capacity, bool isNew = false)
		{
			// &= keeps calling SetCapacity for every type after a failure; the result is false if
			// any type failed.
			bool isOK = true;

			foreach(Type type in Enum.GetValues(typeof(Type)))
			{
				isOK &= SetCapacity(type, capacity, isNew);
			}

			return isOK;
		}

		private Variable GetVariable(Type type)
		{
			switch(type)
			{
			case Type.Int:
				return Data.IntVariable;

			case Type.String:
				return Data.StrVariable;
			}

			return null;
		}

		/// <summary>
		/// remainStr receives the text the evaluator did not consume; the GetParam methods treat
		/// any remainder as a failure.
		/// </summary>
		public bool CalcExpression(string inputStr, out string remainStr)
		{
			var strEnumerator = new StringEnumerator(inputStr);

			IsOK = Data.CalcExpression(strEnumerator);

			remainStr = strEnumerator.Remain;

			return IsOK;
		}

		public bool CalcExpression(StringEnumerator str)
		{
			IsOK = Data.CalcExpression(str);

			return IsOK;
		}

		public ValueBase ResultValue { get { return Data.ResultValue; } }

		public bool SetSaveLimit(Type type, int limit)
		{
			int index = (int)type;

			// Rejects values cast from outside the enum, for example (Type)5.
			if(0 <= index && index < TypeCount)
			{
				saveDataLimit[index] = limit;

				return true;
			}

			return false;
		}

		public List<int> ReadIntSaveData(int size = 0)
		{
			// A size of 0 means read min(limit, Count) slots: a limit of 512 with 1000 variables
			// reads 512.
			if(size == 0)
			{
				size = Math.Min(saveDataLimit[0], Data.IntVariable.Count);
			}

			// Returns null rather than an empty list when nothing is to be read, which includes a
			// negative size.
			if(size <= 0){ return null; }

			var saveData = new List<int>();

			saveData.AddRange(Data.IntVariable.ReadRange(0, size));

			return saveData;
		}

		public List<string> ReadStrSaveData(int size = 0)
		{
			// Same rule as ReadIntSaveData, using the String limit.
			if(size == 0)
			{
				size = Math.Min(saveDataLimit[1], Data.StrVariable.Count);
			}

			if(size <= 0){ return null; }

			var saveData = new List<string>();

			saveData.AddRange(Data.StrVariable.ReadRange(0, size));

			return saveData;
		}

		public bool WriteIntSaveData(IReadOnlyList<int> data)
		{
			// Writes at most min(limit, store Count, data.Count) slots from index 0: a limit of
			// 512, a Count of 300 and 400 items writes 300.
			int count = Math.Min(saveDataLimit[0], Data.IntVariable.Count);
			count = Math.Min(count, data.Count);

			// Empty data or an empty store writes nothing and returns false.
			if(count <= 0){ return false; }

			return Data.IntVariable.WriteRange(0, data, count);
		}

		public bool WriteStrSaveData(IReadOnlyList<string> data)
		{
			int count = Math.Min(saveDataLimit[1], Data.StrVariable.Count);
			count = Math.Min(count, data.Count);

			if(count <= 0){ return false; }

			return Data.StrVariable.WriteRange(0, data, count);
		}

		/// <summary>
		/// Literal or @-relative text is taken directly; otherwise the expression result must be
		/// numeric and must use up the whole string.
		/// </summary>
		public float GetParamFloat(float defaultValue, string str)
		{
			IsOK = true;

			float value;

			if(GetParamFloatAt(str, defaultValue, out value))
			{
				return value;
			}

			Data.SetDefault(defaultValue);

			string extStr;

			if(CalcExpression(str, out extStr) && string.IsNullOrEmpty(extStr))
			{
				if(Data.ResultValue.GetFloat(out value))
				{
					return value;
				}
			}

			// Any failure leaves IsOK false and returns the caller's default.
			IsOK = false;

			return defaultValue;
		}

		public int GetParamInt(int defaultValue, string str)
		{
			IsOK = true;

			int value;

			// Hex is tried before decimal, so "$10" gives 16.
			if(GetParamHexInt(str, out value))
			{
				return value;
			}

			if(GetParamIntAt(str, defaultValue, out value))
			{
				return value;
			}

			Data.SetDefault(defaultValue);

			string extStr;

			if(CalcExpression(str, out extStr) && string.IsNullOrEmpty(extStr))
			{
				if(Data.ResultValue.GetInt(out value))
				{
					return value;
				}
			}

			IsOK = false;

			return defaultValue;
		}

		public byte GetParamByte(byte defaultValue, string str)
		{
			IsOK = true;

			byte value;

			if(GetParamByteAt(str, defaultValue, out value))
			{
				return value;
			}

			Data.SetDefault((int)defaultValue);

			string extStr;

			if(CalcExpression(str, out extStr) && string.IsNullOrEmpty(extStr))
			{
				int valueInt;

				if(Data.ResultValue.GetInt(out valueInt))
				{
					// Expression results are clamped into the range 0 to 255.
					return GetByteFromInt(valueInt);
				}
			}

			IsOK = false;

			return defaultValue;
		}

		public bool GetParamBool(bool defaultValue, string str)
		{
			IsOK = true;

			bool value;

			// Unlike the numeric parsers, this one hands no default to ValueData before
			// evaluation.
			if(GetParamBoolAt(str, defaultValue, out value))
			{
				return value;
			}

			string extStr;

			if(CalcExpression(str, out extStr) && string.IsNullOrEmpty(extStr))
			{
				if(Data.ResultValue.GetBool(out value))
				{
					return value;
				}
			}

			IsOK = false;

			return defaultValue;
		}

		public float GetParamPercent(float defaultValue, string str)
		{
			IsOK = true;

			float value;

			if(GetParamPercentAt(str, defaultValue, out value))
			{
				return value;
			}

			Data.SetDefault(defaultValue);
			Data.SetBase(1f);

			string extStr;

			if(CalcExpression(str, out extStr) && string.IsNullOrEmpty(extStr))
			{
				if(Data.ResultValue.GetFloat(out value))
				{
					return value;
				}
			}

			IsOK = false;

			return defaultValue;
		}

		public float GetParamTime(float defaultValue, string str)
		{
			IsOK = true;

			float value;

			//	時間専用の単位（です）
			if(GetParamTime(str, out value))
			{
				return value;
			}

			Data.SetDefault(defaultValue);

			string extStr;

			if(CalcExpression(str, out extStr) && string.IsNullOrEmpty(extStr))
			{
				// Expression results get the same division by 60 as literals.
				if(Data.ResultValue.GetFloat(out value))
				{
					return ConvertTime(value);
				}
			}

			IsOK = false;

			return defaultValue;
		}

		/// <summary>
		/// X, Y and Z are all parsed the same way, as plain floats.
		/// </summary>
		public float GetParamPositionX(float defaultValue, string str)
		{
			return GetParamFloat(defaultValue, str);
		}

		public float GetParamPositionY(float defaultValue, string str)
		{
			return GetParamFloat(defaultValue, str);
		}

		public float GetParamPositionZ(float defaultValue, string str)
		{
			return GetParamFloat(defaultValue, str);
		}

		public Vector3 GetParamVector3(Vector3 defaultValue, string[] param, int index = 0, int length = 3)
		{
			var vector = defaultValue;

			// Only parameters that exist after index are read: with 5 parameters, index 3 and
			// length 3, only x and y change, and an index past the end changes nothing.
			length = Math.Min(length, param.Length - index);

			if(length > 0)
			{
				// Each component keeps its default when its string fails to parse.
				vector.x = GetParamPositionX(vector.x, param[index]);

				if(length > 1)
				{
					vector.y = GetParamPositionY(vector.y, param[index + 1]);

					if(length > 2)
					{
						vector.z = GetParamPositionZ(vector.z, param[index + 2]);
					}
				}
			}

			return vector;
		}

		/// <summary>
		/// Same as GetParamInt, so "$FF00FF" parses as hex.
		/// </summary>
		public int GetParamHexColor(int defaultValue, string param)
		{
			return GetParamInt(defaultValue, param);
		}

		public Color32 GetParamColor32(Color32 defaultValue, string[] param, int index = 0, int length = 4)
		{
			var color = defaultValue;

			// Channels are read in r, g, b, a order under the same length clamp as
			// GetParamVector3.
			length = Math.Min(length, param.Length - index);

			if(length > 0)
			{
				color.r = GetParamByte(color.r, param[index]);

				if(length > 1)
				{
					color.g = GetParamByte(color.g, param[index + 1]);

					if(length > 2)
					{
						color.b = GetParamByte(color.b, param[index + 2]);

						if(length > 3)
						{
							color.a = GetParamByte(color.a, param[index + 3]);
						}
					}
				}
			}

			return color;
		}

		public Vector3 GetParamPercent3(Vector3 defaultValue, string[] param, int index = 0, int length = 3)
		{
			var vector = defaultValue;

			// Each axis uses the percent form, so "50%" gives 0.5 and "50" gives 50.
			length = Math.Min(length, param.Length - index);

			if(length > 0)
			{
				vector.x = GetParamPercent(vector.x, param[index]);

				if(length > 1)
				{
					vector.y = GetParamPercent(vector.y, param[index + 1]);

					if(length > 2)
					{
						vector.z = GetParamPercent(vector.z, param[index + 2]);
					}
				}
			}

			return vector;
		}

		private bool GetParamTime(string param, out float time)
		{
			// Parses with the current culture's float format; "90" becomes 1.5.
			if(!float.TryParse(param, out time))
			{
				time = 0f;

				return false;
			}

			time = ConvertTime(time);

			return true;
		}

		/// <summary>
		/// Example: 30 becomes 0.5 and 120 becomes 2.
		/// </summary>
		private float ConvertTime(float time)
		{
			//	60fpsを想定
			time /= 60f;

			return time;
		}

		/// <summary>
		/// "@" alone yields the default, and "@+N" or "@-N" offset it, so a default of 10 with
		/// "@-2.5" gives 7.5. Any other @ form returns false, so the caller tries an expression
		/// instead.
		/// </summary>
		private bool GetParamFloatAt(string param, float defaultValue, out float value)
		{
			value = defaultValue;

			if(string.IsNullOrEmpty(param)){ return false; }

			if(param[0] == '@')
			{
				int length = param.Length;

				if(length >= 3)
				{
					var symbol = param[1];

					if(float.TryParse(param.Substring(2), out value))
					{
						switch(symbol)
						{
						case '+':
							value = defaultValue + value;

							return true;

						case '-':
							value = defaultValue - value;

							return true;
						}
					}

					return false;
				}
				else
				{
					return length == 1;
				}
			}

			return float.TryParse(param, out value);
		}

		private bool GetParamHexInt(string param, out int value)
		{
			value = 0;

			// Needs a "$" followed by at least one digit.
			if(param == null || param.Length < 2){ return false; }

			if(param[0] != '$'){ return false; }

			// The pre-increment starts the check at index 1, skipping the "$"; any character that
			// is not hex rejects the string.
			for(int i = 0; ++i < param.Length;)
			{
				var c = param[i];

				if("0123456789abcdefABCDEF".IndexOf(c) < 0)
				{
					return false;
				}
			}

			// Hex parsing fills all 32 bits, so "$FFFFFFFF" gives -1.
			return int.TryParse(param.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// Same + and - @ forms as GetParamFloatAt, with integers: a default of 10 with "@+3" gives
		/// 13.
		/// </summary>
		private bool GetParamIntAt(string param, int defaultValue, out int value)
		{
			value = defaultValue;

			if(string.IsNullOrEmpty(param)){ return false; }

			if(param[0] == '@')
			{
				int length = param.Length;

				if(length >= 3)
				{
					var symbol = param[1];

					if(int.TryParse(param.Substring(2), out value))
					{
						switch(symbol)
						{
						case '+':
							value = defaultValue + value;

							break;

						case '-':
							value = defaultValue - value;

							break;
						}

						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return length == 1;
				}
			}

			return int.TryParse(param, out value);
		}

		/// <summary>
		/// "@+N" and "@-N" offset the default before clamping, so a default of 200 with "@+100"
		/// gives 255; plain integers are clamped too, so "-5" gives 0.
		/// </summary>
		private bool GetParamByteAt(string param, byte defaultValue, out byte value)
		{
			value = defaultValue;

			if(string.IsNullOrEmpty(param)){ return false; }

			int temp;

			if(param[0] == '@')
			{
				int length = param.Length;

				if(length >= 3)
				{
					var symbol = param[1];

					if(int.TryParse(param.Substring(2), out temp))
					{
						switch(symbol)
						{
						case '+':
							temp = temp + defaultValue;

							break;

						case '-':
							temp = defaultValue - temp;

							break;
						}

						value = GetByteFromInt(temp);

						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return length == 1;
				}
			}

			if(int.TryParse(param, out temp))
			{
				value = GetByteFromInt(temp);

				return true;
			}

			return false;
		}

		private byte GetByteFromInt(int value)
		{
			// Saturates instead of wrapping: 300 becomes 255 and -1 becomes 0.
			return (byte)Math.Min(255, Math.Max(0, value));
		}

		private bool GetParamBoolAt(string param, bool defaultValue, out bool value)
		{
			value = defaultValue;

			if(string.IsNullOrEmpty(param)){ return false; }

			if(param == "@")
			{
				return defaultValue;
			}

			// bool.TryParse accepts "true" or "false" in any letter case.
			return bool.TryParse(param, out value);
		}

		/// <summary>
		/// Same @ forms as GetParamFloatAt with the operand in percent form: a default of 1 with
		/// "@-25%" gives 0.75.
		/// </summary>
		private bool GetParamPercentAt(string param, float defaultValue, out float value)
		{
			value = defaultValue;

			if(string.IsNullOrEmpty(param)){ return false; }

			if(param[0] == '@')
			{
				int length = param.Length;

				if(length >= 3)
				{
					var symbol = param[1];

					if(GetPercentToFloat(param.Substring(2), out value))
					{
						switch(symbol)
						{
						case '+':
							value = defaultValue + value;

							return true;

						case '-':
							value = defaultValue - value;

							return true;
						}
					}

					value = defaultValue;

					return false;
				}
				else
				{
					return length == 1;
				}
			}

			return GetPercentToFloat(param, out value);
		}

		/// <summary>
		/// Reads only the leading digits and stops at the first other character; a '%' right after
		/// them divides by 100. "50%" gives 0.5, "50" gives 50, "1.5" gives 1, and text without
		/// leading digits fails.
		/// </summary>
		private bool GetPercentToFloat(string pc, out float value)
		{
			var numStr = new System.Text.StringBuilder();

			float unit = 1f;

			for(int i = 0; i < pc.Length; i++)
			{
				if(pc[i] >= '0' && pc[i] <= '9')
				{
					numStr.Append(pc[i]);
				}
				else if(pc[i] == '%')
				{
					unit = 100f;

					break;
				}
				else
				{
					break;
				}
			}

			if(float.TryParse(numStr.ToString(), out value))
			{
				value = value / unit;

				return true;
			}

			return false;
		}
	}
}
