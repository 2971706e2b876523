// Stands in for UnityEngine.Events (UnityAction delegates, UnityEvent with runtime listeners and prefab-wired persistent calls).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// A call wired in the scene or prefab (Unity's inspector): the public method of that name on the target (or on
    /// its component of that type), with no argument or with the event's own arguments.
    /// </summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string type;
        [SerializeField] internal string method;

        private object Receiver()
        {
            if (target == null || string.IsNullOrEmpty(type)) {
                return target;
            }
            var owner = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (owner == null || target.GetType().FullName == type || target.GetType().Name == type) {
                return target;
            }
            foreach (var c in owner.GetComponents<Component>()) {
                if (c.GetType().FullName == type || c.GetType().Name == type) {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Unity's persistent calls also have a call state that can switch them off, and they can
        /// pass a fixed argument set in the inspector. Here every wired call runs, with either no
        /// argument or the event's own arguments.
        /// </summary>
        internal void Invoke(object[] args)
        {
            object receiver = Receiver();
            if (receiver == null || string.IsNullOrEmpty(method)) {
                return;
            }
            // The method is chosen by name on every call: a public overload whose parameters
            // accept the event's arguments wins, and otherwise the first parameterless one is
            // used. Unity instead stores the chosen signature with the call.
            MethodInfo found = null;
            foreach (var m in receiver.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
                if (m.Name != method) {
                    continue;
                }
                var ps = m.GetParameters();
                if (ps.Length == 0 && found == null) {
                    found = m;
                } else if (ps.Length == args.Length && ps.Length > 0 && Matches(ps, args)) {
                    found = m;
                    break;
                }
            }
            if (found == null) {
                Debug.LogError("UnityEvent: no method " + method + " on " + receiver);
                return;
            }
            try {
                found.Invoke(receiver, found.GetParameters().Length == 0 ? null : args);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        private static bool Matches(ParameterInfo[] ps, object[] args)
        {
            for (int i = 0; i < ps.Length; i++) {
                if (args[i] != null ? !ps[i].ParameterType.IsInstanceOfType(args[i]) : ps[i].ParameterType.IsValueType) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Persistent calls (wired in a prefab) run first, then the runtime listeners present when Invoke starts, in the
    /// order added. RemoveAllListeners removes runtime listeners only.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> calls = new List<PersistentCall>();

        [NonSerialized]
        private List<Delegate> m_Listeners;

        private List<Delegate> listeners {
            get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); }
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null) {
                listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            listeners.RemoveAll(x => x.Equals(d));
        }

        /// <summary>Runs the persistent calls with the event's arguments, then hands back the runtime listeners to call.</summary>
        protected Delegate[] Prepare(params object[] args)
        {
            var runtime = listeners.ToArray();
            if (calls != null) {
                foreach (var call in calls.ToArray()) {
                    call.Invoke(args);
                }
            }
            return runtime;
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (var d in Prepare()) {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var d in Prepare(arg0)) {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
