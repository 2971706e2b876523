// Stand-in for UnityEngine.GameObject: components, hierarchy (through Transform), tag, layer, active state, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool isAsset;
        bool active = true;
        string objectTag = "Untagged";
        /// <summary>
        /// This stub accepts any value; Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset) {
            this.name = name;
            isAsset = asset;
            tr = new Transform();
            tr.gameObject = this;
            this.components.Add(tr);
            if (!asset) EngineLoop.Register(this);
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return tr; } }

        public string tag {
            get { return objectTag; }
            // This stub accepts any string and turns null or empty into Untagged; Unity throws
            // when the tag is not defined in the project's tag list.
            set { objectTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy {
            get {
                if (destroyed || isAsset) return false;
                for (Transform t = tr; t != null; t = t.parent) {
                    if (!t.gameObject.active) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value) {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            EngineLoop.ActiveChanged(this, was);
        }

        internal void SetActiveSilently(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return AddComponentInternal(componentType, true); }

        internal Component AddComponentInternal(Type componentType, bool fill) {
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType == typeof(RectTransform) && !(tr is RectTransform)) ReplaceTransform(new RectTransform());
                return tr;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (GetComponent(req.m_Type0) == null) AddComponentInternal(req.m_Type0, fill);
            }
            // This stub does not check DisallowMultipleComponent, so a second instance of such a
            // type is added; Unity refuses it.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (fill) Placeholders.Fill(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        internal void AttachSilently(Component c) {
            c.gameObject = this;
            components.Add(c);
        }

        internal void ReplaceTransform(Transform nt) {
            Transform old = tr;
            nt.gameObject = this;
            nt.CopyFrom(old);
            components[components.IndexOf(old)] = nt;
            tr = nt;
            old.destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) {
            if (!typeof(Component).IsAssignableFrom(type) && !type.IsInterface) {
                throw new ArgumentException("GetComponent requires that the requested component '" + type.Name + "' derives from MonoBehaviour or Component or is an interface.");
            }
            foreach (Component c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        internal Component[] GetComponents(Type type) {
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        internal Component GetComponentInChildren(Type type, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy && !isAsset) return null;
            Component own = GetComponent(type);
            if (own != null) return own;
            foreach (Transform child in tr.children) {
                if (!includeInactive && !child.gameObject.active) continue;
                Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        internal Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            List<Component> list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> list) {
            if (!includeInactive && !active) return;
            list.AddRange(GetComponents(type));
            foreach (Transform child in tr.children) child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        internal Component GetComponentInParent(Type type) {
            for (Transform t = tr; t != null; t = t.parent) {
                if (!t.gameObject.activeInHierarchy && !isAsset) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>Finds an active GameObject by name, or by path ("a/b/c", "/root/child") from a root.</summary>
        public static GameObject Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            string[] parts = path.Split('/');
            foreach (GameObject go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.tr;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0; i--) {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) { match = false; break; }
                }
                if (match && rooted && t.parent != null) match = false;
                if (match) return go;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag gives null in this stub, unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) {
            return EngineLoop.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && go.objectTag == tag);
        }
    }
}
