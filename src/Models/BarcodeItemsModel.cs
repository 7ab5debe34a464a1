/*
 * SQLite-mapped line item of a scan list, holding a barcode with its quantities, dates and notes.
 */
using SQLite;

namespace BarcodeScanner.Models
{
    public class BarcodeItemsModel : BaseModel
    {
        /// <summary>
        /// Both indexes are non-unique, so lookups by HeaderID or Barcode use an index while the
        /// same barcode may repeat under one header.
        /// </summary>
        [Indexed(Name = "idx_barcodeitem_header", Order = 1, Unique = false)]
        public int HeaderID { get; set; }

        [Indexed(Name = "idx_barcodeitem", Order = 1, Unique = false)]
        public string Barcode { get; set; }
        public string BarcodeName { get; set; }
        public double OrderQty { get; set; }
        public string ScanDate { get; set; }
        public string Location { get; set; }
        public string ExpiryDate { get; set; }
        public string Comment { get; set; }
        public double InstructQty { get; set; }
        public string ModifyDate { get; set; }

        public string AddInfo { get; set; }
    }
}
