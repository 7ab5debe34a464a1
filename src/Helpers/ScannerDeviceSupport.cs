/*
 * Holds a fixed list of three scanner device options, each pairing a code string with a display
 * name, built once by the private constructor of a single shared instance.
 */
using System.Collections.Generic;
using BarcodeScanner.Models;

namespace BarcodeScanner.Helpers
{
    public class ScannerDeviceSupport
    {
        #region Singleton

        private static readonly ScannerDeviceSupport _instance = new ScannerDeviceSupport();

        private List<ScannerDeviceModel> _scannerDeviceList = new List<ScannerDeviceModel>();

        private ScannerDeviceSupport()
        {
            _scannerDeviceList = new List<ScannerDeviceModel>()
            {
                                        new ScannerDeviceModel()
                                        {
                                            // The codes are strings ("10", "20", "30"), so any
                                            // comparison against them is a string comparison.
                                            Device = "10",
                                            DeviceName = "Phone Camera"
                                        },
                                        new ScannerDeviceModel()
                                        {
                                            Device = "20",
                                            DeviceName = "PDA"
                                        },
                                        new ScannerDeviceModel()
                                        {
                                            Device = "30",
                                            DeviceName = "Barcode Scanner - KDC280"
                                        }

            };
        }

        /// <summary>
        /// Singleton ScannerDeviceSupport instance.
        /// </summary>
        public static ScannerDeviceSupport Instance { get => _instance; }
        #endregion

        /// <summary>
        /// Returns the same list object on every call, so a caller that adds or removes entries
        /// changes the list for every later reader.
        /// </summary>
        public List<ScannerDeviceModel> ScannerDeviceList => _scannerDeviceList;
    }
}
