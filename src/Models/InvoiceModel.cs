/*
 * SQLite-mapped invoice record whose key InvoiceId is not auto-incremented, so the caller must
 * assign a unique value before insert.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using SQLite;

namespace BarcodeScanner.Models
{
    public class InvoiceModel
    {
        [PrimaryKey, Indexed]
        public int InvoiceId { get; set; }

        [Indexed]
        public string InvoiceDate { get; set; }

        public string InvoiceTitle { get; set; }

        public string CreateDate { get; set; }

        /// <summary>
        /// Not stored, so it reads 0 after loading until code sets it; DisplayName shows a count of
        /// 3 as "(3)Title".
        /// </summary>
        [Ignore]
        public int ItemCount { get; set; }

        [Ignore]
        public string DisplayName
        {
            get
            {
                return "(" + ItemCount.ToString() + ")" + InvoiceTitle;
            }
        }
    }
}
