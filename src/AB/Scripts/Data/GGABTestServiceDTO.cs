/*
 * Data shapes passed between the A/B test service and the app: a config record, the server's view
 * of one test instance, and a history entry for a test that was left. A per-user holder keeps the
 * current instance plus that history. The instance type maps to the service's JSON field names,
 * some of which differ from the C# names, and exposes its variant payload as text or a dictionary.
 * History entries copy an instance's register-side fields and add leave-side ones. The config,
 * instance and history types each offer a Clone that copies their fields into a new object.
 */
using System.Collections.Generic;

using BrataRen.Framework.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrataRen.Framework.Services.ABTest
{
    internal class ABTestConfigData
    {
        [JsonProperty(PropertyName = "lastRegisterCalledTimestamp")]
        public long LastRegisterCalledTimestamp;
        [JsonProperty(PropertyName = "forcedExitButNotNotifiedTestKeyList")]
        public List<string> ForcedExitButNotNotifiedTestKeyList;

        public ABTestConfigData()
        {
        }

        /// <summary>
        /// The key list is copied into a new List, so changing the clone's list leaves the original
        /// alone. The List copy constructor throws ArgumentNullException on null, so
        /// ForcedExitButNotNotifiedTestKeyList must be set before cloning.
        /// </summary>
        public ABTestConfigData Clone()
        {
            return new ABTestConfigData()
            {
                LastRegisterCalledTimestamp = this.LastRegisterCalledTimestamp,
                ForcedExitButNotNotifiedTestKeyList = new List<string>(this.ForcedExitButNotNotifiedTestKeyList)
            };
        }
    }

    public class ABTestInstanceData
    {
        [JsonProperty(PropertyName = "testKey")]
        public string TestKey;
        [JsonProperty(PropertyName = "variantKey")]
        public string VariantKey;
        [JsonProperty(PropertyName = "variantData")]
        public JObject VariantData;
        [JsonProperty(PropertyName = "testStatus")]
        public string TestStatus; //<DRAFT|PUBLISHED|STOPPED|COMPLETED|LIMIT_REACHED|EXPIRED|ABORTED|USERS_RELEASED>
        [JsonProperty(PropertyName = "registerTimestamp")]
        public string RegisterTimestamp;
        [JsonProperty(PropertyName = "leaveTimestamp")]
        public string LeaveTimestamp;
        /// <summary>
        /// The JSON names startDate and endDate map to the Test*Timestamp fields; every date here
        /// is kept as a string and never parsed.
        /// </summary>
        [JsonProperty(PropertyName = "startDate")]
        public string TestStartTimestamp;
        [JsonProperty(PropertyName = "endDate")]
        public string TestEndTimestamp;
        [JsonProperty(PropertyName = "testInstanceStatus")]
        public string TestInstanceStatus; //<ASSIGNED|ACCEPTED|REJECTED>
        [JsonProperty(PropertyName = "registerAppVersion")]
        public string RegisterAppVersion;
        [JsonProperty(PropertyName = "registerBuildNumber")]
        public string RegisterBuildNumber;
        [JsonProperty(PropertyName = "testSlug")]
        public string TestSlug;

        /// <summary>
        /// This is the only constructor and it takes all twelve fields, so Clone and any other code
        /// building an instance must pass each value in this order.
        /// </summary>
        public ABTestInstanceData(string i_testKey, string i_variantKey, JObject i_variantData,
            string i_testStatus, string i_registerTimestamp, string i_leaveTimestamp,
            string i_testStartTimestamp, string i_testEndTimestamp,
            string i_testInstanceStatus, string i_registerAppVersion, string i_registerBuildNumber, string i_testSlug)
        {
            TestKey = i_testKey;
            VariantKey = i_variantKey;
            VariantData = i_variantData;
            TestStatus = i_testStatus;
            RegisterTimestamp = i_registerTimestamp;
            LeaveTimestamp = i_leaveTimestamp;
            TestEndTimestamp = i_testEndTimestamp;
            TestStartTimestamp = i_testStartTimestamp;
            TestInstanceStatus = i_testInstanceStatus;
            RegisterAppVersion = i_registerAppVersion;
            RegisterBuildNumber = i_registerBuildNumber;
            TestSlug = i_testSlug;
        }

        [JsonIgnore]
        public string VariandDataAsStr
        {
            get
            {
                // Null when there is no variant data; otherwise JObject.ToString, which produces
                // indented JSON.
                return VariantData != null ? VariantData.ToString() : null;
            }
        }

        [JsonIgnore]
        public Dictionary<string, object> VariandDataAsDict
        {
            get
            {
                // Rebuilt on every access by printing the JObject and parsing it back, so edits to
                // the returned dictionary never reach VariantData. Nested objects and arrays come
                // back as JObject and JArray values, not dictionaries.
                return VariantData != null ? JsonConvert.DeserializeObject<Dictionary<string, object>>(VariantData.ToString()) : null;
            }
        }

        public ABTestInstanceData Clone()
        {
            // VariantData is passed by reference, so the clone and the original share one JObject,
            // and edits to its contents show in both.
            return new ABTestInstanceData(this.TestKey, this.VariantKey, this.VariantData, this.TestStatus, this.RegisterTimestamp, this.LeaveTimestamp,
                this.TestStartTimestamp, this.TestEndTimestamp, this.TestInstanceStatus, this.RegisterAppVersion, this.RegisterBuildNumber, this.TestSlug);
        }
    }

    internal class ABTestInstanceHistoryData
    {
        public string TestKey;
        public string VariantKey;
        public string RegisterTimestamp;
        public string RegisterAppVersion;
        public string RegisterBuildNumber;
        public string LeaveTimestamp;
        public string LeaveAppVersion;
        public string LeaveBuildNumber;
        public string TestSlug;

        public ABTestInstanceHistoryData() { }

        public ABTestInstanceHistoryData(string i_testKey, string i_variantKey, string i_registerTimestamp, string i_registerAppVersion, string i_registerBuildNumber, string i_leaveTimestamp, string i_leaveAppVersion, string i_leaveBuildNumber, string i_testSlug)
        {
            this.TestKey = i_testKey;
            this.VariantKey = i_variantKey;
            this.RegisterTimestamp = i_registerTimestamp;
            this.RegisterAppVersion = i_registerAppVersion;
            this.RegisterBuildNumber = i_registerBuildNumber;
            this.LeaveTimestamp = i_leaveTimestamp;
            this.LeaveAppVersion = i_leaveAppVersion;
            this.LeaveBuildNumber = i_leaveBuildNumber;
            this.TestSlug = i_testSlug;
        }

        /// <summary>
        /// Register-side fields and the slug come from the instance, leave-side fields from the
        /// arguments; with a null instance every field stays null, the leave values included.
        /// </summary>
        public ABTestInstanceHistoryData(ABTestInstanceData i_testInstance, string i_leaveTimstamp, string i_leaveAppVersion, string i_leaveBuildNumber)
        {
            if (i_testInstance != null)
            {
                this.TestKey = i_testInstance.TestKey;
                this.VariantKey = i_testInstance.VariantKey;
                this.RegisterTimestamp = i_testInstance.RegisterTimestamp;
                this.RegisterAppVersion = i_testInstance.RegisterAppVersion;
                this.RegisterBuildNumber = i_testInstance.RegisterBuildNumber;
                this.LeaveTimestamp = i_leaveTimstamp;
                this.LeaveAppVersion = i_leaveAppVersion;
                this.LeaveBuildNumber = i_leaveBuildNumber;
                this.TestSlug = i_testInstance.TestSlug;
            }
        }

        public ABTestInstanceHistoryData Clone()
        {
            return new ABTestInstanceHistoryData(this.TestKey, this.VariantKey, this.RegisterTimestamp, this.RegisterAppVersion, this.RegisterBuildNumber, this.LeaveTimestamp, this.LeaveAppVersion, this.LeaveBuildNumber, this.TestSlug);
        }
    }

    /// <summary>
    /// The constructor sets neither field, so both start null until assigned or filled by
    /// deserialization.
    /// </summary>
    internal class ABTestUserData
    {
        public ABTestInstanceData currentInstance;
        public List<ABTestInstanceHistoryData> historyData;

        public ABTestUserData()
        { }
    }
}
