/*
 * Keeps one subscription to a path in a Context and caches its value. Init, SetPath and SetContext
 * register OnValueChanged and store what RegisterListener returns. Each later push from the
 * context replaces the cache and is forwarded to listeners added through
 * RegisterValueChangedListener. SetPath, SetContext and OnDestroy first deregister from the
 * current context, so Init must run before any of them.
 */
using System;
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.Core
{
    public class BindingObject
    {    
        #region Public Fields
        public bool isInited { get; private set; }
        public string path;       
        #endregion Public Fields

        #region Private Fields
        private Action<object> OnValueChangedEvent;
        private Context targetContext;
        private object value;        
        #endregion Private Fields

        #region Public Methods  
        public void Init(string path, Context context)
        {
            this.path = path;
            targetContext = context;

            // Bind to data change event
            value = targetContext.RegisterListener(path, OnValueChanged);      

            isInited = true;
        }

        public void  OnDestroy()
        {
            targetContext.DeregisterListener(path, OnValueChanged);      
        }

        public void SetPath(string path)
        {           
            targetContext.DeregisterListener(this.path, OnValueChanged);
            this.path = path;
            value = targetContext.RegisterListener(this.path, OnValueChanged);
        }

        public void SetContext(Context context)
        {
            targetContext.DeregisterListener(path, OnValueChanged);
            targetContext = context;
            value = targetContext.RegisterListener(path, OnValueChanged);
        }

        public object GetValue()
        {
            return value;
        }

        /// <summary>
        /// A null cache gives default(T). When conversion fails, GetValue(Type) returns null, and
        /// casting null to a value type throws NullReferenceException. Both cast errors therefore
        /// surface as one InvalidCastException naming the value, path and type.
        /// </summary>
        public T GetValue<T>()
        {
            try
            {
               return value == null ? default(T) : (T)GetValue(typeof(T));
            }
            catch (System.Exception e) when (e is System.InvalidCastException || e is System.NullReferenceException)
            {
                throw new System.InvalidCastException(string.Format("Can't cast value '{0}' of binding '{1}' to type '{2}'", value, path, typeof(T)));                
            }        
        }

        /// <summary>
        /// Convert.ChangeType needs an IConvertible value unless the value already is the target
        /// type; for example, a cached int 5 requested as string gives "5". Failures are logged and
        /// return null. A null cache gives a new default instance for value types (0 for int) and
        /// null otherwise.
        /// </summary>
        public object GetValue(Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            else
            {
                try
                {
                    return Convert.ChangeType(value, type);
                }
                catch (Exception e)
                {
                    DBLogger.LogWarning(e.Message);
                    return null;
                }
            }            
        }

        protected void OnValueChanged(object value)
        {
            this.value = value;
            if (OnValueChangedEvent != null) { OnValueChangedEvent(value); }
        }

        public void RegisterValueChangedListener(Action<object> onValueChanged)
        {            
            OnValueChangedEvent += onValueChanged;

            // The whole delegate is invoked, so listeners added earlier are also called again with
            // the current value.
            if (OnValueChangedEvent != null) { OnValueChangedEvent(value); } // also call it initially when registered
        }

        public void DeregisterValueChangedListener(Action<object> onValueChanged)
        {            
            OnValueChangedEvent -= onValueChanged;
        }
        #endregion Public Methods
    }
}
