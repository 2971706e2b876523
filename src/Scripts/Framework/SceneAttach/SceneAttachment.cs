/*
 * Keeps one hidden SceneAttachmentBehaviour, created on first need and kept across scene loads,
 * and routes coroutine starts and pause listeners to it. Adding goes through the creating
 * property. Killing and removing use the field, so they never create the object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BrataRen.Framework.SceneAttach
{
    /// <summary>
    /// Lets code that is no MonoBehaviour run coroutines and hear the application pause, through one hidden object
    /// that lives across scenes.
    /// </summary>
    public static class SceneAttachment
    {
        private static SceneAttachmentBehaviour behaviour;

        /// <summary>
        /// Unity's overloaded == makes a destroyed component compare equal to null, so a destroyed
        /// object is replaced by a new one on the next use.
        /// </summary>
        private static SceneAttachmentBehaviour Behaviour {
            get {
                if (behaviour == null) {
                    GameObject gameObject = new GameObject("SceneAttachment");
                    gameObject.hideFlags = HideFlags.HideInHierarchy;
                    UnityEngine.Object.DontDestroyOnLoad(gameObject);
                    behaviour = gameObject.AddComponent<SceneAttachmentBehaviour>();
                }
                return behaviour;
            }
        }

        public static Coroutine AttachCoroutine(IEnumerator i_routine)
        {
            return Behaviour.StartCoroutine(i_routine);
        }

        public static void KillCoroutine(Coroutine i_coroutine)
        {
            if (i_coroutine != null && behaviour != null) {
                behaviour.StopCoroutine(i_coroutine);
            }
        }

        public static void AddPauseListener(Action<bool> i_listener)
        {
            Behaviour.OnPause += i_listener;
        }

        public static void RemovePauseListener(Action<bool> i_listener)
        {
            if (behaviour != null) {
                behaviour.OnPause -= i_listener;
            }
        }
    }

    /// <summary>The hidden component behind SceneAttachment.</summary>
    public class SceneAttachmentBehaviour : MonoBehaviour
    {
        public event Action<bool> OnPause;

        /// <summary>
        /// Called by Unity when the app pauses or resumes; each listener gets the paused flag.
        /// </summary>
        void OnApplicationPause(bool i_paused)
        {
            if (OnPause != null) {
                OnPause(i_paused);
            }
        }
    }
}
