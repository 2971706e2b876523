// Stands in for UnityEngine.UI.InputField: a text value whose change fires onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text {
            get { return m_Text; }
            // Apart from null, the value is stored as given; Unity's setter also applies
            // characterLimit and the line type.
            set { SetText(value, true); }
        }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_Text == value) {
                return;
            }
            m_Text = value;
            if (sendCallback) {
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}
