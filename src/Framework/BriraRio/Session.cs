namespace BrataRen.Framework.BriraRio.SDK
{
    using UnityEngine;

    /// <summary>
    /// A play session: its index counts the sessions of this install (kept in PlayerPrefs), its time is the start in
    /// Unix milliseconds. A pause longer than SESSION_TIMEOUT_MS starts a new session.
    /// </summary>
    class Session
    {
        private const string PREFS_KEY__SESSION_INDEX = "brirario_session_index";
        internal const long SESSION_TIMEOUT_MS = 30 * 60 * 1000;

        private int index;
        private long sessionTime;
        private long pausedAt = -1;

        public Session()
        {
            StartNew();
        }

        public int GetIndex()
        {
            return index;
        }

        public long GetSessionTime()
        {
            return sessionTime;
        }

        public void StartNew()
        {
            index = PlayerPrefs.GetInt(PREFS_KEY__SESSION_INDEX, 0) + 1;
            PlayerPrefs.SetInt(PREFS_KEY__SESSION_INDEX, index);
            PlayerPrefs.Save();
            sessionTime = Util.GetTime();
            pausedAt = -1;
        }

        public void Pause()
        {
            pausedAt = Util.GetTime();
        }

        /// <summary>Returns true when the pause was long enough to start a new session (which it then starts).</summary>
        public bool Resume()
        {
            bool expired = pausedAt >= 0 && Util.GetTime() - pausedAt > SESSION_TIMEOUT_MS;
            pausedAt = -1;
            if (expired) {
                StartNew();
            }
            return expired;
        }
    }
}
