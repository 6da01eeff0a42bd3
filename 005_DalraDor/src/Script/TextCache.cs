/*
 * Caches loaded text files for one tag, keyed by lower-cased file name, so names that differ only
 * in case share one TextFile. Texts are fetched through the TextLoader set with SetLoader.
 */
using System.Collections.Generic;

namespace DalraDor.Script
{
    public class TextCache
    {
        private string tagName;
        private TextLoader textLoader;

        public string Tag
        {
            get { return tagName; }
        }

        private Dictionary<string, TextFile> CacheTexts = new Dictionary<string, TextFile>();

        public TextCache(string tag)
        {
            tagName = tag;
        }

        public void Clear()
        {
            CacheTexts.Clear();
        }

        public void SetLoader(TextLoader loader)
        {
            textLoader = loader;
        }

        /// <summary>
        /// Without a loader this returns null even for names already in the cache. A failed load is
        /// not cached, so it is tried again on the next call. The TextFile keeps the name as the
        /// caller spelled it.
        /// </summary>
        public TextFile Load(string fileName)
        {
            if (textLoader == null)
                return null;

            var LowerFileName = fileName.ToLower();

            TextFile TF;
            if (CacheTexts.TryGetValue(LowerFileName, out TF))
                return TF;

            string Text = textLoader.Load(tagName, fileName);
            if (Text == null)
                return null;

            TF = new TextFile(fileName, Text);
            CacheTexts[LowerFileName] = TF;
            return TF;
        }
    }
}
