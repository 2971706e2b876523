using System;
using UnityEngine;

namespace BrataRen.Framework.Core.App
{
    /// <summary>
    /// Passes the engine's OnApplicationPause on to code that is no MonoBehaviour.
    /// </summary>
    public class ApplicationPauseNotifier : MonoBehaviour
    {
        public event Action<bool> OnApplicationPauseStatus;

        void OnApplicationPause(bool i_pauseStatus)
        {
            if (OnApplicationPauseStatus != null) {
                OnApplicationPauseStatus(i_pauseStatus);
            }
        }
    }
}
