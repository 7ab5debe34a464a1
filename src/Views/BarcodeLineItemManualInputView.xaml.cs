using System;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// Takes a barcode typed by hand on the camera scan page.
    /// </summary>
    public partial class BarcodeLineItemManualInputView : Popup
    {
        public Action<string> NewBarcodeInsertEvent;

        public BarcodeLineItemManualInputView()
        {
            InitializeComponent();
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            Dismiss(false);
        }

        /// <summary>
        /// Also wired to the entry's Completed, so pressing return submits the barcode.
        /// </summary>
        private void Okay_Clicked(object sender, EventArgs e)
        {
            NewBarcodeInsertEvent?.Invoke(txtBarcode.Text);
            Dismiss(true);
        }
    }
}
