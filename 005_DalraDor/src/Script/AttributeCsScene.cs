/*
 * Block attribute recording the source file a scene block came from; IsMacro is true when no file
 * name is known or the name starts with the '&' mark, and false for any other name.
 */
namespace DalraDor.Script {
    public class AttributeCsScene : FlowBlockAttribute {
        /// <summary>
        /// ソース元ファイル名
        /// </summary>
        public string SourceFileName;

        /// <summary>
        /// マクロかどうか
        /// </summary>
        /// <value></value>
        public bool IsMacro {
            get {
                if (string.IsNullOrEmpty(SourceFileName)) {
                    return true;
                }
                // ファイルの保存時に識別情報として特定ファイル名を抽出するためのマーク文字
                if (SourceFileName[0] == '&') {
                    return true;
                }
                return false;
            }
        }

        public AttributeCsScene (string source) {
            SourceFileName = source;
        }
    }
}
