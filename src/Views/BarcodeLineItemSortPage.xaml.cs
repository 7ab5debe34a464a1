/*
 * Offers a popup whose picker lists "no sorting" first and then each column twice, ascending (▲)
 * before descending (▼), so an entry's position equals the SortingType value cast to int. The
 * constructor selects the passed value. Okay hands the picked index back through ClosedEvent and
 * then dismisses with true. Cancel dismisses with false and raises nothing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// Picks the order of a scan list's lines; the picker's index is the SortingType value.
    /// </summary>
    public partial class BarcodeLineItemSortPage : Popup
    {
        public Action<SortingType> ClosedEvent;

        public BarcodeLineItemSortPage(SortingType sortingType)
        {
            InitializeComponent();

            var columns = new List<string>
            {
                AppResources.Barcode,
                AppResources.BarcodeName,
                AppResources.Location,
                AppResources.ExpiryDate,
                AppResources.Quantity,
                AppResources.InstructQty,
                AppResources.ScanDate
            };

            // Same order as SortingType: NonSort, then each column ascending and descending.
            var items = new List<string> { new TranslateExtension { Text = AppResources.NonSort }.Text };
            foreach (var column in columns)
            {
                var name = new TranslateExtension { Text = column }.Text;
                items.Add(name + " ▲");
                // For the column at zero-based position k, the ▲ entry lands at 1 + 2k and the ▼
                // entry right after it: Location (k = 2) gives 5 and 6.
                items.Add(name + " ▼");
            }

            pickerSort.ItemsSource = items;
            pickerSort.SelectedIndex = (int)sortingType;
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            Dismiss(false);
        }

        private void Okay_Clicked(object sender, EventArgs e)
        {
            ClosedEvent?.Invoke((SortingType)pickerSort.SelectedIndex);
            Dismiss(true);
        }
    }
}
