// Stand-in for Entitas.Unity (0.3x): the GameObject destroy helper of the visual debugging module.
using UnityEngine;

namespace Entitas.Unity.VisualDebugging {

    public static class GameObjectDestroyExtension {

        public static void DestroyGameObject(this GameObject gameObject) {
            Object.Destroy(gameObject);
        }
    }
}
