/*
 * Carries scan results from a camera preview control out to shared code in two ways.
 * OnBarcodeDetected and OnScannerStatusChanged forward data to bindable ICommand properties after
 * filtering out missing values. The other methods raise plain events for results, connection state
 * text, camera scanning state and toggle requests. Only the two command values are held between
 * calls.
 */
using System;
using System.Windows.Input;
using BarcodeScanner.Models;
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public class CameraPreview : View
    {
        /// <summary>
        /// Bindable so a view model can supply the command through binding; it stays null until
        /// set.
        /// </summary>
        public static readonly BindableProperty BarcodeDetectedCommandProperty =
        BindableProperty.Create(nameof(BarcodeDetectedCommand), typeof(ICommand), typeof(CameraPreview));

        public static readonly BindableProperty ScannerStatusChangedCommandProperty =
        BindableProperty.Create(nameof(ScannerStatusChangedCommand), typeof(ICommand), typeof(CameraPreview));

        public ICommand BarcodeDetectedCommand
        {
            get { return (ICommand)GetValue(BarcodeDetectedCommandProperty); }
            set { SetValue(BarcodeDetectedCommandProperty, value); }
        }

        public ICommand ScannerStatusChangedCommand
        {
            get { return (ICommand)GetValue(ScannerStatusChangedCommandProperty); }
            set { SetValue(ScannerStatusChangedCommandProperty, value); }
        }

        #region Commands For Received Results
        public void OnBarcodeDetected(string barcodeData)
        {
            // Null text is dropped, and the command's CanExecute decides whether it runs, so a
            // view model can pause handling without unbinding.
            if (barcodeData != null && BarcodeDetectedCommand != null && BarcodeDetectedCommand.CanExecute(barcodeData))
                BarcodeDetectedCommand?.Execute(barcodeData);
        }

        public void OnScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            // Forwarded only when Status is set; unlike the barcode path, CanExecute is not
            // consulted.
            if (scannerStatusModel.Status != null)
                ScannerStatusChangedCommand?.Execute(scannerStatusModel);
        }
        #endregion

        #region Events For Received Results
        public event EventHandler<ScannedResult> ResultReceived;

        public void OnResultReceived(ScannedResult args)
        {
            ResultReceived?.Invoke(this, args);
        }

        public event EventHandler OnToggleScanning;

        public void ToggleScanning()
        {
            // Raised with null event args, so handlers must read no data from them.
            OnToggleScanning?.Invoke(this, null);
        }

        public event EventHandler<string> ConnectionStateChanged;

        public void OnConnectionStateChanged(string args)
        {
            ConnectionStateChanged?.Invoke(this, args);
        }

        public event EventHandler<bool> OnCameraScanningChanged;

        public void CameraScanningChanged(bool args)
        {
            OnCameraScanningChanged?.Invoke(this, args);
        }
        #endregion
    }
}
