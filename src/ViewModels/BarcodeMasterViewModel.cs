/*
 * Backs a barcode master list screen: entries are loaded from BarcodeDatabase into SearchResult
 * for display, and a full copy is kept in _barcodeMasterList as the source for text filtering.
 * Adding and editing go through a BarcodeMasterInput popup whose close events patch SearchResult,
 * while deletes, saves, imports and exports write to the database and then reload the list or the
 * cached copy. Most commands share one guard: IsControlEnable is cleared, IsBusy is set and
 * ChangeCanExecute is called so bound controls disable, and the same three steps undo it
 * afterwards. The database reference arrives asynchronously from the constructor, and Navigation
 * must be assigned by the owning page before BarcodeAddColumn runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Views;
using ExcelDataReader;
using Newtonsoft.Json;
using SQLite;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace BarcodeScanner.ViewModels
{
    public class BarcodeMasterViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from outside; the only user here is BarcodeAddColumn, which pushes a page onto it.
        /// </summary>
        public INavigation Navigation;
        /// <summary>
        /// Assigned inside a main-thread callback queued by the constructor, so it can still be
        /// null when the constructor returns.
        /// </summary>
        private BarcodeDatabase database;
        /// <summary>
        /// The list the view shows: either every entry or the subset matching the search text.
        /// </summary>
        private ObservableRangeCollection<BarcodeModel> _searchResult = new ObservableRangeCollection<BarcodeModel>();
        /// <summary>
        /// Filled by the view's multi-selection; MultiDeleteBarcode casts each element to
        /// BarcodeModel.
        /// </summary>
        private ObservableRangeCollection<object> selectedBarcodes = new ObservableRangeCollection<object>();
        /// <summary>
        /// Unfiltered copy of the table, reloaded after each change so that text filtering sees
        /// current data without a database query per keystroke.
        /// </summary>
        private IList<BarcodeModel> _barcodeMasterList = new List<BarcodeModel>();
        private BarcodeModel selectedBarcode = new BarcodeModel();

        public ICommand ImportBarcodeCommand { get; private set; }
        public ICommand ExportBarcodeCommand { get; private set; }
        public ICommand SaveBarcodeCommand { get; private set; }
        public ICommand NewBarcodeViewCommand { get; private set; }
        public ICommand MultiDeleteBarcodeCommand { get; private set; }
        public ICommand AllSelectedBarcodeCommand { get; private set; }
        public ICommand DeleteTappedCommand { get; private set; }
        public ICommand EditTappedCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand SearchBarTextChangedCommand { get; private set; }
        public ICommand BarcodeAddColumnCommand { get; }

        /// <summary>
        /// Starts true and is the CanExecute predicate for most commands; changing it has no effect
        /// on bound controls until ChangeCanExecute is called on the command.
        /// </summary>
        bool _isControlEnable = true;
        public ObservableRangeCollection<object> SelectedBarcodes
        {
            get { return selectedBarcodes; }
            set { SetProperty(ref selectedBarcodes, value); }
        }
        public BarcodeModel SelectedBarcode
        {
            get { return selectedBarcode; }
            set { SetProperty(ref selectedBarcode, value); }
        }
        public ObservableRangeCollection<BarcodeModel> SearchResult
        {
            get { return _searchResult; }
            set { SetProperty(ref _searchResult, value); }
        }
        public bool IsControlEnable
        {
            get { return _isControlEnable; }
            set { SetProperty(ref _isControlEnable, value); }
        }

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        bool _isAddView;
        public bool IsAddView
        {
            get { return _isAddView; }
            set { SetProperty(ref _isAddView, value); }
        }
        string _barcode;
        public string Barcode
        {
            get { return _barcode; }
            set { SetProperty(ref _barcode, value); }
        }
        string _barcodeName;
        public string BarcodeName
        {
            get { return _barcodeName; }
            set { SetProperty(ref _barcodeName, value); }
        }
        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }
        int _selectedID;
        public int SelectedID
        {
            get { return _selectedID; }
            set { SetProperty(ref _selectedID, value); }
        }
        int _addBarcodeHeight;
        public int AddBarcodeHeight
        {
            get { return _addBarcodeHeight; }
            set { SetProperty(ref _addBarcodeHeight, value); }
        }

        public BarcodeMasterViewModel()
        {

            // The singleton's task is awaited on the main thread rather than blocked on, so the
            // constructor itself never waits for the database to open.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                this.database = await BarcodeDatabase.Instance;
            });
            // Predicates are evaluated only when a command's ChangeCanExecute runs, so each
            // guarded method calls it right after toggling IsControlEnable.
            ImportBarcodeCommand = new Command(async () => await ImportBarcode(), () => IsControlEnable);
            ExportBarcodeCommand = new Command(async () => await ExportBarcode(), () => IsControlEnable);
            MultiDeleteBarcodeCommand = new Command(async () => await MultiDeleteBarcode(), () => IsControlEnable);
            // These four commands have no predicate and stay executable while another operation
            // holds IsControlEnable false.
            AllSelectedBarcodeCommand = new Command(() => AllSelectedBarcode());
            DeleteTappedCommand = new Command<BarcodeModel>((obj) => DeleteTapped(obj));
            EditTappedCommand = new Command<BarcodeModel>(async (obj) => await EditTapped(obj), (obj) => IsControlEnable);
            RefreshCommand = new Command(async () => await RefreshAsync());
            NewBarcodeViewCommand = new Command(async () => await NewBarcodeView(), () => IsControlEnable);
            SaveBarcodeCommand = new Command(async () => await SaveBarcode(), () => IsControlEnable);
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>((obj) => SearchBarTextChanged(obj));
            BarcodeAddColumnCommand = new Command(async () => await BarcodeAddColumn(), () => IsControlEnable);
        }
        /// <summary>
        /// PushAsync completes once the page is shown, not when it closes, so the controls are
        /// re-enabled while the column page is still open.
        /// </summary>
        async Task BarcodeAddColumn()
        {
            IsControlEnable = false;
            IsBusy = true;
            (BarcodeAddColumnCommand as Command).ChangeCanExecute();
            await this.Navigation.PushAsync(new BarcodeAddColumnsView());
            IsControlEnable = true;
            IsBusy = false;
            (BarcodeAddColumnCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Runs on every keystroke; Search handles its own errors, so nothing escapes this async
        /// void method.
        /// </summary>
        async void SearchBarTextChanged(TextChangedEventArgs e)
        {
            // A null new value reloads everything from the database instead of filtering the
            // cache; an empty string falls through to the filter, where Contains matches every
            // entry.
            if (e.NewTextValue == null)
            {
                await this.Search();
            }
            else
            {
                SearchResult.Clear();
                // Contains is ordinal and case-sensitive. An entry without a BarcodeName is
                // matched by its barcode only.
                List<BarcodeModel> list = _barcodeMasterList.Where(f => f.Barcode.Contains(e.NewTextValue) || (f.BarcodeName?.Contains(e.NewTextValue) ?? false)).ToList();
                // With no match SearchResult stays empty. Example: text "12" matches barcode
                // "A123" or name "Box12", but not "box 1 2".
                if (list.Count > 0)
                {
                    // Reset raises one change notification for the whole batch instead of one per
                    // added item.
                    SearchResult.AddRange(list, NotifyCollectionChangedAction.Reset);
                }

            }
        }
        async Task SaveBarcode()
        {
            // Both fields are required; an incomplete form returns before the controls are
            // disabled, so nothing needs restoring.
            if (string.IsNullOrEmpty(Barcode) || string.IsNullOrEmpty(BarcodeName))
            {
                return;
            }
            IsControlEnable = false;
            IsBusy = true;
            (SaveBarcodeCommand as Command).ChangeCanExecute();
            // The existing entry is looked up among the displayed results, and its ID, when found,
            // is carried into the save so that row is targeted.
            var bm = SearchResult.FirstOrDefault(i => i.Barcode == Barcode);
            int saveResult = 0;
            if (bm == null)
            {
                // No ID is set, so the database layer decides the key for this new row.
                saveResult = await this.database.SaveUpdateAsync(
                       new BarcodeModel
                       {
                           Barcode = Barcode,
                           BarcodeName = BarcodeName
                       });
            }
            else
            {
                saveResult = await this.database.SaveUpdateAsync(
                       new BarcodeModel
                       {
                           ID = bm.ID,
                           Barcode = Barcode,
                           BarcodeName = BarcodeName
                       });
                // A result of -2 replaces the matching displayed entry in place with a fresh
                // object, which raises a Replace notification so the row redraws.
                if (saveResult == -2)
                {
                    for (int i = 0; i < SearchResult.Count; i++)
                    {
                        if (SearchResult[i].ID == bm.ID)
                        {
                            SearchResult[i] = new BarcodeModel
                            {
                                ID = bm.ID,
                                Barcode = Barcode,
                                BarcodeName = BarcodeName
                            };
                            break;
                        }
                    }
                }
            }
            // Checked after both branches: any positive result is taken as the ID of a new entry
            // and put at the top. Example: result 57 inserts {ID 57, Barcode, BarcodeName} at
            // index 0.
            if (saveResult > 0)
            {
                SearchResult.Insert(0, new BarcodeModel
                {
                    ID = saveResult,
                    Barcode = Barcode,
                    BarcodeName = BarcodeName
                });
            }
            // Only the cache is reloaded here; SearchResult has already been patched above, so the
            // visible list keeps its order.
            _barcodeMasterList = await this.database.GetDataAsync<BarcodeModel>();

            IsControlEnable = true;
            IsBusy = false;
            (SaveBarcodeCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// ShowPopupAsync completes when the popup is dismissed, so the controls stay disabled for
        /// as long as it is open.
        /// </summary>
        async Task NewBarcodeView()
        {
            IsControlEnable = false;
            IsBusy = true;
            (NewBarcodeViewCommand as Command).ChangeCanExecute();

            var page = new BarcodeMasterInput();
            // Both handlers are attached because the input page may report either a new entry or
            // an edited one.
            page.NewClosedEvent += (obj) => NewClosedEvent(obj);
            page.EditClosedEvent += (obj) => EditClosedEvent(obj);
            await Application.Current.MainPage.Navigation.ShowPopupAsync(page);
            // Reloaded after the popup closes so later filtering includes whatever the popup
            // saved.
            _barcodeMasterList = await this.database.GetDataAsync<BarcodeModel>();

            IsControlEnable = true;
            IsBusy = false;
            (NewBarcodeViewCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Prepends the new entry regardless of the current search text, so the newest appears
        /// first.
        /// </summary>
        private void NewClosedEvent(BarcodeModel obj)
        {
            SearchResult.Insert(0, obj);
        }
        async Task RefreshAsync()
        {
            // The flag is cleared after the reload completes, ending the refresh indicator only
            // once data is in.
            IsRefreshing = true;
            // The selection is emptied first because Search refills SearchResult with newly loaded
            // objects, and the old selection would refer to objects no longer displayed.
            SelectedBarcodes.Clear();
            await Search();
            IsRefreshing = false;
        }
        async Task EditTapped(BarcodeModel obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (EditTappedCommand as Command).ChangeCanExecute();

            // The constructor taking the entry opens the popup in edit mode for that entry.
            var page = new BarcodeMasterInput(obj);
            page.EditClosedEvent += EditClosedEvent;
            page.NewClosedEvent += NewClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(page);
            _barcodeMasterList = await this.database.GetDataAsync<BarcodeModel>();

            IsControlEnable = true;
            IsBusy = false;
            (EditTappedCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Replaces the first displayed entry with the same ID; if the edited entry is not
        /// currently shown, nothing changes here and only the cache reload picks it up.
        /// </summary>
        private void EditClosedEvent(BarcodeModel obj)
        {
            for (int i = 0; i < SearchResult.Count; i++)
            {
                if (SearchResult[i].ID == obj.ID)
                {
                    SearchResult[i] = obj;
                    break;
                }
            }
        }
        /// <summary>
        /// Bound without a CanExecute predicate and not guarded by IsControlEnable or IsBusy.
        /// </summary>
        async void DeleteTapped(BarcodeModel obj)
        {
            Console.WriteLine(obj.Barcode);

            // The extension object is used only to hold the localized question text placed in the
            // dialog.
            TranslateExtension te = new TranslateExtension();
            te.Text = Resources.AppResources.DeleteQuestion;

            // The && short-circuits, so a null entry skips the dialog; DisplayAlert returns true
            // only when OK is chosen.
            if (obj != null && (await Application.Current.MainPage.DisplayAlert("Delete", $"{te.Text}\n{obj.Barcode}\n{obj.BarcodeName}", "OK", "CANCEL")))
            {
                // The entry leaves the display and the cache is reloaded only when the database
                // reports at least one deleted row.
                if (await this.database.DeleteAsync<BarcodeModel>(obj.ID) > 0)
                {
                    SearchResult.Remove(obj);
                    _barcodeMasterList = await this.database.GetDataAsync<BarcodeModel>();
                }
            }
        }
        void AllSelectedBarcode()
        {
            Console.WriteLine("test");
        }
        async Task MultiDeleteBarcode()
        {
            // An empty selection returns before the controls are disabled, so no restore is
            // needed.
            if (SelectedBarcodes.Count == 0)
            {
                return;
            }

            IsControlEnable = false;
            IsBusy = true;
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();


            TranslateExtension te = new TranslateExtension();
            te.Text = Resources.AppResources.DeleteQuestion;
            // The message shows the count. Example: three selected entries give the question text
            // followed by "3 barcodes".
            if (await Application.Current.MainPage.DisplayAlert($"Delete ",
                $"{te.Text} {SelectedBarcodes.Count} barcodes",
                "OK",
                 "CANCEL"))
            {
                Console.WriteLine(SelectedBarcodes);
                // Rows are deleted one at a time, each awaited in turn, and their individual
                // results are not checked.
                foreach (BarcodeModel item in SelectedBarcodes)
                {
                    await this.database.DeleteAsync<BarcodeModel>(item.ID);
                }
                // The selection is cleared before the reload so it holds no references to removed
                // entries.
                SelectedBarcodes.Clear();
                await Search();
            }

            // Reached on both OK and CANCEL, so the controls are restored either way.
            IsControlEnable = true;
            IsBusy = false;
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Any failure, including a null database, is logged and shown, and SearchResult may be
        /// left cleared.
        /// </summary>
        public async Task Search()
        {
            try
            {
                _barcodeMasterList = await this.database.GetDataAsync<BarcodeModel>();
                SearchResult.Clear();
                // A null result leaves the list empty instead of throwing.
                if (_barcodeMasterList != null)
                {
                    SearchResult.AddRange(_barcodeMasterList, NotifyCollectionChangedAction.Reset);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
            }
        }
        async Task ExportBarcode()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportBarcodeCommand as Command).ChangeCanExecute();

            // Export and import both need storage permission before touching files.
            var permission = await PermissionMethods.AskForRequiredStoragePermission();
            if (!permission)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                // Opens the app's settings page so the permission can be granted, then restores
                // the controls and leaves.
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ExportBarcodeCommand as Command).ChangeCanExecute();
                return;
            }
            // The whole table is exported, not the filtered SearchResult.
            IList<BarcodeModel> list = await this.database.GetDataAsync<BarcodeModel>();

            // An empty table exports nothing, and no message is shown.
            if (list.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportBarcodeCommand as Command).ChangeCanExecute();
                return;
            }

            // The returned path must be non-empty and must name an existing file before the share
            // sheet is offered.
            var filePath = await ExportToShare.Instance.ToExcel(list);

            if (!string.IsNullOrEmpty(filePath))
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        var request = new ShareFileRequest
                        {
                            Title = "Barcode List",
                            File = new ShareFile(filePath),
                        };

                        await Share.RequestAsync(request);
                    }
                    catch (Exception e)
                    {
                        // The controls are restored before the alert so they work while it shows;
                        // the end of the method restores them again.
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportBarcodeCommand as Command).ChangeCanExecute();
                        await Application.Current.MainPage.DisplayAlert("Err", e.Message, "OK");
                    }
                }
            }


            IsControlEnable = true;
            IsBusy = false;
            (ExportBarcodeCommand as Command).ChangeCanExecute();
        }
        async Task ImportBarcode()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportBarcodeCommand as Command).ChangeCanExecute();

            var permission = await PermissionMethods.AskForRequiredStoragePermission();
            if (!permission)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ImportBarcodeCommand as Command).ChangeCanExecute();
                return;
            }
            // iOS matches by type identifiers and Android by MIME types, covering both the legacy
            // and the OpenXML spreadsheet formats.
            var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
                    { DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } }
                });
            // A null result means the picker was cancelled, and the method goes straight to
            // restoring the controls.
            var pickResult = await FilePicker.PickAsync(new PickOptions { PickerTitle = "Please select a file", FileTypes = customFileType });
            if (pickResult != null)
            {
                try
                {
                    ExcelReaderConfiguration config = new ExcelReaderConfiguration
                    {
                        FallbackEncoding = Encoding.Unicode,
                    };
                    // The reader wraps the picked file's stream and is disposed when the block
                    // ends.
                    using (var reader = ExcelReaderFactory.CreateReader(await pickResult.OpenReadAsync(), config))
                    {
                        var conf = new ExcelDataSetConfiguration()
                        {
                            // Gets or sets a callback to obtain configuration options for a DataTable. 
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true, // Gets or sets a value indicating whether to use a row from the 
                                                     // data as column names.
                            }
                        };
                        // The result of each spreadsheet is in result.Tables
                        var result = reader.AsDataSet(conf);
                        Console.WriteLine(result.Tables[0].Columns.Count);
                        if (result.Tables.Count == 0)
                        {
                            return;
                        }

                        List<BarcodeModel> lstBarcode = new List<BarcodeModel>();

                        // The layout is chosen by column count: 2 holds barcode and name, 5 adds
                        // category, location and comment, and more than 5 adds configured extra
                        // columns. Counts of 1, 3 or 4 end in the "File Error" alert.
                        if (result.Tables[0].Columns.Count == 2)
                        {

                            // UseHeaderRow takes the first row as column names, so only data rows
                            // are iterated here.
                            foreach (DataRow row in result.Tables[0].Rows)
                            {
                                // Rows with an empty first cell are skipped, and within one file
                                // the first row for a barcode wins. Example: "A1 " and "A1" both
                                // trim to "A1", so the second row is dropped.
                                if (!string.IsNullOrEmpty(row[0].ToString()) && !lstBarcode.Exists(x => x.Barcode == row[0].ToString().Trim()))
                                {
                                    // In this layout the name is trimmed too, and the remaining
                                    // text fields are stored empty.
                                    lstBarcode.Add(new BarcodeModel
                                    {
                                        Barcode = row[0].ToString().Trim(),
                                        BarcodeName = row[1].ToString().Trim(),
                                        Category = string.Empty,
                                        Location = string.Empty,
                                        Comment = string.Empty,
                                        AddInfo = string.Empty
                                    });
                                }
                            }
                            // In delete-insert mode the master is emptied before
                            // ImportBarcodeSave runs, so every row there finds no match and is
                            // inserted rather than updated.
                            if (Helpers.Settings.IsBarcodeMasterDeleteInsert)
                            {
                                SearchResult.Clear();
                                var delresult = await this.database.DeleteAllAsync<BarcodeModel>();
                                Console.WriteLine(delresult.ToString());
                            }
                            await ImportBarcodeSave(lstBarcode);
                        }
                        else if (result.Tables[0].Columns.Count == 5)
                        {
                            foreach (DataRow row in result.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(row[0].ToString()) && !lstBarcode.Exists(x => x.Barcode == row[0].ToString().Trim()))
                                {
                                    // Unlike the two-column layout, only the barcode is trimmed
                                    // here; the other cells are stored as read.
                                    lstBarcode.Add(new BarcodeModel
                                    {
                                        Barcode = row[0].ToString().Trim(),
                                        BarcodeName = row[1].ToString(),
                                        Category = row[2].ToString(),
                                        Location = row[3].ToString(),
                                        Comment = row[4].ToString(),
                                        AddInfo = string.Empty
                                    });
                                }
                            }
                            if (Helpers.Settings.IsBarcodeMasterDeleteInsert)
                            {
                                SearchResult.Clear();
                                var delresult = await this.database.DeleteAllAsync<BarcodeModel>();

                                Console.WriteLine(delresult.ToString());
                            }
                            await ImportBarcodeSave(lstBarcode);
                        }
                        else if (result.Tables[0].Columns.Count > 5)
                        {
                            // Gets the configured extra columns; each supplies an ID and the
                            // header text to look for.
                            var addColumn = await this.database.GetBarcodeColumnAsync();
                            foreach (DataRow row in result.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(row[0].ToString()) && !lstBarcode.Exists(x => x.Barcode == row[0].ToString().Trim()))
                                {
                                    // Extra values are keyed by the configured column's ID, not by
                                    // its header text.
                                    Dictionary<int, string> addDat = new Dictionary<int, string>();
                                    // Extra fields are read by their header, the configured
                                    // column name, wherever the sheet puts them.
                                    foreach (var item in addColumn)
                                    {
                                        // Indexing Columns by name returns null for a header the
                                        // sheet lacks; that configured column is left out.
                                        if (!string.IsNullOrEmpty(result.Tables[0].Columns[item.ColumnName]?.ColumnName))
                                        {
                                            // Example: a configured column {ID 3, ColumnName
                                            // "Color"} with "Red" in this row gives {3: "Red"},
                                            // serialized below as {"3":"Red"}.
                                            addDat.Add(item.ID, row[item.ColumnName].ToString());
                                        }
                                    }
                                    // With no matching headers the dictionary is empty and AddInfo
                                    // becomes "{}".
                                    string addsave = JsonConvert.SerializeObject(addDat);
                                    lstBarcode.Add(new BarcodeModel
                                    {
                                        Barcode = row[0].ToString().Trim(),
                                        BarcodeName = row[1].ToString(),
                                        Category = row[2].ToString(),
                                        Location = row[3].ToString(),
                                        Comment = row[4].ToString(),
                                        AddInfo = addsave
                                    });
                                }
                            }
                            if (Helpers.Settings.IsBarcodeMasterDeleteInsert)
                            {
                                SearchResult.Clear();
                                var delresult = await this.database.DeleteAllAsync<BarcodeModel>();
                                Console.WriteLine(delresult.ToString());
                            }
                            await ImportBarcodeSave(lstBarcode);
                        }
                        else
                        {
                            // Reached for sheets with fewer than five columns other than exactly
                            // two.
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }

                    }
                }
                catch (Exception e)
                {
                    // Errors from reading or parsing land here; errors while writing rows are
                    // caught inside ImportBarcodeSave instead.
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportBarcodeCommand as Command).ChangeCanExecute();
                    Console.WriteLine(e.Message);
                    await Application.Current.MainPage.DisplayAlert("Error", e.Message, "OK");
                }
            }
            IsControlEnable = true;
            IsBusy = false;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Inserts or updates each parsed row by barcode, counting only operations the database
        /// reports as affecting at least one row.
        /// </summary>
        async Task ImportBarcodeSave(List<BarcodeModel> lstBarcode)
        {
            int update = 0, insert = 0;
            try
            {
                foreach (BarcodeModel item in lstBarcode)
                {
                    // Existing entries are matched against the database, so a barcode hidden by
                    // an active search filter is updated too.
                    var bm = await this.database.GetBarcodeAsync(item.Barcode);
                    if (bm == null)
                    {
                        // A barcode not yet stored is inserted with every field taken from the
                        // file.
                        if (await this.database.InsertAsync(new BarcodeModel()
                        {
                            Barcode = item.Barcode,
                            BarcodeName = item.BarcodeName,
                            Category = item.Category,
                            Location = item.Location,
                            Comment = item.Comment,
                            AddInfo = item.AddInfo
                        }) > 0)
                        {
                            Console.WriteLine($"Insert {item.Barcode}, {item.BarcodeName}");
                            insert++;
                        }
                    }
                    else
                    {
                        // The stored ID and barcode are kept while all other fields, AddInfo
                        // included, are overwritten by the file's values.
                        if (await this.database.UpdateAsync(new BarcodeModel()
                        {
                            ID = bm.ID,
                            Barcode = bm.Barcode,
                            BarcodeName = item.BarcodeName,
                            Category = item.Category,
                            Location = item.Location,
                            Comment = item.Comment,
                            AddInfo = item.AddInfo
                        }) > 0)
                        {
                            Console.WriteLine($"Update {item.Barcode}, {item.BarcodeName}");
                            update++;
                        }
                    }
                }
                // Search runs only after the loop finishes. After an exception part-way through,
                // the list is reloaded with the rows written so far and the error is shown.
                await Search();
                Console.WriteLine("ok");
                // Shows the totals. Example: four new and two existing barcodes give "Insert Count
                // : 4" and "Update Count : 2".
                await Application.Current.MainPage.DisplayAlert("Import Barcodes", $"Insert Count : {insert}\nUpdate Count : {update}", "OK");
            }
            catch (Exception ex)
            {
                await Search();
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }

        }

    }
}
