// Stand-in for UnityEngine.Input: the host sets the pointer, touches and keys for the next frame.
using System.Collections.Generic;

namespace UnityEngine {
    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input {
        static readonly bool[] held = new bool[3];
        static readonly bool[] down = new bool[3];
        static readonly bool[] up = new bool[3];
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];

        /// <summary>Pointer position in screen pixels; the host sets it.</summary>
        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;

        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return down[button]; }

        public static bool GetMouseButtonUp(int button) { return up[button]; }

        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

        /// <summary>Host: press (true) or release (false) a mouse button; Down/Up answer true during the next frame.</summary>
        public static void SetMouseButton(int button, bool pressed) {
            if (pressed && !held[button]) down[button] = true;
            if (!pressed && held[button]) up[button] = true;
            held[button] = pressed;
        }

        /// <summary>Host: press or release a key; Down/Up answer true during the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed) {
            if (pressed && keysHeld.Add(key)) keysDown.Add(key);
            if (!pressed && keysHeld.Remove(key)) keysUp.Add(key);
        }

        /// <summary>Host: the touches from the next frame on (none to lift them).</summary>
        public static void SetTouches(params Touch[] list) { touchList = list ?? new Touch[0]; }

        internal static void EndFrame() {
            for (int i = 0; i < 3; i++) down[i] = up[i] = false;
            keysDown.Clear();
            keysUp.Clear();
        }

        internal static void Reset() {
            EndFrame();
            for (int i = 0; i < 3; i++) held[i] = false;
            keysHeld.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode { None = 0, Escape = 27, D = 100, E = 101, Q = 113, T = 116 }
}
