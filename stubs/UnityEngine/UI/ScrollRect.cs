// Stands in for UnityEngine.UI.ScrollRect, LayoutGroup and VerticalLayoutGroup: a scroll view's parts and a column layout.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Scroll position, 0..1 per axis (0,1 is the top left).</summary>
        public Vector2 normalizedPosition {
            get { return m_NormalizedPosition; }
            set {
                var clamped = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (clamped == m_NormalizedPosition) {
                    return;
                }
                m_NormalizedPosition = clamped;
                m_OnValueChanged.Invoke(clamped);
            }
        }

        public float horizontalNormalizedPosition {
            get { return m_NormalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition {
            get { return m_NormalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }

        public void StopMovement() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The active children with a RectTransform, in sibling order.</summary>
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++) {
                var child = transform.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeSelf) {
                    m_RectChildren.Add(child);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    /// <summary>Stacks the active children top-down from the top of its rect, spacing apart, centred on x.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical()
        {
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            SetLayoutVertical();
        }

        public override void SetLayoutHorizontal() { }

        public override void SetLayoutVertical()
        {
            var own = rectTransform.rect;
            float y = own.yMax;
            foreach (var child in rectChildren) {
                float height = child.rect.height;
                child.anchoredPosition = new Vector2(own.center.x, y - height * (1f - child.pivot.y));
                y -= height + m_Spacing;
            }
        }
    }
}
