// Stands in for UnityEngine.UI.Selectable, Button, Toggle and Slider: clicks and values fire their UnityEvents.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        /// <summary>
        /// Only stored here; in Unity, turning it off also updates the transition visuals and
        /// clears the selection if this element is selected.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        protected override void Awake()
        {
            if (m_TargetGraphic == null) {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        /// <summary>interactable, and not switched off by a CanvasGroup above (up to one with ignoreParentGroups).</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent) {
                foreach (var group in t.GetComponents<CanvasGroup>()) {
                    if (!group.enabled) {
                        continue;
                    }
                    if (!group.interactable) {
                        return false;
                    }
                    if (group.ignoreParentGroups) {
                        return true;
                    }
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        /// <summary>Setting a different value fires onValueChanged.</summary>
        public bool isOn {
            get { return m_IsOn; }
            // Unity's setter also tells the toggle's ToggleGroup and fades its checkmark graphic;
            // this stub has no group.
            set {
                if (m_IsOn == value) {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>A left click on an active, interactable toggle flips isOn.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) {
                return;
            }
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>
        /// Changing the bounds leaves value as it is here, whereas Unity's setters clamp the
        /// current value again.
        /// </summary>
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Clamped to [minValue, maxValue]; a change fires onValueChanged.</summary>
        public virtual float value {
            get { return m_Value; }
            set {
                // Unity also rounds here when wholeNumbers is set; this stub has no such option.
                float newValue = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == newValue) {
                    return;
                }
                m_Value = newValue;
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }
}
