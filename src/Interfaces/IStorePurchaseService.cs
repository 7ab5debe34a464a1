using System.Threading.Tasks;
using BarcodeScanner.Models;

namespace BarcodeScanner.Interfaces
{
    /// <summary>
    /// Platform contract for buying the subscription from the store.
    /// </summary>
    public interface IStorePurchaseService
    {
        /// <summary>
        /// Shows the store's purchase flow; null when nothing was bought.
        /// </summary>
        Task<SubscriptionPurchaseModel> PurchaseSubscription();
    }
}
