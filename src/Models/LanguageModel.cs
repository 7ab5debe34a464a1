/*
 * Pairs a language's display name with its short name.
 */
namespace BarcodeScanner.Models
{
    public class LanguageModel
    {
        public string DisplayName { get; set; }

        public string ShortName { get; set; }
    }
}
