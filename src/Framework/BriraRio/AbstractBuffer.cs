namespace BrataRen.Framework.BriraRio.SDK
{
    /// <summary>
    /// Base of the event buffers: keeps events on disk and sends them one at a time.
    /// </summary>
    abstract class AbstractBuffer : IBuffer
    {
        /// <summary>
        /// Protected: only subclasses such as BufferAsync construct a buffer.
        /// </summary>
        protected AbstractBuffer() { }

        public abstract void Send(Event anEvent);
        public abstract void Persist();
        public abstract void KickQueue();
        public abstract void DestroyBuffer();
    }
}
