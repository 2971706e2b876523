/*
 * Holds a root path for the bindings below it in the hierarchy. When RefreshChildPaths is called,
 * it gathers every ComponentBinding in its children, inactive ones included, and asks each one to
 * recompute its path. Setting RootPath alone does not trigger that refresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class RootPathComponent : MonoBehaviour
    {
        public string rootPath = string.Empty;

        private List<ComponentBinding> components;

        #region Mono Functions
        private void Start()
        {
            // Without the true flag, only bindings on active objects are collected here.
            components = new List<ComponentBinding>(transform.GetComponentsInChildren<ComponentBinding>());
        }
        #endregion

        #region Public Properties
        public string RootPath
        {
            // Write-only; call RefreshChildPaths afterwards so the child bindings pick up the new
            // root.
            set { rootPath = value; }
        }
        #endregion

        #region Public Meths 

        public void RefreshChildPaths ()
        {
            // Passing true includes bindings on inactive objects, which Start's list leaves out.
            components = new List<ComponentBinding>(transform.GetComponentsInChildren<ComponentBinding>(true));

            foreach (var component in components)
            {
                // If it is abot to refress it's own path then just continue 
                // It's parent should handle that path
                if (component == this) { continue; }
                component.RefreshPath();
            }
        }
        #endregion
    }
}
