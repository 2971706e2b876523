/*
 * Offers logging entry points whose bodies are empty, so calls through them print nothing. Their
 * arguments are still evaluated by the caller before each call.
 */
namespace BrataRen.Framework.DataBinding.Utils
{
    internal class DBLogger
    {
        public static void LogFormat(string message, params object[] args)
        {
            
        }

        public static void LogWarningFormat(string message, params object[] args)
        {            
        }

        public static void LogWarning(string message)
        {
           
        }        
    }
}
