using System;
using System.Threading;

namespace BrataRen.Framework.Threading
{
    public static class ThreadUtils
    {
        /// <summary>
        /// Runs the action on a new background thread and returns the started thread. An Interrupt() ends the action
        /// quietly; an exception is logged
        /// rather than ending the process.
        /// </summary>
        public static Thread runOnThread(Action i_action)
        {
            Thread thread = new Thread(() => {
                try {
                    i_action();
                } catch (ThreadInterruptedException) {
                } catch (Exception e) {
                    UnityEngine.Debug.LogError("Thread ended by " + e);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }
    }
}
