/*
 * Holds the display settings of one UI element and fills them either from a parsed JSON node or
 * from plain values such as strings, bools, doubles and object arrays. CreateFromNode clones a
 * base set and overwrites only the keys present, so a node inherits every value it leaves out. An
 * "array" key yields child sets, and each child starts from the parent's finished values. Integer
 * lists also accept ranges written as text. SetStatus copies the result into a visual status,
 * carrying Priority in the anchor's z and Blend in the color's alpha.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Utility;

namespace DalraDor.UI
{
	public class UIParam
	{
		public string ParentLayerName;
		public string FileName;

		// UI定義
		public int[] IDs = new int[1]; // UI定義に紐付けられたID。複数可
		public int Priority = 10; // UIの優先度。0～255

		public bool IsDisplay;
		public Vector3 Position = Vector3.zero;	// 位置
		public Vector3 Anchor = Vector3.zero;	// 支点位置
		public Vector3 Shift = Vector3.zero;	// 表示ずらし
		public Color32 Color = new Color32(0xff, 0xff, 0xff, 0xff);		// 表示色
		public int Blend = 255;			// 合成設定
		public Vector3 Size = Vector3.zero;

		/// <summary>
		/// Filled only from an "array" node; each entry starts as a clone of this set. Clone and
		/// CopyFrom do not carry this field over.
		/// </summary>
		public UIParam[] ChildParams;


		#region 読み込み設定用キー
		private const string strChildArray = "array";
		private const string strNodeLayer = "layer";
		private const string strNodeFile = "file";
		private const string strNodeId = "id";
		private const string strNodePriority = "pri";
		private const string strNodeDisplay = "disp";
		private const string strNodePosition = "pos";
		private const string strNodeAnchor = "anchor";
		private const string strNodeShift = "shift";
		private const string strNodeBlend = "blend";
		private const string strNodeColor = "color";
		private const string strNodeSize = "size";
		#endregion

		public bool existsChild => ChildParams != null && ChildParams.Length > 0;

		public UIParam Clone()
		{
			var param = new UIParam();

			param.CopyFrom(this);

			return param;
		}

		/// <summary>
		/// Vector3 and Color32 are structs, so the copies are independent. IDs gets a new array,
		/// but when the source's IDs is null the destination keeps its own array.
		/// </summary>
		public void CopyFrom(UIParam org)
		{
			ParentLayerName = org.ParentLayerName;
			FileName = org.FileName;
			Priority = org.Priority;
			IsDisplay = org.IsDisplay;
			Position = org.Position;
			Anchor = org.Anchor;
			Shift = org.Shift;
			Color = org.Color;
			Blend = org.Blend;
			Size = org.Size;

			if(org.IDs != null)
			{
				IDs = new int[org.IDs.Length];
				org.IDs.CopyTo(IDs, 0);
			}
		}

		/// <summary>
		/// Returns null as soon as any key is unknown or holds the wrong kind of value. The base
		/// set is cloned first, so it is never modified.
		/// </summary>
		public static UIParam CreateFromNode(NodeObject nodeObject, UIParam baseParam = null)
		{
			var param = baseParam != null ? baseParam.Clone() : new UIParam();

			if (param.ParseNode(nodeObject))
			{
				return param;
			}

			return null;
		}

		/// <summary>
		/// Priority goes into Anchor.z and Blend, cast to byte, replaces the color's alpha. For
		/// example, Priority 10 and Blend 128 give an anchor z of 10 and an alpha of 128, whatever
		/// alpha the color held. ForcedUpdate is called after the new status is filled.
		/// </summary>
		public void SetStatus(Status.CommonVisualStatusSet visualStatusSet)
		{
			var newStatus = visualStatusSet.newVisualStatus;
			var oldStatus = visualStatusSet.oldVisualStatus;

			newStatus.Position = Position;
			var a = Anchor;
			a.z = Priority;
			newStatus.Anchor = a;
			newStatus.Shift = Shift;
			var c = Color;
			c.a = (byte)Blend;
			newStatus.Color = c;
			newStatus.IsDisplay = IsDisplay;

			visualStatusSet.ForcedUpdate();
		}

		#region Node読み込み

		/// <summary>
		/// Every key except "array" is applied first and the children are built afterwards, so each
		/// child clone sees all of the parent's values whatever the key order. Children are parsed
		/// with enableArray false, so an "array" key inside a child fails the whole parse. An
		/// "array" value that is not a NodeArray is skipped.
		/// </summary>
		private bool ParseNode(NodeObject nodeObject, bool enableArray = true)
		{
			foreach (var node in nodeObject.Collection)
			{
				var key = node.Key;
				var value = node.Value;

				if(key == strChildArray)
				{
					if (enableArray == false)
					{
						// 配列内部ではエラー
						return false;
					}

					continue;
				}

				if (SetValue(key, value) == false)
				{
					// 値の設定に失敗する場合はエラー
					return false;
				}
			}

			if (nodeObject[strChildArray] is NodeArray childArray)
			{
				// 配列内部の子ノードを設定する
				return ParseChildArray(childArray);
			}

			return true;
		}

		/// <summary>
		/// All or nothing: any element that is not an object, or that fails to parse, returns false
		/// and leaves ChildParams unset. For example, [{"pos":"1 2"},{"disp":true}] gives two
		/// children, each a clone of this set with its own override.
		/// </summary>
		private bool ParseChildArray(NodeArray nodeArray)
		{
			var count = nodeArray.Count;
			var childParams = new UIParam[count];

			for(int i = 0; i < count; i++)
			{
				if(nodeArray[i] is NodeObject nodeObject)
				{
					var param = Clone();
					if (param.ParseNode(nodeObject, false))
					{
						childParams[i] = param;
						continue;
					}
				}

				// どれかで失敗したら失敗
				return false;
			}

			ChildParams = childParams;

			return true;
		}

		/// <summary>
		/// An unknown key returns false, which rejects the whole node.
		/// </summary>
		private bool SetValue(string key, NodeToken node)
		{
			switch (key)
			{
				case strNodeLayer:
					return SetString(ref ParentLayerName, node);

				case strNodeFile:
					return SetString(ref FileName, node);

				case strNodeId:
					return SetIntArray(ref IDs, node);

				case strNodePriority:
					return SetInt(ref Priority, node);

				case strNodeBlend:
					return SetInt(ref Blend, node);

				case strNodeColor:
					return SetColor32(ref Color, node);

				case strNodeDisplay:
					return SetBool(ref IsDisplay, node);

				case strNodePosition:
					return SetVector3(ref Position, node);

				case strNodeAnchor:
					return SetVector3(ref Anchor, node);

				case strNodeShift:
					return SetVector3(ref Shift, node);

				case strNodeSize:
					return SetVector3(ref Size, node);
			}

			return false;
		}


		private bool SetString(ref string param, NodeToken node)
		{
			if(node is NodeStringValue n)
			{
				param = n.StringValue;
				return true;
			}

			return false;
		}

		private bool SetBool(ref bool param, NodeToken node)
		{
			if(node is NodeBoolValue n)
			{
				param = n.BoolValue;
				return true;
			}

			return false;
		}

		private bool SetInt(ref int param, NodeToken node)
		{
			if(node is NodeNumberValue n)
			{
				param = n.IntValue;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Accepts a single number, a range string such as "1-3,7" (giving 1,2,3,7), or an array
		/// that holds only numbers.
		/// </summary>
		private bool SetIntArray(ref int[] param, NodeToken node)
		{
			if (node is NodeNumberValue intNode)
			{
				param = new[] { intNode.IntValue };
				return true;
			}
			else if(node is NodeStringValue stringNode)
			{
				if (ConvertArray(stringNode.StringValue) is List<int> list)
				{
					param = list.ToArray();
					return true;
				}
			}
			else if(node is NodeArray arrayNode)
			{
				var array = new int[arrayNode.Collection.Count];
				int index = 0;
				foreach(var n in arrayNode.Collection)
				{
					if(n is NodeNumberValue numberNode)
					{
						array[index++] = numberNode.IntValue;
					}
					else
					{
						return false;
					}
				}

				param = array;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Reads two or three floats separated by spaces, and a missing z stays 0, e.g. "10 20"
		/// gives (10, 20, 0). float.TryParse here follows the current culture.
		/// </summary>
		private bool SetVector3(ref Vector3 param, NodeToken node)
		{
			if (node is NodeStringValue n)
			{
				var separators = new[] { ' ' };
				var strs = n.StringValue.Split(separators, StringSplitOptions.RemoveEmptyEntries);

				var count = strs.Length;
				if (count < 2 || count > 3)
				{
					return false;
				}

				var values = new float[3];
				for (int i = 0; i < count; i++)
				{
					if (float.TryParse(strs[i], out values[i]) == false)
					{
						return false;
					}
				}

				param = new Vector3(values[0], values[1], values[2]);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Any plain number resets the color to opaque white, whatever the number is. A string or
		/// an array sets only as many channels as it gives, in r, g, b, a order. For example,
		/// "255,0" sets red and green and keeps blue and alpha. Each value is cast to byte.
		/// </summary>
		private bool SetColor32(ref Color32 param, NodeToken node)
		{
			if(node is NodeNumberValue n)
			{
				param = UnityEngine.Color.white;
				return true;
			}
			else if(node is NodeStringValue stringNode)
			{
				var list = ConvertArray(stringNode.StringValue);
				if(list == null)
				{
					return false;
				}

				var intArray = list.ToArray();

				// 配列数が4以上ならalphaも指定されている
				if(intArray.Length >= 1) param.r = (byte)intArray[0];
				if(intArray.Length >= 2) param.g = (byte)intArray[1];
				if(intArray.Length >= 3) param.b = (byte)intArray[2];
				if(intArray.Length >= 4) param.a = (byte)intArray[3];
			}
			else if(node is NodeArray arrayNode)
			{
				var array = new int[arrayNode.Collection.Count];
				int index = 0;
				foreach (var na in arrayNode.Collection)
				{
					if (na is NodeNumberValue intNode)
					{
						array[index++] = intNode.IntValue;
					}
					else
					{
						return false;
					}
				}

				if(array.Length >= 1) param.r = (byte)array[0];
				if(array.Length >= 2) param.g = (byte)array[1];
				if(array.Length >= 3) param.b = (byte)array[2];
				if(array.Length >= 4) param.a = (byte)array[3];
			}
			else
			{
				return false;
			}

			return true;
		}

		#endregion


		#region オブジェクト読み込み

		/// <summary>
		/// Takes the same keys as the node form, but for plain values: numbers may arrive as int or
		/// double and lists as object arrays. Color goes through SetColor, which accepts arrays of
		/// doubles or bytes, or a range string.
		/// </summary>
		public bool SetValue(string key, object obj)
		{
			switch (key)
			{
				case strNodeLayer:
					return SetString(ref ParentLayerName, obj);

				case strNodeFile:
					return SetString(ref FileName, obj);

				case strNodeId:
					return SetIntArray(ref IDs, obj);

				case strNodePriority:
					return SetInt(ref Priority, obj);

				case strNodeBlend:
					return SetInt(ref Blend, obj);

				case strNodeColor:
					return SetColor(ref Color, obj);

				case strNodeDisplay:
					return SetBool(ref IsDisplay, obj);

				case strNodePosition:
					return SetVector3(ref Position, obj);

				case strNodeAnchor:
					return SetVector3(ref Anchor, obj);

				case strNodeShift:
					return SetVector3(ref Shift, obj);

				case strNodeSize:
					return SetVector3(ref Size, obj);
			}

			return false;
		}


		private bool SetString(ref string param, object obj)
		{
			if(obj is string s)
			{
				param = s;
				return true;
			}

			return false;
		}

		private bool SetBool(ref bool param, object obj)
		{
			if(obj is bool b)
			{
				param = b;
				return true;
			}

			return false;
		}

		/// <summary>
		/// A double is truncated toward zero, e.g. 2.9 gives 2.
		/// </summary>
		private bool SetInt(ref int param, object obj)
		{
			if(obj is int i)
			{
				param = i;
				return true;
			}
			else if(obj is double d)
			{
				param = (int)d;
				return true;
			}

			return false;
		}

		/// <summary>
		/// An object array is read as all doubles, truncated to ints, or else as all ints; a mix of
		/// element types fails. A string uses the same range syntax as the node form.
		/// </summary>
		private bool SetIntArray(ref int[] param, object obj)
		{
			if (obj is object[] objects)
			{
				if (TryConvertArray(objects, out double[] doubles))
				{
					param = ConvertArray(doubles);
				}
				else if (TryConvertArray(objects, out param) == false)
				{
					return false;
				}

				return true;
			}
			else if (obj is string s)
			{
				if(ConvertArray(s) is List<int> list)
				{
					param = list.ToArray();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Accepts only object arrays of two or three doubles. A string is rejected here, unlike in
		/// the node form.
		/// </summary>
		private bool SetVector3(ref Vector3 param, object obj)
		{
			if(obj is object[] objs)
			{
				if (this.TryConvertArray(objs, out double[] values) == false)
				{
					return false;
				}

				var count = values.Length;
				if(count < 2 || count > 3)
				{
					return false;
				}

				var floats = new float[3];
				for(int i = 0; i < count; i++)
				{
					floats[i] = (float)values[i];
				}

				param = new Vector3(floats[0], floats[1], floats[2]);

				return true;
			}

			return false;
		}

		private bool SetColor(ref Color32 param, object obj)
		{
			if (obj is object[] doubleObjects)
			{
				if (this.TryConvertArray(doubleObjects, out double[] doubles))
				{
					var intArray = ConvertArray(doubles);
					if(intArray.Length >= 1) param.r = (byte)intArray[0];
					if(intArray.Length >= 2) param.g = (byte)intArray[1];
					if(intArray.Length >= 3) param.b = (byte)intArray[2];
					if(intArray.Length >= 4) param.a = (byte)intArray[3];
				}
				else if (this.TryConvertArray(doubleObjects, out byte[] bytes))
				{
					if(bytes.Length >= 1) param.r = bytes[0];
					if(bytes.Length >= 2) param.g = bytes[1];
					if(bytes.Length >= 3) param.b = bytes[2];
					if(bytes.Length >= 4) param.a = bytes[3];
				}
				else
				{
					return false;
				}

				return true;
			}
			else if(obj is string s)
			{
				if(ConvertArray(s) is List<int> list)
				{
					if(list.Count >= 1) param.r = (byte)list[0];
					if(list.Count >= 2) param.g = (byte)list[1];
					if(list.Count >= 3) param.b = (byte)list[2];
					if(list.Count >= 4) param.a = (byte)list[3];

					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Each element must already be a T, as checked by a type test, with no numeric conversion,
		/// so a boxed int does not pass as a double. Returns false at the first mismatch.
		/// </summary>
		private bool TryConvertArray<T>(object[] objects, out T[] array)
		{
			array = new T[objects.Length];
			var index = 0;
	
			foreach(var obj in objects)
			{
				if(obj is T castObject)
				{
					array[index++] = castObject;
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		private int[] ConvertArray(double[] doubleArray)
		{
			var intArray = new int[doubleArray.Length];
			var index = 0;

			foreach(var d in doubleArray)
			{
				intArray[index++] = (int)d;
			}

			return intArray;
		}
		#endregion


		/// <summary>
		/// Returns null when any comma-separated part fails, so one bad part rejects the whole
		/// string.
		/// </summary>
		private List<int> ConvertArray(string str)
		{
			var list = new List<int>();

			if (GetIntValues(list, str) == false)
			{
				return null;
			}

			return list;
		}

		/// <summary>
		/// Splits on commas, drops empty parts and appends each part's values in order. An empty
		/// string gives an empty list and succeeds.
		/// </summary>
		private bool GetIntValues(List<int> list, string strValue)
		{
			var ranges = strValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (var range in ranges)
			{
				if (GetIntRange(list, range) == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Tries the forms in order. "A:B" means B values starting at A, e.g. "5:3" gives 5,6,7.
		/// "A-B" is an inclusive run in either direction, e.g. "7-5" gives 7,6,5, and it fails if
		/// it is longer than ten values. Anything else must be a single integer. The separator must
		/// come after the first character, so a leading minus as in "-3" parses as one number.
		/// </summary>
		private bool GetIntRange(List<int> list, string str)
		{
			// A:B 型式の場合
			var index = str.LastIndexOf(':');
			if (index > 0)
			{
				return SplitValue(str, index, (start, count) =>
				{
					list.AddRange(Enumerable.Range(start, count));
					return true;
				});
			}


			// A-B 型式の場合
			index = str.LastIndexOf('-');
			if (index > 0)
			{
				return SplitValue(str, index, (start, end) =>
				{
					var dir = Math.Sign((end - start));
					var count = Math.Abs((end - start)) + 1;
					if (count > 10) return false;

					IEnumerable<int> range = dir >= 0 ? Enumerable.Range(start, count) : Enumerable.Range(end, count).Reverse();
					list.AddRange(range);
					return true;
				});
			}

			// ひとつの値
			if (int.TryParse(str, out var value))
			{
				list.Add(value);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Parses the text before and after the separator as integers and passes both to func. The
		/// second value is a count or an end, depending on the caller.
		/// </summary>
		private bool SplitValue(string str, int index, Func<int, int, bool> func)
		{
			if (int.TryParse(str.Substring(0, index), out var start))
			{
				if (int.TryParse(str[(index + 1)..], out var count))
				{
					return func.Invoke(start, count);
				}
			}

			return false;
		}
	}
}
