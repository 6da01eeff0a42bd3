/*
 * Lets fonts from TextMeshProFontManager be addressed by index and by display name. The
 * constructor copies the key names into an array in enumeration order, and every index lookup goes
 * through that array. The selected font is stored as a display name in ConfigData's
 * Text.selectFont. An unknown name is replaced by the default font's display name both when it is
 * saved and when it is read back.
 */
using DalraDor;
using DalraDor.Config;
using DalraDor.Text;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	public class FontManager
	{
		string[]	fontKeyArray;

		public FontManager()
		{
			TextMeshProFontManager fontManager = SingletonClass<TextMeshProFontManager>.Instance;
			// The array is sized at construction, so fonts added to the manager later are not seen
			// here.
			this.fontKeyArray = new string[ fontManager.FontKeyNames.Count ];

			int no = 0;
			foreach( string name in fontManager.FontKeyNames ) {
				this.fontKeyArray[ no ] = name;
				no++;
			}
		}

		//-----------------------------------
		// アクセサメソッド
		//-----------------------------------
		public int GetCount()
		{
			return this.fontKeyArray.Length;
		}

		public string GetFontName( int no )
		{
			// An index at or past the count returns null, as does a key the manager returns no
			// font set for.
			if( no < this.fontKeyArray.Length ) {
				TextMeshProFontSet fontSet = SingletonClass<TextMeshProFontManager>.Instance[ this.fontKeyArray[ no ] ];
				if( fontSet != null ) {
					return fontSet.DisplayName;
				}
			}
			return null;
		}

		/// <summary>
		/// 表示名からインデックスを得る
		/// </summary>
		public int GetIndexFromFontName( string fontName )
		{
			TextMeshProFontManager fontManager = SingletonClass<TextMeshProFontManager>.Instance;

			for( int i = 0; i < this.fontKeyArray.Length; i++ ) {
				TextMeshProFontSet fontSet = fontManager[ this.fontKeyArray[ i ] ];
				// This is a linear search in which the first font with a matching display name
				// wins; no match gives -1.
				if( fontName == fontSet.DisplayName ) {
					return i;
				}
			}
			return -1;
		}

		//-----------------------------------
		// フォントファイル関連
		//-----------------------------------
		public string GetDefault()
		{
			return SingletonClass<TextMeshProFontManager>.Instance.DefaultFont.DisplayName;
		}

		public string GetFontKeyName( string fontName )
		{
			TextMeshProFontManager fontManager = SingletonClass<TextMeshProFontManager>.Instance;

			for( int i = 0; i < this.fontKeyArray.Length; i++ ) {
				TextMeshProFontSet fontSet = fontManager[ this.fontKeyArray[ i ] ];
				if( fontName == fontSet.DisplayName ) {
					return fontSet.FontKeyName;
				}
			}
			// When no display name matches, the input is returned unchanged, as if it were already
			// a key name.
			return fontName;
		}


		/// <summary>
		/// 指定種別のフォントを適用
		/// </summary>
		public void SetCurrentFont( string fontName )
		{
			// チェック
			if( this.GetIndexFromFontName( fontName ) == -1 ) {
				// An unknown name is saved as the default font's display name, so selectFont
				// normally holds a name that resolves.
				fontName = this.GetDefault();
			}

			// 設定保存
			SingletonClass<ConfigData>.Instance.Text.selectFont = fontName;
		}

		public string GetCurrentFontKey()
		{
			TextMeshProFontManager fontManager = SingletonClass<TextMeshProFontManager>.Instance;

			// チェック
			string fontName = SingletonClass<ConfigData>.Instance.Text.selectFont;
			if( this.GetIndexFromFontName( fontName ) == -1 ) {
				fontName = this.GetDefault();
			}

			// アセット名取得
			string assetName = this.GetFontKeyName( fontName );
			if( assetName == null ) {
				assetName = fontManager.DefaultFont.FontKeyName;
			}

			return assetName;
		}
	}
}
