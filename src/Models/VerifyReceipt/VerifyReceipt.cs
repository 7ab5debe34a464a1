namespace BarcodeScanner.Models.VerifyReceipt
{
    // https://developer.apple.com/library/content/releasenotes/General/ValidateAppStoreReceipt/Chapters/RequestResponse.html
    // https://developer.apple.com/library/content/releasenotes/General/ValidateAppStoreReceipt/Chapters/ReceiptFields.html
    public class ResponseBody
    {
        // Either 0 if the receipt is valid, or one of the receipt status codes.
        public int status { get; set; }

        // In the JSON file, the value for this key is 0 for subscriptions that have not expired or have been canceled for
        // reasons other than a billing error; otherwise, the value is 1. Located on the latest_receipt_info.
        // Note that a value of 0 does not guarantee that an active subscription exists.
        public int expiration_intent { get; set; }

        // A JSON representation of the receipt.
        public Receipt receipt { get; set; }
    }

    // see https://developer.apple.com/library/content/releasenotes/General/ValidateAppStoreReceipt/Chapters/ReceiptFields.html
    public class Receipt
    {
        // The app's bundle identifier. This corresponds to the value of CFBundleIdentifier in the Info.plist file.
        // Use this value to validate if the receipt was indeed generated for your app.
        public string bid { get; set; }

        // For an auto-renewable subscription, the expiration date for the subscription, expressed as the number of
        // milliseconds since January 1, 1970, UTC.
        public string expires_date { get; set; }
    }

    /// <summary>
    /// Serialized with Newtonsoft.Json and sent to the receipt-validation service.
    /// exclude_old_transactions defaults to true, so it is sent unless a caller clears it.
    /// </summary>
    public class RequestBody
    {
        /// <summary>
        /// JsonProperty maps hyphenated keys, which cannot be C# property names. Renaming the
        /// properties is harmless, but the attribute strings must stay exactly as the service
        /// expects.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("receipt-data")]
        public string receipt_data { get; set; } // Required

        // Only used for receipts that contain auto-renewable subscriptions.
        // Your app's shared secret (a hexadecimal string) if you choose to specify one.
        public string password { get; set; } // Optional

        // Only used for iOS7 style app receipts that contain auto-renewable or non-renewing subscriptions.
        // If value is true, response includes only the latest renewal transaction for any subscriptions.
        [Newtonsoft.Json.JsonProperty("exclude-old-transactions")]
        public bool exclude_old_transactions { get; set; } = true; // Optional
    }
}
