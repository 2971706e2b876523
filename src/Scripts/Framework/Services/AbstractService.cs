using BrataRen.Framework.Context;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services
{
    /// <summary>
    /// Base of the framework services: puts the service's context definition into the Context and checks it, and
    /// gives the service a logger named after it.
    /// </summary>
    public abstract class AbstractService : IService
    {
        protected LogWriter logger;

        protected AbstractService(ISubContextDef i_contextDef)
        {
            logger = GGLogger.GetLogWriter(GetType());

            if (i_contextDef != null) {
                i_contextDef.Init();

                string reason;
                if (!i_contextDef.Validate(out reason)) {
                    logger.Critical("Context of " + GetType().Name + " is not valid: " + reason);
                }
            }
        }

        public virtual void Awake() { }

        public virtual void Start() { }

        public virtual void Destroy() { }
    }
}
