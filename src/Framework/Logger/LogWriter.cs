/*
 * Named logger that formats each message with LogFormatter and sends it to the Unity console by
 * level. Warning goes to LogWarning, Critical and Fatal go to LogError, and every other level goes
 * to plain Log. The constructor is internal, so instances are made only inside this assembly.
 */
namespace BrataRen.Framework.Logger
{
    /// <summary>
    /// A named log sink: writes each record to the engine console.
    /// </summary>
    public class LogWriter
    {
        public readonly string Name;

        internal LogWriter(string i_name)
        {
            Name = i_name;
        }

        public void Debug(string i_message) { Log(LogLevel.Debug, i_message); }

        public void Info(string i_message) { Log(LogLevel.Info, i_message); }

        public void Warning(string i_message) { Log(LogLevel.Warning, i_message); }

        public void Critical(string i_message) { Log(LogLevel.Critical, i_message); }

        public void Log(LogLevel i_level, string i_message, string i_colorHex = null)
        {
            // The color hex is only handed to the formatter; the four shortcut methods above
            // always pass null.
            string line = new LogFormatter(Name, i_level, i_message, i_colorHex).Format();
            switch (i_level) {
                case LogLevel.Warning:
                    UnityEngine.Debug.LogWarning(line);
                    break;
                case LogLevel.Critical:
                case LogLevel.Fatal:
                    UnityEngine.Debug.LogError(line);
                    break;
                default:
                    UnityEngine.Debug.Log(line);
                    break;
            }
        }
    }
}
