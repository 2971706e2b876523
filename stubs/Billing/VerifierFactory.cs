// Stand-in for the billing plug-in's server receipt verifier: refuses every receipt that billing did not issue as paid.
using System;
using System.Collections;
using System.Collections.Generic;
using BrataRen.Framework.CoroutineController;
using BrataRen.Framework.Services.Store;

namespace BrataRen.Framework.Services.Verification
{
    public static class VerifierFactory {
        /// A verifier for "android" or "ios", or null for a platform without receipt verification.
        public static ReceiptVerifier create(string platform, ICoroutineController coroutineController) {
            if (platform == "android" || platform == "ios") {
                return new ReceiptVerifier(platform, coroutineController);
            }
            return null;
        }
    }

    public class Receipt {
        public readonly Dictionary<string, string> data;

        public Receipt(Dictionary<string, string> data) {
            this.data = new Dictionary<string, string>(data);
        }
    }

    public class VerificationError {
        public readonly string type;
        public readonly string message;

        public VerificationError(string type, string message) {
            this.type = type;
            this.message = message;
        }
    }

    public class ReceiptVerifier {
        private readonly string platform;
        private readonly ICoroutineController coroutineController;

        public ReceiptVerifier(string platform, ICoroutineController coroutineController) {
            this.platform = platform;
            this.coroutineController = coroutineController;
        }

        public string GetApiUrl() {
            return "local://billing-stand-in/verify/" + platform;
        }

        public Receipt createReceiptFromDictionary(Dictionary<string, string> data) {
            return new Receipt(data);
        }

        /// Answers on a later frame: verified only for a purchase token billing issued while a test had it answer paid.
        public void Verify(Receipt receipt, Action<bool, VerificationError> onComplete, string encodedEventData) {
            if (coroutineController == null) {
                Answer(receipt, onComplete);
                return;
            }
            coroutineController.Start(AnswerNextFrame(receipt, onComplete));
        }

        private IEnumerator AnswerNextFrame(Receipt receipt, Action<bool, VerificationError> onComplete) {
            yield return null;
            Answer(receipt, onComplete);
        }

        private static void Answer(Receipt receipt, Action<bool, VerificationError> onComplete) {
            string token;
            bool verified = receipt != null && receipt.data.TryGetValue("receipt", out token) && AndroidStoreAdapter.IsPaidReceipt(token);
            if (onComplete != null) {
                onComplete(verified, verified ? null : new VerificationError("INVALID_RECEIPT", "Receipt refused: not a paid purchase"));
            }
        }
    }
}
