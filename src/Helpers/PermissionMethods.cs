using System;
using System.Threading.Tasks;

using Xamarin.Essentials;

namespace BarcodeScanner.Helpers
{
    /// <summary>
    /// Permission checks that never throw. Any exception is swallowed and yields false.
    /// </summary>
    public class PermissionMethods
    {
        /// <summary>
        /// Camera permission for devicecamera.
        /// </summary>
        public static async Task<bool> AskForRequiredCameraPermission()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                // Early return when permission has granted.
                if (status == PermissionStatus.Granted)
                    return true;

                // For on ios don't allow after first deny.
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                    return false;

                // Request the permission.
                await Permissions.RequestAsync<Permissions.Camera>();

                // Get again the status to check if Permission granted.
                status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                // The result of the request is ignored, so the status is read again. Any status
                // other than Granted, including Limited or Restricted, gives false.
                if (status == PermissionStatus.Granted)
                    return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Check permissiom and try request permission for storgare.
        /// </summary>
        public static async Task<bool> AskForRequiredStoragePermission()
        {
            try
            {
                // Version.Major is the Android release number, so this covers Android 13 and
                // later. There the storage read permission is no longer granted, and exports only
                // write to the app cache directory.
                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
                {
                    return true;
                }


                // On iOS, Denied returns false without a prompt, and ExportToShare then opens the
                // app settings.
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                // Early return when permission has granted.
                if (status == PermissionStatus.Granted)
                    return true;

                // For on ios don't allow after first deny.
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                    return false;

                // Request the permission.
                await Permissions.RequestAsync<Permissions.StorageRead>();

                // Get again the status to check if Permission granted.
                status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                if (status == PermissionStatus.Granted)
                    return true;
            }
            catch (Exception)
            {

            }
            return false;
        }


    }
}
