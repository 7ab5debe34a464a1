// Stands in for Plugin.BLE's entry point (CrossBluetoothLE) and the phone's Bluetooth adapter: Bluetooth is
// on, and the only device in range is the KDC280 barcode scanner (see KDC280.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal sealed class BluetoothLE : IBluetoothLE
    {
        public BluetoothState State => BluetoothState.On;

        public bool IsAvailable => true;

        public bool IsOn => State == BluetoothState.On;

        public IAdapter Adapter { get; } = new Adapter();

#pragma warning disable CS0067 // Bluetooth stays on here, so the state never changes.
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
#pragma warning restore CS0067
    }

    internal sealed class Adapter : IAdapter
    {
        private CancellationTokenSource scanCancel;

        public bool IsScanning { get; private set; }

        public int ScanTimeout { get; set; } = 10000;

        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

#pragma warning disable CS0067 // The scanner never goes out of range here, so a connection is never lost.
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
#pragma warning restore CS0067

        public event EventHandler ScanTimeoutElapsed;

        /// <summary>
        /// Reports the scanner (when it is not connected and passes the filters), then scans until
        /// ScanTimeout elapses or the scan is stopped or cancelled.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (IsScanning)
            {
                return;
            }
            IsScanning = true;
            scanCancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            try
            {
                var scanner = KDC280.Device;
                // A connected scanner no longer advertises, so a scan does not find it.
                if (scanner.State != DeviceState.Connected
                    && (serviceUuids == null || serviceUuids.Length == 0 || serviceUuids.Contains(KDC280.ServiceId))
                    && (deviceFilter == null || deviceFilter(scanner)))
                {
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = scanner });
                }
                await Task.Delay(ScanTimeout, scanCancel.Token);
                ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                IsScanning = false;
                scanCancel.Dispose();
                scanCancel = null;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            scanCancel?.Cancel();
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!(device is KDC280 scanner))
            {
                throw new DeviceConnectionException(device.Id, device.Name, "Device is not in range.");
            }
            if (scanner.State != DeviceState.Connected)
            {
                scanner.State = DeviceState.Connected;
                DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = scanner });
            }
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (deviceGuid != KDC280.DeviceId)
            {
                throw new DeviceConnectionException(deviceGuid, string.Empty, "Device " + deviceGuid + " is not in range.");
            }
            await ConnectToDeviceAsync(KDC280.Device, connectParameters, cancellationToken);
            return KDC280.Device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is KDC280 scanner && scanner.State == DeviceState.Connected)
            {
                scanner.State = DeviceState.Disconnected;
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = scanner });
            }
            return Task.CompletedTask;
        }

        public IReadOnlyList<IDevice> GetKnownDevicesByIds(Guid[] ids)
        {
            var known = new List<IDevice>();
            if (ids.Contains(KDC280.DeviceId))
            {
                known.Add(KDC280.Device);
            }
            return known;
        }
    }
}
