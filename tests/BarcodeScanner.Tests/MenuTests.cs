/*
 * Drives the app's flyout menu pages end to end: composing support email, showing and buying the
 * subscription, restoring it, and backing up and restoring the database. Each test starts the app,
 * opens a page by its flyout title or presses a named menu item, sets controls as a user would,
 * then waits on the results it can see. Those results are files in the outbox folder, alerts
 * recorded by PhonePlatform, files handed to Share, and values kept in Settings. Menu.Subscribe
 * must be awaited before a test uses features that check the subscription.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Platform;
using BarcodeScanner.Services;
using BarcodeScanner.ViewModels;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    /// <summary>Opens the flyout's pages and presses its menu items.</summary>
    static class Menu
    {
        /// <summary>
        /// Finds the shell item whose Title matches and opens it by its index. First throws when no
        /// item has that title, so a renamed flyout entry fails here instead of opening another
        /// page.
        /// </summary>
        public static Page Open(string title) => TestApp.OpenFlyoutItem(TestApp.Shell.Items.IndexOf(TestApp.Shell.Items.First(i => i.Title == title)));

        /// <summary>
        /// Looks the MenuItem up by its x:Name anywhere in the shell and activates it through
        /// IMenuItemController, the same entry point a press on the item uses.
        /// </summary>
        public static void Press(string name) => ((IMenuItemController)TestApp.Shell.FindByName<MenuItem>(name)).Activate();

        /// <summary>
        /// Returns the files under the data folder's outbox directory, or an empty array when that
        /// directory does not exist yet, so a test can take a snapshot before any mail has been
        /// composed.
        /// </summary>
        public static string[] Outbox() => Directory.Exists(Path.Combine(TestApp.DataFolder, "outbox")) ? Directory.GetFiles(Path.Combine(TestApp.DataFolder, "outbox")) : new string[0];

        /// <summary>A test's own subscribed store, taken in through the app's sync.</summary>
        public static async Task Subscribe(DateTime expiryUtc)
        {
            // The store subscription comes first, then the receipt the sync looks up, then the
            // sync; the sync needs both already set.
            Store.Subscribe("token-menu", expiryUtc);
            Settings.SubReceipt = "token-menu";
            // Awaiting the sync here means callers can press subscription-checked features
            // straight after this returns.
            await SyncSubsStatusService.GetInstance().SyncStatus();
        }
    }

    public class MenuTests
    {
        [Fact]
        public async Task Email_send_opens_the_composer_to_the_support_address()
        {
            await TestApp.StartAsync();
            var page = Menu.Open("Email");
            // The outbox is read before sending so the one new file can be told apart with Except,
            // even when other mail is already there.
            var before = Menu.Outbox();

            page.FindByName<Entry>("SubjectEntry").Text = "Scanner question";
            page.FindByName<Editor>("MessageEditor").Text = "How do I export?";
            TestApp.Tap(page.FindByName<Button>("SendButton"));

            // Waits for exactly one more file than the snapshot held; the header and body checks
            // then read only that file.
            await TestApp.WaitUntil(() => Menu.Outbox().Length == before.Length + 1, what: "composed mail");
            var mail = File.ReadAllText(Menu.Outbox().Except(before).Single());
            Assert.Contains("To: support@", mail);
            Assert.Contains("Subject: Scanner question", mail);
            // EndsWith shows the typed message comes last, after the To and Subject lines.
            Assert.EndsWith("How do I export?", mail);
        }

        [Fact]
        public async Task Email_with_an_empty_message_is_refused()
        {
            await TestApp.StartAsync();
            var page = Menu.Open("Email");
            var before = Menu.Outbox();

            page.FindByName<Entry>("SubjectEntry").Text = "No text";
            TestApp.Tap(page.FindByName<Button>("SendButton"));

            await TestApp.WaitForAlert("Email: Please enter a message.");
            // The whole file list is compared, not just its length, so no new file was written.
            Assert.Equal(before, Menu.Outbox());
        }

        [Fact]
        public async Task Payment_unsubscribed_shows_so_and_a_refused_purchase_stores_nothing()
        {
            await TestApp.StartAsync();
            var page = Menu.Open("Payment");
            Assert.Equal("Not subscribed", page.FindByName<Label>("StateLabel").Text);
            // Without a subscription the price row is hidden; the restore test shows it once
            // subscribed.
            Assert.False(page.FindByName<StackLayout>("PriceLayout").IsVisible);

            // No sale is queued with StorePurchase in this test, so the tap ends in the
            // not-purchased alert.
            TestApp.Tap(page.FindByName<Button>("SubscribeButton"));

            await TestApp.WaitForAlert("Payment: The subscription was not purchased.");
            Assert.False(Settings.HasPurchasedSub);
            // The receipt is left as an empty string, not null, after the refused purchase.
            Assert.Equal(string.Empty, Settings.SubReceipt);
            Assert.Equal("Not subscribed", page.FindByName<Label>("StateLabel").Text);
        }

        [Fact]
        public async Task Payment_sale_stores_the_purchase_and_shows_it_until_its_date()
        {
            await TestApp.StartAsync();
            var page = Menu.Open("Payment");
            var expiry = DateTime.UtcNow.AddDays(30);
            // The sale, with its token, order id and expiry, is queued before the button is
            // tapped, so the purchase the tap starts can find it.
            StorePurchase.Sell("token-sale", "order-1", expiry);

            // The state is shown after the sale is stored.
            await TestApp.RunToEnd(() => TestApp.Tap(page.FindByName<Button>("SubscribeButton")), "the purchase");

            // The purchase flags are polled as well, since the test treats them as set by the
            // purchase work.
            await TestApp.WaitUntil(() => Settings.HasPurchasedSub, what: "sale stored");
            Assert.Equal("token-sale", Settings.SubReceipt);
            Assert.Equal("order-1", Settings.OrderId);
            // The expiry given to the sale comes back unchanged, so an exact DateTime comparison
            // holds.
            Assert.Equal(expiry, Settings.SubExpirationDate);
            Assert.True(Settings.IsSubValid);
            // The label shows the expiry converted to local time in short date form; a UTC expiry
            // late in the day can fall on the next local date, which is why the expected text
            // converts it the same way.
            Assert.Equal("Subscribed until " + expiry.ToLocalTime().ToShortDateString(), page.FindByName<Label>("StateLabel").Text);
        }

        [Fact]
        public async Task Payment_restore_shows_a_subscribed_store_with_its_date_and_the_price()
        {
            await TestApp.StartAsync();
            // The price is set before the page opens; the price label is expected to show exactly
            // this text.
            Settings.SubPrice = "$1.99";
            var page = Menu.Open("Payment");
            var expiry = DateTime.UtcNow.AddDays(10);
            // The store holds a subscription and the receipt points at it, but no sync runs, so
            // only the restore can bring it into the page.
            Store.Subscribe("token-restore", expiry);
            Settings.SubReceipt = "token-restore";

            TestApp.Tap(page.FindByName<Button>("RestoreButton"));

            var state = page.FindByName<Label>("StateLabel");
            // Polls until the label leaves its unsubscribed text, then checks the full text once.
            await TestApp.WaitUntil(() => state.Text != "Not subscribed", what: "restored state");
            Assert.Equal("Subscribed until " + expiry.ToLocalTime().ToShortDateString(), state.Text);
            Assert.True(page.FindByName<StackLayout>("PriceLayout").IsVisible);
            Assert.Equal("$1.99", page.FindByName<Label>("PriceLabel").Text);
        }

        [Fact]
        public async Task Backup_and_restore_unsubscribed_show_the_subscription_warning()
        {
            await TestApp.StartAsync();

            Menu.Press("Backup");
            // Both presses run back to back and each should raise the same warning, so the wait
            // counts two matching alerts.
            Menu.Press("Restore");

            await TestApp.WaitUntil(() => PhonePlatform.Alerts.Count(a => a == "No Valid: This feature needs a subscription.") == 2, what: "two warnings");
            // Nothing was shared, so the backup stopped at the subscription check.
            Assert.Empty(Share.SharedFiles);
        }

        [Fact]
        public async Task Backup_shares_the_database_and_restore_brings_its_lists_back_after_a_restart()
        {
            await TestApp.StartAsync();
            // Backup and restore need a subscription, so one is taken in before the list is
            // created.
            await Menu.Subscribe(DateTime.UtcNow.AddDays(30));
            var database = await BarcodeDatabase.Instance;
            var header = new BarcodeHeaderModel { Title = "Shelf A", HeaderDate = DateTime.Now.ToString("yyyy-MM-dd"), CreateDate = DateTime.Now, IsInspection = "N" };
            await database.InsertHeaderAsync(header);

            // The backup is taken while the one list exists; it is deleted only after the copy has
            // been shared.
            Menu.Press("Backup");

            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1, what: "shared backup");
            string copy = Share.SharedFiles[0];
            // Opens the shared copy on its own connection, disposed straight after, and checks it
            // holds exactly the one list.
            using (var backup = new SQLiteConnection(copy))
                Assert.Equal("Shelf A", backup.Table<BarcodeHeaderModel>().Single().Title);

            // The list is deleted, then the backup picked, as one of the SQLite types the filter allows, and restored.
            await database.DeleteAsync<BarcodeHeaderModel>(header.ID);
            // The backup path is queued before Restore is pressed so the picker returns it.
            FilePicker.Queue(copy, "application/vnd.sqlite3");
            Menu.Press("Restore");
            // WaitUntil takes a plain predicate, so the query is read with Result; the restore
            // counts as done once any header reads back.
            await TestApp.WaitUntil(() => database.GetDataAsync<BarcodeHeaderModel>().Result.Any(), what: "restored file");

            // Starting the platform again builds a fresh main page, whose list view model then
            // loads from the restored file.
            PhonePlatform.Start();
            var lists = (BarcodeHeaderListViewModel)TestApp.CurrentPage.BindingContext;
            // The restored list must appear on that new page, not only in the database.
            await TestApp.WaitUntil(() => lists.SearchResult.Any(h => h.Title == "Shelf A"), what: "restored list");
        }
    }
}
