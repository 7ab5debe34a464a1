// Stands in for a KDC280 Bluetooth barcode scanner as Plugin.BLE shows it: one service holding a write
// characteristic (commands to the scanner) and a notify characteristic (scanned barcodes from it).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// The scanner. Test hook: KDC280.PullTrigger("4901234567894") plays the user scanning a barcode.
    /// </summary>
    public sealed class KDC280 : IDevice
    {
        public static readonly Guid DeviceId = new Guid("00000000-0000-0000-0000-0a1b2c3d4e5f");

        public static readonly Guid ServiceId = new Guid("5f4e3d2c-1b0a-4f6e-8d7c-0a1b2c3d4e5f");

        private readonly ScannerService service;
        private DeviceState state;

        private KDC280()
        {
            service = new ScannerService(this);
        }

        /// <summary>The one scanner in range.</summary>
        public static KDC280 Device { get; } = new KDC280();

        public Guid Id => DeviceId;

        public string Name => "KDC280";

        /// <summary>Set by the adapter; a disconnect also stops the updates of the notify characteristic.</summary>
        public DeviceState State
        {
            get => state;
            internal set
            {
                state = value;
                if (value != DeviceState.Connected)
                {
                    service.Notify.StopUpdates();
                }
            }
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (State != DeviceState.Connected)
            {
                throw new InvalidOperationException("Device is not connected.");
            }
            return Task.FromResult<IReadOnlyList<IService>>(new List<IService> { service });
        }

        public void Dispose()
        {
            CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(this);
        }

        /// <summary>
        /// Test hook: the user pulls the trigger on a scanned barcode. When the scanner is connected and
        /// updates were started on its notify characteristic, that characteristic's value becomes the
        /// UTF-8 bytes of barcode + CR LF and ValueUpdated is raised (on the caller's thread).
        /// Returns whether the barcode was sent.
        /// </summary>
        public static bool PullTrigger(string barcode)
        {
            return Device.service.Notify.Send(Encoding.UTF8.GetBytes(barcode + "\r\n"));
        }
    }

    internal sealed class ScannerService : IService
    {
        public ScannerService(KDC280 device)
        {
            Write = new ScannerCharacteristic(this, device, CharacteristicPropertyType.WriteWithoutResponse | CharacteristicPropertyType.Write);
            Notify = new ScannerCharacteristic(this, device, CharacteristicPropertyType.Notify);
        }

        public ScannerCharacteristic Write { get; }

        public ScannerCharacteristic Notify { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(new List<ICharacteristic> { Write, Notify });
        }

        public void Dispose()
        {
            // Nothing native to release.
        }
    }

    internal sealed class ScannerCharacteristic : ICharacteristic
    {
        private readonly KDC280 device;
        private bool updating;

        public ScannerCharacteristic(IService service, KDC280 device, CharacteristicPropertyType properties)
        {
            Service = service;
            this.device = device;
            Properties = properties;
        }

        public CharacteristicPropertyType Properties { get; }

        public byte[] Value { get; private set; } = new byte[0];

        public bool CanWrite => (Properties & (CharacteristicPropertyType.Write | CharacteristicPropertyType.WriteWithoutResponse)) != 0;

        public bool CanUpdate => (Properties & (CharacteristicPropertyType.Notify | CharacteristicPropertyType.Indicate)) != 0;

        public IService Service { get; }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (!CanWrite)
            {
                throw new InvalidOperationException("Characteristic does not support write.");
            }
            CheckConnected();
            Value = data;
            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            if (!CanUpdate)
            {
                throw new InvalidOperationException("Characteristic does not support update.");
            }
            CheckConnected();
            updating = true;
            return Task.CompletedTask;
        }

        internal void StopUpdates()
        {
            updating = false;
        }

        internal bool Send(byte[] data)
        {
            if (device.State != DeviceState.Connected || !updating)
            {
                return false;
            }
            Value = data;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            return true;
        }

        private void CheckConnected()
        {
            if (device.State != DeviceState.Connected)
            {
                throw new InvalidOperationException("Device is not connected.");
            }
        }
    }
}
