/*
 * Pools TextMeshProText objects in a used list and a free list. AllocText reuses and reactivates
 * the most recently freed text, or creates a new one when the free list is empty. ReleaseText
 * deactivates a text and moves it to the free list if it came from the used list. Dispose disposes
 * every text in both lists and empties them.
 */
using System.Collections.Generic;
using DalraDor.Text;


namespace DalraDor
{

    public class TextMeshProTextManager
    {
        private int TextCount = 0;
        
        private LinkedList<TextMeshProText> UsedTexts = new LinkedList<TextMeshProText>();
        private LinkedList<TextMeshProText> FreeTexts = new LinkedList<TextMeshProText>();

        public TextMeshProText AllocText()
        {
            TextMeshProText text = null;
            if (FreeTexts.Count > 0)
            {
                text = FreeTexts.First.Value;
                FreeTexts.RemoveFirst();
                text.SetActive(true);
            }
            else
            {
                text = new TextMeshProText();
                // Counts creations only; reused texts do not add to it.
                TextCount++;
            }
            this.UsedTexts.AddFirst(text);
            return text;
        }

        public bool ReleaseText(TextMeshProText text)
        {
            // The text is deactivated even when it is not in UsedTexts and false is returned.
            text.SetActive(false);
            var node = UsedTexts.Find(text);
            if (node == null)
            {
                return false;
            }
            UsedTexts.Remove(node);
            FreeTexts.AddFirst(text);
            return true;
        }

        public void FreeText(TextMeshProText text)
        {
            text.Dispose();
            // UsedTexts.Clear() を行っているので、ここでは何も動かない。
        }

        public void Dispose()
        {
            foreach (var t in UsedTexts)
            {
                FreeText(t);
            }
            UsedTexts.Clear();
            
            foreach (var t in FreeTexts)
            {
                FreeText(t);
            }
            FreeTexts.Clear();
        }

    }

}
