/*
 * Marks a scene subtree with the id of a Context and looks that id up in ContextManager.Inst on
 * Awake; ComponentBinding children find this component through GetComponentInParent. The lookup
 * yields null if the context was not registered yet. ContextManager.RefreshContextComponents can
 * then fill it later through the internal setter.
 */
using BrataRen.Framework.DataBinding.Core;
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    using Context = BrataRen.Framework.DataBinding.Core.Context;
    public class ContextComponent : MonoBehaviour
	{
        #region Public Fields
        [Tooltip("Id of the context object to be found in the ContextManager")]
        public string targetContextId;
        #endregion Public Fields

        #region Private Fields
        private Context internalContext;
        #endregion Private Fields

        #region Mono Functions  

        // Use this for initialization
        private void Awake()
        {
            DBLogger.LogFormat("Attempting to register context with Id: {0}", targetContextId);
            internalContext = ContextManager.Inst[targetContextId];
        }

        #endregion End Mono Functions

        #region Public Methods  
        public string GetTargetContextId()
        {
            return targetContextId;
        }

        public string GetContextName()
        {
            // Throws while no context has been found, because internalContext is still null.
            return internalContext.ContextId;
        }
        #endregion Public Methods

        #region Public Properties
        public Context Context
        {
            get { return internalContext; }
            internal set { internalContext = value; }
        }
        #endregion Public Properties
    }
}
