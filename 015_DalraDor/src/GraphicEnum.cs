/*
 * Defines the graphic plane kinds and extension methods that give each one a short name, a
 * category test and a creation limit. The limit table is static and mutable, so UpdateMaxCount
 * changes it for the whole process.
 */
using System.Collections.Generic;

namespace DalraDor
{
	public enum GraphicType
	{
		None = -1,	// 存在しないプレーン用

		Bg = 0,	// 背景 背景登録最大一枚
		Cg,		// CG CG登録最大一枚
		Eg,             // 背景 各分岐用背景登録最大一枚
        Fg,		// 前景 最大6枚
		Fw,		// 表情用プレーン CG登録用
		Pl,		// プレーンイメージ
		Md,		// モーション用プレーン
		Mpl,	// モーション用プレーン
        Fmpl,	//フェイスモーション用プレーン
		Epl,	// エフェクト用プレーン
		Cam,    // カメラ用プレーン
	}

	public static class GraphicTypeExtend
	{
		// グラフィックタイムの名前にのばすもの
		private static Dictionary< GraphicType, string > nameString = new Dictionary<GraphicType, string>()
			{
				{ GraphicType.Bg, "bg" },
				{ GraphicType.Cg, "cg" },
				{ GraphicType.Eg, "eg" },
				{ GraphicType.Fg, "fg" },
				{ GraphicType.Fw, "fw" },
				{ GraphicType.Pl, "pl" },
				{ GraphicType.Md, "md" },
				{ GraphicType.Mpl, "mpl" },
				{ GraphicType.Fmpl, "fmpl" },
				{ GraphicType.Epl, "epl" },
				{ GraphicType.Cam, "cam" },
			};
		
		public static string NameString(this GraphicType type)
		{
			// Throws KeyNotFoundException for None, which has no name entry.
			return nameString[type];
		}

		public static bool IsGraphic(this GraphicType type)
		{
			// Tested by numeric range, so this covers Bg, Cg, Eg, Fg and Fw. A new member placed
			// between Bg and Fw would be included too.
			return type >= GraphicType.Bg && type <= GraphicType.Fw;
		}

		public static bool IsFace( this GraphicType type)
		{
			return type == GraphicType.Fw;
		}

		public static bool IsCamera(this GraphicType type)
		{
			return type == GraphicType.Cam;
		}

		public static bool IsPlane(this GraphicType type)
		{
			return type == GraphicType.Pl;
		}

		public static bool IsEfkPlane(this GraphicType type)
		{
			return type == GraphicType.Epl;
		}


		public static bool IsEmotePlane(this GraphicType type)
		{
			return type == GraphicType.Mpl || type == GraphicType.Fmpl;
		}

		private const int MaxGraphicCount = 6;

		// グラフィックタイプの作成最大数
		private static Dictionary<GraphicType, int> maxCount = new Dictionary<GraphicType, int>()
		{
			{ GraphicType.Bg, MaxGraphicCount },
			{ GraphicType.Cg, MaxGraphicCount },
			{ GraphicType.Eg, MaxGraphicCount },
			{ GraphicType.Fg, MaxGraphicCount },
			{ GraphicType.Fw, MaxGraphicCount },
			{ GraphicType.Pl, 32 },
			{ GraphicType.Md, MaxGraphicCount },
			{ GraphicType.Mpl, 8 },
			{ GraphicType.Fmpl, 3 },
			{ GraphicType.Epl, 4 },
			{ GraphicType.Cam, 3 },

		};

		// グラフィックタイプの作成最大数を返す
		public static int MaxCount(this GraphicType type)
		{
			// Types missing from the table, such as None, fall back to 6.
			if (maxCount.ContainsKey(type))
			{
				return maxCount[type];
			}
			return MaxGraphicCount;
		}

		// グラフィックタイプの作成最大数を上書きする(ゲーム固有の機能)
		public static void UpdateMaxCount(this GraphicType type, int count)
		{
			// Only types already in the table can be changed, so None cannot be given a limit.
			if (maxCount.ContainsKey(type))
			{
				maxCount[type] = count;
			}
		}
	}
}
