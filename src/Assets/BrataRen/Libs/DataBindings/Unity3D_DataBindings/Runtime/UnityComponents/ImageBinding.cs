/*
 * Binds a UI Image's sprite to a context value. Strings prefixed with '@' are loaded as Sprites
 * from Resources, and the image can optionally be resized to the sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ImageBinding : ComponentBinding<Image, Sprite>
    {
        public bool setNativeSize = false;

		protected override Sprite LoadResource(string path)
		{
			return Resources.Load<Sprite>(path);
		}

		protected override void OnValueChanged(Sprite value)
		{
            component.sprite = value;
            if (setNativeSize)
            {
                component.SetNativeSize();
            }
		}

        protected override bool ProcessValueString (string newValue)
        {        
            if (string.IsNullOrEmpty(newValue)) { return false; }

            if (newValue[0] == '@') // Attempt to load a resource
            {
                Sprite loadedSprite = LoadResource(newValue.Substring(1));
                context.SetValue(internalPath, loadedSprite);

                DBLogger.LogFormat("Processing resource link string: {0} in Context", newValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returning false lets a Sprite value fall through and be assigned directly. Otherwise it
        /// would pass through LoadResource(Sprite), which is not overridden here and returns null.
        /// </summary>
        protected override bool ProcessValueSprite(Sprite newValue)
        {
            return false;
        }
    }
}
