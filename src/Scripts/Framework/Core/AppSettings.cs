using System.Globalization;
using UnityEngine;

namespace BrataRen.Framework.Core
{
    /// <summary>
    /// What the running build and device say about the app.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>Build number, stamped by the build next to the bundle version.</summary>
        public const string buildNumber = "1";

        /// <summary>Bundle version, e.g. "1.2.0".</summary>
        public static string version {
            get { return Application.version; }
        }

        /// <summary>The device locale as a culture name ("de-DE"), or the system language when the device gives none.</summary>
        public static string CurrentLocale {
            get {
                string name = CultureInfo.CurrentCulture.Name;
                return string.IsNullOrEmpty(name) ? Application.systemLanguage.ToString() : name;
            }
        }
    }
}
