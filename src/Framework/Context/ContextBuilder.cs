using System;

namespace BrataRen.Framework.Context
{
    /// <summary>
    /// Fluent writer of the Context: BeginContext(name), PutData(...)..., EndContext(), and again.
    /// </summary>
    public class ContextBuilder
    {
        private readonly Context context;
        private string currentContext;

        private ContextBuilder(Context i_context)
        {
            context = i_context;
        }

        public static ContextBuilder Create()
        {
            return new ContextBuilder(Context.GetInstance());
        }

        public ContextBuilder BeginContext(string i_contextName)
        {
            if (string.IsNullOrEmpty(i_contextName)) {
                throw new ArgumentException("Context name is empty.");
            }
            if (currentContext != null) {
                throw new InvalidOperationException("Context '" + currentContext + "' is not ended before '" + i_contextName + "' begins.");
            }
            currentContext = i_contextName;
            context.CreateContext(i_contextName);
            return this;
        }

        /// <summary>
        /// Puts a value into the open context. With i_overwrite false a value that is already there is kept, so
        /// what the game sets first wins over a package's default.
        /// </summary>
        public ContextBuilder PutData(string i_key, object i_value, bool i_overwrite)
        {
            if (currentContext == null) {
                throw new InvalidOperationException("PutData('" + i_key + "') outside BeginContext/EndContext.");
            }
            context.SetData(currentContext, i_key, i_value, i_overwrite);
            return this;
        }

        public ContextBuilder EndContext()
        {
            currentContext = null;
            return this;
        }
    }
}
