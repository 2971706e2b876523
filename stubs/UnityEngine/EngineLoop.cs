// Stand-in for Unity's player loop: the host registers the scene and steps frames; life cycle messages go out from here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// The frame loop that the host drives. Step(seconds) runs one frame: Time advances, canvases fit the screen, Start, Update,
    /// coroutines, FrameHooks (LeanTween, EventSystem), LateUpdate, end-of-frame coroutines, then pending Destroys;
    /// PlayerPrefs are written when they changed.
    /// Exceptions thrown by game code are logged (as Unity does) and kept in Exceptions.
    /// </summary>
    public static class EngineLoop {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Per-frame callbacks run after Update and the coroutines, before LateUpdate.</summary>
        public static readonly List<Action> FrameHooks = new List<Action>();

        /// <summary>Exceptions that game code threw inside messages and coroutines (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();


        /// <summary>All live scene GameObjects (prefab assets from Resources are not in the scene).</summary>
        public static IEnumerable<GameObject> SceneObjects() {
            return objects.ToArray().Where(go => !go.destroyed);
        }

        /// <summary>The scene's root objects, in creation order.</summary>
        public static GameObject[] RootObjects() {
            return SceneObjects().Where(go => go.transform.parent == null).ToArray();
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        /// <summary>Web requests on their way, and the answers (or failures) come in so far: the host lets the network settle between commands.</summary>
        public static int RequestsRunning { get { return Networking.HttpCall.Running; } }
        public static long RequestsAnswered { get { return Networking.HttpCall.Answered; } }

        /// <summary>Runs one frame of the given length in seconds.</summary>

        public static void Step(float seconds) {
            Time.Advance(seconds);
            Canvas.UpdateAll();
            RunStarts();
            foreach (MonoBehaviour mb in LiveBehaviours()) {
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, "Update", null);
            }
            RunCoroutines(false);
            foreach (Action hook in FrameHooks.ToArray()) {
                try { hook(); } catch (Exception e) { Report(e); }
            }
            foreach (MonoBehaviour mb in LiveBehaviours()) {
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate", null);
            }
            RunCoroutines(true);
            RunDestroys();
            Input.EndFrame();
            PlayerPrefs.Flush();
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause to every active script.</summary>
        public static void SendPause(bool paused) {
            Broadcast("OnApplicationPause", paused);
            PlayerPrefs.Flush();
        }

        public static void SendFocus(bool focused) { Broadcast("OnApplicationFocus", focused); }

        public static void SendQuit() {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Flush();
        }

        static void Broadcast(string message, object arg) {
            foreach (MonoBehaviour mb in LiveBehaviours()) {
                if (mb.isActiveAndEnabled) Messages.Call(mb, message, arg);
            }
        }

        /// <summary>Drops the whole scene and all timers (between tests). Time starts again at 0.</summary>
        public static void Reset() {
            foreach (GameObject go in objects) {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            FrameHooks.Clear();
            Exceptions.Clear();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Unload();
        }

        internal static void Report(Exception e) {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static List<MonoBehaviour> LiveBehaviours() {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray()) {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed) list.Add(mb);
                }
            }
            return list;
        }

        static void RunStarts() {
            foreach (MonoBehaviour mb in LiveBehaviours()) {
                if (mb.started || !mb.awoken || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                object r = Messages.Invoke(mb, "Start", null);
                System.Collections.IEnumerator routine = r as System.Collections.IEnumerator;
                if (routine != null && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }
        }

        static void RunCoroutines(bool endOfFrame) {
            foreach (Coroutine c in coroutines.ToArray()) {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready(endOfFrame)) c.Advance();
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, delay <= 0f ? float.MinValue : Time.time + delay));
        }

        static void RunDestroys() {
            foreach (KeyValuePair<Object, float> entry in destroyQueue.ToArray()) {
                if (entry.Value > Time.time) continue;
                destroyQueue.Remove(entry);
                if (Object.IsAlive(entry.Key)) DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj) {
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            Component c = obj as Component;
            if (c is Transform) {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (c != null) {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Shutdown(mb);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            // Other objects, ScriptableObjects among them, are only marked destroyed here; Unity
            // sends a ScriptableObject OnDisable and OnDestroy.
            obj.destroyed = true;
        }

        static void DestroyGameObject(GameObject go) {
            List<GameObject> tree = new List<GameObject>();
            Collect(go, tree);
            foreach (GameObject g in tree) {
                foreach (Component c in g.components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed) Shutdown(mb);
                }
            }
            foreach (GameObject g in tree) {
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
                objects.Remove(g);
            }
            Transform p = go.transform.parent;
            if (p != null) p.children.Remove(go.transform);
        }

        static void Shutdown(MonoBehaviour mb) {
            if (mb.onEnableSent) {
                mb.onEnableSent = false;
                Messages.Call(mb, "OnDisable", null);
            }
            mb.StopAllCoroutines();
            if (mb.awoken) Messages.Call(mb, "OnDestroy", null);
        }

        internal static void Collect(GameObject go, List<GameObject> into) {
            into.Add(go);
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, into);
        }

        internal static void ComponentAdded(Component c) {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb) {
            if (!mb.awoken) {
                mb.awoken = true;
                Messages.Call(mb, "Awake", null);
            }
            if (mb.enabled && !mb.onEnableSent && !mb.destroyed && mb.gameObject.activeInHierarchy) {
                mb.onEnableSent = true;
                Messages.Call(mb, "OnEnable", null);
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive) {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            List<GameObject> tree = new List<GameObject>();
            Collect(go, tree);
            foreach (GameObject g in tree) {
                foreach (Component c in g.components.ToArray()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.destroyed) continue;
                    if (now) {
                        if (g.activeInHierarchy) Wake(mb);
                    } else if (!g.activeInHierarchy) {
                        if (mb.onEnableSent) {
                            mb.onEnableSent = false;
                            Messages.Call(mb, "OnDisable", null);
                        }
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        /// <summary>Sends Awake/OnEnable to the scripts of a freshly built tree (clones, prefabs put in the scene).</summary>
        internal static void Activate(GameObject root) {
            ActiveChanged(root, false);
        }

        internal static void EnabledChanged(Behaviour b) {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else if (mb.onEnableSent) {
                mb.onEnableSent = false;
                Messages.Call(mb, "OnDisable", null);
            }
        }
    }

    /// <summary>Calls Unity's message methods (public or private, with or without one argument) by name.</summary>
    internal static class Messages {
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        static MethodInfo Find(Type type, string name) {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo m;
            if (cache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType) {
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethodDefinition) {
                        m = candidate;
                        break;
                    }
                }
            }
            cache[key] = m;
            return m;
        }

        /// <summary>Calls the method if the object has it; false when it has none. Exceptions are logged.</summary>
        internal static bool Call(object target, string name, object arg) {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            Run(target, m, arg);
            return true;
        }

        internal static object Invoke(object target, string name, object arg) {
            MethodInfo m = Find(target.GetType(), name);
            return m == null ? null : Run(target, m, arg);
        }

        static object Run(object target, MethodInfo m, object arg) {
            try {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            } catch (TargetInvocationException e) {
                EngineLoop.Report(e);
                return null;
            }
        }
    }
}
