/*
 * Keeps the app's settings in the platform preference store through Xamarin.Essentials
 * Preferences, with one static property per key. Nothing is cached: each getter reads the store
 * with a fallback default, and each setter writes at once, so values persist across launches and
 * every caller sees the latest write. The properties cover scanning behaviour, connection and
 * device identifiers, subscription state and Bluetooth scanner details. IsSubValid is the only
 * default built from other properties, and it reads HasPurchasedSub and SubExpirationDate while
 * its own key is unset.
 */
using System;
using Xamarin.Essentials;
using BarcodeScanner.Services;
using static BarcodeScanner.Helpers.Enums;

namespace BarcodeScanner.Helpers
{
    /// <summary>
    /// Each key string matches its property name exactly as spelled. Changing a key leaves values
    /// saved under the old key unreachable, and the getter then returns its default.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Keep this key's spelling exactly as written, since it addresses values already saved on
        /// devices.
        /// </summary>
        public static int ScannerCoutinueTime
        {
            get => Preferences.Get("ScannerCoutinueTime", 1);
            set => Preferences.Set("ScannerCoutinueTime", value);
        }

        public static bool IsScannerCoutinue
        {
            get => Preferences.Get("IsScannerCoutinue", true);
            set => Preferences.Set("IsScannerCoutinue", value);
        }

        public static int Fps
        {
            get => Preferences.Get("Fps", 30);
            set => Preferences.Set("Fps", value);
        }

        /// <summary>
        /// Stored as the integer value of a ScanResolution member, with ScanResolution.Default as
        /// the fallback, so reordering that enum shifts what saved numbers mean.
        /// </summary>
        public static int ScanningResolution
        {
            get => Preferences.Get("ScanningResolution", Convert.ToInt32(ScanResolution.Default));
            set => Preferences.Set("ScanningResolution", value);
        }

        public static bool IsFocusAreaOfScanBox
        {
            get => Preferences.Get("IsFocusAreaOfScanBox", false);
            set => Preferences.Set("IsFocusAreaOfScanBox", value);
        }

        /// <summary>
        /// An empty string is the unset value here and for the other string keys, so a reader can't
        /// tell a key that was never set from one set to empty.
        /// </summary>
        public static string Language
        {
            get => Preferences.Get("Language", string.Empty);
            set => Preferences.Set("Language", value);
        }

        public static int ScanViewHeight
        {
            get => Preferences.Get("ScanViewHeight", 150);
            set => Preferences.Set("ScanViewHeight", value);
        }

        public static int BarcodeScanButtonHeight
        {
            get => Preferences.Get("BarcodeScanButtonHeight", 50);
            set => Preferences.Set("BarcodeScanButtonHeight", value);
        }

        public static bool IsScanRightAway
        {
            get => Preferences.Get("IsScanRightAway", true);
            set => Preferences.Set("IsScanRightAway", value);
        }

        public static bool IsScanDuplicate
        {
            get => Preferences.Get("IsScanDuplicate", false);
            set => Preferences.Set("IsScanDuplicate", value);
        }

        public static bool IsScanDuplicateCount
        {
            get => Preferences.Get("IsScanDuplicateCount", true);
            set => Preferences.Set("IsScanDuplicateCount", value);
        }

        public static bool IsScanBeep
        {
            get => Preferences.Get("IsScanBeep", true);
            set => Preferences.Set("IsScanBeep", value);
        }

        public static bool IsScanVibrate
        {
            get => Preferences.Get("IsScanVibrate", true);
            set => Preferences.Set("IsScanVibrate", value);
        }

        public static string UDID
        {
            get => Preferences.Get("UDID", string.Empty);
            set => Preferences.Set("UDID", value);
        }

        public static string ServerIP
        {
            get => Preferences.Get("ServerIP", string.Empty);
            set => Preferences.Set("ServerIP", value);
        }

        public static bool IsBarcodeMasterDeleteInsert
        {
            get => Preferences.Get("IsBarcodeMasterDeleteInsert", false);
            set => Preferences.Set("IsBarcodeMasterDeleteInsert", value);
        }

        /// <summary>
        /// The type is written as Helpers.NewBarcodePosition because inside this class the bare
        /// name would resolve to this property rather than the enum.
        /// </summary>
        public static int NewBarcodePosition
        {
            // Stored as the integer value of NewBarcodePosition. Reordering that enum remaps saved
            // choices.
            get => Preferences.Get("NewBarcodePosition", Convert.ToInt32(Helpers.NewBarcodePosition.Top));
            set => Preferences.Set("NewBarcodePosition", value);
        }

        public static bool DecimalPoint
        {
            get => Preferences.Get("DecimalPoint", false);
            set => Preferences.Set("DecimalPoint", value);
        }

        public static bool InspectionMode
        {
            get => Preferences.Get("InspectionMode", false);
            set => Preferences.Set("InspectionMode", value);
        }

        //Subscribe
        public static bool HasPurchasedSub
        {
            get => Preferences.Get("HasPurchasedSub", false);
            set => Preferences.Set("HasPurchasedSub", value);
        }

