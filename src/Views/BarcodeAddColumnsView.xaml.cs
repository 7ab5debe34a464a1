/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeAddColumnsView : ContentPage
    {
        public BarcodeAddColumnsView()
        {
            // Builds the page's controls from the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
