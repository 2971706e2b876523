/*
 * Log severities rise from Verbose (0) to Fatal, followed by a separate Custom level.
 */
namespace BrataRen.Framework.Logger
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Critical,
        Fatal,
        Custom,
    }
}
