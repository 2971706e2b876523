/*
 * Defines the transition settings a view keeps for each direction and the view component that owns
 * them. On Awake a view falls back to its GameObject name as its ID. When its navigation
 * controller is resolved, the view registers itself there, and registration attaches activation
 * handlers to the stored parameter objects.
 */
using System;
using Game.Scripts.Controllers.UI.Panels;
using UnityEngine;

namespace BrataRen.Framework.UI
{
	[Serializable]
	public class TransitionParameters 
	{
		public Vector3 startVal;
		public Vector3 endVal;
		public TransitionController.TransitionType transitionType;
		public System.Action<UIView> onComplete;
		public UIView targetView;
	}
	public class UIView : UIEventDispatcher, IClosableView
	{
		[SerializeField]
		protected TransitionParameters transitionInParams;
		[SerializeField]
		protected TransitionParameters transitionOutParams;
		public string viewId;
		public bool alwaysShow = false;			//Some views will be always visible and can be controlled from some parent view

		public bool IsClosable = true;
		protected virtual void Awake()
		{
			// With no ID set, the transform's name is used, so two unnamed views with the same
			// name end up sharing an ID.
			if (string.IsNullOrEmpty(viewId))
			{
				viewId = transform.name;
			}
			base.Awake();
		}

		protected override void ResolveNavigationController()
		{
			base.ResolveNavigationController();
			uiNavigationController.RegisterView(this);
		}

		protected virtual void Start()
		{
			
		}

		public void SetTransitionInParameters(TransitionController.TransitionType type, Vector3 start, Vector3 end, Action<UIView> onComplete)
		{
			transitionInParams.endVal = end;
			transitionInParams.startVal = start;
			transitionInParams.transitionType = type;
			// Assignment replaces whatever onComplete held, including the activation handlers that
			// RegisterView added.
			transitionInParams.onComplete = onComplete;
			transitionInParams.targetView = this;
		}

		public void SetTransitionOutParameters(TransitionController.TransitionType type, Vector3 start, Vector3 end, Action<UIView> onComplete)
		{
			transitionOutParams.endVal = end;
			transitionOutParams.startVal = start;
			transitionOutParams.transitionType = type;
			transitionOutParams.onComplete = onComplete;
			transitionOutParams.targetView = this;
		}

		/// <summary>
		/// Returns the stored instance, not a copy, so callers that add handlers to its onComplete
		/// change the view's own settings.
		/// </summary>
		public TransitionParameters GetTransitionInParameters()
		{
			return transitionInParams;
		}

		public TransitionParameters GetTransitionOutParameters()
		{
			return transitionOutParams;
		}

		public virtual bool CanClose()
		{
			return true;
		}
	}
}
