// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (life cycle messages are sent by EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject go;

        public GameObject gameObject {
            get { return go; }
            internal set { go = value; }
        }

        public Transform transform { get { return go == null ? null : go.transform; } }

        public override string name {
            get { return go == null ? base.name : go.name; }
            set { if (go != null) go.name = value; else base.name = value; }
        }

        public string tag {
            get { return go.tag; }
            set { go.tag = value; }
        }

        public T GetComponent<T>() { return go.GetComponent<T>(); }

        public Component GetComponent(Type type) { return go.GetComponent(type); }

        public T[] GetComponents<T>() { return go.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component {
        bool isEnabled = true;

        /// <summary>Turning it off or on sends OnDisable/OnEnable while the object is active.</summary>
        public bool enabled {
            get { return isEnabled; }
            set {
                if (isEnabled == value) return;
                isEnabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        internal void SetEnabledSilently(bool value) { isEnabled = value; }

        public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started, onEnableSent;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine up to its first yield now, then once per frame (it stops when the object goes inactive).</summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        /// <summary>
        /// Only a Coroutine handle stops a routine here; Unity also accepts an IEnumerator or a
        /// method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine) {
            if (routine != null && routine.owner == this) routine.Stop();
        }

        /// <summary>
        /// This is internal here, so game code can't call it; Unity's StopAllCoroutines is public.
        /// </summary>
        internal void StopAllCoroutines() {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }
    }
}
