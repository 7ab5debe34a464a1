using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BarcodeScanner.Interfaces
{
    /// <summary>
    /// Platform contract for the tracking-consent prompt; callers check the current status before
    /// requesting and receive the outcome through a callback.
    /// </summary>
    public interface IAppTrackingTransparencyService
    {
        /// <summary>
        /// Get the App Tracking Transparency authorization status.
        /// </summary>
        /// <returns>A task to represent the asnyc awaitable operation.</returns>
        Task<PermissionStatus> CheckStatusAsync();
        /// <summary>
        /// Request the App Tracking Transparency authorization permission.
        /// </summary>
        /// <returns>A task to represent the asnyc awaitable operation.</returns>
        Task RequestAsync(Action<PermissionStatus> completionAction);
    }
}
