/*
 * Connects a Unity InputField on the same GameObject to a parent object that receives whole-number
 * values when editing ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DalraDor.UnityUI
{
    public class InputNumber : MonoBehaviour
    {
        public int InputID = 0;

        public bool isFocused
        {
            get => inputField?.isFocused ?? false;
        }

        private IParentInputNumber Parent;

        private InputField inputField;

        private float Value;


        void Awake()
        {
            // Requires an InputField on this GameObject; the end-edit listener added here is the
            // only path that reports values to Parent.
            this.inputField = this.gameObject.GetComponent<InputField>();
            inputField.onEndEdit.AddListener(OnEndEdit);
        }



        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void SetParent(IParentInputNumber parent)
        {
            this.Parent = parent;
        }

        public void SetValue(float value)
        {
            this.Value = value;
            // Shows the value floored to an integer: 3.7 shows "3" and -0.5 shows "-1".
            this.inputField.text = Mathf.FloorToInt(value).ToString();
        }

        public void OnValueChanged(string str)
        {
            str = inputField.text;
            int value;
            int.TryParse(str, out value);
        }

        public void OnEndEdit(string str)
        {
            // Reads the field's current text instead of the argument. Text that does not parse as
            // an int, such as "1.5" or an empty field, is not reported, and nothing is reported
            // before SetParent.
            str = inputField.text;
            int value;
            if (int.TryParse(str, out value))
            {
                Parent?.OnValueChanged(this, value);
            }
        }
    }
}
