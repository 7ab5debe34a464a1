using System;
using SQLite;
using System.IO;

namespace BarcodeScanner.Data
{
    public static class Constants
    {
        public const string DatabaseFilename = "barcodedsit.db3";
        /// <summary>
        /// SharedCache lets the async connection and the synchronous ones opened on this same path
        /// share one page cache.
        /// </summary>
        public const SQLite.SQLiteOpenFlags Flags =
            // open the database in read/write mode
            SQLiteOpenFlags.ReadWrite |
            // create the database if it doesn't exist
            SQLiteOpenFlags.Create |
            // enable multi-threaded database access
            SQLiteOpenFlags.SharedCache;

        public static string DatabasePath
        {
            get
            {
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, DatabaseFilename);
            }
        }
    }
}
