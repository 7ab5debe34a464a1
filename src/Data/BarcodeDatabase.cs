/*
 * Handles the SQLite reads and writes for barcode headers, scanned line items, the barcode master
 * and extra column definitions. Callers await the shared Instance. Its first use builds the
 * object, which opens the connection into a static field, and then creates the four tables. Every
 * async query then goes through that static connection. Generic methods take their table name from
 * the model type's name, so T must match a table. Several write methods catch exceptions and
 * return -1 instead. ItemUpdate and DeleteLineItems open their own synchronous connection to the
 * same file, each for one transaction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using BarcodeScanner.Models;
using System.Collections;

namespace BarcodeScanner.Data
{
    public class BarcodeDatabase
    {
        /// <summary>
        /// This connection is shared by every instance, and each constructor call replaces it. All
        /// async methods read this field rather than anything held per object.
        /// </summary>
        private static SQLiteAsyncConnection Database;

        /// <summary>
        /// Table creation has to come after the constructor, because CreateTableAsync runs on the
        /// static connection the constructor sets. Repeated awaits of Instance reuse the one object
        /// made here.
        /// </summary>
        public static readonly AsyncLazy<BarcodeDatabase> Instance = new AsyncLazy<BarcodeDatabase>(async () =>
        {
            var instance = new BarcodeDatabase();
            await Database.CreateTableAsync<BarcodeHeaderModel>();
            await Database.CreateTableAsync<BarcodeItemsModel>();
            await Database.CreateTableAsync<BarcodeModel>();
            await Database.CreateTableAsync<BarcodeAddColumnModel>();
            return instance;
        });

        public BarcodeDatabase()
        {
            try
            {
                // If opening fails, the error is only written to the console, so Database keeps
                // whatever value it had before.
                Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        public async Task BackupAsync(string backupPath)
        {
            try
            {
                // "main" names the primary database to copy. The error is logged and then
                // rethrown, so the caller still sees the failure.
                await Database.BackupAsync(backupPath, "main");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        public async Task<IList<T>> GetDataAsync<T>()
            where T : class, new()
        {
            // The table name comes from the type name, so T must be a mapped table that has an Id
            // column.
            string SQL = $"SELECT * FROM {typeof(T).Name} ORDER BY Id;";

            return await Database.QueryAsync<T>(SQL);
        }
        public Task<List<BarcodeAddColumnModel>> GetBarcodeColumnAsync()
        {
            // Rows are ordered by RowNumber, and Id settles the order between equal row numbers.
            string _sql = "SELECT * FROM [BarcodeAddColumnModel] ORDER BY RowNumber, Id";

            return Database.QueryAsync<BarcodeAddColumnModel>(_sql);
        }
        public async Task<int> GetBarcodeScanCountAsync()
        {
            int result = 0;
            // The awaited continuation stores the scalar before the method returns. The result is
            // the total row count of BarcodeItemsModel, or 0 for an empty table.
            await Database.ExecuteScalarAsync<int>("SELECT COUNT(ID) FROM [BarcodeItemsModel]").ContinueWith(t =>
            {
                result = t.Result;
            });

            return result;
        }
        public async Task<BarcodeModel> GetBarcodeAsync(string barcode)
        {
            BarcodeModel model = new BarcodeModel();
            // Matches the exact barcode text, and only the first matching row is returned.
            string _sql = @"
							SELECT
                                ID
							,	Barcode
							,	BarcodeName
                            ,   Category
                            ,   Location
                            ,   Comment
                            ,   AddInfo
							FROM
								[BarcodeModel]
							WHERE Barcode = ?
							;";

            // The empty model created above is returned only if the query throws. Otherwise the
            // query's own result replaces it, including whatever it gives when no row matches.
            try
            {
                model = await Database.FindWithQueryAsync<BarcodeModel>(_sql, barcode);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return model;
        }
        public async Task<BarcodeAddColumnModel> GetBarcodeColumnTypeAsync(string columnName)
        {
            BarcodeAddColumnModel model = new BarcodeAddColumnModel();
            // Looks up a column definition by its name. Unlike the ID overload, this query leaves
            // RowNumber unselected.
            string _sql = "SELECT ID, ColumnName, ColumnType FROM BarcodeAddColumnModel  WHERE ColumnName = ?";

            try
            {
                model = await Database.FindWithQueryAsync<BarcodeAddColumnModel>(_sql, columnName);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return model;
        }
        public async Task<BarcodeAddColumnModel> GetBarcodeColumnTypeAsync(int id)
        {
            BarcodeAddColumnModel model = new BarcodeAddColumnModel();
            // Same lookup, keyed by ID, and this one also loads RowNumber.
            string _sql = " SELECT ID, ColumnName, ColumnType, RowNumber FROM [BarcodeAddColumnModel] WHERE ID = ?";

            try
            {
                model = await Database.FindWithQueryAsync<BarcodeAddColumnModel>(_sql, id);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return model;
        }
        public async Task<int> ExecuteScalarRowCountAsync<T>(int key)
            where T : class, new()
        {
            int result = 0;
            // Counts every line item of one header. The key is written into the SQL text, so T
            // needs a HeaderID column.
            string query = $"SELECT COUNT(ID) AS ROWCOUNT FROM {typeof(T).Name} WHERE HeaderID = {key} ";
            await Database.ExecuteScalarAsync<int>(query).ContinueWith(t =>
            {
                result = t.Result;
            });

            return result;
        }
        public async Task<int> ExecuteScalarScanRowCountAsync<T>(int key)
            where T : class, new()
        {
            int result = 0;
            // IFNULL turns a null ScanDate into an empty string, so rows with a null date and rows
            // with an empty date are both left out. For a header with three items where only one
            // has a ScanDate, the result is 1.
            string query = $"SELECT COUNT(ID) AS ROWCOUNT FROM {typeof(T).Name} WHERE HeaderID = {key} AND IFNULL(ScanDate, '') <> '' ";
            await Database.ExecuteScalarAsync<int>(query).ContinueWith(t =>
            {
                result = t.Result;
            });

            return result;
        }
        public async Task<List<BarcodeScanListModel>> GetDataBarcodeScanListAsync(string dateFrom, string dateTo)
        {
            // The inner join drops headers that have no items. BETWEEN includes headers dated
            // exactly dateFrom or exactly dateTo.
            string _sql = @"
                            SELECT
                                A.Title,
                                B.Barcode,
                                B.BarcodeName,
                                B.OrderQty,
                                B.InstructQty,
                                B.Location,
                                B.ExpiryDate,
                                B.Comment,
                                B.ScanDate,
                                B.ModifyDate,
                                B.AddInfo
                            FROM
                                BarcodeHeaderModel A
                                INNER JOIN BarcodeItemsModel B ON (A.ID = B.HeaderId)
                            WHERE A.HeaderDate BETWEEN ? AND ?
                            ORDER BY A.ID, B.ID
                            ";

            return await Database.QueryAsync<BarcodeScanListModel>(_sql, dateFrom, dateTo);
        }
        public async Task<IList<T>> GetDataMainListAsync<T>(string dateFrom, string dateTo)
            where T : class, new()
        {
            /* header 값중 HeaderDate is null일경우 리스트 최상단에 생성해주기 */
            string _sql = @"
                            SELECT 
	                            A.ID, 
	                            MAX(A.HeaderDate) AS HeaderDate, 
	                            MAX(A.CreateDate) AS CreateDate,
	                            MAX(A.Title) AS Title, 
	                            COUNT(B.ID) AS ItemCount,
                                MAX(A.IsInspection) AS IsInspection
                            FROM BarcodeHeaderModel A LEFT OUTER JOIN BarcodeItemsModel B ON (A.ID = B.HeaderId) 
                            WHERE A.HeaderDate IS NULL OR A.HeaderDate = ''
                            GROUP BY A.ID 

                            UNION ALL

                            SELECT 
                                A.ID, 
                                MAX(A.HeaderDate) AS HeaderDate, 
                                MAX(A.CreateDate) AS CreateDate,
                                MAX(A.Title) AS Title, 
                                COUNT(B.ID) AS ItemCount,
                                MAX(A.IsInspection) AS IsInspection
                            FROM BarcodeHeaderModel A LEFT OUTER JOIN BarcodeItemsModel B ON (A.ID = B.HeaderId) 
                            WHERE A.HeaderDate BETWEEN ? AND ?
                            GROUP BY A.ID 
                            ORDER BY A.ID

                        ";

            // The first half picks undated headers, and the second picks headers dated within the
            // range. UNION ALL joins the two, and the final ORDER BY sorts the combined rows by
            // ID. Grouping by A.ID leaves one header per group, so each MAX simply returns that
            // header's value. COUNT(B.ID) skips the null rows from the left join, which gives 0
            // for a header with no items.
            return await Database.QueryAsync<T>(_sql, dateFrom, dateTo);
        }
        public Task<BarcodeHeaderModel> GetBarcodeHeaderAsync(int id)
        {
            // Uses the same aggregation as the main list, but for one header, returning it with
            // its item count. IsInspection is not selected here.
            string _strSql = @"
						   SELECT 
                                A.ID, 
                                MAX(A.HeaderDate) AS HeaderDate, 
                                MAX(A.CreateDate) AS CreateDate,
                                MAX(A.Title) AS Title, 
                                COUNT(B.ID) AS ItemCount 
                            FROM BarcodeHeaderModel A LEFT OUTER JOIN BarcodeItemsModel B ON (A.ID = B.HeaderId) 
                            WHERE A.ID = ?
                            GROUP BY A.ID ";

            return Database.FindWithQueryAsync<BarcodeHeaderModel>(_strSql, id);
        }
        public async Task<IList<T>> GetDataLineItemAsync<T>(int key)
            where T : class, new()
        {
            // Top lists the highest ID first; any other value lists the lowest ID first.
            if (Helpers.Settings.NewBarcodePosition == (int)Helpers.NewBarcodePosition.Top)
                return await Database.QueryAsync<T>($"SELECT * FROM {typeof(T).Name} WHERE HeaderId = {key} ORDER BY ID DESC;");
            else
                return await Database.QueryAsync<T>($"SELECT * FROM {typeof(T).Name} WHERE HeaderId = {key} ORDER BY ID;");
        }
        public async Task<int> ExecuteDeleteSubTableAsync<T>(int key)
            where T : class, new()
        {
            // Removes every line item of the header in one statement. It returns the number of
            // rows removed, 0 when none matched, or -1 when the statement throws.
            string query = $"DELETE FROM {typeof(T).Name} WHERE HeaderId = {key};";
            try
            {
                int rowCount = await Database.ExecuteAsync(query);
                if (rowCount > 0)
                    return rowCount;
                else
                    return 0;
            }
            catch
            {
                return -1;
            }
        }
        public async Task<int> ExecuteVacuum()
        {
            // VACUUM rebuilds the database file to reclaim the space left by deleted rows.
            string query = "VACUUM";
            return await Database.ExecuteAsync(query);
        }
        public Task<T> GetDataAsync<T>(int id)
            where T : class, new()
        {
            return Database.GetAsync<T>(id);
        }
        public async Task<List<BarcodeModel>> GetBarcodeListAsync(string barcode)
        {
            // The ?1 parameter is bound once and used four times. An empty or null search makes
            // each column match itself, so every row with a non-null Barcode or BarcodeName is
            // listed. Otherwise a search of "12" becomes '%12%', which matches a barcode or name
            // containing 12 anywhere.
            string _sql = @"
                            SELECT
                                ID,
                                Barcode,
                                BarcodeName
                            FROM
                                BarcodeModel 
                            WHERE Barcode LIKE CASE WHEN IFNULL(?1, '') = '' THEN Barcode ELSE '%' || ?1 || '%' END
                            OR BarcodeName LIKE CASE WHEN IFNULL(?1, '') = '' THEN BarcodeName ELSE '%' || ?1 || '%' END
                            ";

            return await Database.QueryAsync<BarcodeModel>(_sql, barcode);
        }
        public async Task<IList<T>> GetObject<T>(string key)
            where T : class, new()
        {
            try
            {
                // Searches the Text column by prefix, so key "AB" matches "ABC". Any error returns
                // null, which differs from the empty list returned when nothing matches.
                return await Database.QueryAsync<T>($"SELECT * FROM {typeof(T).Name} WHERE Text like ?;", key + "%");
            }
            catch
            {
            }
            return null;
        }
        public async Task<int> InsertOrReplaceAsync<T>(T item)
        {
            int result = 0;
            try
            {
                // Replaces the row with the same primary key, or adds it if none exists. An
                // exception is logged and reported as 0, the same value as no row written.
                result = await Database.InsertOrReplaceAsync(item, typeof(T));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return result;
        }
        public async Task<int> SaveUpdateAsync<T>(T item)
        {
            int result = -1;
            // Tries an update first and inserts only when no row matched. A successful insert
            // returns the item's ID, and that path needs T to derive from BaseModel. Updating an
            // existing row returns -2, and an insert that writes nothing returns 0.
            result = await Database.UpdateAsync(item, typeof(T));
            if (result == 0)
            {
                result = await Database.InsertAsync(item, typeof(T));
                if (result > 0)
                    return (item as BaseModel).ID;
            }
            else
            {
                result = -2;
            }

            return result;
        }
        public async Task<string> SaveNoteAsync<T>(T item)
        {
            // Uses the same update-then-insert order as SaveUpdateAsync, but ignores the outcome
            // and always returns an empty string.
            if (await Database.UpdateAsync(item, typeof(T)) == 0)
                await Database.InsertAsync(item, typeof(T));

            return string.Empty;
        }
        public Task<int> InsertAllAsync<T>(IEnumerable<T> item)
        {
            // Passing true wraps all the inserts in one transaction.
            return Database.InsertAllAsync(item, typeof(T), true);
        }
        public async Task<int> UpdateAsync<T>(T item)
        {
            try
            {
                // Returns the number of rows updated by primary key, or -1 when the update throws.
                return await Database.UpdateAsync(item, typeof(T));
            }
            catch
            {
                return -1;
            }

        }
        public Task<int> ItemUpdateAsync(BarcodeItemsModel item)
        {
            try
            {
                // Updates every mapped column of the item, matching the row by primary key.
                return Database.UpdateAsync(item);
            }
            catch
            {
                return Task.FromResult(-1);
            }
        }
        public int ItemUpdate(BarcodeItemsModel item)
        {
            int result = 0;

            try
            {
                // Opens a separate synchronous connection to the same file just for this update,
                // and commits it on its own.
                using (var db = new SQLiteConnection(Constants.DatabasePath, true))
                {
                    db.BeginTransaction();

                    // Only OrderQty changes, and only in the row whose ID, HeaderID and Barcode
                    // all match the item. If any of the three differs, nothing is updated and the
                    // result is 0.
                    var command = new SQLiteCommand(db)
                    {
                        CommandText = @"
                                            UPDATE BarcodeItemsModel
                                            SET OrderQty = @OrderQty
                                            WHERE ID = @ID and HeaderID = @HeaderID and Barcode = @Barcode;
                                            "
                    };
                    command.Bind("@ID", item.ID);
                    command.Bind("@HeaderID", item.HeaderID);
                    command.Bind("@Barcode", item.Barcode);
                    command.Bind("@OrderQty", item.OrderQty);

                    result += command.ExecuteNonQuery();

                    db.Commit();
                    Console.WriteLine("# of affected row: " + result);
                }
                return result;
            }
            catch
            {
                return -1;
            }
        }
        public async Task<int> InsertAsync<T>(T item)
        {
            try
            {
                // The ID is read from the item after a successful insert, so T must derive from
                // BaseModel. A return of 0 means nothing was inserted, and -1 means an exception
                // was caught and logged.
                if (await Database.InsertAsync(item, typeof(T)) > 0)
                    return (item as BaseModel).ID;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return -1;
            }
        }
        public async Task<int> InsertHeaderAsync(BarcodeHeaderModel header)
        {
            try
            {
                // Follows the same return rules as InsertAsync, but for headers: the new ID, 0, or
                // -1.
                if (await Database.InsertAsync(header) > 0)
                    return header.ID;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return -1;
            }
        }
        public async Task<int> DeleteAllAsync<T>()
        {

            // Empties the whole table mapped to T and returns the number of rows removed.
            return await Database.DeleteAllAsync<T>();
        }
        public async Task<int> DeleteAsync<T>(int id)
        {

            // Deletes one row by primary key and returns the number of rows removed.
            return await Database.DeleteAsync<T>(id);
        }
        /// <summary>
        /// Runs synchronously. All deletes share one transaction, so an exception
        /// before Commit rolls them all back and returns -1. An empty list returns 0, and a
        /// duplicate entry adds 0 the second time.
        /// </summary>
        public int DeleteLineItems(List<ProductListItem> lstLineItem)
        {
            Int32 rowCount = 0;
            try
            {
                using (var db = new SQLiteConnection(Constants.DatabasePath, true))
                {
                    db.BeginTransaction();
                    var query = new SQLiteCommand(db)
                    {
                        CommandText = "DELETE FROM BarcodeItemsModel WHERE ID = @ID AND HeaderID = @HeaderID AND Barcode = @Barcode;"
                    };
                    // Each item rebinds the three parameters on the one shared command. A row is
                    // deleted only when its ID, HeaderID and Barcode all match.
                    foreach (ProductListItem lineitem in lstLineItem)
                    {
                        query.Bind("@ID", lineitem.ID);
                        query.Bind("@HeaderID", lineitem.HeaderID);
                        query.Bind("@Barcode", lineitem.Barcode);
                        rowCount += query.ExecuteNonQuery();
                    }
                    db.Commit();
                }
                return rowCount;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return -1;
            }
        }
        public async Task<int> DeleteBarcodeMasterAsync(string barcode)
        {
            // Removes every master row with this barcode text. It returns that count, 0 if none
            // matched, or -1 on an exception.
            string query = "DELETE FROM BarcodeModel WHERE Barcode = ?;";
            try
            {
                int rowCount = await Database.ExecuteAsync(query, barcode);
                if (rowCount > 0)
                    return rowCount;
                else
                    return 0;
            }
            catch
            {
                return -1;
            }


        }


    }
}
