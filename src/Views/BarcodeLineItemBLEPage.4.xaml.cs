using BarcodeScanner.Models;
using BarcodeScanner.Services;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        
    }
}
