/*
 * Shows only the part of incoming text that follows its last full-width '＠', then passes the
 * result to the normal NovelLayer text path.
 */
using DalraDor.Localize;

namespace DalraDor
{
    /// <summary>
    /// 名前専用のNovelLayer
    /// </summary>
    public class NovelNameLayer : NovelLayer
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NovelNameLayer() : base() { }

        /// <summary>
        /// テキストを設定
        /// </summary>
        public override void SetText(string text)
        {
            base.SetText(ConvertNameText(text));
        }
        /// <summary>
        /// 表示したいテキストを切り抜く
        /// </summary>
        private string ConvertNameText(string text)
        {
            //＠による制御文字を検知
            int index = text.LastIndexOf('＠');
            //存在しないならリターン
            if (index < 0)
            {
                return text;
            }

            //インデックス移動
            index += 1;
            //文字を切り抜く
            if (index < text.Length)
            {
                // Example: "A＠B＠Name" keeps "Name". Text ending in '＠' becomes empty, and text
                // with no '＠' passes through unchanged.
                text = text.Substring(index);
            }
            //文字がない
            else
            {
                text = "";
            }

            return text;
        }

    }
}
