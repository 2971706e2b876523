/*
 * Holds data in a tree of DataNode objects addressed by dot-separated paths under a lazily created
 * root node. Callers write with SetValue, read with GetValue, and observe a path by adding a
 * callback to that node's OnValueChanged. LoadObjectIntoContext reads an object's public fields by
 * reflection and writes each one to a child path named after the field. Fields holding enumerables
 * are spread over indexed children. Every write ends in SetValue, so listeners see loaded data as
 * ordinary value changes.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.Framework.DataBinding.Core
{
    [System.Serializable]
    public class Context
    {
        [SerializeField] private string contextId;
        [SerializeField] private DataNode root;

#region Public Methods
        public Context(string id)
        {
            contextId = id;
        }

        public void Init() {}
        

        public string ContextId
        {
            get { return contextId; }
        }

        public DataNode Root
        {
            // The root is created on first access with the id "context." plus contextId; paths are
            // resolved against its children, so the root id never appears in a path.
            get { return root != null ? root : (root = new DataNode("context." + contextId, null)); }
        }

        public DataNode GetDataNode(string path)
        {
            return Root.FindDataNode(path);
        }

        public virtual void SetValue(string path, object value, WorldType type = WorldType.First)
        {
            // For any type other than WorldType.First, the enum's name is appended as one more
            // segment: "city.gold" with type X becomes "city.gold.X".
            path += type == WorldType.First ? string.Empty : "." + type;
            DataNode node = Root.FindDataNode(path);
            if (node == null) { return; }
            // DataNode.SetValue ignores null and equal values, so listeners fire only on a real
            // change.
            node.SetValue(value);
        }

        /// <summary>
        /// Conversion to T is left to DataNode.GetValue&lt;T&gt;, which casts or uses
        /// Convert.ChangeType.
        /// </summary>
        public virtual T GetValue<T>(string path)
        {
            DataNode node = Root.FindDataNode(path);
            if (node == null) { return default(T); }
            return node.GetValue<T>();
        }

        public virtual object GetValue(string path)
        {
            // Returns the stored object as-is, which is null if the node was never given a value.
            return Root.FindDataNode(path).GetValue();
        }

        /// <summary>
        /// The callback is not invoked here; the current value is returned so the caller can
        /// initialise its display before the first change arrives.
        /// </summary>
        public virtual object RegisterListener(string path, Action<object> onValueChanged)
        {
            DataNode dataNode = Root.FindDataNode(path);
            if (dataNode == null) { Debug.LogError("Error: Can't bind listener as data object doesn't exist."); return null; }

            dataNode.OnValueChanged += onValueChanged;
            return dataNode.GetValue();
        }

        /// <summary>
        /// Removal works only with the same delegate instance that was registered.
        /// </summary>
        public virtual void DeregisterListener(string path, Action<object> onValueChange)
        {
            DataNode dataNode = Root.FindDataNode(path);
            if (dataNode == null) { Debug.LogError("Error: Can't unbind listener as data object doesn't exist."); }

            dataNode.OnValueChanged -= onValueChange;
        }
#endregion

        /// <summary>
        /// Each array element gets its index as a segment: path "items" with two objects loads
        /// "items.0.&lt;field&gt;" and "items.1.&lt;field&gt;".
        /// </summary>
        public void LoadObjectsIntoContext(string path, object[] objects)
        {
            for (int i = 0; i < objects.Length; i++)
            {
                LoadObjectIntoContext(path + "." + i, objects[i]);
            }
        }

        public void LoadObjectIntoContext(string path, object data)
        {
            Type dataType = data.GetType();
            // GetFields returns public fields only; properties are not loaded.
            FieldInfo[] fields = dataType.GetFields();

            foreach (FieldInfo fieldInfo in fields)
            {
                object fieldValue = fieldInfo.GetValue(data);

                // Null fields are skipped, so nodes already at those paths keep their earlier
                // values.
                if (fieldValue != null)
                {
                    string fieldPath = path + "." + fieldInfo.Name;

                    // Strings are IEnumerable but are stored whole rather than split into
                    // characters.
                    if (!fieldValue.GetType().IsPrimitive && fieldValue is IEnumerable && !(fieldValue is string))
                    {
                        StoreEnumerableInContext(fieldPath, fieldValue, fieldInfo);
                    }
                    else
                    {
                        StoreFieldInContext(fieldPath, fieldValue);
                    }
                }
            }
        }

        private void StoreFieldInContext(string path, object data)
        {
            SetValue(path, data);
        }

        /// <summary>
        /// Elements are stored as whole values at "path.index" and are not broken into their own
        /// fields: a three-item field "tags" fills "tags.0" to "tags.2".
        /// </summary>
        private void StoreEnumerableInContext(string path, object data, FieldInfo fieldInfo)
        {
            Debug.Log("şşşşş " + fieldInfo.Name);

            string fullPath = string.Empty;
            IEnumerable enumerable = data as IEnumerable;
            int currentIndex = 0;
            foreach (object obj in enumerable)
            {
                fullPath = path;
                fullPath += "." + currentIndex;
                StoreFieldInContext(fullPath, obj);
                currentIndex++;
            }
        }      
    }
}
