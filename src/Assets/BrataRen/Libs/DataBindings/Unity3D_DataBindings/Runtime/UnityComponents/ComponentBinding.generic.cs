/*
 * Typed layer over ComponentBinding that fetches the Unity component TComponent and routes values
 * from the BindingObject into the abstract OnValueChanged(TData). OnEnable starts two coroutines
 * that wait until InitComponent has finished and a binding object exists; they then subscribe to
 * changes and push the current value. Strings starting with '@' and Sprites are offered to
 * LoadResource and written back into the context. An indexPath turns the value into a lookup key,
 * and anything else is cast or converted to TData.
 */
using System.Collections;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.Utils;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public abstract class ComponentBinding<TComponent, TData> : ComponentBinding
	{
        #region Private Fields  
        protected TComponent component;
        #endregion Private Fields  

        #region Mono Functions
        protected override void Awake()
        {
            base.Awake();
            component = GetComponent<TComponent>();       
            // If the object already had a parent, InitComponent ran to completion inside
            // base.Awake, so internalPath is resolved here. Otherwise it is still unset and the
            // setter ignores it.
            ContextPath = internalPath;
        }
        #endregion Mono Functions

        #region Protected Functions
        protected abstract void OnValueChanged(TData value);
        #endregion Protected Functions
                 
        #region Protected Methods
        protected virtual TData LoadResource(string path)
        {      
            return default(TData);    
        }

        protected virtual TData LoadResource(Sprite sprite)
        {
            return default(TData);
        }

        protected virtual bool ProcessValueString(string newValue)
        {
            if(string.IsNullOrEmpty(newValue)) { return false; }

            DBLogger.LogFormat("Processing resource link string: {0} in Context from component {1}", newValue, this.name);
            if(newValue[0] == '@') // Attempt to load a resource
            {
                // Replaces the '@' string in the context with what LoadResource returns for the
                // text after '@'; for example, "@icons/coin" loads "icons/coin". The component
                // itself is not updated here.
                context.SetValue(internalPath, LoadResource(newValue.Substring(1)));
                DBLogger.LogFormat("Processing resource link string: {0} in Context", newValue);
                return true;
            }

            return false;
        }

        protected virtual bool ProcessValueSprite(Sprite newValue)
        {
            if (newValue == null) { return false; }

            DBLogger.LogFormat("Processing resource link string: {0} in Context from component {1}", newValue, this.name);
            Debug.Log("23232331" + internalPath);

            TData buildingImageValue = LoadResource(newValue);
            context.SetValue(internalPath, buildingImageValue);


            OnValueChanged(buildingImageValue); // Now update property value

            return true;
        }

        protected virtual void OnBindingValueChangedEvent(object newValue)
        {
            if (newValue is string && ProcessValueString(newValue as string)) { return; }
			if (newValue is Sprite && ProcessValueSprite(newValue as Sprite)) { return; }

            // With an indexPath the incoming value is a key formatted into it. For example,
            // indexPath "items.{0}.name" and value 2 read "items.2.name" from the context. Values
            // that are neither string nor int leave the lookup path empty.
            if (!string.IsNullOrEmpty(indexPath))
            {
                string tempPath = "";

                if(newValue is string){                  
                    tempPath = string.Format(indexPath, newValue as string);
                }else if(newValue is int){                   
                    tempPath = string.Format(indexPath, (int)newValue);
                }
                TData itemValue = context.GetValue<TData>(tempPath);
                OnValueChanged(itemValue);                          
            }else
            {
			    TData value;
                // Uses the value as is when it is already TData. Otherwise it converts the binding
                // object's cached value, which can throw InvalidCastException.
                if(newValue is TData)
                {
                    value = (TData)newValue;
                }else
                {
                    value = bindingObject.GetValue<TData>();
                }
			
                OnValueChanged(value);
            }         
            
        }
        #endregion Protected Methods

        #region Unity Callbacks  
        protected virtual void OnEnable()
        {
            StartCoroutine(RegisterBindingObjectListener()); 
            StartCoroutine(OnRefreshComponentRoutine());
        }

        protected virtual void OnDisable()
        {
            if (!inited || bindingObject == null) { return; }
            bindingObject.DeregisterValueChangedListener(OnBindingValueChangedEvent);
        }

        protected override void OnDestroy()
        {
            if (bindingObject != null) 
            {
                bindingObject.DeregisterValueChangedListener(OnBindingValueChangedEvent);
                bindingObject.OnDestroy();
                bindingObject = null;
            }
        }

        protected override void OnRefreshComponent()
        {
            StartCoroutine(OnRefreshComponentRoutine());
        }

        private IEnumerator OnRefreshComponentRoutine()
        {
            while (!inited || bindingObject == null) { yield return new WaitForEndOfFrame(); }

            OnBindingValueChangedEvent(bindingObject.GetValue());
        }

        private IEnumerator RegisterBindingObjectListener()
        {
            while (!inited || bindingObject == null) { yield return new WaitForEndOfFrame(); }

            // Registration invokes the listener at once, so enabling applies the value both here
            // and from OnRefreshComponentRoutine.
            bindingObject.RegisterValueChangedListener(OnBindingValueChangedEvent);
        }        
        #endregion Unity Callbacks
    }
}
