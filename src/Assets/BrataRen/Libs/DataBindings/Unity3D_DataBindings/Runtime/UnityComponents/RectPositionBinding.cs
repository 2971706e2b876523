/*
 * Moves the bound object's local position from a bound bool, shifting it left when true.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class RectPositionBinding : ComponentBinding<RectTransform, bool>
    {
        protected override void OnValueChanged(bool value)
        {
            // true gives local position (-25, -20, 0) and false gives (0, -20, 0).
            float offset = value ? -25 : 0;

            component.gameObject.GetComponent<RectTransform>().transform.localPosition = new Vector3(offset, -20, 0);
        }
    }
}
