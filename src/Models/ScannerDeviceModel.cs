/*
 * Pairs a device identifier with its display name.
 */
namespace BarcodeScanner.Models
{
    public class ScannerDeviceModel
    {
        public string Device { get; set; }

        public string DeviceName { get; set; }
    }
}
