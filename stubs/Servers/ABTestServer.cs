// Stands in for the game's A/B test service: registers users, assigns a test and variant from its own config, tracks instance status, releases tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CityMerge.Servers
{
    public class ABTestServer
    {
        public class Variant
        {
            public string Key;
            public JsonObject Data;
        }

        public class Test
        {
            public string Key;
            public string Slug;
            public string Status = "PUBLISHED";
            public string StartDate;
            public string EndDate;
            public List<Variant> Variants = new List<Variant>();
        }

        public class Instance
        {
            public string UserId;
            public string TestKey;
            public string VariantKey;
            public string Status; // ASSIGNED|ACCEPTED|REJECTED
            public string Reason;
            public long RegisterTimestamp;
            public long LeaveTimestamp;
            public string AppVersion;
        }

        private readonly Dictionary<string, Test> tests = new Dictionary<string, Test>();
        private readonly List<Instance> instances = new List<Instance>();
        private readonly object gate = new object();

        public ABTestServer()
        {
            AddTest(new Test {
                Key = "cm_crate_timer", Slug = "crate_timer",
                StartDate = "2026-01-01", EndDate = "2027-12-31",
                Variants = {
                    new Variant { Key = "control", Data = new JsonObject { ["crateTimeMultiplier"] = 1.0 } },
                    new Variant { Key = "fast_crates", Data = new JsonObject { ["crateTimeMultiplier"] = 0.5 } }
                }
            });
        }

        public void AddTest(Test test)
        {
            lock (gate) {
                tests[test.Key] = test;
            }
        }

        /// <summary>Ends the test for its users: its status becomes USERS_RELEASED.</summary>
        public bool ReleaseTest(string key)
        {
            return SetTestStatus(key, "USERS_RELEASED");
        }

        public bool SetTestStatus(string key, string status)
        {
            lock (gate) {
                Test t;
                if (!tests.TryGetValue(key, out t)) {
                    return false;
                }
                t.Status = status;
                if (status != "PUBLISHED") {
                    foreach (Instance i in instances.Where(i => i.TestKey == key && i.LeaveTimestamp == 0)) {
                        i.LeaveTimestamp = Now();
                    }
                }
                return true;
            }
        }

        /// <summary>The user's instances, oldest first.</summary>
        public List<Instance> InstancesOf(string userId)
        {
            lock (gate) {
                return instances.Where(i => i.UserId == userId).Select(i => (Instance)i.MemberwiseCloneInstance()).ToList();
            }
        }

        internal Reply Handle(string method, string path, string body)
        {
            string[] parts = path.Trim('/').Split('/');
            lock (gate) {
                if (method == "POST" && path == "/v2/register") {
                    return Register(GameServers.ParseObject(body));
                }
                if (parts.Length >= 3 && parts[1] == "test") {
                    string key = Uri.UnescapeDataString(parts[2]);
                    Test test;
                    if (!tests.TryGetValue(key, out test)) {
                        return Reply.Error(404, 10001, "Unknown test " + key);
                    }
                    if (parts.Length == 3 && method == "GET") {
                        return Reply.Ok(new JsonObject { ["testKey"] = key, ["testStatus"] = test.Status });
                    }
                    if (parts.Length == 4 && method == "POST" && parts[3] == "notify-status") {
                        return NotifyStatus(test, GameServers.ParseObject(body));
                    }
                }
            }
            return Reply.Error(404, 10001, "No endpoint " + method + " " + path);
        }

        private Reply Register(JsonObject req)
        {
            string userId = GameServers.Str(req, "userId");
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(GameServers.Str(req, "appId"))) {
                return Reply.Error(400, 11000, "appId and userId are required");
            }
            Instance current = instances.FirstOrDefault(i => i.UserId == userId && i.Status != "REJECTED"
                && i.LeaveTimestamp == 0 && tests.ContainsKey(i.TestKey) && tests[i.TestKey].Status == "PUBLISHED");
            if (current == null) {
                Test test = tests.Values.FirstOrDefault(t => t.Status == "PUBLISHED" && t.Variants.Count > 0
                    && !instances.Any(i => i.UserId == userId && i.TestKey == t.Key));
                if (test == null) {
                    return Reply.Error(404, 10001, "NO_TEST_AVAILABLE");
                }
                Variant variant = test.Variants[(int)(StableHash(userId + "/" + test.Key) % (uint)test.Variants.Count)];
                current = new Instance {
                    UserId = userId, TestKey = test.Key, VariantKey = variant.Key, Status = "ASSIGNED",
                    RegisterTimestamp = Now(), AppVersion = GameServers.Str(req, "appVersion")
                };
                instances.Add(current);
            }
            return Reply.Ok(InstanceJson(current));
        }

        private Reply NotifyStatus(Test test, JsonObject req)
        {
            string userId = GameServers.Str(req, "userId");
            string status = GameServers.Str(req, "testInstanceStatus");
            if (string.IsNullOrEmpty(userId) || (status != "ACCEPTED" && status != "REJECTED")) {
                return Reply.Error(400, 11000, "userId and testInstanceStatus ACCEPTED|REJECTED are required");
            }
            Instance inst = instances.LastOrDefault(i => i.UserId == userId && i.TestKey == test.Key);
            if (inst == null) {
                return Reply.Error(404, 10001, "User " + userId + " is not registered in " + test.Key);
            }
            if (status == "ACCEPTED" && test.Status == "PUBLISHED" && inst.Status != "REJECTED") {
                inst.Status = "ACCEPTED";
            } else {
                inst.Status = "REJECTED";
                inst.Reason = status == "REJECTED" ? GameServers.Str(req, "reason") : "TEST_NOT_RUNNING";
                if (inst.LeaveTimestamp == 0) {
                    inst.LeaveTimestamp = Now();
                }
            }
            return Reply.Ok(new JsonObject { ["testKey"] = test.Key, ["testInstanceStatus"] = inst.Status });
        }

        private JsonObject InstanceJson(Instance inst)
        {
            Test test = tests[inst.TestKey];
            Variant variant = test.Variants.First(v => v.Key == inst.VariantKey);
            return new JsonObject {
                ["testKey"] = test.Key,
                ["variantKey"] = variant.Key,
                ["variantData"] = variant.Data == null ? null : variant.Data.DeepClone(),
                ["testStatus"] = test.Status,
                ["registerTimestamp"] = inst.RegisterTimestamp.ToString(),
                ["leaveTimestamp"] = inst.LeaveTimestamp == 0 ? null : inst.LeaveTimestamp.ToString(),
                ["startDate"] = test.StartDate,
                ["endDate"] = test.EndDate,
                ["testInstanceStatus"] = inst.Status,
                ["registerAppVersion"] = inst.AppVersion,
                ["registerBuildNumber"] = null,
                ["testSlug"] = test.Slug
            };
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static uint StableHash(string s)
        {
            uint h = 2166136261;
            foreach (char c in s) {
                h = (h ^ c) * 16777619;
            }
            return h;
        }
    }

    internal static class InstanceExtensions
    {
        internal static ABTestServer.Instance MemberwiseCloneInstance(this ABTestServer.Instance i)
        {
            return new ABTestServer.Instance {
                UserId = i.UserId, TestKey = i.TestKey, VariantKey = i.VariantKey, Status = i.Status, Reason = i.Reason,
                RegisterTimestamp = i.RegisterTimestamp, LeaveTimestamp = i.LeaveTimestamp, AppVersion = i.AppVersion
            };
        }
    }
}
