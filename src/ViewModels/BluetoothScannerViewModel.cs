using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// The scanner search popup: lists the known scanner and the devices a scan finds, and reports
    /// the user's choice through ConnectEvent or DisConnectEvent. The page's view model does the
    /// connecting and disconnecting.
    /// </summary>
    public class BluetoothScannerViewModel : ViewModelBase
    {
        private readonly IBluetoothLE _bluetoothLe;
        private readonly IAdapter _adapter;
        private bool _isScanning;

        public Action<IDevice> ConnectEvent;
        public Action DisConnectEvent;

        public ICommand ScanCommand { get; }

        public BluetoothScannerViewModel(IBluetoothLE bluetoothLe, IAdapter adapter, IDevice device)
        {
            _bluetoothLe = bluetoothLe;
            _adapter = adapter;

            // The known device (the one held, or the one saved last) is offered without a scan.
            if (device != null)
            {
                Devices.Add(device);
            }

            _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;

            ScanCommand = new Command(async () => await Scan());
        }

        public ObservableCollection<IDevice> Devices { get; } = new ObservableCollection<IDevice>();

        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        /// <summary>
        /// Starts a scan, or stops the running one. The scan ends by itself after the adapter's
        /// ScanTimeout.
        /// </summary>
        private async Task Scan()
        {
            if (IsScanning)
            {
                await _adapter.StopScanningForDevicesAsync();
                return;
            }

            if (!_bluetoothLe.IsOn)
            {
                await DisplayAlert("Bluetooth", "BLE is off. Turn it on!");
                return;
            }

            IsScanning = true;
            try
            {
                await _adapter.StartScanningForDevicesAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            IsScanning = false;
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The known device is listed once, even when the scan finds it again.
                if (!Devices.Any(i => i.Id == e.Device.Id))
                {
                    Devices.Add(e.Device);
                }
            });
        }

        public async Task Connect(IDevice device)
        {
            await Close();
            ConnectEvent?.Invoke(device);
        }

        public async Task DisConnect()
        {
            await Close();
            DisConnectEvent?.Invoke();
        }

        /// <summary>
        /// Stops a running scan and stops listening to the adapter, since the popup is closing.
        /// </summary>
        public async Task Close()
        {
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;

            if (IsScanning)
            {
                await _adapter.StopScanningForDevicesAsync();
            }
        }
    }
}
