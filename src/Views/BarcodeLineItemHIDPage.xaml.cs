/*
 * Code-behind for a page that lists the line items of one barcode header, held in
 * `_barcodeHeaderModel`, and hands the header to the view model `vm` along with the page's
 * navigation and collection view. When the page appears, it puts focus on a scan entry for the
 * current platform with that entry's text fully selected. Taps and focus events on rows look up
 * the matching `ProductListItem` by ID and make it the collection's selection. Quantity entries
 * are filtered to numbers. When the page disappears, `Closed` is raised with the header that was
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BarcodeScanner.Common;
using BarcodeScanner.Controls;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private ISoftwareKeyboardService _keyboardService;
        private ExtendedEntryBarcodeScan _currententry;
        /// <summary>
        /// Callback raised from OnDisappearing with the header given to the constructor, so the
        /// caller gets the same model back.
        /// </summary>
        public Action<BarcodeHeaderModel> Closed;

        private BarcodeHeaderModel _barcodeHeaderModel;
        public BarcodeLineItemHIDPage(BarcodeHeaderModel item)
        {
            InitializeComponent();
            vm.Navigation = Navigation;
            _keyboardService = DependencyService.Get<ISoftwareKeyboardService>();
            _barcodeHeaderModel = item;
            vm.SelectedHeader = item;
            // The header and collection view are assigned before `vm.OnAppearing` is called just
            // below.
            vm._collectionView = collection;
            vm.OnAppearing();
            // Only the Bottom and Top settings change the scroll mode; any other value leaves the
            // collection's default.
            switch (Settings.NewBarcodePosition)
            {
                case (int)NewBarcodePosition.Bottom:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
                    break;
                case (int)NewBarcodePosition.Top:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView;
                    break;
                default:
                    break;
            }

            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Selects all text, waits 100 ms, then focuses the entry and hides the soft
                // keyboard, so the entry ends up focused without the on-screen keyboard showing.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    txtNewProductAndroid.CursorPosition = 0;
                    if (txtNewProductAndroid.Text != null)
                        txtNewProductAndroid.SelectionLength = txtNewProductAndroid.Text.Length;

                    await Task.Delay(100);
                    txtNewProductAndroid.Focus();

                    txtNewProductAndroid.HideKeyboard();
                });
            }
            else
            { 
                if (Device.RuntimePlatform == Device.iOS)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        txtNewProductIOS.CursorPosition = 0;
                        if (txtNewProductIOS.Text != null)
                            txtNewProductIOS.SelectionLength = txtNewProductIOS.Text.Length;

                        await Task.Delay(100);
                        txtNewProductIOS.Focus();
                    });
                }
            }
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Fires every time the page disappears, not only when it is removed, so `Closed` may
            // run more than once.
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
            // The tap parameter is cast to int and matched on ID; if no item matches,
            // FirstOrDefault returns null and the selection is cleared.
            ProductListItem thisProduct =
                vm.SearchResult.FirstOrDefault(i => i.ID == (int)((TappedEventArgs)e).Parameter);
            collection.SelectedItem = thisProduct;
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            ProductListItem thisProduct =
                vm.SearchResult.Where(i => i.ID == (int)((ExtendedEntryNumber)sender).ReturnCommandParameter).FirstOrDefault();
            collection.SelectedItem = thisProduct;
        }

        private void NumberButton_Clicked(object sender, EventArgs e)
        {
            ProductListItem thisProduct =
                vm.SearchResult.Where(i => i.ID == (int)((Button)sender).CommandParameter).FirstOrDefault();
            collection.SelectedItem = thisProduct;
        }

        private void NumberButton_Tapped(object sender, EventArgs e)
        {
            ProductListItem thisProduct =
               vm.SearchResult.Where(i => i.ID == (int)((TappedEventArgs)e).Parameter).FirstOrDefault();
            collection.SelectedItem = thisProduct;
        }

        /// <summary>
        /// A value that fails to parse loses its last character, for example "12a" becomes "12"
        /// under int parsing. A value that parses is written back unchanged. Empty or whitespace
        /// text is left alone.
        /// </summary>
        public void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The setting decides whether decimals are accepted (double) or only whole numbers
            // (int).
            if (Settings.DecimalPoint)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    bool result = double.TryParse(e.NewTextValue, out _);

                    if (result)
                        ((Entry)sender).Text = e.NewTextValue;
                    else
                        ((Entry)sender).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    bool result = int.TryParse(e.NewTextValue, out _);

                    if (result)
                        ((Entry)sender).Text = e.NewTextValue;
                    else
                        ((Entry)sender).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
        }

        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            // An emptied quantity becomes "0" when focus leaves, and the row is then deselected.
            if (string.IsNullOrEmpty(((ExtendedEntryNumber)sender).Text))
                ((ExtendedEntryNumber)sender).Text = "0";

            collection.SelectedItem = null;
        }

        void BarcodeScanButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // On Android, tapping toggles the soft keyboard for the entry recorded in
            // `_currententry`. Nothing happens if that entry has not been focused yet.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (_currententry != null)
                {
                    if (_keyboardService.IsKeyboardVisible)
                        _currententry.HideKeyboard();
                    else
                        _currententry.ShowKeyboard();
                }
            }
            else
            {
                // On other platforms, the tap only flips `vm.IsEnableKeyboard`.
                if (vm.IsEnableKeyboard)
                    vm.IsEnableKeyboard = false;
                else
                    vm.IsEnableKeyboard = true;
            }
        }

        private void txtNewProductIOS_Focused(object sender, FocusEventArgs e)
        {
            // Selects the whole text each time the entry gets focus, so the next input replaces
            // it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                txtNewProductIOS.CursorPosition = 0;
                if (txtNewProductIOS.Text != null)
                    txtNewProductIOS.SelectionLength = txtNewProductIOS.Text.Length;
            });
        }

        private void txtNewProductAndroid_Focused(object sender, FocusEventArgs e)
        {
            // Stores the entry so TapGestureRecognizer_Tapped can show or hide its keyboard. The
            // `as` cast leaves null if the sender is another control type.
            _currententry = sender as ExtendedEntryBarcodeScan;
        }
    }
}
