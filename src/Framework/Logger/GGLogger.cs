/*
 * Keeps one LogWriter per name in a locked dictionary, so every request for a name, from any
 * thread, gets the same writer. The global alias lets every file in the project call it as
 * MelvoLia.
 */
global using MelvoLia = BrataRen.Framework.Logger.GGLogger;

using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Logger
{
    /// <summary>
    /// Hands out one LogWriter per name (MelvoLia is the older name of this class).
    /// </summary>
    public static class GGLogger
    {
        public const string DEFAULT_MOCK_LOG_COLOR = "#00bfff";

        private static readonly Dictionary<string, LogWriter> writers = new Dictionary<string, LogWriter>();

        /// <summary>
        /// Keys by the short type name, so two types with the same Name in different namespaces
        /// share one writer.
        /// </summary>
        public static LogWriter GetLogWriter(Type i_type)
        {
            return GetLogWriter(i_type.Name);
        }

        public static LogWriter GetLogWriter(string i_name)
        {
            lock (writers) {
                LogWriter writer;
                if (!writers.TryGetValue(i_name, out writer)) {
                    writer = new LogWriter(i_name);
                    writers.Add(i_name, writer);
                }
                return writer;
            }
        }
    }
}
