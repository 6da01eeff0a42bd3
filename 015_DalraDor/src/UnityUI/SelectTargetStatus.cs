using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.UnityUI
{
    public class SelectTargetStatus : MonoBehaviour, IParentButton
    {
        public SelectButton[]           Buttons;
        public VisualStatusView         VisualStatusView;
        public SelectBank               SelectBank;

        // Start is called before the first frame update
        void Start()
        {
            foreach (var field in Buttons)
                field?.SetParent(this);
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// The view and the bank selector both get the same id, so the bank buttons match the
        /// chosen target.
        /// </summary>
        public void OnButtonDown(SelectButton obj)
        {
            int id = (int)obj.InputID;
            VisualStatusView?.SetTarget(id);
            SelectBank?.SetTarget(id);
        }
    }
}
