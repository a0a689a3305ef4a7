/*
 * Keeps rows of string fields in one SQLite table inside a local database file, through a single
 * connection that the constructor opens and every method shares until Dispose closes it. Before
 * doing any work, each public method asks sqlite_master which tables exist; loading and adding
 * create the table when it is missing. Adding first deletes rows that match the item's pairs and
 * then inserts a new row keyed by a fresh Guid, so re-adding an item replaces it. Deleting and
 * existence checks build a WHERE clause that joins every pair with AND, binding non-null values as
 * numbered parameters and testing null values with IS NULL. A SQLiteException is caught and turned
 * into an empty result, false, or no action.
 */
namespace SelleVan.Utilities
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// A database of Sqlite instance
    /// </summary>
    public class SqliteDatabaseAdapter : IDisposable
    {
        /// <summary>
        /// Gets the predefined table name. used in WK
        /// </summary>
        public const string PredefinedTableName = @"FavoriteAssets";
        #region Table access
        /// <summary>
        /// Load all items from a table. If the table doesn't exist, create a new and return null
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>The all items from the database</returns>
        public IList<IDictionary<string, string>> LoadAll(string tableName)
        {
            // Only the predefined name is served, in any letter case, so "favoriteassets" passes;
            // any other name returns null without touching the database.
            if (string.Compare(tableName, PredefinedTableName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            if (this.connection == null)
            {
                return null;
            }

            // On a new database file the table is created here, so the first load returns an empty
            // list rather than null.
            if (this.GetAllTables().Contains(tableName) == false)
            {
                // CreateTable always creates FavoriteAssets whatever name it is given; the
                // case-insensitive check above ensures the requested name is that table.
                this.CreateTable(tableName);
            }

            return this.QueryAllDatasFromTable(tableName);
        }

        /// <summary>
        /// Adds a new item into the database
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <param name="dataItem">A dictionary of key - value pair example: [name, value]</param>
        public void AddItem(string tableName, IDictionary<string, string> dataItem)
        {
            if (dataItem == null)
            {
                return;
            }

            if (this.GetAllTables().Contains(tableName) == false)
            {
                this.CreateTable(tableName);
            }
            else
            {
                // Removes any stored row matching every pair in dataItem, so adding an item that
                // is already stored replaces it instead of duplicating it. A table created just
                // above has nothing to delete.
                this.InternalDeleteRecord(dataItem);
            }

            StringBuilder sb = new StringBuilder();
            var parameters = new List<SQLiteParameter>();

            // Add Guid for favorite table. use for search and delete item index
            sb.AppendFormat(CultureInfo.CurrentCulture, "'{0}',\n", Convert.ToString(Guid.NewGuid().ToString(), CultureInfo.CurrentCulture));
            IList<string> colums = this.GetTableColums(tableName);

            // Build Sqlite String like "('name1, @p0, NULL)";
            foreach (var col in colums)
            {
                if (string.Compare(col, SqliteDatabaseAdapter.SqliteHelpStrings.TableKeyName, StringComparison.Ordinal) != 0)
                {
                    string value = null;
                    dataItem.TryGetValue(col, out value);
                    // A column missing from dataItem, or mapped to null, is written as a NULL
                    // literal. For {FilePath: "a.mp4", DisplayName: "A"} the values are the Guid,
                    // NULL, NULL, NULL, @p0, @p1, NULL, NULL, NULL, NULL.
                    if (value == null)
                    {
                        sb.Append("NULL,\n");
                    }
                    else
                    {
                        // Bind the sqlite field value as a parameter
                        var parameterName = "@p" + parameters.Count.ToString(CultureInfo.InvariantCulture);
                        // Parameter numbers come from the count of values already bound, so they
                        // run @p0, @p1 and so on only across the non-null values.
                        parameters.Add(new SQLiteParameter(parameterName, dataItem[col]));
                        sb.AppendFormat(CultureInfo.CurrentCulture, "{0},\n", parameterName);
                    }
                }
            }

            // Back up and delete "," for the Insert command
            sb.Remove(sb.Length - 2, 2);
            // The two characters ",\n" after the last value have just been removed, leaving a
            // plain comma-separated list. The statement always targets FavoriteAssets, whatever
            // tableName was passed.
            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.CurrentCulture, @"INSERT INTO [FavoriteAssets] VALUES (
{0}
)", sb.ToString()), this.connection))
            {
                cmd.Parameters.AddRange(parameters.ToArray());
                // A failed insert is swallowed, so AddItem returns normally even when no row was
                // written.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
            }
        }

        /// <summary>
        /// Deletes the item from the database
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <param name="dataItem">The item to be deleted</param>
        public void DeleteItem(string tableName, IDictionary<string, string> dataItem)
        {
            // Deleting never creates the table; if the table is missing there is nothing to
            // remove.
            if (this.GetAllTables().Contains(tableName) == false)
            {
                return;
            }

            this.InternalDeleteRecord(dataItem);
        }

        /// <summary>
        /// Execute a Sqlite Statement for Delete a item based on the dataItems
        /// </summary>
        /// <param name="dataItems">The items to delete</param>
        private void InternalDeleteRecord(IDictionary<string, string> dataItems)
        {
            // Without this guard the clause would reduce to WHERE 1 and delete every row in the
            // table.
            if (dataItems.Count == 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            var parameters = new List<SQLiteParameter>();
            sb.Append("DELETE FROM [FavoriteAssets] WHERE \n");
            foreach (var keyValPair in dataItems)
            {
                if (keyValPair.Value == null)
                {
                    // A null value is matched with IS NULL because "= NULL" never matches in SQL.
                    // This lets rows loaded with null fields be deleted by passing them back.
                    sb.AppendFormat(CultureInfo.CurrentCulture, "{0} is NULL\n AND ", keyValPair.Key);
                }
                else
                {
                    // Bind the value as a Sqlite parameter
                    var parameterName = "@p" + parameters.Count.ToString(CultureInfo.InvariantCulture);
                    parameters.Add(new SQLiteParameter(parameterName, keyValPair.Value));
                    sb.AppendFormat(CultureInfo.CurrentCulture, "{0} = {1}\n AND ", keyValPair.Key, parameterName);
                }
            }

            // Every clause ends in "AND ", so an always-true 1 closes the chain. For {FilePath:
            // "a", MarkIn: null} the result is "FilePath = @p0 AND MarkIn is NULL AND 1".
            sb.Append("1");
            using (SQLiteCommand cmd = new SQLiteCommand(sb.ToString(), this.connection))
            {
                cmd.Parameters.AddRange(parameters.ToArray());
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException)
                {
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether Table has item or not
        /// </summary>
        /// <param name="tableName">Table Name</param>
        /// <param name="dataItems">Item Pairs</param>
        /// <returns>True if the table has in dataItems item in it</returns>
        public bool IsItemExist(string tableName, IDictionary<string, string> dataItems)
        {
            // An empty item returns false, because an empty clause of just 1 would match any row.
            if (dataItems.Count == 0)
            {
                return false;
            }

            if (this.GetAllTables().Contains(tableName) == false)
            {
                return false;
            }

            StringBuilder sb = new StringBuilder();
            var parameters = new List<SQLiteParameter>();
            // Unlike the insert and delete statements, this query uses the given table name,
            // wrapped in brackets.
            sb.AppendFormat("SELECT * FROM [{0}] WHERE \n", tableName);
            foreach (var keyValPair in dataItems)
            {
                if (keyValPair.Value == null)
                {
                    sb.AppendFormat(CultureInfo.CurrentCulture, "{0} is NULL\n AND ", keyValPair.Key);
                }
                else
                {
                    // Bind the value as a Sqlite parameter
                    var parameterName = "@p" + parameters.Count.ToString(CultureInfo.InvariantCulture);
                    parameters.Add(new SQLiteParameter(parameterName, keyValPair.Value));
                    sb.AppendFormat(CultureInfo.CurrentCulture, "{0} = {1}\n AND ", keyValPair.Key, parameterName);
                }
            }

            sb.Append("1");
            using (SQLiteCommand cmd = new SQLiteCommand(sb.ToString(), this.connection))
            {
                cmd.Parameters.AddRange(parameters.ToArray());
                try
                {
                    using (var reader = cmd.ExecuteReader())

                    // True when at least one row matches all of the given pairs; the item may
                    // match only some of the columns.
                    return reader.HasRows;
                }
                catch (SQLiteException)
                {
                    // A query error, such as naming a column the table lacks, reports the item as
                    // absent.
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets all items from the table
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>All items that correspond with the table name</returns>
        private IList<IDictionary<string, string>> QueryAllDatasFromTable(string tableName)
        {
            // Hard code!!!
            var items = new List<IDictionary<string, string>>();

            SQLiteCommand cmd = null;
            SQLiteDataReader res = null;
            try
            {
                // Every column is read, but only the names in fields are copied, so the U.ID key
                // never appears in the returned dictionaries.
                cmd = new SQLiteCommand("Select * from [FavoriteAssets]", this.connection);
                res = cmd.ExecuteReader();
                while (res.Read())
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    // Values are looked up by column name, so the order of this list need not
                    // match the table layout.
                    foreach (var field in SqliteDatabaseAdapter.SqliteHelpStrings.fields)
                    {
                        object value = res[field];
                        if (Convert.IsDBNull(value))
                        {
                            // DBNull becomes a C# null, which DeleteItem and IsItemExist turn back
                            // into IS NULL tests.
                            row[field] = null;
                        }
                        else
                        {
                            row[field] = Convert.ToString(value, CultureInfo.CurrentCulture);
                        }
                    }

                    items.Add(row);
                }
            }
            catch (SQLiteException)
            {
            }
            finally
            {
                // Runs on success and on error. Rows read before an error stay in the returned
                // list.
                if (res != null)
                {
                    res.Close();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return items;
        }

        /// <summary>
        /// Creates the table with the specific tableName
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>True if the create successfully</returns>
        private bool CreateTable(string tableName)
        {
            try
            {
                // Every column is NVARCHAR, so values go in and come back as strings. The column
                // order here also fixes the positional order that AddItem relies on.
                using (SQLiteCommand cmd = new SQLiteCommand(@"CREATE TABLE [FavoriteAssets] (
   [U.ID]         NVARCHAR PRIMARY KEY NOT NULL,
   [Version]      NVARCHAR,
   [MediaType]    NVARCHAR,
   [CategoryType] NVARCHAR,
   [FilePath]     NVARCHAR,
   [DisplayName]  NVARCHAR,
   [MarkIn]       NVARCHAR,
   [MarkOut]      NVARCHAR,
   [IsGoodScene]  NVARCHAR,
   [IsSubClip]    NVARCHAR
)", this.connection))
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (SQLiteException)
            {
            }

            // Reached when SQLite rejects the statement, for example when the table already
            // exists.
            return false;
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Holds the key column name that AddItem skips and the data column names that
        /// QueryAllDatasFromTable reads back.
        /// </summary>
        private sealed class SqliteHelpStrings
        {
            public const string TableKeyName = "U.ID";
            /// <summary>
            /// Lists the nine non-key columns in table order. A column added to the CREATE
            /// statement must also be added here to appear in loaded items.
            /// </summary>
            public static IList<string> fields = new List<string> { "Version", "MediaType", "CategoryType", "FilePath", "DisplayName", "MarkIn", "MarkOut", "IsGoodScene", "IsSubClip" };

            // Hard code!
            public const string PredefinedCreateFavoriteTableString = @"CREATE TABLE [FavoriteAssets] (
   [U.ID]         NVARCHAR PRIMARY KEY NOT NULL,
   [Version]      NVARCHAR,
   [MediaType]    NVARCHAR,
   [CategoryType] NVARCHAR,
   [FilePath]     NVARCHAR,
   [DisplayName]  NVARCHAR,
   [MarkIn]       NVARCHAR,
   [MarkOut]      NVARCHAR,
   [IsGoodScene]  NVARCHAR,
   [IsSubClip]    NVARCHAR
)";

            public const string PredefinedInsertIntoFavoriteString = @"INSERT INTO [FavoriteAssets] VALUES (
{0}
)";

            public const string PredefinedQueryAllFavoritesString = @"Select * from [FavoriteAssets]";
        }
        #endregion
        #region Misc
        /// <summary>
        /// Create a Sqlite Connection
        /// </summary>
        /// <returns>The created connection that has beenopened</returns>
        private static SQLiteConnection CreateConnection()
        {
            // The containing folder is created only when the file itself is missing.
            string filename = AppData.DatabaseFilePath;

            // Check if the file exist, if not create one
            if (File.Exists(filename) == false)
            {
                if (Directory.Exists(AppData.AppDataCacheFolder) == false)
                {
                    Directory.CreateDirectory(AppData.AppDataCacheFolder);
                }

                // Makes an empty database file; the table is created later, on the first load or
                // add.
                SQLiteConnection.CreateFile(filename);
            }

            // Create a Sqlite Connection thru the build connection string
            var builder = new SQLiteConnectionStringBuilder { DataSource = filename };
            var connection = new SQLiteConnection(builder.ToString());
            {
                // The connection is opened once here and stays open for the life of the adapter,
                // so every statement runs on it.
                connection.Open();
            }

            return connection;
        }

        /// <summary>
        /// Get all tables in the database
        /// </summary>
        /// <returns>All tables in the database</returns>
        private IList<string> GetAllTables()
        {
            // Callers use the result directly, so a null here reaches the Contains call in
            // AddItem, DeleteItem and IsItemExist.
            if (this.connection == null)
            {
                return null;
            }

            IList<string> tables = new List<string>();
            SQLiteCommand cmd = null;
            SQLiteDataReader res = null;

            try
            {
                cmd = new SQLiteCommand();
                cmd.Connection = this.connection;
                const string GetTablesString = @"select * from sqlite_master";
                cmd.CommandText = GetTablesString;

                res = cmd.ExecuteReader();
                while (res.Read())
                {
                    var type = res["type"].ToString();

                    // sqlite_master also lists indexes, such as the one SQLite makes for the U.ID
                    // primary key, and this filter leaves them out.
                    if (string.Compare(type, "table", StringComparison.Ordinal) == 0)
                    {
                        tables.Add(res["name"].ToString());
                    }
                }
            }
            catch (SQLiteException)
            {
            }
            finally
            {
                if (res != null)
                {
                    res.Close();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            // After an error, any names collected so far are still returned.
            return tables;
        }

        /// <summary>
        /// Gets the columns in the table
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>All columns in the table</returns>
        private IList<string> GetTableColums(string tableName)
        {
            IList<string> keys = new List<string>();
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.CurrentCulture, "PRAGMA table_info([{0}])", tableName);
            SQLiteCommand cmd = null;
            SQLiteDataReader res = null;
            try
            {
                cmd = new SQLiteCommand(builder.ToString(), this.connection);
                res = cmd.ExecuteReader();
                while (res.Read())
                {
                    keys.Add(res["name"].ToString());
                }
            }
            catch (SQLiteException)
            {
            }
            finally
            {
                if (res != null)
                {
                    res.Close();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }

            return keys;
        }
        #endregion

        /// <summary>
        /// A instance that for operate database
        /// </summary>
        private SQLiteConnection connection;
        /// <summary>
        /// Initializes a new instance of the SqliteDatabaseAdapter class
        /// </summary>
        public SqliteDatabaseAdapter()
        {
            // An exception from creating the folder or file, or from opening the connection,
            // escapes the constructor.
            this.connection = SqliteDatabaseAdapter.CreateConnection();
        }

        /// <summary>
        /// Finalizes the library Database
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Free the resource
        /// </summary>
        /// <param name="disposing">True to free the managed resource </param>
        public void Dispose(bool disposing)
        {
            // The connection is closed only if it is not already closed, so later calls to Dispose
            // do nothing more.
            if (disposing && this.connection != null && this.connection.State != System.Data.ConnectionState.Closed)
            {
                this.connection.Close();
            }
        }
    }
}
