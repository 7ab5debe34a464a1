/*
 * Drives a scan page for one header's line items. An observable list of ProductListItem rows is
 * loaded from the barcode database, and it grows or updates as barcodes arrive through the
 * detection command or the manual entry popup; each change is written back to the database.
 * Spreadsheet import and export, sending the header and items as JSON over a socket, deleting
 * checked rows, editing and sorting all run as commands. Long commands pause camera scanning and
 * clear the shared IsControlEnable flag until they finish. SelectedHeader, Navigation,
 * _collectionView and _cameraPreview are read here but assigned elsewhere, so they must be set
 * before commands run.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Converts;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;
using BarcodeScanner.Views;
using ExcelDataReader;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// The base class provides SetProperty, IsBusy, IsControlEnable and the two-argument
    /// DisplayAlert used below. IsControlEnable is the CanExecute test shared by most commands, so
    /// clearing it blocks all of them once each is re-queried.
    /// </summary>
    public class BarcodeLineItemViewModel2 : ViewModelBase
    {
        public INavigation Navigation;
        /// <summary>
        /// Filled by a main-thread callback that the constructor queues, not during construction
        /// itself, so it stays null until BarcodeDatabase.Instance has completed.
        /// </summary>
        private BarcodeDatabase database;
        private ProductListItem _selectedItem;
        private string _newProduct;
        private string _scannerStatus;
        /// <summary>
        /// Public list view assigned from outside; it is used to scroll to new or matched rows and
        /// is passed to the edit popup.
        /// </summary>
        public CollectionView _collectionView;
        /// <summary>
        /// Public camera view assigned from outside. Commands that show a popup or alert call
        /// CameraScanningChanged(false) first and CameraScanningChanged(true) when done, which
        /// pauses scanning while the dialog is open.
        /// </summary>
        public CameraPreview _cameraPreview;
        /// <summary>
        /// Height of the camera row: Settings.ScanViewHeight normally, and 0 when a Disconnected
        /// status asks to hide the camera view.
        /// </summary>
        private int _mainGridRowHeightForCamera;
        private bool _isAbleCamera;
        private int _barcodeScanButtonHeight;
        private BarcodeHeaderModel _selectedHeader;
        private string _pageTitle;
        /// <summary>
        /// Rows shown in the list, exposed read-only as SearchResult. The constructor replaces this
        /// initial instance with a new one, and only that one is registered for collection
        /// synchronization.
        /// </summary>
        ObservableRangeCollection<ProductListItem> _searchResult = new ObservableRangeCollection<ProductListItem>();
        public string _scanButtonName;
        /// <summary>
        /// Sum of OrderQty over all rows, recomputed after inserts, saved quantity changes,
        /// deletions and reloads.
        /// </summary>
        public double _scanCount4EA;
        /// <summary>
        /// Last order picked in the sort popup, handed to the next popup. Rows added or reloaded
        /// later are not placed by it.
        /// </summary>
        SortingType _sortingType;
        public System.Windows.Input.ICommand ScannerResultReceivedCommand { get; }
        public System.Windows.Input.ICommand NewProductCompletedCommand { get; private set; }
        public System.Windows.Input.ICommand BarcodeDetectedCommand { get; }
        public System.Windows.Input.ICommand ScannerStatusChangedCommand { get; }
        public System.Windows.Input.ICommand OrderQtyEntryFocusedCommand { get; }
        public System.Windows.Input.ICommand OrderQtyTextChangedCommand { get; }
        public System.Windows.Input.ICommand ImportToExcelCommand { get; }
        public System.Windows.Input.ICommand ExportToExcelCommand { get; }
        public System.Windows.Input.ICommand ScannerSettingCommand { get; }
        public System.Windows.Input.ICommand LineItemEditCommand { get; }
        public System.Windows.Input.ICommand LineItemDeleteCommand { get; }
        public System.Windows.Input.ICommand OrderQtyEntryTextChangedCommand { get; }
        public System.Windows.Input.ICommand SendToPCCommand { get; }
        public System.Windows.Input.ICommand BarcodeManualInputCommand { get; }
        public System.Windows.Input.ICommand ScanListSortCommand { get; }

        CancellationTokenSource cts;

        /// <summary>
        /// Commands, heights and the scan button label are set synchronously; only the database
        /// field is filled later.
        /// </summary>
        public BarcodeLineItemViewModel2()
        {
            // A constructor cannot await, so the database singleton is awaited in a callback
            // queued to the main thread.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });

            // Inspection headers later rewrite this label with the scanned count, as "Scan (3)"
            // when three rows have a scan date.
            ScanButtonName = "Scan";
            _searchResult = new ObservableRangeCollection<ProductListItem>();
            // Xamarin.Forms routes each access it makes to this collection from other threads
            // through ObservableCollectionCallback, which runs that access under a lock on the
            // collection.
            BindingBase.EnableCollectionSynchronization(_searchResult, null, ObservableCollectionCallback);

            // A command whose CanExecute is IsControlEnable reads the flag only when
            // ChangeCanExecute is called, so each method below calls it after changing the flag.
            // The new-product, barcode-detected and status commands have no such test and run even
            // while another command is busy.
            NewProductCompletedCommand = new Command<string>(async (obj) => { await NewProductCompleted(obj); });
            BarcodeDetectedCommand = new Command<string>(async (obj) => { await ScannerResultReceived(obj); });
            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((obj) => { ScannerStatusChanged(obj); });
            ImportToExcelCommand = new Command(async () => await ImportToExcel(), () => IsControlEnable);
            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => IsControlEnable);
            SendToPCCommand = new Command(async () => await SendToPC(), () => IsControlEnable);
            LineItemEditCommand = new Command<int>(async (obj) => await LineItemEdit(obj), (obj) => IsControlEnable);
            LineItemDeleteCommand = new Command(async () => await LineItemDelete(), () => IsControlEnable);
            BarcodeManualInputCommand = new Command(async () => await BarcodeManualInput(), () => IsControlEnable);
            ScanListSortCommand = new Command(async () => await ScanListSort(), () => IsControlEnable);
            OrderQtyEntryTextChangedCommand = new Command<object>(async (obj) => await OrderQtyEntryTextChanged(obj), (obj) => IsControlEnable);

            // Both heights start from saved settings; ScannerStatusChanged may change the camera
            // row later.
            MainGridRowHeightForCamera = Settings.ScanViewHeight;
            BarcodeScanButtonHeight = Settings.BarcodeScanButtonHeight;
            IsAbleCamera = true;
        }

        /// <summary>
        /// Opens the sort popup with scanning paused and this command disabled. The choice comes
        /// back through ScanListSortClosedEvent, which reorders the rows, and the popup is awaited,
        /// so scanning resumes only after it closes.
        /// </summary>
        private async Task ScanListSort()
        {
            _cameraPreview.CameraScanningChanged(false);

            IsControlEnable = false;
            (ScanListSortCommand as Command).ChangeCanExecute();

            // The current order is passed in, and the handler is attached only to this new popup
            // instance.
            var popupSort = new BarcodeLineItemSortPage(_sortingType);
            popupSort.ClosedEvent += ScanListSortClosedEvent;
            await Navigation.ShowPopupAsync(popupSort);

            IsControlEnable = true;
            (ScanListSortCommand as Command).ChangeCanExecute();

            _cameraPreview.CameraScanningChanged(true);
        }

        /// <summary>
        /// Reorders the visible rows by one of the SortingType keys, ascending or descending. The
        /// selection is cleared even when NonSort leaves the order unchanged.
        /// </summary>
        public void ScanListSortClosedEvent(SortingType sortingType)
        {
            SelectedItem = null;
            // The rows are copied first because OrderBy is deferred. It enumerates only when
            // AddRange reads it, which happens after Clear, so it must read this copy rather than
            // the emptied collection.
            List<ProductListItem> oldResult = _searchResult.ToList();
            IEnumerable<ProductListItem> result = new List<ProductListItem>();
            _sortingType = sortingType;

            // Keys are compared as stored. ScanDate is text in yyyy-MM-dd HH:mm:ss.fff form, so
            // text order matches time order, and rows with an empty ScanDate come first in
            // ScannedAsc.
            if (sortingType == SortingType.NonSort)
                result = oldResult;
            else if (sortingType == SortingType.BarcodeAsc)
                result = oldResult.OrderBy(t => t.Barcode);
            else if (sortingType == SortingType.BarcodeDesc)
                result = oldResult.OrderByDescending(t => t.Barcode);
            else if (sortingType == SortingType.BarcodeNameAsc)
                result = oldResult.OrderBy(t => t.BarcodeName);
            else if (sortingType == SortingType.BarcodeNameDesc)
                result = oldResult.OrderByDescending(t => t.BarcodeName);
            else if (sortingType == SortingType.LocationAsc)
                result = oldResult.OrderBy(t => t.Location);
            else if (sortingType == SortingType.LocationDesc)
                result = oldResult.OrderByDescending(t => t.Location);
            else if (sortingType == SortingType.ExpiryDateAsc)
                result = oldResult.OrderBy(t => t.ExpiryDate);
            else if (sortingType == SortingType.ExpiryDateDesc)
                result = oldResult.OrderByDescending(t => t.ExpiryDate);
            else if (sortingType == SortingType.OrderQtyAsc)
                result = oldResult.OrderBy(t => t.OrderQty);
            else if (sortingType == SortingType.OrderQtyDesc)
                result = oldResult.OrderByDescending(t => t.OrderQty);
            else if (sortingType == SortingType.InstructQtyAsc)
                result = oldResult.OrderBy(t => t.InstructQty);
            else if (sortingType == SortingType.InstructQtyDesc)
                result = oldResult.OrderByDescending(t => t.InstructQty);
            else if (sortingType == SortingType.ScannedAsc)
                result = oldResult.OrderBy(t => t.ScanDate);
            else if (sortingType == SortingType.ScannedDesc)
                result = oldResult.OrderByDescending(t => t.ScanDate);
            else
                result = oldResult;

            // NonSort keeps the current order without touching the list. Every other value clears
            // the list and re-adds the rows with a single Reset notification rather than one per
            // row; a value not matched above does this too, with the order unchanged.
            if (sortingType != SortingType.NonSort)
            {
                _searchResult.Clear();
                _searchResult.AddRange(result, NotifyCollectionChangedAction.Reset);
            }
        }

        /// <summary>
        /// The framework calls this for each access it makes to _searchResult. accessMethod is that
        /// read or write, and both kinds run the same way under the lock.
        /// </summary>
        private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            lock (collection) //`lock` can be replaced with any synchronization mechanism that works on all your target platforms
            {
                accessMethod?.Invoke();
            }
        }

        /// <summary>
        /// Set to one color for a Disconnected status and to another for any other status.
        /// </summary>
        Color _scannerStatusColor;

        /// <summary>
        /// Opens the manual entry popup with scanning paused. A barcode typed there comes back
        /// through NewBarcodeInsertCompleted into NewProductCompleted, not ScannerResultReceived,
        /// so it gets no scroll before the insert and no beep or vibration on a repeat.
        /// </summary>
        public async Task BarcodeManualInput()
        {
            _cameraPreview.CameraScanningChanged(false);

            IsControlEnable = false;
            (BarcodeManualInputCommand as Command).ChangeCanExecute();

            var barcodeInput = new BarcodeLineItemManualInputView();
            barcodeInput.NewBarcodeInsertEvent += NewBarcodeInsertCompleted;
            
            await Application.Current.MainPage.Navigation.ShowPopupAsync(barcodeInput);

            IsControlEnable = true;
            (BarcodeManualInputCommand as Command).ChangeCanExecute();

            _cameraPreview.CameraScanningChanged(true);
        }

        /// <summary>
        /// Async void because this is an event handler. Null, empty or blank input is ignored,
        /// and surrounding whitespace is trimmed before the barcode is stored.
        /// </summary>
        public async void NewBarcodeInsertCompleted(string newBarcode)
        {
            if (!string.IsNullOrWhiteSpace(newBarcode))
            {
                await NewProductCompleted(newBarcode.Trim());
            }
        }

        /// <summary>
        /// Sends the selected header and its items through SocketClient and shows the reply; both
        /// are read again from the database rather than from the on-screen rows. Three checks come
        /// first, and each restores the controls and returns: internet access, the stored count
        /// when Settings.IsSubValid is false, and a non-empty Settings.ServerIP.
        /// </summary>
        private async Task SendToPC()
        {
            _cameraPreview.CameraScanningChanged(false);

            // IsBusy and IsControlEnable are shared, so the import, export and send commands are
            // re-queried together here and on every return path.
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();

            // Any access level other than NetworkAccess.Internet, such as local-only or none,
            // stops the send.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension translateExtension = new TranslateExtension();
                translateExtension.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", translateExtension.Text);

                _cameraPreview.CameraScanningChanged(true);

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                return;
            }

            // With Settings.IsSubValid false, sending stops once GetBarcodeScanCountAsync returns
            // more than 50; exactly 50 still passes.
            if (!Settings.IsSubValid)
            {
                int count = await database.GetBarcodeScanCountAsync();
                if (count > 50)
                {
                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.FreeWarning };
                    // The message is the warning, a space, two line breaks, "Count :", a space and
                    // the count, so a count of 51 ends the alert with "Count : 51".
                    string message = string.Format("{0} {1} {2}", translateExtension.Text,"\n\nCount :", count.ToString());
                    await DisplayAlert("No Valid", message);

                    _cameraPreview.CameraScanningChanged(true);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    (SendToPCCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // Only a null or empty ServerIP is rejected here; the alert points to Settings ->
            // Server IP.
            if (string.IsNullOrEmpty(Settings.ServerIP))
            {
                await Application.Current.MainPage.DisplayAlert("ServerIP", string.Format("{0} ", "Settings -> Server IP "), "OK");

                _cameraPreview.CameraScanningChanged(true);

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                return;
            }

            // Both parts are loaded by SelectedHeader.ID, so only saved values are sent, including
            // quantities already written by OrderQtyEntryTextChanged. Each part is serialized to
            // its own JSON string.
            var itemHeader = await database.GetDataAsync<BarcodeHeaderModel>(SelectedHeader.ID);
            string jsonHeader = JsonConvert.SerializeObject(itemHeader);
            var itemLineItem = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
            string jsonLineItem = JsonConvert.SerializeObject(itemLineItem);

            // Push receives the command name, Settings.UDID, the two JSON strings and an end
            // marker in one dictionary, and returns the text shown in the alert below.
            Dictionary<string, string> requestDic = new Dictionary<string, string>
            {
                { "CMD", "PUSH"},
                { "UDID", Settings.UDID },
                { "HEADER", jsonHeader },
                { "ITEM", jsonLineItem },
                { "EOF", "<EOF>" },
            };

            // Push runs on a worker task, which is awaited, so the calling thread is not blocked
            // until the reply arrives. The reply text is shown as the alert body.
            var task = Task.Factory.StartNew(() => SocketClient.Instance.Push(requestDic));
            await Application.Current.MainPage.DisplayAlert("Send", await task, "OK");

            _cameraPreview.CameraScanningChanged(true);

            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Saves a list row to the database when the row carries an UPDATE flag. It is reached
        /// through the quantity entry command and is called directly by both duplicate-barcode
        /// paths. An argument that is not a ProductListItem changes nothing apart from toggling the
        /// controls.
        /// </summary>
        private async Task OrderQtyEntryTextChanged(object obj)
        {
            IsControlEnable = false;
            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();

            if (obj is TextChangedEventArgs)
            {
                Console.WriteLine("a");
            }

            if (obj is ProductListItem)
            {
                var item = obj as ProductListItem;
                if (item != null)
                {
                    // Only items flagged "UPDATE" by a quantity edit, a button or a duplicate scan
                    // are written. The flags are cleared first, so a repeat call does not save the
                    // same item again. A change made during the write, which the disabled command
                    // does not pass on, flags the item again and is written by the next pass.
                    while (item.QtyStatus == "UPDATE" ||
                        item.ButtonStatus == "UPDATE" ||
                        item.ScanStatus == "UPDATE")
                    {
                        item.QtyStatus = string.Empty;
                        item.ButtonStatus = string.Empty;
                        item.ScanStatus = string.Empty;

                        // The quantity is turned into text and back through StringToDouble, so the
                        // saved value is whatever that converter yields from the row's current
                        // OrderQty.
                        double orderQty = 0;
                        orderQty = StringToDouble.Instance.ConvertToDouble(item.OrderQty.ToString());

                        // A new model is filled from every field of the row, keeping its existing
                        // ID, and ModifyDate gets the current time in the same text format used
                        // for scan dates.
                        BarcodeItemsModel barcodeItemsModel = new BarcodeItemsModel
                        {
                            ID = item.ID,
                            HeaderID = item.HeaderID,
                            Barcode = item.Barcode,
                            BarcodeName = item.BarcodeName,
                            OrderQty = orderQty,
                            InstructQty = item.InstructQty,
                            ScanDate = item.ScanDate,
                            Location = item.Location,
                            ExpiryDate = item.ExpiryDate,
                            Comment = item.Comment,
                            ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            AddInfo = item.AddInfo,
                        };

                        await database.UpdateAsync(barcodeItemsModel);
                        // Recomputed inside the loop, so the total includes the quantity just
                        // saved.
                        ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                    }
                }

            }

            IsControlEnable = true;
            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Deletes every checked row after a confirmation that states how many, as "3, " followed
        /// by the question when three rows are checked. Afterwards the selection, header count,
        /// title and quantity total are refreshed, whether rows were deleted, nothing was deleted
        /// or the user cancelled.
        /// </summary>
        private async Task LineItemDelete()
        {
            _cameraPreview.CameraScanningChanged(false);

            IsControlEnable = false;
            IsBusy = true;
            (LineItemDeleteCommand as Command).ChangeCanExecute();

            var result = SearchResult.Where(i => i.IsChecked).ToList();
            if (result != null && result.Count() > 0)
            {
                TranslateExtension deleteQuestion = new TranslateExtension();
                deleteQuestion.Text = AppResources.DeleteQuestion;

                bool answer = await Application.Current.MainPage.DisplayAlert("Delete", string.Format("{0}, {1}", result.Count(), deleteQuestion.Text), "OK", "CANCEL");
                if (answer)
                {
                    // Rows leave the list only when DeleteLineItems reports more than zero
                    // deletions; a zero result keeps them shown and still checked. RemoveRange
                    // raises one Reset for the whole set.
                    if (database.DeleteLineItems(result) > 0)
                    {
                        SearchResult.RemoveRange(result, NotifyCollectionChangedAction.Reset);
                    }
                }
            }

            SelectedItem = null;
            // ItemCount follows the remaining rows and is set before PageTitle reads DisplayName.
            SelectedHeader.ItemCount = SearchResult.Count;
            PageTitle = SelectedHeader.DisplayName;
            ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();

            IsControlEnable = true;
            IsBusy = false;
            (LineItemDeleteCommand as Command).ChangeCanExecute();

            _cameraPreview.CameraScanningChanged(true);
        }

        /// <summary>
        /// Opens the edit popup for the row whose ID equals obj, with scanning paused. The popup
        /// receives the shared row collection and list view themselves, not copies, along with the
        /// row's header and item IDs.
        /// </summary>
        private async Task LineItemEdit(int obj)
        {
            _cameraPreview.CameraScanningChanged(false);

            IsControlEnable = false;
            (LineItemEditCommand as Command).ChangeCanExecute();

            Console.WriteLine("Edit : " + obj.ToString());
            // The ID must belong to a listed row: FirstOrDefault yields null otherwise, and
            // item.HeaderID is read on the following lines.
            ProductListItem item = _searchResult.FirstOrDefault(i => i.ID == obj);
            SelectedItem = item;
            EditItemPage page = new EditItemPage(_searchResult, item.HeaderID, item.ID, _collectionView);
            page.EditItemClosedEvent += EditItemClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(page);

            IsControlEnable = true;
            (LineItemEditCommand as Command).ChangeCanExecute();

            _cameraPreview.CameraScanningChanged(true);
        }

        public void EditItemClosedEvent()
        {
        }

        /// <summary>
        /// Exports the visible rows, in their current order, through ExportToShare.ToExcel with the
        /// header title, then shares the returned file path. On Android the path and the
        /// spreadsheet MIME type go to the IShareFilePermission service; on other platforms they go
        /// through the Xamarin.Essentials share sheet. Internet access, the stored count limit,
        /// storage permission and a non-empty list are checked first, and each failure restores the
        /// controls and returns.
        /// </summary>
        private async Task ExportToExcel()
        {
            _cameraPreview.CameraScanningChanged(false);

            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension translateExtension = new TranslateExtension();
                translateExtension.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", translateExtension.Text);

                _cameraPreview.CameraScanningChanged(true);

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            if (!Settings.IsSubValid)
            {
                int count = await database.GetBarcodeScanCountAsync();
                if (count > 50)
                {
                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.FreeWarning };
                    string message = string.Format("{0} {1} {2}", translateExtension.Text, "\n\nCount :", count.ToString());
                    await DisplayAlert("No Valid", message);

                    _cameraPreview.CameraScanningChanged(true);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // When storage permission is refused, the app settings are opened through
            // IPermissionSettingsService and the export stops.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                _cameraPreview.CameraScanningChanged(true);

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // An empty list ends the export without any message.
            if (_searchResult.Count == 0)
            {
                _cameraPreview.CameraScanningChanged(true);

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // A null or empty path, or a path to a file that does not exist, ends the export
            // without sharing and without a message.
            string ret = await ExportToShare.Instance.ToExcel(_searchResult, SelectedHeader.Title);
            if (!string.IsNullOrEmpty(ret))
            {
                if (File.Exists(ret))
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        try
                        {
                            DependencyService.Get<IShareFilePermission>().GrantPermission(ret, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                        }
                        catch (Exception ep)
                        {
                            Console.WriteLine(ep.Message);

                            // After a failure the controls are restored and the error is shown;
                            // the common ending below then runs as well.
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            await Application.Current.MainPage.DisplayAlert("Err", ep.Message, "OK");

                            _cameraPreview.CameraScanningChanged(true);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The share request is awaited, so the controls stay disabled until
                            // the share call returns.
                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = SelectedHeader.Title,
                                File = new ShareFile(ret)
                            });
                        }
                        catch (Exception e)
                        {
                            _cameraPreview.CameraScanningChanged(true);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();

                            await Application.Current.MainPage.DisplayAlert("Err", e.Message, "OK");
                        }
                    }
                }
            }

            _cameraPreview.CameraScanningChanged(true);

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Reads the first sheet of a picked workbook, taking its first row as headers. Each row
        /// whose first cell is filled becomes an item of the selected header, and all items are
        /// saved in one batch. The column count picks the layout: 3 to 6 columns give barcode, name
        /// and quantity; exactly 9 add instructed quantity, location, expiry date and comment; more
        /// than 9 also map user-defined columns. A sheet with 7 or 8 columns, or fewer than 3,
        /// gives a file error.
        /// </summary>
        private async Task ImportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();

            _cameraPreview.CameraScanningChanged(false);

            // Import needs Settings.IsSubValid outright; unlike export and send, there is no count
            // allowance.
            if (!Settings.IsSubValid)
            {
                TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.FreeWarning2 };
                await DisplayAlert("No Valid", translateExtension.Text);

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview.CameraScanningChanged(true);
                return;
            }

            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview.CameraScanningChanged(true);
                return;
            }

            // iOS takes uniform type identifiers and Android takes MIME types; both lists cover
            // the legacy and OpenXML workbook formats.
            var fileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
                { DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } }
            });

            var options = new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = fileTypes
            };

            // A cancelled picker returns null, which skips straight to restoring the controls.
            var result = await FilePicker.PickAsync(options);
            if (result != null)
            {
                try
                {
                    // The fallback encoding is used when the file does not state its own encoding,
                    // which matters for legacy formats.
                    var config = new ExcelReaderConfiguration
                    {
                        FallbackEncoding = System.Text.Encoding.Unicode,
                    };

                    // Both the stream and the reader are disposed when the block ends, including
                    // on the early return and on an exception.
                    using (var stream = await result.OpenReadAsync())
                    using (var reader = ExcelReaderFactory.CreateReader(stream, config))
                    {
                        // UseHeaderRow takes the column names from the first row and leaves that
                        // row out of Rows. This is what lets the layout with more than 9 columns
                        // find user columns by name.
                        var conf = new ExcelDataSetConfiguration
                        {
                            ConfigureDataTable = _ => new ExcelDataTableConfiguration
                            {
                                UseHeaderRow = true,
                            }
                        };

                        var ret = reader.AsDataSet(conf);
                        // A workbook with no sheets returns without a message.
                        if (ret.Tables.Count == 0)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            _cameraPreview.CameraScanningChanged(true);
                            return;
                        }

                        List<BarcodeItemsModel> listBarcode = new List<BarcodeItemsModel>();
                        // Cells are read by position: 0 is the barcode, 1 the name and 2 the
                        // quantity. Any other columns in this range are ignored.
                        if (ret.Tables[0].Columns.Count >= 3 && ret.Tables[0].Columns.Count <= 6)
                        {
                            double qty = 0;
                            double instructQty = 0.0;

                            foreach (System.Data.DataRow row in ret.Tables[0].Rows)
                            {
                                // Blank cells come back as DBNull, whose text is empty, so rows
                                // without a barcode are skipped. The barcode is trimmed, but the
                                // name is kept as written.
                                if (!string.IsNullOrEmpty(row[0].ToString()))
                                {
                                    // Instructed quantity is reset for each row and is always 0 in
                                    // this layout; scan date, location, expiry date and comment
                                    // stay empty.
                                    qty = StringToDouble.Instance.ConvertToDouble(row[2].ToString());
                                    instructQty = 0.0;

                                    listBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = row[0].ToString()?.Trim(),
                                        BarcodeName = row[1].ToString(),
                                        OrderQty = qty,
                                        ScanDate = string.Empty,
                                        Location = string.Empty,
                                        ExpiryDate = string.Empty,
                                        Comment = string.Empty,
                                        InstructQty = instructQty,
                                        ModifyDate = string.Empty,
                                    });
                                }
                            }

                            await ImportToExcelSave(listBarcode);
                        }
                        else if (ret.Tables[0].Columns.Count == 9)
                        {
                            // This layout reads columns 0 to 6 by position: barcode, name,
                            // quantity, instructed quantity, location, expiry date and comment.
                            // Columns 7 and 8 are not read.
                            double qty = 0;
                            double instructQty = 0;

                            foreach (System.Data.DataRow row in ret.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(row[0].ToString()))
                                {
                                    qty = StringToDouble.Instance.ConvertToDouble(row[2].ToString());
                                    instructQty = StringToDouble.Instance.ConvertToDouble(row[3].ToString());

                                    // An expiry cell that Convert.ToDateTime cannot parse under
                                    // the current culture becomes empty instead of failing the
                                    // import. A parsed cell keeps only its date, written as
                                    // yyyy-MM-dd.
                                    string expirydate = string.Empty;
                                    if (!string.IsNullOrEmpty(row[5].ToString()))
                                    {
                                        try { expirydate = Convert.ToDateTime(row[5].ToString()).ToString("yyyy-MM-dd"); }
                                        catch (Exception) { expirydate = string.Empty; }
                                    }

                                    listBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = row[0].ToString()?.Trim(),
                                        BarcodeName = row[1].ToString(),
                                        OrderQty = qty,
                                        ScanDate = string.Empty,
                                        Location = row[4].ToString(),
                                        ExpiryDate = expirydate,
                                        Comment = row[6].ToString(),
                                        InstructQty = instructQty,
                                        ModifyDate = string.Empty,
                                    });
                                }
                            }

                            await ImportToExcelSave(listBarcode);
                        }
                        else if(ret.Tables[0].Columns.Count > 9)
                        {
                            // The user-defined column definitions are matched to the extra columns
                            // by their header names.
                            List<BarcodeAddColumnModel> list = await database.GetBarcodeColumnAsync();

                            // The first seven columns are read as in the 9-column layout, and the
                            // definitions loaded above add the named extra columns.
                            double qty = 0;
                            double instructQty = 0;
                            foreach (System.Data.DataRow row in ret.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(row[0].ToString()))
                                {
                                    qty = StringToDouble.Instance.ConvertToDouble(row[2].ToString());
                                    instructQty = StringToDouble.Instance.ConvertToDouble(row[3].ToString());

                                    string expirydate = string.Empty;
                                    if (!string.IsNullOrEmpty(row[5].ToString()))
                                    {
                                        try { expirydate = Convert.ToDateTime(row[5].ToString()).ToString("yyyy-MM-dd"); }
                                        catch (Exception) { expirydate = string.Empty; }
                                    }

                                    // Built for each row, keyed by definition ID and holding the
                                    // cell text. Json.NET writes integer keys as strings, so ID 2
                                    // with the text Red becomes {"2":"Red"}.
                                    Dictionary<int, string> addDic = new Dictionary<int, string>();

                                    // A definition whose name is not a column of the sheet is
                                    // skipped.
                                    foreach (BarcodeAddColumnModel addColumn in list)
                                    {
                                        // The collection's name indexer gives null for an unknown
                                        // name, and ?. then yields a null ColumnName, which fails
                                        // this test.
                                        if (!string.IsNullOrEmpty(ret.Tables[0].Columns[addColumn.ColumnName]?.ColumnName))
                                        {
                                            addDic.Add(addColumn.ID, row[addColumn.ColumnName].ToString());
                                        }
                                    }

                                    // A row that matches no definitions still stores {} rather
                                    // than an empty string.
                                    string strAdd = JsonConvert.SerializeObject(addDic);

                                    listBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = row[0].ToString()?.Trim(),
                                        BarcodeName = row[1].ToString(),
                                        OrderQty = qty,
                                        ScanDate = string.Empty,
                                        Location = row[4].ToString(),
                                        ExpiryDate = expirydate,
                                        Comment = row[6].ToString(),
                                        InstructQty = instructQty,
                                        ModifyDate = string.Empty,
                                        AddInfo = strAdd,
                                    });
                                }
                            }

                            await ImportToExcelSave(listBarcode);
                        }
                        else
                        {
                            // Sheets with 7 or 8 columns, or fewer than 3, end up here, and
                            // nothing is saved.
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any read or parse error, such as a file that is not a workbook, is shown
                    // with its message. An error raised while reading rows stops before
                    // ImportToExcelSave, so none of the file is saved.
                    await Application.Current.MainPage.DisplayAlert("Excel", e.Message, "OK");

                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    _cameraPreview.CameraScanningChanged(true);
                }
            }

            _cameraPreview.CameraScanningChanged(true);

            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Reloads the rows of SelectedHeader from the database and refreshes the header count,
        /// title, inspection counts and quantity total. The work is queued with
        /// BeginInvokeOnMainThread, so this method returns before the reload happens.
        /// ImportToExcelSave also calls it to show newly imported rows.
        /// </summary>
        public void OnAppearing()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Rows arrive in database order; an earlier sort choice is kept in _sortingType
                // but not reapplied.
                var result = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
                SelectedHeader.ItemCount = result.Count;
                PageTitle = SelectedHeader.DisplayName;

                _searchResult.Clear();

                List<ProductListItem> lsProductListItem = new List<ProductListItem>();
                foreach (BarcodeItemsModel model in result)
                {
                    // Each stored model becomes a list row, and a missing AddInfo becomes an empty
                    // string.
                    lsProductListItem.Add(new ProductListItem
                    {
                        ID = model.ID,
                        HeaderID = model.HeaderID,
                        Barcode = model.Barcode,
                        BarcodeName = model.BarcodeName,
                        OrderQty = model.OrderQty,
                        Location = model.Location,
                        ExpiryDate = model.ExpiryDate,
                        Comment = model.Comment,
                        InstructQty = model.InstructQty,
                        ScanDate = model.ScanDate,
                        ModifyDate = model.ModifyDate,
                        AddInfo = string.IsNullOrEmpty(model.AddInfo) ? "": model.AddInfo,
                    });
                }

                _searchResult.AddRange(lsProductListItem, NotifyCollectionChangedAction.Reset);

                // For inspection headers the title becomes "(rows/scanned) title", where scanned
                // counts rows whose ScanDate is not the empty string. For example, 10 rows with 4
                // scanned under the title Shelf A give "(10/4) Shelf A" and a button label of
                // "Scan (4)".
                if (SelectedHeader.IsInspection == "Y")
                {
                    ScanButtonName = string.Format("{0} ({1})", "Scan", SearchResult.Where(i => i.ScanDate != "").Count());
                    PageTitle = string.Format("({0}/{1}) {2}", SelectedHeader.ItemCount.ToString(), SearchResult.Where(i => i.ScanDate != "").Count(), SelectedHeader.Title);
                }

                ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
            });
        }

        /// <summary>
        /// Only the exact text "Disconnected" counts as disconnected. That status shows the
        /// not-scannable text and hides the camera row only when IsCameraViewHide is set. Any other
        /// status shows the scannable text and restores the row to Settings.ScanViewHeight.
        /// </summary>
        private void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            if (scannerStatusModel.Status == "Disconnected")
            {
                ScannerStatusColor = Color.FromHex("#ff4444");
                ScannerStatus = AppResources.NotScannAble;
                if (scannerStatusModel.IsCameraViewHide)
                {
                    MainGridRowHeightForCamera = 0;
                    IsAbleCamera = false;
                }
            }
            else
            {
                ScannerStatusColor = Color.FromHex("#669900");
                ScannerStatus = AppResources.ScannAble;

                MainGridRowHeightForCamera = Settings.ScanViewHeight;
                IsAbleCamera = true;
            }
        }

        /// <summary>
        /// Handles a barcode entered by hand. Inspection headers refuse a barcode that is not
        /// already listed. With Settings.IsScanDuplicate, every entry adds a row. Otherwise a row
        /// with the same barcode is reused, selected and scrolled to the center, and only a new
        /// barcode adds a row.
        /// </summary>
        private async Task NewProductCompleted(string newBarcode)
        {
            if (SelectedHeader.IsInspection == "Y")
            {
                // Inspection compares the text as given; NewBarcodeInsertCompleted has already
                // trimmed it.
                if (SearchResult.FirstOrDefault(i => i.Barcode == newBarcode) == null)
                {
                    _cameraPreview.CameraScanningChanged(false);

                    TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.InspectWarning };
                    await DisplayAlert(newBarcode, translateExtension.Text);

                    _cameraPreview.CameraScanningChanged(true);
                    return;
                }
            }

            if (Settings.IsScanDuplicate)
            {
                await NewItemInsert(newBarcode);
            }
            else
            {
                ProductListItem pl = SearchResult.FirstOrDefault(i => i.Barcode == newBarcode.Trim());
                if (pl == null)
                {
                    await NewItemInsert(newBarcode);
                }
                else
                {
                    if (Settings.IsScanDuplicateCount)
                    {
                        // Setting ScanStatus to UPDATE is what makes the next call save the row: a
                        // row at quantity 2 becomes 3 and is written with fresh scan and modify
                        // times. Without IsScanDuplicateCount no flag is set, and that call saves
                        // nothing.
                        pl.ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        pl.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        pl.ScanStatus = "UPDATE";
                        pl.OrderQty += 1;
                    }

                    await OrderQtyEntryTextChanged(pl);
                    _collectionView.ScrollTo(pl, -1, position: ScrollToPosition.Center, animate: false);
                    SelectedItem = pl;
                }

                // The bound entry text is cleared on this branch only.
                NewProduct = string.Empty;
            }

            // The button count is refreshed after every accepted entry, including repeats.
            if (SelectedHeader.IsInspection == "Y")
            {
                ScanButtonName = string.Format("{0} ({1})", "Scan", SearchResult.Where(i => i.ScanDate != "").Count());
            }
        }

        /// <summary>
        /// Inserts the imported rows in one call and reloads the list only when the call reports
        /// more than zero rows.
        /// </summary>
        private async Task ImportToExcelSave(List<BarcodeItemsModel> listBarcode)
        {
            int ret = await database.InsertAllAsync(listBarcode);
            if (ret > 0)
                OnAppearing();
        }

        /// <summary>
        /// Handles a barcode from the detection command, using the same inspection, duplicate and
        /// counting rules as NewProductCompleted. It differs in three ways: it scrolls to the
        /// insertion end before inserting, it can signal a repeat with a beep and a delayed
        /// vibration, and it refreshes the inspection title as well as the button. Exceptions go to
        /// Crashes.TrackError instead of leaving the command's async lambda.
        /// </summary>
        private async Task ScannerResultReceived(string scanResult)
        {
            try
            {
                // Null or empty text is ignored; any other text is compared and stored untrimmed.
                if (!string.IsNullOrEmpty(scanResult))
                {
                    if (SelectedHeader.IsInspection == "Y")
                    {
                        if (SearchResult.FirstOrDefault(i => i.Barcode == scanResult) == null)
                        {
                            _cameraPreview.CameraScanningChanged(false);

                            TranslateExtension translateExtension = new TranslateExtension { Text = AppResources.InspectWarning };
                            await DisplayAlert(scanResult, translateExtension.Text);

                            _cameraPreview.CameraScanningChanged(true);
                            return;
                        }
                    }

                    if (Settings.IsScanDuplicate)
                    {
                        // The list is scrolled to the end where the new row will appear, Top or
                        // Bottom. Any other value neither scrolls here nor shows the new row in
                        // NewItemInsert.
                        switch (Settings.NewBarcodePosition)
                        {
                            case (int)NewBarcodePosition.Top:
                                _collectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
                                break;

                            case (int)NewBarcodePosition.Bottom:
                                _collectionView.ScrollTo(_searchResult.Count - 1, position: ScrollToPosition.Start, animate: false);
                                break;
                        }

                        await NewItemInsert(scanResult);
                    }
                    else
                    {
                        ProductListItem pl = _searchResult.FirstOrDefault(i => i.Barcode == scanResult);
                        if (pl == null)
                        {
                            switch (Settings.NewBarcodePosition)
                            {
                                case (int)NewBarcodePosition.Top:
                                    _collectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
                                    break;

                                case (int)NewBarcodePosition.Bottom:
                                    _collectionView.ScrollTo(_searchResult.Count - 1, position: ScrollToPosition.Start, animate: false);
                                    break;
                            }

                            await NewItemInsert(scanResult);
                        }
                        else
                        {
                            if (Settings.IsScanDuplicateCount)
                            {
                                pl.ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                pl.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                pl.ScanStatus = "UPDATE";
                                pl.OrderQty += 1;
                            }

                            await OrderQtyEntryTextChanged(pl);

                            _collectionView.ScrollTo(pl, -1, position: ScrollToPosition.Center, animate: false);
                            SelectedItem = pl;

                            // The beep and vibration settings are independent, so either, both or
                            // neither may run for a repeated barcode.
                            if (Settings.IsDoubleScanBeep)
                            {
                                DependencyService.Get<ICautionBeep>().Play();
                            }

                            if (Settings.IsDoubleScanVibrate)
                            {
                                try
                                {
                                    // The vibration starts 500 ms after the beep is triggered, and
                                    // this handler waits out that delay.
                                    await Task.Delay(500);
                                    Vibration.Vibrate();
                                }
                                catch (FeatureNotSupportedException)
                                {
                                    // Feature not supported on device
                                }
                                catch (Exception)
                                {
                                    // Other error has occurred.
                                }
                            }
                        }
                    }

                    // The counts are recomputed from the list after each accepted scan, so they
                    // include the row just added or the scan date just set.
                    if (SelectedHeader.IsInspection == "Y")
                    {
                        ScanButtonName = string.Format("{0} ({1})", "Scan", SearchResult.Where(i => i.ScanDate != "").Count());
                        PageTitle = string.Format("({0}/{1}) {2}", SelectedHeader.ItemCount.ToString(), SearchResult.Where(i => i.ScanDate != "").Count(), SelectedHeader.Title);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Adds one row with quantity 1, instructed quantity 0 and the current time as scan and
        /// modify date, copying name, location and extra info from the barcode master when the
        /// barcode is found there. Returns the value from InsertAsync, or -1 when the barcode is
        /// refused or an error is caught. The list, selection, header count and title change only
        /// on a positive result. The quantity total is recomputed on every path except the refusal.
        /// </summary>
        private async Task<int> NewItemInsert(string scanResult)
        {
            int result = -1;
            try
            {
                string barcodeName = string.Empty;
                string location = string.Empty;
                string addInfo = string.Empty;
                var barcodeModel = await database.GetBarcodeAsync(scanResult);
                // With Settings.IsOnlyScanBarcodeMaster, a barcode missing from the master is
                // refused with a caution beep and nothing is saved. Without that setting, the row
                // is saved with an empty name, location and extra info.
                if (barcodeModel == null)
                {
                    if (Settings.IsOnlyScanBarcodeMaster)
                    {
                        // beep
                        DependencyService.Get<ICautionBeep>().Play();
                        return -1;
                    }
                }
                else
                {
                    barcodeName = barcodeModel.BarcodeName;
                    location = barcodeModel.Location;
                    addInfo = barcodeModel.AddInfo;
                }

                BarcodeItemsModel barcodeItemsModel = new BarcodeItemsModel
                {
                    HeaderID = SelectedHeader.ID,
                    Barcode = scanResult,
                    BarcodeName = barcodeName,
                    OrderQty = 1,
                    InstructQty = 0,
                    ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    Location = location,
                    ExpiryDate = string.Empty,
                    Comment = string.Empty,
                    ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    AddInfo = addInfo,
                };

                // A positive result becomes the list row's ID, which later saves and edits use to
                // find the record.
                result = await database.InsertAsync(barcodeItemsModel);
                if (result > 0)
                {
                    ProductListItem pl = new ProductListItem
                    {
                        ID = result,
                        HeaderID = SelectedHeader.ID,
                        Barcode = scanResult,
                        BarcodeName = barcodeName,
                        OrderQty = 1,
                        InstructQty = 0,
                        ScanDate = barcodeItemsModel.ScanDate,
                        Location = location,
                        ExpiryDate = string.Empty,
                        Comment = string.Empty,
                        ModifyDate = barcodeItemsModel.ModifyDate,
                        AddInfo = addInfo,
                    };

                    // Top inserts at index 0 and Bottom appends; each raises a single-item change
                    // instead of a Reset.
                    switch (Settings.NewBarcodePosition)
                    {
                        case (int)NewBarcodePosition.Top:
                            _searchResult.Insert(0, pl);
                            break;

                        case (int)NewBarcodePosition.Bottom:
                            _searchResult.Add(pl);
                            break;
                    }

                    _collectionView.ScrollTo(pl, -1, position: ScrollToPosition.Start, animate: false);

                    SelectedItem = pl;
                    // ItemCount is incremented before PageTitle reads DisplayName.
                    SelectedHeader.ItemCount = SelectedHeader.ItemCount + 1;
                    PageTitle = SelectedHeader.DisplayName;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
            return result;
        }

        /// <summary>
        /// Reports a Scan event to App Center Analytics with the row count as the Barcode property,
        /// for example "12" for twelve rows. A tracking failure is caught, so it does not propagate
        /// to the caller.
        /// </summary>
        public void OnDisappearing()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                {"Barcode", SearchResult.Count.ToString() }
            };

            try
            {
                Analytics.TrackEvent("Scan", properties);
            }
            catch (Exception e)
            {
            }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }

        /// <summary>
        /// Must be set before OnAppearing or any scan. Its ID scopes every read and insert, and
        /// IsInspection equal to "Y" turns on the inspection rules.
        /// </summary>
        public BarcodeHeaderModel SelectedHeader
        {
            get { return _selectedHeader; }
            set { SetProperty(ref _selectedHeader, value); }
        }

        public bool IsAbleCamera
        {
            get { return _isAbleCamera; }
            set { SetProperty(ref _isAbleCamera, value); }
        }

        public int MainGridRowHeightForCamera
        {
            get { return _mainGridRowHeightForCamera; }
            set { SetProperty(ref _mainGridRowHeightForCamera, value); }
        }

        public ProductListItem SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        public string NewProduct
        {
            get { return _newProduct; }
            set { SetProperty(ref _newProduct, value); }
        }

        public string ScannerStatus
        {
            get { return _scannerStatus; }
            set { SetProperty(ref _scannerStatus, value); }
        }

        public Color ScannerStatusColor
        {
            get { return _scannerStatusColor; }
            set { SetProperty(ref _scannerStatusColor, value); }
        }

        /// <summary>
        /// Read-only because the field is assigned only during construction, so bindings and the
        /// synchronization registration stay on one object. Callers change its contents instead of
        /// replacing it.
        /// </summary>
        public ObservableRangeCollection<ProductListItem> SearchResult
        {
            get { return _searchResult; }
        }

        public int BarcodeScanButtonHeight
        {
            get => _barcodeScanButtonHeight;
            set => SetProperty(ref _barcodeScanButtonHeight, value);
        }

        public string ScanButtonName
        {
            get { return _scanButtonName; }
            set
            {
                SetProperty(ref _scanButtonName, value);
            }
        }

        /// <summary>
        /// May be fractional, since it sums OrderQty values that imports fill through
        /// StringToDouble.
        /// </summary>
        public double ScanCount4EA
        {
            get { return _scanCount4EA; }
            set
            {
                SetProperty(ref _scanCount4EA, value);
            }
        }
    }
}
