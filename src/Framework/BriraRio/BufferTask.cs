/*
 * Queued buffer operation: a task type plus its event, which only ADD tasks set.
 */
namespace BrataRen.Framework.BriraRio.SDK
{
    class BufferTask
    {
        public BufferTaskType type;
        public Event taskEvent;

        public BufferTask(BufferTaskType i_type, Event i_actionEvent)
        {
            type = i_type;
            taskEvent = i_actionEvent;
        }
    }
}
