/*
 * Lets the user connect to a listed Bluetooth device, drop the connection or cancel. Each handler
 * awaits the matching BluetoothScannerViewModel call and only then dismisses with a null result,
 * so the view model's work ends before the popup closes.
 */
using System;
using System.Linq;
using BarcodeScanner.ViewModels;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// The scanner search popup. Its BindingContext is a BluetoothScannerViewModel; every choice
    /// closes the popup.
    /// </summary>
    public partial class BluetoothScannerSearchPage : Popup
    {
        public BluetoothScannerSearchPage()
        {
            InitializeComponent();
        }

        private BluetoothScannerViewModel ViewModel => (BluetoothScannerViewModel)BindingContext;

        private async void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is empty or holds no IDevice, such as a cleared one, does nothing
            // and keeps the popup open.
            if (e.CurrentSelection.FirstOrDefault() is IDevice device)
            {
                await ViewModel.Connect(device);
                Dismiss(null);
            }
        }

        private async void Disconnect_Clicked(object sender, EventArgs e)
        {
            await ViewModel.DisConnect();
            Dismiss(null);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ViewModel.Close();
            Dismiss(null);
        }
    }
}
