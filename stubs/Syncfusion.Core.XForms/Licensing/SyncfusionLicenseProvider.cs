// Stands in for Syncfusion.Licensing (SyncfusionLicenseProvider and Platform): the key is only recorded;
// no licence is ever valid here, so ValidateLicense always refuses.
namespace Syncfusion.Licensing
{
    public enum Platform
    {
        UWP
    }

    public static class SyncfusionLicenseProvider
    {
        /// <summary>The last key passed to RegisterLicense.</summary>
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }

        /// <summary>Refuses every key: there is no licence server to check it against.</summary>
        public static bool ValidateLicense(Platform platform, out string message)
        {
            message = "No valid licence for platform " + platform + ".";
            return false;
        }
    }
}
