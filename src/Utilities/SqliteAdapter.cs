/*
 * Keeps simple data records in a local SQLite database file and builds or extends tables from the
 * fields of record types. Create opens the connection and must run before anything else.
 * PrepareTable makes one table per type, or adds columns for new fields to an existing one.
 * InsertSingleRecord adds one row of DataRecordUnit values, and LoadAll reads a whole table back
 * into DataRecord lists. GetAllTables keeps a cached list of table names, and the other methods
 * read and extend that list instead of querying again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Holds one open connection from Create until Dispose, and every method uses that connection.
    /// Each table has the key column first, followed by one column for each record field in the
    /// order the fields were given.
    /// </summary>
    internal class SqliteAdapter : IDisposable
    {
        /// <summary>
        /// The key column is always created first, so QueryAllDatasFromTable skips column 0 to
        /// leave it out of the loaded records. The brackets around the name in the generated SQL
        /// are what allow the dot.
        /// </summary>
        private const string TableKeyName = "U.ID";

        private SQLiteConnection _conn;

        private long lastKey;

        /// <summary>
        /// Cache of table names filled by GetAllTables. The list object itself is handed to
        /// callers, so an Add made by a caller also updates the cache.
        /// </summary>
        private List<string> allTablesName = new List<string>();

        /// <summary>
        /// Creates the database file when it is missing, then opens a connection to it. It must be
        /// called before PrepareTable or InsertSingleRecord, while LoadAll returns null if it has
        /// not been called.
        /// </summary>
        public void Create()
        {
            // Despite the variable name, this holds the path of the database file, not a table
            // name.
            var tableName = AppData.DatabaseFilePath;

            if (!File.Exists(tableName))
            {
                SQLiteConnection.CreateFile(tableName);
            }

            _conn = new SQLiteConnection();
            var sqliteConnectionInfo = new SQLiteConnectionStringBuilder();

            sqliteConnectionInfo.DataSource = tableName;
            _conn.ConnectionString = sqliteConnectionInfo.ToString();
            _conn.Open();
        }

        /// <summary>
        /// Looks a table up by the type's full name from ToString. A new table gets every field;
        /// for an existing table, TryWashTable adds columns for fields that have no column yet.
        /// </summary>
        public void PrepareTable(Type type)
        {
            var tablenames = GetAllTables();
            if (!tablenames.Contains(type.ToString()))
            {
                var name = CreateTable(type);
                // tablenames is the cached list itself, so this Add records the new table for
                // later lookups without another query.
                tablenames.Add(name);
            }
            else
            {
                TryWashTable(type);
            }
        }

        /// <summary>
        /// Makes sure the table exists, then inserts one row: a new key followed by the values of
        /// dataPool. VALUES is positional, so dataPool must follow the table's column order. It
        /// returns the key so the caller can find the row again.
        /// </summary>
        internal string InsertSingleRecord(string tableName, IList<DataRecordUnit> dataPool)
        {
            CreateTable(tableName, dataPool);

            var cmdStr = new StringBuilder();
            cmdStr.AppendFormat(CultureInfo.CurrentCulture, "INSERT INTO [{0}] VALUES(\n", tableName);

            // The key is the current clock tick count, which is written into the SQL as a plain
            // number. A tick count that is not above the previous key is raised to one more than
            // it, so keys stay unique.
            var ticks = DateTime.Now.Ticks;
            lastKey = ticks > lastKey ? ticks : lastKey + 1;
            var keyStr = Convert.ToString(lastKey);
            cmdStr.AppendFormat("{0},\n", keyStr);

            var command = new SQLiteCommand(_conn);
            int parameterIndex = 0;

            foreach (DataRecordUnit record in dataPool)
            {
                // Units whose type has no column in the table supply no value.
                if (String.IsNullOrEmpty(ConvertFieldTypeToDataType(record.TargetType)))
                {
                    continue;
                }

                if (record.Content == null)
                {
                    cmdStr.Append("NULL,\n");
                    continue;
                }

                // The index advances only for non-null contents, so the names stay consecutive.
                // For example, contents "a", null, 5 give the values key, @p0, NULL, @p1.
                string parameterName = "@p" + parameterIndex++;
                command.Parameters.AddWithValue(parameterName, record.Content);

                cmdStr.AppendFormat("{0},\n", parameterName);
            }

            // Removes the ",\n" left by the last value. The key is always written, so there is
            // always at least one to remove.
            cmdStr.Remove(cmdStr.Length - 2, 2);
            cmdStr.AppendFormat(")");

            command.CommandText = cmdStr.ToString();
            using (command)
            {
                command.ExecuteNonQuery();
            }

            return keyStr;
        }

        /// <summary>
        /// Returns null when there is no connection or no such table, and otherwise returns a list
        /// that may be empty.
        /// </summary>
        internal IList<DataRecord> LoadAll(string tableName)
        {
            if (_conn == null)
            {
                return null;
            }

            var tables = GetAllTables();
            if (!tables.Contains(tableName))
            {
                return null;
            }

            return QueryAllDatasFromTable(tableName);
        }

        private IList<string> GetTableColums(string tableName)
        {
            List<string> columnNames = new List<string>();

            string queryTableInfo = new StringBuilder().AppendFormat("PRAGMA table_info([{0}])", tableName).ToString();
            using (var command = new SQLiteCommand(queryTableInfo, _conn))
            {
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    columnNames.Add(reader["name"].ToString());
                }
                reader.Close();
            }

            return columnNames;
        }

        /// <summary>
        /// For each field of the type, looks for an unmatched column named with the field's
        /// converted property name, ignoring case, and adds a column with that name when none is
        /// found. For example, with columns for U.ID and Name and fields Name and Count, Name
        /// matches column 1 and Count produces ALTER TABLE ADD of its converted name as INTEGER.
        /// It always returns true.
        /// </summary>
        private bool TryWashTable(Type type)
        {
            var t = type;
            string name = t.ToString();
            var columnNames = GetTableColums(name);

            FieldInfo[] fields = t.GetFields(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Indexes of columns already matched, so one column cannot satisfy two fields.
            var added = new List<int>(columnNames.Count);
            foreach (var fieldInfo in fields)
            {
                bool isExist = false;
                var columnName = FieldToPropertyConvert.GetPropertyName(fieldInfo.FieldType, fieldInfo.Name);

                for (int i = 0; i < columnNames.Count; ++i)
                {
                    if (added.Contains(i))
                    {
                        continue;
                    }

                    var column = columnNames[i];

                    // The key column never stands for a field. It is marked as used the first time
                    // the scan reaches it, and the scan continues.
                    if (String.Compare(column, TableKeyName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        added.Add(i);
                        continue;
                    }

                    if (String.Compare(column, columnName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        added.Add(i);
                        isExist = true;
                        break;
                    }
                }

                // SQLite adds the new column at the end of the table, so earlier column positions
                // stay the same.
                if (!isExist)
                {
                    var addstr = new StringBuilder();
                    addstr.AppendFormat("ALTER TABLE [{0}]\n", name);
                    addstr.AppendFormat("ADD [{0}] {1}", columnName, ConvertFieldTypeToDataType(fieldInfo.FieldType));
                    using (var cmd = new SQLiteCommand(addstr.ToString(), _conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// create table only use the basic data
        /// </summary>
        private string CreateTable(string tableName, IList<DataRecordUnit> dataPool)
        {
            // Does nothing and returns the name if the cached list already has the table.
            // Otherwise the table gets the key column plus one column for each unit whose
            // TargetType maps to a SQL type, using the FriendlyName through
            // FieldToPropertyConvert.
            var tableList = GetAllTables();
            if (tableList.Contains(tableName))
            {
                return tableName;
            }

            var tableContent = new StringBuilder();

            tableContent.AppendFormat("CREATE TABLE [{0}]\n", tableName);
            tableContent.Append("(\n");

            tableContent.AppendFormat("\t[{0}] NUMERIC PRIMARY KEY NOT NULL,\n", TableKeyName);

            foreach (DataRecordUnit fieldInfo in dataPool)
            {
                var fieldType = fieldInfo.TargetType;

                var dataBaseType = ConvertFieldTypeToDataType(fieldType);
                // Units whose type has no mapping, such as double or bool, get no column at all.
                if (!String.IsNullOrEmpty(dataBaseType))
                {
                    tableContent.AppendFormat(
                        "\t[{0}] {1},\n",
                        FieldToPropertyConvert.GetPropertyName(fieldType, fieldInfo.FriendlyName),
                        dataBaseType);
                }
            }

            // Removes the ",\n" after the last column before closing the parenthesis. The key line
            // guarantees there is one to remove.
            tableContent.Remove(tableContent.Length - 2, 2);
            tableContent.Append("\n)");

            try
            {
                using (var command = new SQLiteCommand(tableContent.ToString(), _conn))
                {
                    command.ExecuteNonQuery();
                }
                // Adds the new table to the cached list so the next InsertSingleRecord for it
                // skips creation.
                tableList.Add(tableName);

                return tableName;
            }
            catch (SQLiteException)
            {
                //SQLiteException is thrown, when the table is exist
                // anyway, just keep going to following step
            }

            // Reached only when SQLite rejected the statement, and the caller ignores this result.
            return String.Empty;
        }

        /// <summary>
        /// Builds a table from every instance field of t, public or not, and names the table with
        /// t.ToString(). It returns an empty string when t has no fields or when SQLite rejects the
        /// statement.
        /// </summary>
        private string CreateTable(Type t)
        {
            FieldInfo[] fields = t.GetFields(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fields.Length == 0)
            {
                return String.Empty;
            }

            var tableContent = new StringBuilder();

            tableContent.AppendFormat("CREATE TABLE [{0}]\n", t.ToString());
            tableContent.Append("(\n");

            tableContent.AppendFormat("\t[{0}] NUMERIC PRIMARY KEY NOT NULL,\n", TableKeyName);

            foreach (FieldInfo fieldInfo in fields)
            {
                var fieldType = fieldInfo.FieldType;

                var dataBaseType = ConvertFieldTypeToDataType(fieldType);
                if (!String.IsNullOrEmpty(dataBaseType))
                {
                    tableContent.AppendFormat(
                        "\t[{0}] {1},\n",
                        FieldToPropertyConvert.GetPropertyName(fieldType, fieldInfo.Name),
                        dataBaseType);
                }
            }

            tableContent.Remove(tableContent.Length - 2, 2);
            tableContent.Append("\n)");

            try
            {
                using (var command = new SQLiteCommand(tableContent.ToString(), _conn))
                {
                    command.ExecuteNonQuery();
                }

                return t.ToString();
            }
            catch (SQLiteException)
            {
                //SQLiteException is thrown, when the table is exist
                // anyway, just keep going to following step
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps a field type to a SQL column type. The order of the checks matters only for string,
        /// which is also a class. Enums and any other reference type are stored as VARCHAR text.
        /// </summary>
        private string ConvertFieldTypeToDataType(Type fieldType)
        {
            if (fieldType == typeof(string))
            {
                return "VARCHAR";
            }

            if (fieldType == typeof(int))
            {
                return "INTEGER";
            }

            if (fieldType == typeof(float))
            {
                return "FLOAT";
            }

            if (fieldType == typeof(long))
            {
                return "NUMERIC";
            }

            if (fieldType.IsEnum)
            {
                return "VARCHAR";
            }

            if (fieldType.IsClass)
            {
                return "VARCHAR";
            }

            // An empty result tells the CreateTable methods to leave the field out.
            return String.Empty;
        }

        /// <summary>
        /// Queries sqlite_master only while the cache is empty, so a database with no tables is
        /// queried again on every call. Tables created elsewhere on this connection after the first
        /// fill are not seen.
        /// </summary>
        private IList<string> GetAllTables()
        {
            if (allTablesName.Count > 0)
            {
                return allTablesName;
            }
            allTablesName.Clear();
            var cmd = new SQLiteCommand();
            cmd.Connection = _conn;
            string commandText = "select * from sqlite_master";
            cmd.CommandText = commandText;

            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var type = reader["type"].ToString();
                // sqlite_master also lists indexes, views and triggers, so only entries whose type
                // is "table" are kept.
                if (String.Compare(type, "table", StringComparison.Ordinal) == 0)
                {
                    allTablesName.Add(reader["name"].ToString());
                }
            }

            reader.Close();
            cmd.Dispose();
            return allTablesName;
        }

        /// <summary>
        /// Reads every row into a DataRecord of DataRecordUnits, rebuilding each unit's type and
        /// name from the column name through FieldToPropertyConvert. On SQLiteException the rows
        /// read so far are returned.
        /// </summary>
        private IList<DataRecord> QueryAllDatasFromTable(string tableName)
        {
            var collection = new List<DataRecord>();

            SQLiteCommand cmd = null;
            SQLiteDataReader reader = null;

            try
            {
                string selectCmd = string.Format("Select * from [{0}]", tableName);
                cmd = new SQLiteCommand(selectCmd, _conn);

                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var dataRecord = new DataRecord();
                    var fieldCnt = reader.FieldCount;

                    // Starts at 1 to skip the key column, which is always column 0.
                    for (int i = 1; i < fieldCnt; ++i)
                    {
                        var val = reader.GetValue(i);
                        var name = reader.GetName(i);
                        string value;
                        // Database NULLs become null contents; any other value becomes text
                        // formatted with the current culture.
                        if (Convert.IsDBNull(val))
                        {
                            value = null;
                        }
                        else
                        {
                            value = Convert.ToString(val, CultureInfo.CurrentCulture);
                        }

                        var fieldType = FieldToPropertyConvert.GetFieldType(name);
                        var fieldName = FieldToPropertyConvert.GetFieldName(name);

                        var dataUnit = new DataRecordUnit(fieldType, value, fieldName);
                        dataRecord.Add(dataUnit);
                    }
                    collection.Add(dataRecord);
                }
            }
            catch (SQLiteException)
            {
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return collection;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the connection when called with true and leaves it open otherwise. Calling it
        /// more than once is harmless because a closed connection is skipped.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing && _conn != null)
            {
                if (_conn.State != ConnectionState.Closed)
                {
                    _conn.Close();
                }
            }
        }
    }
}
