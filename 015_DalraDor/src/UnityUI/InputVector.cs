/*
 * Combines three InputNumber children into the x, y and z of a Vector3 and reports edits to a
 * parent. In percent mode the fields show the value times 100 and edits are divided back: after
 * SetValue(0.5, 0, 0), the x field shows 50, and typing 75 there sends x = 0.75 to the parent.
 * Children are linked back to this object in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.UnityUI
{
    public class InputVector : MonoBehaviour, IParentInputNumber
    {
        public int              InputID;
        public InputNumber[]    children;

        private IParentInputVector  Parent;
        private Vector3             Value = Vector3.zero;
        private bool                IsPercent;

        public bool isFocused {
            get {
                // Null entries are skipped; any single focused child makes the whole vector count
                // as focused.
                foreach (var @field in children)
                {
                    if (@field?.isFocused ?? false)
                        return true;
                }
                return false;
            }
        }


        void Awake()
        {
            foreach (var field in children)
                field.SetParent(this);
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }


        public void SetParent(IParentInputVector parent)
        {
            Parent = parent;
        }

        public void SetPercent(bool isPercent)
        {
            IsPercent = isPercent;
        }

        public void SetValue(Vector3 value)
        {
            if (IsPercent)
                Value = value * 100;
            else
                Value = value;

            // Array slots 0 to 2 are written here while edits are routed by each child's InputID,
            // so slot index and InputID must agree; the array needs at least three entries.
            children[0].SetValue(Value.x);
            children[1].SetValue(Value.y);
            children[2].SetValue(Value.z);
        }

        public void OnValueChanged(InputNumber obj, float value)
        {
            // An InputID outside 0 to 2 leaves Value unchanged but the parent is still notified.
            switch (obj.InputID) {
                        case 0:
                            Value.x = value;
                            break;
                        case 1:
                            Value.y = value;
                            break;
                        case 2:
                            Value.z = value;
                            break;
            }
            if (IsPercent)
                Parent?.OnValueChanged(this, Value / 100);
            else
                Parent?.OnValueChanged(this, Value);
        }
    }
}
