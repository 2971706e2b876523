/*
 * A scene component base that, on Awake, looks up a UINavigationController and gives subclasses
 * access to it and to its event system. Subclasses can override how the controller is found and
 * what SendUIEvent does, which here does nothing.
 */
using UnityEngine;

namespace BrataRen.Framework.UI {
    public class UIEventDispatcher : MonoBehaviour {
        protected UINavigationController uiNavigationController;

        protected UIEventSystem EventSystem
        {
            get {
                // If no controller was found, uiNavigationController is null and this getter
                // throws.
                return uiNavigationController.EventSystem;
            }
        }

        protected UINavigationController NavController
        {
            get {
                return uiNavigationController;
            }
        }

        protected T GetNavController<T>()
        {
            return (T) System.Convert.ChangeType( uiNavigationController, typeof(T));
        }

        protected virtual void Awake()
        {
            // Runs before any getter is used, so subclasses overriding Awake should call the base.
            ResolveNavigationController();
        }

        protected virtual void ResolveNavigationController()
        {
            // FindObjectOfType returns null when no active object of this type exists in the
            // scene.
            uiNavigationController = GameObject.FindObjectOfType<UINavigationController>();
        }

        protected virtual void SendUIEvent(string eventName, object senderObj, object payload)
        {
        }
    }
}
