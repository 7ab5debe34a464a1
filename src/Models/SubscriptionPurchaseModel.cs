using System;

namespace BarcodeScanner.Models
{
    /// <summary>
    /// A subscription sale as the store reports it.
    /// </summary>
    public class SubscriptionPurchaseModel
    {
        public string PurchaseToken { get; set; }

        public string OrderId { get; set; }

        public DateTime ExpiryUtc { get; set; }
    }
}
