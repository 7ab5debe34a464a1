// Stand-in for ExcelDataReader.DataSet (not served by the registry): AsDataSet reads every sheet
// of an IExcelDataReader into a DataTable, the first row giving the column names when
// UseHeaderRow is set.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        /// <summary>
        /// Only ConfigureDataTable exists here; the library's ExcelDataSetConfiguration also offers
        /// UseColumnDataType and FilterSheet.
        /// </summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        /// <summary>
        /// Only UseHeaderRow exists here; the library's class also has EmptyColumnNamePrefix,
        /// ReadHeaderRow, FilterRow and FilterColumn.
        /// </summary>
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                bool first = true;
                while (reader.Read())
                {
                    if (first)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = tableConfiguration.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                            if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                                name = "Column" + i;
                            table.Columns.Add(name, typeof(object));
                        }
                        first = false;
                        if (tableConfiguration.UseHeaderRow)
                            continue;
                    }

                    var row = table.NewRow();
                    for (int i = 0; i < table.Columns.Count; i++)
                        row[i] = reader.GetValue(i) ?? DBNull.Value;
                    table.Rows.Add(row);
                }
                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());

            return dataSet;
        }
    }
}
