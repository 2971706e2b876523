// Stand-in for UnityEngine.SceneManagement: one scene, the one the host lays out; it never changes.
namespace UnityEngine.SceneManagement {
    public struct Scene { }

    public static class SceneManager {
#pragma warning disable 0067
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;
#pragma warning restore 0067
    }
}
