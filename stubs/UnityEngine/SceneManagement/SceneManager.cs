// Stand-in for UnityEngine.SceneManagement: one scene, the one the host lays out.
using System;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene {
        public string name { get { return SceneManager.activeSceneName; } }
        public int buildIndex { get { return 0; } }
        public bool isLoaded { get { return true; } }
        public GameObject[] GetRootGameObjects() { return EngineLoop.RootObjects(); }
    }

    public static class SceneManager {
        internal static string activeSceneName = "Main";

        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return new Scene(); }
    }
}
