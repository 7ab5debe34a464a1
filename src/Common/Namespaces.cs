// The app's files import these namespaces (using BarcodeScanner.Common, .Utility, .Extensions,
// .AdMob, .Views.Bases, and xmlns:admob in XAML); a C# namespace exists only while it holds a
// type, so each holds one empty marker.
namespace BarcodeScanner.Common
{
    internal static class NamespaceMarker { }
}

namespace BarcodeScanner.Utility
{
    internal static class NamespaceMarker { }
}

namespace BarcodeScanner.Extensions
{
    internal static class NamespaceMarker { }
}

namespace BarcodeScanner.AdMob
{
    internal static class NamespaceMarker { }
}

namespace BarcodeScanner.Views.Bases
{
    internal static class NamespaceMarker { }
}
