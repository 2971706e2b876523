namespace BrataRen.Framework.BriraRio.SDK
{
    using System;

    internal static class Util
    {
        /// <summary>Current Unix time in milliseconds.</summary>
        public static long GetTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
