/*
 * Drives an Image's fillAmount from a bound float, which Unity clamps to 0–1.
 */
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ProgressBinding: ComponentBinding<Image, float>
    {        
        protected override void OnValueChanged(float value)
        {
            component.fillAmount = value;
        }
    }
}
