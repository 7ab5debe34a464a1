/*
 * Drives the BLE scan-list page against a simulated KDC280 scanner. Each test starts the app,
 * opens a new empty list through OpenBleList, plays the user or the scanner, checks settings,
 * scanner state, lines and the database, and ends with LeavePage. OpenBleList first disconnects
 * the scanner and inserts a fresh header, so a test begins with no connection. ScannerSavedEarlier
 * stores the scanner as saved, which is what lets the page auto-connect. Waits go through
 * TestApp.WaitUntil on a condition, with one fixed delay where a test checks that nothing happens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    public class BlePageTests
    {
        /// <summary>
        /// With the scanner out of use, a new list opened from the scan-list page with the BLE
        /// scanner setting.
        /// </summary>
        static async Task<BarcodeLineItemBLEViewModel> OpenBleList()
        {
            // Disconnects before the page opens, so a connection left from an earlier step cannot
            // make the page look auto-connected.
            await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(KDC280.Device);
            Settings.ScannerDevice = "30";
            var database = await BarcodeDatabase.Instance;
            // The header is inserted straight into the database; the PageTitle waited for below is
            // this Title prefixed with "(0)" for the still empty list.
            var header = new BarcodeHeaderModel { Title = "Shelf B", HeaderDate = DateTime.Now.ToString("yyyy-MM-dd"), CreateDate = DateTime.Now, IsInspection = "N" };
            await database.InsertHeaderAsync(header);

            // The cast fails unless the scan-list page is current, which the tests rely on after
            // TestApp.StartAsync and after each LeavePage.
            var listViewModel = (BarcodeHeaderListViewModel)TestApp.CurrentPage.BindingContext;
            // The page sets its title before it loads the (empty) lines.
            await TestApp.RunToEnd(() => listViewModel.LineItemTappedCommand.Execute(header), "list loaded");
            await TestApp.WaitUntil(() => TestApp.CurrentPage is BarcodeLineItemBLEPage, what: "BLE page");
            // Read only once the BLE page is current; reading BindingContext sooner would give the
            // scan-list page's view model.
            var viewModel = (BarcodeLineItemBLEViewModel)TestApp.CurrentPage.BindingContext;
            await TestApp.WaitUntil(() => viewModel.PageTitle == "(0)Shelf B", what: "list loaded");
            return viewModel;
        }

        /// <summary>The scanner as a connect saved it on an earlier visit.</summary>
        static void ScannerSavedEarlier()
        {
            // These are the two values a successful connect stores, as the search test asserts, so
            // the page finds a saved scanner to auto-connect to.
            Settings.BleLastGuid = KDC280.DeviceId.ToString();
            Settings.BleLastName = "KDC280";
        }

        /// <summary>Pulls the trigger once the connected scanner sends to the page.</summary>
        static Task Scan(string barcode) => TestApp.WaitUntil(() => KDC280.PullTrigger(barcode), what: "scanner connected");

        /// <summary>Leaving the page disconnects the scanner, so the next test starts without one.</summary>
        static Task LeavePage() => TestApp.GoBack();

        [Fact]
        public async Task Search_finds_the_scanner_connects_it_saves_it_and_leaving_disconnects()
        {
            await TestApp.StartAsync();
            var viewModel = await OpenBleList();

            // Nothing is connected and no scan has run, so the popup's device list starts empty;
            // in the popup test below, a held scanner is listed at once.
            viewModel.BluetothScannerSearchCommand.Execute(null);
            var popup = await TestApp.WaitForPopup<BluetoothScannerSearchPage>();
            var devices = TestApp.Find<CollectionView>(popup, "DeviceList");
            Assert.Empty(((BluetoothScannerViewModel)popup.BindingContext).Devices);

            TestApp.Tap(TestApp.Find<Button>(popup, "ScanButton"));
            await TestApp.WaitUntil(() => ((BluetoothScannerViewModel)popup.BindingContext).Devices.Any(), what: "scanner found");
            var scanner = ((BluetoothScannerViewModel)popup.BindingContext).Devices.Single();
            Assert.Equal("KDC280", scanner.Name);
            // The connect ends with its writes to the scanner, a second after it connected.
            await TestApp.RunToEnd(() => devices.SelectedItem = scanner, "the connect");

            // Both conditions are awaited together: selecting the device must close the popup and
            // stop the adapter's scan before the saved settings are checked.
            await TestApp.WaitUntil(() => !Popup.ShownPopups.Contains(popup) && !CrossBluetoothLE.Current.Adapter.IsScanning, what: "popup closed, scan stopped");
            Assert.Equal(DeviceState.Connected, KDC280.Device.State);
            Assert.Equal(KDC280.DeviceId.ToString(), Settings.BleLastGuid);
            Assert.Equal("KDC280", Settings.BleLastName);
            Assert.Equal("KDC280", viewModel.BleLastName);

            // LeavePage is also a check here: the scanner must be disconnected once the page is
            // left.
            await LeavePage();
            Assert.Equal(DeviceState.Disconnected, KDC280.Device.State);
        }

        [Fact]
        public async Task A_trigger_pull_adds_a_line_and_a_repeat_adds_one()
        {
            await TestApp.StartAsync();
            ScannerSavedEarlier();
            var viewModel = await OpenBleList();

            // Scan retries the pull until the auto-connected scanner takes it; the repeat below
            // can pull directly because the connection is already up.
            await Scan("4901234567894");
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 1, what: "line");
            KDC280.PullTrigger("4901234567894");
            // The same barcode again leaves one line with OrderQty 2, not a second line.
            await TestApp.WaitUntil(() => viewModel.SearchResult.Single().OrderQty == 2, what: "repeat");

            var database = await BarcodeDatabase.Instance;
            // Polled as well, since the quantity on screen does not show that the database write
            // has finished; .Result blocks on each read inside the condition.
            await TestApp.WaitUntil(() => database.GetDataLineItemAsync<BarcodeItemsModel>(viewModel.SelectedHeader.ID).Result.Single().OrderQty == 2, what: "saved quantity");
            Assert.Equal("4901234567894", viewModel.SearchResult.Single().Barcode);
            await LeavePage();
        }

        [Fact]
        public async Task Auto_connect_reconnects_the_saved_scanner_only_when_on_and_in_range()
        {
            await TestApp.StartAsync();
            ScannerSavedEarlier();

            // On (the default): the saved scanner is connected as the page appears.
            await OpenBleList();
            await TestApp.WaitUntil(() => KDC280.Device.State == DeviceState.Connected, what: "auto-connect");
            Assert.True(TestApp.Find<CheckBox>(TestApp.CurrentPage, "AutoConnect").IsChecked);
            await LeavePage();

            // Off: nothing connects.
            Settings.IsAutoConnect = false;
            await OpenBleList();
            // Nothing should happen, so there is no condition to wait on; the 200 ms pause gives a
            // wrong connect time to show before the assert.
            await Task.Delay(200);
            Assert.Equal(DeviceState.Disconnected, KDC280.Device.State);
            // The checkbox follows Settings.IsAutoConnect: checked in the first case, unchecked
            // here.
            Assert.False(TestApp.Find<CheckBox>(TestApp.CurrentPage, "AutoConnect").IsChecked);
            await LeavePage();

            // On, but the saved scanner is not in range: the error is shown as a toast.
            Settings.IsAutoConnect = true;
            // A fresh random GUID matches no device in range, so the auto-connect must fail.
            Settings.BleLastGuid = Guid.NewGuid().ToString();
            // Toasts from earlier steps are cleared, so the wait below sees only this page's
            // error.
            UserDialogs.Toasts.Clear();
            await OpenBleList();
            await TestApp.WaitUntil(() => UserDialogs.Toasts.Any(t => t.Message.Contains("not in range")), what: "toast");
            Assert.Equal(DeviceState.Disconnected, KDC280.Device.State);
            await LeavePage();
        }

        [Fact]
        public async Task Popup_offers_the_held_scanner_without_a_scan_and_disconnects_or_reconnects_it()
        {
            await TestApp.StartAsync();
            ScannerSavedEarlier();
            var viewModel = await OpenBleList();
            await TestApp.WaitUntil(() => KDC280.Device.State == DeviceState.Connected, what: "auto-connect");

            viewModel.BluetothScannerSearchCommand.Execute(null);
            var popup = await TestApp.WaitForPopup<BluetoothScannerSearchPage>();
            // The connected scanner is listed as soon as the popup opens, with no ScanButton tap.
            Assert.Equal("KDC280", ((BluetoothScannerViewModel)popup.BindingContext).Devices.Single().Name);
            TestApp.Tap(TestApp.Find<Button>(popup, "DisconnectButton"));
            await TestApp.WaitUntil(() => !Popup.ShownPopups.Contains(popup), what: "popup closed");
            Assert.Equal(DeviceState.Disconnected, KDC280.Device.State);
            // PullTrigger gives false while the scanner is not connected, which is why Scan polls
            // it.
            Assert.False(KDC280.PullTrigger("4901234567894"));

            viewModel.BluetothScannerSearchCommand.Execute(null);
            popup = await TestApp.WaitForPopup<BluetoothScannerSearchPage>();
            var devices = TestApp.Find<CollectionView>(popup, "DeviceList");
            // Selecting the listed device again reconnects it, which the scan below proves by
            // adding a line.
            await TestApp.RunToEnd(() => devices.SelectedItem = ((BluetoothScannerViewModel)popup.BindingContext).Devices.Single(), "the connect");
            await Scan("4901234567894");
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 1, what: "line");
            await LeavePage();
        }

        [Fact]
        public async Task Scanner_frames_set_the_scanner_type_and_framed_barcodes_are_cut_out_by_type()
        {
            await TestApp.StartAsync();
            ScannerSavedEarlier();
            var viewModel = await OpenBleList();

            // A serial-number frame (0x32 0x31 or 0x32 0x32, then the type letter) adds no line.
            // A barcode frame (0x03 0x00 0x00): type "k" drops 7 leading and 6 trailing bytes
            // (CR LF are the last two), any other type drops 6 leading bytes.
            await Scan("21k");
            Assert.Equal("k", Settings.BleScannerType);
            // Under type k, 0x03 and six zero bytes make the 7 leading bytes that are dropped, so
            // the cut starts at the 13 digits.
            await Scan("\u0003\0\0\0\0\0\0" + "4901234567894" + "\0\0\0\0");
            await Scan("22a");
            Assert.Equal("a", Settings.BleScannerType);
            // Under type a, 0x03 and five zero bytes make the 6 leading bytes that are dropped.
            await Scan("\u0003\0\0\0\0\0" + "4909876543210" + "\0\0\0\0");
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 2, what: "two lines");
            // Sorted, so the check holds whichever order the two lines arrive in.
            Assert.Equal(new[] { "4901234567894", "4909876543210" }, viewModel.SearchResult.Select(i => i.Barcode).OrderBy(b => b));
            await LeavePage();
        }
    }
}
