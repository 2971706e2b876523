namespace BrataRen.Framework.BriraRio.SDK
{
    using Collections.Concurrent;
    using Logger;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using UnityEngine;
    using Threading;

    /// <summary>
    /// The buffer publicly manages the events array, loading and serializing from file.
    /// Since events can come at unexpected time intervals, here we provide a serializable list for those events.
    /// These events are written in buffer file and are read at initialize, so that in the case where network
    /// connection is lost, events are retained in the buffer to be attempted at the next initialization.
    /// </summary>
    class BufferAsync : AbstractBuffer
    {
        LogWriter logger = GGLogger.GetLogWriter(typeof(BufferAsync));

        //properties
        private string m_filename;
        /// <summary>
        /// Events not yet confirmed sent, oldest first. Only m_buffer[0] is ever sent, and it
        /// leaves the list only through a REMOVE_HEAD task.
        /// </summary>
        private volatile List<Event> m_buffer = new List<Event>();
        /// <summary>
        /// True while a request is in flight, from SendFirstInQueue until OnSuccess or OnFailure.
        /// While it is true, new tasks go to waitTaskQueue.
        /// </summary>
        private bool m_isInProgress;

        //comp
        private SceneAdapter m_adapter;
        //configuration provider
        private GAConfig m_config;

        //async processing
        private volatile ConcurrentQueue<BufferTask> taskQueue;
        /// <summary>
        /// Holds tasks queued while a send is in flight, so they cannot run before its result is
        /// known. They are moved to taskQueue in order afterwards.
        /// </summary>
        private volatile ConcurrentQueue<BufferTask> waitTaskQueue;
        /// <summary>
        /// Drained before taskQueue. OnSuccess uses it so the sent head is removed and persisted
        /// before any other task runs.
        /// </summary>
        private volatile ConcurrentQueue<BufferTask> priorityTaskQueue;
        private Thread taskQueueThread;

        //guards file access
        private readonly object syncLock = new object();

        //async processing flags
        //this flag controls the taskQueueThread
        private bool m_queueRunning = false;
        //this flag controls if send event should be sent if the queue is on thread and we reach the syncLock
        private bool m_isWriteFileInProgress = false;
        //this flag cotrols if send event should be sent if coroutine is constantly monitoring
        private bool m_processSendEvent = false;

        /// <summary>
        /// Hard coded encryption key.
        /// In the future, this second layer of encryption can be moved to the server.
        /// </summary>
        private static readonly string encryptionkey = @"ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Hard coded encryption iv value.
        /// </summary>
        private static readonly byte[] encryptioniv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #region public

        /// <summary>
        /// Constructor takes a buffer file to use, which will differ per client.
        /// </summary>
        /// <param name="i_BufferFile">String representing the file name</param>
        public BufferAsync(string i_bufferFile, GAConfig i_config, SceneAdapter i_adapter) : base()
        {
            logger.Info("Buffer created...");
            // One file per client, kept under the persistent data folder so unsent events survive
            // restarts.
            m_filename = Application.persistentDataPath + "/" + i_bufferFile;
            m_adapter = i_adapter;
            m_config = i_config;

            taskQueue = new ConcurrentQueue<BufferTask>();
            waitTaskQueue = new ConcurrentQueue<BufferTask>();
            priorityTaskQueue = new ConcurrentQueue<BufferTask>();

            // Loaded before the thread starts, so no task sees a half-filled buffer. Loaded events
            // wait until a Send or KickQueue queues a SEND.
            LoadFromFile();

            //start the TaskQueueThread
            startProcessingTaskQueue();

            //start the coroutine checker
            startProcessingSendTasksInQueue();
        }

        /// <summary>
        /// Adds an event and sends since it is async.
        /// </summary>
        /// <param name="anEvent">Event to be added.</param>
        override public void Send(Event anEvent)
        {
            // The event is added and written to disk before the send is tried, so it stays on file
            // if the request never completes. The SEND sends the oldest event, which may not be
            // this one.
            enqueueAddEventToBufferTask(anEvent);
            enqueuePersistBufferTask();
            enqueueSendFirstOneInQueueTask();
        }

        /// <summary>
        /// Pushes the persist task at the end of the current task queue.
        /// </summary>
        override public void Persist()
        {
            enqueuePersistBufferTask();
        }

        /// <summary>
        /// Assures the buffer is still on, add another kicker at the end of the current task queue.
        /// </summary>
        override public void KickQueue()
        {
            // An empty buffer queues nothing. Otherwise this retries the head after a failure,
            // since OnFailure queues no retry itself.
            if (m_buffer.Count > 0)
            {
                enqueueSendFirstOneInQueueTask();
            }
        }

        override public void DestroyBuffer()
        {
            m_isInProgress = false;
            //stop the checker coRoutine
            stopProcessingTaskQueue();
            //move all events from the waitTaskQueue to the taskQueue
            moveWaitTaskQueueToTaskQueue();
            //run till the taskQueue is empty
            while (taskQueue.Count > 0)
            {
                // Runs the remaining tasks here. The SEND hold is ignored, PERSIST writes nothing,
                // and SEND only sets a flag the coroutine stops reading once m_queueRunning is
                // false.
                processNextTask(true);
            }
            int ticks = 0;
            // Waits for any write still holding the flag, then writes the final buffer once. This
            // covers the PERSIST tasks skipped above.
            while (true)
            {
                if (!m_isWriteFileInProgress)
                {
                    WriteToFile();
                    logger.Info("BufferTaskQueue destroyed after ticks: " + ticks);
                    break;
                }
                ticks++;
            }
        }

        #endregion

        #region private Send

        /// <summary>
        /// Sends th first event
        /// </summary>
        private void SendFirstInQueue()
        {
            // At most one request is in flight: m_isInProgress blocks a second send until the
            // first resolves.
            if (!m_isInProgress && m_buffer.Count > 0)
            {
                // we don't want to send any other events while this event
                // is being processed
                m_isInProgress = true;
                // we attempt to send the event
                HTTPAdapter.SendEvent(m_adapter, m_config, m_buffer[0],
                                      () => { lock (syncLock) OnSuccess(); }, OnFailure);
            }
            else
            {
                m_processSendEvent = false;
            }
        }

        /// <summary>
        /// Runs under syncLock, so the task thread cannot take a task between these steps. Both
        /// flags are cleared, so new tasks go to taskQueue and the thread resumes.
        /// </summary>
        private void OnSuccess()
        {
            m_config.SetSDKOnline();
            m_isInProgress = false;
            m_processSendEvent = false;
            // we move the task to remove the sent event, to the front of the queue of tasks 
            priorityTaskQueue.Enqueue(new BufferTask(BufferTaskType.REMOVE_HEAD, null));
            priorityTaskQueue.Enqueue(new BufferTask(BufferTaskType.PERSIST, null));
            //we start again, after the current task which sends Events are done
            moveWaitTaskQueueToTaskQueue();

            // m_buffer still counts the sent head here, because REMOVE_HEAD has not run yet. With
            // one event, Count is 1 and a SEND is queued. It runs after the removal, finds the
            // list empty and sends nothing.
            if (m_buffer.Count > 0)
            {
                enqueueSendFirstOneInQueueTask();
            }
        }

        /// <summary>
        /// The head stays in the buffer for a later retry. Nothing is queued here, so it waits for
        /// the next Send or KickQueue.
        /// </summary>
        private void OnFailure()
        {
            m_config.SetSDKOffline();

            // The head's online flag is overwritten with the state after SetSDKOffline, so the
            // retried event carries it.
            if (m_buffer != null && m_buffer[0] != null && m_buffer[0].p != null)
            {
                m_buffer[0].p[GAConfig.ANALYTICS_EVENT_PAYLOAD_KEY__EVENT_CREATE_IS_CLIENT_ONLINE] = m_config.IsSDKOnline;
            }
            m_isInProgress = false;
            m_processSendEvent = false;
            //we start again, after the current tasks are done
            moveWaitTaskQueueToTaskQueue();
        }

        #endregion

        #region Private Persistence

        /// <summary>
        /// Loads Events from file.
        /// </summary>
        private void LoadFromFile()
        {
            // Each line is one JSON event. A missing or unreadable file is logged, and the buffer
            // keeps the events read before the failure. The reader is closed either way.
            lock (syncLock)
            {
                EncryptedLocalReader reader = null;
                try
                {
                    reader = new EncryptedLocalReader(m_filename, encryptionkey, encryptioniv);
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        Event anEvent = JsonConvert.DeserializeObject<Event>(line);
                        m_buffer.Add(anEvent);
                        line = reader.ReadLine();
                    }
                }
                catch (System.Exception e)
                {
                    logger.Critical("Failed to load from buffer: " + e);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes Events to file.
        /// </summary>
        private void WriteToFile()
        {
            // Rewrites the whole file from m_buffer, so an empty buffer leaves a file with no
            // events and sent events don't reload. The flag is cleared in finally even if writing
            // throws.
            lock (syncLock)
            {
                m_isWriteFileInProgress = true;
                try
                {
                    EncryptedLocalWriter writer = new EncryptedLocalWriter(m_filename, encryptionkey, encryptioniv);
                    for (int i = 0; i < m_buffer.Count; i++)
                    {
                        writer.WriteLine(JsonConvert.SerializeObject(m_buffer[i]));
                    }
                    writer.Close();
                }
                finally
                {
                    m_isWriteFileInProgress = false;
                }
            }
        }

        #endregion

        #region Private Task Queue

        /// <summary>
        /// Creates a Persist task to come after the current processing task.
        /// </summary>
        private void enqueuePersistBufferTask()
        {
            // While a request is in flight, tasks wait in waitTaskQueue until OnSuccess or
            // OnFailure moves them. The other enqueue methods follow the same rule.
            if (!m_isInProgress)
            {
                taskQueue.Enqueue(new BufferTask(BufferTaskType.PERSIST, null));
            }
            else
            {
                waitTaskQueue.Enqueue(new BufferTask(BufferTaskType.PERSIST, null));
            }
        }

        /// <summary>
        /// Creates an Add Event task to come after the current processing task.
        /// </summary>
        /// <param name="i_event">Event to process, will add to the local buffer.</param>
        private void enqueueAddEventToBufferTask(Event i_event)
        {
            if (!m_isInProgress)
            {
                taskQueue.Enqueue(new BufferTask(BufferTaskType.ADD, i_event));
            }
            else
            {
                waitTaskQueue.Enqueue(new BufferTask(BufferTaskType.ADD, i_event));
            }
        }

        /// <summary>
        /// Creates a Remove Head task to come after the current processing task.
        /// </summary>
        private void enqueueRemoveHeadFromBufferTask()
        {
            if (!m_isInProgress)
            {
                taskQueue.Enqueue(new BufferTask(BufferTaskType.REMOVE_HEAD, null));
            }
            else
            {
                waitTaskQueue.Enqueue(new BufferTask(BufferTaskType.REMOVE_HEAD, null));
            }
        }

        /// <summary>
        /// Creates a Send the first event in list task to come after the current processing task.
        /// </summary>
        private void enqueueSendFirstOneInQueueTask()
        {
            if (!m_isInProgress)
            {
                taskQueue.Enqueue(new BufferTask(BufferTaskType.SEND, null));
            }
            else
            {
                waitTaskQueue.Enqueue(new BufferTask(BufferTaskType.SEND, null));
            }
        }

        /// <summary>
        /// Moves the wait queue tasks in the ordered one
        /// </summary>
        private void moveWaitTaskQueueToTaskQueue()
        {
            // Order is kept, and the moved tasks go behind those already in taskQueue.
            while (waitTaskQueue.Count > 0)
            {
                taskQueue.Enqueue(waitTaskQueue.Dequeue());
            }
        }

        /// <summary>
        /// Loops the processing of the tasks while the flag is true
        /// </summary>
        private void processTaskQueue()
        {
            while (m_queueRunning)
            {
                lock (syncLock) processNextTask(); // a SEND taken here never lands after OnSuccess queued the sent head's removal
                // Yields between tasks so the loop doesn't spin. Interrupt wakes it from this
                // sleep when stopping.
                Thread.Sleep(1);
                if (!m_queueRunning)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Processes all Buffer tasks.
        /// Decision is based on type of task.
        /// </summary>
        private void processNextTask(bool i_destroyProcessInAction = false)
        {
            //this coroutine can queue another send events, to avoid such possibility use a flag and check if send event is processed 
            if ((!m_processSendEvent || i_destroyProcessInAction) && (taskQueue.Count > 0 || priorityTaskQueue.Count > 0))
            {
                BufferTask task;
                // Priority tasks come first. While a SEND waits for the coroutine nothing is
                // dequeued, unless destroying, so later tasks wait until the coroutine takes the
                // SEND.
                if (priorityTaskQueue.Count > 0)
                {
                    task = priorityTaskQueue.Dequeue();
                }
                else
                {
                    task = taskQueue.Dequeue();
                }

                //making sure nothing should stop a send anymore
                switch (task.type)
                {
                    case BufferTaskType.ADD:
                        m_processSendEvent = false;
                        m_buffer.Add(task.taskEvent);
                        break;
                    case BufferTaskType.REMOVE_HEAD:
                        m_processSendEvent = false;
                        m_buffer.RemoveAt(0);
                        break;
                    case BufferTaskType.PERSIST:
                        m_processSendEvent = false;
                        // While destroying, disk writes are left to the single final write in
                        // DestroyBuffer.
                        if (!i_destroyProcessInAction)
                        {
                            WriteToFile();
                        }
                        break;
                    case BufferTaskType.SEND:
                        // No network call happens here. The coroutine sees the flag and sends, so
                        // the request starts from the coroutine rather than this thread.
                        m_processSendEvent = true;
                        break;
                }
            }
        }

        private void startProcessingTaskQueue()
        {
            m_queueRunning = true;
            taskQueueThread = ThreadUtils.runOnThread(() =>
            {
                processTaskQueue();
            }
            );
        }

        private void stopProcessingTaskQueue()
        {
            // Join waits at most one second, so the thread may still be running afterwards.
            m_queueRunning = false;
            taskQueueThread.Interrupt();
            taskQueueThread.Join(1000);
        }

        private void startProcessingSendTasksInQueue()
        {
            //register tick method
            m_adapter.AttachCoroutine(processSendTasksInQueue());
        }

        /// <summary>
        /// Checks the flag every frame until the queue stops. The flag is cleared before sending,
        /// and a send sets m_isInProgress, so tasks queued meanwhile go to waitTaskQueue.
        /// </summary>
        IEnumerator processSendTasksInQueue()
        {
            while (m_queueRunning)
            {
                //avoid the last tick delay of the coroutine
                if (m_processSendEvent)
                {
                    m_processSendEvent = false;
                    //we start again, after the current wait
                    SendFirstInQueue();
                }
                if (!m_queueRunning)
                {
                    break;
                }

                yield return null;
            }
        }

        #endregion
    }
}
