/*
 * Tests the pages a list opens into, chosen by Settings.ScannerDevice: "10" gives the camera page,
 * "20" the HID page and "30" the BLE page. Lines are put into BarcodeDatabase, the list is opened
 * from the scan-list page with ScanPageUi.OpenList, and user actions are replayed. These include
 * barcodes passed to the CameraPreview, text typed into the HID entry with Completed sent, images
 * tapped on rows built from the item template, popups filled in, and toolbar commands run. Results
 * are checked in the view model's SearchResult and in the stored rows, as well as in alerts,
 * shared files, and imports of sheets built by WriteSheet. Export and import also check the
 * 50-scan free limit and the subscription that lifts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BarcodeScanner.Controls;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Platform;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    /// <summary>A list opened from the scan-list page, on the camera and HID pages.</summary>
    public class ScanPageTests
    {
        [Fact]
        public async Task Opening_a_list_takes_the_page_of_the_scanner_setting_and_counts_refresh_on_close()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", DateTime.Now.ToString("yyyy-MM-dd"), 1);

            // "20" opens the HID page and "30" the BLE page; GoBack returns to the list page
            // between the openings.
            Assert.IsType<BarcodeLineItemHIDPage>(await ScanPageUi.OpenList(id, "20"));
            await TestApp.GoBack();
            Assert.IsType<BarcodeLineItemBLEPage>(await ScanPageUi.OpenList(id, "30"));
            await TestApp.GoBack();

            var page = await ScanPageUi.OpenList(id, "10");
            Assert.IsType<BarcodeLineItemView2>(page);
            // A barcode that is not among the list's lines adds a new one, giving two.
            ScanPageUi.Camera(page).OnBarcodeDetected("0002");
            await TestApp.WaitUntil(() => ScanPageUi.Lines(page).Count == 2);
            await TestApp.GoBack();

            var headers = ((BarcodeHeaderListViewModel)TestApp.CurrentPage.BindingContext).SearchResult;
            // Back on the list page, the header's ItemCount catches up with the line scanned on
            // the camera page.
            await TestApp.WaitUntil(() => headers.Single().ItemCount == 2, what: "the list's count");
        }

        [Fact]
        public async Task Camera_scan_adds_a_line_named_from_the_master_and_a_repeat_adds_one()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            // A master record for 4901; its name and location are copied into a line scanned with
            // that code.
            await database.InsertAsync(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen", Location = "A1", AddInfo = "{\"1\":\"Blue\"}" });
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            var page = await ScanPageUi.OpenList(id, "10");
            var lines = ScanPageUi.Lines(page);

            ScanPageUi.Camera(page).OnBarcodeDetected("4901");
            await TestApp.WaitUntil(() => lines.Count == 1);
            // A first scan starts the line at quantity 1.
            Assert.Equal(("4901", "Pen", "A1", 1.0), (lines[0].Barcode, lines[0].BarcodeName, lines[0].Location, lines[0].OrderQty));

            ScanPageUi.Camera(page).OnBarcodeDetected("4901");
            // The repeat raises the stored quantity to 2; Single also shows no second line was
            // added.
            await TestApp.WaitUntil(() => database.GetDataLineItemAsync<BarcodeItemsModel>(id).Result.Single().OrderQty == 2);
            Assert.Equal(2, lines.Single().OrderQty);
        }

        [Fact]
        public async Task Camera_inspection_list_refuses_an_unknown_code()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var id = await ScanListUi.AddList("Shelf A", null, 1, "Y");
            var page = await ScanPageUi.OpenList(id, "10");

            ScanPageUi.Camera(page).OnBarcodeDetected("9999");
            // 9999 is not in the list, so the scan is refused with an alert that starts with the
            // code.
            await TestApp.WaitForAlert("9999: " + AppResources.InspectWarning);
            Assert.Single(ScanPageUi.Lines(page));
            // Neither the shown lines nor the stored count grow after the refusal.
            Assert.Equal(1, await database.GetBarcodeScanCountAsync());
        }

        [Fact]
        public async Task Camera_manual_input_adds_the_typed_barcode_and_ignores_blanks()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            var page = await ScanPageUi.OpenList(id, "10");

            // The page's "Input" button opens the manual-entry popup.
            TestApp.Tap(ScanPageUi.Button(page, "Input"));
            var popup = await TestApp.WaitForPopup<BarcodeLineItemManualInputView>();
            // Spaces only: the popup closes and no line is added.
            popup.FindByName<Entry>("txtBarcode").Text = "   ";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            // Waits for the popup to close and for the page to be enabled, so the empty check runs
            // after the input is handled.
            await TestApp.WaitUntil(() => !Popup.ShownPopups.Contains(popup) && ((ViewModelBase)page.BindingContext).IsControlEnable, what: "blank input closed");
            Assert.Empty(ScanPageUi.Lines(page));

            TestApp.Tap(ScanPageUi.Button(page, "Input"));
            popup = await TestApp.WaitForPopup<BarcodeLineItemManualInputView>();
            // Spaces around the code are trimmed; the stored barcode is plain 4901.
            popup.FindByName<Entry>("txtBarcode").Text = " 4901 ";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));

            await TestApp.WaitUntil(() => ScanPageUi.Lines(page).Count == 1);
            Assert.Equal("4901", (await (await BarcodeDatabase.Instance).GetDataLineItemAsync<BarcodeItemsModel>(id)).Single().Barcode);
            Assert.True(((ViewModelBase)page.BindingContext).IsControlEnable);
        }

        [Fact]
        public async Task Camera_plus_minus_and_typed_quantity_are_saved_and_keep_the_custom_values()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            // The line is inserted directly with a custom value so the test can show quantity
            // saves keep AddInfo.
            var line = new BarcodeItemsModel { HeaderID = id, Barcode = "4901", OrderQty = 1, AddInfo = "{\"1\":\"Blue\"}" };
            await database.InsertAsync(line);
            var page = await ScanPageUi.OpenList(id, "10");
            var row = ScanPageUi.Row(page, ScanPageUi.Lines(page).Single());
            // Reads the stored line afresh on each call, so each wait sees the latest save.
            Func<Task<BarcodeItemsModel>> stored = () => database.GetDataAsync<BarcodeItemsModel>(line.ID);

            var vm = (ViewModelBase)page.BindingContext;

            // The second tap comes while the first one's quantity is being saved.
            ScanPageUi.TapImage(row, 5);
            // Column 5 is plus: two taps from 1 give 3, and the wait also needs the page enabled
            // before the minus.
            ScanPageUi.TapImage(row, 5);
            await TestApp.WaitUntil(() => stored().Result.OrderQty == 3 && vm.IsControlEnable, what: "+1 +1 saved");
            // Column 3 is minus: 3 becomes 2.
            ScanPageUi.TapImage(row, 3);
            await TestApp.WaitUntil(() => stored().Result.OrderQty == 2 && vm.IsControlEnable, what: "-1 saved");

            // Typing into the row's quantity entry saves without any tap, here to 7.
            row.Children.OfType<ExtendedEntryNumber>().Single().Text = "7";
            await TestApp.WaitUntil(() => stored().Result.OrderQty == 7, what: "typed quantity saved");
            // AddInfo comes through all three kinds of quantity save unchanged.
            Assert.Equal("{\"1\":\"Blue\"}", (await stored()).AddInfo);
        }

        [Fact]
        public async Task Camera_edit_line_saves_its_fields_and_custom_values_and_shows_them()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var color = new BarcodeAddColumnModel { ColumnName = "Color", ColumnType = "TEXT" };
            await database.InsertAsync(color);
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            // ScanDate is fixed so the test can show an edit leaves it as it was.
            var line = new BarcodeItemsModel { HeaderID = id, Barcode = "4901", BarcodeName = "Pen", OrderQty = 1, ScanDate = "2024-01-01 10:00:00.000", AddInfo = $"{{\"{color.ID}\":\"Blue\"}}" };
            await database.InsertAsync(line);
            var page = await ScanPageUi.OpenList(id, "10");

            // Column 0 is the edit image.
            ScanPageUi.TapImage(ScanPageUi.Row(page, ScanPageUi.Lines(page).Single()), 0);
            var popup = await TestApp.WaitForPopup<EditItemPage>();
            // Custom-column controls are added to the popup's grid; row 7, column 1 is where this
            // test expects the Color entry.
            var colorEntry = await ScanPageUi.Control<Entry>(popup, 7);
            Assert.Equal(("Pen", "Blue"), (popup.FindByName<Entry>("barcodeName").Text, colorEntry.Text));

            popup.FindByName<Entry>("barcodeName").Text = "Red pen";
            popup.FindByName<Entry>("orderQty").Text = "2.5";
            popup.FindByName<Entry>("instructQty").Text = "5";
            popup.FindByName<Entry>("location").Text = "B2";
            // Expiry is typed as yyyyMMdd digits and is expected back as 2025-01-05.
            popup.FindByName<Entry>("expiryDate").Text = "20250105";
            popup.FindByName<Entry>("comment").Text = "top shelf";
            colorEntry.Text = "Red";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            await TestApp.WaitUntil(() => !Popup.ShownPopups.Contains(popup));

            var stored = await database.GetDataAsync<BarcodeItemsModel>(line.ID);
            // Decimals are off: the quantity takes a whole number.
            Assert.Equal(("Red pen", 2.0, 5.0, "B2", "2025-01-05", "top shelf", "2024-01-01 10:00:00.000"),
                (stored.BarcodeName, stored.OrderQty, stored.InstructQty, stored.Location, stored.ExpiryDate, stored.Comment, stored.ScanDate));
            // AddInfo is parsed into a map from column ID to value, so the check does not rest on
            // the JSON's exact text.
            Assert.Equal("Red", JsonConvert.DeserializeObject<Dictionary<int, string>>(stored.AddInfo)[color.ID]);
            // ModifyDate moves on save.
            Assert.NotEqual(line.ModifyDate, stored.ModifyDate);
            var shown = ScanPageUi.Lines(page).Single();
            // The shown line is updated by the save, with the same AddInfo text as the stored one.
            Assert.Equal(("Red pen", 2.0, stored.AddInfo), (shown.BarcodeName, shown.OrderQty, shown.AddInfo));
        }

        [Fact]
        public async Task Camera_delete_removes_the_checked_lines_once_confirmed()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 3);
            var page = await ScanPageUi.OpenList(id, "10");
            var lines = ScanPageUi.Lines(page);
            lines[0].IsChecked = lines[2].IsChecked = true;

            PhonePlatform.AlertAnswers.Enqueue(false);
            page.ToolbarItems[3].Command.Execute(null);
            // A refused confirmation deletes nothing; the alert text starts with the number of
            // checked lines.
            await TestApp.WaitForAlert("Delete: 2, ");
            Assert.Equal(3, lines.Count);

            // Toolbar item 3 deletes; with no answer queued the test expects the confirmation to
            // be accepted.
            page.ToolbarItems[3].Command.Execute(null);
            await TestApp.WaitUntil(() => lines.Count == 1);
            Assert.Equal("0002", (await (await BarcodeDatabase.Instance).GetDataLineItemAsync<BarcodeItemsModel>(id)).Single().Barcode);
        }

        [Fact]
        public async Task Camera_sort_orders_the_lines_by_the_choice()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 3);
            var page = await ScanPageUi.OpenList(id, "10");

            TestApp.Tap(ScanPageUi.Button(page, "Sort"));
            var popup = await TestApp.WaitForPopup<BarcodeLineItemSortPage>();
            // SelectedIndex is the SortingType value as an int, so the picker's entries must
            // follow the enum's order.
            popup.FindByName<Picker>("pickerSort").SelectedIndex = (int)SortingType.BarcodeDesc;
            TestApp.Tap(ScanListUi.Button(popup, "OK"));

            // Read straight after OK with no wait, so the reorder is expected to be done when the
            // tap returns.
            Assert.Equal(new[] { "0003", "0002", "0001" }, ScanPageUi.Lines(page).Select(l => l.Barcode));
        }

        [Fact]
        public async Task Camera_export_shares_the_lines_with_their_custom_values()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            var color = new BarcodeAddColumnModel { ColumnName = "Color", ColumnType = "TEXT" };
            await database.InsertAsync(color);
            // The title has a slash, a colon and a question mark, which the export leaves out of
            // its names.
            var id = await ScanListUi.AddList("Shelf A/2: top?", null, 0);
            await database.InsertAsync(new BarcodeItemsModel { HeaderID = id, Barcode = "4901", BarcodeName = "Pen", OrderQty = 3, Location = "A1", AddInfo = $"{{\"{color.ID}\":\"Blue\"}}" });
            var page = await ScanPageUi.OpenList(id, "10");

            // Toolbar item 2 exports this list.
            page.ToolbarItems[2].Command.Execute(null);
            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1);

            // The title's slash, colon and question mark are left out of the file and sheet names.
            var rows = ScanListUi.ReadSheet(Share.SharedFiles[0], "Shelf A 2  top ");
            // Unlike the list-page export, there is no Title column and "Expiry Date" has a space.
            Assert.Equal(new[] { "Barcode", "Barcode Name", "Order Qty", "Instruct Qty", "Location", "Expiry Date", "Comment", "Scan Date", "Modify Date", "Color" }, rows[0]);
            Assert.Equal(new[] { "4901", "Pen", "3", "0", "A1" }, rows[1].Take(5));
            // Color is at index 9, after the nine fixed columns.
            Assert.Equal("Blue", rows[1][9]);
            Assert.Equal(2, rows.Count);
        }

        [Fact]
        public async Task Camera_export_resumes_scanning_once_shared()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 1);
            var page = await ScanPageUi.OpenList(id, "10");
            var scanning = new List<bool>();
            // Records each on or off change of camera scanning in order.
            ScanPageUi.Camera(page).OnCameraScanningChanged += (sender, on) => scanning.Add(on);

            page.ToolbarItems[2].Command.Execute(null);
            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1 && ((ViewModelBase)page.BindingContext).IsControlEnable);
            // Scanning is turned off once for the export and on once after sharing.
            Assert.Equal(new[] { false, true }, scanning);
        }

        [Fact]
        public async Task Camera_export_on_the_free_tier_stops_over_50_stored_scans()
        {
            await TestApp.StartAsync();
            // 50 stored scans is still within the free tier.
            var id = await ScanListUi.AddList("Shelf A", null, 50);
            var page = await ScanPageUi.OpenList(id, "10");
            var export = page.ToolbarItems[2].Command;

            // Each export runs to its end (the page enabled again) before the next step.
            await TestApp.RunToEnd(() => export.Execute(null), "the export");
            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1, what: "50 scans exported");

            // A line in another list takes the stored total to 51, so the limit counts scans
            // across all lists, not just this one.
            await ScanListUi.AddList("Shelf B", null, 1);
            await TestApp.RunToEnd(() => export.Execute(null), "the export");
            await TestApp.WaitForAlert("No Valid");
            Assert.Contains("Count : 51", PhonePlatform.Alerts.Last());
            // Still only the first export's file: the second stopped at the limit.
            Assert.Single(Share.SharedFiles);
            Assert.True(((ViewModelBase)page.BindingContext).IsControlEnable);
        }

        [Fact]
        public async Task Camera_import_needs_a_subscription()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            var page = await ScanPageUi.OpenList(id, "10");

            // Toolbar item 1 imports; without a subscription it stops at the warning and adds
            // nothing.
            page.ToolbarItems[1].Command.Execute(null);
            await TestApp.WaitForAlert("No Valid: " + AppResources.FreeWarning2);
            Assert.Empty(await (await BarcodeDatabase.Instance).GetDataLineItemAsync<BarcodeItemsModel>(id));
            Assert.True(((ViewModelBase)page.BindingContext).IsControlEnable);
        }

        [Fact]
        public async Task Camera_import_reads_three_and_nine_column_sheets()
        {
            await TestApp.StartAsync();
            // Import needs a subscription, so one is taken in before the page opens.
            await ScanPageUi.Subscribe();
            var database = await BarcodeDatabase.Instance;
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            var page = await ScanPageUi.OpenList(id, "10");
            var import = page.ToolbarItems[1].Command;

            // A three-column sheet: barcode, name and quantity.
            FilePicker.Queue(ScanPageUi.WriteSheet("three.xlsx", new[] { "Barcode", "Barcode Name", "Qty" }, new object[] { "4901", "Pen", 3 }));
            // The first import, with its reload of the lines, ends before the second starts.
            await TestApp.RunToEnd(() => import.Execute(null), "the import");
            await TestApp.WaitUntil(() => ScanPageUi.Lines(page).Count == 1);

            FilePicker.Queue(ScanPageUi.WriteSheet("nine.xlsx",
                new[] { "Barcode", "Barcode Name", "Order Qty", "Instruct Qty", "Location", "Expiry Date", "Comment", "Scan Date", "Modify Date" },
                new object[] { "4902", "Ink", 2, 10, "B2", "2025-01-05", "top shelf", "", "" }));
            import.Execute(null);
            await TestApp.WaitUntil(() => ScanPageUi.Lines(page).Count == 2);

            var stored = (await database.GetDataLineItemAsync<BarcodeItemsModel>(id)).OrderBy(l => l.Barcode).ToList();
            // Sorted by barcode, 4901 comes first; the three-column import leaves InstructQty at
            // 0.
            Assert.Equal(("Pen", 3.0, 0.0), (stored[0].BarcodeName, stored[0].OrderQty, stored[0].InstructQty));
            Assert.Equal(("Ink", 2.0, 10.0, "B2", "2025-01-05", "top shelf"),
                (stored[1].BarcodeName, stored[1].OrderQty, stored[1].InstructQty, stored[1].Location, stored[1].ExpiryDate, stored[1].Comment));
        }

        /// <summary>
        /// Runs the same import on the camera page ("10") and the HID page ("20").
        /// </summary>
        [Theory]
        [InlineData("10")]
        [InlineData("20")]
        public async Task Import_of_a_wide_sheet_reads_custom_columns_by_name_and_skips_a_missing_one(string scanner)
        {
            await TestApp.StartAsync();
            await ScanPageUi.Subscribe();
            var database = await BarcodeDatabase.Instance;
            var color = new BarcodeAddColumnModel { ColumnName = "Color", ColumnType = "TEXT" };
            var size = new BarcodeAddColumnModel { ColumnName = "Size", ColumnType = "TEXT" };
            await database.InsertAsync(color);
            await database.InsertAsync(size);
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            var page = await ScanPageUi.OpenList(id, scanner);

            // The sheet has a Size column after the nine fixed ones but no Color column; custom
            // columns are matched by their names.
            FilePicker.Queue(ScanPageUi.WriteSheet("wide.xlsx",
                new[] { "Barcode", "Barcode Name", "Order Qty", "Instruct Qty", "Location", "Expiry Date", "Comment", "Scan Date", "Modify Date", "Size" },
                new object[] { "4901", "Pen", 2, 0, "", "", "", "", "", "L" }));
            page.ToolbarItems[1].Command.Execute(null);
            await TestApp.WaitUntil(() => ScanPageUi.Lines(page).Count == 1, what: "the imported line");

            var stored = (await database.GetDataLineItemAsync<BarcodeItemsModel>(id)).Single();
            // Color, absent from the sheet, gets no entry at all rather than an empty one.
            Assert.Equal(new Dictionary<int, string> { [size.ID] = "L" }, JsonConvert.DeserializeObject<Dictionary<int, string>>(stored.AddInfo));
        }

        [Fact]
        public async Task Hid_list_keeps_the_end_where_new_lines_go_in_view()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            // Reads the scroll mode of the page's one CollectionView.
            Func<Page, ItemsUpdatingScrollMode> scrollMode = p => TestApp.Descendants(p).OfType<CollectionView>().Single().ItemsUpdatingScrollMode;

            Settings.NewBarcodePosition = (int)NewBarcodePosition.Bottom;
            // With new lines at the bottom, the list keeps its last item in view.
            Assert.Equal(ItemsUpdatingScrollMode.KeepLastItemInView, scrollMode(await ScanPageUi.OpenList(id, "20")));
            await TestApp.GoBack();

            Settings.NewBarcodePosition = (int)NewBarcodePosition.Top;
            // With new lines at the top, the list keeps its items in view instead.
            Assert.Equal(ItemsUpdatingScrollMode.KeepItemsInView, scrollMode(await ScanPageUi.OpenList(id, "20")));
        }

        [Fact]
        public async Task Hid_typed_scan_adds_a_line_and_a_repeat_adds_one()
        {
            await TestApp.StartAsync();
            var database = await BarcodeDatabase.Instance;
            await database.InsertAsync(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen", AddInfo = "{\"1\":\"Blue\"}" });
            var id = await ScanListUi.AddList("Shelf A", null, 0);
            var page = await ScanPageUi.OpenList(id, "20");
            var lines = ScanPageUi.Lines(page);

            await ScanPageUi.TypeScan(page, "4901");
            // TypeScan has already waited for the scan to be handled, so the line is read with no
            // further wait.
            Assert.Equal(("4901", "Pen", 1.0), (lines.Single().Barcode, lines.Single().BarcodeName, lines.Single().OrderQty));

            await ScanPageUi.TypeScan(page, "4901");
            var stored = (await database.GetDataLineItemAsync<BarcodeItemsModel>(id)).Single();
            // The repeat gives 2 and leaves the copied AddInfo unchanged.
            Assert.Equal((2.0, "{\"1\":\"Blue\"}"), (stored.OrderQty, stored.AddInfo));
        }

        [Fact]
        public async Task Hid_inspection_refusal_leaves_the_page_enabled()
        {
            await TestApp.StartAsync();
            var id = await ScanListUi.AddList("Shelf A", null, 1, "Y");
            var page = await ScanPageUi.OpenList(id, "20");
            var vm = (BarcodeLineItemHIDViewModel)page.BindingContext;

            await ScanPageUi.TypeScan(page, "9999");
            await TestApp.WaitForAlert("9999: " + AppResources.InspectWarning);
            // After a refusal the page is enabled and not busy, so the next scan can run.
            Assert.Equal((true, false), (vm.IsControlEnable, vm.IsBusy));

            await ScanPageUi.TypeScan(page, "0001");
            // 0001 is in the list, so the scan is accepted and raises its one line to 2.
            Assert.Equal(2.0, ScanPageUi.Lines(page).Single().OrderQty);
        }
    }

    /// <summary>Plays the user on a scan page: opens a list, scans, taps row images, writes sheets.</summary>
    static class ScanPageUi
    {
        /// <summary>Opens the list from the scan-list page under the scanner setting.</summary>
        public static async Task<Page> OpenList(int headerId, string scannerDevice)
        {
            // The setting is read when the list is opened, and it decides which page is pushed.
            Settings.ScannerDevice = scannerDevice;
            var lists = TestApp.OpenFlyoutItem(0);
            var vm = (BarcodeHeaderListViewModel)lists.BindingContext;
            // Searches first so a list added after the page loaded is listed.
            await TestApp.RunToEnd(() => vm.SearchCommand.Execute(null), "the search");
            await TestApp.WaitUntil(() => vm.SearchResult.Any(h => h.ID == headerId), what: "the list");
            // The page is pushed and has loaded its lines, which it shows after its title.
            await TestApp.RunToEnd(() => vm.LineItemTappedCommand.Execute(vm.SearchResult.First(h => h.ID == headerId)), "the lines");
            // The pushed scan page is the one returned.
            await TestApp.WaitUntil(() => TestApp.CurrentPage != lists, what: "the scan page");
            return TestApp.CurrentPage;
        }

        /// <summary>
        /// A context that is neither view model type makes the cast throw.
        /// </summary>
        public static IList<ProductListItem> Lines(Page page) => page.BindingContext is BarcodeLineItemHIDViewModel hid
            ? hid.SearchResult : ((BarcodeLineItemViewModel2)page.BindingContext).SearchResult;

        public static CameraPreview Camera(Page page) => page.FindByName<CameraPreview>("scannerControl");

        /// <summary>
        /// Searches the whole page tree by button text; Single fails on no match or several
        /// matches.
        /// </summary>
        public static Button Button(Page page, string text) => TestApp.Descendants(page).OfType<Button>().Single(b => b.Text == text);

        /// <summary>Builds the row the list shows for the line, as the list does.</summary>
        public static Grid Row(Page page, ProductListItem line)
        {
            // The cast needs the template's root to be a Grid, and TapImage looks only at that
            // grid's direct children.
            var row = (Grid)TestApp.Descendants(page).OfType<CollectionView>().Single().ItemTemplate.CreateContent();
            row.Parent = page;
            row.BindingContext = line;
            return row;
        }

        /// <summary>Taps the row's image in the column (0 edit, 3 minus, 5 plus).</summary>
        public static void TapImage(Grid row, int column)
        {
            // Single fails if the column holds no image or more than one.
            var image = row.Children.OfType<Image>().Single(i => Grid.GetColumn(i) == column);
            ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image);
        }

        /// <summary>Types the barcode into the HID page's scan entry and sends Completed, as the wedge does.</summary>
        public static async Task TypeScan(Page page, string barcode)
        {
            var entry = TestApp.Descendants(page).OfType<ExtendedEntryBarcodeScan>().Single();
            // The alert count is taken before the scan, so a refusal alert ends the wait just as
            // the view model leaving busy does.
            var alerts = PhonePlatform.Alerts.Count;
            var vm = (ViewModelBase)page.BindingContext;
            entry.Text = barcode;
            ((IEntryController)entry).SendCompleted();
            await TestApp.WaitUntil(() => !vm.IsBusy || PhonePlatform.Alerts.Count > alerts, what: "the scan handled");
        }

        /// <summary>The popup's control in column 1 of the grid row, once the popup has built it.</summary>
        public static async Task<T> Control<T>(Popup popup, int row) where T : View
        {
            var grid = popup.FindByName<Grid>("grid");
            Func<View, bool> inPlace = c => Grid.GetRow(c) == row && Grid.GetColumn(c) == 1;
            // The popup adds its rows on the thread its load ends on; a look that meets an add
            // looks again.
            await TestApp.WaitUntil(() =>
            {
                try { return grid.Children.Any(inPlace); }
                catch (InvalidOperationException) { return false; }
            });
            // The control is looked up again after the wait; the cast fails if it is not a T.
            return (T)grid.Children.Single(inPlace);
        }

        public static async Task Subscribe()
        {
            // Takes a 30-day subscription the same way Menu.Subscribe does, under its own token.
            Store.Subscribe("token-1", DateTime.UtcNow.AddDays(30));
            Settings.SubReceipt = "token-1";
            await SyncSubsStatusService.GetInstance().SyncStatus();
        }

        /// <summary>Writes an .xlsx whose first sheet holds the header row and the rows.</summary>
        public static string WriteSheet(string name, string[] header, params object[][] rows)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            // The header row becomes row 0 and the data rows follow in order.
            var all = new[] { header.Cast<object>().ToArray() }.Concat(rows).ToList();
            for (int r = 0; r < all.Count; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < all[r].Length; c++)
                {
                    // Ints are written as numeric cells and everything else is cast to string, so
                    // any other value type throws here.
                    if (all[r][c] is int number)
                        row.CreateCell(c).SetCellValue(number);
                    else
                        row.CreateCell(c).SetCellValue((string)all[r][c]);
                }
            }
            // Written under the app's data folder, and the returned path is what the file picker
            // is given.
            var path = Path.Combine(TestApp.DataFolder, name);
            using (var stream = File.Create(path))
                workbook.Write(stream);
            return path;
        }
    }
}
