using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace BrataRen.Framework.UI
{
	/// <summary>
	/// Keeps every registered view in allViews and the visible stack in navigationViews, where the
	/// last element is the top. Controllers are keyed by view id.
	/// </summary>
	public class UINavigationController : MonoBehaviour
	{
		protected TransitionController transitionController;
		protected List<UIView> allViews = new List<UIView>(); //Holds all registered view
		protected List<UIView> navigationViews; //Holds current stack of views
		protected Dictionary<string, IUIController> uiControllers = new Dictionary<string, IUIController>();
		private UIEventSystem uiEventSystem;
		/// <summary>
		/// Views with a tween still running. Only the transition completion handlers remove
		/// entries.
		/// </summary>
		private List<UIView> inTransition = new List<UIView>();
		public virtual void OnStart()
		{
		}

		/// <summary>
		/// Null when the stack is empty. Relies on Awake having created navigationViews.
		/// </summary>
		protected UIView top
		{
			get
			{
				if (navigationViews.Count > 0)
				{
					return navigationViews[navigationViews.Count - 1];
				}
				return null;
			}
		}

		public bool IsShowingPanel()
		{
			return (top!=null);
		}
		public UIEventSystem EventSystem
		{
			get
			{ 
				if (uiEventSystem == null)
				{
					uiEventSystem = GameObject.FindObjectOfType<UIEventSystem>();
				}
				return uiEventSystem;
			}
		}

		protected virtual void Awake()
		{
			navigationViews = new List<UIView>();
			transitionController = new TransitionController();
		}

		protected virtual void Start()
		{
		}

		protected virtual bool IsInTransition()
		{
			return inTransition.Count > 0;
		}

		/// <summary>
		/// Returns the first controller of type T found while enumerating the dictionary. If
		/// several match, which one is returned is not fixed. Returns default(T) when none match.
		/// </summary>
		public T GetController<T>() where T: IUIController
		{
			foreach (KeyValuePair<string, IUIController> kp in uiControllers)
			{
				if (kp.Value is T)
				{
					return (T)kp.Value;
				}
			}
			return default(T);
		}

		protected IUIController GetController(string viewId)
		{
			foreach(var kp in uiControllers){
				if(string.Equals(kp.Key,viewId)){
					return kp.Value;
				}
			}
			return null;
		}

		// Registers a controller
		public virtual void RegisterController(IUIController controller, string viewId)
		{
			// The first controller registered for an id wins. Later ones are only logged.
			if (!uiControllers.ContainsKey(viewId))
			{
				Debug.LogFormat("Registering controller to view: {0}", viewId);
				uiControllers.Add(viewId, controller);
			}
			else
			{
				Debug.LogFormat("There is already a controller attached to {0}, handle stuff from there, sorry", viewId);
			}
		}

		// Registers a new view
		public virtual void RegisterView(UIView view)
		{
			if ( IsViewRegistered(view) )
			{
				return;
			}  
			Debug.LogFormat("Registering view with ID: {0}", view.viewId);
			allViews.Add(view);
			if (!view.alwaysShow)
			{
				view.gameObject.SetActive(false);
			}

			// These handlers go onto the view's stored parameters, so they run on every later
			// transition in or out. The duplicate check above keeps them from stacking.
			view.GetTransitionInParameters().onComplete += delegate(UIView v) { 
				view.gameObject.SetActive(true);
			};

			view.GetTransitionOutParameters().onComplete += delegate(UIView v) { 
				view.gameObject.SetActive(false);
			};
		}

		// Get a registered view by reference to its ID
		public T GetRegisteredView<T>(string viewId) where T : UIView
		{
			// Returns null when the id is unknown. Throws InvalidCastException if the view found
			// is not a T.
			UIView view = allViews.Find (o => o.viewId.Equals (viewId));
			return (T)view;
		}

		// Returns true if view is registered
		public virtual bool IsViewRegistered(UIView view)
		{
			return allViews.Find (o => o == view) != null;
		}

		protected virtual bool IsViewRegistered(string viewId)
		{
			return allViews.Find (o => o.viewId.Equals(viewId)) != null;
		}

		// Get a registered view given its view ID, can return null
		protected virtual UIView GetRegisteredViewById(string viewId)
		{
			return allViews.Find (o => o.viewId.Equals(viewId));
		}		

		// Push a registered view into the stack of views from its view ID, over the top View.
		public virtual void PushView(string viewId, bool transitionOutTop = false, bool animated = true)
		{
			if (!IsViewRegistered(viewId))
			{
				return;
			}
			Debug.Log("view pushed : " + viewId);
			PushView(GetRegisteredViewById(viewId), false, animated);
		}

		// Push a new AbstractUI into the stack of views, if transitionOut is true it will transition the 
		// previous top view out of the screen, this also activates view's gameobject which might be disabled
		// if it's not captured by default.
		public virtual void PushView(UIView screen, bool transitionOutTop = false, bool animated = true)
		{
			// The old top is sent out before the new view is added. After the Add below, top
			// refers to the pushed screen.
			if (top != null && transitionOutTop)
			{
				AddViewInTransition(top);
				transitionController.TransitionOutView (top, OnTransitionOutComplete);
			}

			IUIController controller = GetController(screen.viewId);
			if (controller != null){
				controller.OnViewAppear();
			}
			// Activated at once so a non-animated push is still visible and an animated one has an
			// active object to tween.
			screen.gameObject.SetActive(true);
			navigationViews.Add(screen);
			if (animated) {
				AddViewInTransition(top);
				transitionController.TransitionInView (top, OnTransitionInComplete);
			}
		}

		// Removes the top View from the stack and transition it out of scene
		public virtual void PopView( )
		{
			if ( navigationViews.Count > 0 ) {
				// An alwaysShow top view cannot be popped, and the stack is left untouched.
				if( top.alwaysShow )
					return;
				
				AddViewInTransition(top);
				// The outgoing view keeps tweening after it is removed from the stack. The view
				// beneath it then becomes top and is transitioned back in.
				transitionController.TransitionOutView(top, OnTransitionOutComplete );

				// Remove top view
				navigationViews.RemoveAt (navigationViews.Count - 1);

				if (navigationViews.Count > 0) {
					AddViewInTransition(top);
					transitionController.TransitionInView(top, OnTransitionInComplete);
				}
			}
		}
		private void AddViewInTransition(UIView view)
		{
			// At most one entry per view, so a single completion clears it.
			if (inTransition.Contains(view))
			{
				return;
			}
			inTransition.Add(view);
		}

		// Transitions out the view with the given ID if it's in the stack. Can optionally perform this operation immediately
		public virtual void CloseView( string viewId, bool immediate = false, bool animated = true ) {
			UIView view = GetViewInStack(viewId);
			if (view == null)
			{
				return;
			}
			if( view.alwaysShow)
                return;

			IUIController controller = GetController(view.viewId);
			if (controller != null){
				controller.OnViewDisappear();
			}
			// Both immediate and non-animated closes skip the tween and deactivate the view
			// directly. The view's registered out-callbacks do not run on that path.
			if (!immediate && animated)
			{
				AddViewInTransition(view);
                transitionController.TransitionOutView(view, OnTransitionOutComplete);
			}
			else
			{
				OnTransitionOutComplete(view);
			}
			// Removes the view wherever it sits in the stack. Views beneath it are not
			// transitioned back in.
			navigationViews.Remove(view);
		}

		// Close the top view
		public virtual void CloseCurrentView()
		{
			if (navigationViews.Count <= 0)
			{
				return;
			}
			UIView view = navigationViews[navigationViews.Count - 1];
			CloseView(view.viewId);
		}

		public UIView CurrentView
		{
			get
			{
				if (navigationViews.Count <= 0)
				{
					return null;
				}
				return navigationViews[navigationViews.Count - 1];
			}
		}

		protected void RemoveViewFromStack(string viewId)
		{
			if (!IsViewInStack(viewId))
			{
				return;
			}
			navigationViews.Remove(GetViewInStack(viewId));

		}

		// Get a View in the stack of all views given its viewId otherwise null
		protected UIView GetViewInStack(string viewId)
		{
			return navigationViews.Find(o => o.viewId == viewId);
		}

		protected void CloseAllViews()
		{
			// Walks all registered views backwards. CloseView ignores those not in the stack and
			// those marked alwaysShow.
			for (int i = allViews.Count-1; i >= 0; i--)
			{
				CloseView(allViews[i].viewId);
			}
		}

		protected bool IsViewInStack(string viewId)
		{
			return GetViewInStack(viewId) != null;
		}

		protected virtual void OnTransitionInComplete(UIView view)
		{
			inTransition.Remove(view);
		}

		protected virtual void OnTransitionOutComplete(UIView view)
		{
			// CloseView also calls this directly for immediate closes.
			view.gameObject.SetActive(false);
			inTransition.Remove(view);
		}
	}
}
