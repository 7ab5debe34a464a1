/*
 * Drives the settings page as a user would and checks where its choices land. The first test picks
 * a scanner device, a language and a server address. It then follows them through the translated
 * shell titles, the line page that opens for that device, and a Send to PC delivered to a local
 * test server. The second test stores values in Settings before opening the page and checks that
 * its controls show them. It then edits a radio button and an entry and reads the new values back
 * from Settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    public class SettingsPageTests
    {
        /// <summary>
        /// Index of the Settings page among the shell's items, used both to open it and to read its
        /// translated title.
        /// </summary>
        const int SettingsItem = 2;

        [Fact]
        public async Task Chosen_device_language_and_server_address_drive_the_next_list_and_Send_to_PC()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var header = new BarcodeHeaderModel { Title = "Shelf A", HeaderDate = DateTime.Now.ToString("yyyy-MM-dd"), CreateDate = DateTime.Now, IsInspection = "N" };
            await database.InsertHeaderAsync(header);
            // Started before the try so the finally stops it even when an assertion fails.
            var server = new BarcodeServer.Server { OutputFolder = Path.Combine(TestApp.DataFolder, "received") };
            server.Start(IPAddress.Loopback, BarcodeServer.Server.DefaultPort);
            try
            {
                var page = Assert.IsType<ScannerSettingView>(TestApp.OpenFlyoutItem(SettingsItem));
                var device = page.FindByName<Picker>("pickerScannerDevice");
                // Setting SelectedIndex, found by the device's code, stands in for the user's
                // choice, so the page's own change handling is what stores it.
                device.SelectedIndex = device.ItemsSource.Cast<ScannerDeviceModel>().ToList().FindIndex(d => d.Device == "20");
                var language = page.FindByName<Picker>("pickerLanguage");
                language.SelectedIndex = language.ItemsSource.Cast<LanguageModel>().ToList().FindIndex(l => l.ShortName == "ko");
                page.FindByName<Entry>("serverIP").Text = "127.0.0.1";

                // The shell's titles follow the language at once.
                Assert.Equal("설정", TestApp.Shell.Items[SettingsItem].Title);
                Assert.Equal("설정", page.Title);

                var lists = (BarcodeHeaderListViewModel)TestApp.OpenFlyoutItem(0).BindingContext;
                await TestApp.RunToEnd(() => lists.LineItemTappedCommand.Execute(header), "the lines");
                // The device chosen above makes the scan list open the HID page.
                await TestApp.WaitUntil(() => TestApp.CurrentPage is BarcodeLineItemHIDPage, what: "HID page");

                var hid = (BarcodeLineItemHIDViewModel)TestApp.CurrentPage.BindingContext;
                await TestApp.RunToEnd(() => hid.SendToPCCommand.Execute(null), "the send");

                // The alert carries the server's reply naming the list it received.
                await TestApp.WaitForAlert("Send: Received 'Shelf A'");
                Assert.Equal("Shelf A", server.Received.Single().Title);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task Page_shows_the_stored_choices_and_stores_position_and_heights()
        {
            await TestApp.StartAsync();
            Settings.ScannerDevice = "30";
            Settings.Language = "ko";
            Settings.ServerIP = "10.0.0.5";
            // Written after start but before the page opens, so the page reads them as its initial
            // choices.
            Settings.NewBarcodePosition = 1;

            var page = Assert.IsType<ScannerSettingView>(TestApp.OpenFlyoutItem(SettingsItem));

            Assert.Equal("30", ((ScannerDeviceModel)page.FindByName<Picker>("pickerScannerDevice").SelectedItem).Device);
            Assert.Equal("ko", ((LanguageModel)page.FindByName<Picker>("pickerLanguage").SelectedItem).ShortName);
            Assert.Equal("10.0.0.5", page.FindByName<Entry>("serverIP").Text);
            Assert.True(page.FindByName<RadioButton>("positionBottom").IsChecked);

            page.FindByName<RadioButton>("positionTop").IsChecked = true;
            page.FindByName<Entry>("scanViewHeight").Text = "220";

            // Checking the top button stores 0 at once, with no separate save step, and the height
            // entry stores 220 as a number.
            Assert.Equal(0, Settings.NewBarcodePosition);
            Assert.Equal(220, Settings.ScanViewHeight);
        }
    }
}
