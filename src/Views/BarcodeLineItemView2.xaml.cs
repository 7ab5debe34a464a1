/*
 * Code-behind for a page that shows the line items of one barcode header beside a camera scanner
 * control. The constructor hands the view model its navigation, the selected header, the item list
 * and the scanner, then picks how the list scrolls when items arrive. Focusing a quantity entry
 * pauses camera scanning and selects that entry's row by ID, and unfocusing resumes it. Leaving
 * the page passes the header back through Closed.
 */
using Acr.UserDialogs;
using BarcodeScanner.Controls;
using BarcodeScanner.Extensions;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemView2 : ContentPage
    {
        /// <summary>
        /// Invoked from OnDisappearing with the header given to the constructor, so subscribers
        /// hear about it every time the page leaves the screen.
        /// </summary>
        public Action<BarcodeHeaderModel> Closed;
        private BarcodeHeaderModel _barcodeHeaderModel;

        /// <summary>
        /// InitializeComponent must run first because it creates the BindingContext, which must be
        /// a BarcodeLineItemViewModel2, and the named controls that are handed over to it.
        /// </summary>
        public BarcodeLineItemView2(BarcodeHeaderModel item)
        {
            InitializeComponent();

            (BindingContext as BarcodeLineItemViewModel2).Navigation = Navigation;

            _barcodeHeaderModel = item;

            (BindingContext as BarcodeLineItemViewModel2).SelectedHeader = item;
            (BindingContext as BarcodeLineItemViewModel2)._collectionView = collection;
            (BindingContext as BarcodeLineItemViewModel2)._cameraPreview = scannerControl;
            // Values other than Top and Bottom leave the CollectionView's default scroll behaviour in
            // place.
            switch (Settings.NewBarcodePosition)
            {
                case (int)NewBarcodePosition.Top: collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView; break;
                case (int)NewBarcodePosition.Bottom: collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView; break;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.OnAppearing();

            // The ScanCount4EA element is shown only while Settings.IsHUD is true.
            if (Settings.IsHUD)
                ScanCount4EA.IsVisible = true;
            else
                ScanCount4EA.IsVisible = false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Closed?.Invoke(_barcodeHeaderModel);
        }
        private void TxtNewProduct_Focused(object sender, FocusEventArgs e)
        {
        }

        private void TxtNewProduct_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            // The tap parameter must be a boxed int, or the cast throws; an ID with no match in
            // SearchResult yields null and clears the selection.
            var item = (BindingContext as BarcodeLineItemViewModel2).SearchResult.FirstOrDefault(i => i.ID == (int)((TappedEventArgs)e).Parameter);
            collection.SelectedItem = item;
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            // Camera scanning stays off while a quantity is being typed; OrderQtyEntry_UnFocused
            // turns it back on.
            scannerControl.CameraScanningChanged(false);

            var item = (BindingContext as BarcodeLineItemViewModel2).SearchResult
                .Where(i => i.ID == (int)((ExtendedEntryNumber)sender).ReturnCommandParameter).FirstOrDefault();
            collection.SelectedItem = item;
        }

        private void NumberButton_Clicked(object sender, EventArgs e)
        {
            var item = (BindingContext as BarcodeLineItemViewModel2).SearchResult.Where(i => i.ID == (int)((Button)sender).CommandParameter)
                            .FirstOrDefault();
            collection.SelectedItem = item;
        }
        private void NumberButton_Tapped(object sender, EventArgs e)
        {
            var item = (BindingContext as BarcodeLineItemViewModel2).SearchResult.Where(i => i.ID == (int)((TappedEventArgs)e).Parameter)
                            .FirstOrDefault();
            collection.SelectedItem = item;
        }

        /// <summary>
        /// Invalid text is trimmed by its last character. Setting Text to a changed value raises
        /// TextChanged again, so trimming repeats until the text parses: with integers only, "12ab"
        /// becomes "12a" and then "12". Valid text is written back unchanged.
        /// </summary>
        public void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Settings.DecimalPoint)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    bool isValid = Double.TryParse(e.NewTextValue, out _);
                    ((Entry)sender).Text = isValid ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
            else if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                bool isValid = Int32.TryParse(e.NewTextValue, out _);
                ((Entry)sender).Text = isValid ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
            }
        }

        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            // Only an empty value becomes "0"; text of spaces alone is left as it is.
            if (string.IsNullOrEmpty(((ExtendedEntryNumber)sender).Text))
            {
                ((ExtendedEntryNumber)sender).Text = "0";
            }

            // Clearing the selection undoes the row selection made when the entry gained focus.
            collection.SelectedItem = null;

            scannerControl.CameraScanningChanged(true);
        }

        private void BarcodeScanButton_Clicked(object sender, EventArgs e)
        {
            // Starts or stops scanning, whichever is the opposite of the scanner's current state.
            scannerControl.ToggleScanning();
        }
    }
}
