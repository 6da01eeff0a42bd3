/*
 * Parses backslash-prefixed option strings into a bit-flag set of flip, rotate and channel-mask
 * attributes, and converts that set to and from an int. The Set overloads clear first and then OR
 * in one flag for each recognised option, and the constructors reuse these paths.
 */
using System;
namespace DalraDor
{
	public class ImageFlipAttribute : AtxFileInfo.ImageFlipAttribute
	{
		//反転属性や回転属性を持ったアップデートがでたときにこちらで定義する
		[Flags]
		public enum AttributeType
		{
			None		= 0x00,
			FlipLR		= 0x01,
			FlipUD		= 0x02,
			/// <summary>
			/// Rotate270 is 0x30, the OR of Rotate90 and Rotate180, so HasAttribute(Rotate90) is
			/// also true when Rotate270 is set.
			/// </summary>
			Rotate90	= 0x10,
			Rotate180	= 0x20,
			Rotate270	= 0x30,
			MaskR       = 0x100,
			MaskG       = 0x200,
			MaskB       = 0x400,
			MaskA = 0x800,
			// Names the image objects use for the same bits
			VerticalFlip = FlipLR, HorizontalFlip = FlipUD, Rot90 = Rotate90, Rot180 = Rotate180, Rot270 = Rotate270,
			Mask = MaskR, Mask1 = MaskG, Mask2 = MaskB, Mask3 = MaskA,
			FlipX = FlipLR, FlipY = FlipUD, RotateCW90 = Rotate90, RotateCCW90 = Rotate270,
		}

		const string optionFlipLR = @"\lr";
		const string optionFlipUD = @"\ud";
		const string optionRotate90 = @"\r90";
		const string optionRotate180 = @"\r180";
		const string optionRotate270 = @"\r270";
		const string optionMaskR = @"\mr";
		const string optionMaskG = @"\mg";
		const string optionMaskB = @"\mb";
		const string optionMaskA = @"\ma";

		public AttributeType Attribute { get; private set; }

		public ImageFlipAttribute()
		{
			this.Clear();
		}

		public ImageFlipAttribute(params AttributeType[] types)
		{
			this.Clear();

			// ORs in each value; an empty array leaves None.
			foreach(AttributeType att in types)
				this.Attribute |= att;
		}

		public ImageFlipAttribute(params string[] types)
		{
			// The bool result of Set is discarded, so unknown options are skipped without notice.
			this.Set(types);
		}

		public void Clear()
		{
			this.Attribute = AttributeType.None;
		}

		public bool Set(string str)
		{
			this.Clear();
			return SetAttribute(str);
		}

		public bool Set(string[] param)
		{
			this.Clear();
			// A null array counts as success with no attributes.
			if(param == null) return true;

			bool ret = true;
			//属性をbit演算で結合
			foreach(string p in param)
			{
				// Keeps going after a failure: {"\lr", "\x"} sets FlipLR and returns false.
				ret &= SetAttribute(p);
			}

			return ret;
		}

		private bool SetAttribute(string str)
		{
			// Matching is exact and case-sensitive, so "\LR" or "lr" fails.
			if(string.IsNullOrEmpty(str) == true ||
				str[0] != '\\')
				return false;

			switch(str)
			{
				case optionFlipLR:
					Attribute |= AttributeType.FlipLR;break;
				case optionFlipUD:
					Attribute |= AttributeType.FlipUD;break;
				case optionRotate90:
					Attribute |= AttributeType.Rotate90;break;
				case optionRotate180:
					Attribute |= AttributeType.Rotate180;break;
				case optionRotate270:
					Attribute |= AttributeType.Rotate270;break;
				case optionMaskR:
					Attribute |= AttributeType.MaskR; break;
				case optionMaskG:
					Attribute |= AttributeType.MaskG; break;
				case optionMaskB:
					Attribute |= AttributeType.MaskB; break;
				case optionMaskA:
					Attribute |= AttributeType.MaskA; break;
				default:
					// A failed option leaves flags from earlier options in place.
					return false;
			}

			return true;
		}

		public bool HasAttribute(AttributeType attribute)
		{
			// True if any bit is shared, so HasAttribute(None) is always false and a combined mask
			// matches on either of its bits.
			return (this.Attribute & attribute) != 0;
		}

		public int Export()
		{
			return (int)Attribute;
		}

		public void Import(int expdata)
		{
			// No validation: any int, including unknown bits, is stored as it is.
			Attribute = (AttributeType)expdata;
		}
	}

}
