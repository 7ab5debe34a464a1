/*
 * Singleton service that checks for a cellular connection and reads text from a fixed update
 * endpoint over HTTP. Both fetch methods create a new HttpClient per call and read the body only
 * when the status is a success. They catch any exception and return a default result instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Services
{
    public class VersionCheck
    {
        Version versionServer;
        Version versionClient;
        string url = "https://updates.example/license";

        private VersionCheck()
        {
        }

        /// <summary>
        /// Created eagerly when the type initializes; the private constructor leaves Instance as
        /// the only way to reach it.
        /// </summary>
        private static readonly VersionCheck instance = new VersionCheck();

        public static VersionCheck Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Returns true only when the connection profiles include Cellular; otherwise it shows an
        /// alert on Application.Current.MainPage, which must be set, and returns false once the
        /// user dismisses the alert.
        /// </summary>
        public async Task<bool> IsNetworkAccess()
        {
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.Cellular))// 인터넷연결 여부 확인
            {
                return true;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("인터넷 연결 오류", "LTE 연결 확인\n다시 처리해 주세요.", "OK");
                return false;
            }
        }

        /// <summary>
        /// Parses the response body as a Version such as "1.2.3"; after a failed status, a network
        /// error or an unparsable body it returns whatever versionServer held before, which is null
        /// if no fetch has succeeded.
        /// </summary>
        private async Task<Version> GetVersionServer()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    if (response.IsSuccessStatusCode)
                    {
                        versionServer = new Version(response.Content.ReadAsStringAsync().Result);
                    }
                }
            }
            catch (Exception)
            {
            }

            return versionServer;
        }

        /// <summary>
        /// Returns the raw response body, or an empty string when the status is not a success or
        /// any exception occurs.
        /// </summary>
        public async Task<string> GetServerLicense()
        {
            string result = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(new Uri(url));

                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
