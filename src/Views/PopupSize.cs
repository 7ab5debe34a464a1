using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// The popup sizes the app's dialogs use.
    /// </summary>
    public static class PopupSize
    {
        public static Size Small => new Size(300, 300);

        public static Size Large => new Size(350, 600);
    }
}
