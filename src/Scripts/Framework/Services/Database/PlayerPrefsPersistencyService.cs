using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.Framework.Services.Database
{
    /// <summary>
    /// The key/value store of the game over PlayerPrefs. Keys are the keys' strings; bools are kept as ints and longs
    /// as strings. PlayerPrefs cannot list its keys, so the store keeps the list of its own keys beside them.
    /// </summary>
    public class PlayerPrefsPersistencyService : IPersistencyService
    {
        private const string KeyListKey = "sttg/persistency/keys";

        private readonly HashSet<string> keys = new HashSet<string>();

        public PlayerPrefsPersistencyService()
        {
            string keyList = PlayerPrefs.GetString(KeyListKey, null);
            if (!string.IsNullOrEmpty(keyList)) {
                foreach (string key in JsonConvert.DeserializeObject<string[]>(keyList)) {
                    if (PlayerPrefs.HasKey(key)) {
                        keys.Add(key);
                    }
                }
            }
        }

        public void Awake() { }

        public void Start() { }

        public void Destroy()
        {
            PersistData();
        }

        public void SetFloat(object key, float valueToSet, bool flush = false)
        {
            PlayerPrefs.SetFloat(addKey(key), valueToSet);
            flushIf(flush);
        }

        public void SetLong(object key, long valueToSet, bool flush = false)
        {
            PlayerPrefs.SetString(addKey(key), valueToSet.ToString(CultureInfo.InvariantCulture));
            flushIf(flush);
        }

        public void SetInt(object key, int valueToSet, bool secret = false)
        {
            PlayerPrefs.SetInt(addKey(key), valueToSet);
            flushIf(secret);
        }

        public void SetString(object key, string valueToSet, bool flush = false)
        {
            PlayerPrefs.SetString(addKey(key), valueToSet ?? string.Empty);
            flushIf(flush);
        }

        public void SetBool(object key, bool valueToSet, bool secret = false)
        {
            PlayerPrefs.SetInt(addKey(key), valueToSet ? 1 : 0);
            flushIf(secret);
        }

        public void Remove(object key)
        {
            string name = keyName(key);
            PlayerPrefs.DeleteKey(name);
            keys.Remove(name);
        }

        public void DeleteAll()
        {
            foreach (string key in keys) {
                PlayerPrefs.DeleteKey(key);
            }
            keys.Clear();
            PersistData();
        }

        public object[] GetKeys()
        {
            object[] result = new object[keys.Count];
            int i = 0;
            foreach (string key in keys) {
                result[i++] = key;
            }
            return result;
        }

        public void PersistData()
        {
            string[] keyList = new string[keys.Count];
            keys.CopyTo(keyList);
            PlayerPrefs.SetString(KeyListKey, JsonConvert.SerializeObject(keyList));
            PlayerPrefs.Save();
        }

        public bool HasKey(object key)
        {
            return PlayerPrefs.HasKey(keyName(key));
        }

        public float GetFloat(object key, float def)
        {
            return PlayerPrefs.GetFloat(keyName(key), def);
        }

        public long GetLong(object key, long def)
        {
            long value;
            string text = PlayerPrefs.GetString(keyName(key), null);
            return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
        }

        public int GetInt(object key, int def = 0)
        {
            return PlayerPrefs.GetInt(keyName(key), def);
        }

        public string GetString(object key, string def = null)
        {
            return PlayerPrefs.GetString(keyName(key), def);
        }

        public bool GetBool(object key, bool def = false)
        {
            return PlayerPrefs.GetInt(keyName(key), def ? 1 : 0) != 0;
        }

        private static string keyName(object key)
        {
            return key.ToString();
        }

        private string addKey(object key)
        {
            string name = keyName(key);
            keys.Add(name);
            return name;
        }

        private void flushIf(bool flush)
        {
            if (flush) {
                PersistData();
            }
        }
    }
}
