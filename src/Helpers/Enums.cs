namespace BarcodeScanner.Helpers
{
    /// <summary>
    /// Enums whose integer values are stored in the settings: their numbers must not change.
    /// </summary>
    public static class Enums
    {
        public enum ScanResolution
        {
            Default = 0,
            Low = 1,
            Medium = 2,
            High = 3
        }
    }

    /// <summary>
    /// Where a new scan line goes (Settings.NewBarcodePosition): 0 at the top, 1 at the bottom.
    /// </summary>
    public enum NewBarcodePosition
    {
        Top = 0,
        Bottom = 1
    }
}
