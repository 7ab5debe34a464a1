/*
 * Declares one method whose implementers supply a folder location as a string.
 */
using System.Net.Http.Headers;

namespace BarcodeScanner.Interfaces
{
    public interface IExportFilesToLocation
    {
        string GetFolderLocation();
    }
}
