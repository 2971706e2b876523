// Stand-in for UnityEngine.JsonUtility: Newtonsoft.Json with Unity's field rules (public and [SerializeField] fields, no
// properties); the same rules read ScriptableObjects and plain prefab files in Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
    public static class JsonUtility {
        /// <summary>Reads the public and [SerializeField] fields of T (properties are left alone), as Unity does.</summary>
        public static T FromJson<T>(string json) {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json, UnityJson.Settings(null));
        }
    }

    internal static class UnityJson {
        static readonly UnityContractResolver resolver = new UnityContractResolver();

        /// <summary>Settings with Unity's field rules; Object references are read from strings (paths, see ObjectRefConverter).</summary>
        internal static JsonSerializerSettings Settings(GameObject prefabRoot) {
            return new JsonSerializerSettings {
                ContractResolver = resolver,
                Converters = { new ObjectRefConverter(prefabRoot) },
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }

        internal static JsonSerializer Serializer(GameObject prefabRoot) { return JsonSerializer.Create(Settings(prefabRoot)); }
    }

    internal class UnityContractResolver : DefaultContractResolver {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
            List<MemberInfo> members = new List<MemberInfo>();
            for (Type t = objectType; t != null && !SerializedFields.IsCore(t); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsNotSerialized || f.IsLiteral || f.Name.Contains("<")) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) members.Add(f);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            p.PropertyName = member.Name;
            p.Readable = true;
            p.Writable = true;
            return p;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType) {
            JsonObjectContract c = base.CreateObjectContract(objectType);
            if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface) {
                c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                c.DefaultCreatorNonPublic = true;
            }
            c.CreatorParameters.Clear();
            c.OverrideCreator = null;
            return c;
        }
    }

    /// <summary>
    /// An Object reference: a string is a Resources path (for a component type, that prefab's component); {"ref": "a/b"}
    /// is the object at that path under the prefab being read ("" = its root; for a component type, its component).
    /// </summary>
    internal class ObjectRefConverter : JsonConverter {
        readonly GameObject root;

        public ObjectRefConverter(GameObject root) { this.root = root; }

        public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType == JsonToken.String) return Resources.Load((string)reader.Value, objectType);
            Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JToken.Load(reader) as Newtonsoft.Json.Linq.JObject;
            string path = o == null ? null : (string)o["ref"];
            return path == null ? existingValue : InPrefab(path, objectType);
        }

        Object InPrefab(string path, Type type) {
            if (root == null) return null;
            Transform t = path == "" || path == "." ? root.transform : root.transform.Find(path);
            if (t == null) {
                Debug.LogWarning("Prefab " + root.name + ": nothing at " + path);
                return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
            return typeof(Component).IsAssignableFrom(type) ? t.gameObject.GetComponent(type) : null;
        }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
