/*
 * Names the kinds of tracked event, from install through server-side revenue.
 */
namespace BrataRen.Framework.BriraRio.SDK
{
    public enum EventType
    {
        INSTALL,

        LOGIN,

        EVENT,

        REVENUE,

        SERVER_REVENUE
    }
}
