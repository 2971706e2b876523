// Stand-in for UnityEngine.Resources: reads the Resources folders copied next to the game (data files, plain prefab
// files "<path>.prefab.json"); art and audio are blank placeholder assets named after their path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
    public static class Resources {
        const string PrefabSuffix = ".prefab.json";
        static Dictionary<string, List<string>> files;
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Folders searched; by default every directory named Resources under the program's directory.</summary>
        public static List<string> Roots {
            get {
                if (roots == null) {
                    roots = new List<string>();
                    foreach (string dir in Directory.EnumerateDirectories(AppContext.BaseDirectory, "Resources", SearchOption.AllDirectories)) {
                        roots.Add(dir);
                    }
                }
                return roots;
            }
        }
        static List<string> roots;

        /// <summary>Lower-case resource path without extension (".prefab.json" counts as one) -> files.</summary>
        static Dictionary<string, List<string>> Files {
            get {
                if (files != null) return files;
                files = new Dictionary<string, List<string>>();
                foreach (string root in Roots) {
                    foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)) {
                        string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                        if (rel.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                        string key = Key(rel);
                        List<string> list;
                        if (!files.TryGetValue(key, out list)) files[key] = list = new List<string>();
                        list.Add(file);
                    }
                }
                return files;
            }
        }

        static string Key(string rel) {
            if (rel.EndsWith(PrefabSuffix, StringComparison.OrdinalIgnoreCase)) rel = rel.Substring(0, rel.Length - PrefabSuffix.Length);
            else {
                int slash = rel.LastIndexOf('/');
                int dot = rel.LastIndexOf('.');
                if (dot > slash + 1) rel = rel.Substring(0, dot);
            }
            return rel.ToLowerInvariant();
        }

        static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant(); }

        static string LastPart(string path) {
            string p = (path ?? "").TrimEnd('/');
            return p.Substring(p.LastIndexOf('/') + 1);
        }

        static IEnumerable<string> FilesAt(string path) {
            List<string> list;
            return Files.TryGetValue(Normalize(path), out list) ? list : Enumerable.Empty<string>();
        }

        static bool IsPrefab(string file) { return file.EndsWith(PrefabSuffix, StringComparison.OrdinalIgnoreCase); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance) {
            Type type = systemTypeInstance ?? typeof(Object);
            if (typeof(Component).IsAssignableFrom(type)) {
                GameObject prefab = (GameObject)Load(path, typeof(GameObject));
                return prefab == null ? null : prefab.GetComponent(type);
            }
            if (type == typeof(Object)) {
                if (!FilesAt(path).Any()) return null;
                type = FilesAt(path).Any(IsPrefab) ? typeof(GameObject) : typeof(TextAsset);
            }
            string cacheKey = type.FullName + ":" + Normalize(path);
            Object cached;
            if (loaded.TryGetValue(cacheKey, out cached) && cached) return cached;
            Object asset = Create(path, type);
            if (asset != null) loaded[cacheKey] = asset;
            return asset;
        }

        static Object Create(string path, Type type) {
            string name = LastPart(path);
            if (type == typeof(TextAsset)) {
                string file = FilesAt(path).FirstOrDefault(f => !IsPrefab(f));
                // Any file at the path that is not a prefab file becomes a text asset holding its
                // raw bytes, whatever its extension, while Unity makes text assets only from
                // text-type files such as .txt, .json or .bytes.
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            if (type == typeof(GameObject)) {
                string file = FilesAt(path).FirstOrDefault(IsPrefab);
                // With no prefab file at the path, this stub returns a new empty GameObject named
                // after the path, unlike Unity, whose Resources.Load returns null for a path with
                // no asset.
                return file == null ? new GameObject(name, true) : PrefabFile.Read(File.ReadAllText(file), name);
            }
            // A ScriptableObject type gets a fresh instance even when no .json file exists at the
            // path, unlike Unity, which returns null when no asset is found.
            if (typeof(ScriptableObject).IsAssignableFrom(type)) {
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = name;
                string file = FilesAt(path).FirstOrDefault(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && !IsPrefab(f));
                if (file != null) JsonConvert.PopulateObject(File.ReadAllText(file), so, UnityJson.Settings(null));
                Placeholders.FillPlain(so);
                return so;
            }
            // Every Sprite request gives a blank 100 by 100 sprite, whether or not an image exists
            // at the path, unlike Unity, which returns the imported sprite or null when there is
            // none.
            if (type == typeof(Sprite)) {
                Texture2D tex = new Texture2D(100, 100, TextureFormat.Alpha8, false, false) { name = name };
                return new Sprite { name = name, tex = tex, spriteRect = new Rect(0f, 0f, 100f, 100f) };
            }
            if (type.IsAbstract || type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) {
                return null;
            }
            // Other concrete engine types come back as blank instances named after the path, with
            // or without a file, unlike Unity, which returns null for a missing asset.
            Object blank = (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        /// <summary>Every asset of the type in the folder and its subfolders (or the one asset at that path).</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance) {
            string folder = Normalize(path);
            List<Object> result = new List<Object>();
            foreach (KeyValuePair<string, List<string>> entry in Files.OrderBy(e => e.Key, StringComparer.Ordinal)) {
                if (!(folder.Length == 0 || entry.Key == folder || entry.Key.StartsWith(folder + "/"))) continue;
                bool prefab = entry.Value.Any(IsPrefab), text = entry.Value.Any(f => !IsPrefab(f));
                Type t = systemTypeInstance;
                if (t == typeof(Object)) t = text ? typeof(TextAsset) : typeof(GameObject);
                if (t == typeof(TextAsset) && !text || (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && !prefab) continue;
                Object o = Load(entry.Key, t);
                if (o != null) result.Add(o);
            }
            return result.ToArray();
        }

        /// <summary>Forgets loaded assets and the file index (tests, or after Roots changed).</summary>
        public static void Reset() {
            loaded.Clear();
            files = null;
        }
    }

    /// <summary>
    /// Reads a plain prefab file: {"name", "layer" (number or name), "tag", "active", "rect" (RectTransform),
    /// "position"/"rotation"/"scale" (local; [x,y,z] or {"x":..}), "components": [{"type": "Full.Type.Name", "enabled": bool,
    /// "fields": {field: value}}], "children": [...]}. An Object field takes {"ref": "path/under/root"} ("" = the root) or a
    /// string, a Resources path. Unset engine references then get the usual blank placeholders.
    /// </summary>
    internal static class PrefabFile {
        internal static GameObject Read(string json, string defaultName) {
            JObject data = JObject.Parse(json);
            List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
            GameObject root = Build(data, defaultName, null, pending);
            JsonSerializer serializer = UnityJson.Serializer(root);
            foreach (KeyValuePair<Component, JObject> entry in pending) {
                JObject fields = entry.Value["fields"] as JObject ?? entry.Value;
                foreach (JProperty p in fields.Properties().Concat(fields == entry.Value ? Enumerable.Empty<JProperty>() : entry.Value.Properties().Where(x => x.Name == "enabled"))) {
                    if (p.Name == "type" || p.Name == "fields") continue;
                    if (p.Name == "enabled") {
                        bool on = p.Value.Value<bool>();
                        Behaviour b = entry.Key as Behaviour;
                        if (b != null) b.SetEnabledSilently(on);
                        Renderer r = entry.Key as Renderer;
                        if (r != null) r.enabled = on;
                        Collider c = entry.Key as Collider;
                        if (c != null) c.enabled = on;
                        continue;
                    }
                    SetMember(entry.Key, p.Name, p.Value, serializer);
                }
            }
            foreach (KeyValuePair<Component, JObject> entry in pending) Placeholders.Fill(entry.Key);
            return root;
        }

        static void SetMember(Component target, string name, JToken value, JsonSerializer serializer) {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null; t = t.BaseType) {
                System.Reflection.FieldInfo f = t.GetField(name, flags | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) {
                    f.SetValue(target, value.ToObject(f.FieldType, serializer));
                    return;
                }
                System.Reflection.PropertyInfo p = t.GetProperty(name, flags | System.Reflection.BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) {
                    p.SetValue(target, value.ToObject(p.PropertyType, serializer));
                    return;
                }
            }
            Debug.LogWarning("Prefab: " + target.GetType().Name + " has no member " + name);
        }

        static GameObject Build(JObject data, string defaultName, GameObject parent, List<KeyValuePair<Component, JObject>> pending) {
            GameObject go = new GameObject((string)data["name"] ?? defaultName, true);
            if (data.Value<bool?>("rect") == true) go.ReplaceTransform(new RectTransform());
            if (parent != null) go.transform.SetParent(parent.transform, false);
            JToken layer = data["layer"];
            if (layer != null) go.layer = layer.Type == JTokenType.Integer ? (int)layer : LayerMask.NameToLayer((string)layer);
            if (data["tag"] != null) go.tag = (string)data["tag"];
            if (data["active"] != null) go.SetActiveSilently((bool)data["active"]);
            if (data["position"] != null) go.transform.localPosition = Vec(data["position"]);
            if (data["rotation"] != null) go.transform.localRotation = Quaternion.Euler(Vec(data["rotation"]));
            if (data["scale"] != null) go.transform.localScale = Vec(data["scale"]);
            JArray components = data["components"] as JArray;
            if (components != null) {
                foreach (JObject c in components.OfType<JObject>()) {
                    string typeName = (string)c["type"];
                    Type type = TypeByName(typeName);
                    if (type == null) {
                        Debug.LogWarning("Prefab " + go.name + ": no component type " + typeName);
                        continue;
                    }
                    Component comp = go.AddComponentInternal(type, false);
                    pending.Add(new KeyValuePair<Component, JObject>(comp, c));
                }
            }
            JArray children = data["children"] as JArray;
            if (children != null) {
                foreach (JObject child in children.OfType<JObject>()) Build(child, "GameObject", go, pending);
            }
            return go;
        }

        static Vector3 Vec(JToken t) {
            JArray a = t as JArray;
            if (a != null) return new Vector3(a.Count > 0 ? (float)a[0] : 0f, a.Count > 1 ? (float)a[1] : 0f, a.Count > 2 ? (float)a[2] : 0f);
            return new Vector3(t.Value<float?>("x") ?? 0f, t.Value<float?>("y") ?? 0f, t.Value<float?>("z") ?? 0f);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>A component type by full or short name, across the loaded assemblies.</summary>
        internal static Type TypeByName(string name) {
            Type found;
            if (types.TryGetValue(name, out found)) return found;
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] all;
                try { all = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in all) {
                    if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
                    if (t.FullName == name) { found = t; break; }
                    if (t.Name == name && found == null) found = t;
                }
                if (found != null && found.FullName == name) break;
            }
            types[name] = found;
            return found;
        }
    }
}
