/*
 * Writes the bound string value straight into a UI Text component, with no formatting or resource
 * handling.
 */
using UnityEngine.UI;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class TextBinding : ComponentBinding<Text, string>
    {
        #region Protected Methods      
        protected override void OnValueChanged(string value)
        {
            component.text = value;
        }
        #endregion Protected Methods
    }
}
