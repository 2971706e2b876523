// Stand-in for Unity's Android bridge (AndroidJavaClass/AndroidJavaObject) and UnityException. This is not an Android
// player, so creating a Java object fails as it does off Android.
using System;

namespace UnityEngine {
    public class UnityException : SystemException {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class AndroidJavaObject : IDisposable {
        public AndroidJavaObject(string className, params object[] args) {
            throw new UnityException("AndroidJavaObject is only available on Android: " + className);
        }

        internal AndroidJavaObject() { }

        public T Call<T>(string methodName, params object[] args) { throw new UnityException("Android only"); }
        public void Call(string methodName, params object[] args) { throw new UnityException("Android only"); }
        public T Get<T>(string fieldName) { throw new UnityException("Android only"); }
        public T GetStatic<T>(string fieldName) { throw new UnityException("Android only"); }
        /// <summary>
        /// This does nothing here because no Java reference is ever held. Unity's version releases
        /// the Java-side reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) {
            throw new UnityException("AndroidJavaClass is only available on Android: " + className);
        }
    }
}
