/*
 * Keeps the rows of one selected scan header in a bound observable collection. It changes them
 * from typed entries, from a Bluetooth LE barcode scanner, and through Excel import, sorting,
 * editing and deleting, and it can export the rows, share them or push them to a PC server.
 * Scanner notifications reach Characteristic_ValueUpdated, which turns the bytes into a barcode
 * and posts it to the main thread into ScannerResultReceived. Typed input goes through
 * NewProductCompleted. Both paths either add a row through NewItemInsert or raise an existing
 * row's quantity and save it through OrderQtyEntryTextChanged. Most handlers clear the shared
 * IsControlEnable flag first and restore it on every exit.
 */
using Acr.UserDialogs;
using BarcodeScanner.Controls;
using BarcodeScanner.Converts;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Views;
using ExcelDataReader;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// Holds the state of one scan list: the header it belongs to, the bound rows, the BLE
    /// connection objects and the page's UI flags. The properties at the end raise change
    /// notifications through SetProperty so the bound view updates.
    /// </summary>
    public class BarcodeLineItemBLEViewModel : ViewModelBase
    {

        /// <summary>
        /// Public field set from outside. ScanListSort shows its popup through it, while the other
        /// popups go through Application.Current.MainPage.Navigation, so only sorting depends on
        /// this being assigned.
        /// </summary>
        public INavigation Navigation;
        /// <summary>
        /// Assigned asynchronously by the constructor. OnAppearing, SendToPC, the import and export
        /// paths, NewItemInsert and the row save all dereference it, so they need that assignment
        /// to have completed.
        /// </summary>
        private BarcodeDatabase database;
        /// <summary>
        /// The row list bound through SearchResult. The constructor assigns a new instance before
        /// it enables collection synchronization. After that only the contents change, never the
        /// reference, so the binding and the synchronization stay attached to the same object.
        /// </summary>
        private readonly ObservableRangeCollection<ProductListItem> _searchResult = new ObservableRangeCollection<ProductListItem>();
        /// <summary>
        /// Starts as an empty string rather than null because NewProductCompleted calls Trim on
        /// NewProduct before anything else.
        /// </summary>
        private string _newProduct = string.Empty;
        /// <summary>
        /// The highlighted row. Insert, rescan and edit set it to the affected row, LineItemDelete
        /// acts on it, and sorting clears it.
        /// </summary>
        private ProductListItem _selectedItem;
        /// <summary>
        /// Starts true so that every command gated by IsControlEnable can execute as soon as the
        /// page binds.
        /// </summary>
        private bool _isControlEnable = true;
        /// <summary>
        /// SoundInit loads a sound into each player. The beep player is played for each barcode
        /// received from the BLE scanner while Settings.IsScanBeep is on.
        /// </summary>
        private ISimpleAudioPlayer _playerBeep = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        private ISimpleAudioPlayer _playerCaution = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

        /// <summary>
        /// Backing field for BleLastName. BleScannerType refuses to write to the scanner while it
        /// is empty.
        /// </summary>
        private string _bleLastName;
        /// <summary>
        /// Backing field for BluetoothLeState. It receives text from the adapter state handler and
        /// from the connect, lost and disconnect handlers.
        /// </summary>
        private string _bluetoothLeState;


        private string _scannerStatus;

        /// <summary>
        /// Cancellation source for the connect currently in progress. BleAutoConnect and
        /// ConnectEvent put their own source here. The progress dialog's cancel button and the
        /// adapter's scan timeout cancel it. It is null whenever no connect is running.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// The scanner currently in use. BleAutoConnect and ConnectEvent set it. Only BleDisconnect
        /// disposes it and sets it back to null.
        /// </summary>
        private IDevice _device;
        /// <summary>
        /// The platform BLE object from CrossBluetoothLE. Its state changes drive BluetoothLeState.
        /// It is also passed to the scanner search popup.
        /// </summary>
        private readonly IBluetoothLE _bluetoothLe;
        /// <summary>
        /// The shared BLE adapter. It is used to connect and disconnect, to find the remembered
        /// device, and as the source of the connection events subscribed in the constructor.
        /// </summary>
        private IAdapter _adapter;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Filled by ConnectEvent with the services of the connected device before their
        /// characteristics are searched.
        /// </summary>
        private IList<IService> Services;
        private IService Service;
        /// <summary>
        /// The notify characteristic whose ValueUpdated event delivers scanner data. It is replaced
        /// or unsubscribed before a new one is taken, so at most one subscription to
        /// Characteristic_ValueUpdated is held through this field.
        /// </summary>
        private ICharacteristic Characteristic;
        /// <summary>
        /// The characteristic used to send the one-letter commands. It is null when no connection
        /// has found a matching characteristic, and then every write step is skipped.
        /// </summary>
        private ICharacteristic CharacteristicWrite;

        public ICommand ScannerResultReceivedCommand { get; }
        /// <summary>
        /// Commands bound from the view. Those created in the constructor with a CanExecute all
        /// return IsControlEnable. After changing that flag, a handler must call ChangeCanExecute
        /// for the button state to update.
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
        public ICommand BluetothScannerSearchCommand { get; private set; }
        public ICommand BleScannerTypeCommand { get; private set; }





        /// <summary>
        /// Public field set from outside. ScannerResultReceived, NewProductCompleted and
        /// NewItemInsert scroll it, and it is passed to EditItemPage, so it must be assigned before
        /// any of these run.
        /// </summary>
        public CollectionView _collectionView;
        /// <summary>
        /// Backing field for MainGridRowHeightForCamera. It is only read and written through that
        /// property.
        /// </summary>
        int _mainGridRowHeightForCamera;

        bool _isAbleCamera;

        /// <summary>
        /// Backing fields for IsEnableKeyboard and BarcodeScanButtonHeight. They are only read and
        /// written through those properties.
        /// </summary>
        bool _isEnableKeyboard; // 바코드
        int _barcodeScanButtonHeight; // 바코드 버튼 높이

        /// <summary>
        /// The header whose rows are shown. Nearly every data path reads SelectedHeader.ID, .Title,
        /// .ItemCount or .IsInspection, so it has to be set before OnAppearing or any command runs.
        /// </summary>
        BarcodeHeaderModel _selectedHeader;
        string _pageTitle;
        /// <summary>
        /// Text of the scan button. It is written only in inspection mode, as "Scan (n)", where n
        /// is the number of rows with a non-empty ScanDate.
        /// </summary>
        public string _scanButtonName;
        /// <summary>
        /// Total of OrderQty over all rows. It is recomputed after every insert, save and delete,
        /// and on reload.
        /// </summary>
        public double _scanCount4EA;


        /// <summary>
        /// The last sort order chosen. The sort popup receives it so it can show the current
        /// choice. It starts as default(SortingType).
        /// </summary>
        SortingType _sortingType;

        /// <summary>
        /// Wires the commands, subscribes to the BLE adapter and state events, and shows the
        /// remembered scanner name. The database handle is not yet available when the constructor
        /// returns.
        /// </summary>
        public BarcodeLineItemBLEViewModel()
        {
            // Posted instead of awaited because a constructor cannot await. The field stays null
            // until this queued work has run and BarcodeDatabase.Instance has completed.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });


            // Xamarin.Forms collection synchronization lets the bound view read the collection
            // while it is being changed. Each access the framework makes then goes through
            // ObservableCollectionCallback, which locks the collection.
            _searchResult = new ObservableRangeCollection<ProductListItem>();
            BindingBase.EnableCollectionSynchronization(_searchResult, null, ObservableCollectionCallback);

            #region Command
            // The parameter is the entry control itself. NewProductCompleted casts it to
            // ExtendedEntryBarcodeScan on Android and to Entry on iOS.
            NewProductCompletedCommand = new Command<object>(async (obj) => await NewProductCompleted(obj), ((obj) =>
            {
                return IsControlEnable;
            }));

            ImportToExcelCommand = new Command(async () => await ImportToExcel(), (() =>
            {
                return IsControlEnable;
            }));

            ExportToExcelCommand = new Command(async () => await ExportToExcel(), (() =>
            {
                return IsControlEnable;
            }));

            SendToPCCommand = new Command(async () => await SendToPC(), (() =>
            {
                return IsControlEnable;
            }));

            // Takes the database ID of the row to edit, not its position in the list.
            LineItemEditCommand = new Command<int>(async (obj) => await LineItemEdit(obj), ((obj) =>
            {
                return IsControlEnable;
            }));

            // Unlike the others, this command has no CanExecute, so it stays executable while
            // IsControlEnable is false. It works on SelectedItem rather than on a parameter.
            LineItemDeleteCommand = new Command(async () => await LineItemDelete());
            ScanListSortCommand = new Command(async () => await ScanListSort(), (() =>
            {
                return IsControlEnable;
            }));

            // Opens the scanner search popup. Connecting and disconnecting from that popup come
            // back through ConnectEvent and DisConnectEvent.
            BluetothScannerSearchCommand = new Command(async () => await BluetothScannerSearch(), (() =>
            {
                return IsControlEnable;
            }));


            // ListView 내에서 직접 입력 > 이벤트 처리
            OrderQtyEntryTextChangedCommand = new Command<object>(async (obj) => await OrderQtyEntryTextChanged(obj), ((obj) =>
            {
                return IsControlEnable;
            }));


            // Resends the two scanner commands over the write characteristic found by the last
            // connection.
            BleScannerTypeCommand = new Command(async () => await BleScannerType(), (() =>
            {
                return IsControlEnable;
            }));


            #endregion
            // BluetoothLeState follows the adapter state from here on, through Ble_StateChanged
            // and GetStateText.
            _bluetoothLe = CrossBluetoothLE.Current;
            _bluetoothLe.StateChanged += Ble_StateChanged;

            _adapter = CrossBluetoothLE.Current.Adapter;
            // A scan timeout cancels whichever connect source is current at that moment.
            _adapter.ScanTimeoutElapsed += _adapter_ScanTimeoutElapsed;

            _userDialogs = UserDialogs.Instance;

            // These three handlers report connection changes in BluetoothLeState. The disconnect
            // handler also asks the adapter to disconnect a device that still reports Connected.
            _adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
            _adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            _adapter.DeviceConnected += Adapter_DeviceConnected;


            // Shows the remembered scanner name before any connection is made, so BleScannerType
            // can run right after an automatic reconnect.
            BleLastName = Settings.BleLastName;
        }






        #region BLE Scanner
        /// <summary>
        /// Writes "W" and then "M" to the scanner, each after a 500 ms pause. It does nothing when
        /// no scanner name is remembered or no write characteristic is known. Controls and IsBusy
        /// are restored on every path.
        /// </summary>
        private async Task BleScannerType()
        {
            IsControlEnable = false;
            IsBusy = true;
            (BleScannerTypeCommand as Command).ChangeCanExecute();

            // No scanner has ever been remembered, so the controls are restored and nothing is
            // written.
            if (string.IsNullOrEmpty(BleLastName))
            {
                IsControlEnable = true;
                IsBusy = false;
                (BleScannerTypeCommand as Command).ChangeCanExecute();
                return;
            }

            try
            {
                if (CharacteristicWrite != null)
                {
                    // Each write waits 500 ms first, so the two commands reach the scanner at
                    // least half a second apart and always in the order W, then M. Each command is
                    // a one-letter string turned into bytes with Encoding.Default.
                    await Task.Delay(500);
                    await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("W"));
                    await Task.Delay(500);
                    await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("M"));
                }
            }
            catch (Exception e)
            {
                // A failed write is only logged. The restore after the try block runs as well.
                Console.WriteLine(e.Message);

                IsControlEnable = true;
                IsBusy = false;
                (BleScannerTypeCommand as Command).ChangeCanExecute();
            }


            IsControlEnable = true;
            IsBusy = false;
            (BleScannerTypeCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Only updates the status text. Discovery and subscription happen in BleAutoConnect and
        /// ConnectEvent, not here.
        /// </summary>
        private void Adapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            BluetoothLeState = "Device Connected";

        }

        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            BluetoothLeState = "Device Connection Lost";
        }

        /// <summary>
        /// async void because it is an event handler. _device is left in place, so the search popup
        /// can still offer it later.
        /// </summary>
        private async void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            BluetoothLeState = "Device Disconnected";
            if (_device != null && _device.State == DeviceState.Connected)
            {
                await _adapter.DisconnectDeviceAsync(_device);
            }
        }

        /// <summary>
        /// The null-conditional call covers the case where no connect is running and the field has
        /// been cleared.
        /// </summary>
        private void _adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            _tokenSource?.Cancel();
        }

        private void Ble_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            BluetoothLeState = GetStateText(e.NewState);
        }

        /// <summary>
        /// Maps each BluetoothState to the status text shown on the page. Any value not listed
        /// falls to the default text, the same one used for Unknown.
        /// </summary>
        private string GetStateText(BluetoothState state)
        {
            switch (state)
            {
                case BluetoothState.Unknown: return "Unknown BLE state.";
                case BluetoothState.Unavailable: return "BLE is not available on this device.";
                case BluetoothState.Unauthorized: return "You are not allowed to use BLE.";
                case BluetoothState.TurningOn: return "BLE is warming up, please wait.";
                case BluetoothState.On: return "BLE is on.";
                case BluetoothState.TurningOff: return "BLE is turning off. That's sad!";
                case BluetoothState.Off: return "BLE is off. Turn it on!";
                default: return "Unknown BLE state.";
            }
        }

        /// <summary>
        /// Picks the device to preselect in the search popup and shows the popup until it closes.
        /// The current _device wins. Without one, the remembered GUID is looked up among the
        /// devices the adapter already knows. If neither yields a device, the popup opens with
        /// null.
        /// </summary>
        private async Task BluetothScannerSearch()
        {
            IsControlEnable = false;
            (BluetothScannerSearchCommand as Command).ChangeCanExecute();


            IDevice device = null;

            if (_device == null)
            {
                // The remembered device is used only when the saved GUID text and name pass all
                // three checks here. Otherwise device stays null.
                if (!string.IsNullOrEmpty(Settings.BleLastGuid) && Settings.BleLastGuid != "00000000-0000-0000-0000-000000000000" && !string.IsNullOrEmpty(Settings.BleLastName))
                {
                    Guid[] guidKnownDevices = new[] { Guid.Parse(Settings.BleLastGuid) };


                    try
                    {
                        // Only the first known device is taken. A lookup that throws is logged and
                        // leaves device null.
                        var KnownList = _adapter.GetKnownDevicesByIds(guidKnownDevices);
                        if (KnownList != null && KnownList.Count > 0)
                        {
                            device = KnownList[0];
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            else
            {
                device = _device;
            }

            // The popup's view model shares the same BLE object and adapter, so a connection it
            // makes is the one this class later reads from.
            BluetoothScannerViewModel viewmodel = new BluetoothScannerViewModel(_bluetoothLe, _adapter, device);



            // The handlers are attached to a fresh view model each time the popup opens, so each
            // popup reports back through its own subscription.
            viewmodel.ConnectEvent += ConnectEvent;
            viewmodel.DisConnectEvent += DisConnectEvent;

            var popup = new BluetoothScannerSearchPage();

            popup.BindingContext = viewmodel;

            // Awaiting the popup keeps the search command disabled until the popup is closed.
            await Application.Current.MainPage.Navigation.ShowPopupAsync(popup);

            IsControlEnable = true;
            (BluetothScannerSearchCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Reconnects to the remembered scanner by GUID behind a cancellable progress dialog. When
        /// the device comes back Connected, it finds the write and notify characteristics,
        /// subscribes to notifications and sends the two commands. A device that is not Connected
        /// is handed to ConnectEvent, which connects again through ConnectToDeviceAsync. Failures
        /// appear as a red toast.
        /// </summary>
        public async Task BleAutoConnect()
        {
            if (string.IsNullOrEmpty(Settings.BleLastGuid) || Settings.BleLastGuid == "00000000-0000-0000-0000-000000000000" || string.IsNullOrEmpty(Settings.BleLastName))
            {
                return;
            }

            // A local copy is kept so the finally block can dispose exactly this source, even if
            // ConnectEvent replaces the field in the meantime.
            var tokenSource = new CancellationTokenSource();
            _tokenSource = tokenSource;

            try
            {

                // The TranslateExtension is used only to obtain the localized cancel label for the
                // dialog.
                var translateExtension = new TranslateExtension() { Text = AppResources.Cancel };

                // OnCancel binds the Cancel method of the source held in the field right now.
                // Tapping cancel therefore cancels this call's connect, even if the field changes
                // later.
                var config = new ProgressDialogConfig
                {
                    Title = $"Searching for '{Settings.BleLastName}'",
                    CancelText = $"[{translateExtension.Text}]",
                    IsDeterministic = false,
                    OnCancel = _tokenSource.Cancel
                };

                // The using block closes the progress dialog as soon as the connect returns or
                // throws, before service discovery starts.
                using (var progress = _userDialogs.Progress(config))
                {
                    progress.Show();

                    // The connection asks for no automatic reconnection and forces the BLE
                    // transport. Exceptions from connecting end in the catch blocks below.
                    _device = await _adapter.ConnectToKnownDeviceAsync(Guid.Parse(Settings.BleLastGuid), new ConnectParameters(autoConnect: false, forceBleTransport: true), _tokenSource.Token);
                                        
                    
                }
                if (_device != null)
                {
                   
                    // Only a device reported as Connected is searched for services. Any other
                    // state goes to ConnectEvent.
                    if (_device.State == DeviceState.Connected)
                    {


                        // Connected 이후에 자동으로 명령보내기
                  


                        var services = await _device.GetServicesAsync();

                        // Every characteristic of every service is checked. When several match,
                        // the last match of each kind is the one kept, because each match replaces
                        // the previous one.
                        foreach (var serviceitem in services)
                        {

                            var chars = await serviceitem.GetCharacteristicsAsync();

                            // A characteristic counts as writable only when its Properties equal
                            // exactly WriteWithoutResponse|Write. It counts as the notify source
                            // only when they equal exactly Notify. One that also has Read, for
                            // example, matches neither test.
                            foreach (var charitem in chars)
                            {

                                // Write
                                if (charitem.CanWrite && charitem.Properties == (Plugin.BLE.Abstractions.CharacteristicPropertyType.WriteWithoutResponse | Plugin.BLE.Abstractions.CharacteristicPropertyType.Write))
                                {
                                    // When a write characteristic is already held, its service is
                                    // disposed before the new characteristic is taken.
                                    if (CharacteristicWrite != null)
                                    {
                                        CharacteristicWrite.Service.Dispose();
                                        CharacteristicWrite = null;
                                    }
                                    CharacteristicWrite = charitem;
                                }
                                // Update
                                if (charitem.CanUpdate && charitem.Properties == Plugin.BLE.Abstractions.CharacteristicPropertyType.Notify)
                                {
                                    // The old characteristic is unsubscribed before it is dropped,
                                    // so its notifications no longer reach the handler, and the
                                    // handler is never attached twice.
                                    if (Characteristic != null)
                                    {
                                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;
                                        Characteristic.Service.Dispose();
                                        Characteristic = null;
                                    }

                                    Characteristic = charitem;
                                    // The handler is attached before StartUpdatesAsync, so a
                                    // notification sent as soon as updates start still reaches
                                    // Characteristic_ValueUpdated.
                                    Characteristic.ValueUpdated += Characteristic_ValueUpdated;

                                    if (Characteristic != null)
                                    {
                                        await Characteristic.StartUpdatesAsync();
                                    }
                                }
                            }
                        }

                        // Write
                        try
                        {
                            // IsBusy is raised only for the two timed writes. It is lowered on
                            // both success and failure.
                            IsBusy = true;
                            if (CharacteristicWrite != null)
                            {
                                Console.WriteLine("명령 보내기");
                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("W"));
                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("M"));
                            }
                            IsBusy = false;
                        }
                        catch (Exception e)
                        {
                            IsBusy = false;
                            Console.WriteLine(e.Message);
                        }
                    }
                    else
                    {
                        // Hands the device to the full connect path, which reconnects and, on
                        // success, saves it and sets it up the same way.
                        ConnectEvent(_device);
                    }
                }
            }
            catch (DeviceConnectionException e)
            {
                // A connection failure is shown for three seconds on a red background. The generic
                // catch below shows any other error the same way.
                _userDialogs.Toast(new ToastConfig(e.Message) { BackgroundColor = Color.Red.ToSystemColor(), Duration = TimeSpan.FromSeconds(3) });

                // ... could not connect to device
            }
            catch (Exception e)
            {
                _userDialogs.Toast(new ToastConfig(e.Message) { BackgroundColor = Color.Red.ToSystemColor(), Duration = TimeSpan.FromSeconds(3) });
            }
            finally
            {
                // _tokenSource is shared with ConnectEvent and the timeout handler. Setting it to
                // null lets _adapter_ScanTimeoutElapsed skip it through the null-conditional call.
                // Only this call's own source is disposed and cleared: ConnectEvent, started above
                // or from the search popup, has put its own in the field and disposes it itself.
                tokenSource.Dispose();
                if (_tokenSource == tokenSource)
                    _tokenSource = null;
            }
            return;
        }

        /// <summary>
        /// Raised by the search popup. It drops both characteristics, unsubscribing from
        /// notifications first, and disconnects only when the device still reports Connected.
        /// Unlike BleDisconnect, it keeps _device, so reopening the popup preselects the same
        /// scanner.
        /// </summary>
        private async void DisConnectEvent()
        {
            try
            {
                if (_device != null)
                {
                    // Unsubscribe from event and dispose
                    if (Characteristic != null)
                    {
                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;
                        Characteristic = null;
                    }


                    if (CharacteristicWrite != null)
                    {
                        CharacteristicWrite = null;
                    }

                    // A device that is no longer connected needs no disconnect call. The early
                    // return still leaves both characteristics cleared.
                    if (_device.State != DeviceState.Connected)
                    {
                        return;
                    }

                    await _adapter.DisconnectDeviceAsync(_device);

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Public async void, so its caller cannot await it, and every error is caught here. It
        /// connects with a cancellable progress dialog. On success it remembers the device's ID and
        /// name in Settings, then finds the write and notify characteristics, subscribes to
        /// notifications and sends the two commands. BleAutoConnect's later runs and the search
        /// popup both depend on the saved ID.
        /// </summary>
        public async void ConnectEvent(IDevice device)
        {
            _tokenSource = new CancellationTokenSource();

            try
            {
                if (device != null)
                {
                    // _device is assigned before the connect attempt, so it stays set even when
                    // the attempt fails or is cancelled.
                    _device = device;


                    try
                    {
                        var translateExtension = new TranslateExtension() { Text = AppResources.Cancel };

                        var config = new ProgressDialogConfig
                        {
                            Title = $"Connecting to '{device.Id}'",
                            CancelText = $"[{translateExtension.Text}]",
                            IsDeterministic = false,
                            OnCancel = _tokenSource.Cancel
                        };

                        using (var progress = _userDialogs.Progress(config))
                        {
                            progress.Show();
                            bool isAutoConnect = false;
                            // autoConnect is false, so the connect is a single attempt that ends
                            // when it succeeds, fails or is cancelled.
                            await _adapter.ConnectToDeviceAsync(device, new ConnectParameters(autoConnect: isAutoConnect, forceBleTransport: true), _tokenSource.Token);
                        }

                    }
                    catch (Exception e)
                    {
                        // A failed or cancelled connect saves nothing and sets nothing up.
                        Console.WriteLine(e.Message);
                        return;
                    }
                    finally
                    {
                        // The finally block runs after the return in the catch too. Once it has
                        // run, neither the timeout handler nor a stray cancel has a source left to
                        // act on.
                        _tokenSource.Dispose();
                        _tokenSource = null;
                    }



                    // The GUID text stored here is what BleAutoConnect and BluetothScannerSearch
                    // parse on later runs. The name is stored in Settings and also shown through
                    // BleLastName.
                    Settings.BleLastGuid = device.Id.ToString();
                    Settings.BleLastName = device.Name;
                    BleLastName = device.Name;



                    if (_device != null)
                    {
                        // The services are kept in Services. The matching and subscription below
                        // follow the same rules as in BleAutoConnect.
                        Services = (IList<IService>)await _device.GetServicesAsync();


                        foreach (var serviceitem in Services)
                        {
                            var chars = await serviceitem.GetCharacteristicsAsync();

                            foreach (var charitem in chars)
                            {

                                // Write
                                if (charitem.CanWrite && charitem.Properties == (Plugin.BLE.Abstractions.CharacteristicPropertyType.WriteWithoutResponse | Plugin.BLE.Abstractions.CharacteristicPropertyType.Write))
                                {
                                    if (CharacteristicWrite != null)
                                    {
                                        CharacteristicWrite.Service.Dispose();
                                        CharacteristicWrite = null;
                                    }
                                    CharacteristicWrite = charitem;
                                }
                                // Update
                                if (charitem.CanUpdate && charitem.Properties == Plugin.BLE.Abstractions.CharacteristicPropertyType.Notify)
                                {
                                    if (Characteristic != null)
                                    {
                                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;
                                        Characteristic.Service.Dispose();
                                        Characteristic = null;
                                    }

                                    Characteristic = charitem;
                                    Characteristic.ValueUpdated += Characteristic_ValueUpdated;

                                    if (Characteristic != null)
                                    {
                                        await Characteristic.StartUpdatesAsync();
                                    }
                                }
                            }
                        }


                        // Write
                        try
                        {
                            // Same timed W, then M, sequence as BleAutoConnect. IsBusy is raised
                            // only during the writes.
                            IsBusy = true;
                            if (CharacteristicWrite != null)
                            {
                                Console.WriteLine("명령어 보내기");
                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("W"));
                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("M"));
                            }

                            IsBusy = false;
                        }
                        catch (Exception e)
                        {
                            IsBusy = false;
                            Console.WriteLine(e.Message);
                        }
                    }
                }

            }
            catch (DeviceConnectionException e)
            {
                // The connect itself is guarded by the inner catch, so these outer catches handle
                // failures from service discovery, subscription and the settings step. Both are
                // only logged.
                Console.WriteLine(e.Message);
                // ... could not connect to device
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Runs on the BLE notification thread. It turns the characteristic's bytes into
        /// hyphen-separated hex text and branches on its prefix. A serial-number reply stores the
        /// scanner type. A framed barcode has its payload fields turned into characters. Any other
        /// data is read as plain text. Both barcode branches beep and vibrate if enabled, then post
        /// the text to ScannerResultReceived on the main thread.
        /// </summary>
        private void Characteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            try
            {
                byte[] receiveDataByte = e.Characteristic.Value;
                // ToHexString yields byte pairs joined by hyphens, for example "03-00-00-...". The
                // comparisons and the Split('-') calls below depend on that format.
                string receiveData = receiveDataByte.ToHexString();

                Console.WriteLine(receiveData);


                // 문서 52  CW1611 M_QSCAN9
                // 문서 66  CW1611 M_HMS 2.0
                // Power On
                // 40
                if (receiveData == "40")
                {
                    Console.WriteLine("깨우기");
                }
                else if (receiveData.StartsWith("32-31") || receiveData.StartsWith("32-32")) // Serial Number
                {
                    // The third field, index 2 after Split('-'), is parsed as hex and turned into
                    // a one-character string stored in Settings.BleScannerType. The barcode branch
                    // below compares it with "k". A reply with fewer than three fields throws
                    // inside the try and is only logged.
                    Console.WriteLine("Serial Number 가져오기");

                    // 스캐너 타입이 무엇인가..

                    string[] stringArray = receiveData.Split('-');


                    //1 0x32, 0x31 -> 배터리 스캐너 M_QSCAN9
                    //2 0x32, 0x32 -> 충전식 스캐너 CW1611-xx


                    string strType = char.ConvertFromUtf32(Convert.ToInt32(stringArray[2], 16));

                    Console.WriteLine("Barcode Scanner Type : " + strType);
                    Settings.BleScannerType = strType;
                }
                // Barcode
                // 0x03 0x00 0x00
                else if (receiveData.StartsWith("03-00-00"))
                {
                    StringBuilder sb = new StringBuilder();

                    string[] stringArray = receiveData.Split('-');


                    // 0x6b = k K
                    if (Settings.BleScannerType == "k")
                    {
                        // With type "k", the payload runs from field 7 to field Length-7. Any
                        // other type starts at field 6. For a 20-field frame, that is indices 7 to
                        // 13 (seven characters) or 6 to 13 (eight characters). The last six fields
                        // are always dropped. Each kept field is parsed as hex and appended as one
                        // character.
                        for (int i = 0; i < stringArray.Length; i++)
                        {
                            if (i >= 7 && i < stringArray.Length - 6)
                            {
                                string oneword = char.ConvertFromUtf32(Convert.ToInt32(stringArray[i], 16));
                                sb.Append(oneword);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < stringArray.Length; i++)
                        {
                            if (i >= 6 && i < stringArray.Length - 6)
                            {
                                string oneword = char.ConvertFromUtf32(Convert.ToInt32(stringArray[i], 16));
                                sb.Append(oneword);
                            }
                        }
                    }

                    // If the beep is still playing from the previous scan, it is stopped and
                    // started again, so each scan in a quick series gets its own beep.
                    if (Settings.IsScanBeep)
                    {
                        if (_playerBeep.IsPlaying)
                        {
                            _playerBeep.Stop();
                            _playerBeep.Play();
                        }
                        else
                        {
                            _playerBeep.Play();
                        }
                    }

                    if (Settings.IsScanVibrate)
                    {
                        Vibration.Vibrate();
                    }

                    // The text is built before posting, so the main-thread lambda captures a
                    // finished string rather than the StringBuilder.
                    string barCodeScanResult = sb.ToString();

                    // ScannerResultReceived changes the bound list and scrolls the CollectionView,
                    // so it runs on the main thread. BeginInvokeOnMainThread does not wait, and
                    // this handler returns before the row is saved.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ScannerResultReceived(barCodeScanResult);
                    });
                }
                else
                {

                    // Data matching none of the prefixes is decoded as text with Encoding.Default.
                    // Carriage returns and line feeds are removed so a trailing CR/LF does not
                    // become part of the barcode.
                    string decodeString = Encoding.Default.GetString(receiveDataByte).Replace("\r", "").Replace("\n", "");
                    Console.WriteLine(decodeString);



                    if (Settings.IsScanBeep)
                    {
                        if (_playerBeep.IsPlaying)
                        {
                            _playerBeep.Stop();
                            _playerBeep.Play();
                        }
                        else
                        {
                            _playerBeep.Play();
                        }
                    }
                    if (Settings.IsScanVibrate)
                    {
                        Vibration.Vibrate();
                    }

                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ScannerResultReceived(decodeString);
                    });
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Reads the bytes back as text through a StreamReader, which uses UTF-8 unless the bytes
        /// start with a byte order mark.
        /// </summary>
        string BytesToStringConversion(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }


        /// <summary>
        /// Public, full teardown. It drops both characteristics, unsubscribing from notifications
        /// first, disconnects if the device is still Connected, then disposes the device and clears
        /// _device. After this, BluetothScannerSearch falls back to the remembered GUID, and
        /// BleAutoConnect can reconnect from Settings.
        /// </summary>
        public async Task BleDisconnect()
        {
            try
            {
                if (_device != null)
                {
                    // Unsubscribe from event and dispose
                    if (Characteristic != null)
                    {
                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;
                        Characteristic = null;
                    }


                    if (CharacteristicWrite != null)
                    {
                        CharacteristicWrite = null;
                    }

                    if (_device.State == DeviceState.Connected)
                    {
                        await _adapter.DisconnectDeviceAsync(_device);

                    }

                    // The device is disposed whether or not it was connected. Any exception on the
                    // way is only logged.
                    _device.Dispose();
                    _device = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        #endregion
        /// <summary>
        /// Opens the sort popup with the current order preselected. The choice comes back through
        /// the popup's ClosedEvent into ScanListSortClosedEvent. This popup uses the Navigation
        /// field, not the application's main page.
        /// </summary>
        private async Task ScanListSort()
        {
            IsControlEnable = false;
            (ScanListSortCommand as Command).ChangeCanExecute();


            var popup = new BarcodeLineItemSortPage(_sortingType);
            popup.ClosedEvent += ScanListSortClosedEvent;
            await Navigation.ShowPopupAsync(popup);

            IsControlEnable = true;
            (ScanListSortCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Sorts a snapshot of the rows by the chosen key and replaces the list contents in one
        /// Reset, remembering the choice. String keys sort as text, so barcode "10" comes before
        /// "9". ScanDate and ModifyDate text in the "yyyy-MM-dd HH:mm:ss.fff" format sorts in time
        /// order, and the empty ScanDate of imported rows sorts first in ascending order.
        /// </summary>
        public void ScanListSortClosedEvent(SortingType sortingType)
        {
            // Selection is cleared because Clear below removes every row, including the selected
            // one.
            SelectedItem = null;

            // ToList takes a copy. OrderBy is lazy and enumerates only during AddRange, after
            // Clear has emptied _searchResult, so it needs a source that still holds the rows.
            List<ProductListItem> processItems = _searchResult.ToList();


            IEnumerable<ProductListItem> sorted = new List<ProductListItem>();
            _sortingType = sortingType;

            if (sortingType == SortingType.NonSort)
            {
                sorted = processItems;
            }
            else if (sortingType == SortingType.BarcodeAsc)
            {
                sorted = processItems.OrderBy(t => t.Barcode);
            }
            else if (sortingType == SortingType.BarcodeDesc)
            {
                sorted = processItems.OrderByDescending(t => t.Barcode);
            }
            else if (sortingType == SortingType.BarcodeNameAsc)
            {
                sorted = processItems.OrderBy(t => t.BarcodeName);
            }
            else if (sortingType == SortingType.BarcodeNameDesc)
            {
                sorted = processItems.OrderByDescending(t => t.BarcodeName);
            }
            else if (sortingType == SortingType.LocationAsc)
            {
                sorted = processItems.OrderBy(t => t.Location);
            }
            else if (sortingType == SortingType.LocationDesc)
            {
                sorted = processItems.OrderByDescending(t => t.Location);
            }
            else if (sortingType == SortingType.ExpiryDateAsc)
            {
                sorted = processItems.OrderBy(t => t.ExpiryDate);
            }
            else if (sortingType == SortingType.ExpiryDateDesc)
            {
                sorted = processItems.OrderByDescending(t => t.ExpiryDate);
            }
            else if (sortingType == SortingType.OrderQtyAsc)
            {
                sorted = processItems.OrderBy(t => t.OrderQty);
            }
            else if (sortingType == SortingType.OrderQtyDesc)
            {
                sorted = processItems.OrderByDescending(t => t.OrderQty);
            }
            else if (sortingType == SortingType.InstructQtyAsc)
            {
                sorted = processItems.OrderBy(t => t.InstructQty);
            }
            else if (sortingType == SortingType.InstructQtyDesc)
            {
                sorted = processItems.OrderByDescending(t => t.InstructQty);
            }
            else if (sortingType == SortingType.ScannedAsc)
            {
                sorted = processItems.OrderBy(t => t.ScanDate);
            }
            else if (sortingType == SortingType.ScannedDesc)
            {
                sorted = processItems.OrderByDescending(t => t.ScanDate);
            }
            else
            {
                sorted = processItems;
            }

            // NonSort skips the rebuild, so choosing it keeps whatever order the list currently
            // has. It does not restore insertion order.
            if (sortingType != SortingType.NonSort)
            {
                _searchResult.Clear();
                // AddRange with Reset raises a single change notification for the whole batch
                // instead of one per row.
                _searchResult.AddRange(sorted, NotifyCollectionChangedAction.Reset);
            }
        }
        /// <summary>
        /// Synchronization callback registered in the constructor. Each framework access to the
        /// collection runs while holding a lock on the collection object. It excludes only other
        /// code that locks the same object.
        /// </summary>
        private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            lock (collection)
            {
                accessMethod?.Invoke();
            }
        }

        /// <summary>
        /// Pushes the selected header and all its rows to a PC server and shows the server's reply
        /// text. It stops with an alert when there is no internet, when a user without a valid
        /// subscription has more than 50 scans, or when no server IP is set. It refreshes the
        /// enabled state of the import, export and send commands, because all three depend on
        /// IsControlEnable.
        /// </summary>
        async Task SendToPC()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                var translateExtension = new TranslateExtension();
                translateExtension.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", translateExtension.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                return;
            }

            if (!Settings.IsSubValid)
            {
                int count = await database.GetBarcodeScanCountAsync();

                // The limit is strict. A count of 50 still sends, and 51 shows the free-version
                // warning with the count and stops.
                if (count > 50)
                {
                    var translateExtension = new TranslateExtension();
                    translateExtension.Text = AppResources.FreeWarning;

                    var message = $"{translateExtension.Text} \n\nCount : {count}";

                    await DisplayAlert("No Valid", message);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    (SendToPCCommand as Command).ChangeCanExecute();
                    return;
                }
            }


            if (string.IsNullOrEmpty(Settings.ServerIP))
            {
                await Application.Current.MainPage.DisplayAlert("ServerIP", "Settings -> Server IP  ", "OK");
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                return;
            }

            // The header is read again from the database by ID, so the sent header has the stored
            // values rather than the in-memory SelectedHeader.
            BarcodeHeaderModel headeritem = await database.GetDataAsync<BarcodeHeaderModel>(SelectedHeader.ID);

            string jsonHeader = JsonConvert.SerializeObject(headeritem);
            string jsonItem = JsonConvert.SerializeObject(await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID));

            // Each value is a string, with the header and the row list as JSON text. The
            // dictionary is passed as is to SocketClient.Push.
            var requestDic = new Dictionary<string, string>() {
                {"CMD","PUSH" },
                {"UDID",Settings.UDID },
                {"HEADER", jsonHeader },
                {"ITEM", jsonItem },
                {"EOF","<EOF>" },
            };


            // Push runs on a pool thread through Task.Factory.StartNew, so the main thread stays
            // free while it blocks on the socket.
            var RequestTask = Task<string>.Factory.StartNew(() => BarcodeScanner.Services.SocketClient.Instance.Push(requestDic));

            // Whatever string Push returns is shown as the body of the "Send" alert.
            await Application.Current.MainPage.DisplayAlert("Send", await RequestTask, "OK");

            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Saves one row whose QtyStatus, ButtonStatus or ScanStatus is "UPDATE". Besides the bound
        /// entry, NewProductCompleted and ScannerResultReceived call it directly after raising a
        /// quantity. A row without any of those flags is not written. Arguments that are not a
        /// ProductListItem are ignored.
        /// </summary>
        private async Task OrderQtyEntryTextChanged(object obj)
        {
            IsControlEnable = false;
            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();

            if (obj is ProductListItem)
            {
                ProductListItem item = obj as ProductListItem;

                if (item != null)
                {
                    while (item.QtyStatus == "UPDATE" || item.ButtonStatus == "UPDATE" || item.ScanStatus == "UPDATE")
                    {
                        // The flags are cleared before the save, so a second call for the same
                        // change does not write again. A change made during the save, which the
                        // disabled command does not pass on, flags the item again and is saved by
                        // the next pass.
                        item.QtyStatus = string.Empty;
                        item.ButtonStatus = string.Empty;
                        item.ScanStatus = string.Empty;

                        double orderQty = 0;
                        // The quantity goes through its string form and StringToDouble, so that
                        // converter's parsing decides the stored number.
                        orderQty = StringToDouble.Instance.ConvertToDouble(item.OrderQty.ToString());

                        // The stored record takes every field from the row except ModifyDate,
                        // which is stamped with the current time on each save.
                        BarcodeItemsModel model = new BarcodeItemsModel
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
                            // 2022.08.05
                            ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                            AddInfo = item.AddInfo
                        };
                        await database.UpdateAsync(model);
                        // Worked example: rows with quantities 2, 1.5 and 3 give ScanCount4EA =
                        // 6.5.
                        ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                    }
                }
            }

            IsControlEnable = true;
            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Deletes the selected row after a confirmation. On success it removes the row from the
        /// list, lowers the header's ItemCount by one, and refreshes the title and total. Database
        /// errors are sent to crash tracking with the class name attached.
        /// </summary>
        private async Task LineItemDelete()
        {
            IsControlEnable = false;
            IsBusy = true;
            (LineItemDeleteCommand as Command).ChangeCanExecute();

            // The question is asked only for a selected row with a stored ID above zero. Otherwise
            // ask stays false and nothing is deleted.
            bool ask = SelectedItem != null && SelectedItem.ID > 0;
            if (ask)
            {
                ask = await Application.Current.MainPage.DisplayAlert("Delete", $"{AppResources.DeleteQuestion}\n{SelectedItem.Barcode}", "OK", "CANCEL");
            }

            if (ask)
            {
                try
                {
                    int result = await database.DeleteAsync<BarcodeItemsModel>(SelectedItem.ID);
                    // The list and counts change only when DeleteAsync reports at least one
                    // deleted row.
                    if (result > 0)
                    {
                        _searchResult.Remove(SelectedItem);
                        SelectedItem = null;

                        // ItemCount is adjusted in memory rather than recounted. PageTitle is then
                        // taken again from DisplayName.
                        SelectedHeader.ItemCount -= 1;
                        PageTitle = SelectedHeader.DisplayName;
                        ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                    }
                }
                catch (Exception ex)
                {
                    var methodBase = MethodBase.GetCurrentMethod();
                    // The tracked error carries one property: the class's full name as key and its
                    // short name as value.
                    var property = new Dictionary<string, string> { { methodBase.ReflectedType.FullName, methodBase.ReflectedType.Name } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, property);
                }
            }


            IsControlEnable = true;
            IsBusy = false;
            (LineItemDeleteCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Finds the row by database ID, selects it and opens EditItemPage. The page receives the
        /// live row collection, the row's header and row IDs, and the collection view, so its
        /// changes go to those objects directly.
        /// </summary>
        private async Task LineItemEdit(int obj)
        {
            IsControlEnable = false;
            (LineItemEditCommand as Command).ChangeCanExecute();

            Console.WriteLine("Edit : " + obj.ToString());

            ProductListItem productitem = _searchResult.FirstOrDefault(i => i.ID == obj);
            SelectedItem = productitem;

            var popup = new EditItemPage(_searchResult, productitem.HeaderID, productitem.ID, _collectionView);
            popup.EditItemClosedEvent += EditItemClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(popup);

            IsControlEnable = true;
            (LineItemEditCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Attached to the edit popup's close event. It performs no action.
        /// </summary>
        public void EditItemClosedEvent()
        {
        }

        /// <summary>
        /// Writes the rows to an Excel file and hands it on. On Android, a platform service is
        /// called to grant access to the file for the xlsx content type. On other platforms, the
        /// share sheet is opened. Missing internet, the free-version limit, denied storage
        /// permission or an empty list end it early.
        /// </summary>
        async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                var translateExtension = new TranslateExtension() { Text = AppResources.InternetCheck };
                await DisplayAlert("No internet", translateExtension.Text);

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // Same 50-scan free limit as SendToPC, with the count shown to the user.
            if (!Settings.IsSubValid)
            {
                int count = await database.GetBarcodeScanCountAsync();

                if (count > 50)
                {
                    var translateExtension = new TranslateExtension();
                    translateExtension.Text = AppResources.FreeWarning;

                    var message = $"{translateExtension.Text} \n\nCount : {count}";

                    await DisplayAlert("No Valid", message);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // When permission is refused, the app settings page is opened and the export stops.
            // The user has to run it again after allowing access.
            var status = await PermissionMethods.AskForRequiredStoragePermission();
            if (!status)
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // An empty list ends the export silently, without creating a file.
            if (_searchResult.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            var filePath = await ExportToShare.Instance.ToExcel(_searchResult, SelectedHeader.Title);

            // The file is handed on only when ToExcel returned a path that exists. Otherwise the
            // method just restores the controls.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // The standard content type for .xlsx workbooks, passed to the Android
                    // permission service with the path.
                    string strContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    try
                    {
                        DependencyService.Get<IShareFilePermission>().GrantPermission(filePath, strContentType);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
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
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = SelectedHeader.Title,
                            File = new ShareFile(filePath)
                        });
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

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Imports rows from an Excel file into the selected header. It requires a valid
        /// subscription, with no count allowance, and storage permission. The first sheet is read
        /// with its first row as column names. The column count picks the layout: 3 to 6, exactly
        /// 9, or more than 9. Any other count shows "File Error". Rows are saved in one batch, and
        /// the page then reloads through ImportToExcelSave.
        /// </summary>
        async Task ImportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();

            if (!Settings.IsSubValid)
            {
                var translateExtension = new TranslateExtension() { Text = AppResources.FreeWarning2 };
                await DisplayAlert("No Valid", translateExtension.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            var status = await PermissionMethods.AskForRequiredStoragePermission();
            if (!status)
            {

                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            Dictionary<DevicePlatform, IEnumerable<string>> platformTypesImport = new Dictionary<DevicePlatform, IEnumerable<string>>();
            // The picker accepts spreadsheet files only: type identifiers on iOS and MIME types on
            // Android.
            platformTypesImport.Add(DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" });
            platformTypesImport.Add(DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" });

            var fileTypes = new FilePickerFileType(platformTypesImport);


            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = fileTypes,
            });

            // A null result means the picker was dismissed. The method then only restores the
            // controls.
            if (result != null)
            {
                try
                {
                    // ExcelDataReader uses FallbackEncoding for text when the file itself does not
                    // state an encoding.
                    var config = new ExcelReaderConfiguration
                    {
                        FallbackEncoding = Encoding.Unicode
                    };
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(await result.OpenReadAsync(), config))
                    {
                        // UseHeaderRow makes the first sheet row the column names instead of a
                        // data row. This is what lets the branch for more than 9 columns look
                        // cells up by name.
                        var asDataSetConfig = new ExcelDataSetConfiguration
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration
                            {
                                UseHeaderRow = true
                            }
                        };

                        var dataset = reader.AsDataSet(asDataSetConfig);

                        if (dataset.Tables.Count == 0)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }

                        //Column Check
                        // 6 or 9 or X


                        List<BarcodeItemsModel> lstBarcode = new List<BarcodeItemsModel>();


                        // Short layout: only columns 0 to 2 (barcode, name, order quantity) are
                        // read. For example, a five-column sheet ignores columns 3 and 4.
                        // Location, expiry date and comment start empty, and the instruction
                        // quantity starts at 0.
                        if (dataset.Tables[0].Columns.Count >= 3 && dataset.Tables[0].Columns.Count <= 6)
                        {
                            double orderQty = 0;

                            foreach (DataRow dr in dataset.Tables[0].Rows)
                            {
                                // Rows with an empty first cell, including blank cells read as
                                // DBNull, are skipped. No row is stored without a barcode.
                                if (string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    continue;
                                }

                                orderQty = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());

                                lstBarcode.Add(new BarcodeItemsModel
                                {
                                    HeaderID = SelectedHeader.ID,
                                    Barcode = dr[0].ToString()?.Trim(),
                                    BarcodeName = dr[1].ToString(),
                                    OrderQty = orderQty,
                                    ScanDate = string.Empty,
                                    Location = string.Empty,
                                    ExpiryDate = string.Empty,
                                    Comment = string.Empty,
                                    InstructQty = 0,
                                    // 2022.08.05
                                    ModifyDate = string.Empty
                                });
                            }

                            await ImportToExcelSave(lstBarcode);

                        }
                        else if (dataset.Tables[0].Columns.Count == 9)
                        {
                            // Nine-column layout by position: 0 barcode, 1 name, 2 order quantity,
                            // 3 instruction quantity, 4 location, 5 expiry date, 6 comment.
                            // Columns 7 and 8 are not read.
                            double orderQty = 0;
                            double instructQty = 0;

                            foreach (DataRow dr in dataset.Tables[0].Rows)
                            {
                                if (string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    continue;
                                }

                                orderQty = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                instructQty = StringToDouble.Instance.ConvertToDouble(dr[3].ToString());

                                string strExpiryDate = string.Empty;

                                // The expiry cell is parsed with Convert.ToDateTime under the
                                // current culture and stored as year-month-day text. A cell that
                                // does not parse becomes an empty date instead of failing the
                                // import.
                                if (!string.IsNullOrEmpty(dr[5].ToString()))
                                {
                                    try
                                    {
                                        strExpiryDate = Convert.ToDateTime(dr[5].ToString()).ToString("yyyy-MM-dd");
                                    }
                                    catch (Exception)
                                    {
                                        strExpiryDate = string.Empty;
                                    }
                                }

                                lstBarcode.Add(new BarcodeItemsModel
                                {
                                    HeaderID = SelectedHeader.ID,
                                    Barcode = dr[0].ToString()?.Trim(),
                                    BarcodeName = dr[1].ToString(),
                                    OrderQty = orderQty,
                                    ScanDate = string.Empty,
                                    Location = dr[4].ToString(),
                                    ExpiryDate = strExpiryDate,
                                    Comment = dr[6].ToString(),
                                    InstructQty = instructQty,
                                    // 2022.08.05
                                    ModifyDate = string.Empty
                                });
                            }

                            await ImportToExcelSave(lstBarcode);

                        }
                        else if (dataset.Tables[0].Columns.Count > 9)
                        {
                            // Added columns are matched to the sheet's columns by the names stored
                            // in the database.
                            List<BarcodeAddColumnModel> headerAddColumn = await database.GetBarcodeColumnAsync();

                            // Same fixed columns 0 to 6 as the nine-column layout. Only the
                            // AddInfo handling below differs.
                            double orderQty = 0;
                            double instructQty = 0;

                            foreach (DataRow dr in dataset.Tables[0].Rows)
                            {
                                if (string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    continue;
                                }

                                orderQty = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                instructQty = StringToDouble.Instance.ConvertToDouble(dr[3].ToString());

                                string strExpiryDate = string.Empty;

                                if (!string.IsNullOrEmpty(dr[5].ToString()))
                                {
                                    try
                                    {
                                        strExpiryDate = Convert.ToDateTime(dr[5].ToString()).ToString("yyyy-MM-dd");
                                    }
                                    catch (Exception)
                                    {
                                        strExpiryDate = string.Empty;
                                    }
                                }


                                // Maps each configured column ID to the row's cell text and is
                                // stored as JSON in AddInfo. For example, one present column with
                                // ID 3 and cell "A" gives {"3":"A"}, because Json.NET writes
                                // integer keys as strings.
                                Dictionary<int, string> dicAddColumn = new Dictionary<int, string>();

                                foreach (BarcodeAddColumnModel item in headerAddColumn)
                                {
                                    // Indexing Columns by a name the sheet lacks gives null, and
                                    // that configured column is skipped.
                                    if (!string.IsNullOrEmpty(dataset.Tables[0].Columns[item.ColumnName]?.ColumnName))
                                    {
                                        dicAddColumn.Add(item.ID, dr[item.ColumnName].ToString());
                                    }
                                }

                                string columnJsonString = JsonConvert.SerializeObject(dicAddColumn);

                                lstBarcode.Add(new BarcodeItemsModel
                                {
                                    HeaderID = SelectedHeader.ID,
                                    Barcode = dr[0].ToString()?.Trim(),
                                    BarcodeName = dr[1].ToString(),
                                    OrderQty = orderQty,
                                    ScanDate = string.Empty,
                                    Location = dr[4].ToString(),
                                    ExpiryDate = strExpiryDate,
                                    Comment = dr[6].ToString(),
                                    InstructQty = instructQty,
                                    // 2022.08.05
                                    ModifyDate = string.Empty,
                                    AddInfo = columnJsonString
                                });
                            }
                            await ImportToExcelSave(lstBarcode);

                        }
                        else
                        {
                            // Sheets with 7 or 8 columns, or fewer than 3, fall here, and nothing
                            // is imported.
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while reading or building the rows ends up here.
                    // ImportToExcelSave runs only after the loop, so nothing from that file is
                    // saved.
                    await Application.Current.MainPage.DisplayAlert("Excel", ex.Message, "OK");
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
        /// Public entry point the page calls when it appears. ImportToExcelSave also calls it. It
        /// posts work to the main thread that reloads the header's rows from the database, sets
        /// ItemCount and the title, and replaces the list with one Reset. It then applies the
        /// inspection-mode counters and recomputes the total. It needs the database and
        /// SelectedHeader to be set when the posted work runs.
        /// </summary>
        public void OnAppearing()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IList<BarcodeItemsModel> items = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                // ItemCount is reset from the stored row count, which corrects any drift from the
                // in-memory increments and decrements.
                SelectedHeader.ItemCount = items.Count;
                PageTitle = SelectedHeader.DisplayName;


                // The list is cleared and refilled with a single Reset notification rather than
                // one notification per row.
                _searchResult.Clear();

                // 2022-08-08
                List<ProductListItem> lstSearchResult = new List<ProductListItem>();
                // Each stored record becomes a display row with the same fields. A null or empty
                // AddInfo becomes an empty string.
                foreach (BarcodeItemsModel item in items)
                {
                    lstSearchResult.Add(new ProductListItem
                    {
                        ID = item.ID,
                        HeaderID = item.HeaderID,
                        Barcode = item.Barcode,
                        BarcodeName = item.BarcodeName,
                        OrderQty = item.OrderQty,
                        Location = item.Location,
                        ExpiryDate = item.ExpiryDate,
                        Comment = item.Comment,
                        InstructQty = item.InstructQty,
                        ScanDate = item.ScanDate,
                        // 2022.08.05
                        ModifyDate = item.ModifyDate,
                        AddInfo = (string.IsNullOrEmpty(item.AddInfo) ? "" : item.AddInfo)
                    });
                }
                _searchResult.AddRange(lstSearchResult, NotifyCollectionChangedAction.Reset);


                // In inspection mode, the title becomes "(rows/scanned) Title". For example, 10
                // rows with 4 non-empty ScanDates give "Scan (4)" and "(10/4) Title". Only the
                // empty string counts as unscanned, so a null ScanDate is counted as scanned.
                if (SelectedHeader.IsInspection == "Y")
                {
                    ScanButtonName = string.Format("{0} ({1})", "Scan", SearchResult.Where(i => i.ScanDate != "").Count());
                    PageTitle = string.Format("({0}/{1}) {2}", SelectedHeader.ItemCount.ToString(), SearchResult.Where(i => i.ScanDate != "").Count(), SelectedHeader.Title);
                }

                ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
            });
        }

        /// <summary>
        /// Handles a barcode typed or scanned into the entry. The parameter is the entry control.
        /// In inspection mode, an unknown barcode triggers a warning. Otherwise the barcode is
        /// inserted as a new row, or an existing row is raised, saved and selected. The entry then
        /// gets its text selected and its focus back, ready for the next input.
        /// </summary>
        private async Task NewProductCompleted(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (NewProductCompletedCommand as Command).ChangeCanExecute();


            // Input that is empty after trimming only restores the controls.
            if (string.IsNullOrEmpty(NewProduct.Trim()))
            {
                IsControlEnable = true;
                IsBusy = false;
                (NewProductCompletedCommand as Command).ChangeCanExecute();
                return;
            }

            // 검수모드인 경우.
            if (SelectedHeader.IsInspection == "Y")
            {
                // In inspection mode, the barcode must already be in the list. The comparison uses
                // NewProduct exactly as entered.
                ProductListItem pl = _searchResult.FirstOrDefault(i => i.Barcode == NewProduct);

                if (pl == null)
                {
                    // On Android the parameter must be an ExtendedEntryBarcodeScan, and on iOS an
                    // Entry, because the casts are direct.
                    if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                    {
                        var entry = (ExtendedEntryBarcodeScan)obj;

                        // Toggling IsEnabled, then selecting the whole text from position 0 and
                        // focusing, means the next input replaces the old text. On Android the
                        // keyboard is also hidden again.
                        entry.IsEnabled = false;
                        entry.IsEnabled = true;

                        entry.CursorPosition = 0;
                        if (entry.Text != null)
                            entry.SelectionLength = entry.Text.Length;
                        entry.Focus();
                        entry.HideKeyboard();
                    }
                    else if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                    {
                        var entry = (Entry)obj;
                        entry.IsEnabled = false;
                        entry.IsEnabled = true;

                        entry.CursorPosition = 0;
                        if (entry.Text != null)
                            entry.SelectionLength = entry.Text.Length;
                        entry.Focus();

                    }

                    var translateExtension = new TranslateExtension() { Text = AppResources.InspectWarning };
                    await DisplayAlert(NewProduct, translateExtension.Text);
                    IsControlEnable = true;
                    IsBusy = false;
                    (NewProductCompletedCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // With IsScanDuplicate on, every entry becomes a new row, even for a barcode already
            // in the list.
            if (Settings.IsScanDuplicate)
            {
                await NewItemInsert(NewProduct);
            }
            else
            {
                ProductListItem pl = _searchResult.FirstOrDefault(i => i.Barcode == NewProduct.Trim());

                if (pl == null) // 신규
                {
                    await NewItemInsert(NewProduct.Trim());
                }
                else
                {
                    // With IsScanDuplicateCount off, no flag is set. The save call below writes
                    // nothing, and the existing row is only scrolled to and selected.
                    if (Settings.IsScanDuplicateCount)
                    {
                        pl.ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // 2022.08.05
                        pl.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        pl.ScanStatus = "UPDATE";
                        // Worked example: a row at quantity 2 becomes 3, with ScanDate and
                        // ModifyDate set to now. The "UPDATE" flag makes the call below store it.
                        pl.OrderQty += 1;
                    }


                    await OrderQtyEntryTextChanged(pl);

                    // Here the matched row is centred in view, while ScannerResultReceived scrolls
                    // it to the start.
                    _collectionView.ScrollTo(pl, position: ScrollToPosition.Center);
                    SelectedItem = pl;

                }
            }


            if (SelectedHeader.IsInspection == "Y")
            {
                ScanButtonName = string.Format("{0} ({1})", "Scan", SearchResult.Where(i => i.ScanDate != "").Count());
                PageTitle = string.Format("({0}/{1}) {2}", SelectedHeader.ItemCount.ToString(), SearchResult.Where(i => i.ScanDate != "").Count(), SelectedHeader.Title);
            }

            // Same entry reset as in the inspection warning above, applied after every accepted
            // input.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                var entry = (ExtendedEntryBarcodeScan)obj;

                entry.IsEnabled = false;
                entry.IsEnabled = true;

                entry.CursorPosition = 0;
                if (entry.Text != null)
                    entry.SelectionLength = entry.Text.Length;
                entry.Focus();
                entry.HideKeyboard();
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                var entry = (Entry)obj;

                entry.IsEnabled = false;
                entry.IsEnabled = true;

                entry.CursorPosition = 0;
                if (entry.Text != null)
                    entry.SelectionLength = entry.Text.Length;
                entry.Focus();
            }

            IsControlEnable = true;
            IsBusy = false;
            (NewProductCompletedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Inserts the rows in one batch and reloads the page through OnAppearing only when
        /// InsertAllAsync reports more than zero rows. An empty list causes no reload.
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
        /// Handles one barcode from the BLE scanner on the main thread. It follows the same rules
        /// as NewProductCompleted, without any entry control. In inspection mode, an unknown
        /// barcode triggers a warning. Before inserting, the list is scrolled to the top or bottom
        /// according to Settings.NewBarcodePosition. Any exception goes to crash tracking.
        /// </summary>
        private async Task ScannerResultReceived(string scanResult)
        {
            try
            {
                if (!string.IsNullOrEmpty(scanResult))
                {

                    if (SelectedHeader.IsInspection == "Y")
                    {
                        var pl = _searchResult.FirstOrDefault(i => i.Barcode == scanResult);
                        if (pl == null)
                        {
                            var translateExtension = new TranslateExtension() { Text = AppResources.InspectWarning };
                            await DisplayAlert(scanResult, translateExtension.Text);
                            return;
                        }
                    }

                    // Scrolling happens before the insert, so the view is already at the end where
                    // the new row will appear. Bottom uses the index of the current last row.
                    if (Settings.IsScanDuplicate)
                    {
                        switch (Settings.NewBarcodePosition)
                        {
                            case (int)NewBarcodePosition.Top:
                                _collectionView.ScrollTo(0, position: ScrollToPosition.Start);
                                break;
                            case (int)NewBarcodePosition.Bottom:
                                _collectionView.ScrollTo(_searchResult.Count - 1, position: ScrollToPosition.Start);
                                break;
                            default:
                                break;
                        }


                        await NewItemInsert(scanResult);

                    }
                    else
                    {
                        ProductListItem pl = _searchResult.FirstOrDefault(i => i.Barcode == scanResult);

                        if (pl == null) // 신규
                        {
                            switch (Settings.NewBarcodePosition)
                            {
                                case (int)NewBarcodePosition.Top:
                                    _collectionView.ScrollTo(0, position: ScrollToPosition.Start);
                                    break;
                                case (int)NewBarcodePosition.Bottom:
                                    _collectionView.ScrollTo(_searchResult.Count - 1, position: ScrollToPosition.Start);
                                    break;
                                default:
                                    break;
                            }

                            await NewItemInsert(scanResult);
                        }
                        else
                        {
                            // Same rescan rule as for typed input: a matching row's quantity is
                            // raised and saved only when IsScanDuplicateCount is on.
                            if (Settings.IsScanDuplicateCount)
                            {
                                pl.ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                // 2022.08.05
                                pl.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                pl.ScanStatus = "UPDATE";
                                pl.OrderQty += 1;
                            }

                            await OrderQtyEntryTextChanged(pl);
                            _collectionView.ScrollTo(pl, position: ScrollToPosition.Start);
                            SelectedItem = pl;
                        }
                    }

                    if (SelectedHeader.IsInspection == "Y")
                    {
                        ScanButtonName = string.Format("{0} ({1})", "Scan", SearchResult.Where(i => i.ScanDate != "").Count());
                        PageTitle = string.Format("({0}/{1}) {2}", SelectedHeader.ItemCount.ToString(), SearchResult.Where(i => i.ScanDate != "").Count(), SelectedHeader.Title);
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Adds one scanned barcode as a new row with quantity 1, taking name, location and AddInfo
        /// from the barcode master record when one exists. The value returned by InsertAsync is
        /// used as the row's ID. The row is placed at the top or bottom of the list, scrolled to
        /// and selected, and the header count rises. It returns -1 when an exception occurs before
        /// the insert completes.
        /// </summary>
        private async Task<int> NewItemInsert(string scanResult)
        {
            int result = -1;

            try
            {

                string barcodeName = string.Empty;
                string location = string.Empty;
                string addInfo = string.Empty;

                // An unknown barcode keeps empty strings for name, location and AddInfo.
                BarcodeModel barcodeModel = await database.GetBarcodeAsync(scanResult);
                if (barcodeModel != null)
                {
                    barcodeName = barcodeModel.BarcodeName;
                    location = barcodeModel.Location;
                    addInfo = barcodeModel.AddInfo;
                }

                // ScanDate and ModifyDate come from two separate DateTime.Now calls, so they can
                // differ by a few milliseconds.
                BarcodeItemsModel barcodeItemsModel = new BarcodeItemsModel()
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
                    // 2022.08.05
                    ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    AddInfo = addInfo
                };

                result = await database.InsertAsync(barcodeItemsModel);
                // The display row is built only when InsertAsync returns a positive value.
                // Otherwise the list and the counts stay as they were.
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
                        // 2022.08.05
                        ModifyDate = barcodeItemsModel.ModifyDate,
                        AddInfo = addInfo
                    };

                    // Any NewBarcodePosition other than Top or Bottom still saves the row, but
                    // leaves it out of the visible list until the next reload.
                    switch (Settings.NewBarcodePosition)
                    {
                        case (int)NewBarcodePosition.Top:
                            _searchResult.Insert(0, pl);
                            break;
                        case (int)NewBarcodePosition.Bottom:
                            _searchResult.Add(pl);
                            break;
                        default:
                            break;
                    }

                    _collectionView.ScrollTo(pl, position: ScrollToPosition.Start);
                    SelectedItem = pl;

                    // The count rises in memory only. OnAppearing later resets it from the
                    // database.
                    SelectedHeader.ItemCount += 1;
                    PageTitle = SelectedHeader.DisplayName;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            // The total is recomputed on every path, including after a failed insert.
            ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();

            return result;
        }

        private Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            // Embedded resources are looked up under the "BarcodeScanner.Sounds." prefix.
            // GetManifestResourceStream returns null when no resource has that name.
            var stream = assembly.GetManifestResourceStream("BarcodeScanner.Sounds." + filename);
            return stream;
        }

        /// <summary>
        /// Must run before scans arrive for the beep to be heard, because neither player has a
        /// sound until it is loaded here.
        /// </summary>
        public void SoundInit()
        {
            _playerBeep.Load(GetStreamFromFile("beep07.mp3"));
            _playerCaution.Load(GetStreamFromFile("beep06.mp3"));
        }

        /// <summary>
        /// Either the header's DisplayName or, in inspection mode, the "(rows/scanned) Title" form.
        /// </summary>
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }
        /// <summary>
        /// Reading any header field before this is set throws in almost every method, so the page
        /// sets it first.
        /// </summary>
        public BarcodeHeaderModel SelectedHeader
        {
            get => _selectedHeader;
            set => SetProperty(ref _selectedHeader, value);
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
        /// Set after inserts, rescans and edits so the view highlights that row. LineItemDelete
        /// reads it.
        /// </summary>
        public ProductListItem SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }



        /// <summary>
        /// Bound to the barcode entry. NewProductCompleted reads it when the entry completes.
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

        /// <summary>
        /// Exposes the same collection instance as _searchResult, so bindings see every change made
        /// through the field.
        /// </summary>
        public ObservableRangeCollection<ProductListItem> SearchResult => _searchResult;

        /// <summary>
        /// Setting this flag does not refresh the commands by itself. Each handler calls
        /// ChangeCanExecute after changing it.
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
        /// Shows the last connected scanner's name. The constructor fills it from Settings, and a
        /// successful ConnectEvent updates it.
        /// </summary>
        public string BleLastName
        {
            get => _bleLastName;
            set => SetProperty(ref _bleLastName, value);
        }

        /// <summary>
        /// Status text from the adapter's state changes and connection events.
        /// </summary>
        public string BluetoothLeState
        {
            get => _bluetoothLeState;
            set => SetProperty(ref _bluetoothLeState, value);
        }
        /// <summary>
        /// Sum of OrderQty over every row in the list, used as the displayed piece count.
        /// </summary>
        public double ScanCount4EA
        {
            get => _scanCount4EA;
            set => SetProperty(ref _scanCount4EA, value);
        }
    }
}
