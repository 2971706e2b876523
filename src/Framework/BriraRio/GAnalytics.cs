namespace BrataRen.Framework.BriraRio.SDK
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using BrataRen.Framework.Logger;
    using Newtonsoft.Json;
    using UnityEngine;

    /// <summary>
    /// Core of the SDK: builds the events of the session and hands them to the buffer, which keeps them on disk and
    /// sends them one at a time. Tracks INSTALL on the first run and LOGIN at each session start.
    /// </summary>
    class GAnalytics
    {
        private const string BUFFER_FILE = "brirario_events.buf";
        private const string PREFS_KEY__INSTALL_TRACKED = "brirario_install_tracked";
        private const string BUFFER_KEY = @"ENCRYPTION_KEY_PLACEHOLDER";
        private static readonly byte[] BUFFER_IV = new byte[16];

        private static LogWriter logger = GGLogger.GetLogWriter(typeof(GAnalytics));

        internal GAConfig config;

        private readonly SceneAdapter sceneAdapter;
        private readonly Session session;
        private AbstractBuffer buffer;
        private bool destroyed;

        public GAnalytics(GAConfig i_config)
        {
            config = i_config;
            sceneAdapter = SceneAdapter.Create();
            sceneAdapter.OnPause += onPause;
            sceneAdapter.OnQuit += onQuit;
            session = new Session();

            string path = Application.persistentDataPath + "/" + BUFFER_FILE;
            if (!File.Exists(path)) {
                new EncryptedLocalWriter(path, BUFFER_KEY, BUFFER_IV).Close();
            }
            if (config.bufferType == BufferType.ASYNC) {
                buffer = new BufferAsync(BUFFER_FILE, config, sceneAdapter);
            } else {
                buffer = new BufferSync(BUFFER_FILE, config, sceneAdapter);
            }

            if (PlayerPrefs.GetInt(PREFS_KEY__INSTALL_TRACKED, 0) == 0) {
                track(EventType.INSTALL, null, null, 0);
                PlayerPrefs.SetInt(PREFS_KEY__INSTALL_TRACKED, 1);
                PlayerPrefs.Save();
            }
            track(EventType.LOGIN, null, null, 0);
        }

        public void TrackEvent(string i_eventName, Dictionary<string, string> i_parameters)
        {
            track(EventType.EVENT, i_parameters, i_eventName, 0);
        }

        public void TrackRevenue(int i_amount, Dictionary<string, string> i_parameters)
        {
            track(EventType.REVENUE, i_parameters, null, i_amount);
        }

        /// <summary>Builds a SERVER_REVENUE event for the receipt verifier to forward; it is not sent from here.</summary>
        public Event CreateServerRevenueEvent(int i_amount, Dictionary<string, string> i_parameters)
        {
            return createEvent(EventType.SERVER_REVENUE, i_parameters, null, i_amount);
        }

        public void TrackAttribution(string i_attributionId, string i_idfa, string i_userId)
        {
            if (destroyed) {
                return;
            }
            string json = JsonConvert.SerializeObject(new Dictionary<string, string>() {
                { "a", config.ApplicationId },
                { "u", i_userId },
                { "attribution_id", i_attributionId },
                { "idfa_gaid", i_idfa },
                { "t", Util.GetTime().ToString() }
            });
            HTTPAdapter.PostJson(sceneAdapter, config.AttributionEndPoint, json,
                () => logger.Info("Attribution sent."),
                () => logger.Warning("Attribution could not be sent."));
        }

        /// <summary>Stops the buffer, deletes the events kept on disk and tracks nothing more.</summary>
        public void DestroyAnalyticsData()
        {
            if (destroyed) {
                return;
            }
            destroyed = true;
            buffer.DestroyBuffer();
            string path = Application.persistentDataPath + "/" + BUFFER_FILE;
            if (File.Exists(path)) {
                File.Delete(path);
            }
            PlayerPrefs.DeleteKey(PREFS_KEY__INSTALL_TRACKED);
            logger.Info("Analytics data destroyed.");
        }

        private void track(EventType i_type, Dictionary<string, string> i_parameters, string i_eventName, int i_amount)
        {
            if (destroyed) {
                logger.Info("Analytics data was destroyed; event not tracked.");
                return;
            }
            Event anEvent = createEvent(i_type, i_parameters, i_eventName, i_amount);
            if (anEvent != null) {
                buffer.Send(anEvent);
            }
        }

        private Event createEvent(EventType i_type, Dictionary<string, string> i_parameters, string i_eventName, int i_amount)
        {
            // the factory adds the context payload into the dictionary, so it gets a copy of the caller's
            Dictionary<string, string> payload = i_parameters != null ? new Dictionary<string, string>(i_parameters) : new Dictionary<string, string>();
            try {
                return EventFactory.CreateEvent(session, i_type, payload, i_eventName, i_amount, config);
            } catch (Exception e) {
                logger.Critical("Event " + (i_eventName ?? i_type.ToString()) + " could not be created: " + e);
                return null;
            }
        }

        private void onPause(bool i_paused)
        {
            if (destroyed) {
                return;
            }
            if (i_paused) {
                session.Pause();
                buffer.Persist();
            } else {
                if (session.Resume()) {
                    track(EventType.LOGIN, null, null, 0);
                }
                buffer.KickQueue();
            }
        }

        private void onQuit()
        {
            if (!destroyed) {
                buffer.Persist();
            }
        }
    }
}
