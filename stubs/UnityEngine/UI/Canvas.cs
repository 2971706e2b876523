// Stands in for UnityEngine.Canvas, CanvasGroup and RenderMode (UI module): the root canvas spans the screen.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>
    /// A root canvas that is not in world space covers the screen: its RectTransform is sized to the screen divided by
    /// scaleFactor and centred on it; in overlay mode world units are screen pixels, in camera mode it stands
    /// planeDistance in front of worldCamera, scaled to fill that camera's view.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_PlaneDistance = 100f;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value > 0f ? value : 1f; } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }

        public bool isRootCanvas {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas {
            get {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) {
                        root = c;
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Here each root canvas's rect is only resized and placed through UpdateRootRect; Unity's
        /// version also brings pending layout and canvas geometry up to date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas canvas in FindObjectsOfType<Canvas>()) {
                canvas.UpdateRootRect();
            }
        }

        /// <summary>The camera that sees this canvas: none for overlay (UI units are screen pixels), else worldCamera.</summary>
        internal Camera EventCamera()
        {
            Canvas root = rootCanvas;
            if (root.m_RenderMode == RenderMode.ScreenSpaceOverlay) {
                return null;
            }
            if (root.m_RenderMode == RenderMode.ScreenSpaceCamera) {
                return root.m_Camera;
            }
            return root.m_Camera != null ? root.m_Camera : Camera.main;
        }

        /// <summary>
        /// Unity keeps a root canvas's RectTransform matched to the screen by itself, while here it
        /// changes only when ForceUpdateCanvases or UpdateAll reaches this method, so earlier reads
        /// see the last size and position set.
        /// </summary>
        internal void UpdateRootRect()
        {
            if (!isRootCanvas || m_RenderMode == RenderMode.WorldSpace) {
                return;
            }
            var rt = transform as RectTransform;
            if (rt == null) {
                return;
            }
            float scale = m_ScaleFactor;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            if (cam == null) {
                rt.localScale = new Vector3(scale, scale, scale);
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, rt.position.z);
                return;
            }
            float viewHeight = cam.orthographic
                ? 2f * cam.orthographicSize
                : 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float unitsPerPixel = Screen.height == 0 ? 1f : viewHeight / Screen.height;
            rt.rotation = cam.transform.rotation;
            rt.position = cam.transform.position + cam.transform.forward * m_PlaneDistance;
            rt.localScale = Vector3.one * (unitsPerPixel * scale);
        }

        internal static void UpdateAll()
        {
            foreach (CanvasScaler scaler in FindObjectsOfType<CanvasScaler>()) {
                if (scaler.isActiveAndEnabled) {
                    scaler.Handle();
                }
            }
            ForceUpdateCanvases();
        }
    }

    /// <summary>Alpha, interactable and blocksRaycasts for a UI subtree (inherited unless ignoreParentGroups).</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }
}
