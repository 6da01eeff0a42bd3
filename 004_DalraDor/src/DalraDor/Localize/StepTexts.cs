/*
 * Holds one step: an optional name line, the step's text lines, and extra values whose list is
 * created on first use.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Localize
{
    public class StepTexts
    {
        public List<string> Texts { get; private set; } = new List<string>();

        // 名前指定なしもあり得るのでフィールド
        public string NameText;

        // 分岐時に使用される
        public string SceneName;

        // 独自拡張用の追加データ
        public List<object> ExtraValues = null;

        public StepTexts() { }

        public bool ExistsName { get => !string.IsNullOrEmpty(NameText); }

        public void SetName(string name) { NameText = name; }
        public void AddText(string text) { Texts.Add(text); }
        public int TextCount { get => Texts.Count; }

        /// <summary>
        /// Appends the "\@" marker to the last text line. An empty list is left alone, and so is a
        /// line whose first "\@" sits at its very end, such as "abc\@" (index 3, length 5).
        /// </summary>
        public void AddContinue()
        {
            var count = Texts.Count - 1;
            if (count < 0) return;

            var text = Texts[count];
            var findIndex = text.IndexOf(@"\@");
            if (findIndex >= 0)
            {
                if (findIndex == text.Length - 2) return;
            }
            Texts[count] += @"\@";
        }

        public void AddExtraValue(object value)
        {
            if (ExtraValues == null) ExtraValues = new List<object>();
            ExtraValues.Add(value);
        }
    }
}
