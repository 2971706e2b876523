/*
 * Stores one value per node in a tree of named children, with a change callback that fires when
 * the value is set. Path lookup takes one "."-separated segment at a time and creates each missing
 * child on the way, so looking up a path also builds that path. Reads can ask for a type, and the
 * stored value is then cast or converted on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.Core
{
    public class DataNode
    {
        [SerializeField] private string nodeId;
        [SerializeField] private DataNode parent;
        [SerializeField] private List<DataNode> children = new List<DataNode>();
        /// <summary>
        /// Invoked by SetValue with the new value; Context adds and removes listeners here.
        /// </summary>
        public Action<object> OnValueChanged;
        private object value;
        private Type typeInfo;
        private string pathSeparator = ".";

        public DataNode(string nodeId, DataNode parent)
        {
            this.nodeId = nodeId;
            this.parent = parent;      
        }            

        public string NodeId
        {
            get { return nodeId; }
        }

        public void SetValue(object value)
        {
            // object.Equals compares boxed values by content, so setting 5 over 5 does not notify;
            // null is never stored, so a value once set cannot be cleared through this method.
            if (object.Equals(this.value, value) || value == null) { return; }

            this.value = value;
            typeInfo = this.value.GetType();

            if (OnValueChanged != null) { OnValueChanged(value); }
        }
        public object GetValue()
        {
            return value;
        }

        public T GetValue<T>()
        {
            if (value is T)
            {
                return (T)value;
            }

            try
            {
                // A stored int 5 read as float becomes 5f through Convert; an InvalidCastException
                // is rethrown with the node id, while other Convert errors such as FormatException
                // pass through unchanged.
                return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
            catch (System.InvalidCastException)
            {
                throw new System.InvalidCastException(string.Format("Can't cast value '{0}' of node '{1}' to type '{2}'", value, nodeId, typeof(T)));                
            }            
        }

        /// <summary>
        /// Walks the enumerable up to the requested position, so cost grows with index; a
        /// non-enumerable value or an out-of-range index gives null.
        /// </summary>
        public object GetValue(int index)
        {
            if (value is IEnumerable)
            {
                int current = 0;
                IEnumerable e = value as IEnumerable;
                foreach (object obj in e)
                {
                    if (current == index)
                    {
                        return obj;
                    }
                    current++;
                }
            }

            return null;
        }

        public DataNode FindDataNode(string path)
        {
            // "a.b.c" splits into currentName "a" and remainder "b.c"; a trailing dot as in "a."
            // leaves an empty remainder, so node "a" itself is returned.
            int idx = path.IndexOf(pathSeparator);

            string currentName = path;
            string remainder = string.Empty;
            if (idx >= 0)
            {
                currentName = path.Substring(0, idx);
                remainder = path.Substring(idx + 1);
            }

            DataNode newNode = GetChildNode(currentName);

            if (newNode == null)
            {
                return null;
            }

            return string.IsNullOrEmpty(remainder) ? newNode : newNode.FindDataNode(remainder);
        }
        
        /// <summary>
        /// Linear search; the first child with a matching id wins.
        /// </summary>
        private DataNode GetChildNode(string childId)
        {
            DataNode foundNode = null;

            for (int i = 0; i < children.Count; i++)
            {
                DataNode tempNode = children[i];
                if (tempNode.NodeId == childId) 
                { 
                    foundNode = tempNode; 
                    break; 
                }
            }

            // A missing child is created and attached, so this method always returns a node.
            if (foundNode == null) { return CreateChild(childId); }

            return foundNode;
        }

        private DataNode CreateChild(string childId)
        {
            var newChild = new DataNode(childId, this);
            children.Add(newChild);
            return newChild;
        }
    }
}
