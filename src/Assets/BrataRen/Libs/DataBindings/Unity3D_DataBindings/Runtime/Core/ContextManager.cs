/*
 * Keeps a process-wide registry of Contexts keyed by ContextId, reached through the lazily created
 * Inst singleton. A duplicate or unknown id makes registration or deregistration log a warning and
 * return false rather than throw. The indexer returns null for an unknown id.
 * RefreshContextComponents scans the loaded scene for ContextComponents that still have no Context
 * and fills them from the registry. This covers components whose Awake ran before their context
 * was registered.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.Framework.DataBinding.Utils;
using BrataRen.Framework.DataBinding.UnityComponents;

namespace BrataRen.Framework.DataBinding.Core
{
	public class ContextManager
	{
        private Dictionary<string, Context> registeredContexts = new Dictionary<string, Context>();

        public void RefreshContextComponents()
        {
            ContextComponent[] contextComponents = GameObject.FindObjectsOfType<ContextComponent>();
            foreach (var contextComponent in contextComponents)
            {
                // Components that already hold a context are left untouched, so repeated calls
                // only fill gaps.
                if(contextComponent.Context != null) { continue; }

                var context = this[contextComponent.GetTargetContextId()];
                if (context != null)
                {
                    DBLogger.LogFormat("Found and registered context with name: {0} in ContextManager", contextComponent.GetTargetContextId());
                    contextComponent.Context = context;
                }
            }
        }

        public bool RegisterContext(Context context)
        {
            // The key comes from the context itself, so of two contexts sharing a ContextId only
            // the first is registered.
            if (registeredContexts.ContainsKey(context.ContextId))
            {
                DBLogger.LogWarning(string.Format("Warning: Context with id: {0} has already been registered.", context.ContextId));
                return false;
            }

            registeredContexts.Add(context.ContextId, context);
            return true;
        }


        public bool DeregisterContext(string id)
        {
            if (!registeredContexts.ContainsKey(id))
            {
                DBLogger.LogWarning(string.Format("Warning: Context with id: {0} has not been registered.", id));
                return false;
            }

            registeredContexts.Remove(id);
            return true;
        }

        public Context this[string id]
        {
            get
            {
                if (!registeredContexts.ContainsKey(id)) { return null; }
                return registeredContexts[id];
            }
        }

        private static ContextManager contextManager;
        public static ContextManager Inst
        {
            get { return contextManager != null ? contextManager : (contextManager = new ContextManager()); }
        }

    }
}
