using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Platform;
using BarcodeScanner.Services;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views;
using Xunit;

namespace BarcodeScanner.Tests
{
    public class ServiceTests
    {
        /// <summary>A scan list of two lines, opened on the camera page from the scan-list page.</summary>
        static async Task<BarcodeLineItemViewModel2> OpenCameraPageOnTwoLineList()
        {
            var database = await BarcodeDatabase.Instance;
            var header = new BarcodeHeaderModel { Title = "Shelf A", HeaderDate = DateTime.Now.ToString("yyyy-MM-dd"), CreateDate = DateTime.Now, IsInspection = "N" };
            await database.InsertHeaderAsync(header);
            await database.InsertAsync(new BarcodeItemsModel { HeaderID = header.ID, Barcode = "4901234567894", BarcodeName = "Pen", OrderQty = 2 });
            await database.InsertAsync(new BarcodeItemsModel { HeaderID = header.ID, Barcode = "4909876543210", BarcodeName = "Ink", OrderQty = 1 });

            var listViewModel = (BarcodeHeaderListViewModel)TestApp.CurrentPage.BindingContext;
            await TestApp.RunToEnd(() => listViewModel.LineItemTappedCommand.Execute(header), "the lines");
            await TestApp.WaitUntil(() => TestApp.CurrentPage is BarcodeLineItemView2, what: "camera page");
            return (BarcodeLineItemViewModel2)TestApp.CurrentPage.BindingContext;
        }

        [Fact]
        public async Task Send_to_PC_delivers_the_list_to_the_server_and_shows_its_reply()
        {
            await TestApp.StartAsync();
            var server = new BarcodeServer.Server { OutputFolder = System.IO.Path.Combine(TestApp.DataFolder, "received") };
            server.Start(IPAddress.Loopback, BarcodeServer.Server.DefaultPort);
            try
            {
                Settings.ServerIP = "127.0.0.1";
                var viewModel = await OpenCameraPageOnTwoLineList();

                // The page is enabled again after the reply's alert.
                await TestApp.RunToEnd(() => viewModel.SendToPCCommand.Execute(null), "the send");

                await TestApp.WaitForAlert("Send: Received 'Shelf A': 2 lines");
                var received = server.Received.Single();
                Assert.Equal("Shelf A", received.Title);
                Assert.Equal(new[] { "4901234567894", "4909876543210" }, received.Items.Select(i => (string)i["Barcode"]).OrderBy(b => b));
                Assert.True(viewModel.IsControlEnable);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task Send_to_PC_without_a_server_address_points_to_the_setting()
        {
            await TestApp.StartAsync();
            var viewModel = await OpenCameraPageOnTwoLineList();

            viewModel.SendToPCCommand.Execute(null);

            await TestApp.WaitForAlert("ServerIP: Settings -> Server IP");
            Assert.DoesNotContain(PhonePlatform.Alerts, a => a.StartsWith("Send:"));
        }

        [Fact]
        public async Task Subscription_sync_on_resume_and_start_follows_the_store()
        {
            // A test's own subscribed store: the sync on start writes the state and its end date.
            // The app starts once with it, so no other sync on start is left to write after the
            // one on resume.
            var expiry = DateTime.UtcNow.AddDays(30);
            var app = await TestApp.StartAsync(() =>
            {
                Store.Subscribe("token-1", expiry);
                Settings.SubReceipt = "token-1";
            });
            // The sync's last write is its time; unset, it reads three days back.
            await TestApp.WaitUntil(() => Settings.HasPurchasedSub && Math.Abs((Settings.SubExpirationDate - expiry).TotalSeconds) < 1
                && Settings.SyncStatusDate > DateTime.UtcNow.AddDays(-1), what: "sync on start");
            Assert.True(Settings.IsSubValid);

            // The store stand-in's own answer, "not subscribed": the sync on resume closes the gate.
            Store.Reset();
            var synced = Settings.SyncStatusDate;
            PhonePlatform.Resume(app);
            await TestApp.WaitUntil(() => !Settings.HasPurchasedSub && Settings.SyncStatusDate > synced, what: "sync on resume");
            Assert.False(Settings.IsSubValid);
        }
    }
}
