/*
 * Describes a failed store request as a kind plus a readable message. ToString gives text such as
 * "StoreError(NotPaid: ...)" for logs.
 */
namespace BrataRen.Framework.Services.Store
{
    public enum StoreErrorType {
        ItemNotFound,
        PurchaseInProgress,
        StoreUnavailable,
        AlreadyOwned,
        NotPaid
    }

    /// Why a store request failed; handed to the failure callbacks of StoreProvider.
    public class StoreError {
        public readonly StoreErrorType type;
        public readonly string message;

        public StoreError(StoreErrorType type, string message) {
            this.type = type;
            this.message = message;
        }

        public override string ToString() {
            return "StoreError(" + type + ": " + message + ")";
        }
    }
}
