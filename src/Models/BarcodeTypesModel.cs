/*
 * Pairs a BarcodeFormat value with two boolean flags.
 */
using BarcodeScanner.Helpers;


namespace BarcodeScanner.Models
{
    public class BarcodeTypesModel
    {
        public BarcodeFormat BarcodeType { get; set; }

        public bool IsSupport { get; set; }

        public bool IsSetting { get; set; }
    }
}
