/*
 * Code-behind for a page that passes its navigation to the view model, reruns the view model's
 * search on each appearance, and shares a cache file through the system share sheet.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BarcodeScanner.ViewModels;
using BarcodeScanner.Models;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeMasterView : ContentPage
    {

        public BarcodeMasterView ()
        {
            // The as-cast gives null if BindingContext is not a BarcodeMasterViewModel, and the
            // following assignment then throws.
            InitializeComponent ();
            (BindingContext as BarcodeMasterViewModel).Navigation = Navigation;

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing fires each time the page is shown, so returning here repeats the search.
            await (BindingContext as BarcodeMasterViewModel).Search();
        }

        private async void Share_Clicked(System.Object sender, System.EventArgs e)
        {
            string filename = "Attachment1.txt";
            string text = Path.Combine(FileSystem.CacheDirectory, filename);
            // Each click overwrites the same cache file, so only one copy exists.
            File.WriteAllText(text, "test");

            var request = new ShareFileRequest();
            request.Title = "test";
            request.File = new ShareFile(text);

            await Share.RequestAsync(request);
        }
    }
}
