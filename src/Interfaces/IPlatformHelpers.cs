/*
 * Declares an awaitable Bluetooth permission check and request that yields a Xamarin.Essentials
 * PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BarcodeScanner.Interfaces
{
    public interface IPlatformHelpers
    {
        Task<PermissionStatus> CheckAndRequestBluetoothPermissions();
    }
}
