using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerSettingView : ContentPage
    {
        /// <summary>
        /// Created by the shell's DataTemplate and by the scan-list page's settings command.
        /// </summary>
        public ScannerSettingView()
        {
            this.InitializeComponent();
        }
    }
}
