/*
 * Gives the current Unix time in whole seconds, read from the UTC clock.
 */
using System;

namespace BrataRen.Framework.Core
{
    public static class TimeUtils
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long GetEpochTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