        public static bool CheckSubStatus
        {
            get => Preferences.Get("CheckSubStatus", false);
            set => Preferences.Set("CheckSubStatus", value);
        }

        public static string SubReceipt
        {
            get => Preferences.Get("SubReceipt", string.Empty);
            set => Preferences.Set("SubReceipt", value);
        }

        /// <summary>
        /// The fallback argument is evaluated before Preferences.Get runs, so
        /// TimerServerUtcSync.GetNetworkTime() is called on every read, even when a date is already
        /// stored. If the key is unset, the result is three days before the time that call returns.
        /// </summary>
        public static DateTime SubPriceDate
        {
            get => Preferences.Get("SubPriceDate", TimerServerUtcSync.GetNetworkTime().AddDays(-3));
            set => Preferences.Set("SubPriceDate", value);
        }

        public static string SubPrice
        {
            get => Preferences.Get("SubPrice", string.Empty);
            set => Preferences.Set("SubPrice", value);
        }

        /// <summary>
        /// If nothing is stored, the fallback is DateTime.UtcNow at the moment of the read, so two
        /// reads of an unset key return different values.
        /// </summary>
        public static DateTime TransactionDateUtc
        {
            get => Preferences.Get("TransactionDateUtc", DateTime.UtcNow);
            set => Preferences.Set("TransactionDateUtc", value);
        }

        public static DateTime SubExpirationDate
        {
            get => Preferences.Get("SubExpirationDate", DateTime.UtcNow);
            set => Preferences.Set("SubExpirationDate", value);
        }

        public static DateTime SyncStatusDate
        {
            // This uses the same fallback as SubPriceDate: GetNetworkTime is called on every read,
            // and an unset key yields three days before its result.
            get => Preferences.Get("SyncStatusDate", TimerServerUtcSync.GetNetworkTime().AddDays(-3));
            set => Preferences.Set("SyncStatusDate", value);
        }

        public static string OrderId
        {
            get => Preferences.Get("OrderId", string.Empty);
            set => Preferences.Set("OrderId", value);
        }

        /// <summary>
        /// The default expression runs on every read and calls GetNetworkTime, but its result is
        /// used only while the key is unset. After any write, the stored flag is returned and no
        /// longer follows HasPurchasedSub or SubExpirationDate. For example, with the key unset,
        /// HasPurchasedSub true and an expiration later than the network time, the getter returns
        /// true; once the flag is set to false, it stays false until it is set again.
        /// </summary>
        public static bool IsSubValid
        {
            get => Preferences.Get("IsSubValid", HasPurchasedSub && SubExpirationDate > TimerServerUtcSync.GetNetworkTime());
            set => Preferences.Set("IsSubValid", value);
        }

        //Barcode device
        public static string ScannerDevice
        {
            // Stored as text, and "10" is returned until a value is set.
            get => Preferences.Get("ScannerDevice", "10");
            set => Preferences.Set("ScannerDevice", value);
        }

        /// <summary>
        /// BleLastGuid and BleLastName are separate keys written independently, so one can hold a
        /// value while the other is empty.
        /// </summary>
        public static string BleLastGuid
        {
            get => Preferences.Get("BleLastGuid", string.Empty);
            set => Preferences.Set("BleLastGuid", value);
        }

        public static string BleLastName
        {
            get => Preferences.Get("BleLastName", string.Empty);
            set => Preferences.Set("BleLastName", value);
        }

        public static bool IsAutoConnect
        {
            get => Preferences.Get("IsAutoConnect", true);
            set => Preferences.Set("IsAutoConnect", value);
        }

        public static string BleScannerType
        {
            get => Preferences.Get("BleScannerType", string.Empty);
            set => Preferences.Set("BleScannerType", value);
        }

        public static bool IsCode128LengthMode
        {
            get => Preferences.Get("IsCode128LengthMode", false);
            set => Preferences.Set("IsCode128LengthMode", value);
        }

        /// <summary>
        /// Returns 0 when unset. Nothing here links it to IsCode128LengthMode, so each is stored
        /// and read on its own.
        /// </summary>
        public static int Code128Length
        {
            get => Preferences.Get("Code128Length", 0);
            set => Preferences.Set("Code128Length", value);
        }

        public static bool IsDoubleScanVibrate
        {
            get => Preferences.Get("IsDoubleScanVibrate", false);
            set => Preferences.Set("IsDoubleScanVibrate", value);
        }

        public static bool IsDoubleScanBeep
        {
            get => Preferences.Get("IsDoubleScanBeep", false);
            set => Preferences.Set("IsDoubleScanBeep", value);
        }

        public static bool IsOnlyScanBarcodeMaster
        {
            get => Preferences.Get("IsOnlyScanBarcodeMaster", false);
            set => Preferences.Set("IsOnlyScanBarcodeMaster", value);
        }

        /// <summary>
        /// Defaults to true, as do IsScannerCoutinue, IsScanRightAway, IsScanDuplicateCount,
        /// IsScanBeep, IsScanVibrate and IsAutoConnect; every other flag here starts false.
        /// </summary>
        public static bool IsHUD
        {
            get => Preferences.Get("IsHUD", true);
            set => Preferences.Set("IsHUD", value);
        }
    }
}
