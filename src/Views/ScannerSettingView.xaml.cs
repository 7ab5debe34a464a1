using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerSettingView : ContentPage
    {
        /// <summary>
        /// The constructor is private, so this page can only be created from inside this class,
        /// never by XAML navigation or other code.
        /// </summary>
        private ScannerSettingView()
        {
            this.InitializeComponent();
        }
    }
}
