using System.Collections.Generic;

namespace BrataRen.Framework.Context
{
    /// <summary>
    /// The application-wide configuration: named contexts, each a set of key/value pairs. Written through ContextBuilder.
    /// </summary>
    public class Context
    {
        private static Context instance;

        private readonly Dictionary<string, Dictionary<string, object>> contexts = new Dictionary<string, Dictionary<string, object>>();

        public static Context GetInstance()
        {
            if (instance == null) {
                instance = new Context();
            }
            return instance;
        }

        public bool HasContext(string i_contextName)
        {
            return i_contextName != null && contexts.ContainsKey(i_contextName);
        }

        public bool ContainsData(string i_contextName, string i_key)
        {
            Dictionary<string, object> data;
            return i_key != null && i_contextName != null && contexts.TryGetValue(i_contextName, out data) && data.ContainsKey(i_key);
        }

        /// <summary>The value stored under the key, or null when the context or the key is absent.</summary>
        public object GetData(string i_contextName, string i_key)
        {
            Dictionary<string, object> data;
            object value;
            if (i_key == null || i_contextName == null || !contexts.TryGetValue(i_contextName, out data) || !data.TryGetValue(i_key, out value)) {
                return null;
            }
            return value;
        }

        internal void CreateContext(string i_contextName)
        {
            if (!contexts.ContainsKey(i_contextName)) {
                contexts.Add(i_contextName, new Dictionary<string, object>());
            }
        }

        internal void SetData(string i_contextName, string i_key, object i_value, bool i_overwrite)
        {
            CreateContext(i_contextName);
            Dictionary<string, object> data = contexts[i_contextName];
            if (i_overwrite || !data.ContainsKey(i_key)) {
                data[i_key] = i_value;
            }
        }
    }
}
