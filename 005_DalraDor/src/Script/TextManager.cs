/*
 * Maps tag names to TextCache instances. Tags are compared with the dictionary's default,
 * case-sensitive string comparison.
 */
using System.Collections.Generic;

namespace DalraDor.Script
{
    public class TextManager : SingletonClass<TextManager>
    {
        private Dictionary<string, TextCache> Caches = new Dictionary<string, TextCache>();


        /// <summary>
        /// Unknown tags return null here, while GetCache creates a cache for them.
        /// </summary>
        public TextCache this[string tagName]
        {
            get
            {
                TextCache C;
                return Caches.TryGetValue(tagName, out C) ? C : null;
            }
        }

        public void Clear()
        {
            Caches.Clear();
        }

        /// <summary>
        /// A tag that already exists keeps its cache and the files cached in it.
        /// </summary>
        public void AddTag(string tagName)
        {
            TextCache C;
            if (Caches.TryGetValue(tagName, out C))
                return;

            C = new TextCache(tagName);
            Caches[tagName] = C;
        }

        public TextCache GetCache(string tagName)
        {
            TextCache C;
            if (Caches.TryGetValue(tagName, out C))
                return C;

            C = new TextCache(tagName);
            Caches[tagName] = C;

            return C;
        }
    }
}
