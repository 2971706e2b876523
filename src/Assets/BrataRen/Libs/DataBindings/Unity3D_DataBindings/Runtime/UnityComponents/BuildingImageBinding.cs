/*
 * Shows a bound Sprite on an Image, logging the sprite as it is loaded and applied. The Image can
 * optionally be resized to the sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class BuildingImageBinding: ComponentBinding<Image, Sprite>
    {
        public bool setNativeSize = false;

        /// <summary>
        /// Passes the sprite through unchanged apart from the log line.
        /// </summary>
        protected override Sprite LoadResource(Sprite sprite)
        {         
            Debug.Log("bbbb " + sprite.name);
            return sprite;
        }

        protected override void OnValueChanged(Sprite value)
        {
            // Skipping an unchanged sprite also skips SetNativeSize, so a size set by hand is kept
            // until the sprite changes.
            if (value != component.sprite)
            {
                component.sprite = value;
                Debug.Log("aaaaaa " + value.name);
                if (setNativeSize)
                {
                    component.SetNativeSize();
                }
            }
        }
    }
}
