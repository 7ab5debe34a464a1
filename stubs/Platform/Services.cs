// Stand-ins for the platform implementations of the app's Interfaces/, which the Android project
// registers with DependencyService.
using System;
using System.Threading.Tasks;
using BarcodeScanner.Controls;
using BarcodeScanner.Interfaces;
using Google.Apis.AndroidPublisher.v3.Data;
using Xamarin.Essentials;

namespace BarcodeScanner.Platform
{
    /// <summary>Opening the app's settings page: counted, so a test can see it happen.</summary>
    public class PermissionSettingsService : IPermissionSettingsService
    {
        public static int OpenCount { get; set; }

        public void OpenAppSettings() => OpenCount++;
    }

    /// <summary>Handing a file to other apps: the share sheet takes it.</summary>
    public class ShareFilePermission : IShareFilePermission
    {
        public void GrantPermission(string path, string mimeType)
        {
            Share.RequestAsync(new ShareFileRequest { Title = "Share", File = new ShareFile(path) }).Wait();
        }
    }

    /// <summary>The warning beep: there is no speaker, so it is counted.</summary>
    public class CautionBeep : ICautionBeep
    {
        public static int PlayCount { get; set; }

        public void Play() => PlayCount++;
    }

    /// <summary>The software keyboard: hidden, since a keyboard-wedge scanner types here.</summary>
    public class SoftwareKeyboardService : ISoftwareKeyboardService
    {
        public bool IsKeyboardVisible => false;

        public event EventHandler<SoftwareKeyboardEventArgs> KeyboardHeightChanged;
    }

    /// <summary>
    /// The app store: it answers "not subscribed". Only a test's own call to Subscribe makes it
    /// answer that a purchase token is active until a date.
    /// </summary>
    public class Store : IVerifyReceiptService
    {
        static string _token;
        static DateTime _expiry;

        public static void Subscribe(string purchaseToken, DateTime expiryUtc)
        {
            _token = purchaseToken;
            _expiry = expiryUtc;
        }

        public static void Reset() => _token = null;

        public Task<SubscriptionPurchaseV2> GetReceipt(string packageName, string purchaseToken)
        {
            if (_token == null || purchaseToken != _token)
                return Task.FromResult<SubscriptionPurchaseV2>(null);

            return Task.FromResult(new SubscriptionPurchaseV2
            {
                SubscriptionState = _expiry > DateTime.UtcNow ? "SUBSCRIPTION_STATE_ACTIVE" : "SUBSCRIPTION_STATE_EXPIRED",
                LineItems = new[] { new SubscriptionPurchaseLineItem { ExpiryTimeRaw = _expiry.ToString("o") } }
            });
        }
    }
}
