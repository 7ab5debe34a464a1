/*
 * Binds the settings page to the app's settings. The two lists come from the shared
 * LanguageSupport and ScannerDeviceSupport instances. The two selected-item properties map a
 * stored code to the list entry that holds it. Every other property passes its value through to
 * the Settings property of the same name. Nothing is cached here, so each get reads Settings
 * again.
 */
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.CommunityToolkit.Helpers;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// The settings page: each property reads its value from Helpers.Settings and writes a change
    /// straight back, so the next page that reads the setting sees it.
    /// </summary>
    public class ScannerSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Hands out the shared list itself, so the picker's items and the entry the getter below
        /// returns are the same objects.
        /// </summary>
        public List<ScannerDeviceModel> ScannerDeviceList => ScannerDeviceSupport.Instance.ScannerDeviceList;

        public List<LanguageModel> LanguageList => LanguageSupport.Instance.LanguageList;

        /// <summary>
        /// The entry whose Device is the stored code; null when the code is not in the list.
        /// </summary>
        public ScannerDeviceModel SelectedScannerDevice
        {
            // Matches the stored code against each entry's Device; when none matches, the picker
            // shows no selection.
            get => ScannerDeviceList.FirstOrDefault(d => d.Device == Settings.ScannerDevice);
            set
            {
                // A null selection, as when the picker is cleared, is ignored and the stored code
                // is kept.
                if (value == null) return;
                Settings.ScannerDevice = value.Device;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A choice also sets the current culture, so every translated text changes at once.
        /// </summary>
        public LanguageModel SelectedLanguage
        {
            // Compares the stored culture name with ShortName: "ko" finds the Korean entry, and an
            // unknown name gives null.
            get => LanguageList.FirstOrDefault(l => l.ShortName == Settings.Language);
            set
            {
                if (value == null) return;
                Settings.Language = value.ShortName;
                // ShortName comes from LanguageSupport's fixed list, such as "en" or "ko", so it
                // is a culture name that CultureInfo accepts.
                LocalizationResourceManager.Current.CurrentCulture = new CultureInfo(value.ShortName);
                OnPropertyChanged();
            }
        }

        public string ServerIP
        {
            get => Settings.ServerIP;
            // These pass-through setters have no equality check, so each assignment writes
            // Settings and raises PropertyChanged even when the value is unchanged. The address is
            // not checked here; SocketClient.Push reads Settings.ServerIP at each send.
            set { Settings.ServerIP = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// 0 puts a new scan line at the top, 1 at the bottom (Helpers.NewBarcodePosition).
        /// </summary>
        public int NewBarcodePosition
        {
            get => Settings.NewBarcodePosition;
            // Any int is written as given; nothing here limits it to 0 or 1.
            set { Settings.NewBarcodePosition = value; OnPropertyChanged(); }
        }

        public bool IsScanDuplicate
        {
            get => Settings.IsScanDuplicate;
            set { Settings.IsScanDuplicate = value; OnPropertyChanged(); }
        }

        public bool IsScanDuplicateCount
        {
            get => Settings.IsScanDuplicateCount;
            set { Settings.IsScanDuplicateCount = value; OnPropertyChanged(); }
        }

        public bool DecimalPoint
        {
            get => Settings.DecimalPoint;
            set { Settings.DecimalPoint = value; OnPropertyChanged(); }
        }

        public bool IsBarcodeMasterDeleteInsert
        {
            get => Settings.IsBarcodeMasterDeleteInsert;
            set { Settings.IsBarcodeMasterDeleteInsert = value; OnPropertyChanged(); }
        }

        public bool IsOnlyScanBarcodeMaster
        {
            get => Settings.IsOnlyScanBarcodeMaster;
            set { Settings.IsOnlyScanBarcodeMaster = value; OnPropertyChanged(); }
        }

        public bool IsScanBeep
        {
            get => Settings.IsScanBeep;
            set { Settings.IsScanBeep = value; OnPropertyChanged(); }
        }

        public bool IsScanVibrate
        {
            get => Settings.IsScanVibrate;
            set { Settings.IsScanVibrate = value; OnPropertyChanged(); }
        }

        public bool IsDoubleScanBeep
        {
            get => Settings.IsDoubleScanBeep;
            set { Settings.IsDoubleScanBeep = value; OnPropertyChanged(); }
        }

        public bool IsDoubleScanVibrate
        {
            get => Settings.IsDoubleScanVibrate;
            set { Settings.IsDoubleScanVibrate = value; OnPropertyChanged(); }
        }

        public bool IsHUD
        {
            get => Settings.IsHUD;
            set { Settings.IsHUD = value; OnPropertyChanged(); }
        }

        public bool InspectionMode
        {
            get => Settings.InspectionMode;
            set { Settings.InspectionMode = value; OnPropertyChanged(); }
        }

        public int ScanViewHeight
        {
            get => Settings.ScanViewHeight;
            // Heights go to Settings as given, with no range check.
            set { Settings.ScanViewHeight = value; OnPropertyChanged(); }
        }

        public int BarcodeScanButtonHeight
        {
            get => Settings.BarcodeScanButtonHeight;
            set { Settings.BarcodeScanButtonHeight = value; OnPropertyChanged(); }
        }
    }
}
