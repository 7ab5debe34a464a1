/*
 * Backs the screen that lists scan lists (header rows) for a date range and keeps SearchResult in
 * step with the database. The constructor wires the commands and queues an initial load on the
 * main thread, which is also where the database field is assigned; Search and RefreshAsync repeat
 * the same date-range query. Opening, adding and editing lists hand off to pages or popups, whose
 * closing events come back into Closed, ClosedNewEvent and ClosedEditEvent to patch the list in
 * place, using SelectedItem to locate the row. The search, refresh, backup, export, tap, new and
 * edit handlers clear IsControlEnable while they run and call ChangeCanExecute so their controls
 * disable, then restore both.
 */
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeHeaderListViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned only inside the main-thread callback queued by the constructor, so handlers
        /// that query it rely on that callback having run first.
        /// </summary>
        BarcodeDatabase database;

        /// <summary>
        /// Public and never assigned here; the owning page must set it before a row tap or a new or
        /// edit popup, since LineItemTapped pushes pages and HeaderNew and HeaderEdit show popups
        /// through it.
        /// </summary>
        public INavigation Navigation;
        public ICommand NewListCompletedCommand { get; private set; }
        public ICommand HeaderEditCommand { get; private set; }
        public ICommand HeaderNewCommand { get; private set; }
        public ICommand HeaderDeleteCommand { get; private set; }
        public ICommand ScannerSettingCommand { get; private set; }
        public ICommand ItemsImportCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }
        public ICommand BackupCommand { get; private set; }
        public ICommand BarcodeMasterCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand SearchCommand { get; }
        public ICommand LineItemTappedCommand { get; }

        /// <summary>
        /// Backing list for the rows on screen; the constructor, Search and RefreshAsync refill it
        /// in place rather than replacing it, so the bound view keeps the same instance.
        /// </summary>
        private ObservableRangeCollection<BarcodeHeaderModel> _searchResult = new ObservableRangeCollection<BarcodeHeaderModel>();

        BarcodeHeaderModel _selectedItem;
        bool _isRefreshing;
        string _newListTitle;
        string _groupName;
        /// <summary>
        /// Set from outside, like Navigation; NewListCompleted, HeaderEdit and ClosedNewEvent drive
        /// scrolling and selection through it, so it must be assigned before they run.
        /// </summary>
        public CollectionView _collectionView;
        DateTime _dateFrom;
        DateTime _dateTo;


        public ObservableRangeCollection<BarcodeHeaderModel> SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }

        public string NewListTitle
        {
            get => _newListTitle;
            set => SetProperty(ref _newListTitle, value);
        }
        public string GroupName
        {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }
        /// <summary>
        /// Anchor for in-place updates: Closed and ClosedEditEvent overwrite the element at
        /// SelectedItem's index, so it must still reference an object in SearchResult when they
        /// run.
        /// </summary>
        public BarcodeHeaderModel SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Only the date part reaches the queries, because every load formats it with yyyy-MM-dd.
        /// </summary>
        public DateTime DateFrom
        {
            get => _dateFrom;
            set => SetProperty(ref _dateFrom, value);
        }

        public DateTime DateTo
        {
            get => _dateTo;
            set => SetProperty(ref _dateTo, value);
        }

        public BarcodeHeaderListViewModel()
        {
            // Commands given a can-execute lambda read IsControlEnable, and a command re-reads it
            // only when ChangeCanExecute is called on that specific command.
            HeaderEditCommand = new Command<BarcodeHeaderModel>(async (obj) => await HeaderEdit(obj), (obj) =>  IsControlEnable);
            HeaderNewCommand = new Command(async () => await HeaderNew(), () => IsControlEnable);
            HeaderDeleteCommand = new Command<int>(async (obj) => await HeaderDelete(obj));
            NewListCompletedCommand = new Command(async () => await NewListCompleted());
            ScannerSettingCommand = new Command<string>((obj) => ScannerSetting(obj));
            ItemsImportCommand = new Command(() => ItemsImport());
            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => IsControlEnable);
            BackupCommand = new Command(async () => await Backup(), () => IsControlEnable);
            BarcodeMasterCommand = new Command(async () => await BarcodeMaster(), () => IsControlEnable);
            RefreshCommand = new Command(async () => await RefreshAsync(), () => IsControlEnable);
            SearchCommand = new Command(async () => await Search(), () => IsControlEnable);
            LineItemTappedCommand = new Command<BarcodeHeaderModel>(async (obj) => await LineItemTapped(obj), (obj) => IsControlEnable);


            // Default search window runs from 14 days before now through today.
            _dateFrom = DateTime.Now.AddDays(-14);
            _dateTo = DateTime.Now;


            // Deferred to the main thread because SearchResult is bound to the UI; the constructor
            // returns before the database is resolved and the first list is loaded.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
                SearchResult.Clear();
                // Reset makes the range insert raise a single collection-reset notification
                // instead of one per row.
                SearchResult.AddRange(await database.GetDataMainListAsync<BarcodeHeaderModel>(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd")), System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            });
        }
        /// <summary>
        /// 바코드 상세 화면 이동
        /// </summary>
        async Task LineItemTapped(BarcodeHeaderModel obj)
        {
            // Disabling before the permission prompt and the page push stops a second tap from
            // starting another navigation while this one is awaited.
            IsControlEnable = false;
            (LineItemTappedCommand as Command).ChangeCanExecute();

            // Remembered so Closed can later write the refreshed row back to this position.
            SelectedItem = obj;
            if(await PermissionMethods.AskForRequiredCameraPermission())
            {
                // The configured scanner device value picks the detail page; a value other than
                // the four checked here opens nothing but still re-enables the controls.
                if(Settings.ScannerDevice == "10")
                {
                    var detailView = new BarcodeLineItemView2(obj);
                    // Routes the page's Closed event to this view model's Closed, which recounts
                    // the items for the header.
                    detailView.Closed += Closed;
                    await Navigation.PushAsync(detailView);
                }
                else if (Settings.ScannerDevice == "20")
                {
                    var detailView = new BarcodeLineItemHIDPage(obj);
                    detailView.Closed += Closed;
                    await Navigation.PushAsync(detailView);
                }
                else if(Settings.ScannerDevice == "30" || Settings.ScannerDevice == "40")
                {
                    var detailView = new BarcodeLineItemBLEPage(obj);
                    detailView.Closed += Closed;
                    await Navigation.PushAsync(detailView);
                }
            }
            else
            {
                // Permission denied: sends the user to the app's system settings instead of
                // opening a page.
                DependencyService.Get<Interfaces.IPermissionSettingsService>().OpenAppSettings();
            }

            IsControlEnable = true;
            (LineItemTappedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// async void because it serves as an event handler; exceptions are caught inside and
        /// reported to crash tracking instead of escaping to the caller.
        /// </summary>
        public async void Closed(BarcodeHeaderModel item)
        {
            if (item == null) return;

            try
            {
                // Only headers still present in the list are refreshed; a header no longer in
                // SearchResult is ignored.
                var find = SearchResult.FirstOrDefault(t => t.ID == item.ID);
                if (find != null)
                {
                    // Both counts are recomputed from the item table for this header, since the
                    // detail page may have added or scanned items.
                    var rowCount = await database.ExecuteScalarRowCountAsync<BarcodeItemsModel>(item.ID);
                    var scanCount = await database.ExecuteScalarScanRowCountAsync<BarcodeItemsModel>(item.ID);

                    // A new object is built rather than mutating the old one so that the indexed
                    // assignment below raises a replace notification and the row redraws with the
                    // new counts.
                    var newItem = new BarcodeHeaderModel()
                    {
                        ID = item.ID,
                        Title = item.Title,
                        ItemCount = rowCount,
                        ScanCount = scanCount,
                        HeaderDate = item.HeaderDate,
                        CreateDate = item.CreateDate,
                        GroupName = item.GroupName,
                        IsInspection = item.IsInspection
                    };

                    // Position comes from SelectedItem, set in LineItemTapped; if it is not in the
                    // list, IndexOf gives -1 and the indexer throws ArgumentOutOfRangeException,
                    // caught below. Example: tapping the third row stores it at index 2, and the
                    // rebuilt header replaces index 2.
                    SearchResult[SearchResult.IndexOf(SelectedItem)] = newItem;
                    // Points SelectedItem at the replacement so a later Closed or edit finds the
                    // row again.
                    SelectedItem = newItem;
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// 바코드 헤더 검색
        /// </summary>
        async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();

            SearchResult.Clear();
            // Same date-range query as the constructor, using the current DateFrom and DateTo.
            SearchResult.AddRange(await database.GetDataMainListAsync<BarcodeHeaderModel>(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd")), System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

            IsControlEnable = true;
            IsBusy = false;
            (SearchCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Pull to refresh 화면 리스트 초기화
        /// </summary>
        async Task RefreshAsync()
        {
            IsControlEnable = false;
            IsBusy = true;
            IsRefreshing = true;
            (RefreshCommand as Command).ChangeCanExecute();

            SearchResult.Clear();
            SearchResult.AddRange(await database.GetDataMainListAsync<BarcodeHeaderModel>(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd")), System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

            IsControlEnable = true;
            IsBusy = false;
            IsRefreshing = false;
            (RefreshCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// 상품 마스터 화면 이동
        /// </summary>
        async Task BarcodeMaster()
        {
            // Uses the application's main page navigation rather than the Navigation field, so it
            // does not depend on the owning page setting that field.
            await Application.Current.MainPage.Navigation.PushAsync(new BarcodeMasterView());
        }



        /// <summary>
        /// 상품정보 DB에 저장
        /// </summary>
        private async Task ImportBarcodeSave(List<BarcodeModel> lstBarcode)
        {
            try
            {
                // InsertAllAsync returns the number of rows written; the alert appears only when
                // at least one was inserted, so an empty list shows nothing.
                int insertedRows = await database.InsertAllAsync(lstBarcode);
                if (insertedRows > 0)
                {
                    System.Console.WriteLine("ok");
                    await Application.Current.MainPage.DisplayAlert("Import Barcodes", $"Count : {insertedRows}", "OK");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DB파일 백업
        /// </summary>
        private async Task Backup()
        {
            IsControlEnable = false;
            IsBusy = true;
            (BackupCommand as Command).ChangeCanExecute();

            // DBToExport yields a file path; sharing is attempted only if a file actually exists
            // there.
            var filename = await ExportToShare.Instance.DBToExport();
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    ShareFileRequest request = new ShareFileRequest();
                    request.Title = "DB File";
                    request.File = new ShareFile(filename);
                    // A share failure is shown as an alert, and the flags are still restored
                    // below.
                    await Share.RequestAsync(request);
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (BackupCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// 상품 마스터 Import Excel
        /// </summary>
        private void ItemsImport()
        {
            System.Console.WriteLine("상품마스터 import");
        }

        /// <summary>
        /// Export to Excel
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            // Each guard below returns early and so must restore IsControlEnable, IsBusy and the
            // can-execute state itself, because the return skips the restore at the end.
            if(Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                var msg = new TranslateExtension() { Text = AppResources.InternetCheck };
                await DisplayAlert("No internet", msg.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            if(!Settings.IsSubValid)
            {
                // Without a valid subscription the total scan count is checked: 50 scans passes,
                // while 51 stops the export with a warning that includes the count.
                int limitedCount = await database.GetBarcodeScanCountAsync();
                if (limitedCount > 50)    //무료 사용자는 50개
                {
                    var msg = $"{new TranslateExtension() { Text = AppResources.FreeWarning }.Text} \n\nCount : {limitedCount}";
                    await DisplayAlert("No Valid", msg);
                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    return;
                }
            }
            if (! await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<Interfaces.IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // An empty visible list ends the export, although the data exported below is queried
            // from the database by date range rather than taken from SearchResult.
            if(SearchResult.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // Scan data is fetched for the same DateFrom to DateTo window the list uses.
            var data = await database.GetDataBarcodeScanListAsync(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"));
            var filename = await ExportToShare.Instance.ToExcel(data);
            // A null or empty path, or a path with no file, ends the export without sharing.
            if (!string.IsNullOrEmpty(filename))
            {
                if (System.IO.File.Exists(filename))
                {
                    // On Android the file goes to a platform service together with the spreadsheet
                    // MIME type instead of the share sheet used on other platforms.
                    if(Device.RuntimePlatform == Device.Android)
                    {
                        try
                        {
                            DependencyService.Get<Interfaces.IShareFilePermission>().GrantPermission(filename, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                        }
                        catch(Exception ex)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                        }
                    }
                    else
                    {
                        try
                        {
                            ShareFileRequest request = new ShareFileRequest();
                            request.Title = "Scan List";
                            request.File = new ShareFile(filename);
                            await Share.RequestAsync(request);
                        }
                        catch (Exception ex)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                        }
                    }
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// The string parameter from the command is not used; it always opens the scanner settings
        /// page on the main page's navigation stack.
        /// </summary>
        private async void ScannerSetting(string e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ScannerSettingView());
        }

        /// <summary>
        /// 신규 리스트 추가
        /// </summary>
        private async Task NewListCompleted()
        {
            // A null or empty title does nothing.
            if (!string.IsNullOrEmpty(NewListTitle))
            {
                var newDate = DateTime.Now;
                var newItem = new BarcodeHeaderModel()
                {
                    Title = NewListTitle,
                    HeaderDate = newDate.ToString("yyyy-MM-dd"),
                    CreateDate = newDate,
                    GroupName = GroupName
                };
                // InsertAsync's result is taken as the new row id; a value above zero counts as
                // success and is copied into the model before it is shown.
                var id = await database.InsertAsync(newItem);
                if (id > 0)
                {
                    newItem.ID = id;
                    SearchResult.Add(newItem);
                    // Scrolls to and selects the new list so it is visible, which relies on
                    // _collectionView having been set.
                    _collectionView.ScrollTo(newItem, null, ScrollToPosition.MakeVisible, true);
                    _collectionView.SelectedItem = newItem;
                    // Inputs are cleared only after a successful insert, so a failed one keeps
                    // what the user typed.
                    GroupName = string.Empty;
                    NewListTitle = string.Empty;
                }
            }
        }

        /// <summary>
        /// 바코드 헤더 테이블 Edit 화면
        /// </summary>
        private async Task HeaderEdit(BarcodeHeaderModel obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (HeaderEditCommand as Command).ChangeCanExecute();

            SelectedItem = obj;
            // Selecting in the CollectionView as well keeps the on-screen highlight in step with
            // SelectedItem, which ClosedEditEvent later uses to find the row.
            _collectionView.SelectedItem = obj;

            // The list's rows carry no group name; the popup shows the one stored with the list.
            obj.GroupName = (await database.GetDataAsync<BarcodeHeaderModel>(obj.ID)).GroupName;
            var editView = new EditHeaderPage(obj, "EDIT");
            editView.ClosedEditEvent += ClosedEditEvent;
            // ShowPopupAsync completes when the popup is dismissed, so controls stay disabled for
            // the whole edit.
            await Navigation.ShowPopupAsync(editView);

            IsControlEnable = true;
            IsBusy = false;
            (HeaderEditCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// 바코드 헤더 테이블 insert 화면
        /// </summary>
        private async Task HeaderNew()
        {
            IsControlEnable = false;
            IsBusy = true;
            (HeaderNewCommand as Command).ChangeCanExecute();

            // NEW mode passes no model; the created header comes back only through the
            // ClosedNewEvent subscription.
            var page = new EditHeaderPage("NEW");
            page.ClosedNewEvent += ClosedNewEvent;
            await Navigation.ShowPopupAsync(page);

            IsControlEnable = true;
            IsBusy = false;
            (HeaderNewCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// 헤더 테이블 insert 화면 
        /// </summary>
        private void ClosedNewEvent(BarcodeHeaderModel item)
        {
            // A null item adds nothing; otherwise the header is appended at the end of the list,
            // scrolled into view and selected.
            if (item == null) return;

            try
            {
                SearchResult.Add(item);
                _collectionView.ScrollTo(item, null, ScrollToPosition.MakeVisible, true);
                _collectionView.SelectedItem = item;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// 헤더 테이블 edit 화면 
        /// </summary>
        private void ClosedEditEvent(BarcodeHeaderModel item)
        {
            if (item == null) return;

            try
            {
                // Replaces the row at SelectedItem's index, set by HeaderEdit, with the model from
                // the popup; an index of -1 throws and is reported instead of crashing.
                SearchResult[SearchResult.IndexOf(SelectedItem)] = item;
                SelectedItem = item;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// 바코드 헤더 테이블 delete
        /// </summary>
        private async Task HeaderDelete(int id)
        {
            System.Console.WriteLine("Delete : " + id.ToString());

            // Looked up by id in the visible list; a missing header, or an id of zero or less,
            // skips the confirmation and deletes nothing.
            var find = SearchResult.Where(i => i.ID == id).FirstOrDefault();
            SelectedItem = find;
            var delMsg = new TranslateExtension() { Text = AppResources.DeleteQuestion };

            // DisplayAlert with accept and cancel labels returns true only when OK is chosen.
            bool isDelete = (find != null && find.ID > 0) ? await Application.Current.MainPage.DisplayAlert("Delete", $"{delMsg.Text}\n{find.DisplayName}", "OK", "CANCEL") : false;
            if (isDelete)
            {
                // Child item rows are deleted first, then the header; the row leaves the list only
                // when the header delete reports at least one affected row.
                await database.ExecuteDeleteSubTableAsync<BarcodeItemsModel>(find.ID);
                if (await database.DeleteAsync<BarcodeHeaderModel>(find.ID) > 0)
                {
                    SearchResult.Remove(find);
                }
            }
        }
    }
}
