/*
 * Base MonoBehaviour that ties a scene object to a Context and a dotted data path. InitComponent
 * waits until the object has a parent, then resolves the context from the nearest ancestor
 * ComponentBinding or ContextComponent. It next prefixes the path with every RootPathComponent
 * rootPath up the hierarchy and creates the BindingObject, setting inited last so subclasses can
 * poll it. ContextPath re-points an existing BindingObject when the resolved path changes and asks
 * the subclass to refresh through OnRefreshComponent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    using Context = BrataRen.Framework.DataBinding.Core.Context;

    public class ComponentBinding : MonoBehaviour
    {        
        protected string origPath;

        public string path;
        public string indexPath;

        // Private fields
        protected Context context;
        protected BindingObject bindingObject;
        protected ComponentBinding parentComponent;
        /// <summary>
        /// The fully resolved path that is actually bound, while path keeps the unprefixed
        /// inspector value.
        /// </summary>
        protected string internalPath;
        protected bool originalPathSet = false;
        protected bool inited;
               
        #region Mono Functions
        protected virtual void Awake()
        {
            StartCoroutine(InitComponent());
        }

        protected virtual void Start()
        {
            StartCoroutine(InitComponent());
        }

        /// <summary>
        /// Started from both Awake and Start, so it can run twice. On the second pass
        /// ResolveContext returns early, the path is recomputed from path with the same result, and
        /// SetupBinding keeps the existing binding object.
        /// </summary>
        protected IEnumerator InitComponent()
        {
            // We wait till is parented ot be resolved
            while (transform.parent == null)
            {
                yield return new WaitForEndOfFrame();
            }

            internalPath = path;

            ResolveContext();
            RefreshPath();
            SetupBinding();
            

            inited = true;
        }

        protected void SetupBinding()
        {
            if (ComponentContext != null && bindingObject == null)
            {
                bindingObject = new BindingObject();
                bindingObject.Init(internalPath, ComponentContext);

                
            }
            else
            {
                DBLogger.LogWarningFormat("Warning: Can't create binding object as context is null.");
            }
        }

        protected virtual void OnDestroy()
        {
                   
        }

        protected void ResolveContext()
        {
            if (ComponentContext != null) { return; }
            
            // Check if parent is a component binding as well as it has a context 
            parentComponent = transform.parent != null ? transform.parent.GetComponentInParent<ComponentBinding>() : null;
            // The search starts at the parent, so the nearest ancestor binding is used and never
            // this component. Its context is taken only if that ancestor has already resolved one.
            if(parentComponent != null && parentComponent.context != null)
            {
                ComponentContext = parentComponent.context;

                if (ComponentContext != null)
                {
                    DBLogger.LogFormat("Found Context: {0} for component binding: {1} from parent: {2}", 
                        context.ContextId, name, this.name, parentComponent.name);
                }
            }

            // Falls back to the nearest ContextComponent, including one on this object. Its
            // Context may still be null if its id was not registered when it woke.
            if(context == null) // Last attempt: Try to get context from parent 
            {
                ContextComponent parentContextComponent = transform.GetComponentInParent<ContextComponent>();
                if (parentContextComponent != null)
                {
                    ComponentContext = parentContextComponent.Context;
                }
            }

            if (context == null)
            {
                DBLogger.LogWarningFormat("Error: Unable to find context object in item: {0} ", this.gameObject.name);
            }
        }

        public virtual void RefreshPath()
        {
            string fullPath = this.path;
            ResolvePath(this.transform, ref fullPath);

            ContextPath = fullPath;
            DBLogger.LogWarningFormat("Fully resolved path is: {0} {1}", ContextPath, gameObject.name);
        }       

        /// <summary>
        /// Walks from this node up to the root, prepending each non-empty rootPath with a dot
        /// separator, so outer roots end up first. Example: path "name" with item root "items.0"
        /// becomes "items.0.name", then list root "shop" makes it "shop.items.0.name".
        /// </summary>
        protected virtual void ResolvePath(Transform node, ref string path)
        {
            var rootPathComponent = node.GetComponent<RootPathComponent>();

            if (rootPathComponent != null && !string.IsNullOrEmpty(rootPathComponent.rootPath))
            {
                DBLogger.LogWarning("Setting path with root path: " +  rootPathComponent.rootPath);
                path = path.Insert(0, rootPathComponent.rootPath + (path.Length > 0 ? "." : string.Empty));                
            }

            if (node.parent != null) { ResolvePath(node.parent, ref path); }
        }

        #region Public functions  
        protected virtual void OnRefreshComponent() { }
        #endregion

        #region Public Property methods

        public virtual string ContextPath
        {
            get { return internalPath; }

            set
            {
                // Empty values are ignored and the previous path kept. A rebind happens only once
                // a binding object exists, and inactive components skip the refresh.
                if (!string.IsNullOrEmpty(value))
                {
                    internalPath = value;
                    if (bindingObject != null) { bindingObject.SetPath(internalPath); }
                    if (isActiveAndEnabled) { OnRefreshComponent(); }
                }
            }
        }
       
        public Context ComponentContext
        {
            get { return context; }
            set { context = value; }
        }

        #endregion
        #endregion Mono Functions
    }
}
