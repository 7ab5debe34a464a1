/*
 * Declares one void method taking a file path together with its MIME type.
 */
namespace BarcodeScanner.Interfaces
{
    public interface IShareFilePermission
    {
        void GrantPermission(string path, string mimeType);
    }
}
