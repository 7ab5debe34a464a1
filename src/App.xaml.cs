/*
 * Sets up the app at launch. It picks a UI language, points the localization manager and resource
 * culture at it, stores a default list of barcode formats on first run, and shows the shell page.
 * The language comes from Settings.Language, or from the thread's UI culture when nothing is
 * stored. Start and resume both run a background subscription status sync whose exceptions are
 * caught inside the task.
 */
using BarcodeScanner.Helpers;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Color = Xamarin.Forms.Color;

namespace BarcodeScanner
{
    public partial class App : Application
    {
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            string platformLicenseKey = string.Empty;
            SyncfusionLicenseProvider.ValidateLicense(Syncfusion.Licensing.Platform.UWP, out platformLicenseKey);
            CultureInfo preferredCulture;
            // With no stored language, each short code is tested as a prefix of the UI culture
            // name. For example, a culture named de-DE stores de once the loop reaches that code.
            // Codes tested before a match write en, so en remains only when no code matches.
            if (string.IsNullOrEmpty(Settings.Language))
            {
                foreach (var item in LanguageSupport.Instance.LanguageListShort)
                {
                    if (Thread.CurrentThread.CurrentUICulture.Name.StartsWith(item))
                    {
                        preferredCulture = Thread.CurrentThread.CurrentUICulture;
                        Settings.Language = item;
                        break;
                    }
                        
                    else
                        Settings.Language = "en";
                }
                    
            }
            // The stored short code decides the culture from here on.
            preferredCulture = new CultureInfo(Settings.Language);

            // The handler is attached before the culture is assigned, so the assignment below also
            // updates AppResources.Culture.
            LocalizationResourceManager.Current.PropertyChanged += (_, __) => AppResources.Culture = LocalizationResourceManager.Current.CurrentCulture;

            LocalizationResourceManager.Current.Init(AppResources.ResourceManager);

            LocalizationResourceManager.Current.CurrentCulture = preferredCulture;

            InitializeComponent();

            // The list is written only when the key is absent, so a saved format list survives
            // later launches. It is stored as JSON text in the application properties.
            if (!Application.Current.Properties.ContainsKey("SupportBarcodeFormat"))
            {
                List<BarcodeFormat> bfc = new List<BarcodeFormat>();
                bfc.Add(BarcodeFormat.Code128);
                bfc.Add(BarcodeFormat.Code39);
                bfc.Add(BarcodeFormat.Ean13);
                bfc.Add(BarcodeFormat.UpcA);
                bfc.Add(BarcodeFormat.UpcE);
                bfc.Add(BarcodeFormat.Itf);
                bfc.Add(BarcodeFormat.Itf14);
                bfc.Add(BarcodeFormat.QrCode);
                bfc.Add(BarcodeFormat.Code93);
                bfc.Add(BarcodeFormat.Codabar);
                bfc.Add(BarcodeFormat.DataMatrix);
                bfc.Add(BarcodeFormat.Ean8);
                bfc.Add(BarcodeFormat.Pdf417);
                bfc.Add(BarcodeFormat.AztecCode);
                //Ios specific
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS, further formats are appended to the same list before it is
                    // serialized.
                    bfc.Add(BarcodeFormat.Itf14);
                    bfc.Add(BarcodeFormat.Code39Mod43);
                    bfc.Add(BarcodeFormat.GS1DataBarCode);
                    bfc.Add(BarcodeFormat.GS1DataBarExpandedCode);
                    bfc.Add(BarcodeFormat.GS1DataBarLimitedCode);
                    bfc.Add(BarcodeFormat.MicroQRCode);
                    bfc.Add(BarcodeFormat.MicroPdf417);
                }
                Application.Current.Properties["SupportBarcodeFormat"] = JsonConvert.SerializeObject(bfc);
                // The save is not awaited, so the constructor goes on while the properties
                // persist.
                Current.SavePropertiesAsync();
            }

            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            AppCenter.Start("android={Your Android App secret here};" +
                  "uwp={Your UWP App secret here};" +
                  "ios={Your iOS App secret here}",
                  typeof(Analytics), typeof(Crashes));

            
            // The sync runs on a thread pool task, so OnStart returns without waiting for it.
            Task.Run(async () =>
            {
                try
                {
                    await SyncSubsStatusService.GetInstance().SyncStatus();
                }
                catch (Exception e)
                {

                }
            });
        }

        private void HandleTracking(PermissionStatus status)
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            Console.WriteLine("OnResume");
            // The same sync runs again on resume, so the subscription status is refreshed after
            // the app returns.
            Task.Run(async () =>
            {
                try
                {
                    await SyncSubsStatusService.GetInstance().SyncStatus();
                }
                catch (Exception e)
                {

                }
            });
        }
    }
}
