/*
 * Tests the scan-list page, the shell's first flyout item. It covers creating, editing and
 * deleting lists through popups and row images, searching by date range, and exporting lines to an
 * .xlsx file that is shared. Lists and their lines are put straight into BarcodeDatabase with
 * ScanListUi.AddList; then OpenScanLists opens the page and refreshes it so its view model reloads
 * them. ScanListUi plays the user: it builds a row from the CollectionView's item template to tap
 * its images, finds popup buttons by their text, and reads exported sheets back with NPOI as rows
 * of cell texts. Toolbar items are reached by index: 0 export, 1 search, 2 new list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Platform;
using BarcodeScanner.Services;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views;
using NPOI.XSSF.UserModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    /// <summary>The scan-list page (the shell's first flyout item).</summary>
    public class ScanListTests
    {
        /// <summary>
        /// Today's date in the yyyy-MM-dd text form the lists keep as HeaderDate, so stored dates
        /// can be compared as strings.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        [Fact]
        public async Task New_list_refuses_an_empty_title_then_saves_the_entered_list()
        {
            await TestApp.StartAsync();
            // With inspection mode on, the new-list popup is expected to open with its inspection
            // switch toggled.
            Settings.InspectionMode = true;
            var (page, vm) = await OpenScanLists();

            // Toolbar item 2 is the new-list command.
            page.ToolbarItems[2].Command.Execute(null);
            var popup = await TestApp.WaitForPopup<EditHeaderPage>();
            Assert.True(popup.FindByName<Switch>("swInspection").IsToggled);

            // No title: nothing saved, the popup stays for the user to type one.
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            Assert.Contains(popup, Popup.ShownPopups);
            Assert.Empty(await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeHeaderModel>());

            popup.FindByName<Entry>("txtTitle").Text = "Shelf A";
            popup.FindByName<Entry>("txtGroupName").Text = "Store 1";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            // The row is added before it is selected and the popup closes.
            await TestApp.WaitUntil(() => vm.SearchResult.Count == 1 && vm.IsControlEnable);

            // The stored header holds the inspection switch as "Y" and the date as today's text,
            // and the shown row is the very object the view model selects.
            var shown = vm.SearchResult[0];
            var stored = await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeHeaderModel>(shown.ID);
            Assert.Equal(("Shelf A", "Store 1", "Y", Today), (stored.Title, stored.GroupName, stored.IsInspection, stored.HeaderDate));
            Assert.Same(shown, vm.SelectedItem);
            Assert.Empty(Popup.ShownPopups);
        }

        [Fact]
        public async Task Edit_list_shows_the_stored_group_saves_title_and_inspection_keeping_it_and_cancel_saves_nothing()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            // Two lines go with the list so its count shows in the display name checked below.
            var id = await ScanListUi.AddList("Shelf A", Today, 2);
            var header = await database.GetDataAsync<BarcodeHeaderModel>(id);
            // GroupName is set through the database because AddList takes no group.
            header.GroupName = "Store 1";
            await database.UpdateAsync(header);
            var (page, vm) = await OpenScanLists();
            var listed = vm.SearchResult.Single();

            // The pencil image's column opens the edit popup for this row.
            ScanListUi.TapRowImage(page, listed, ScanListUi.Edit);
            var popup = await TestApp.WaitForPopup<EditHeaderPage>();
            popup.FindByName<Entry>("txtTitle").Text = "Ignored";
            TestApp.Tap(ScanListUi.Button(popup, "Cancel"));
            // Cancel drops the typed title, so the stored Title is still the original.
            Assert.Equal("Shelf A", (await database.GetDataAsync<BarcodeHeaderModel>(id)).Title);

            ScanListUi.TapRowImage(page, listed, ScanListUi.Edit);
            popup = await TestApp.WaitForPopup<EditHeaderPage>();
            // The reopened popup is filled from the stored header, so the group set through the
            // database shows.
            Assert.Equal(("Shelf A", "Store 1"), (popup.FindByName<Entry>("txtTitle").Text, popup.FindByName<Entry>("txtGroupName").Text));
            popup.FindByName<Entry>("txtTitle").Text = "Shelf B";
            popup.FindByName<Switch>("swInspection").IsToggled = true;
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            await TestApp.WaitUntil(() => vm.SearchResult[0].Title == "Shelf B");

            var stored = await database.GetDataAsync<BarcodeHeaderModel>(id);
            Assert.Equal(("Shelf B", "Store 1", "Y"), (stored.Title, stored.GroupName, stored.IsInspection));
            var row = vm.SearchResult.Single();
            // The edited row keeps its ID, creation time and line count; DisplayName puts the
            // count in brackets before the title, giving "(2)Shelf B".
            Assert.Equal((id, listed.CreateDate, 2, "(2)Shelf B"), (row.ID, row.CreateDate, row.ItemCount, row.DisplayName));
        }

        [Fact]
        public async Task Delete_list_asks_first_and_removes_the_list_with_its_lines()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var id = await ScanListUi.AddList("Shelf A", Today, 2);
            var (page, vm) = await OpenScanLists();
            var listed = vm.SearchResult.Single();

            // Refused: nothing goes.
            PhonePlatform.AlertAnswers.Enqueue(false);
            // The queued false answers the confirmation, whose text is the list's display name.
            ScanListUi.TapRowImage(page, listed, ScanListUi.Delete);
            await TestApp.WaitForAlert("(2)Shelf A");
            Assert.Single(vm.SearchResult);

            // No answer is queued this time, and the test expects the delete to go ahead.
            ScanListUi.TapRowImage(page, listed, ScanListUi.Delete);
            await TestApp.WaitUntil(() => vm.SearchResult.Count == 0);
            Assert.Empty(await database.GetDataAsync<BarcodeHeaderModel>());
            // The scan count is zero as well, so the list's two lines went with it.
            Assert.Equal(0, await database.GetBarcodeScanCountAsync());
        }

        [Fact]
        public async Task Search_lists_the_range_both_ends_included_and_undated_lists_always()
        {
            await TestApp.StartAsync();
            // Thirty days back keeps every dated list outside the 14-day range the page opens on;
            // "After", the latest, is still 27 days back.
            var day = DateTime.Today.AddDays(-30);
            await ScanListUi.AddList("Before", day.AddDays(-1).ToString("yyyy-MM-dd"), 0);
            await ScanListUi.AddList("First day", day.ToString("yyyy-MM-dd"), 1);
            await ScanListUi.AddList("Last day", day.AddDays(2).ToString("yyyy-MM-dd"), 0);
            await ScanListUi.AddList("After", day.AddDays(3).ToString("yyyy-MM-dd"), 0);
            // A null HeaderDate makes the list undated, which the search lists in any range.
            await ScanListUi.AddList("Undated", null, 0);
            var (page, vm) = await OpenScanLists();

            // The page opens on the last 14 days: only the undated list.
            Assert.Equal(new[] { "Undated" }, vm.SearchResult.Select(h => h.Title));

            page.FindByName<DatePicker>("startDatePicker").Date = day;
            page.FindByName<DatePicker>("endDatePicker").Date = day.AddDays(2);
            // Toolbar item 1 searches the picked range, day to day+2: "Before" (day-1) and "After"
            // (day+3) fall outside, and both ends are kept.
            page.ToolbarItems[1].Command.Execute(null);
            await TestApp.WaitUntil(() => vm.SearchResult.Count == 3);

            // Dated lists come in date order, with the undated one last.
            Assert.Equal(new[] { "First day", "Last day", "Undated" }, vm.SearchResult.Select(h => h.Title));
            // ItemCount is the number of stored lines: one for "First day".
            Assert.Equal(1, vm.SearchResult[0].ItemCount);
        }

        [Fact]
        public async Task Export_shares_the_lines_of_the_range_lists_with_their_custom_columns()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var color = new BarcodeAddColumnModel { ColumnName = "Color", ColumnType = "TEXT" };
            // The insert gives color its ID, which keys the line's AddInfo JSON below.
            await database.InsertAsync(color);
            // "Old" is 20 days back, outside the default 14-day range, so its line is not
            // exported.
            await ScanListUi.AddList("Old", DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd"), 1);
            var id = await ScanListUi.AddList("Shelf A", Today, 0);
            // AddInfo maps a custom column's ID to its value; if the column got ID 5 this is
            // {"5":"Blue"}.
            await database.InsertAsync(new BarcodeItemsModel { HeaderID = id, Barcode = "0001", BarcodeName = "Pen", OrderQty = 3, InstructQty = 5, Location = "A1", AddInfo = $"{{\"{color.ID}\":\"Blue\"}}" });
            await database.InsertAsync(new BarcodeItemsModel { HeaderID = id, Barcode = "0002", BarcodeName = "Ink", OrderQty = 1.5 });
            var (page, vm) = await OpenScanLists();

            // Toolbar item 0 exports the lists in the current range.
            page.ToolbarItems[0].Command.Execute(null);
            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1);

            var rows = ScanListUi.ReadSheet(Share.SharedFiles[0], "Scan List");
            // Custom columns follow the fixed ones under their ColumnName.
            Assert.Equal(new[] { "Title", "Barcode", "Barcode Name", "Order Qty", "Instruct Qty", "Location", "ExpiryDate", "Comment", "Scan Date", "Modify Date", "Color" }, rows[0]);
            Assert.Equal(new[] { "Shelf A", "0001", "Pen", "3", "5", "A1", "", "", "", "", "Blue" }, rows[1]);
            // The second line has no custom value, so its row ends at Modify Date with ten cells,
            // not eleven. Its 1.5 quantity keeps the decimal, and the unset InstructQty reads 0.
            Assert.Equal(new[] { "Shelf A", "0002", "Ink", "1.5", "0", "", "", "", "", "" }, rows[2]);
            Assert.Equal(3, rows.Count);
            // Waits for the page to be enabled again so the export has finished before the test
            // ends.
            await TestApp.WaitUntil(() => vm.IsControlEnable);
        }

        [Fact]
        public async Task Export_needs_internet_and_over_50_stored_scans_needs_a_subscription()
        {
            await TestApp.StartAsync();
            // 51 lines is one over the 50-scan free limit.
            await ScanListUi.AddList("Shelf A", Today, 51);
            var (page, vm) = await OpenScanLists();
            var export = page.ToolbarItems[0].Command;

            // With network access cut, the export stops at a "No internet" alert and enables the
            // page again.
            Connectivity.NetworkAccess = NetworkAccess.None;
            export.Execute(null);
            await TestApp.WaitForAlert("No internet");
            await TestApp.WaitUntil(() => vm.IsControlEnable);
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            export.Execute(null);
            // With internet back, the 51 stored scans exceed the free limit, and the alert reports
            // the count.
            await TestApp.WaitForAlert("No Valid");
            Assert.Contains("Count : 51", PhonePlatform.Alerts.Last());
            await TestApp.WaitUntil(() => vm.IsControlEnable);
            Assert.Empty(Share.SharedFiles);

            // A subscription is taken in the same way Menu.Subscribe does it; afterwards the same
            // export succeeds.
            Store.Subscribe("token-1", DateTime.UtcNow.AddDays(30));
            Settings.SubReceipt = "token-1";
            await SyncSubsStatusService.GetInstance().SyncStatus();
            export.Execute(null);
            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1);
            // The header row plus the 51 lines.
            Assert.Equal(52, ScanListUi.ReadSheet(Share.SharedFiles[0], "Scan List").Count);
        }

        /// <summary>Opens the scan lists and pulls to refresh, since the page loaded at start.</summary>
        static async Task<(BarcodeHeaderListView, BarcodeHeaderListViewModel)> OpenScanLists()
        {
            // IsType fails the test unless flyout item 0 opens the list view, and it hands back
            // the typed page.
            var page = Assert.IsType<BarcodeHeaderListView>(TestApp.OpenFlyoutItem(0));
            var vm = (BarcodeHeaderListViewModel)page.BindingContext;
            ((Grid)page.Content).Children.OfType<RefreshView>().Single().IsRefreshing = true;
            // IsControlEnable turning true marks the end of the refresh's reload.
            await TestApp.WaitUntil(() => vm.IsControlEnable);
            return (page, vm);
        }
    }

    /// <summary>Plays the user on the scan-list page's rows and popups, and reads back exports.</summary>
    static class ScanListUi
    {
        /// <summary>A stored list with the given number of scanned lines.</summary>
        public static async Task<int> AddList(string title, string headerDate, int lines, string isInspection = null)
        {
            var database = await BarcodeDatabase.Instance;
            var id = await database.InsertAsync(new BarcodeHeaderModel { Title = title, HeaderDate = headerDate, CreateDate = DateTime.Now, IsInspection = isInspection });
            // Lines get barcodes 0001, 0002 and so on (D4 form), each with quantity 1; for 0 lines
            // the range is empty and nothing is inserted.
            await database.InsertAllAsync(Enumerable.Range(1, lines).Select(i => new BarcodeItemsModel { HeaderID = id, Barcode = i.ToString("D4"), OrderQty = 1 }));
            return id;
        }

        /// <summary>The grid columns of a row's pencil and trash images.</summary>
        public const int Edit = 2, Delete = 3;

        /// <summary>Builds the row the list shows for the item, as the list does, and taps its image.</summary>
        public static void TapRowImage(BarcodeHeaderListView page, BarcodeHeaderModel item, int column)
        {
            // A new row is built from the template, so the tapped row is not the one on screen.
            var row = (View)page.FindByName<CollectionView>("collection").ItemTemplate.CreateContent();
            // The parent is set to the page before the binding context, putting the row in the
            // page's tree as a shown row is.
            row.Parent = page;
            row.BindingContext = item;
            // Single fails if the column holds no image or more than one.
            var tapped = TestApp.Descendants(row).OfType<Image>().Single(i => Grid.GetColumn(i) == column);
            ((TapGestureRecognizer)tapped.GestureRecognizers[0]).SendTapped(tapped);
        }

        /// <summary>
        /// Searches the popup's whole content, so the button may sit at any depth; Single fails on
        /// no match or several matches.
        /// </summary>
        public static Button Button(Popup popup, string text) => TestApp.Descendants(popup.Content).OfType<Button>().Single(b => b.Text == text);

        /// <summary>The sheet's rows as the texts of their cells.</summary>
        public static List<string[]> ReadSheet(string path, string sheetName)
        {
            using var stream = File.OpenRead(path);
            var sheet = new XSSFWorkbook(stream).GetSheet(sheetName);
            var rows = new List<string[]>();
            // LastRowNum is the zero-based index of the last row, so the loop includes it.
            for (int r = 0; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                // LastCellNum is one past the last cell, so the range covers each cell; a blank
                // cell reads as an empty string.
                rows.Add(Enumerable.Range(0, row.LastCellNum).Select(c => row.GetCell(c)?.ToString() ?? "").ToArray());
            }
            return rows;
        }
    }
}
