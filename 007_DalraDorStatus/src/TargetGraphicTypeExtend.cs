/*
 * Names graphic target categories and builds key strings such as "cg03" from a category and an
 * index. TargetGraphic fixes both in its constructor and gets its names through the extension
 * methods.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Status
{
	public enum TargetGraphicType : int
	{
		bg,					//背景
		cg,					//キャラ
		fg,					//前景
		eg,					//エフェクト
		pl,					//プレーン
		unknown,
	}

	public class TargetGraphic
	{
		public string TypeName { get { return TargetGraphicTypeExtend.GetTypeName(Type); } }
		public string KeyName { get { return TargetGraphicTypeExtend.GetKeyName(Type, Index); } }
		public TargetGraphicType Type { get; private set; } = TargetGraphicType.unknown;
		public int Index { get; private set; } = 0;

		public TargetGraphic(TargetGraphicType type, int index)
		{
			this.Type = type;
			this.Index = index;
		}
	}

	public static class TargetGraphicTypeExtend
	{
		private static Dictionary<TargetGraphicType, string> TypeName = new Dictionary<TargetGraphicType, string>
		{
			{TargetGraphicType.bg,		"bg"},
			{TargetGraphicType.cg,		"cg"},
			{TargetGraphicType.eg,		"eg"},
			{TargetGraphicType.fg,		"fg"},
			{TargetGraphicType.pl,		"pl"},
			{TargetGraphicType.unknown,	"unknown"},
		};

		public static string GetTypeName(this TargetGraphicType type)
		{
			string str;
			// Returns null for values not in the table, such as an int cast outside the enum.
			return TypeName.TryGetValue(type, out str) ? str : null;
		}

		public static string GetKeyName(this TargetGraphicType type, int index)
		{
			switch(type)
			{
				// "00" pads to at least two digits: 3 gives "bg03", 12 gives "bg12" and 123 gives
				// "bg123".
				case TargetGraphicType.bg: return "bg" + index.ToString("00");
				case TargetGraphicType.cg: return "cg" + index.ToString("00");
				case TargetGraphicType.eg: return "eg" + index.ToString("00");
				case TargetGraphicType.fg: return "fg" + index.ToString("00");
				case TargetGraphicType.pl: return "pl" + index.ToString("00");
			}
			// unknown and undefined values fall through to null.
			return null;
		}
	}
}
