// Stands in for UnityEngine.UI.ScrollRect, LayoutGroup and VerticalLayoutGroup: a scroll view's parts and a column layout.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only holds references and flags; unlike Unity's ScrollRect, nothing here moves content on
    /// drag or scroll.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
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

        /// <summary>
        /// Unlike Unity's, padding, childAlignment and child sizing are ignored: children keep
        /// their size, are centred on x, and move only when CalculateLayoutInputVertical is called.
        /// </summary>
        public override void SetLayoutVertical()
        {
            var own = rectTransform.rect;
            float y = own.yMax;
            foreach (var child in rectChildren) {
                float height = child.rect.height;
                child.anchoredPosition = new Vector2(own.x + own.width * 0.5f, y - height * (1f - child.pivot.y));
                y -= height + m_Spacing;
            }
        }
    }
}
