// Stand-in for UnityEngine.Object: name, identity, Destroy/Instantiate/Find, and "a destroyed Object equals null".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum HideFlags { None = 0, HideInHierarchy = 1 }

    public class Object {
        static int nextId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        string objectName = "";
        internal bool destroyed;
        public HideFlags hideFlags;

        public virtual string name {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public int GetInstanceID() { return instanceId; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other) {
            if (other == null) return !IsAlive(this);
            Object o = other as Object;
            return (object)o != null && this == o;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsAlive(Object o) { return (object)o != null && !o.destroyed; }

        public static bool operator ==(Object a, Object b) {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull) return true;
            if (bNull) return a.destroyed;
            if (aNull) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return IsAlive(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>Destroys at the end of the frame (or t seconds later); until then the object still compares non-null.</summary>
        public static void Destroy(Object obj, float t) {
            if (IsAlive(obj)) EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// The body is empty in this stub, so the call has no effect, unlike Unity, where the
        /// target is kept alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>A deep copy of the object's tree and of its components' serialized fields (references inside re-pointed).</summary>
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)Cloner.Clone(original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindAll(typeof(T)).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).Cast<T>().ToArray(); }

        static IEnumerable<Object> FindAll(Type type) {
            foreach (GameObject go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; continue; }
                foreach (Component c in go.components.ToArray()) {
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
                }
            }
        }
    }
}
