/*
 * Drives the page that lists user-defined barcode columns: it loads them from the shared
 * BarcodeDatabase instance into SearchResult and offers commands to refresh, add, edit and delete.
 * Each command's CanExecute reads IsControlEnable, so a running operation turns the flag off,
 * calls ChangeCanExecute, and turns it back on when done. Adding and editing open a
 * BarcodeAddColumnsPopup whose ClosedEvent triggers a full reload from the database. Deleting
 * removes the row from the list only after the database reports it gone.
 */
using BarcodeScanner.Data;
using BarcodeScanner.Models;
using BarcodeScanner.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeAddColumnsViewModel : ViewModelBase
    {
        #region Properties
        bool _isRefreshing;
        public ICommand RefreshCommand { get; }
        public ICommand NewColumnCommand { get; }
        public ICommand EditTappedCommand { get; }
        public ICommand DeleteTappedCommand { get; }

        /// <summary>
        /// The bound list is refilled in place by every load (Clear, then AddRange), so the view
        /// keeps the same collection object.
        /// </summary>
        ObservableRangeCollection<BarcodeAddColumnModel> _searchResult = new ObservableRangeCollection<BarcodeAddColumnModel>();
        bool _isControlEnable = true;

        public BarcodeAddColumnsViewModel()
        {
            NewColumnCommand = new Command(async () => await NewColumn(), () => IsControlEnable);
            RefreshCommand = new Command(async () => await RefreshAsync(), () => IsControlEnable);
            EditTappedCommand = new Command<BarcodeAddColumnModel>(async (obj) => await EditTapped(obj), (BarcodeAddColumnModel obj) => IsControlEnable);
            DeleteTappedCommand = new Command<BarcodeAddColumnModel>(async (obj) => await DeleteTapped(obj), (BarcodeAddColumnModel obj) => IsControlEnable);
            // The first load is queued on the main thread because a constructor cannot await; it
            // fills the list with a single Reset notification.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var instance = await BarcodeDatabase.Instance;

                _searchResult.Clear();
                _searchResult.AddRange(await instance.GetBarcodeColumnAsync(), System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            });


        }
        private async Task EditTapped(BarcodeAddColumnModel obj)
        {
            // IsControlEnable must change before ChangeCanExecute, since the command's CanExecute
            // reads it; in the other order the command would still report the old state.
            IsControlEnable = false;
            IsBusy = true;
            (EditTappedCommand as Command).ChangeCanExecute();

            BarcodeAddColumnsPopup popUp = new BarcodeAddColumnsPopup(obj);
            // A fresh popup is created on each tap, so this subscription belongs to that popup
            // alone.
            popUp.ClosedEvent += NewClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(popUp);

            // ShowPopupAsync completes once the popup is dismissed, so the controls come back only
            // after it has closed.
            IsControlEnable = true;
            IsBusy = false;
            (EditTappedCommand as Command).ChangeCanExecute();


        }
        /// <summary>
        /// While the confirmation is shown, controls are disabled so a second tap cannot delete
        /// again.
        /// </summary>
        private async Task DeleteTapped(BarcodeAddColumnModel obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (DeleteTappedCommand as Command).ChangeCanExecute();

            TranslateExtension deleteQuestionTranslateExtension = new TranslateExtension();
            deleteQuestionTranslateExtension.Text = Resources.AppResources.DeleteQuestion;

            // A false answer (CANCEL) skips the delete and goes straight to re-enabling the
            // controls.
            var answer = await Application.Current.MainPage.DisplayAlert("Delete", deleteQuestionTranslateExtension.Text, "OK", "CANCEL");
            if (answer)
            {

                // DeleteAsync is given the row's ID, and its result is compared with zero; only a
                // count above zero removes obj from the list, so a zero result leaves the view
                // unchanged.
                if (await (await BarcodeDatabase.Instance).DeleteAsync<BarcodeAddColumnModel>(obj.ID) > 0)
                {
                    _searchResult.Remove(obj);
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (DeleteTappedCommand as Command).ChangeCanExecute();


        }
        private async Task RefreshAsync()
        {
            IsControlEnable = false;
            IsBusy = true;
            IsRefreshing = true;
            (RefreshCommand as Command).ChangeCanExecute();

            var instance = await BarcodeDatabase.Instance;

            _searchResult.Clear();
            // Unlike the constructor, this refill raises an Add notification instead of Reset.
            _searchResult.AddRange(await instance.GetBarcodeColumnAsync(), System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            IsControlEnable = true;
            IsBusy = false;
            IsRefreshing = false;
            (RefreshCommand as Command).ChangeCanExecute();

        }
        private async Task NewColumn()
        {
            IsControlEnable = false;
            IsBusy = true;
            (NewColumnCommand as Command).ChangeCanExecute();

            BarcodeAddColumnsPopup popUp = new BarcodeAddColumnsPopup();
            popUp.ClosedEvent += NewClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(popUp);

            IsControlEnable = true;
            IsBusy = false;
            (NewColumnCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// The model passed in obj is not used; the whole column list is reloaded from the database
        /// instead, queued on the main thread because the reload changes the bound collection.
        /// </summary>
        private void NewClosedEvent(BarcodeAddColumnModel obj)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var instance = await BarcodeDatabase.Instance;

                _searchResult.Clear();
                _searchResult.AddRange(await instance.GetBarcodeColumnAsync(), System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            });
        }

        public bool IsControlEnable { get => _isControlEnable; set => SetProperty(ref _isControlEnable, value, "IsControlEnable"); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value, "IsRefreshing"); }

        public ObservableRangeCollection<BarcodeAddColumnModel> SearchResult { get => _searchResult; set => SetProperty(ref _searchResult, value, "SearchResult"); }

        #endregion
    }
}
