/*
 * SQLite-mapped header row for a scan list, holding a title, a date, counts and an inspection
 * flag. Its two [Ignore] properties are computed for display and never stored as columns.
 */
using SQLite;
using System;
using Xamarin.CommunityToolkit.Extensions;

namespace BarcodeScanner.Models
{
    public class BarcodeHeaderModel : BaseModel
    {
        public string Title { get; set; }
        public string HeaderDate { get; set; }
        public int ItemCount { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Puts the item count in parentheses before the title, e.g. ItemCount 5 and Title "Shelf"
        /// give "(5)Shelf".
        /// </summary>
        [Ignore]
        public string DisplayName
        {
            get {
                return "(" + ItemCount.ToString() + ")" + Title;  }
        }
        public string GroupName { get; set; }

        public string IsInspection { get; set; }

        public int ScanCount { get; set; }

        /// <summary>
        /// Returns the localized InspectionMode text only when IsInspection is exactly "Y"; any
        /// other value, null included, gives an empty string.
        /// </summary>
        [Ignore]
        public string Inspect
        {
            get
            {
                string strres = string.Empty;
                if(IsInspection=="Y")
                {
                    strres = new TranslateExtension() { Text = BarcodeScanner.Resources.AppResources.InspectionMode }.Text;
                }
                return strres;
            }
        }
    }
}
