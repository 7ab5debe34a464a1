/*
 * Fills the flyout footer's label with the app assembly's version.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Controls
{
    /// <summary>
    /// The flyout's footer: the app's version.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutFooter : ContentView
    {
        public FlyoutFooter()
        {
            InitializeComponent();
            VersionLabel.Text = typeof(FlyoutFooter).Assembly.GetName().Version.ToString(3);
        }
    }
}
