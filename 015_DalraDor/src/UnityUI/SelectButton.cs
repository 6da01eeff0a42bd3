using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.UnityUI
{
    /// <summary>
    /// Relays a UI press to its parent together with its own InputID.
    /// </summary>
    public class SelectButton : MonoBehaviour
    {
        public int                 InputID;

        private IParentButton      Parent;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Until a parent is set, presses are ignored.
        /// </summary>
        public void SetParent(IParentButton parent)
        {
            Parent = parent;
        }

        public void OnButtonDown()
        {
            Parent?.OnButtonDown(this);
        }
    }
}
