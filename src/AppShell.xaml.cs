/*
 * Backs up and restores the app's database file from the shell's event handlers. Backup checks for
 * internet and a valid subscription, then asks ExportToShare for an exported file. On Android it
 * passes that file to a platform permission service; on other platforms it opens the Essentials
 * share sheet. Restore checks the subscription and storage permission, opens a file picker
 * filtered to database-like types, and copies the chosen file over Constants.DatabasePath. Both
 * handlers are async void, so each shows its own failures as alerts instead of throwing to a
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Resources;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner
{
    public partial class AppShell : Shell
    {

        public AppShell()
        {

            InitializeComponent();


        }


        /// <summary>
        /// Runs only with internet access and a valid subscription; each failed check shows an
        /// alert and stops before anything is exported.
        /// </summary>
        private async void Backup_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No internet", AppResources.InternetCheck, "OK");
                return;
            }

            if (!Settings.IsSubValid)
            {
                await DisplayAlert("No Valid", AppResources.FreeWarning2, "OK");
                return;
            }

            string file = await ExportToShare.Instance.DBToExport();
            // An empty result or a path that does not exist ends the handler silently, with no
            // alert.
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                // On Android the file goes to the IShareFilePermission service with a generic
                // binary MIME type; Share.RequestAsync is used only on other platforms.
                if (Device.RuntimePlatform == Device.Android)
                {
                    try
                    {
                        DependencyService.Get<IShareFilePermission>().GrantPermission(file, "application/octet-stream");



                    }
                    catch (Exception ex)
                    {
                        // Errors are shown on the application's main page, not through this
                        // shell's own DisplayAlert.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    }



                }
                else
                {
                    try
                    {
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = "DB File",
                            File = new ShareFile(file)
                        });
                    }
                    catch (Exception ex)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    }
                }

            }


        }

        private async void Restore_Clicked(object sender, EventArgs e)
        {

            if (!Settings.IsSubValid)
            {
                await DisplayAlert("No Valid", AppResources.FreeWarning2, "OK");
                return;
            }

            // When storage permission is refused, the app settings are opened so the user can
            // grant it, and no file is picked.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return;
            }


             // iOS filters by UTType identifiers and Android by MIME types; the same set is reused
             // below to check the picked file's reported type.
             var fileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
             {
                { DevicePlatform.iOS, new[] { "public.data", "application/octet-stream" } }, // UTType values
                { DevicePlatform.Android, new[] {
           "application/x-binary",
           "application/octet-stream",
           "application/vnd.sqlite3",
           "application/x-sqlite3" } }, // MIME type
                    });



           var result = await FilePicker.PickAsync(new PickOptions
           {
               PickerTitle = "Please select a file",
               FileTypes = fileTypes,

           });



            // A null result means the picker was cancelled, so nothing is restored.
            if (result != null)
            {
                System.Console.WriteLine(result.FullPath);
                System.Console.WriteLine(result.ContentType);
                // Only a pick of a type the picker's filter allows for this platform is restored;
                // any other reported type returns without copying.
                if (!fileTypes.Value.Contains(result.ContentType))
                {
                    return;
                }


                // The copy replaces the file the app's database is opened from.
                string dbPath = Constants.DatabasePath;

                try
                {
                    // Overwrites the live database file in place with the picked file; a failure
                    // is shown, and the old file may remain.
                    File.Copy(result.FullPath, dbPath, true);

                }
                catch (Exception err)
                {
                    System.Console.WriteLine(err.Message);
                    await DisplayAlert("Err", err.Message, "OK");
                }
            }

        }

    }
}
