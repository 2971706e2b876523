// Stand-in for the Prime31 Google Play billing plug-in's data types (only the fields the game reads or the billing stand-in sets).
namespace Prime31
{
    public class GoogleSkuInfo {
        public string productId;
        public string price;
        public string priceCurrencyCode;
    }

    public class GooglePurchase {
        public string productId;
        public string orderId;
        public string purchaseToken;
        public string signature;
    }
}
