using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.UnityUI
{
    /// <summary>
    /// Vertical list of CsContent rows with a cursor. Rows are stacked downwards from the top of
    /// ContentRoot; the cursor position is measured in units from the top of the first row, and
    /// the selected row is the one under it.
    /// </summary>
    public abstract class CsScrollView : MonoBehaviour
    {
        /// <summary>
        /// Parent of the rows; a "Content" child is made when none is set.
        /// </summary>
        public RectTransform ContentRoot;

        /// <summary>
        /// Text colour of the selected row; the others are white.
        /// </summary>
        public Color SelectedColor = new Color(1, 1, 0, 1);

        public List<CsContent> Contents { get; private set; } = new List<CsContent>();

        public int SelectedIndex { get; private set; }

        private float cursorPosition;

        protected virtual void Start()
        {
            GetContentRoot();
        }

        /// <summary>
        /// Colours the selected row and scrolls the rows so that it is in view.
        /// </summary>
        protected virtual void Update()
        {
            if (Contents.Count == 0)
            {
                return;
            }

            for (int i = 0; i < Contents.Count; i++)
            {
                Contents[i].GetComponent<UnityEngine.UI.Text>().color = i == SelectedIndex ? SelectedColor : Color.white;
            }

            var row = Contents[SelectedIndex];
            var top = -row.transform.localPosition.y;
            var viewHeight = GetComponent<RectTransform>()?.rect.height ?? 0;
            var root = GetContentRoot();
            var scroll = Mathf.Min(Mathf.Max(root.localPosition.y, top + row.Size.y - viewHeight), top);
            root.localPosition = new Vector3(root.localPosition.x, scroll, 0);
        }

        private RectTransform GetContentRoot()
        {
            if (ContentRoot == null)
            {
                ContentRoot = new GameObject("Content").AddComponent<RectTransform>();
                ContentRoot.SetParent(transform, false);
            }
            return ContentRoot;
        }

        /// <summary>
        /// Makes a row under ContentRoot; the caller adds it to Contents.
        /// </summary>
        public CsContent CreateContent()
        {
            var row = new GameObject("Content" + Contents.Count);
            row.AddComponent<RectTransform>().SetParent(GetContentRoot(), false);
            row.AddComponent<UnityEngine.UI.Text>();
            var content = row.AddComponent<CsContent>();
            content.Parent = this;
            return content;
        }

        public void ClearContents()
        {
            foreach (var content in Contents)
            {
                Destroy(content.gameObject);
            }
            Contents.Clear();
            SelectedIndex = 0;
            cursorPosition = 0;
        }

        /// <summary>
        /// Stacks the rows downwards in list order.
        /// </summary>
        public void Layout()
        {
            float y = 0;
            foreach (var content in Contents)
            {
                content.transform.localPosition = new Vector3(0, -y, 0);
                y += content.Size.y;
            }
            var root = GetContentRoot();
            root.sizeDelta = new Vector2(root.sizeDelta.x, y);
        }

        /// <summary>
        /// Selects a row, clamped to the list, with the cursor at its top.
        /// </summary>
        public void SetCursor(int index)
        {
            SelectedIndex = Mathf.Clamp(index, 0, Mathf.Max(Contents.Count - 1, 0));
            cursorPosition = Contents.Count == 0 ? 0 : -Contents[SelectedIndex].transform.localPosition.y;
        }

        /// <summary>
        /// Moves the cursor by a distance (positive is down) and selects the row under it.
        /// </summary>
        public void AddCursorPosition(float delta)
        {
            if (delta == 0 || Contents.Count == 0)
            {
                return;
            }

            var last = Contents[Contents.Count - 1];
            cursorPosition = Mathf.Clamp(cursorPosition + delta, 0, -last.transform.localPosition.y);
            SelectedIndex = Contents.Count - 1;
            while (SelectedIndex > 0 && -Contents[SelectedIndex].transform.localPosition.y > cursorPosition)
            {
                SelectedIndex--;
            }
        }

        /// <summary>
        /// Called by a row when it is clicked.
        /// </summary>
        public abstract void OnButtonClick(CsContent sender);
    }
}
