namespace BrataRen.Framework.CoroutineController
{
    using System.Collections;
    using UnityEngine;

    using BrataRen.Framework.Context;

    public interface ICoroutineController
    {
        /// <summary>
        /// Starts a coroutine.
        /// </summary>
        /// <param name="enumerator">The enumerator instance to start coroutine from.</param>
        Coroutine Start(IEnumerator enumerator);

        /// <summary>
        /// Stops a coroutine.
        /// </summary>
        /// <param name="coroutine">The coroutine instance to stop.</param>
        void Stop(Coroutine coroutine);
    }
}
