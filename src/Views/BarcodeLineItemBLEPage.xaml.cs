/*
 * Shows a scanned-barcode header's line items and keeps the view model vm, its collection view and
 * the stored settings in step. The constructor hands vm the navigation, header and collection,
 * then sets the scroll mode from the new-barcode position setting. Each time the page appears it
 * may start a Bluetooth LE auto-connect and sets up sound. On leaving, it passes the header back
 * through Closed and then disconnects. The tap, focus and click handlers select the item whose ID
 * matches the control's parameter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using Xamarin.Essentials;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        /// <summary>
        /// Called when the page disappears, with the same header object that was given to the
        /// constructor.
        /// </summary>
        public Action<BarcodeHeaderModel> Closed;
        private BarcodeHeaderModel _barcodeHeaderModel;

        public BarcodeLineItemBLEPage(BarcodeHeaderModel item)
        {
            InitializeComponent();

            _barcodeHeaderModel = item;
            vm.Navigation = Navigation;
            vm.SelectedHeader = item;
            vm._collectionView = collection;
            // Runs once, at construction, only after the navigation, header and collection have
            // been handed to vm.
            vm.OnAppearing();

            // Any value other than Top or Bottom leaves the default scroll mode.
            switch (Settings.NewBarcodePosition)
            {
                case (int)NewBarcodePosition.Top:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView;
                    break;
                case (int)NewBarcodePosition.Bottom:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Settings.IsAutoConnect)
            {
                AutoConnect.IsChecked = true;

                // The connect is queued on the main thread and not awaited here, so the page
                // finishes appearing before the connection completes.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await vm.BleAutoConnect();
                });
            }
            else
            {
                AutoConnect.IsChecked = false;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                vm.SoundInit();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Subscribers get the header before the BLE link is closed.
            Closed?.Invoke(_barcodeHeaderModel);
            vm.BleDisconnect();
        }

        private void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            // FirstOrDefault yields null when no item has that ID, which clears the selection.
            var selectedItem = vm.SearchResult.FirstOrDefault(i => i.ID == (int)((TappedEventArgs)e).Parameter);
            collection.SelectedItem = selectedItem;
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            // The entry's ReturnCommandParameter carries the item ID, so focusing a quantity field
            // selects its row.
            var selectedItem = vm.SearchResult.Where(i => i.ID == (int)((Controls.ExtendedEntryNumber)sender).ReturnCommandParameter).FirstOrDefault();
            collection.SelectedItem = selectedItem;
        }

        private void NumberButton_Clicked(object sender, EventArgs e)
        {
            var selectedItem = vm.SearchResult.Where(i => i.ID == (int)((Button)sender).CommandParameter).FirstOrDefault();
            collection.SelectedItem = selectedItem;
        }

        private void NumberButton_Tapped(object sender, EventArgs e)
        {
            var selectedItem = vm.SearchResult.Where(i => i.ID == (int)((TappedEventArgs)e).Parameter).FirstOrDefault();
            collection.SelectedItem = selectedItem;
        }

        public void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Settings.DecimalPoint)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Text that fails to parse loses its last character, e.g. "12a" becomes "12".
                    // Setting Text raises TextChanged again, which checks the shortened text.
                    // Empty or whitespace text is left alone.
                    if (double.TryParse(e.NewTextValue, out _))
                    {
                        ((Entry)sender).Text = e.NewTextValue;
                    }
                    else
                    {
                        ((Entry)sender).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Whole numbers only: "3.5" becomes "3." and then, on the next TextChanged,
                    // "3".
                    if (int.TryParse(e.NewTextValue, out _))
                    {
                        ((Entry)sender).Text = e.NewTextValue;
                    }
                    else
                    {
                        ((Entry)sender).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                    }
                }

            }
        }

        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            // An empty quantity becomes "0" on leaving the field. Whitespace-only text is kept as
            // it is, and the row is then deselected.
            if (string.IsNullOrEmpty(((BarcodeScanner.Controls.ExtendedEntryNumber)sender).Text))
            {
                ((BarcodeScanner.Controls.ExtendedEntryNumber)sender).Text = "0";
            }
            collection.SelectedItem = null;
        }

        private void AutoConnect_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Stores the checkbox state; OnAppearing reads it the next time the page is shown.
            if (((CheckBox)sender).IsChecked)
            {
                Settings.IsAutoConnect = true;
            }
            else
            {
                Settings.IsAutoConnect = false;
            }
        }
    }
}
