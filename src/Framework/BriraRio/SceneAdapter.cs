namespace BrataRen.Framework.BriraRio.SDK
{
    using System;
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Hidden, scene-independent object that runs the SDK's coroutines and reports pause and quit.
    /// </summary>
    class SceneAdapter : MonoBehaviour
    {
        private const string OBJECT_NAME = "BriraRioSceneAdapter";

        internal event Action<bool> OnPause;
        internal event Action OnQuit;

        internal static SceneAdapter Create()
        {
            GameObject go = new GameObject(OBJECT_NAME);
            DontDestroyOnLoad(go);
            return go.AddComponent<SceneAdapter>();
        }

        public void AttachCoroutine(IEnumerator i_routine)
        {
            StartCoroutine(i_routine);
        }

        private void OnApplicationPause(bool i_paused)
        {
            if (OnPause != null) {
                OnPause(i_paused);
            }
        }

        private void OnApplicationQuit()
        {
            if (OnQuit != null) {
                OnQuit();
            }
        }
    }
}
