// Stands in for the game's receipt verification server: it refuses every receipt (no purchase is ever verified here).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace CityMerge.Servers
{
    public class ReceiptVerifier
    {
        private readonly List<JsonObject> received = new List<JsonObject>();
        private readonly object gate = new object();

        public int ReceivedCount
        {
            get { lock (gate) { return received.Count; } }
        }

        internal Reply Verify(string body)
        {
            JsonObject receipt = GameServers.ParseObject(body);
            if (receipt == null || GameServers.Str(receipt, "receipt") == null) {
                return Reply.Error(400, 11000, "A receipt is required");
            }
            lock (gate) {
                received.Add(receipt);
            }
            return Reply.Json(200, new JsonObject {
                ["status"] = "error", ["verified"] = false, ["errorCode"] = 10007,
                ["errorMessage"] = "Receipt for " + (GameServers.Str(receipt, "productId") ?? "unknown product") + " could not be verified"
            });
        }
    }
}
