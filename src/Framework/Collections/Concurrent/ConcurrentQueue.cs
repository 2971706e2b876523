using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Collections.Concurrent
{
    /// <summary>
    /// A FIFO queue that several threads may use at once (one lock around a Queue).
    /// </summary>
    public class ConcurrentQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly object syncLock = new object();

        public int Count {
            get {
                lock (syncLock) {
                    return queue.Count;
                }
            }
        }

        public void Enqueue(T i_item)
        {
            lock (syncLock) {
                queue.Enqueue(i_item);
            }
        }

        /// <summary>Removes and returns the oldest item; throws InvalidOperationException when the queue is empty.</summary>
        public T Dequeue()
        {
            lock (syncLock) {
                if (queue.Count == 0) {
                    throw new InvalidOperationException("Queue is empty.");
                }
                return queue.Dequeue();
            }
        }
    }
}
