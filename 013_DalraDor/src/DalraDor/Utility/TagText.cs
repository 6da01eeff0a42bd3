/*
 * Holds the parsed form of a single tag (its name, attributes, inner text and open/close flags)
 * and inherits error collection from ErrorMessage. The setters are internal, so code outside the
 * assembly reads results through the public getters and the read-only Attributes view. The
 * constructor leaves attributes null, so Attributes returns null until Clear has run.
 */
using System.Collections.Generic;

namespace DalraDor.Utility
{
    public class TagText : ErrorMessage
    {
        /// <summary>
        /// タグの属性
        /// </summary>
        internal Dictionary<string, string> attributes;

        /// <summary>
        /// タグ内の文章
        /// </summary>
        public string Text { get; internal set; }

        /// <summary>
        /// タグの名前
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// タグの属性
        /// </summary>
        public IReadOnlyDictionary<string, string> Attributes
        {
            get
            {
                // Exposes the internal dictionary itself as a read-only view, so changes made
                // inside the assembly show through it.
                return attributes;
            }
        }

        /// <summary>
        /// タグの解析に成功しているか
        /// </summary>
        public bool IsOK { get; internal set; }

        /// <summary>
        /// 開いているタグかどうか(<タグ名>)
        /// </summary>
        public bool IsOpen { get; internal set; }

        /// <summary>
        /// 閉じたタグかどうか(</タグ名>)
        /// </summary>
        public bool IsClose { get; internal set; }

        public TagText()
        {
        }

        /// <summary>
        /// 情報をクリア
        /// </summary>
        public void Clear()
        {
            IsOK = false;
            IsOpen = false;
            IsClose = false;
            Text = null;
            Name = null;
            // Clear assigns a new dictionary instead of emptying the old one, so an Attributes
            // view taken earlier keeps its old contents.
            attributes = new Dictionary<string, string>();
            ClearError();
        }
    }
}
