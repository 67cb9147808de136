// Stand-in for Unity IAP's receipt types (UnityEngine.Purchasing.Security): IPurchaseReceipt,
// GooglePlayReceipt, AppleInAppPurchaseReceipt. The stand-in validator passes no receipt, so none is
// ever made; they hold what the game reads.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string transactionID { get; private set; }
        public string productID { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public string purchaseToken { get; private set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string transactionID { get; private set; }
        public string originalTransactionIdentifier { get; private set; }
        public string productID { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public DateTime subscriptionExpirationDate { get; private set; }
        public DateTime cancellationDate { get; private set; }
        public int quantity { get; private set; }
    }
}
