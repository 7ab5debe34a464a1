/*
 * Tests for the barcode master page, its master-input popup and the custom-column page, driven
 * through UI objects and view-model commands. Each test checks both what the list shows and what
 * BarcodeDatabase holds. Every test first calls TestApp.StartAsync. Most tests then seed rows or
 * columns straight into the database, open the page through MasterUi, and act by setting entry
 * text, tapping buttons or executing commands. Asynchronous outcomes are awaited with
 * TestApp.WaitUntil, WaitForAlert or RunToEnd rather than asserted at once. Alerts are read from
 * PhonePlatform.Alerts, confirm answers are queued in PhonePlatform.AlertAnswers, imports are fed
 * through FilePicker.Queue, and exports are read back from Share.SharedFiles.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Platform;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    /// <summary>
    /// Every fact calls TestApp.StartAsync before touching BarcodeDatabase or a page, so seeding
    /// and navigation run against a freshly started app.
    /// </summary>
    public class MasterTests
    {
        const int MasterItem = 1;

        [Fact]
        public async Task List_shows_the_master_and_the_search_filters_it_by_barcode_or_name()
        {
            await TestApp.StartAsync();
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen" },
                                new BarcodeModel { Barcode = "4902", BarcodeName = "Ink" },
                                new BarcodeModel { Barcode = "5000" });

            // Waits until all three seeded rows are listed, so the search below filters a fully
            // loaded master.
            var (page, viewModel) = await MasterUi.OpenMaster(3);
            var search = TestApp.Descendants(page).OfType<SearchBar>().Single();

            // The assertions follow the Text change directly, so the filter must update
            // SearchResult synchronously. "Pe" matches only the name Pen; "490" matches both
            // barcodes beginning with it.
            search.Text = "Pe";
            Assert.Equal(new[] { "4901" }, MasterUi.Shown(viewModel));
            search.Text = "490";
            Assert.Equal(new[] { "4901", "4902" }, MasterUi.Shown(viewModel));
            // A barcode stored without a name is still found, and does not break the filter.
            search.Text = "500";
            Assert.Equal(new[] { "5000" }, MasterUi.Shown(viewModel));
            // Clearing with null rather than an empty string also covers a null search text. The
            // full list is awaited, not asserted at once.
            search.Text = null;
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 3, what: "full list");
        }

        [Fact]
        public async Task New_barcode_with_custom_column_values_is_stored_listed_and_found_and_an_empty_or_blank_barcode_is_refused()
        {
            await TestApp.StartAsync();
            var color = await MasterUi.SeedColumn("Color", "TEXT", 1);
            var (page, viewModel) = await MasterUi.OpenMaster(0);

            viewModel.NewBarcodeViewCommand.Execute(null);
            // One custom column is seeded, so the popup is awaited until that column's label and
            // entry are drawn.
            var popup = await MasterUi.WaitForMasterInput(1);

            // With the barcode entry untouched, OK raises the alert instead of saving.
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            await TestApp.WaitForAlert("Barcode: Please Input Barcode");
            // Two spaces count as empty, so the same alert text appears a second time. The count
            // check below waits for exactly two occurrences.
            popup.FindByName<Entry>("barocde").Text = "  ";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            await TestApp.WaitUntil(() => PhonePlatform.Alerts.Count(a => a == "Barcode: Please Input Barcode") == 2, what: "blank refused");
            // A refused save leaves the popup open for correction.
            Assert.Contains(popup, Popup.ShownPopups);

            // The padded " 4901 " is later found by GetBarcodeAsync("4901"), so the barcode is
            // stored trimmed.
            popup.FindByName<Entry>("barocde").Text = " 4901 ";
            popup.FindByName<Entry>("barcodeName").Text = "Pen";
            popup.FindByName<Entry>("category").Text = "Office";
            popup.FindByName<Entry>("location").Text = "A-1";
            popup.FindByName<Entry>("Comment").Text = "blue ink";
            MasterUi.CustomEntry(popup, "Color").Text = "Red";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            // The search filters the master that the page reloads once the popup has closed.
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 1 && viewModel.IsControlEnable, what: "new barcode listed");

            var stored = await (await BarcodeDatabase.Instance).GetBarcodeAsync("4901");
            Assert.Equal(new[] { "Pen", "Office", "A-1", "blue ink" }, new[] { stored.BarcodeName, stored.Category, stored.Location, stored.Comment });
            // Custom values are stored in AddInfo as JSON keyed by the column's ID. For example, a
            // Color column with ID 1 gives {"1":"Red"}.
            Assert.Equal("Red", JsonConvert.DeserializeObject<Dictionary<int, string>>(stored.AddInfo)[color.ID]);
            // The listed row carries the stored ID, so the list was reloaded from the database and
            // not built from the popup.
            Assert.Equal(stored.ID, viewModel.SearchResult[0].ID);
            Assert.DoesNotContain(popup, Popup.ShownPopups);

            // The search finds the barcode just added.
            TestApp.Descendants(page).OfType<SearchBar>().Single().Text = "Pen";
            Assert.Equal(new[] { "4901" }, MasterUi.Shown(viewModel));
        }

        [Fact]
        public async Task Edit_shows_the_stored_values_and_saves_the_changes()
        {
            await TestApp.StartAsync();
            var color = await MasterUi.SeedColumn("Color", "TEXT", 1);
            // AddInfo is written by hand in the same JSON shape the popup saves, keyed by the
            // seeded column's ID.
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen", Category = "Office", AddInfo = "{\"" + color.ID + "\":\"Red\"}" });
            var (page, viewModel) = await MasterUi.OpenMaster(1);

            // Editing is started with the row object itself. The popup must show the stored
            // barcode, category and custom value.
            viewModel.EditTappedCommand.Execute(viewModel.SearchResult[0]);
            var popup = await MasterUi.WaitForMasterInput(1);
            Assert.Equal("4901", popup.FindByName<Entry>("barocde").Text);
            Assert.Equal("Office", popup.FindByName<Entry>("category").Text);
            Assert.Equal("Red", MasterUi.CustomEntry(popup, "Color").Text);

            popup.FindByName<Entry>("barcodeName").Text = "Gel pen";
            MasterUi.CustomEntry(popup, "Color").Text = "Blue";
            TestApp.Tap(ScanListUi.Button(popup, "OK"));
            // SearchResult[0] is the only row, so its new name proves the master was reloaded
            // after the save.
            await TestApp.WaitUntil(() => viewModel.SearchResult[0].BarcodeName == "Gel pen" && viewModel.IsControlEnable, what: "edited row, master reloaded");

            var stored = await (await BarcodeDatabase.Instance).GetBarcodeAsync("4901");
            Assert.Equal("Gel pen", stored.BarcodeName);
            Assert.Equal("Office", stored.Category);
            Assert.Equal("Blue", JsonConvert.DeserializeObject<Dictionary<int, string>>(stored.AddInfo)[color.ID]);
            // A single stored row shows the edit updated the existing barcode instead of inserting
            // a second one.
            Assert.Single(await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>());
            TestApp.Descendants(page).OfType<SearchBar>().Single().Text = "Gel";
            Assert.Equal(new[] { "4901" }, MasterUi.Shown(viewModel));
        }

        [Fact]
        public async Task Delete_removes_the_tapped_barcode_only_when_confirmed()
        {
            await TestApp.StartAsync();
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen" },
                                new BarcodeModel { Barcode = "4902", BarcodeName = "Ink" });
            var (page, viewModel) = await MasterUi.OpenMaster(2);

            // The first confirm is answered no, so the delete must not touch the database.
            PhonePlatform.AlertAnswers.Enqueue(false);
            viewModel.DeleteTappedCommand.Execute(viewModel.SearchResult[0]);
            // The confirm text puts the barcode and the name on their own lines after the
            // question.
            await TestApp.WaitForAlert("Delete: Do you want to delete this?\n4901\nPen");
            Assert.Equal(2, (await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>()).Count);

            // No answer is queued this time, and the test expects the deletion of the first row,
            // 4901, to go through.
            viewModel.DeleteTappedCommand.Execute(viewModel.SearchResult[0]);
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 1, what: "row removed");
            Assert.Equal(new[] { "4902" }, MasterUi.Shown(viewModel));
            Assert.Equal(new[] { "4902" }, (await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>()).Select(b => b.Barcode));
        }

        [Fact]
        public async Task Delete_selected_removes_the_barcodes_chosen_in_the_list()
        {
            await TestApp.StartAsync();
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen" },
                                new BarcodeModel { Barcode = "4902", BarcodeName = "Ink" },
                                new BarcodeModel { Barcode = "4903", BarcodeName = "Pad" });
            var (page, viewModel) = await MasterUi.OpenMaster(3);

            var list = page.FindByName<CollectionView>("collection");
            // Rows 0 and 2 (4901 and 4903) are chosen through the CollectionView, and the command
            // must pick them up from there.
            list.SelectedItems.Add(viewModel.SearchResult[0]);
            list.SelectedItems.Add(viewModel.SearchResult[2]);
            viewModel.MultiDeleteBarcodeCommand.Execute(null);

            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == 1, what: "rows removed");
            // The result alert names how many barcodes were removed, here two.
            Assert.Contains(PhonePlatform.Alerts, a => a.Contains("2 barcodes"));
            Assert.Equal(new[] { "4902" }, MasterUi.Shown(viewModel));
            Assert.Equal(new[] { "4902" }, (await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>()).Select(b => b.Barcode));
            // After the delete the view model's selection is emptied, so a second press would
            // remove nothing.
            Assert.Empty(viewModel.SelectedBarcodes);
        }

        [Fact]
        public async Task Import_reads_sheets_of_two_five_and_more_columns_keeping_a_repeated_barcode_once()
        {
            await TestApp.StartAsync();
            var color = await MasterUi.SeedColumn("Color", "TEXT", 1);
            var size = await MasterUi.SeedColumn("Size", "TEXT", 2);
            // 4901 already exists, so importing it counts as an update, not an insert.
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Old pen" });
            var (page, viewModel) = await MasterUi.OpenMaster(1);

            // Two columns: barcode and name; an empty barcode is skipped, a repeat keeps its first row.
            await MasterUi.Import(viewModel, "Insert Count : 1\nUpdate Count : 1",
                new[] { "Barcode", "BarcodeName" },
                new[] { "4901", "Pen" },
                new[] { " 4902 ", "Ink" },
                new[] { "4902", "Ink again" },
                new[] { "", "No code" });
            // Traced: 4901 updates Old pen to Pen (update 1). " 4902 " is trimmed and inserted as
            // Ink (insert 1). The repeated 4902 is skipped, so Ink again is lost. The empty
            // barcode is skipped entirely.
            Assert.Equal(new[] { "Pen", "Ink" }, viewModel.SearchResult.Select(b => b.BarcodeName));

            // Five columns: with category, location and comment.
            await MasterUi.Import(viewModel, "Insert Count : 1\nUpdate Count : 0",
                new[] { "Barcode", "BarcodeName", "Category", "Location", "Comment" },
                new[] { "4903", "Pad", "Paper", "B-2", "A5" });
            // The five-column layout maps its columns in order to name, category, location and
            // comment.
            var pad = await (await BarcodeDatabase.Instance).GetBarcodeAsync("4903");
            Assert.Equal(new[] { "Pad", "Paper", "B-2", "A5" }, new[] { pad.BarcodeName, pad.Category, pad.Location, pad.Comment });

            // More than five: the custom columns by their header; one the sheet lacks is left out.
            // A barcode the search hides is still updated, not inserted again.
            TestApp.Descendants(page).OfType<SearchBar>().Single().Text = "Ink";
            // The search hides 4901 from the list, yet the import still finds it in the database:
            // insert 0, update 1.
            await MasterUi.Import(viewModel, "Insert Count : 0\nUpdate Count : 1",
                new[] { "Barcode", "BarcodeName", "Category", "Location", "Comment", "Size" },
                new[] { "4901", "Pen", "Office", "A-1", "", "L" });
            var pen = await (await BarcodeDatabase.Instance).GetBarcodeAsync("4901");
            Assert.Equal("Office", pen.Category);
            // Only Size appears in AddInfo because the sheet has no Color header. The empty
            // Comment cell is imported as well.
            Assert.Equal(new Dictionary<int, string> { [size.ID] = "L" }, JsonConvert.DeserializeObject<Dictionary<int, string>>(pen.AddInfo));

            // Any other layout is refused.
            await MasterUi.Import(viewModel, "Error: File Error",
                new[] { "Barcode", "BarcodeName", "Category" },
                new[] { "4904", "Cap", "Office" });
            // The refused three-column sheet adds nothing, leaving 4901, 4902 and 4903.
            Assert.Equal(3, (await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>()).Count);
        }

        [Fact]
        public async Task Import_in_delete_insert_mode_replaces_the_master()
        {
            await TestApp.StartAsync();
            // This setting switches the import from update-or-insert to clearing the master first.
            Settings.IsBarcodeMasterDeleteInsert = true;
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen" },
                                new BarcodeModel { Barcode = "4902", BarcodeName = "Ink" });
            var (page, viewModel) = await MasterUi.OpenMaster(2);

            // Both rows count as inserts, even 4902, which existed before, because the old rows
            // are removed first. 4901, absent from the sheet, is gone afterwards.
            await MasterUi.Import(viewModel, "Insert Count : 2\nUpdate Count : 0",
                new[] { "Barcode", "BarcodeName" },
                new[] { "4902", "Blue ink" },
                new[] { "4903", "Pad" });

            var stored = await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>();
            Assert.Equal(new[] { "4902:Blue ink", "4903:Pad" }, stored.Select(b => b.Barcode + ":" + b.BarcodeName));
            Assert.Equal(new[] { "4902", "4903" }, MasterUi.Shown(viewModel));
        }

        [Fact]
        public async Task Export_shares_a_sheet_of_the_rows_as_stored_with_the_custom_columns_after_the_fixed_ones()
        {
            await TestApp.StartAsync();
            // Color has row number 2 and Size row number 1. The export orders the custom columns
            // by row number, so Size comes before Color.
            var color = await MasterUi.SeedColumn("Color", "TEXT", 2);
            var size = await MasterUi.SeedColumn("Size", "TEXT", 1);
            await MasterUi.Seed(new BarcodeModel { Barcode = "4901", BarcodeName = "Pen", Category = "Office", Location = "A-1", Comment = "blue", AddInfo = "{\"" + color.ID + "\":\"Red\",\"" + size.ID + "\":\"L\"}" },
                                new BarcodeModel { Barcode = "4902", BarcodeName = "Ink", AddInfo = "{\"" + color.ID + "\":\"Black\"}" });
            var (page, viewModel) = await MasterUi.OpenMaster(2);

            viewModel.ExportBarcodeCommand.Execute(null);
            await TestApp.WaitUntil(() => Share.SharedFiles.Count == 1, what: "shared file");

            // The shared file is opened as an xlsx workbook. Its first sheet holds a header row,
            // then one row per stored barcode.
            using (var workbook = new XSSFWorkbook(Share.SharedFiles[0]))
            {
                var sheet = workbook.GetSheetAt(0);
                Assert.Equal(new[] { "Barcode", "BarcodeName", "Category", "Location", "Comment", "Size", "Color" }, MasterUi.Cells(sheet.GetRow(0), 7));
                Assert.Equal(new[] { "4901", "Pen", "Office", "A-1", "blue", "L", "Red" }, MasterUi.Cells(sheet.GetRow(1), 7));
                // Fields a barcode lacks, including a custom column absent from its AddInfo, read
                // back as empty through MasterUi.Cells.
                Assert.Equal(new[] { "4902", "Ink", "", "", "", "", "Black" }, MasterUi.Cells(sheet.GetRow(2), 7));
                // LastRowNum is zero-based: the header plus two data rows gives 2.
                Assert.Equal(2, sheet.LastRowNum);
            }
        }

        [Fact]
        public async Task Custom_columns_are_added_with_type_and_row_number_and_a_duplicate_name_is_refused()
        {
            await TestApp.StartAsync();
            var columns = await MasterUi.OpenCustomColumns();

            // Picker indices 0, 1 and 2 end up stored as TEXT, NUMERIC and DATE, as the assertion
            // below shows.
            await MasterUi.AddColumn(columns, "2", "Color", 0);
            await MasterUi.AddColumn(columns, "1", "Qty", 1);
            await MasterUi.AddColumn(columns, "3", "Expiry", 2);
            await TestApp.WaitUntil(() => columns.SearchResult.Count == 3, what: "three columns");
            // The list is ordered by row number, not by the order of adding: Qty (1), Color (2),
            // Expiry (3).
            Assert.Equal(new[] { "1 Qty NUMERIC", "2 Color TEXT", "3 Expiry DATE" },
                columns.SearchResult.Select(c => c.RowNumber + " " + c.ColumnName + " " + c.ColumnType));

            // A name already there (spaces aside) is refused, and the popup stays open to correct it.
            var duplicate = await MasterUi.TypeColumn(columns, "4", " Color ", 0);
            await TestApp.WaitForAlert("Add Column: This column name already exists.");
            Assert.Contains(duplicate, Popup.ShownPopups);
            duplicate.FindByName<Entry>("txtColumnName").Text = " Size ";
            // The same popup is resubmitted after correcting the name, and it now saves and
            // closes.
            await TestApp.RunToEnd(() => TestApp.Tap(ScanListUi.Button(duplicate, "OKAY")), "columns reloaded");
            await TestApp.WaitUntil(() => columns.SearchResult.Count == 4 && !Popup.ShownPopups.Contains(duplicate), what: "fourth column");
            // "Size" now matches the column just saved from " Size ", so this is the second
            // refusal.
            duplicate = await MasterUi.TypeColumn(columns, "5", "Size", 1);
            await TestApp.WaitUntil(() => PhonePlatform.Alerts.Count(a => a.Contains("already exists")) == 2, what: "second refusal");
            TestApp.Tap(ScanListUi.Button(duplicate, "Cancel"));
            // The stored columns come back in row-number order, so Size with row 4 is last.
            Assert.Equal(new[] { "Qty", "Color", "Expiry", "Size" }, (await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync()).Select(c => c.ColumnName));

            // Without a type the popup stays open and asks for it.
            var popup = await MasterUi.TypeColumn(columns, "5", "Weight", -1);
            await TestApp.WaitForAlert("Add Column: Please select a column type.");
            Assert.Contains(popup, Popup.ShownPopups);
            TestApp.Tap(ScanListUi.Button(popup, "Cancel"));
            // Cancel after a refusal stores nothing, so there are still four columns.
            Assert.Equal(4, (await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync()).Count);
        }

        [Fact]
        public async Task Custom_column_edit_keeps_its_type_and_delete_removes_it()
        {
            await TestApp.StartAsync();
            await MasterUi.SeedColumn("Color", "TEXT", 1);
            await MasterUi.SeedColumn("Qty", "NUMERIC", 2);
            var columns = await MasterUi.OpenCustomColumns();
            await TestApp.WaitUntil(() => columns.SearchResult.Count == 2, what: "columns listed");

            columns.EditTappedCommand.Execute(columns.SearchResult[0]);
            var popup = await TestApp.WaitForPopup<BarcodeAddColumnsPopup>();
            Assert.Equal("Color", popup.FindByName<Entry>("txtColumnName").Text);
            Assert.Equal("1", popup.FindByName<Entry>("RowNumber").Text);
            var type = popup.FindByName<Picker>("pickerColumnType");
            // The stored type is preselected, and the picker is disabled so an edit cannot change
            // it.
            Assert.Equal("TEXT", ((TypeModel)type.SelectedItem).Code);
            Assert.False(type.IsEnabled);
            popup.FindByName<Entry>("txtColumnName").Text = "Colour";
            popup.FindByName<Entry>("RowNumber").Text = "3";
            await TestApp.RunToEnd(() => TestApp.Tap(ScanListUi.Button(popup, "OKAY")), "columns reloaded");
            // With its row number changed to 3, Colour moves after Qty (2), and the list is
            // checked at index 1.
            await TestApp.WaitUntil(() => columns.SearchResult.Count == 2 && columns.SearchResult[1].ColumnName == "Colour", what: "edited column");
            Assert.Equal(new[] { "2 Qty NUMERIC", "3 Colour TEXT" }, columns.SearchResult.Select(c => c.RowNumber + " " + c.ColumnName + " " + c.ColumnType));

            // Renaming to another column's name stores nothing, and the app goes on.
            columns.EditTappedCommand.Execute(columns.SearchResult[1]);
            popup = await TestApp.WaitForPopup<BarcodeAddColumnsPopup>();
            // Qty already belongs to the other column, so this rename must be dropped.
            popup.FindByName<Entry>("txtColumnName").Text = "Qty";
            await TestApp.RunToEnd(() => TestApp.Tap(ScanListUi.Button(popup, "OKAY")), "columns reloaded");
            // The popup closes and controls are enabled again without the rename being stored.
            await TestApp.WaitUntil(() => !Popup.ShownPopups.Contains(popup) && columns.IsControlEnable, what: "rename refused");
            Assert.Equal(new[] { "Qty", "Colour" }, (await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync()).Select(c => c.ColumnName));

            // SearchResult[0] is Qty, since it now has the lower row number. No confirm answer is
            // queued, and the column is expected to go.
            columns.DeleteTappedCommand.Execute(columns.SearchResult[0]);
            await TestApp.WaitUntil(() => columns.SearchResult.Count == 1, what: "column removed");
            Assert.Equal(new[] { "Colour" }, (await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync()).Select(c => c.ColumnName));
        }

        [Fact]
        public async Task Master_input_shows_the_custom_columns_in_row_order_with_number_and_date_entry()
        {
            await TestApp.StartAsync();
            await MasterUi.SeedColumn("Color", "TEXT", 2);
            await MasterUi.SeedColumn("Qty", "NUMERIC", 1);
            await MasterUi.SeedColumn("Expiry", "DATE", 3);
            var (page, viewModel) = await MasterUi.OpenMaster(0);

            viewModel.NewBarcodeViewCommand.Execute(null);
            // Three custom columns are seeded, so the popup is awaited until all three label and
            // entry pairs are drawn.
            var popup = await MasterUi.WaitForMasterInput(3);
            var grid = popup.FindByName<Grid>("grid");
            // Grid rows 5 to 7 hold the custom labels, ordered by row number: Qty (1), Color (2),
            // Expiry (3).
            Assert.Equal(new[] { "Qty", "Color", "Expiry" },
                Enumerable.Range(5, 3).Select(row => grid.Children.OfType<Label>().Single(l => Grid.GetRow(l) == row).Text));

            var qty = MasterUi.CustomEntry(popup, "Qty");
            qty.Text = "12";
            // The NUMERIC entry rejects a non-digit. The text falls back to "12" instead of taking
            // "12a".
            qty.Text = "12a";
            Assert.Equal("12", qty.Text);

            var expiry = MasterUi.CustomEntry(popup, "Expiry");
            Assert.Equal("yyyy-mm-dd", expiry.Placeholder);
            // Eight digits typed into the DATE entry are reformatted to yyyy-mm-dd: 20240105
            // becomes 2024-01-05.
            expiry.Text = "20240105";
            Assert.Equal("2024-01-05", expiry.Text);
            Assert.NotEqual(Color.Red, expiry.TextColor);
            // Month 13 and day 99 make no valid date, so the text turns red.
            expiry.Text = "20241399";
            Assert.Equal(Color.Red, expiry.TextColor);
        }
    }

    /// <summary>Plays the user on the barcode master and custom column pages.</summary>
    static class MasterUi
    {
        /// <summary>
        /// Inserts one at a time, awaiting each, so rows are stored in the order given.
        /// </summary>
        public static async Task Seed(params BarcodeModel[] barcodes)
        {
            var database = await BarcodeDatabase.Instance;
            foreach (var barcode in barcodes)
                await database.InsertAsync(barcode);
        }

        /// <summary>
        /// Tests use the returned object's ID as the AddInfo key, so they depend on InsertAsync
        /// filling it in.
        /// </summary>
        public static async Task<BarcodeAddColumnModel> SeedColumn(string name, string type, int row)
        {
            var column = new BarcodeAddColumnModel { ColumnName = name, ColumnType = type, RowNumber = row };
            await (await BarcodeDatabase.Instance).InsertAsync(column);
            return column;
        }

        /// <summary>Opens the "Barcode Master" flyout item and waits for its list.</summary>
        public static async Task<(BarcodeMasterView, BarcodeMasterViewModel)> OpenMaster(int rows)
        {
            // The page is assigned inside the lambda so that the result of opening the flyout item
            // is available after RunToEnd returns.
            BarcodeMasterView page = null;
            // The page loads the master as it appears, even when it holds no rows.
            await TestApp.RunToEnd(() => page = (BarcodeMasterView)TestApp.OpenFlyoutItem(1), "master list loaded");
            var viewModel = (BarcodeMasterViewModel)page.BindingContext;
            // Callers pass the number of seeded rows. A wrong count makes the wait fail instead of
            // the test continuing on a half-loaded list.
            await TestApp.WaitUntil(() => viewModel.SearchResult.Count == rows, what: "master list");
            return (page, viewModel);
        }

        /// <summary>Presses "Custom Column" on the master page and returns the page's view model.</summary>
        public static async Task<BarcodeAddColumnsViewModel> OpenCustomColumns()
        {
            // The master page is opened empty. Single requires it to contain exactly one Button,
            // the one pressed below.
            var (page, _) = await OpenMaster(0);
            // The pushed page loads its columns.
            await TestApp.RunToEnd(() => TestApp.Tap(TestApp.Descendants(page).OfType<Button>().Single()), "columns listed");
            // The columns page is pushed asynchronously, so the current page is awaited before
            // reading its binding context.
            await TestApp.WaitUntil(() => TestApp.CurrentPage is BarcodeAddColumnsView, what: "custom columns page");
            return (BarcodeAddColumnsViewModel)TestApp.CurrentPage.BindingContext;
        }

        /// <summary>Opens the new-column popup, fills it, presses OK and returns the popup.</summary>
        public static async Task<BarcodeAddColumnsPopup> TypeColumn(BarcodeAddColumnsViewModel columns, string row, string name, int type)
        {
            columns.NewColumnCommand.Execute(null);
            var popup = await TestApp.WaitForPopup<BarcodeAddColumnsPopup>();
            popup.FindByName<Entry>("RowNumber").Text = row;
            popup.FindByName<Entry>("txtColumnName").Text = name;
            // A type of -1 clears the selection, which the popup then refuses.
            popup.FindByName<Picker>("pickerColumnType").SelectedIndex = type;
            // Saved and listed again, or refused with an alert.
            await TestApp.RunToEnd(() => TestApp.Tap(ScanListUi.Button(popup, "OKAY")), "columns reloaded");
            // The popup is returned even when refused, so callers can check it stays shown or
            // correct and resubmit it.
            return popup;
        }

        public static async Task AddColumn(BarcodeAddColumnsViewModel columns, string row, string name, int type)
        {
            var popup = await TypeColumn(columns, row, name, type);
            // Only for valid input: the column is saved once its popup has closed.
            await TestApp.WaitUntil(() => !Popup.ShownPopups.Contains(popup), what: "column popup closed");
        }

        /// <summary>Waits for the master input popup with its custom column rows drawn.</summary>
        public static async Task<BarcodeMasterInput> WaitForMasterInput(int customColumns)
        {
            var popup = await TestApp.WaitForPopup<BarcodeMasterInput>();
            var grid = popup.FindByName<Grid>("grid");
            // Each custom column adds a label and an entry to the grid. For example, one custom
            // column gives 10 + 2 = 12 children.
            await TestApp.WaitUntil(() => grid.Children.Count == 10 + 2 * customColumns, what: "custom column rows");
            return popup;
        }

        /// <summary>The entry beside the custom column's label.</summary>
        public static Entry CustomEntry(BarcodeMasterInput popup, string columnName)
        {
            var grid = popup.FindByName<Grid>("grid");
            // Single demands exactly one label whose text equals the column name, so the name must
            // match as stored.
            int row = Grid.GetRow(grid.Children.OfType<Label>().Single(l => l.Text == columnName));
            // The entry for a custom column shares its label's row and sits in grid column 1.
            return grid.Children.OfType<Entry>().Single(e => Grid.GetRow(e) == row && Grid.GetColumn(e) == 1);
        }

        /// <summary>Picks a sheet of these rows (the first is the header) and imports it.</summary>
        public static async Task Import(BarcodeMasterViewModel viewModel, string alert, params string[][] rows)
        {
            // A fresh name for every import keeps several imports within one test from overwriting
            // each other's file.
            string path = Path.Combine(TestApp.DataFolder, "import-" + System.Guid.NewGuid().ToString("N") + ".xlsx");
            using (var workbook = new XSSFWorkbook())
            {
                var sheet = workbook.CreateSheet("Sheet1");
                for (int r = 0; r < rows.Length; r++)
                {
                    var row = sheet.CreateRow(r);
                    for (int c = 0; c < rows[r].Length; c++)
                        row.CreateCell(c).SetCellValue(rows[r][c]);
                }
                using (var file = File.Create(path))
                    workbook.Write(file, false);
            }
            // Alerts are cleared first, so the Single below sees only this import's result.
            PhonePlatform.Alerts.Clear();
            // The queued path is the file the import command receives when it picks a file.
            FilePicker.Queue(path);
            viewModel.ImportBarcodeCommand.Execute(null);
            await TestApp.WaitUntil(() => PhonePlatform.Alerts.Count > 0, what: "import result");
            // The "Import Barcodes: " title is stripped, so callers compare only the message, such
            // as the insert and update counts.
            Assert.Equal(alert, PhonePlatform.Alerts.Single().Replace("Import Barcodes: ", ""));
            // Waiting for the controls to be enabled lets the import's reload finish before the
            // caller goes on.
            await TestApp.WaitUntil(() => viewModel.IsControlEnable, what: "import end");
        }

        /// <summary>
        /// Cells that were never created read as an empty string, so short rows still give count
        /// entries.
        /// </summary>
        public static string[] Cells(IRow row, int count) =>
            Enumerable.Range(0, count).Select(c => row.GetCell(c)?.StringCellValue ?? "").ToArray();

        /// <summary>
        /// Barcodes of the rows currently listed, in list order.
        /// </summary>
        public static string[] Shown(BarcodeMasterViewModel viewModel) => viewModel.SearchResult.Select(b => b.Barcode).ToArray();
    }
}
