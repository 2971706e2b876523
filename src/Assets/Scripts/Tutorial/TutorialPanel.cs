using System;
using System.Collections.Generic;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrataRen.CityMerge.Tutorial
{
	/// <summary>
	/// A UI component that is reponsible for highlighting, repositioning <see cref="popupTransform"/> and <see cref="arrowTransform"/> and displaying popup text.
	/// </summary>
	public class TutorialPanel : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
	{
		/// <summary>
		/// The event handler type used by <see cref="OnClickHighlight"/>,<see cref="OnClickOther"/>,
		/// <see cref="OnButtonClick"/>,<see cref="OnFingerDown"/>.
		/// </summary>
		public delegate void ClickHandler();
		/// <summary>
		/// Static because highlightSprite is shared and outlives each panel. The next panel uses
		/// this list to paint earlier holes back to the overlay colour.
		/// </summary>
		private static List<Rect> highlightRect = new List<Rect>();
		private List<Rect> highlightRectLocal = new List<Rect>();
		private List<Rect> highlightRectWorld = new List<Rect>();
		
		/// <summary>
		/// Created on the first SetHighlight at the panel's size at that moment, then reused by
		/// every later panel.
		/// </summary>
		private static Sprite highlightSprite;
		public RectTransform rectTransform;

		public RectTransform animationTransform;
		public RectTransform popupTransform;
		public RectTransform arrowTransform;

		public Sprite roundedSprite;
		public Sprite filledSprite;
		public Image image;
		public Text text;
		public Button nextButton;
		public Text nextButtonText;
		public GameObject AimShootPopUp;
		public Image generatedImage;

		public bool ignoreWeirdLoop;
		/// <summary>
		/// Called when user clicks the highlighted rectangle.
		/// </summary>
		public event ClickHandler OnClickHighlight;
		/// <summary>
		/// Called when user clicks the button rectangle.
		/// </summary>
		public event ClickHandler OnButtonClick;
		
		/// <summary>
		/// Called when user clicks somewhere else, not the highlighted rectangle.
		/// </summary>
		public event ClickHandler OnClickOther;
		
		/// <summary>
		/// Called when user taps the screen.
		/// </summary>
		public event ClickHandler OnFingerDown;
		
		/// <summary>
		/// Displays a new tutorial panel on UINavigationController canvas.
		/// </summary>
		/// <param name="raycast">If true the panel will block users from clicking whatever is behind it.</param>
		/// <returns>A <see cref="TutorialPanel"/> instance.</returns>
		public static TutorialPanel Show(bool raycast)
		{
			// Only one tutorial panel exists at a time.
			var others = FindObjectsOfType<TutorialPanel>();
			foreach (var other in others)
			{
				other.Destroy();
			}
			var panelPrefab = Resources.Load<GameObject>("Prefabs/TutorialPanel");
			var panelInstance = Instantiate(panelPrefab);
			// SetParent keeps the world transform, so scale and position are reset afterwards.
			panelInstance.transform.SetParent(FindObjectOfType<UINavigationController>().transform);
			panelInstance.transform.localScale = Vector3.one;
			panelInstance.transform.localPosition = Vector3.zero;
			
			
			panelInstance.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			panelInstance.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
			
			var panel = panelInstance.GetComponent<TutorialPanel>();
			// A 40% black overlay until SetPixels swaps in the highlight sprite.
			panel.image.sprite = panel.filledSprite;
			panel.image.color = new Color(0, 0, 0, 0.4f);
			panel.SetButtonState(false);
			// Any entries in the static list were added after highlightSprite was created, so it
			// is never null here when the list is non-empty.
			panel.ClearHighlights();

			panel.generatedImage.raycastTarget = raycast;
			return panel;
		}

		/// <summary>
		/// Sets the visibility of <see cref="animationTransform"/> game object.
		/// </summary>
		/// <param name="isActive">Sets game object active if true.</param>
		public void SetAnimationActive(bool isActive)
		{
			animationTransform.gameObject.SetActive(isActive);
		}

		/// <summary>
		/// Sets the position of <see cref="animationTransform"/> game object.
		/// </summary>
		/// <param name="position">Relative position related to center of <see cref="rectTransform"/>.</param>
		public void SetAnimationPosition(Vector2 position)
		{
			animationTransform.anchoredPosition = position;
		}

		/// <summary>
		/// Sets the visibility of <see cref="arrowTransform"/> game object.
		/// </summary>
		/// <param name="isActive">Sets game object active if true.</param>
		public void SetArrowActive(bool isActive)
		{
			arrowTransform.gameObject.SetActive(isActive);
		}

		/// <summary>
		/// Sets the position and rotation of <see cref="arrowTransform"/> game object.
		/// </summary>
		/// <param name="position">Relative position related to center of <see cref="rectTransform"/>.</param>
		/// <param name="rotation">Z rotation.</param>
		public void SetArrowPosition(Vector2 position, float rotation)
		{
			arrowTransform.anchoredPosition = position;
			arrowTransform.eulerAngles = new Vector3(0, 0, rotation);
		}

		/// <summary>
		/// Sets the position of <see cref="popupTransform"/> game object.
		/// </summary>
		/// <param name="position">Relative position related to center of <see cref="rectTransform"/>.</param>
		public void SetPopupPosition(Vector2 position)
		{
			popupTransform.anchoredPosition = position;
		}

		/// <summary>
		/// Sets the text to be displayed inside the <see cref="popupTransform"/> component's text field
		/// </summary>
		/// <param name="text">The new text.</param>
		public void SetText(string text)
		{
			
			this.text.text = text;
		}

		public void SetAimShootPopUpActive(bool isActive)
		{
			AimShootPopUp.SetActive(isActive);
			popupTransform.gameObject.SetActive(!isActive);
		}

		/// <summary>
		/// Sets the animation trigger.
		/// </summary>
		/// <param name="trigger">Trigger name for the animation.</param>
		public void SetAnimationTrigger(string trigger)
		{
			animationTransform.GetComponent<Animator>().SetTrigger(trigger);
		}

		/// <summary>
		/// Sets the highlight for the specified rect.
		/// </summary>
		/// <param name="rect">Rect.</param>
		public void SetHighlight(Rect rect)
		{
			// Panel size is truncated to whole pixels.
			var width = (int) rectTransform.rect.width;
			var height = (int) rectTransform.rect.height;
			if (highlightSprite == null)
			{
				var spriteRect = new Rect(0.0f, 0.0f, width, height);
				var center = new Vector2(0.5f, 0.5f);
				// Alpha8 stores only alpha. The visible colour comes from image.color, which
				// SetPixels sets to black.
				var texture = new Texture2D(width, height, TextureFormat.Alpha8, false, true);
				highlightSprite = Sprite.Create(texture, spriteRect, center, 100, 0, SpriteMeshType.FullRect,
					Vector4.zero);

				var wholePixels = width * height;
				var filledPixels = new Color[wholePixels];
				var color = new Color(0, 0, 0, 0.4f);
				for (var i = 0; i < wholePixels; i++)
				{
					filledPixels[i] = color;
				}

				texture.SetPixels(filledPixels);
				texture.Apply(false, false);
			}

			
			SetPixels(rect);
		}

		
		/// <summary>
		/// Paints the holes cut by the previous panel back to 40% alpha. There is no Apply here.
		/// The next SetPixels uploads the texture, and until then the panel shows filledSprite.
		/// </summary>
		private void ClearHighlights()
		{
			var clearColor = new Color(0, 0, 0, 0.4f);
			foreach (var highlightRect in TutorialPanel.highlightRect)
			{
				// Clamped to the texture so GetPixels stays in range. Example: texture 1080 wide,
				// xMin 1000, width 200 gives width 80.
				var xMin = Mathf.Clamp((int) highlightRect.xMin, 0, (int) highlightSprite.rect.xMax);
				var yMin = Mathf.Clamp((int) highlightRect.yMin, 0, (int) highlightSprite.rect.yMax);
				var width = Mathf.Clamp((int)highlightRect.width, 0, (int)(highlightSprite.rect.xMax - xMin));
				var height = Mathf.Clamp((int)highlightRect.height, 0, (int)(highlightSprite.rect.yMax - yMin));
				
				var pixels = highlightSprite.texture.GetPixels(xMin, yMin, width, height);
				for (var i = 0; i < pixels.Length; i++) {
					pixels[i] = clearColor;
				}

				highlightSprite.texture.SetPixels(xMin, yMin, width, height, pixels);
			}

			
			highlightRect.Clear();
			highlightRectLocal.Clear();
			highlightRectWorld.Clear();
		}

		/// <summary>
		/// Cuts a transparent hole for the rect. The local copy is kept for IsHighlighted. The
		/// shifted copy matches the pivot-relative points from ScreenPointToLocalPointInRectangle.
		/// Example: a centred 1080-wide panel has rect.x -540, so x 100 maps to -440.
		/// </summary>
		private void SetPixels(Rect highlightRect)
		{
			highlightRectLocal.Add(highlightRect);
			var worldRect = highlightRect;
			worldRect.x = rectTransform.rect.x + highlightRect.x;
			worldRect.y = rectTransform.rect.y + highlightRect.y;
			highlightRectWorld.Add(worldRect);
			
			var xMin = Mathf.Clamp((int) highlightRect.xMin, 0, (int) highlightSprite.rect.xMax);
			var yMin = Mathf.Clamp((int) highlightRect.yMin, 0, (int) highlightSprite.rect.yMax);
			var width = Mathf.Clamp((int)highlightRect.width, 0, (int)(highlightSprite.rect.xMax - xMin));
			var height = Mathf.Clamp((int)highlightRect.height, 0, (int)(highlightSprite.rect.yMax - yMin));
			
			var clearPixels = highlightSprite.texture.GetPixels(xMin, yMin, width, height);
			for (var i = 0; i < clearPixels.Length; i++) {
				clearPixels[i] = Color.clear;
			}

			highlightSprite.texture.SetPixels(xMin, yMin, width, height, clearPixels);
			
			
	
			var worldPixel = Color.black;
			// Copies the alpha of roundedSprite's four 12x12 corners into the hole's corners to
			// round them. roundedSprite's texture must be readable and at least 12 pixels each
			// way.
			for(var x = 0; x < 12; x++) {
				for(var y = 0; y < 12; y++) {
					worldPixel.a = roundedSprite.texture.GetPixel(x, y).a;
					highlightSprite.texture.SetPixel((int)highlightRect.xMin + x, (int)highlightRect.yMin + y, worldPixel);

					worldPixel.a = roundedSprite.texture.GetPixel(x, (int)roundedSprite.rect.height - 1 - y).a;
					highlightSprite.texture.SetPixel((int)highlightRect.xMin + x, (int)highlightRect.yMax - 1 - y, worldPixel);

					worldPixel.a = roundedSprite.texture.GetPixel((int)roundedSprite.rect.width - 1 - x, (int)roundedSprite.rect.height - 1 - y).a;
					highlightSprite.texture.SetPixel((int)highlightRect.xMax - 1 - x, (int)highlightRect.yMax - 1 - y, worldPixel);

					worldPixel.a = roundedSprite.texture.GetPixel((int)roundedSprite.rect.width - 1 - x, y).a;
					highlightSprite.texture.SetPixel((int)highlightRect.xMax - 1 - x, (int)highlightRect.yMin + y, worldPixel);
				}
			}

			highlightSprite.texture.Apply();
			
			image.sprite = highlightSprite;
			// Black tint, so the texture's alpha alone decides how dark each pixel is.
			image.color = Color.black;
			// Recorded in the shared list so the next panel's ClearHighlights fills this hole
			// again.
			TutorialPanel.highlightRect.Add(highlightRect);
		}

		/// <summary>
		/// Destroys the game object this instance is attached to.
		/// </summary>
		public void Destroy()
		{
			Destroy(gameObject);
		}

		/// <summary>
		/// Sets the visibility of button.
		/// </summary>
		/// <param name="state">If true button is visible, false otherwise.</param>
		public void SetButtonState(bool state)
		{
			nextButton.gameObject.SetActive(state);
		}

		/// <summary>
		/// Sets the button text.
		/// </summary>
		/// <param name="buttonText">The text for the button component.</param>
		public void SetButtonText(string buttonText)
		{
			nextButtonText.text = buttonText;
		}

		/// <summary>
		/// Sets the position and size of button.
		/// </summary>
		/// <param name="rect">The position and size of the button.</param>
		public void SetButtonSizeAndPosition(Rect rect)
		{
			nextButton.GetComponent<RectTransform>().anchoredPosition = rect.position;
			nextButton.GetComponent<RectTransform>().sizeDelta = rect.size;
		}

		/// <summary>
		/// Strict comparisons, so points on a rect's edge don't count.
		/// </summary>
		private bool IsHighlighted(int x, int y)
		{
			foreach (var r in highlightRectLocal)
			{
				if (x > r.xMin && x < r.xMax && y > r.yMin && y < r.yMax)
				{
					return true;
				}
			}

			return false;
		}

		/// <inheritdoc />
		public void OnPointerClick(PointerEventData eventData)
		{
			
		}
		
	    
		
		/// <summary>
		/// A press outside every highlight raises OnClickOther and stops there, unless
		/// ignoreWeirdLoop is set. Otherwise the first raycast hit other than this panel is checked
		/// for a Button on itself or a parent. If one is found, OnClickHighlight is raised and the
		/// click is forwarded. OnFingerDown follows either way.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			
			Vector2 localPoint;
			// Presses that can't be mapped onto the panel's plane are ignored.
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.pressPosition,
				eventData.pressEventCamera, out localPoint)) {
				return;
			}

			var highlighted = false;
			foreach (var r in highlightRectWorld)
			{
				if (r.Contains(localPoint))
				{
					highlighted = true;
					break;
				}
			}

			var raycastResults = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventData, raycastResults);

			if (!highlighted && !ignoreWeirdLoop) {
				OnClickOther?.Invoke();
				return;
			}

			foreach (var r in raycastResults) {
				
				if (r.gameObject == gameObject) {
					continue;
				}

				var button = r.gameObject.GetComponent<Button>();
				if (button != null) {
					
					OnClickHighlight?.Invoke();
					button.OnPointerClick(eventData);
				} else {
					button = r.gameObject.GetComponentInParent<Button>();
					if (button != null)
					{
						OnClickHighlight?.Invoke();
						button.OnPointerClick(eventData);
					}
				}

				break;
			}

			OnFingerDown?.Invoke();
		}

		/// <summary>
		/// Forwards this call to <see cref="OnButtonClick"/> event.
		/// </summary>
		public void ButtonClick()
		{
			OnButtonClick?.Invoke();
		}
	}
}
