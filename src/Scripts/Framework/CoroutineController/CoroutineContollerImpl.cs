/*
 * ICoroutineController that hands each coroutine to SceneAttachment, so it runs on a hidden object
 * kept across scene loads; stopping a null handle does nothing.
 */
using System.Collections;
using BrataRen.Framework.SceneAttach;
using UnityEngine;

namespace BrataRen.Framework.CoroutineController
{
    /// <summary>
    /// Runs coroutines on the scene's hidden SceneAttachment object.
    /// </summary>
    public class CoroutineContollerImpl : ICoroutineController
    {
        public Coroutine Start(IEnumerator enumerator)
        {
            return SceneAttachment.AttachCoroutine(enumerator);
        }

        public void Stop(Coroutine coroutine)
        {
            SceneAttachment.KillCoroutine(coroutine);
        }
    }
}
