/*
 * Plays a view's registered in or out tween with LeanTween, then runs the view's stored callbacks
 * followed by the caller's callback. TransitionInView and TransitionOutView copy the view's
 * parameters into a fresh TransitionParameters whose onComplete is the combined delegate.
 * PerformTransition starts the tween chosen by transitionType, and OnTweenComplete runs when that
 * tween ends.
 */
using UnityEngine;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.UI;
using System;
namespace BrataRen.Framework.UI
{
	public class TransitionController {
		public enum TransitionType
		{
			SlideIn,
			SlideOut,
			FadeIn,
			FadeOut,
			ScaleUp,
			ScaleDown
		}
		/// <summary>
		/// Length in seconds of every tween PerformTransition starts, whatever the transition type.
		/// </summary>
		float duration = 0.2f;
		float bgDuration = 0.15f;

		public TransitionController()
		{
			
		}

		public void Init()
		{
		}

		public void	TransitionInView(UIView view, Action<UIView> onComplete)
		{			
			TransitionParameters registered = view.GetTransitionInParameters();
			// Combining with + builds a new delegate, so the view's registered onComplete is left
			// unchanged and the caller's callback is not kept for later transitions; the
			// registered handlers run first, then onComplete.
			TransitionParameters tp = new TransitionParameters { startVal = registered.startVal, endVal = registered.endVal, transitionType = registered.transitionType, onComplete = registered.onComplete + onComplete, targetView = view };

			PerformTransition(view, tp);
		}

		public void TransitionOutView(UIView view, Action<UIView> onComplete)
		{
			TransitionParameters registered = view.GetTransitionOutParameters();
			TransitionParameters tp = new TransitionParameters { startVal = registered.startVal, endVal = registered.endVal, transitionType = registered.transitionType, onComplete = registered.onComplete + onComplete, targetView = view };

			PerformTransition(view, tp);
		}

		// Performs the actual transition
		private void PerformTransition(UIView view, TransitionParameters tParams)
		{
			GameObject viewObject = view.gameObject;

			LTDescr ld =	null;
			// Slide cases snap to startVal and tween to endVal, both truncated to Vector2 for
			// anchoredPosition. Fade cases ignore both values and tween the CanvasGroup alpha from
			// its current value to 1 or 0. Scale cases ignore both values and go from zero to one
			// or from one to zero.
			switch (tParams.transitionType) {
			case TransitionType.SlideIn:
				viewObject.GetComponent<RectTransform>().anchoredPosition = (Vector2)tParams.startVal;
				ld = LeanTween.value (viewObject.gameObject, viewObject.GetComponent<RectTransform>().anchoredPosition, (Vector2)tParams.endVal, duration).setOnUpdate ((Vector2 val) => {
					viewObject.GetComponent<RectTransform>().anchoredPosition = val;
				});
				break;
			case TransitionType.SlideOut:
				viewObject.GetComponent<RectTransform>().anchoredPosition = (Vector2)tParams.startVal; 
				ld = LeanTween.value (viewObject.gameObject, viewObject.GetComponent<RectTransform>().anchoredPosition, (Vector2)tParams.endVal, duration).setOnUpdate ((Vector2 val) => {
					viewObject.GetComponent<RectTransform>().anchoredPosition = val;
				});
				break;
			case TransitionType.FadeIn:
				ld = LeanTween.alphaCanvas (viewObject.GetComponent<CanvasGroup>(), 1f, duration).setEase(LeanTweenType.easeOutSine);
				break;
			case TransitionType.FadeOut:
				ld = LeanTween.alphaCanvas (viewObject.GetComponent<CanvasGroup>(), 0f, duration).setEase(LeanTweenType.easeOutSine);
				break;
			case TransitionType.ScaleUp:
				viewObject.transform.localScale = Vector3.zero;
				ld = LeanTween.scale (viewObject, Vector3.one, duration).setEase (LeanTweenType.easeOutBack);
				break;
			case TransitionType.ScaleDown:
				viewObject.transform.localScale = Vector3.one; 
				ld = LeanTween.scale (viewObject, Vector3.zero, duration).setEase (LeanTweenType.easeInBack);
				break;
			// An unmatched type leaves ld null, so no tween runs and neither the view's callbacks
			// nor the caller's callback is invoked.
			default:
				break;
			}

			if (ld != null) {
				ld.setOnComplete (() => {
					OnTweenComplete(tParams);
				});
			}
		}

		// Invoke customer onComplete with target view
		public void OnTweenComplete( TransitionParameters tParams )
		{
			// Null only when neither the view's registered parameters nor the caller supplied a
			// callback.
			if( tParams.onComplete != null )
				tParams.onComplete( tParams.targetView );
		}
	}
}
