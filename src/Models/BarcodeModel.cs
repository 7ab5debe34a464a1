/*
 * SQLite-mapped barcode master record; Barcode is required and unique, so there is one row per
 * barcode value.
 */
using SQLite;

namespace BarcodeScanner.Models
{
    public class BarcodeModel : BaseModel
    {
        [NotNull]
        [Indexed(Name = "uidx_barcode", Order = 1, Unique = true)]
        public string Barcode { get; set; }
        public string BarcodeName { get; set; }
        public string Category { get; set; }

        public string Location { get; set; }

        public string Comment { get; set; }

        public string AddInfo { get; set; }

    }
}
