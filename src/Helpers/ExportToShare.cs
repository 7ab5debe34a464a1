/*
 * Writes files into the app cache directory for sharing: a backup copy of the barcode database, or
 * an .xlsx workbook built from one of three kinds of item list. Every public method first runs the
 * storage permission check. If that check fails, the method opens the app settings page and
 * returns an empty string; otherwise it returns the path of the file it wrote. The three ToExcel
 * overloads share one pattern: fixed header cells, then one extra header for each user-defined
 * column read from the database, then one row per item whose AddInfo JSON fills those extra
 * columns. Errors during the backup or workbook steps are shown in an alert on the main page
 * rather than thrown, and the caller gets an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;

using Newtonsoft.Json;

using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Helpers
{
    public class ExportToShare
    {
        private ExportToShare()
        {
        }

        /// <summary>
        /// Created once when the type is initialized. The private constructor makes this the only
        /// instance, reached through Instance.
        /// </summary>
        private static readonly ExportToShare instance = new ExportToShare();
        public static ExportToShare Instance => instance;

        /// <summary>
        /// Backs up the database into the cache directory and returns the backup path, or an empty
        /// string when the backup fails.
        /// </summary>
        public async Task<string> DBToExport()
        {
            // In the shown PermissionMethods, Android with a major version of 13 or higher passes
            // without asking, while other platforms may prompt the user. A refusal returns the
            // same empty string that a failed backup returns.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            // The backup goes into the cache directory under the database's own file name, so
            // every call targets the same path.
            var backupPath = Path.Combine(FileSystem.CacheDirectory, Constants.DatabaseFilename);
            var db = await BarcodeDatabase.Instance;
            try
            {
                await db.BackupAsync(backupPath);
            }
            catch (Exception ex)
            {
                // A failed backup is shown, and nothing is returned to share.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                return string.Empty;
            }
            // Reached only when BackupAsync completed without throwing.
            return backupPath;
        }

        /// <summary>
        /// Writes scanned items to a single sheet. Unlike the other overloads it writes a file even
        /// for an empty list, giving a header-only sheet. Any exception is shown in an alert
        /// instead of being thrown, and an empty string is returned.
        /// </summary>
        public async Task<string> ToExcel(IList<ProductListItem> listExcel, string title)
        {
            // The same permission gate as DBToExport. When it fails, neither the list nor the
            // title is looked at.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string path = string.Empty;

            // Example of the file name: the title "Shelf/A" splits at '/' into "Shelf" and "A",
            // which are joined as "Shelf_A", then followed by an underscore, the date and .xlsx. A
            // null title throws while the path is built, which is outside the try, so that
            // exception reaches the caller instead of the alert.
            string getDate = DateTime.Now.ToShortDateString();
            // ToShortDateString follows the current culture, and only '/' separators are swapped
            // for '_'. A culture that uses '.' or '-' keeps those characters in the file name.
            getDate = getDate.Replace("/", "_");
            // The title names both the file and the sheet, with the characters that neither may
            // hold replaced. Two exports with the same title on the same day share one path.
            path = Path.Combine(FileSystem.CacheDirectory, string.Join("_", title.Split(Path.GetInvalidFileNameChars())) + "_" + getDate + ".xlsx");


            // Created before the try so the finally block can close it whether writing succeeds or
            // fails.
            IWorkbook workbook = new XSSFWorkbook();
            try
            {


                // NPOI's CreateSafeSheetName turns the title into a name that a sheet accepts, so
                // the sheet name may differ from the file name built above.
                ISheet excelSheet1 = workbook.CreateSheet(NPOI.SS.Util.WorkbookUtil.CreateSafeSheetName(title));

                // Widths are in 1/256ths of a character. So 5000 is about 19.5 characters, and
                // 3000, used for the two quantity columns, is about 11.7.
                excelSheet1.SetColumnWidth(0, 5000);
                excelSheet1.SetColumnWidth(1, 5000);
                excelSheet1.SetColumnWidth(2, 3000);
                excelSheet1.SetColumnWidth(3, 3000);
                excelSheet1.SetColumnWidth(4, 5000);
                excelSheet1.SetColumnWidth(5, 5000);
                excelSheet1.SetColumnWidth(6, 5000);
                excelSheet1.SetColumnWidth(7, 5000);
                excelSheet1.SetColumnWidth(8, 5000);

                //#set col-style

                ICellStyle rowstyle = workbook.CreateCellStyle();
                // This style only centres text. It is used for the two date headers and for every
                // user-defined header.
                rowstyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                rowstyle.VerticalAlignment = VerticalAlignment.Center;

                ICellStyle csStyle = workbook.CreateCellStyle();
                csStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                csStyle.VerticalAlignment = VerticalAlignment.Center;
                // The solid light yellow fill marks the seven headers from Barcode through
                // Comment, which sets them apart from the date and user-defined headers.
                csStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
                csStyle.FillPattern = FillPattern.SolidForeground;

                // Create a row and put some cells in it. Rows are 0 based.
                IRow excelRow = excelSheet1.CreateRow(0);
                //create coll hader
                ICell cell1 = excelRow.CreateCell(0, NPOI.SS.UserModel.CellType.String);
                cell1.SetCellValue("Barcode");
                cell1.CellStyle = csStyle;

                ICell cell2 = excelRow.CreateCell(1, NPOI.SS.UserModel.CellType.String);
                cell2.SetCellValue("Barcode Name");
                cell2.CellStyle = csStyle;

                ICell cell3 = excelRow.CreateCell(2, NPOI.SS.UserModel.CellType.String);
                cell3.SetCellValue("Order Qty");
                cell3.CellStyle = csStyle;

                ICell cell4 = excelRow.CreateCell(3, NPOI.SS.UserModel.CellType.String);
                cell4.SetCellValue("Instruct Qty");
                cell4.CellStyle = csStyle;

                ICell cell5 = excelRow.CreateCell(4, NPOI.SS.UserModel.CellType.String);
                cell5.SetCellValue("Location");
                cell5.CellStyle = csStyle;

                ICell cell6 = excelRow.CreateCell(5, NPOI.SS.UserModel.CellType.String);
                cell6.SetCellValue("Expiry Date");
                cell6.CellStyle = csStyle;

                ICell cell7 = excelRow.CreateCell(6, NPOI.SS.UserModel.CellType.String);
                cell7.SetCellValue("Comment");
                cell7.CellStyle = csStyle;

                ICell cell8 = excelRow.CreateCell(7, NPOI.SS.UserModel.CellType.String);
                cell8.SetCellValue("Scan Date");
                cell8.CellStyle = rowstyle;

                ICell cell9 = excelRow.CreateCell(8, NPOI.SS.UserModel.CellType.String);
                cell9.SetCellValue("Modify Date");
                cell9.CellStyle = rowstyle;

                // The order of this list fixes where user-defined columns appear, starting at
                // column 9 right after Modify Date. The same list is walked again for each data
                // row, so values stay under their headers. Example: columns with IDs 4 and 7 get
                // headers in columns 9 and 10.
                var getAllDynamicColumn = await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync();
                //Add new column
                int currentCol = 9;
                foreach (var item in getAllDynamicColumn)
                {
                    excelSheet1.SetColumnWidth(currentCol, 5000);

                    ICell cellCol = excelRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                    cellCol.SetCellValue(item.ColumnName);
                    cellCol.CellStyle = rowstyle;

                    currentCol += 1;
                }

                var cellStyleText = workbook.CreateCellStyle();
                // The built-in text format "@" is given only to the barcode cell in column 0, so
                // that cell is formatted as text rather than as a number.
                cellStyleText.DataFormat = NPOI.HSSF.UserModel.HSSFDataFormat.GetBuiltinFormat("@");
                // Row 0 holds the headers, and items follow from row 1 in list order.
                int currentrow = 1;

                foreach (ProductListItem item in listExcel)
                {
                    IRow dataRow = excelSheet1.CreateRow(currentrow);

                    ICell cellCol1 = dataRow.CreateCell(0, NPOI.SS.UserModel.CellType.String);
                    cellCol1.SetCellValue(item.Barcode);
                    cellCol1.CellStyle = cellStyleText;

                    dataRow.CreateCell(1, NPOI.SS.UserModel.CellType.String).SetCellValue(item.BarcodeName);
                    dataRow.CreateCell(2, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(item.OrderQty);
                    dataRow.CreateCell(3, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(item.InstructQty);
                    dataRow.CreateCell(4, NPOI.SS.UserModel.CellType.String).SetCellValue(item.Location);
                    dataRow.CreateCell(5, NPOI.SS.UserModel.CellType.String).SetCellValue(item.ExpiryDate);
                    dataRow.CreateCell(6, NPOI.SS.UserModel.CellType.String).SetCellValue(item.Comment);
                    dataRow.CreateCell(7, NPOI.SS.UserModel.CellType.String).SetCellValue(item.ScanDate);
                    dataRow.CreateCell(8, NPOI.SS.UserModel.CellType.String).SetCellValue(item.ModifyDate);
                    // An item with no AddInfo gets no cells past column 8.
                    if (!string.IsNullOrEmpty(item.AddInfo))
                    {
                        // AddInfo is JSON that maps a column ID to a value, for example
                        // {"7":"red"}, and Json.NET converts the string keys to ints. Malformed
                        // JSON throws, which sends the whole export into the alert path and no
                        // file is written.
                        var deserializeAddColumnInfo = JsonConvert.DeserializeObject<Dictionary<int, string>>(item.AddInfo);
                        // Reset for each row so that values line up with the headers written
                        // above.
                        currentCol = 9;
                        foreach (var column in getAllDynamicColumn)
                        {
                            // Keys that match no column are ignored, and a column missing from the
                            // dictionary gets no cell, so it stays blank. Continuing the example,
                            // {"7":"red"} leaves column 9 empty and writes red into column 10.
                            if (deserializeAddColumnInfo != null && deserializeAddColumnInfo.ContainsKey(column.ID))
                            {
                                if (deserializeAddColumnInfo[column.ID] == null)
                                {
                                    ICell cellCol = dataRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                                    cellCol.SetCellValue("");
                                }
                                else
                                {
                                    ICell cellCol = dataRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                                    cellCol.SetCellValue(deserializeAddColumnInfo[column.ID]);
                                }
                            }

                            // Advances even when nothing was written, so a skipped column keeps
                            // its position.
                            currentCol += 1;
                        }
                    }

                    currentrow += 1;
                }

                // File.Create replaces any file already at this path, so a second export with the
                // same title on the same day overwrites the first. Because the file is created
                // only after every row is built, an earlier failure leaves no new file.
                using (FileStream file = System.IO.File.Create(path))
                {
                    workbook.Write(file, false);
                }
            }
            catch (Exception ex)
            {
                // Failures from the database read, the JSON parsing or the file write all end
                // here. The partly built workbook is dropped and no path is returned.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                path = string.Empty;
            }
            finally
            {
                // Runs after both success and failure, and releases the workbook.
                workbook.Close();
            }

            return path;
        }

        /// <summary>
        /// Exports scan lists. Unlike the single-sheet overload, an empty list writes no file and
        /// returns an empty string, although the permission check still runs first.
        /// </summary>
        public async Task<string> ToExcel(List<BarcodeScanListModel> listExcel)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                string getDate = DateTime.Now.ToShortDateString();
                getDate = getDate.Replace("/", "_");
                // Apart from the date, the file name is fixed, so every export on the same day
                // lands on one path and replaces the previous file.
                path = Path.Combine(FileSystem.CacheDirectory, "ScanList_" + getDate + ".xlsx");


                IWorkbook workbook = new XSSFWorkbook();
                try
                {


                    // Each item carries its own Title in column 0. This shifts every other field
                    // one column to the right compared with the ProductListItem export.
                    ISheet excelSheet1 = workbook.CreateSheet("Scan List");

                    excelSheet1.SetColumnWidth(0, 5000);
                    excelSheet1.SetColumnWidth(1, 5000);
                    excelSheet1.SetColumnWidth(2, 5000);
                    // Columns 3 and 4 hold the quantities and are narrower than the rest.
                    excelSheet1.SetColumnWidth(3, 3000);
                    excelSheet1.SetColumnWidth(4, 3000);
                    excelSheet1.SetColumnWidth(5, 5000);
                    excelSheet1.SetColumnWidth(6, 5000);
                    excelSheet1.SetColumnWidth(7, 5000);
                    excelSheet1.SetColumnWidth(8, 5000);
                    excelSheet1.SetColumnWidth(9, 5000);

                    ICellStyle rowstyle = workbook.CreateCellStyle();
                    rowstyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                    ICellStyle c1Style = workbook.CreateCellStyle();
                    c1Style.ShrinkToFit = true;

                    IRow headerRow = excelSheet1.CreateRow(0);
                    headerRow.CreateCell(0, NPOI.SS.UserModel.CellType.String).SetCellValue("Title");
                    headerRow.CreateCell(1, NPOI.SS.UserModel.CellType.String).SetCellValue("Barcode");
                    headerRow.CreateCell(2, NPOI.SS.UserModel.CellType.String).SetCellValue("Barcode Name");
                    headerRow.CreateCell(3, NPOI.SS.UserModel.CellType.String).SetCellValue("Order Qty");
                    headerRow.CreateCell(4, NPOI.SS.UserModel.CellType.String).SetCellValue("Instruct Qty");
                    headerRow.CreateCell(5, NPOI.SS.UserModel.CellType.String).SetCellValue("Location");
                    headerRow.CreateCell(6, NPOI.SS.UserModel.CellType.String).SetCellValue("ExpiryDate");
                    headerRow.CreateCell(7, NPOI.SS.UserModel.CellType.String).SetCellValue("Comment");
                    headerRow.CreateCell(8, NPOI.SS.UserModel.CellType.String).SetCellValue("Scan Date");
                    headerRow.CreateCell(9, NPOI.SS.UserModel.CellType.String).SetCellValue("Modify Date");



                    // The centred style is set on the row itself, and the fixed header cells get
                    // no style of their own. Only the user-defined headers below have rowstyle set
                    // directly on their cells.
                    headerRow.RowStyle = rowstyle;

                    // User-defined headers start at column 10, after Modify Date in column 9.
                    var getAllDynamicColumn = await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync();
                    //Add new column
                    int currentCol = 10;
                    foreach (var item in getAllDynamicColumn)
                    {
                        excelSheet1.SetColumnWidth(currentCol, 5000);

                        ICell cellCol = headerRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                        cellCol.SetCellValue(item.ColumnName);
                        cellCol.CellStyle = rowstyle;

                        currentCol += 1;
                    }

                    var cellStyleText = workbook.CreateCellStyle();
                    // The text format goes only on the barcode, which is in column 1 in this
                    // sheet.
                    cellStyleText.DataFormat = NPOI.HSSF.UserModel.HSSFDataFormat.GetBuiltinFormat("@");

                    int currentrow = 1;


                    foreach (BarcodeScanListModel item in listExcel)
                    {
                        var dataRow = excelSheet1.CreateRow(currentrow);
                        dataRow.CreateCell(0, NPOI.SS.UserModel.CellType.String).SetCellValue(item.Title);

                        ICell cellCol1 = dataRow.CreateCell(1, NPOI.SS.UserModel.CellType.String);
                        cellCol1.SetCellValue(item.Barcode);
                        cellCol1.CellStyle = cellStyleText;

                        dataRow.CreateCell(2, NPOI.SS.UserModel.CellType.String).SetCellValue(item.BarcodeName);
                        dataRow.CreateCell(3, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(item.OrderQty);
                        dataRow.CreateCell(4, NPOI.SS.UserModel.CellType.Numeric).SetCellValue(item.InstructQty);
                        dataRow.CreateCell(5, NPOI.SS.UserModel.CellType.String).SetCellValue(item.Location);
                        dataRow.CreateCell(6, NPOI.SS.UserModel.CellType.String).SetCellValue(item.ExpiryDate);
                        dataRow.CreateCell(7, NPOI.SS.UserModel.CellType.String).SetCellValue(item.Comment);
                        dataRow.CreateCell(8, NPOI.SS.UserModel.CellType.String).SetCellValue(item.ScanDate);
                        dataRow.CreateCell(9, NPOI.SS.UserModel.CellType.String).SetCellValue(item.ModifyDate);

                        if (!string.IsNullOrEmpty(item.AddInfo))
                        {
                            var deserializeAddColumnInfo = JsonConvert.DeserializeObject<Dictionary<int, string>>(item.AddInfo);
                            // Reset to 10 for each row so that values fall under their headers.
                            // Matching by column ID, and leaving missing keys blank, works as in
                            // the single-sheet export.
                            currentCol = 10;
                            foreach (var column in getAllDynamicColumn)
                            {
                                if (deserializeAddColumnInfo != null && deserializeAddColumnInfo.ContainsKey(column.ID))
                                {
                                    if (deserializeAddColumnInfo[column.ID] == null)
                                    {
                                        ICell cellCol = dataRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                                        cellCol.SetCellValue("");
                                    }
                                    else
                                    {
                                        ICell cellCol = dataRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                                        cellCol.SetCellValue(deserializeAddColumnInfo[column.ID]);
                                    }
                                }

                                currentCol += 1;
                            }
                        }
                        currentrow += 1;
                    }

                    // Created only after all rows are built, so a failure earlier in the try
                    // leaves no new file behind.
                    using (FileStream file = System.IO.File.Create(path))
                    {
                        workbook.Write(file, false);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are shown as an alert, and an empty string is returned below.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    path = string.Empty;
                }
                finally
                {
                    workbook.Close();
                }
            }
            return path;
        }

        /// <summary>
        /// Exports the barcode master list to a sheet named "Barcode Master". Like the scan-list
        /// overload, it returns an empty string without writing anything when the list is empty.
        /// </summary>
        public async Task<string> ToExcel(IList<BarcodeModel> listExcel)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                string getDate = DateTime.Now.ToShortDateString();
                getDate = getDate.Replace("/", "_");
                // Fixed prefix plus date, so exports made on the same day overwrite one another.
                path = Path.Combine(FileSystem.CacheDirectory, "Barcode_" + getDate + ".xlsx");


                IWorkbook workbook = new XSSFWorkbook();
                try
                {


                    ISheet excelSheet1 = workbook.CreateSheet("Barcode Master");

                    excelSheet1.SetColumnWidth(0, 5000);
                    // The name and comment columns are widened to 8000, which is about 31
                    // characters.
                    excelSheet1.SetColumnWidth(1, 8000);
                    excelSheet1.SetColumnWidth(2, 5000);
                    excelSheet1.SetColumnWidth(3, 5000);
                    excelSheet1.SetColumnWidth(4, 8000);


                    ICellStyle rowstyle = workbook.CreateCellStyle();
                    rowstyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                    ICellStyle c1Style = workbook.CreateCellStyle();
                    // c1Style shrinks text to fit its cell and is given to all five fixed data
                    // cells in each row. Unlike the other exports, the barcode here gets no text
                    // format.
                    c1Style.ShrinkToFit = true;

                    // Create a row and put some cells in it. Rows are 0 based.
                    IRow headerRow = excelSheet1.CreateRow(0);

                    ICell cell1 = headerRow.CreateCell(0, NPOI.SS.UserModel.CellType.String);
                    cell1.SetCellValue("Barcode");
                    cell1.CellStyle = rowstyle;


                    ICell cell2 = headerRow.CreateCell(1, NPOI.SS.UserModel.CellType.String);
                    cell2.SetCellValue("BarcodeName");
                    cell2.CellStyle = rowstyle;

                    ICell cell3 = headerRow.CreateCell(2, NPOI.SS.UserModel.CellType.String);
                    cell3.SetCellValue("Category");
                    cell3.CellStyle = rowstyle;

                    ICell cell4 = headerRow.CreateCell(3, NPOI.SS.UserModel.CellType.String);
                    cell4.SetCellValue("Location");
                    cell4.CellStyle = rowstyle;

                    ICell cell5 = headerRow.CreateCell(4, NPOI.SS.UserModel.CellType.String);
                    cell5.SetCellValue("Comment");
                    cell5.CellStyle = rowstyle;


                    // User-defined headers start at column 5, right after Comment.
                    var getAllDynamicColumn = await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync();
                    //Add new column
                    int currentCol = 5;
                    foreach (var item in getAllDynamicColumn)
                    {
                        excelSheet1.SetColumnWidth(currentCol, 5000);

                        ICell cellCol = headerRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                        cellCol.SetCellValue(item.ColumnName);
                        cellCol.CellStyle = rowstyle;

                        currentCol += 1;
                    }

                    int currentrow = 1;
                    foreach (BarcodeModel item in listExcel)
                    {
                        var dataRow = excelSheet1.CreateRow(currentrow);

                        ICell cellCol1 = dataRow.CreateCell(0, NPOI.SS.UserModel.CellType.String);
                        cellCol1.SetCellValue(item.Barcode);
                        cellCol1.CellStyle = c1Style;

                        ICell cellCol2 = dataRow.CreateCell(1, NPOI.SS.UserModel.CellType.String);
                        cellCol2.SetCellValue(item.BarcodeName);
                        cellCol2.CellStyle = c1Style;

                        ICell cellCol3 = dataRow.CreateCell(2, NPOI.SS.UserModel.CellType.String);
                        cellCol3.SetCellValue(item.Category);
                        cellCol3.CellStyle = c1Style;

                        ICell cellCol4 = dataRow.CreateCell(3, NPOI.SS.UserModel.CellType.String);
                        cellCol4.SetCellValue(item.Location);
                        cellCol4.CellStyle = c1Style;

                        ICell cellCol5 = dataRow.CreateCell(4, NPOI.SS.UserModel.CellType.String);
                        cellCol5.SetCellValue(item.Comment);
                        cellCol5.CellStyle = c1Style;

                        Console.WriteLine(item.AddInfo);
                        if (!string.IsNullOrEmpty(item.AddInfo))
                        {
                            var deserializeAddColumnInfo = JsonConvert.DeserializeObject<Dictionary<int, string>>(item.AddInfo);
                            // Reset to 5 for each row, matching the header positions.
                            currentCol = 5;
                            foreach (var column in getAllDynamicColumn)
                            {
                                if (deserializeAddColumnInfo != null && deserializeAddColumnInfo.ContainsKey(column.ID))
                                {
                                    if (deserializeAddColumnInfo[column.ID] == null)
                                    {
                                        ICell cellCol = dataRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                                        cellCol.SetCellValue("");
                                    }
                                    else
                                    {
                                        ICell cellCol = dataRow.CreateCell(currentCol, NPOI.SS.UserModel.CellType.String);
                                        cellCol.SetCellValue(deserializeAddColumnInfo[column.ID]);
                                    }
                                }

                                currentCol += 1;
                            }
                        }

                        currentrow += 1;
                    }

                    using (FileStream file = System.IO.File.Create(path))
                    {
                        workbook.Write(file, false);
                    }


                }
                catch (Exception ex)
                {
                    // Same handling as the other overloads: the alert is shown, then the path is
                    // cleared.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    path = string.Empty;
                }
                finally
                {
                    workbook.Close();
                }
            }

            // Empty when permission was refused, the list was empty or the export failed;
            // otherwise this is the path of the written file.
            return path;
        }
    }
}
