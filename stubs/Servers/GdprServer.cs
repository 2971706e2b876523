// Stands in for the game's GDPR service: records terms and consent per user, mails a code for "show my data", returns and deletes user data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CityMerge.Servers
{
    public class GdprServer
    {
        public class User
        {
            public string UserId;
            public bool TosAccepted;
            public string Consent = "NO_RESPONSE"; // NO_RESPONSE|ACCEPT|DENY
            public string ConsentLocale;
            public string Email;
            public bool EmailIsVerified;
            public string PendingCode;

            public User Copy()
            {
                return (User)MemberwiseClone();
            }
        }

        /// <summary>A mail the service "sent" (verification code or the user's data).</summary>
        public class Mail
        {
            public string To;
            public string Subject;
            public string Code;
        }

        private static readonly Dictionary<string, JsonObject> texts = new Dictionary<string, JsonObject> {
            { "EN", new JsonObject { ["tos_title"] = "Terms of Service", ["consent_title"] = "Your data, your choice" } },
            { "DE", new JsonObject { ["tos_title"] = "Nutzungsbedingungen", ["consent_title"] = "Deine Daten, deine Wahl" } }
        };

        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly List<Mail> outbox = new List<Mail>();
        private readonly List<string> deleted = new List<string>();
        private readonly Random random = new Random();
        private readonly object gate = new object();

        public User GetUser(string userId)
        {
            lock (gate) {
                User u;
                return users.TryGetValue(userId, out u) ? u.Copy() : null;
            }
        }

        public List<Mail> Outbox
        {
            get { lock (gate) { return outbox.ToList(); } }
        }

        public List<string> DeletedUsers
        {
            get { lock (gate) { return deleted.ToList(); } }
        }

        internal Reply Handle(string method, string path, string body)
        {
            if (method != "POST") {
                return Reply.Error(404, 10001, "No endpoint " + method + " " + path);
            }
            JsonObject req = GameServers.ParseObject(body);
            string userId = GameServers.Str(req, "userId");
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(GameServers.Str(req, "appId"))) {
                return Reply.Error(400, 11000, "appId and userId are required");
            }
            lock (gate) {
                switch (path) {
                    case "/v2/accept":
                        Get(userId).TosAccepted = true;
                        return Reply.Ok(new JsonObject());
                    case "/v2/consent/accept":
                    case "/v2/consent/deny": {
                        User u = Get(userId);
                        u.Consent = path.EndsWith("accept") ? "ACCEPT" : "DENY";
                        u.ConsentLocale = GameServers.Str(req, "locale");
                        return Reply.Ok(new JsonObject { ["consent"] = u.Consent });
                    }
                    case "/v2/personal-data/show": {
                        string email = GameServers.Str(req, "email");
                        if (string.IsNullOrEmpty(email) || email.IndexOf('@') < 1 || email.IndexOf('@') == email.Length - 1) {
                            return Reply.Error(400, 10007, "Invalid e-mail address");
                        }
                        User u = Get(userId);
                        u.Email = email;
                        u.EmailIsVerified = false;
                        u.PendingCode = random.Next(100000, 1000000).ToString();
                        outbox.Add(new Mail { To = email, Subject = "Your verification code", Code = u.PendingCode });
                        Console.WriteLine("[gdpr] code " + u.PendingCode + " mailed to " + email);
                        return Reply.Ok(new JsonObject());
                    }
                    case "/v2/personal-data/verify-email": {
                        User u;
                        users.TryGetValue(userId, out u);
                        string email = GameServers.Str(req, "email");
                        string code = GameServers.Str(req, "code");
                        if (u == null || u.PendingCode == null || u.Email != email || u.PendingCode != code) {
                            return Reply.Error(400, 10007, "Invalid verification code");
                        }
                        u.EmailIsVerified = true;
                        u.PendingCode = null;
                        outbox.Add(new Mail { To = email, Subject = "Your personal data" });
                        return Reply.Ok(new JsonObject());
                    }
                    case "/v2/personal-data/delete":
                        users.Remove(userId);
                        deleted.Add(userId);
                        return Reply.Ok(new JsonObject { ["deleted"] = userId });
                    case "/v2/get-user-data": {
                        User u;
                        users.TryGetValue(userId, out u);
                        return Reply.Ok(new JsonObject { ["userdata"] = u == null ? new JsonObject { ["email"] = null, ["emailIsVerified"] = false } : UserData(u) });
                    }
                    case "/v2/get-text":
                    case "/v2/get-language-content": {
                        string lang = (GameServers.Str(req, "language") ?? "EN").ToUpperInvariant();
                        lang = lang.Length > 2 ? LanguageCode(lang) : lang;
                        if (!texts.ContainsKey(lang)) {
                            lang = "EN";
                        }
                        JsonObject reply = new JsonObject { ["language"] = lang, ["texts"] = texts[lang].DeepClone() };
                        if (path.EndsWith("language-content")) {
                            reply["languages"] = new JsonArray(texts.Keys.Select(k => (JsonNode)k).ToArray());
                        }
                        return Reply.Ok(reply);
                    }
                }
            }
            return Reply.Error(404, 10001, "No endpoint " + method + " " + path);
        }

        private User Get(string userId)
        {
            User u;
            if (!users.TryGetValue(userId, out u)) {
                u = new User { UserId = userId };
                users[userId] = u;
            }
            return u;
        }

        private static JsonObject UserData(User u)
        {
            return new JsonObject {
                ["userId"] = u.UserId, ["email"] = u.Email, ["emailIsVerified"] = u.EmailIsVerified,
                ["termsOfServiceAccepted"] = u.TosAccepted, ["consent"] = u.Consent, ["consentLocale"] = u.ConsentLocale
            };
        }

        private static string LanguageCode(string systemLanguage)
        {
            switch (systemLanguage) {
                case "GERMAN": return "DE";
                case "ENGLISH": return "EN";
                default: return "EN";
            }
        }
    }
}
