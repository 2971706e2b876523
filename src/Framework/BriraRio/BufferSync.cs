namespace BrataRen.Framework.BriraRio.SDK
{
    using Logger;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// The buffer publicly manages the events array, loading and serializing from file.
    /// Since events can come at unexpected time intervals, here we provide a serializable list for those events.
    /// These events are written in buffer file and are read at initialize, so that in the case where network
    /// connection is lost, events are retained in the buffer to be attempted at the next initialization.
    /// </summary>
    class BufferSync : AbstractBuffer
    {

        LogWriter logger = GGLogger.GetLogWriter(typeof(BufferSync));

        private string m_filename;
        private List<Event> m_buffer = new List<Event>();
        private bool m_isInProgress;
        private SceneAdapter m_adapter;
        private GAConfig m_config;
        //keep track of the status in one place
        private string isSDKOnline = "1";

        #region encryption
        /// <summary>
        /// Hard coded encryption key.
        /// In the future, this second layer of encryption can be moved to the server.
        /// </summary>
        private static readonly string encryptionkey = @"ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Hard coded encryption iv value.
        /// </summary>
        private static readonly byte[] encryptioniv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #endregion

        /// <summary>
        /// Constructor takes a buffer file to use, which will differ per client.
        /// </summary>
        /// <param name="bufferFile">String representing the file name</param>
        public BufferSync(string bufferFile, GAConfig config,  SceneAdapter adapter) : base()
        {
            logger.Info("Buffer created");
            // The file sits under Unity's persistent data path, so queued events survive an app
            // restart.
            m_filename = UnityEngine.Application.persistentDataPath + "/" + bufferFile;
            m_adapter = adapter;
            m_config = config;
            // Loading must come before the first send so that events left over from the last
            // session go out first and in their original order.
            LoadFromFile();
            SendFirstInQueue();
        }

        /// <summary>
        /// The payload is stamped before the event is queued and persisted, so the stored copy
        /// already carries its creation time and the online status at queue time.
        /// </summary>
        override public void Send(Event anEvent)
        {
            EventUtils.AddEventCreateClientTimestampToPayload(anEvent);
            EventUtils.AddOnlineStatusToPayload(anEvent, isSDKOnline);

            m_buffer.Add(anEvent);
            // The event is persisted before sending, so it is kept if the app exits while the
            // request is in flight.
            Persist();
            SendFirstInQueue();
        }
        override public void Persist()
        {
            WriteToFile();
        }
        override public void KickQueue()
        {
            SendFirstInQueue();
        }
        override public void DestroyBuffer()
        {
            //nothing to do here in sync mode
        }

        /// <summary>
        /// Sends th first event
        /// </summary>
        private void SendFirstInQueue()
        {
            // Only the head of the list is ever sent, and only one request is outstanding at a
            // time, which keeps delivery in queue order.
            if (!m_isInProgress && m_buffer.Count > 0)
            {
                // we don't want to send any other events while this event 
                // is being processed
                m_isInProgress = true;

                // we attempt to send the event
                HTTPAdapter.SendEvent(m_adapter, m_config, 
                                      m_buffer[0], OnSuccess, OnFailure);
            }
        }

        /// <summary>
        /// The head is removed only after a confirmed send. Persisting after the removal drops it
        /// from the file, and the next event follows straight away.
        /// </summary>
        private void OnSuccess()
        {
            isSDKOnline = "1";

            m_buffer.RemoveAt(0);
            m_isInProgress = false;
            Persist();
            SendFirstInQueue();
        }
        /// <summary>
        /// The event stays at the head and nothing is resent from here. The next Send or KickQueue
        /// call tries it again.
        /// </summary>
        private void OnFailure()
        {
            isSDKOnline = "0";

            // The online flag is rewritten only when Send already stamped the key, so the retried
            // event reports that it was created while offline.
            if (m_buffer != null && m_buffer[0] != null && 
                m_buffer[0].p != null && 
                m_buffer[0].p.ContainsKey(
                    GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE))
            {
                m_buffer[0].p[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE] = isSDKOnline;
            }
            m_isInProgress = false;
        }

        /// <summary>
        /// Loads Events from file.
        /// </summary>
        private void LoadFromFile()
        {
            // Any failure, such as a missing file or an unparsable line, is logged and ignored.
            // Events read before the failing line remain queued.
            try
            {
                EncryptedLocalReader reader = new EncryptedLocalReader(m_filename, encryptionkey, encryptioniv);
                string line = reader.ReadLine();
                while (line != null)
                {
                    Event anEvent = JsonConvert.DeserializeObject<Event>(line);
                    m_buffer.Add(anEvent);
                    line = reader.ReadLine();
                }
                reader.Close();
            }
            catch (System.Exception e)
            {
                logger.Critical("Failed to load from buffer: " + e);
            }
        }

        /// <summary>
        /// Writes Events to file.
        /// </summary>
        private void WriteToFile()
        {
            // The whole list is written on every call, one JSON object per line, to match the
            // line-by-line read in LoadFromFile. Exceptions here are not caught.
            EncryptedLocalWriter writer = new EncryptedLocalWriter(m_filename, encryptionkey, encryptioniv);
            for (int i = 0; i < m_buffer.Count; i++)
            {
                writer.WriteLine(JsonConvert.SerializeObject(m_buffer[i]));
            }
            writer.Close();
        }

        #region private methods

        private void addEventCreateClientTimestampToPayload(Event i_event)
        {
            if (i_event != null && i_event.p != null)
            {
                i_event.p[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_TIMESTAMP] = i_event.t.ToString();
            }
        }

        private void addOnlineStatusToPayload(Event i_event)
        {
            if (i_event != null && i_event.p != null)
            {
                i_event.p[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE] = isSDKOnline;
            }
        }
        #endregion
    }
}
