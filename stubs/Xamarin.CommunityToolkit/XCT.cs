// Stands in for Xamarin.CommunityToolkit's XCT initializer and its XAML namespace declarations.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit
{
    public static class XCT
    {
        // Nothing needs setting up here: every type of this assembly works without a platform.
        public static void Init()
        {
        }
    }
}
