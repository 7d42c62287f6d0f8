/*
 * Pushes statistic samples to SQL Server as a table-valued parameter of the stored procedure
 * StatisticExportData. Samples in a FunctionblockData package are flattened into rows of the table
 * from CreateExportTable, keeping only those newer than the last exported tick. The DataTable
 * overload checks once per process, through exist, whether the procedure is present and caches the
 * answer in holdExportToDB. When the procedure is missing, the rows are discarded without error.
 */
namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.SqlClient;
    using System.Data;
    using Lorralor.Assemble.Model.Compatibility;

    public static class StatisticExport
    {
        /// <summary>
        /// Column order is positional: the Rows.Add call below relies on it, and the procedure's
        /// table parameter receives columns in this order. Data is added by name only, so it is a
        /// string column.
        /// </summary>
        public static DataTable CreateExportTable()
        {
            DataTable t;
            t = new DataTable
                {
                    Columns = {{"ControlSystemID", typeof (Guid)},
                                   {"FunctionBlockID", typeof (Guid)},
                                   {"FBAddress", typeof (short)},
                                   {"ConID", typeof (byte)},
                                   {"Timestamp", typeof (DateTime)},
                                   "Data"
                                   }
                };

            return t;
        }

        /// <summary>
        /// Cached answer to whether the procedure exists; null until the first export. Being
        /// static, it is shared by all connections for the life of the process.
        /// </summary>
        static bool? holdExportToDB;

        public static void ExportStatisticData(SqlConnection connection, FunctionblockData pack, Guid controlSystemID,
                                               DateTime lastEndTick)
        {
            DataTable dt = CreateExportTable();
            foreach (var connectorData in pack.Connectors)
            {
                foreach (var point in connectorData.Value.Data)
                {
                    // Strictly later only. With lastEndTick at 10:00, samples at 09:59 and 10:00
                    // are skipped and one at 10:01 is exported.
                    if (point.Key > lastEndTick)
                        dt.Rows.Add(controlSystemID, pack.FbGuid, ConvertMfc.UncheckedShort(connectorData.Value.FBAddress),
                                    connectorData.Value.ConId, point.Key, point.Value.ToString());
                }
            }
            // Runs even when no sample qualified, so an empty table may be sent.
            ExportStatisticData(connection, dt);
        }

        public static void ExportStatisticData(SqlConnection connection, DataTable data)
        {
            if (!holdExportToDB.HasValue)
                holdExportToDB = exist(connection, "StatisticExportData");

            if (holdExportToDB.HasValue && holdExportToDB.Value)
            {
                using (SqlCommand command = new SqlCommand("StatisticExportData", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = 10;

                    // AddWithValue with a DataTable yields a structured, table-valued parameter.
                    command.Parameters.AddWithValue("StatisticDataTable", data);

                    command.ExecuteNonQuery();
                }
            }
        }

        static bool exist(SqlConnection connection, string objectName)
        {
            using (SqlCommand command = new SqlCommand("select 1 from dbo.sysobjects where id = object_id(@objectName) and OBJECTPROPERTY(id,N'IsProcedure') = 1", connection))
            {
                // The bracketed dbo name is passed as a parameter rather than spliced into the SQL
                // text. Any returned row means the procedure exists.
                command.Parameters.AddWithValue("@objectName", "[dbo].[" + objectName + "]");
                using (SqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        return true;
            }
            return false;
        }
    }
}
