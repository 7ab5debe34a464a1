/*
 * Declares one parameterless void operation, OpenAppSettings, whose behavior each implementer
 * provides.
 */
namespace BarcodeScanner.Interfaces
{
    public interface IPermissionSettingsService
    {
        void OpenAppSettings();
    }
}
