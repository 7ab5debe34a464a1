namespace BarcodeScanner.Helpers
{
    /// <summary>
    /// Barcode symbologies. The supported list is stored as JSON numbers, so the values are fixed.
    /// </summary>
    public enum BarcodeFormat
    {
        Code128 = 0,
        Code39 = 1,
        Ean13 = 2,
        UpcA = 3,
        UpcE = 4,
        Itf = 5,
        Itf14 = 6,
        QrCode = 7,
        Code93 = 8,
        Codabar = 9,
        DataMatrix = 10,
        Ean8 = 11,
        Pdf417 = 12,
        AztecCode = 13,
        Code39Mod43 = 14,
        GS1DataBarCode = 15,
        GS1DataBarExpandedCode = 16,
        GS1DataBarLimitedCode = 17,
        MicroQRCode = 18,
        MicroPdf417 = 19
    }
}
