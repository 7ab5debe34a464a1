// Stands in for Xamarin.CommunityToolkit.Extensions.NavigationExtensions (showing a popup).
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        // No screen draws the popup: it joins Popup.ShownPopups, and the task ends with the result
        // it is dismissed with.
        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            return popup.Show();
        }
    }
}
