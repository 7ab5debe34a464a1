/*
 * Code-behind for a Xamarin.Forms page that lists barcode headers and deletes them on tap. The
 * constructor hands the page's navigation and collection view to the view model taken from
 * BindingContext. A delete tap finds the header by ID, asks the user to confirm, then removes its
 * items and the header from the database, and drops the header from the list.
 */
using BarcodeScanner.Data;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeHeaderListView : ContentPage
    {
        public BarcodeHeaderListView()
        {
            // This must run first, because the following casts read BindingContext and would hit a
            // null reference if it were still unset.
            InitializeComponent();
            (BindingContext as ViewModels.BarcodeHeaderListViewModel).Navigation = Navigation;
            (BindingContext as ViewModels.BarcodeHeaderListViewModel)._collectionView = collection;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void Delete_Tapped(object sender, EventArgs e)
        {
            System.Console.WriteLine(@"Delete : " + (e as TappedEventArgs).Parameter?.ToString());

            var selectedItem = (BindingContext as ViewModels.BarcodeHeaderListViewModel).SearchResult.FirstOrDefault(i => i.ID == (int)(e as TappedEventArgs).Parameter);
            this.collection.SelectedItem = selectedItem;

            var database = await BarcodeDatabase.Instance;

            // Short-circuiting means the dialog appears only for a found header with a positive
            // ID.
            var answer = selectedItem != null && selectedItem.ID > 0 && await DisplayAlert("Delete", $"{AppResources.DeleteQuestion}\n{selectedItem.DisplayName}", "OK", "CANCEL");
            if (answer){
                // The header's item rows are deleted by header ID before the header row itself.
                await database.ExecuteDeleteSubTableAsync<BarcodeItemsModel>(selectedItem.ID);

                var result = await database.DeleteAsync<BarcodeHeaderModel>(selectedItem.ID);
                // The list is updated only if the delete affected at least one row.
                if(result > 0){
                    (BindingContext as ViewModels.BarcodeHeaderListViewModel).SearchResult.Remove(selectedItem);
                }
            }
        }
    }
}
