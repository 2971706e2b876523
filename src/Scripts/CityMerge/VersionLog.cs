using System;
using System.Collections.Generic;

namespace BrataRen.CityMerge
{
    /// Contents of version.log: every app version installed on this device, oldest first.
    public class VersionLog
    {
        /// <summary>
        /// Oldest first, so the last entry is the most recently installed version.
        /// </summary>
        public List<Version> appVersions = new List<Version>();
    }

    /// One installed app version and when it was first started.
    public class Version
    {
        public string version;
        public DateTime dateInstalled;
    }
}
