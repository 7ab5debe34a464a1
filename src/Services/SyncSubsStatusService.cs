using System;
using System.Globalization;
using System.Threading.Tasks;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using Google.Apis.AndroidPublisher.v3.Data;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Services
{
    /// <summary>
    /// Refreshes the stored subscription state from the store. Single shared instance through
    /// GetInstance().
    /// </summary>
    public class SyncSubsStatusService
    {
        private const string PackageName = "com.barcodescanner";

        private const string StateActive = "SUBSCRIPTION_STATE_ACTIVE";

        private static readonly SyncSubsStatusService _instance = new SyncSubsStatusService();

        private SyncSubsStatusService()
        {
        }

        public static SyncSubsStatusService GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Runs only with internet access and a stored purchase token. The store's answer sets
        /// HasPurchasedSub and SubExpirationDate (no answer means not subscribed), and the time of
        /// the check goes to SyncStatusDate. IsSubValid is not written here.
        /// </summary>
        public async Task SyncStatus()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet || string.IsNullOrEmpty(Settings.SubReceipt))
            {
                return;
            }

            IVerifyReceiptService verifyReceipt = DependencyService.Get<IVerifyReceiptService>();
            if (verifyReceipt == null)
            {
                return;
            }

            SubscriptionPurchaseV2 purchase = await verifyReceipt.GetReceipt(PackageName, Settings.SubReceipt);
            DateTime now = TimerServerUtcSync.GetNetworkTime();

            // The latest expiry of the purchase's line items; none known means it ends now.
            DateTime expiry = now;
            bool hasExpiry = false;
            if (purchase != null && purchase.LineItems != null)
            {
                foreach (SubscriptionPurchaseLineItem lineItem in purchase.LineItems)
                {
                    if (string.IsNullOrEmpty(lineItem?.ExpiryTimeRaw))
                    {
                        continue;
                    }

                    DateTime itemExpiry = DateTime.Parse(lineItem.ExpiryTimeRaw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
                    if (!hasExpiry || itemExpiry > expiry)
                    {
                        expiry = itemExpiry;
                        hasExpiry = true;
                    }
                }
            }

            Settings.HasPurchasedSub = purchase != null && purchase.SubscriptionState == StateActive;
            Settings.SubExpirationDate = expiry;
            Settings.SyncStatusDate = now;
        }
    }
}
