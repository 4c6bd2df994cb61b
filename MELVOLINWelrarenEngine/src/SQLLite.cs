/*
 * Runs SQL against one SQLite file: every call opens a new connection and disposes of it on
 * return, so no connection or transaction spans two calls. ExecuteNonQuery and ExecuteScalar let
 * failures propagate, while GetDataTable, Insert and Update catch them and return null, -1 or
 * false. Insert and Update build their statements from dictionary keys, which serve as both column
 * and parameter names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace MELVOLIN.Welraren.Engine
{
    /// <summary>
    /// Thin wrapper over one SQLite file. Each call opens its own connection; Insert and Update
    /// pass the column values as parameters.
    /// </summary>
    public class SQLLite
    {
        private readonly string _connectionString;

        public SQLLite(string dataSource)
        {
            // The path goes into the connection string as given.
            _connectionString = "Data Source=" + dataSource;
        }

        private SQLiteConnection Open()
        {
            SQLiteConnection connection = new SQLiteConnection(_connectionString);
            // Open throws when the file cannot be opened; the methods with a catch turn that into
            // their failure value.
            connection.Open();
            return connection;
        }

        public int ExecuteNonQuery(string sql)
        {
            using (SQLiteConnection connection = Open())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                // Returns the number of rows affected.
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string sql)
        {
            using (SQLiteConnection connection = Open())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                // The first column of the first row, or null when the query returns no rows.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Null when the query fails.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            try
            {
                using (SQLiteConnection connection = Open())
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, connection))
                {
                    DataTable table = new DataTable();
                    // Fill creates the table's columns from the query's result.
                    adapter.Fill(table);
                    return table;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the new row's id, or -1 when nothing was stored.
        /// </summary>
        public int Insert(string table, Dictionary<string, object> columns)
        {
            try
            {
                using (SQLiteConnection connection = Open())
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // E.g. table T with keys Value and Step gives "INSERT INTO T (Value, Step)
                    // VALUES (@Value, @Step);".
                    command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2});", table,
                        string.Join(", ", columns.Keys), string.Join(", ", columns.Keys.Select(k => "@" + k)));
                    AddParameters(command, columns);
                    if (command.ExecuteNonQuery() < 1) return -1;
                    // LastInsertRowId is read on the connection that did the insert, as it reports
                    // that connection's last insert; the long is cast to int.
                    return (int)connection.LastInsertRowId;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// True when at least one row was changed.
        /// </summary>
        public bool Update(string table, Dictionary<string, object> columns, string where)
        {
            try
            {
                using (SQLiteConnection connection = Open())
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // Keys Value and Step with where "Id = 3" give "UPDATE T SET Value = @Value,
                    // Step = @Step WHERE Id = 3;"; the where text goes into the statement as it
                    // is.
                    command.CommandText = string.Format("UPDATE {0} SET {1} WHERE {2};", table,
                        string.Join(", ", columns.Keys.Select(k => k + " = @" + k)), where);
                    AddParameters(command, columns);
                    return command.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void AddParameters(SQLiteCommand command, Dictionary<string, object> columns)
        {
            foreach (KeyValuePair<string, object> column in columns)
            {
                // Each name is "@" plus the key, matching the placeholders; the value is handed
                // over as it is, and the provider maps its type.
                command.Parameters.AddWithValue("@" + column.Key, column.Value);
            }
        }
    }
}
