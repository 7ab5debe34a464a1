/*
 * Declares an async lookup that returns an Android Publisher SubscriptionPurchaseV2 for a package
 * name and purchase token.
 */
using System.Threading.Tasks;
using Google.Apis.AndroidPublisher.v3.Data;

namespace BarcodeScanner.Interfaces
{
    public interface IVerifyReceiptService
    {
        Task<SubscriptionPurchaseV2> GetReceipt(string packageName, string purchaseToken);
    }
}
