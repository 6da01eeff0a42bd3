/*
 * Shows a number of bank buttons that depends on the selected target and passes the pressed
 * button's InputID to VisualStatusView as the bank. Start links the buttons back to this object
 * and applies the starting limit of 6.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.UnityUI
{
    public class SelectBank : MonoBehaviour, IParentButton
    {
        public SelectButton[]           Buttons;
        public VisualStatusView         VisualStatusView;

        // Start is called before the first frame update
        void Start()
        {
            foreach (var field in Buttons)
                field?.SetParent(this);

            SetLimit();
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void SetLimit()
        {
            // The first bankLimit buttons are shown and the rest hidden: a limit of 3 with eight
            // buttons shows slots 0 to 2. The loop stops at the first null slot, leaving later
            // buttons as they are.
            for (int i = 0; i < Buttons.Length; i++)
            {
                SelectButton button = Buttons[i];
                if (button == null)
                    break;

                if (i < bankLimit)
                    button.gameObject.SetActive(true);
                else
                    button.gameObject.SetActive(false);
            }
        }

        public void OnButtonDown(SelectButton obj)
        {
            int id = (int)obj.InputID;
            VisualStatusView?.SetBank(id);
        }


        private int     bankLimit = 6;
        public void SetTarget(int id)
        {
            int limit = 0;

            // Targets 0 to 3 allow 6 banks, 4 allows 32, 5 allows 3 and 6 allows 8; any other id
            // gives 0, which hides every button.
            switch (id)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    limit = 6;
                    break;
                case 4:
                    limit = 32;
                    break;
                case 5:
                    limit = 3;
                    break;
                case 6:
                    limit = 8;
                    break;
            }
            // The buttons are only refreshed when the limit actually changes.
            if (bankLimit != limit)
            {
                bankLimit = limit;
                SetLimit();
            }
        }
    }
}
