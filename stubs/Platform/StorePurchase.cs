// Stand-in for the platform's store purchase flow (IStorePurchaseService), which the Android
// project registers with DependencyService.
using System;
using System.Threading.Tasks;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;

namespace BarcodeScanner.Platform
{
    /// <summary>
    /// The store's purchase flow: nothing is bought. Only a test's own call to Sell makes the next
    /// purchase a sale, and the store (Store) then knows its token as active until the date.
    /// </summary>
    public class StorePurchase : IStorePurchaseService
    {
        static SubscriptionPurchaseModel _sale;

        public static void Sell(string purchaseToken, string orderId, DateTime expiryUtc)
        {
            _sale = new SubscriptionPurchaseModel { PurchaseToken = purchaseToken, OrderId = orderId, ExpiryUtc = expiryUtc };
        }

        public Task<SubscriptionPurchaseModel> PurchaseSubscription()
        {
            SubscriptionPurchaseModel sale = _sale;
            _sale = null;
            if (sale != null)
                Store.Subscribe(sale.PurchaseToken, sale.ExpiryUtc);
            return Task.FromResult(sale);
        }
    }
}
