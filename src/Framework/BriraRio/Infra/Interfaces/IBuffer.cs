/*
 * Internal event buffer contract, plus enums for sync or async mode and the four task kinds a
 * buffer queues.
 */
namespace BrataRen.Framework.BriraRio.SDK
{
    internal interface IBuffer
    {
        void Send(Event anEvent);
        void Persist();
        void KickQueue();
        void DestroyBuffer();
    }

    public enum BufferType
    {
        SYNC,
        ASYNC
    }

    public enum BufferTaskType
    {
        ADD,
        REMOVE_HEAD,
        PERSIST,
        SEND
    }
}
