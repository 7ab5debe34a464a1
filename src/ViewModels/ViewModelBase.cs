/*
 * Supplies change notification for view models. SetProperty writes a backing field and raises
 * PropertyChanged only when the value differs, and IsBusy and IsControlEnable both use it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification, the busy flag and the flag that
    /// every command's CanExecute reads.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool _isBusy = false;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        bool _isControlEnable = true;
        public bool IsControlEnable
        {
            get => _isControlEnable;
            set => SetProperty(ref _isControlEnable, value);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so setting the same value raises nothing and
            // returns false.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            // CallerMemberName fills propertyName, so a call from the IsBusy setter raises the
            // event for "IsBusy".
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Task DisplayAlert(string title, string message)
        {
            // Needs Application.Current.MainPage to be set; the task finishes when the single OK
            // button is pressed.
            return Application.Current.MainPage.DisplayAlert(title, message, "OK");
        }
    }
}
