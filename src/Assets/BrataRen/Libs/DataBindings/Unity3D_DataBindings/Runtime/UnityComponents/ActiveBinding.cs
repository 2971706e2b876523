/*
 * Activates or deactivates the first child of the bound RectTransform from a bound bool.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ActiveBinding : ComponentBinding<RectTransform, bool>
    {
        protected override void OnValueChanged(bool value)
        {
            var child = component.GetChild(0);
            child.gameObject.SetActive(value);
        }
    }
}
