/*
 * Binds a SpriteRenderer's sprite to a context value, loading '@'-prefixed strings as Sprites from
 * Resources.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class SpriteBinding : ComponentBinding<SpriteRenderer, Sprite>
    {
		protected override Sprite LoadResource(string path)
		{
			return Resources.Load<Sprite>(path);
		}

		protected override void OnValueChanged(Sprite value)
		{
			component.sprite = value;
            Debug.Log("888888");
		}
    }
}
