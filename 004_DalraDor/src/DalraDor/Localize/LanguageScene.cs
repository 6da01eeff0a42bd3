/*
 * Holds the steps of one scene in one language as an ordered list of StepTexts, which is
 * enumerated in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalraDor.Localize
{
    public class LanguageScene : IEnumerable<StepTexts>
    {
        public string SceneName { get; private set; } = "";
        public LanguageType Language { get; set; } = LanguageType.Default;
        public List<StepTexts> Texts { get; private set; } = new List<StepTexts>();

        public int TextsCount { get => Texts.Count; }
        /// <summary>
        /// Returns null instead of throwing when the index is outside 0 to TextsCount - 1.
        /// </summary>
        public StepTexts this[int index]
        {
            get
            {
                if (index >= 0 && index < Texts.Count) return Texts[index];
                return null;
            }
        }

        public LanguageScene() { }

        public LanguageScene( LanguageType language ) { Language = language; }

        public void SetName(string sceneName)
        {
            SceneName = NormalizeName(sceneName);
        }

        /// <summary>
        /// Null and empty input both give "", and any other name is uppercased, so "opening"
        /// becomes "OPENING".
        /// </summary>
        public string NormalizeName(string sceneName)
        {
            return string.IsNullOrEmpty(sceneName) ? "" : sceneName.ToUpper();
        }

        public void Clear()
        {
            Texts.Clear();
        }

        public void AddText(StepTexts texts)
        {
            Texts.Add(texts);
        }

        public IEnumerator<StepTexts> GetEnumerator()
        {
            return Texts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Texts.GetEnumerator();
        }
    }
}
