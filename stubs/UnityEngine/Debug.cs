// Stand-in for UnityEngine.Debug: the log goes to standard error.
using System;

namespace UnityEngine {
    public static class Debug {
        /// <summary>When false, Log and LogWarning are not written (errors always are). The host may set it.</summary>
        public static bool verbose = true;

        public static bool isDebugBuild { get { return false; } }

        static void Write(string prefix, object message, bool always) {
            if (!verbose && !always) return;
            Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message, false); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args), false); }
        public static void LogWarning(object message) { Write("Warning: ", message, false); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args), false); }
        public static void LogError(object message) { Write("Error: ", message, true); }
        public static void LogException(Exception exception) { Write("Exception: ", exception, true); }
    }
}
