namespace BarcodeScanner.Models
{
    /// <summary>
    /// The order of a scan list's lines; NonSort keeps the order they were scanned in.
    /// </summary>
    public enum SortingType
    {
        NonSort = 0,
        BarcodeAsc,
        BarcodeDesc,
        BarcodeNameAsc,
        BarcodeNameDesc,
        LocationAsc,
        LocationDesc,
        ExpiryDateAsc,
        ExpiryDateDesc,
        OrderQtyAsc,
        OrderQtyDesc,
        InstructQtyAsc,
        InstructQtyDesc,
        ScannedAsc,
        ScannedDesc
    }
}
