/*
 * Base for tables that need an auto-incrementing integer primary key named ID.
 */
using SQLite;

namespace BarcodeScanner.Models
{
    public class BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

    }
}
