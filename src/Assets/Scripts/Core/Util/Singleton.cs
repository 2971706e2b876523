using UnityEngine;

namespace BrataRen.CityMerge
{
    /// <summary>
    /// One component of type T for the whole app: the one in the scene, or else one made on first use.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T inst;

        public static T Inst {
            get {
                if (inst == null) {
                    inst = FindObjectOfType<T>();
                }
                if (inst == null) {
                    GameObject gameObject = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(gameObject);
                    inst = gameObject.AddComponent<T>();
                }
                return inst;
            }
        }

        protected virtual void Awake()
        {
            if (inst == null) {
                inst = this as T;
            } else if (inst != this) {
                Destroy(this);
            }
        }
    }
}
