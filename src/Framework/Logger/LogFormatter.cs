using System;

namespace BrataRen.Framework.Logger
{
    /// <summary>
    /// One log record: who wrote it, at which level, and how it reads as a line.
    /// </summary>
    public class LogFormatter
    {
        public readonly string Tag;
        public readonly LogLevel Level;
        public readonly string Message;
        public readonly string ColorHex;
        public readonly DateTime Time;

        public LogFormatter(string i_tag, LogLevel i_level, string i_message, string i_colorHex = null)
        {
            Tag = i_tag;
            Level = i_level;
            Message = i_message;
            ColorHex = i_colorHex;
            Time = DateTime.Now;
        }

        public string Format()
        {
            string line = string.Format("[{0:HH:mm:ss.fff}][{1}][{2}] {3}", Time, Level.ToString().ToUpperInvariant(), Tag, Message);
            return string.IsNullOrEmpty(ColorHex) ? line : string.Format("<color={0}>{1}</color>", ColorHex, line);
        }
    }
}
