namespace BrataRen.Framework.BriraRio.SDK
{
    public enum Mode
    {
        DEBUG,
        PROD
    }

    internal enum Environment
    {
        /** Sandbox; no information is pushed. In some cases, messages are logged verbosely. */
        Sandbox,
        /** Production; information is pushed to outside system */
        Production
    }
}
