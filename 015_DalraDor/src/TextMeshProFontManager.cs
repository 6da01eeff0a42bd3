/*
 * Singleton registry that groups TextMeshProFont objects into TextMeshProFontSet entries by
 * FontKeyName. It also tracks one default regular font and one default ruby font. Add creates the
 * set for a new key and adds the font to it. It then makes the font the default of its kind when
 * none is set yet or the font's Priority is lower than the current default's. Lookups by key,
 * through the indexer or GetFontSetByFontKeyName, return null for an unknown key.
 */
using System.Collections.Generic;
using DalraDor.Text;


namespace DalraDor
{

    public class TextMeshProFontManager : SingletonClass<TextMeshProFontManager>
    {
        private TextMeshProFont defaultFont;
        private TextMeshProFont defaultRubiFont;

        public TextMeshProFontSet this[string fontKeyName]
        {
            get
            {
                return this.GetFontSetByFontKeyName(fontKeyName);
            }
        }

        public ICollection<string> FontKeyNames
        {
            get
            {
                // Returns the dictionary's live key collection, which grows as Add registers new
                // keys.
                return this.fontSets.Keys;
            }
        }

        public TextMeshProFont DefaultFont
        {
            get
            {
                return this.defaultFont;
            }
        }

        public TextMeshProFont DefaultRubiFont
        {
            get
            {
                return this.defaultRubiFont;
            }
        }
        
        /// <summary>
        /// 指定のfontKeyNameに対応したフォントセットを取得します。
        /// </summary>
        /// <param name="fontKeyName">取得したいフォントセット</param>
        /// <returns>対応するフォントセットを返します。対応するフォントセットが無い場合は nullを返します。</returns>
        public TextMeshProFontSet GetFontSetByFontKeyName(string fontKeyName)
        {
            if (this.fontSets.TryGetValue(fontKeyName, out var fontSet))
            {
                return fontSet;
            }
            
            return null;
        }

        protected override void _Initialize()
        {
        }

        internal void Add(TextMeshProFont font)
        {
            // fontKeyNameをもとにフォントセット管理クラスのインスタンスを取得
            var fontKeyName = font.FontKeyName;
            if (!this.fontSets.TryGetValue(fontKeyName, out var fontSet))
            {
                // fontSetがない場合は新規作成
                fontSet = new TextMeshProFontSet();

                this.fontSets[fontKeyName] = fontSet;
            }
            
            // フォントを登録
            fontSet.Add(font);

            if (font.IsRubi)
            {
                // ルビフォント
                if (this.defaultRubiFont == null || this.defaultRubiFont.Priority > font.Priority)
                {
                    this.defaultRubiFont = font;
                }
            }
            else
            {
                // デフォルトフォントを更新
                if (this.defaultFont == null || this.defaultFont.Priority > font.Priority)
                {
                    this.defaultFont = font;
                }
            }
        }

        /// <summary>
        /// Field initializers run before the constructor, so this dictionary exists before any Add
        /// or lookup.
        /// </summary>
        private Dictionary<string, TextMeshProFontSet> fontSets = new Dictionary<string, TextMeshProFontSet>();
    }

}
