/*
 * Checks the shell the app builds at start and the order in which App picks its language. A stored
 * setting comes first, then a device culture that matches a known language, then English, and the
 * result is saved to Settings.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BarcodeScanner.Helpers;
using BarcodeScanner.Platform;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xunit;

namespace BarcodeScanner.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task App_builds_its_shell_with_five_flyout_items_and_two_menu_items_translated()
        {
            await TestApp.StartAsync();

            var items = TestApp.Shell.Items;
            // Menu items are recognised by their type's name; every other item counts as a flyout
            // item, kept in shell order.
            var menus = items.Where(i => i.GetType().Name == "MenuShellItem").Select(i => i.Title).ToList();
            var flyouts = items.Where(i => i.GetType().Name != "MenuShellItem").Select(i => i.Title).ToList();

            Assert.Equal(new[] { "Barcode Scanner", "Barcode Master", "Settings", "Email", "Payment" }, flyouts);
            Assert.Equal(new[] { "DB Backup", "DB Restore" }, menus);
            Assert.IsType<Views.BarcodeHeaderListView>(TestApp.CurrentPage);
        }

        [Fact]
        public async Task Language_comes_from_the_stored_setting_else_the_device_culture_else_english()
        {
            // Saved so the finally puts the thread's culture back for later tests.
            var deviceCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // A stored language wins over the device's culture.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                await TestApp.StartAsync();
                Settings.Language = "ko";
                // Each new App picks the language again, without a fresh start.
                new App();
                Assert.Equal("ko", LocalizationResourceManager.Current.CurrentCulture.Name);
                Assert.Equal("설정", LocalizationResourceManager.Current["Settings"]);

                // None stored: a device culture that matches an entry is taken.
                Settings.Language = string.Empty;
                // ko-KR matches the ko entry, which is then stored as the setting.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                new App();
                Assert.Equal("ko", Settings.Language);

                // None stored and no match: English.
                Settings.Language = string.Empty;
                // No entry matches de-DE, so en is stored and the resources read in English again.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                new App();
                Assert.Equal("en", Settings.Language);
                Assert.Equal("Settings", LocalizationResourceManager.Current["Settings"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = deviceCulture;
            }
        }
    }
}
