// Stand-in for UnityEngine.PlayerPrefs: one JSON file (PlayerPrefs.json) under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
    public class PlayerPrefs {
        class Store {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;
        static bool dirty;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data {
            get {
                if (store == null) {
                    string path = FilePath;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        /// <summary>Forgets the loaded values (the save folder changed); they are read again from the file on next use.</summary>
        internal static void Unload() {
            Flush();
            store = null;
        }

        static void Remove(string key) {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; dirty = true; }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; dirty = true; }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; dirty = true; }

        /// <summary>
        /// Unity also has one-argument GetInt, GetFloat and GetString, which fall back to 0, 0 and
        /// an empty string; this stub has only these two-argument forms.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }

        public static bool HasKey(string key) {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key) { Remove(key); dirty = true; }

        public static void DeleteAll() { store = new Store(); dirty = true; }

        public static void Save() { dirty = true; Flush(); }

        /// <summary>Writes the file when something changed (end of every frame, Save, pause, quit).</summary>
        internal static void Flush() {
            if (!dirty || store == null) return;
            dirty = false;
            string path = FilePath;
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(store));
            File.Move(tmp, path, true);
        }
    }
}
