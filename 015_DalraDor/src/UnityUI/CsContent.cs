using UnityEngine;

namespace DalraDor.UnityUI
{
    /// <summary>
    /// One row of a CsScrollView: a text of a given size that reports clicks to its view.
    /// </summary>
    public class CsContent : MonoBehaviour
    {
        public CsScrollView Parent;

        public string Text
        {
            get => GetComponent<UnityEngine.UI.Text>().text;
            set => GetComponent<UnityEngine.UI.Text>().text = value;
        }

        public Vector2 Size
        {
            get => GetComponent<RectTransform>().sizeDelta;
            set => GetComponent<RectTransform>().sizeDelta = value;
        }

        public void OnButtonClick()
        {
            Parent?.OnButtonClick(this);
        }
    }
}
