/*
 * SQLite table rows for added columns, each with a required name, type and row number.
 */
using SQLite;
using Xamarin.CommunityToolkit.ObjectModel;

namespace BarcodeScanner.Models
{
    /// <summary>
    /// sitem  컬럼 추가 테이블 
    /// </summary>
    public class BarcodeAddColumnModel : BaseModel
    {
        /// <summary>
        /// The unique index makes a second insert with the same ColumnName fail as a constraint
        /// violation.
        /// </summary>
        [NotNull]
        [Indexed(Name = "uidx_columnName", Order = 1, Unique = true)]
        public string ColumnName { get; set; }

        [NotNull]
        public string ColumnType { get; set; }

        [NotNull]
        public int RowNumber { get; set; }
    }
}
