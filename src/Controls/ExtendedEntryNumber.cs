using Xamarin.Forms;

namespace BarcodeScanner.Controls
{
    /// <summary>
    /// The entry the app uses for quantities, numbers and dates.
    /// </summary>
    public class ExtendedEntryNumber : Entry
    {
    }
}
