// Stand-in for Unity's serialization rules: which fields are serialized, Instantiate's deep copy, and the blank
// placeholders that the stand-in puts in serialized references the scene would have wired.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    internal static class SerializedFields {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly Engine = typeof(Object).Assembly;

        /// <summary>The engine's own base classes, whose bookkeeping fields are never copied.</summary>
        internal static bool IsCore(Type t) {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || typeof(Transform).IsAssignableFrom(t);
        }

        /// <summary>Unity's rule: public or [SerializeField], not static, const, readonly or [NonSerialized], of a serializable type.</summary>
        internal static FieldInfo[] Of(Type type) {
            FieldInfo[] result;
            if (cache.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(Declared)) {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    // Backing fields of auto-properties are skipped here, even those marked
                    // [field: SerializeField], which Unity does serialize.
                    if (f.Name.Contains("<")) continue;
                    if (IsSerializable(f.FieldType)) list.Add(f);
                }
            }
            result = list.ToArray();
            cache[type] = result;
            return result;
        }

        internal static bool IsSerializable(Type t) {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            // Generic [Serializable] classes outside UnityEngine count as unserializable here,
            // while Unity also serializes fields of concrete generic types.
            return t.IsValueType && t.Assembly == Engine || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType
                || t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        /// <summary>
        /// Fields of an engine stand-in component (UI and the like) that Instantiate copies: plain state (values, strings,
        /// Object references) and [Serializable] objects such as a UnityEvent's persistent calls (deep, by Unity's rules).
        /// </summary>
        internal static IEnumerable<FieldInfo> EngineState(Type type) {
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType) {
                if (t.Assembly != Engine) continue;
                foreach (FieldInfo f in t.GetFields(Declared)) {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    if (IsPlain(f.FieldType) || !f.IsNotSerialized && f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false)) yield return f;
                }
            }
        }

        static bool IsPlain(Type t) {
            if (t.IsArray) return IsPlain(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsPlain(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
        }
    }

    internal static class Cloner {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject;
            Component srcComponent = original as Component;
            if (srcComponent != null) srcRoot = srcComponent.gameObject;
            if (srcRoot == null) return CloneAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(srcRoot, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray()) {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform)) CopyComponent(from, (Component)pair.Value, map);
            }
            root.name = srcRoot.name + "(Clone)";
            Transform rt = root.transform;
            rt.localPosition = position ?? srcRoot.transform.position;
            rt.localRotation = rotation ?? srcRoot.transform.rotation;
            rt.localScale = srcRoot.transform.lossyScale;

            List<GameObject> tree = new List<GameObject>();
            EngineLoop.Collect(root, tree);
            foreach (GameObject g in tree) {
                g.isAsset = false;
                EngineLoop.Register(g);
            }
            EngineLoop.Activate(root);
            return srcComponent == null ? (Object)root : map[srcComponent];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
            GameObject dst = new GameObject(src.name, true);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.SetActiveSilently(src.activeSelf);
            RectTransform srcRect = src.transform as RectTransform;
            if (srcRect != null) {
                RectTransform r = new RectTransform();
                dst.ReplaceTransform(r);
                r.anchorMin = srcRect.anchorMin;
                r.anchorMax = srcRect.anchorMax;
                r.pivot = srcRect.pivot;
                r.sizeDelta = srcRect.sizeDelta;
            }
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (Component c in src.components) {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachSilently(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children) {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = dst.transform;
                dst.transform.children.Add(childCopy.transform);
            }
            return dst;
        }

        static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map) {
            Behaviour b = from as Behaviour;
            if (b != null) ((Behaviour)to).SetEnabledSilently(b.enabled);
            foreach (FieldInfo f in SerializedFields.EngineState(from.GetType())) {
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
            }
            CopySerialized(from, to, map, 0);
        }

        internal static void CopySerialized(object from, object to, Dictionary<Object, Object> map, int depth) {
            foreach (FieldInfo f in SerializedFields.Of(from.GetType())) {
                f.SetValue(to, Copy(f.GetValue(from), map, depth));
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth) {
            if (value == null) return null;
            Object o = value as Object;
            if ((object)o != null) {
                Object mapped;
                return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            // A struct is copied as one value, so a list or array inside a [Serializable] struct
            // stays shared with the original and its Object references are not redirected into the
            // clone, unlike Unity's Instantiate, which copies and remaps them as it does for
            // classes.
            if (t.IsValueType || value is string) return value;
            Array array = value as Array;
            if (array != null) {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Copy(item, map, depth + 1));
                return copy;
            }
            if (depth > 7) return null;
            object plain = Activator.CreateInstance(t, true);
            CopySerialized(value, plain, map, depth + 1);
            return plain;
        }

        static Object CloneAsset(Object original) {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(All)) {
                    // An asset clone copies every instance field, serialized or not, and shares
                    // reference-type values such as lists with the original, unlike Unity's
                    // Instantiate, which copies only serialized fields and gives the clone its own
                    // lists and arrays.
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(copy, f.GetValue(original));
                }
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    internal static class Placeholders {
        /// <summary>
        /// Gives a game component's unset serialized references what a loaded scene would: a blank child object of the
        /// field's engine type named after the field (GameObject, Transform, Button, Text, Image, ...), empty arrays and
        /// lists, "" strings, and new [Serializable] plain objects.
        /// </summary>
        internal static void Fill(Component c) {
            if (c.GetType().Assembly == SerializedFields.Engine) return;
            foreach (FieldInfo f in SerializedFields.Of(c.GetType())) {
                if (f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                // An unset GameObject field gets a new child object named after the field, and an
                // unset engine component field gets a child that carries that component, unlike
                // Unity, which leaves unassigned object references null and adds no children.
                if (t == typeof(GameObject)) f.SetValue(c, Child(c, f.Name).gameObject);
                else if (typeof(Component).IsAssignableFrom(t)) {
                    if (t.Assembly != SerializedFields.Engine || t.IsAbstract || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)) continue;
                    Transform child = Child(c, f.Name);
                    f.SetValue(c, child.gameObject.AddComponent(t));
                } else if (!typeof(Object).IsAssignableFrom(t)) {
                    f.SetValue(c, NewPlain(t, 0));
                }
            }
        }

        /// <summary>The same for a [Serializable] plain object or a ScriptableObject: no scene references, only values.</summary>
        internal static void FillPlain(object o) { FillPlain(o, 0); }

        static void FillPlain(object o, int depth) {
            foreach (FieldInfo f in SerializedFields.Of(o.GetType())) {
                if (f.GetValue(o) == null && !typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(o, NewPlain(f.FieldType, depth));
            }
        }

        static object NewPlain(Type t, int depth) {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth > 7 || t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            object o = Activator.CreateInstance(t, true);
            FillPlain(o, depth + 1);
            return o;
        }

        static Transform Child(Component owner, string name) {
            GameObject go = new GameObject(name, owner.gameObject.isAsset);
            if (owner.transform is RectTransform) {
                RectTransform rt = new RectTransform();
                go.ReplaceTransform(rt);
                rt.sizeDelta = Vector2.zero;
            }
            go.layer = owner.gameObject.layer;
            go.transform.SetParent(owner.transform, false);
            return go.transform;
        }
    }
}
