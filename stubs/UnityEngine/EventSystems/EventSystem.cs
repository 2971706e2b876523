// Stands in for UnityEngine.EventSystems.EventSystem with its pointer input module and graphic raycaster.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Raycasts the pointer against the active UI graphics and, each frame, sends pointer down and click
    /// from the left mouse button to the objects under it, as the standalone input module does.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        private PointerEventData m_Pointer;

        public static EventSystem current {
            get {
                m_EventSystems.RemoveAll(e => e == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0) {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        /// <summary>True when an active UI graphic lies under the pointer now (the mouse, or touch pointerId).</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            // This stub answers with a fresh raycast at the current pointer position and counts
            // only UI graphics. Unity instead asks the current input module whether its last
            // processed pointer data for that id was over an object, so physics hits count there
            // too.
            var data = new PointerEventData(this);
            data.position = PointerPosition(pointerId);
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            return results.Count > 0;
        }

        private static Vector2 PointerPosition(int pointerId)
        {
            if (pointerId >= 0) {
                for (int i = 0; i < Input.touchCount; i++) {
                    var touch = Input.GetTouch(i);
                    if (touch.fingerId == pointerId) {
                        return touch.position;
                    }
                }
            }
            Vector3 mouse = Input.mousePosition;
            return new Vector2(mouse.x, mouse.y);
        }

        /// <summary>All active raycast-target graphics under eventData.position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Canvas.UpdateAll();
            var keys = new List<List<int>>();
            // Every Graphic in the scene is tested here, whether or not its canvas has a
            // GraphicRaycaster, and no physics raycasting is done. In Unity only registered
            // raycaster modules produce hits, so a canvas without one gets none.
            foreach (var graphic in Object.FindObjectsOfType<Graphic>()) {
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled) {
                    continue;
                }
                var canvas = graphic.canvas;
                if (canvas == null || !canvas.isActiveAndEnabled) {
                    continue;
                }
                var root = canvas.rootCanvas;
                Camera cam = canvas.EventCamera();
                var rect = graphic.rectTransform;
                if (rect == null || !RectTransformUtility.RectangleContainsScreenPoint(rect, eventData.position, cam)
                    || !graphic.Raycast(eventData.position, cam)) {
                    continue;
                }
                var result = new RaycastResult();
                result.gameObject = graphic.gameObject;
                result.sortingOrder = canvas.overrideSorting || canvas == root ? canvas.sortingOrder : root.sortingOrder;
                result.eventCamera = cam;
                int at = 0;
                var key = DrawOrderKey(graphic.transform);
                // Results are ordered by sorting order, then by hierarchy order, with separate
                // roots ranked by instance ID. Unity's comparer also weighs sorting layer, depth
                // and distance, which this stub ignores.
                while (at < raycastResults.Count && IsAbove(raycastResults[at], keys[at], result, key)) {
                    at++;
                }
                raycastResults.Insert(at, result);
                keys.Insert(at, key);
            }
        }

        private static List<int> DrawOrderKey(Transform t)
        {
            var key = new List<int>();
            for (; t.parent != null; t = t.parent) {
                key.Insert(0, t.GetSiblingIndex());
            }
            key.Insert(0, t.gameObject.GetInstanceID());
            return key;
        }

        private static bool IsAbove(RaycastResult a, List<int> aKey, RaycastResult b, List<int> bKey)
        {
            if (a.sortingOrder != b.sortingOrder) {
                return a.sortingOrder > b.sortingOrder;
            }
            for (int i = 0; i < aKey.Count && i < bKey.Count; i++) {
                if (aKey[i] != bKey[i]) {
                    return aKey[i] > bKey[i];
                }
            }
            return aKey.Count > bKey.Count;
        }

        protected virtual void Update()
        {
            // This stub handles only the left mouse button's down and up and sends only pointer
            // down and click. Unity's input module also processes touches, the other buttons,
            // enter and exit, drag, scroll and pointer up.
            bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
            if (current != this || !down && !up) {
                return;
            }
            if (m_Pointer == null) {
                m_Pointer = new PointerEventData(this);
            }
            var data = m_Pointer;
            data.position = PointerPosition(-1);
            data.button = PointerEventData.InputButton.Left;
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            var hit = results.Count > 0 ? results[0] : new RaycastResult();

            if (down) {
                data.eligibleForClick = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = hit;
                var pressed = ExecuteEvents.ExecuteHierarchy(hit.gameObject, data, ExecuteEvents.pointerDownHandler);
                if (pressed == null) {
                    pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
                }
                data.pointerPress = pressed;
            }

            if (up) {
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick) {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                data.eligibleForClick = false;
                data.pointerPress = null;
            }
        }
    }
}
