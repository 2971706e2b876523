/*
 * Keeps a JSON install history in version.log under the app's persistent data folder and answers
 * version questions against it. Init copies the app's version setting into the static APP_VERSION.
 * It then loads the log, creating the file when it is absent, appends the current version with a
 * UTC install time if it is not yet listed, writes the log back and prints each entry. HasVersion
 * and HasVersionLess read the loaded log, so Init must have run first.
 */
using System;
using System.IO;
using System.Text;
using Entitas;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrataRen.CityMerge
{
    public class VersionManager
    {
        public VersionManager()
        {
        }

        /// <summary>
        /// Static, so every instance and caller sees the last value set by Init or SetupVersion.
        /// </summary>
        public static string APP_VERSION;
        
        private VersionLog versionLog;

        public void Init()
        {
            APP_VERSION = Framework.Core.AppSettings.version;
            
            LoadVersionLog();
            UpdateVersionLog();
            OutputVersionLog();
        }

        /// <summary>
        /// Refreshes only the static version string; the log file is neither read nor written.
        /// </summary>
        public void SetupVersion()
        {
            APP_VERSION = Framework.Core.AppSettings.version;
        }

        private void LoadVersionLog()
        {
            string versionLogFilePath = Path.Combine(Application.persistentDataPath, "version.log");
            // A missing file is first written as an empty log, so the read below always finds a
            // file to open.
            if (!File.Exists(versionLogFilePath))
            {
                versionLog = new VersionLog();
                SaveVersionLog();
            }
            using (StreamReader reader = new StreamReader(versionLogFilePath, Encoding.UTF8))
            {
                var contents = reader.ReadToEnd();
                versionLog = JsonConvert.DeserializeObject<VersionLog>(contents);
            }
        }

        private void UpdateVersionLog()
        {
            if (!HasVersion(APP_VERSION))
            {
                AddToVersionLog(APP_VERSION);
            }
            
            // Runs even when the version was already listed, so the file is rewritten on every
            // Init.
            SaveVersionLog();
        }

        private void SaveVersionLog()
        {
            string path = Path.Combine(Application.persistentDataPath, "version.log");
            string contents = JsonConvert.SerializeObject(versionLog, new IsoDateTimeConverter());
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.Write(contents);
            }
        }

        private void AddToVersionLog(string version)
        {
            versionLog.appVersions.Add(new Version()
            {
                version = version,
                dateInstalled = DateTime.UtcNow,
            });
        }

        /// <summary>
        /// True as soon as any logged version is strictly older than the argument. With a log of
        /// 1.0 and 1.3 and an argument of 1.2, the result is true because of 1.0; an empty log
        /// gives false. Both strings are parsed with System.Version, which throws on text it cannot
        /// parse.
        /// </summary>
        public bool HasVersionLess(string version)
        {
            System.Version currVersion = new System.Version(version);
            
            foreach (Version appVersion in versionLog.appVersions)
            {
                System.Version installedVersion = new System.Version(appVersion.version);
                if (installedVersion.CompareTo(currVersion) < 0)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Compares parsed System.Version values, not text, and components that are left out rank
        /// below zero, so "1.2" does not match a logged "1.2.0".
        /// </summary>
        public bool HasVersion(string currAppVersion)
        {
            System.Version currVersion = new System.Version(currAppVersion);
            
            foreach (Version appVersion in versionLog.appVersions)
            {
                System.Version installedVersion = new System.Version(appVersion.version);
                if (currVersion.CompareTo(installedVersion) == 0)
                {
                    return true;
                }
            }
            
            return false;
        }

        private void OutputVersionLog()
        {
            foreach (Version appVersion in versionLog.appVersions)
            {
                Debug.Log(string.Format("Has installed App version: {0} on date {1}", appVersion.version, appVersion.dateInstalled.ToString()));
            }
        }
    }
}
