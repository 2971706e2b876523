/*
 * Row type that ListComponentBinding pools and instantiates; it binds like other bindings, but its
 * value-change and refresh handlers do nothing.
 */
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ListItemComponentBinding : ComponentBinding<ListItemComponentBinding, string>
	{
        #region Unity Functions 
        protected override void Awake()
        {
            base.Awake();
        }
        #endregion

        protected override void OnValueChanged(string newValue)
        {
        }

        protected override void OnRefreshComponent()
        {
        }
    }
}
