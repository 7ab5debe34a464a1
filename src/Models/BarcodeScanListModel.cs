/*
 * Plain data holder, not a SQLite table and without an ID, that joins a header Title with the
 * fields of one scanned item into a single flat row.
 */
namespace BarcodeScanner.Models
{
    public class BarcodeScanListModel
    {
        public string Title  { get; set; }
        public string  Barcode { get; set; }
        public string  BarcodeName { get; set; }
        public double  OrderQty { get; set; }
        public string Location { get; set; }
        public string ExpiryDate { get; set; }
        public string Comment { get; set; }
        public double InstructQty { get; set; }
        public string ScanDate { get; set; }
        public string ModifyDate { get; set; }

        public string AddInfo { get; set; }


    }
}
