/*
 * Holds a scanner status string and a flag for hiding the camera view.
 */
namespace BarcodeScanner.Models
{
    public class ScannerStatusModel
    {
        public string Status { get; set; }

        public bool IsCameraViewHide { get; set; }
    }
}
