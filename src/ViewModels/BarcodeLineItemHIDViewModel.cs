/*
 * Drives the page that lists the line items of one selected header: OnAppearing loads that
 * header's stored rows into SearchResult, and scans, saved quantities and deletes then update both
 * the database and that in-memory list. Barcodes arrive through NewProductCompleted (text
 * completed in an entry) or ScannerResultReceived, and each either adds a line through
 * NewItemInsert or, when the barcode is already listed and duplicates are off, raises that line's
 * quantity and stores it through OrderQtyEntryTextChanged. Excel import inserts rows and reloads
 * through OnAppearing, while export, sending to the PC, sorting and editing work from the list or
 * from the stored rows of SelectedHeader. IsControlEnable is the shared gate: most commands use it
 * as their CanExecute, and the handlers clear it, call ChangeCanExecute, and restore both before
 * they return. The page must set SelectedHeader, Navigation and _collectionView, and the database
 * field must be assigned, before the handlers that read them run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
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
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// SetProperty, IsBusy and DisplayAlert are used here but not declared here, so they come from
    /// ViewModelBase; every bindable property below raises change notification through SetProperty.
    /// </summary>
    public class BarcodeLineItemHIDViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only by ScanListSort to show the sort popup, so the page has to assign it before
        /// that command runs; LineItemEdit shows its popup through
        /// Application.Current.MainPage.Navigation instead.
        /// </summary>
        public INavigation Navigation;

        /// <summary>
        /// Assigned asynchronously from the constructor, so a handler that reads it before
        /// BarcodeDatabase.Instance completes on the main thread finds it unset.
        /// </summary>
        BarcodeDatabase database;

        public ICommand ScannerResultReceivedCommand { get; }
        /// <summary>
        /// The command parameter is the entry control itself, which NewProductCompleted casts per
        /// platform to refocus and select its text.
        /// </summary>
        public ICommand NewProductCompletedCommand { get; private set; }
        public ICommand BarcodeDetectedCommand { get; }
        public ICommand ScannerStatusChangedCommand { get; }

        public ICommand OrderQtyEntryFocusedCommand { get; }
        public ICommand OrderQtyTextChangedCommand { get; }
        public ICommand ImportToExcelCommand { get; }
        public ICommand ExportToExcelCommand { get; }
        public ICommand ScannerSettingCommand { get; }
        public ICommand LineItemEditCommand { get; }
        public ICommand LineItemDeleteCommand { get; }
        public ICommand OrderQtyEntryTextChangedCommand { get; }
        public ICommand SendToPCCommand { get; }
        public ICommand ScanListSortCommand { get; }

        /// <summary>
        /// Its ID scopes every load, insert, import, push and export in this class, and its
        /// ItemCount, DisplayName, Title and IsInspection feed the page title and scan button text.
        /// </summary>
        BarcodeHeaderModel _selectedHeader;
        private ProductListItem _selectedItem;
        /// <summary>
        /// Starts as an empty string, so NewProductCompleted can call Trim on it before any entry
        /// text has been bound.
        /// </summary>
        private string _newProduct = string.Empty;

        private int _mainGridRowHeightForCamera;
        private bool _isAbleCamera;
        private bool _isEnableKeyboard;
        /// <summary>
        /// Starts true so the commands whose CanExecute reads IsControlEnable are usable as soon as
        /// the page binds to them.
        /// </summary>
        private bool _isControlEnable = true;

        /// <summary>
        /// The one list the page shows; sorting, loading, inserting, deleting and the running total
        /// all read or replace the contents of this instance.
        /// </summary>
        private readonly ObservableRangeCollection<ProductListItem> _searchResult = new ObservableRangeCollection<ProductListItem>();


        /// <summary>
        /// Text and color shown for the external scanner's connection state, set only by
        /// ScannerStatusChanged.
        /// </summary>
        private string _scannerStatus;
        private Color _scannerStatusColor;

        private int _barcodeScanButtonHeight;

        private string _pageTitle;
        public string _scanButtonName;

        /// <summary>
        /// Each command created here with a CanExecute reads IsControlEnable, so the handlers must
        /// call ChangeCanExecute after toggling it or bound buttons keep their old enabled state.
        /// </summary>
        public BarcodeLineItemHIDViewModel()
        {
            // The database instance is awaited on the main thread, so the constructor returns
            // before database is set.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });
            // Collection synchronization below is registered on this instance, which is the one
            // SearchResult exposes to the page.
            _searchResult = new ObservableRangeCollection<ProductListItem>();
            // Registers ObservableCollectionCallback so Xamarin.Forms routes its reads and writes
            // of this collection through that lock when it is touched off the UI thread; the
            // context argument is null because the callback locks on the collection itself.
            BindingBase.EnableCollectionSynchronization(_searchResult, null, ObservableCollectionCallback);



            // The lambda forwards the entry control passed as the parameter; the predicate ignores
            // the parameter and only checks IsControlEnable.
            NewProductCompletedCommand = new Command<object>(async (object obj) => { await NewProductCompleted(obj); },
                                                                (obj) =>
                                                                {
                                                                    return IsControlEnable;
                                                                });

            // No CanExecute is given, so status changes are applied even while IsControlEnable is
            // false.
            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((ScannerStatusModel obj) =>
            {
                ScannerStatusChanged(obj);
            });

            ImportToExcelCommand = new Command(async () =>
            {
                await ImportToExcel();
            },
                () =>
                {
                    return IsControlEnable;
                });

            ExportToExcelCommand = new Command(async () =>
            {
                await ExportToExcel();
            },
                () =>
                {
                    return IsControlEnable;
                });

            // The same three commands, import, export and send, are refreshed by SendToPC, so all
            // three buttons grey out together while a push is in flight.
            SendToPCCommand = new Command(async () =>
            {
                await SendToPC();
            },
                () =>
                {
                    return IsControlEnable;
                });

            // The parameter is the line item's ID; LineItemEdit looks the item up in the visible
            // list by that value.
            LineItemEditCommand = new Command<int>(async (int obj) => { await LineItemEdit(obj); },
                                                obj => { return IsControlEnable; });

            // Unlike most commands here it has no CanExecute predicate, so it stays executable
            // while IsControlEnable is false.
            LineItemDeleteCommand = new Command(async () =>
            {
                await LineItemDelete();
            });

            ScanListSortCommand = new Command(async () =>
            {
                await ScanListSort();
            },
                () =>
                {
                    return IsControlEnable;
                });


            // The parameter may be a TextChangedEventArgs from the entry or the ProductListItem
            // whose quantity changed; only the latter is stored.
            OrderQtyEntryTextChangedCommand = new Command<object>(async (object obj) => { await OrderQtyEntryTextChanged(obj); },
                                            obj => { return IsControlEnable; });

        }

        /// <summary>
        /// Holds the last choice from the sort popup so the next popup opens with it; OnAppearing
        /// does not reapply it, so a reload shows the database order again.
        /// </summary>
        SortingType _sortingType;

        /// <summary>
        /// The popup raises ClosedEvent with the chosen order, and ScanListSortClosedEvent does the
        /// reordering; ShowPopupAsync completes only once the popup is dismissed, so controls stay
        /// disabled for the whole time it is open.
        /// </summary>
        private async Task ScanListSort()
        {
            IsControlEnable = false;

            (ScanListSortCommand as Command).ChangeCanExecute();
            // A new popup is built on each call, so the ClosedEvent handler is attached to a fresh
            // instance each time.
            BarcodeLineItemSortPage itemSortPage = new BarcodeLineItemSortPage(_sortingType);
            itemSortPage.ClosedEvent += ScanListSortClosedEvent;
            await Navigation.ShowPopupAsync(itemSortPage);

            IsControlEnable = true;
            (ScanListSortCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// This re-orders the visible list in memory only. The database order is not changed.
        /// SortingType.NonSort keeps the current order untouched.
        /// </summary>
        public void ScanListSortClosedEvent(SortingType sortingType)
        {
            // The list is cleared and refilled below, so the selection is dropped first instead of
            // being left pointing at an item that is removed and added back.
            SelectedItem = null;

            // OrderBy and OrderByDescending are lazy, so they must read this copy: AddRange
            // enumerates sortedList only after _searchResult has been cleared, and sorting the
            // live collection would then yield nothing.
            List<ProductListItem> lstLineItem = _searchResult.ToList();
            IEnumerable<ProductListItem> sortedList = new List<ProductListItem>();

            _sortingType = sortingType;

            if (sortingType == SortingType.NonSort)
            {
                sortedList = lstLineItem;
            }
            // Only one of these independent checks matches a given value, and the last assignment
            // made wins.
            if (sortingType == SortingType.BarcodeAsc)
            {
                // LINQ ordering is stable, so items with equal barcodes keep their current
                // relative order; for example two lines with the same barcode stay in the order
                // they were listed.
                sortedList = lstLineItem.OrderBy((t) => t.Barcode);
            }
            if (sortingType == SortingType.BarcodeDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.Barcode);
            }
            if (sortingType == SortingType.BarcodeNameAsc)
            {
                sortedList = lstLineItem.OrderBy((t) => t.BarcodeName);
            }
            if (sortingType == SortingType.BarcodeNameDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.BarcodeName);
            }
            if (sortingType == SortingType.LocationAsc)
            {
                sortedList = lstLineItem.OrderBy((t) => t.Location);
            }
            if (sortingType == SortingType.LocationDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.Location);
            }
            if (sortingType == SortingType.ExpiryDateAsc)
            {
                // ExpiryDate is held as text written as year-month-day, so the text order matches
                // date order; empty expiry dates sort first in ascending order.
                sortedList = lstLineItem.OrderBy((t) => t.ExpiryDate);
            }
            if (sortingType == SortingType.ExpiryDateDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.ExpiryDate);
            }
            if (sortingType == SortingType.OrderQtyAsc)
            {
                // OrderQty and InstructQty are numbers, so these sort numerically, not as text: 2
                // comes before 10.
                sortedList = lstLineItem.OrderBy((t) => t.OrderQty);
            }
            if (sortingType == SortingType.OrderQtyDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.OrderQty);
            }
            if (sortingType == SortingType.InstructQtyAsc)
            {
                sortedList = lstLineItem.OrderBy((t) => t.InstructQty);
            }
            if (sortingType == SortingType.InstructQtyDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.InstructQty);
            }
            if (sortingType == SortingType.ScannedAsc)
            {
                // ScanDate is text in year-month-day hour:minute:second.millisecond form, so text
                // order is time order; imported lines that were never scanned have an empty
                // ScanDate and come first ascending.
                sortedList = lstLineItem.OrderBy((t) => t.ScanDate);
            }
            if (sortingType == SortingType.ScannedDesc)
            {
                sortedList = lstLineItem.OrderByDescending((t) => t.ScanDate);
            }


            // NonSort leaves the list untouched, which keeps any order already on screen rather
            // than restoring the database order.
            if (sortingType != SortingType.NonSort)
            {
                _searchResult.Clear();
                // AddRange with Reset raises a single collection-changed notification for the
                // whole batch instead of one per item.
                _searchResult.AddRange(sortedList, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            }

        }

        /// <summary>
        /// Called by Xamarin.Forms for each access to the synchronized collection; holding the lock
        /// while accessMethod runs keeps that access from overlapping another locked one on the
        /// same list.
        /// </summary>
        private void ObservableCollectionCallback(System.Collections.IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            //protect you read and write access with a lock object
            lock (collection)
            {
                //perform the action that required to interact with the collection synchronously
                if (accessMethod == null)
                {
                    return;
                }
                accessMethod();
            }
        }
        /// <summary>
        /// The checks run in a fixed order, network, then the free-use limit, then the server
        /// address, and the first one that fails shows a message, restores the flags and returns
        /// before anything is read or sent.
        /// </summary>
        private async Task SendToPC()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();

            // Only a full internet connection passes; any other NetworkAccess value stops the
            // push.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension noNetText = new TranslateExtension();
                noNetText.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", noNetText.Text);

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();

                return;
            }

            // Without a valid subscription the push is refused once the stored scan count exceeds
            // 50: a count of 50 still sends, 51 shows the warning with the count appended.
            if (!Settings.IsSubValid)
            {
                int scanCount = await database.GetBarcodeScanCountAsync();
                if (scanCount > 50)
                {
                    TranslateExtension msg = new TranslateExtension();
                    msg.Text = AppResources.FreeWarning;

                    string warningMessage = $"{msg.Text} \n\nCount : {scanCount}";

                    await DisplayAlert("No Valid", warningMessage);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    (SendToPCCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // A null or empty address stops the push and points the user to the settings entry for
            // it.
            if (string.IsNullOrEmpty(Settings.ServerIP))
            {
                await App.Current.MainPage.DisplayAlert("ServerIP", "Settings -> Server IP  ", "OK");
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();

                return;
            }

            // Header and lines are read back from the database rather than from SearchResult, so
            // the payload carries stored values and not the on-screen sort order.
            BarcodeHeaderModel headerItem = await database.GetDataAsync<BarcodeHeaderModel>(SelectedHeader.ID);
            string jsonHeader = JsonConvert.SerializeObject(headerItem);

            IList<BarcodeItemsModel> lstBarcode = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
            string jsonItem = JsonConvert.SerializeObject(lstBarcode);


            // The request is a set of named text fields; header and items travel as JSON strings
            // produced by JsonConvert, alongside the device's UDID.
            var requestDic = new Dictionary<string, string>
                {
                    { "CMD", "PUSH" },
                    { "UDID", Settings.UDID },
                    { "HEADER", jsonHeader },
                    { "ITEM", jsonItem },
                    { "EOF", "<EOF>" },

                };

            // Push runs on a thread-pool task, so the blocking socket call does not hold the UI
            // thread while the page awaits it.
            Task<string> task = Task<string>.Factory.StartNew(() =>
            {
                return SocketClient.Instance.Push(requestDic);
            });

            // Whatever string Push returns is shown verbatim as the body of the result alert.
            await App.Current.MainPage.DisplayAlert("Send", await task, "OK");

            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Stores a list item's edited state when any of its three markers is "UPDATE"; the scan
        /// paths await it directly after raising a quantity, and the bound command calls it when a
        /// quantity entry changes.
        /// </summary>
        private async Task OrderQtyEntryTextChanged(object obj)
        {
            IsControlEnable = false;

            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();

            // A raw text-change event is only logged; nothing is stored for it.
            if (obj is TextChangedEventArgs)
            {
                Console.WriteLine("a");
            }

            if (obj is ProductListItem)
            {
                ProductListItem item = obj as ProductListItem;

                if (!(item is null))
                {
                    // A ProductListItem with no marker set skips the loop entirely, so calling
                    // this for an unchanged item writes nothing.
                    while (item.QtyStatus == "UPDATE" || item.ButtonStatus == "UPDATE" || item.ScanStatus == "UPDATE")
                    {
                        // The markers are cleared before the await, so a second call for the same
                        // item made during the write does not store it again. A change made during
                        // the write, which the disabled command does not pass on, marks the item
                        // again and is stored by the next pass.
                        item.QtyStatus = string.Empty;
                        item.ButtonStatus = string.Empty;
                        item.ScanStatus = string.Empty;

                        double qty = 0;

                        // The quantity is turned into text and parsed back through StringToDouble,
                        // the same converter the Excel import uses for its quantity cells.
                        qty = StringToDouble.Instance.ConvertToDouble(item.OrderQty.ToString());

                        // A full model is rebuilt from the list item so UpdateAsync overwrites
                        // every column.
                        BarcodeItemsModel model = new BarcodeItemsModel
                        {
                            ID = item.ID,
                            HeaderID = item.HeaderID,
                            Barcode = item.Barcode,
                            BarcodeName = item.BarcodeName,
                            OrderQty = qty,
                            InstructQty = item.InstructQty,
                            ScanDate = item.ScanDate,
                            Location = item.Location,
                            ExpiryDate = item.ExpiryDate,
                            Comment = item.Comment,
                            ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            AddInfo = item.AddInfo
                        };

                        // Stores the edited line, then the running total is recomputed from the
                        // whole visible list after each write.
                        await database.UpdateAsync(model);
                        ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                    }
                }
            }
            IsControlEnable = true;

            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Deletes the selected line only after the user confirms, and touches the list, the header
        /// count, the title and the total only when the database reports at least one row removed.
        /// </summary>
        private async Task LineItemDelete()
        {
            IsControlEnable = false;
            IsBusy = true;

            (LineItemDeleteCommand as Command).ChangeCanExecute();

            // An item with no positive ID was never stored, so nothing is deleted and no
            // confirmation is shown.
            bool res = (SelectedItem != null && SelectedItem.ID > 0);
            if (res)
            {
                // DisplayAlert with accept and cancel buttons returns true only for the accept
                // button, so cancelling leaves res false and skips the delete.
                res = await App.Current.MainPage.DisplayAlert("Delete"
                                            , AppResources.DeleteQuestion + "\n" + SelectedItem.Barcode
                                            , "OK", "CANCEL");
            }

            if (res)
            {
                try
                {
                    int rows = await database.DeleteAsync<BarcodeItemsModel>(SelectedItem.ID);

                    if (rows > 0)
                    {
                        // The visible list is updated only after the database row is gone, so a
                        // failed delete leaves both unchanged.
                        _searchResult.Remove(SelectedItem);

                        SelectedItem = null;

                        // ItemCount is only decremented in memory; PageTitle is read again from
                        // DisplayName after the count changes.
                        SelectedHeader.ItemCount--;
                        PageTitle = SelectedHeader.DisplayName;
                        ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                    }
                }
                catch (Exception ep)
                {
                    // The error report carries the full and short name of the declaring type as a
                    // property, so App Center groups it by class.
                    MethodBase methodBase = MethodBase.GetCurrentMethod();
                    var properties = new Dictionary<string, string> {
                                            { methodBase.ReflectedType.FullName, methodBase.ReflectedType.Name }
                                        };
                    Crashes.TrackError(ep, properties);
                }
            }

            IsControlEnable = true;
            IsBusy = false;

            (LineItemDeleteCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// The ID must belong to a listed item: if no item matches, FirstOrDefault returns null and
        /// reading its HeaderID below throws.
        /// </summary>
        private async Task LineItemEdit(int obj)
        {
            IsControlEnable = false;

            (LineItemEditCommand as Command).ChangeCanExecute();

            Console.WriteLine("Edit : " + obj.ToString());

            ProductListItem selectedListItem = _searchResult.FirstOrDefault(i => i.ID == obj);

            SelectedItem = selectedListItem;

            // The edit popup receives the same collection and collection view this page binds to,
            // not copies made here.
            EditItemPage itemEditPage = new EditItemPage(_searchResult, selectedListItem.HeaderID, selectedListItem.ID, _collectionView);

            itemEditPage.EditItemClosedEvent += EditItemClosedEvent;
            // Awaiting the popup keeps IsControlEnable false until the edit page is dismissed.
            await Application.Current.MainPage.Navigation.ShowPopupAsync(itemEditPage);

            IsControlEnable = true;

            (LineItemEditCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Attached by LineItemEdit to each edit popup; its body is empty, so closing the popup
        /// causes no reload from here.
        /// </summary>
        public void EditItemClosedEvent()
        {

        }

        /// <summary>
        /// Export follows the same network and free-use checks as SendToPC, then needs storage
        /// permission and a non-empty list before writing the file.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;

            (ExportToExcelCommand as Command).ChangeCanExecute();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension noNetText = new TranslateExtension();
                noNetText.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", noNetText.Text);

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();

                return;
            }
            // The limit is the same as for sending: more than 50 stored scans without a valid
            // subscription blocks the export.
            if (!Settings.IsSubValid)
            {
                int scanCount = await database.GetBarcodeScanCountAsync();
                if (scanCount > 50)
                {
                    TranslateExtension msg = new TranslateExtension();
                    msg.Text = AppResources.FreeWarning;

                    string warningMessage = $"{msg.Text} \n\nCount : {scanCount}";

                    await DisplayAlert("No Valid", warningMessage);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // A refusal opens the app's settings page after the alert so the user can grant
            // storage access there.
            bool permissionGranted = await PermissionMethods.AskForRequiredStoragePermission();
            if (!permissionGranted)
            {
                await App.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // An empty list returns silently, with no message and no file.
            if (_searchResult.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // The file is built from the visible list, so the rows follow whatever sort is on
            // screen; the header's title is passed along with them.
            string fileName = await ExportToShare.Instance.ToExcel(_searchResult, SelectedHeader.Title);

            // A null or empty name, or a path that does not exist, ends the export without sharing
            // or a message.
            if (!string.IsNullOrEmpty(fileName))
                if (System.IO.File.Exists(fileName))
                {
                    // On Android the file is handed to the IShareFilePermission service with the
                    // xlsx MIME type; other platforms share it through Xamarin.Essentials Share.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        try
                        {
                            DependencyService.Get<IShareFilePermission>().GrantPermission(fileName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                        }
                        catch (Exception ep)
                        {
                            Console.WriteLine(ep.Message);
                            // The flags are restored before the error alert so the buttons are
                            // usable while it shows; the common exit below restores them again.
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            await Application.Current.MainPage.DisplayAlert("Err", ep.Message, "OK");
                        }
                    }
                    else
                    {
                        try
                        {
                            ShareFileRequest request = new ShareFileRequest
                            {
                                Title = SelectedHeader.Title,
                                File = new ShareFile(fileName)
                            };

                            await Share.RequestAsync(request);
                        }
                        catch (Exception es)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            await App.Current.MainPage.DisplayAlert("Err", es.Message, "OK");
                        }
                    }

                }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Import needs a valid subscription outright, then storage permission, then a picked file;
        /// the first sheet's column count decides which row layout is read.
        /// </summary>
        private async Task ImportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();

            // Unlike export and send, which allow up to 50 scans first, an invalid subscription
            // blocks every import.
            if (!Settings.IsSubValid)
            {
                TranslateExtension msg = new TranslateExtension();
                msg.Text = AppResources.FreeWarning2;
                await DisplayAlert("No Valid", msg.Text);

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            bool permissionGranted = await PermissionMethods.AskForRequiredStoragePermission();
            if (!permissionGranted)
            {
                await App.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // Only iOS and Android get file type filters, given as UTType identifiers on iOS and
            // MIME types on Android.
            var customFileType = new FilePickerFileType(
               new Dictionary<DevicePlatform, IEnumerable<string>>
               {
                    { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" }  }, // or general UTType values
                    { DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } },
               });


            // PickAsync yields null when the user cancels, which skips reading and falls through
            // to restoring the flags.
            FileResult fileData = await FilePicker.PickAsync(new PickOptions()
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType
            });

            if (!(fileData is null))
            {
                try
                {
                    // ExcelDataReader uses this encoding only when the workbook does not declare
                    // its own.
                    ExcelReaderConfiguration config = new ExcelReaderConfiguration()
                    {
                        FallbackEncoding = Encoding.Unicode
                    };

                    // Both using blocks dispose the stream and reader on every path out, including
                    // the early return for an empty workbook and any exception.
                    using (var stream = await fileData.OpenReadAsync())
                    {
                        using (var reader = ExcelReaderFactory.CreateReader(stream, config))
                        {
                            // With UseHeaderRow, the first sheet row becomes the column names and
                            // is not read as data, which is what lets the extra-column branch look
                            // cells up by header name.
                            var conf = new ExcelDataSetConfiguration()
                            {
                                ConfigureDataTable = (_) => new ExcelDataTableConfiguration()
                                {
                                    UseHeaderRow = true
                                }
                            };

                            var result = reader.AsDataSet(conf);

                            // A workbook with no sheets ends quietly with nothing imported.
                            if (result.Tables.Count == 0)
                            {
                                IsControlEnable = true;
                                IsBusy = false;
                                (ImportToExcelCommand as Command).ChangeCanExecute();
                                return;
                            }

                            List<BarcodeItemsModel> lstBarcode = new List<BarcodeItemsModel>();

                            // A sheet with 3 to 6 columns is read as barcode, name and quantity
                            // from its first three columns; any further columns are ignored, and
                            // instruction quantity is set to 0.
                            if (result.Tables[0].Columns.Count >= 3
                                && (result).Tables[0].Columns.Count <= 6)
                            {
                                double qty = 0;

                                foreach (DataRow row in result.Tables[0].Rows)
                                {
                                    // Rows whose first cell is empty are skipped, so blank lines
                                    // inside or after the data add nothing.
                                    if (!string.IsNullOrEmpty(row[0].ToString()))
                                    {
                                        qty = StringToDouble.Instance.ConvertToDouble(row[2].ToString());

                                        lstBarcode.Add(new BarcodeItemsModel
                                        {
                                            HeaderID = SelectedHeader.ID,
                                            Barcode = row[0].ToString()?.Trim(),
                                            BarcodeName = row[1].ToString(),
                                            OrderQty = qty,
                                            ScanDate = string.Empty,
                                            Location = string.Empty,
                                            ExpiryDate = string.Empty,
                                            Comment = string.Empty,
                                            InstructQty = 0,
                                            ModifyDate = string.Empty
                                        });
                                    }
                                }

                                await ImportToExcelSave(lstBarcode);
                            }
                            else if (result.Tables[0].Columns.Count == 9) //Checking Barcode DB Sheet Table
                            {
                                double qty = 0;
                                double instQty = 0;

                                foreach (DataRow row in result.Tables[0].Rows)
                                {
                                    if (!string.IsNullOrEmpty(row[0].ToString()))
                                    {
                                        qty = StringToDouble.Instance.ConvertToDouble(row[2].ToString());

                                        instQty = StringToDouble.Instance.ConvertToDouble(row[3].ToString());

                                        string expiryDate = string.Empty;
                                        if (!string.IsNullOrEmpty(row[5].ToString()))
                                        {
                                            try
                                            {
                                                // Convert.ToDateTime parses with the current
                                                // culture; the result is stored as year-month-day
                                                // text so it sorts correctly, and text that does not
                                                // parse leaves the expiry empty instead of failing
                                                // the import.
                                                expiryDate = Convert.ToDateTime(row[5].ToString()).ToString("yyyy-MM-dd");
                                            }
                                            catch (Exception)
                                            {
                                                expiryDate = string.Empty;
                                            }
                                        }

                                        lstBarcode.Add(new BarcodeItemsModel
                                        {
                                            HeaderID = SelectedHeader.ID,
                                            Barcode = row[0].ToString()?.Trim(),
                                            BarcodeName = row[1].ToString(),
                                            OrderQty = qty,
                                            ScanDate = string.Empty,
                                            Location = row[4].ToString(),
                                            ExpiryDate = expiryDate,
                                            Comment = row[6].ToString(),
                                            InstructQty = instQty,
                                            ModifyDate = string.Empty
                                        });
                                    }
                                }

                                await ImportToExcelSave(lstBarcode);
                            }
                            else if (result.Tables[0].Columns.Count > 9) //Checking Barcode DB Additional Table
                            {
                                // The column definitions are read once per import and reused for
                                // every row.
                                List<BarcodeAddColumnModel> lstColumnModel = await database.GetBarcodeColumnAsync();

                                double qty = 0;
                                double instQty = 0;

                                foreach (DataRow row in result.Tables[0].Rows)
                                {
                                    if (!string.IsNullOrEmpty(row[0].ToString()))
                                    {
                                        qty = StringToDouble.Instance.ConvertToDouble(row[2].ToString());

                                        instQty = StringToDouble.Instance.ConvertToDouble(row[3].ToString());

                                        string expiryDate = string.Empty;
                                        if (!string.IsNullOrEmpty(row[5].ToString()))
                                        {
                                            try
                                            {
                                                expiryDate = Convert.ToDateTime(row[5].ToString()).ToString("yyyy-MM-dd");
                                            }
                                            catch (Exception)
                                            {
                                                expiryDate = string.Empty;
                                            }
                                        }

                                        // Keyed by the column definition's ID; for example,
                                        // definitions 3 and 4 with only the first present in the
                                        // sheet give a one-entry map that serializes to an object
                                        // with the single key "3".
                                        Dictionary<int, string> dicAddColumn = new Dictionary<int, string>();

                                        // Extra columns begin at index 9, after the nine fixed
                                        // ones. They are matched to the user-defined columns by
                                        // their header names.
                                        foreach (BarcodeAddColumnModel item in lstColumnModel)
                                        {
                                            // The Columns[name] lookup returns null for a missing
                                            // name, so a defined column that is absent from the
                                            // sheet is skipped.
                                            if (!string.IsNullOrEmpty(result.Tables[0].Columns[item.ColumnName]?.ColumnName))
                                            {
                                                dicAddColumn.Add(item.ID, row[item.ColumnName].ToString());
                                            }
                                        }
                                        // The map is stored as JSON text in AddInfo, and an empty
                                        // map still serializes to an empty JSON object rather than
                                        // an empty string.
                                        string jsonAdd  = JsonConvert.SerializeObject(dicAddColumn);

                                        lstBarcode.Add(new BarcodeItemsModel
                                        {
                                            HeaderID = SelectedHeader.ID,
                                            Barcode = row[0].ToString()?.Trim(),
                                            BarcodeName = row[1].ToString(),
                                            OrderQty = qty,
                                            ScanDate = string.Empty,
                                            Location = row[4].ToString(),
                                            ExpiryDate = expiryDate,
                                            Comment = row[6].ToString(),
                                            InstructQty = instQty,
                                            ModifyDate = string.Empty,
                                            AddInfo = jsonAdd
                                        });
                                    }
                                }

                                await ImportToExcelSave(lstBarcode);
                            }
                            else
                            {
                                // Column counts of 0 to 2, 7 or 8 match no layout and are reported
                                // as a file error, with nothing inserted.
                                await App.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                            }
                        }
                    }

                }
                catch (Exception ep)
                {
                    // Any failure while opening, reading or saving shows its message; rows saved
                    // before the failure stay saved, since ImportToExcelSave runs only after a
                    // layout's full list is built.
                    await App.Current.MainPage.DisplayAlert("Excel", ep.Message, "OK");

                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                }
            }
            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Rebuilds the whole visible list from the database for SelectedHeader on the main thread;
        /// it needs database and SelectedHeader set, and runs both when the page appears and after
        /// a successful import.
        /// </summary>
        public void OnAppearing()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IList<BarcodeItemsModel> lstItem = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                // The header's count is reset to the number of stored rows, replacing any
                // in-memory increments and decrements.
                SelectedHeader.ItemCount = lstItem.Count;
                PageTitle = SelectedHeader.DisplayName;

                // The list is cleared and refilled in one batch, which drops any in-memory sort
                // and any selection that pointed into the old contents.
                _searchResult.Clear();
                List<ProductListItem> lst = new List<ProductListItem>();

                foreach (BarcodeItemsModel barcodeModel in lstItem)
                {
                    lst.Add(new ProductListItem
                    {
                        ID = barcodeModel.ID,
                        HeaderID = barcodeModel.HeaderID,
                        Barcode = barcodeModel.Barcode,
                        BarcodeName = barcodeModel.BarcodeName,
                        OrderQty = barcodeModel.OrderQty,
                        Location = barcodeModel.Location,
                        ExpiryDate = barcodeModel.ExpiryDate,
                        Comment = barcodeModel.Comment,
                        InstructQty = barcodeModel.InstructQty,
                        ScanDate = barcodeModel.ScanDate,
                        ModifyDate = barcodeModel.ModifyDate,
                        AddInfo = string.IsNullOrEmpty(barcodeModel.AddInfo) ? "" : barcodeModel.AddInfo
                    });
                }
                _searchResult.AddRange(lst, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);


                // In inspection mode the scan button shows how many lines have a non-empty
                // ScanDate, and the title shows total then scanned: 10 lines with 4 scanned give
                // "Scan (4)" and "(10/4)" before the title.
                if (SelectedHeader.IsInspection == "Y")
                {
                    ScanButtonName = $"Scan ({SearchResult.Where((i)=>i.ScanDate != "").Count()})";
                    PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{SearchResult.Where((i) => i.ScanDate != "").Count().ToString()}) {SelectedHeader.Title}";
                }

                // The total is summed over the refreshed list, so after a reload it matches the
                // stored quantities.
                ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
            });
        }

        /// <summary>
        /// Only the status text "Disconnected" counts as lost; every other status is treated as
        /// connected and restores the camera row to the height from settings.
        /// </summary>
        private void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            if (scannerStatusModel.Status == "Disconnected")
            {
                ScannerStatusColor = Color.FromHex("#ff4444");
                ScannerStatus = AppResources.NotScannAble;
                // A disconnect hides the camera row only when the status asks for it; otherwise
                // the camera keeps its current height and state.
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
        /// Handles a completed entry: empty input is ignored, inspection mode rejects barcodes not
        /// already listed, and the duplicate settings then pick between inserting a new line and
        /// raising an existing one, after which the entry is refocused with its text selected.
        /// </summary>
        private async Task NewProductCompleted(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (NewProductCompletedCommand as Command).ChangeCanExecute();

            // NewProduct is trimmed only for this emptiness test and the non-duplicate lookup and
            // insert. The inspection check and the insert with duplicates on use the untrimmed text.
            if (string.IsNullOrEmpty(NewProduct.Trim()))
            {
                IsControlEnable = true;
                IsBusy = false;
                (NewProductCompletedCommand as Command).ChangeCanExecute();
                return;
            }

            // Inspection mode allows only barcodes already on the list; an unknown one is refused
            // with a warning and nothing is inserted or changed.
            if (SelectedHeader.IsInspection == "Y" && SearchResult.FirstOrDefault((i) => i.Barcode == NewProduct) == null)
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    // On Android the parameter must be an ExtendedEntryBarcodeScan and on iOS an
                    // Entry, since the casts throw for anything else.
                    ExtendedEntryBarcodeScan entry = (ExtendedEntryBarcodeScan)obj;

                    entry.IsEnabled = false;
                    entry.IsEnabled = true;
                    // Selecting from position 0 over the whole text means the next input typed
                    // into the entry replaces the old barcode instead of appending to it.
                    entry.CursorPosition = 0;
                    if (entry.Text != null)
                        entry.SelectionLength = entry.Text.Length;
                    entry.Focus();
                }
                else if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Entry entry = (Entry)obj;
                    entry.IsEnabled = false;
                    entry.IsEnabled = true;
                    entry.CursorPosition = 0;
                    if (entry.Text != null)
                        entry.SelectionLength = entry.Text.Length;
                    entry.Focus();
                }

                var inspectMessageText = new TranslateExtension();
                inspectMessageText.Text = AppResources.InspectWarning;

                await DisplayAlert(NewProduct, inspectMessageText.Text);

                IsControlEnable = true;
                IsBusy = false;
                (NewProductCompletedCommand as Command).ChangeCanExecute();
                return;
            }

            // With duplicates on, every completed entry adds a new line, even for a barcode that
            // is already listed.
            if (Settings.IsScanDuplicate)
            {
                await NewItemInsert(NewProduct);
            }
            else
            {
                // The duplicate lookup compares with the trimmed text, so a value with trailing
                // spaces still matches its listed barcode.
                ProductListItem pl = SearchResult.FirstOrDefault((i) => i.Barcode == NewProduct.Trim());
                if (pl is null)
                {
                    await NewItemInsert(NewProduct.Trim());
                }
                else
                {
                    // With duplicate counting on, the quantity rises by one and the line is marked
                    // for storing; for example 3 becomes 4. With it off, the line is not marked,
                    // so the call below writes nothing for it.
                    if (Settings.IsScanDuplicateCount)
                    {
                        pl.ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        pl.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        pl.ScanStatus = "UPDATE";
                        pl.OrderQty = pl.OrderQty + 1;
                    }

                    // Awaited directly rather than through the command, so it runs whatever the
                    // command's CanExecute state is.
                    await OrderQtyEntryTextChanged(pl);

                    // This path centers the existing line, while the scanner path below aligns it
                    // to the start.
                    _collectionView.ScrollTo(pl, -1, ScrollToPosition.Center, false);
                    SelectedItem = pl;
                }
            }

            // The inspection counters are recomputed after any insert or quantity change so the
            // button and title match the list.
            if (SelectedHeader.IsInspection == "Y")
            {
                ScanButtonName = $"Scan ({SearchResult.Where((i) => i.ScanDate != "").Count()})";
                PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{SearchResult.Where((i) => i.ScanDate != "").Count().ToString()}) {SelectedHeader.Title}";
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                ExtendedEntryBarcodeScan entry = (ExtendedEntryBarcodeScan)obj;

                entry.IsEnabled = false;
                entry.IsEnabled = true;
                entry.CursorPosition = 0;
                if (entry.Text != null)
                    entry.SelectionLength = entry.Text.Length;
                entry.Focus();
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                Entry entry = (Entry)obj;

                entry.IsEnabled = false;
                entry.IsEnabled = true;
                entry.CursorPosition = 0;
                if (entry.Text != null)
                    entry.SelectionLength = entry.Text.Length;
                // On iOS, Focus is requested 100 ms after the selection is set; the Android path
                // focuses at once.
                await Task.Delay(100);
                entry.Focus();
            }

            IsControlEnable = true;
            IsBusy = false;
            (NewProductCompletedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Inserts all parsed rows in one call and reloads the whole list only when the database
        /// reports rows inserted; no check is made against lines already listed, so an imported
        /// barcode that is already present becomes an extra line.
        /// </summary>
        private async Task ImportToExcelSave(List<BarcodeItemsModel> lstBarcode)
        {
            int result = await database.InsertAllAsync(lstBarcode);

            if (result > 0)
            {
                OnAppearing();
            }
        }

        /// <summary>
        /// Applies a scanner result the same way NewProductCompleted applies entry text, without
        /// any entry to refocus, and records any exception with App Center instead of letting it
        /// propagate.
        /// </summary>
        private async Task ScannerResultReceived(string scanResult)
        {
            try
            {
                // A null or empty result is ignored; the barcode is used untrimmed throughout this
                // path.
                if (!string.IsNullOrEmpty(scanResult))
                {
                    if (SelectedHeader.IsInspection == "Y" && SearchResult.FirstOrDefault((i) => i.Barcode == scanResult) == null)
                    {
                        TranslateExtension inspectMessageText = new TranslateExtension
                        {
                            Text = AppResources.InspectWarning
                        };
                        await DisplayAlert(scanResult, inspectMessageText.Text);

                        return;

                    }
                    if (Settings.IsScanDuplicate)
                    {
                        // The list is scrolled toward the end where the new line will appear
                        // before it is inserted; NewItemInsert then scrolls to the new line
                        // itself.
                        switch (Settings.NewBarcodePosition)
                        {
                            case (int)NewBarcodePosition.Top:
                                _collectionView.ScrollTo(0, -1, ScrollToPosition.Start, false);
                                break;

                            case (int)NewBarcodePosition.Bottom:
                                _collectionView.ScrollTo(_searchResult.Count - 1, -1, ScrollToPosition.Start, false);
                                break;
                        }

                        await NewItemInsert(scanResult);
                    }
                    else
                    {
                        // Looks up an existing line by exact barcode match, so an untrimmed result
                        // differing only by spaces counts as a new barcode.
                        ProductListItem pl = _searchResult.FirstOrDefault((i) => i.Barcode == scanResult);
                        if (pl is null)
                        {
                            switch (Settings.NewBarcodePosition)
                            {
                                case (int)NewBarcodePosition.Top:
                                    _collectionView.ScrollTo(0, -1, ScrollToPosition.Start, false);
                                    break;

                                case (int)NewBarcodePosition.Bottom:
                                    _collectionView.ScrollTo(_searchResult.Count - 1, -1, ScrollToPosition.Start, false);
                                    break;
                            }

                            await NewItemInsert(scanResult);
                        }
                        else
                        {
                            // Same duplicate-count rule as the entry path: add one, stamp scan and
                            // modify times, and mark the line so it is stored.
                            if (Settings.IsScanDuplicateCount)
                            {
                                pl.ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                pl.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                pl.ScanStatus = "UPDATE";
                                pl.OrderQty = pl.OrderQty + 1;
                            }

                            await OrderQtyEntryTextChanged(pl);

                            _collectionView.ScrollTo(pl, -1, ScrollToPosition.Start, false);
                            SelectedItem = pl;
                        }
                    }


                    // The inspection counters are refreshed the same way as after an entry scan.
                    if (SelectedHeader.IsInspection == "Y")
                    {
                        ScanButtonName = $"Scan ({SearchResult.Where((i) => i.ScanDate != "").Count()})";
                        PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{SearchResult.Where((i) => i.ScanDate != "").Count().ToString()}) {SelectedHeader.Title}";
                    }
                }
            }
            catch (Exception ep)
            {
                Crashes.TrackError(ep);
            }
        }
        /// <summary>
        /// Builds a new line from the scanned barcode, filling name, location and extra info from
        /// the barcode master when a matching record exists, stores it, and lists it only when the
        /// insert returns a positive value.
        /// </summary>
        private async Task<int> NewItemInsert(string scanResult)
        {
            int result = -1;

            try
            {
                string barcodeName = string.Empty;
                string location = string.Empty;
                string addInfo = string.Empty;

                // When the master has no record for the barcode, the line keeps empty name,
                // location and extra info.
                BarcodeModel modelInfo = await database.GetBarcodeAsync(scanResult);
                if (modelInfo != null)
                {
                    barcodeName = modelInfo.BarcodeName;
                    location = modelInfo.Location;
                    addInfo = modelInfo.AddInfo;
                }

                // A new line always starts at quantity 1 and instruction quantity 0, with scan and
                // modify times set to the same current timestamp.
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
                    AddInfo = addInfo
                };

                // The value InsertAsync returns becomes the list item's ID below, and a value of
                // zero or less means the line is not listed.
                result = await database.InsertAsync(barcodeItemsModel);

                if (result > 0)
                {
                    ProductListItem model = new ProductListItem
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
                        AddInfo = addInfo
                    };


                    // Top puts the line at index 0 and Bottom appends it, matching the scroll done
                    // by ScannerResultReceived before the insert.
                    switch (Settings.NewBarcodePosition)
                    {
                        case (int)NewBarcodePosition.Top:
                            _searchResult.Insert(0, model);
                            break;

                        case (int)NewBarcodePosition.Bottom:
                            _searchResult.Add(model);
                            break;
                    }

                    _collectionView.ScrollTo(model, -1, ScrollToPosition.Start, false);
                    SelectedItem = model;

                    // The header's count and title change only in memory here; OnAppearing later
                    // resets the count from the stored rows.
                    SelectedHeader.ItemCount = SelectedHeader.ItemCount + 1;
                    PageTitle = SelectedHeader.DisplayName;
                }
            }
            catch (Exception ep)
            {
                Crashes.TrackError(ep);
            }

            // The total is recomputed even when the insert failed or threw, so it always reflects
            // the current list.
            ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();

            // Returns -1 when an exception was caught, otherwise the insert's own result.
            return result;
        }

        /// <summary>
        /// Most updates take the header's DisplayName, but in inspection mode the scan paths and
        /// OnAppearing overwrite it with the total and scanned counts.
        /// </summary>
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        /// <summary>
        /// Must be set before OnAppearing or any scan, import or push runs, since each reads its ID
        /// without a null check.
        /// </summary>
        public BarcodeHeaderModel SelectedHeader
        {
            get => _selectedHeader;
            set { SetProperty(ref _selectedHeader, value); }
        }

        public bool IsAbleCamera
        {
            get => _isAbleCamera;
            set => SetProperty(ref _isAbleCamera, value);
        }

        public bool IsEnableKeyboard
        {
            get => _isEnableKeyboard;
            set => SetProperty(ref _isEnableKeyboard, value);
        }

        public int MainGridRowHeightForCamera
        {
            get => _mainGridRowHeightForCamera;
            set => SetProperty(ref _mainGridRowHeightForCamera, value);
        }

        /// <summary>
        /// LineItemDelete acts on this item, and the scan and edit paths set it to the line they
        /// touched.
        /// </summary>
        public ProductListItem SelectedItem
        {
            get => _selectedItem;
            set { SetProperty(ref _selectedItem, value); }
        }

        /// <summary>
        /// Bound to the entry's text; NewProductCompleted reads it after the entry completes.
        /// </summary>
        public string NewProduct
        {
            get => _newProduct;
            set => SetProperty(ref _newProduct, value);
        }

        public string ScannerStatus
        {
            get => _scannerStatus;
            set => SetProperty(ref _scannerStatus, value);
        }

        public Color ScannerStatusColor
        {
            get => _scannerStatusColor;
            set => SetProperty(ref _scannerStatusColor, value);
        }

        /// <summary>
        /// Exposes the same instance as _searchResult, so the page binds to the list this class
        /// edits and sorts.
        /// </summary>
        public ObservableRangeCollection<ProductListItem> SearchResult => _searchResult;
        /// <summary>
        /// Changing this alone does not refresh any button; the commands re-read it only when
        /// ChangeCanExecute is called.
        /// </summary>
        public bool IsControlEnable
        {
            get => _isControlEnable;
            set => SetProperty(ref _isControlEnable, value);
        }

        public int BarcodeScanButtonHeight
        {
            get => _barcodeScanButtonHeight;
            set => SetProperty(ref _barcodeScanButtonHeight, value);
        }

        public string ScanButtonName
        {
            get => _scanButtonName;
            set => SetProperty(ref _scanButtonName, value);
        }

        /// <summary>
        /// Assigned by the page; used to scroll to inserted or raised lines and handed to the edit
        /// popup, so scans and edits need it set first.
        /// </summary>
        public CollectionView _collectionView;

        public double _scanCount4EA;

        /// <summary>
        /// This is the total of OrderQty over all listed lines, refreshed after a load, an insert,
        /// a saved quantity or a delete.
        /// </summary>
        public double ScanCount4EA
        {
            get => _scanCount4EA;
            set => SetProperty(ref _scanCount4EA, value);
        }
    }


}
