/*
 * Output sink for the logger; each plugin is handed the formatter to write with.
 */
namespace BrataRen.Framework.Logger.Plugin
{
    public interface IPlugin
    {
        void Write(LogFormatter i_logFormatter);
    }
}
