/*
 * Sets a Toggle's isOn from a bound bool; Unity raises the Toggle's own onValueChanged when isOn
 * actually changes.
 */
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ToggleBinding : ComponentBinding<Toggle, bool>
    {
        protected override void OnValueChanged(bool value)
        {
            component.isOn = value;
        }
    }
}
