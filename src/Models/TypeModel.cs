/*
 * Simple pair of a code and a name.
 */
namespace BarcodeScanner.Models
{
    public class TypeModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
