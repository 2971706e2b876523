/*
 * Sets the bound Image's tint colour from a bound Color32.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ImageColorBinding : ComponentBinding<Image, Color32>
	{
		protected override void OnValueChanged(Color32 newValue)
		{
			component.color = newValue;
		}
    }
}
