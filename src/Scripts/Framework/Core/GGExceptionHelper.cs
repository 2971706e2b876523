using System;

namespace BrataRen.Framework.Core
{
    public static class GGExceptionHelper
    {
        public enum ErrorCode
        {
            ILLEGAL_STATE
        }

        /// <summary>
        /// Builds the exception for the error code; the message names the source type and the given arguments.
        /// </summary>
        public static Exception CreateException(ErrorCode i_code, Type i_source, string[] i_args)
        {
            string source = i_source != null ? i_source.FullName : "unknown";
            string args = i_args != null && i_args.Length > 0 ? string.Join(", ", i_args) : string.Empty;
            switch (i_code) {
                case ErrorCode.ILLEGAL_STATE:
                default:
                    string message = ("Illegal state in " + CoreConsts.EXCEPTION__MESSAGE__SOURCE_KEY + ": {0}").Replace(CoreConsts.EXCEPTION__MESSAGE__SOURCE_KEY, source);
                    return new InvalidOperationException(string.Format(message, args));
            }
        }
    }
}
