/*
 * Runs a web request as a coroutine and reports through callbacks: reject if the request is still
 * unfinished after ten seconds, resolve if it finishes without an error. A finished request with
 * an error starts a fresh coroutine with the same arguments instead.
 */
using BrataRen.Framework.SceneAttach;
using System;
using System.Collections;
using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace Game.Scripts.Controllers
{
    public class ConnectionController
    {
        private double CONNECTION_TIMEOUT = 10.0D;
        private bool _isConnected;
        private float _timer;
        private static ConnectionController _instance;

        public static ConnectionController Instance
        {
            get
            {
                return _instance != null ? _instance : new ConnectionController();
            }
        }

        public IEnumerator Connect(string url, Action resolve, Action reject, byte[] postData = null)
        {
            WWW www;
            if (postData == null)
            {
                www = new WWW(url);
            }
            else
            {
                www = new WWW(url, postData);
            }

            while (!www.isDone)
            {
                // Unscaled time keeps the limit running while timeScale is zero. The field is only
                // ever added to, so time from earlier runs on this instance counts toward the
                // limit.
                _timer += Time.unscaledDeltaTime;
                if (_timer > CONNECTION_TIMEOUT)
                {
                    www.Dispose();
                    reject();
                    yield break;
                }
                yield return null;
            }
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                resolve();
            }
            else
            {
                SceneAttachment.AttachCoroutine(Connect(url, resolve, reject, postData));
            }
            www.Dispose();
        }
    }
}
