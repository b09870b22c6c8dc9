/*
 * Central access to the program's database files through the default DBAdapter, plus the types
 * that describe them. Every read opens its own connection with Open and closes it again. Every
 * write goes through DBExecuteNonQuery, which runs all given statements in one transaction. Errors
 * surface as DatabaseException subclasses carrying the file name and, for queries, the SQL, and
 * values enter the SQL as literal text built by ConvertToDBString. UpdateDB builds on these: it
 * copies the rows with user ids from each database into its update file, which then replaces the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZENTEFEN.PDM;
using ZENTEFEN.Tools;

namespace ZENTEFEN.Database.Tools
{
    /// <summary>
    /// The database files (one per DatabaseType).
    /// </summary>
    public enum DatabaseType
    {
        Main,
        Epass,
        KF,
        geo
    }

    /// <summary>
    /// A database and its update file (*_new): the user data (ids from firstUserId) of the database is taken
    /// into the new one, which then replaces it.
    /// </summary>
    public class DBUpdateArgs
    {
        public DatabaseType databaseType;
        public string filenameDB;
        public string filenameNewDB;
        /// <summary>
        /// Rows whose id column holds at least this value count as user data and are carried over.
        /// firstUserCatalogsId is the threshold used instead for the CatalogsId column.
        /// </summary>
        public int firstUserId;
        public int firstUserCatalogsId;

        public DBUpdateArgs(DatabaseType databaseType, string filenameDB, string filenameNewDB, int firstUserId, int firstUserCatalogsId)
        {
            this.databaseType = databaseType;
            this.filenameDB = filenameDB;
            this.filenameNewDB = filenameNewDB;
            this.firstUserId = firstUserId;
            this.firstUserCatalogsId = firstUserCatalogsId;
        }
    }

    /// <summary>
    /// One row of the table DB_Version.
    /// </summary>
    [Serializable]
    public class DBVersionInfo : EObject
    {
        public Version version = new Version(0, 0, 0, 0);
        public DateTime date;
        public string author = "";
        public string comment = "";
        public int dbId;
        /// <summary>the reason why no version could be read</summary>
        public Exception error;

        public DBVersionInfo()
        {
        }

        public DBVersionInfo(Version version, DateTime date, string author, string comment)
        {
            this.version = version;
            this.date = date;
            this.author = author;
            this.comment = comment;
        }

        /// <summary>
        /// Throws if version is not a valid version string. An empty date gives DateTime.MinValue;
        /// other dates are converted with the current culture.
        /// </summary>
        public DBVersionInfo(string version, string date, string author, string comment)
            : this(new Version(version), string.IsNullOrEmpty(date) ? DateTime.MinValue : Convert.ToDateTime(date), author, comment)
        {
        }

        public Version Version
        {
            get { return version; }
        }
    }

    /// <summary>
    /// Reading and writing of the database files through DBAdapter (SQLite or MDB).
    /// </summary>
    public static class DatabaseTools
    {
        public class DatabaseException : EBaseException
        {
            /// <summary>
            /// Only the message of inner is kept, appended after a line break, so the user sees the
            /// cause in the text.
            /// </summary>
            public DatabaseException(string message, Exception inner)
                : base(message + (inner != null ? "\n" + inner.Message : ""))
            {
            }
        }

        public class DatabaseNotFoundException : DatabaseException
        {
            public string DBPath;

            public DatabaseNotFoundException(string dbPath)
                : base(string.Format(ELoc.Get("Database.DatabaseNotFoundException", "Die Datenbank konnte nicht gefunden werden.\n({0})"), dbPath), null)
            {
                DBPath = dbPath;
            }
        }

        public class DatabaseOpenException : DatabaseException
        {
            public DatabaseOpenException(string dbPath, Exception inner)
                : base(string.Format(ELoc.Get("Database.DatabaseOpenException", "Die Datenbank konnte nicht geöffnet werden.\n({0})"), dbPath), inner)
            {
            }
        }

        public class DatabaseReadException : DatabaseException
        {
            public DatabaseReadException(string dbPath, string sql, Exception inner)
                : base(string.Format(ELoc.Get("Database.DatabaseReadException", "Fehler beim Zugriff auf die Datenbank.\n({0})\n{1}"), dbPath, sql), inner)
            {
            }
        }

        static DbConnection Open(DBAdapter adapter, string dbFileName)
        {
            // An empty name is passed on unchanged and leads straight to
            // DatabaseNotFoundException; otherwise the extension is replaced by the adapter's.
            string fileName = string.IsNullOrEmpty(dbFileName) ? dbFileName : adapter.ReplaceDBFileExtension(dbFileName);
            DbConnection connection = string.IsNullOrEmpty(fileName) ? null : adapter.NewDbConnectionFromFileName(fileName);
            if (connection == null)
                throw new DatabaseNotFoundException(dbFileName);
            try
            {
                adapter.OpenDbConnection(connection, fileName);
            }
            catch (Exception ex)
            {
                // Reports the name as the caller gave it, not the name with the adapter's
                // extension.
                throw new DatabaseOpenException(dbFileName, ex);
            }
            return connection;
        }

        /// <summary>
        /// The result of a SELECT.
        /// </summary>
        /// <param name="returnNullOnError">true: a database error gives null, false: a DatabaseException</param>
        public static DataTable GetDataTable(string dbFileName, string sql, bool returnNullOnError)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            DbConnection connection = null;
            DbCommand command = null;
            try
            {
                connection = Open(adapter, dbFileName);
                command = adapter.NewDbCommand(sql, connection);
                DataTable dataTable = new DataTable();
                using (DbDataAdapter dataAdapter = adapter.NewDbDataAdapter(command))
                    dataAdapter.Fill(dataTable);
                return dataTable;
            }
            catch (Exception ex)
            {
                // Exceptions from Open are already DatabaseExceptions and keep their type;
                // anything from the query itself is wrapped with the file and the SQL.
                DatabaseException dbEx = ex as DatabaseException ?? new DatabaseReadException(dbFileName, sql, ex);
                if (!returnNullOnError)
                    throw dbEx;
                // With returnNullOnError the error is only traced, so callers must check for null.
                ETraceDaily.Trace("db", dbEx.Message, ETraceType.FLOW_INFO);
                return null;
            }
            finally
            {
                // connection is null when Open failed, and then there is nothing to close.
                if (connection != null)
                    adapter.CloseDbConnection(connection, command);
            }
        }

        /// <summary>
        /// The result of a SELECT; a database error gives a DatabaseException.
        /// </summary>
        public static DataTable GetDataTable(string dbFileName, string sql)
        {
            return GetDataTable(dbFileName, sql, false);
        }

        /// <summary>
        /// Executes one statement.
        /// </summary>
        public static int DBExecuteNonQuery(string dbFileName, string statement)
        {
            return DBExecuteNonQuery(dbFileName, new[] { statement });
        }

        /// <summary>
        /// Executes one statement.
        /// </summary>
        /// <param name="showErrorMessage">true: an error is shown and 0 returned, false: a DatabaseException</param>
        public static int DBExecuteNonQuery(string dbFileName, bool showErrorMessage, string statement)
        {
            try
            {
                return DBExecuteNonQuery(dbFileName, statement);
            }
            catch (DatabaseException ex)
            {
                // In the message case 0 is returned, which is also the result of a statement that
                // changes no rows.
                if (!showErrorMessage)
                    throw;
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Executes the statements in one transaction.
        /// </summary>
        /// <returns>the number of rows changed</returns>
        public static int DBExecuteNonQuery(string dbFileName, IEnumerable<string> statements)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            // Open is outside the try, so a missing or unopenable file throws its own exception
            // and no rollback is attempted.
            DbConnection connection = Open(adapter, dbFileName);
            DbTransaction transaction = adapter.BeginTransaction(connection, IsolationLevel.ReadCommitted);
            int count = 0;
            try
            {
                foreach (string sql in statements)
                {
                    using (DbCommand command = adapter.NewDbCommand(sql, connection))
                    {
                        command.Transaction = transaction;
                        // Every command joins the transaction, and count adds up the rows each
                        // statement reports.
                        count += command.ExecuteNonQuery();
                    }
                }
                adapter.CommitTransaction(transaction);
                return count;
            }
            catch (Exception ex)
            {
                // A failure in any statement rolls back the earlier ones as well, and the
                // exception lists all statements, one per line.
                adapter.RollbackTransaction(transaction);
                throw new DatabaseReadException(dbFileName, string.Join("\n", statements), ex);
            }
            finally
            {
                adapter.CloseDbConnection(connection);
            }
        }

        /// <summary>
        /// Writes every row of the table into the table of the database named dataTable.TableName
        /// (a row with the same key is replaced).
        /// </summary>
        public static void WriteDataTableToDB(string dbFileName, DataTable dataTable)
        {
            if (dataTable == null || dataTable.Rows.Count == 0)
                return;
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            List<string> statements = new List<string>();
            StringBuilder columns = new StringBuilder();
            foreach (DataColumn column in dataTable.Columns)
                columns.Append(columns.Length > 0 ? ", " : "").Append("[" + column.ColumnName + "]");
            foreach (DataRow row in dataTable.Rows)
            {
                // Deleted rows are skipped, because reading their values would throw.
                if (row.RowState == DataRowState.Deleted)
                    continue;
                StringBuilder values = new StringBuilder();
                foreach (DataColumn column in dataTable.Columns)
                    values.Append(values.Length > 0 ? ", " : "").Append(ConvertToDBString(row[column]));
                // With SQLite, INSERT OR REPLACE overwrites a row with the same primary key or
                // unique value; other adapter types get a plain INSERT.
                statements.Add(string.Format("{0} INTO [{1}] ({2}) VALUES ({3})",
                    adapter.DBAdapterType == DBAdapterType.SQLITE ? "INSERT OR REPLACE" : "INSERT", dataTable.TableName, columns, values));
            }
            // All rows are written in one transaction.
            DBExecuteNonQuery(dbFileName, statements.ToArray());
        }

        /// <summary>
        /// The newest version of the table DB_Version; with the reason in error if there is none.
        /// </summary>
        public static DBVersionInfo GetDBVersion(string dbFileName)
        {
            DBVersionInfo newest = new DBVersionInfo();
            try
            {
                foreach (DataRow row in GetDataTable(dbFileName, "SELECT * FROM DB_Version", false).Rows)
                {
                    Version version;
                    // Rows with an unparsable version are skipped, and so are versions not above
                    // the best so far, so the first of equal versions is kept. Comparison is
                    // numeric per part, so 1.10 beats 1.9. A single number such as "3" does not
                    // parse and is skipped.
                    if (!Version.TryParse(row["Version"].ToString(), out version) || version <= newest.version)
                        continue;
                    // The date is used only if the column already delivers a DateTime.
                    newest = new DBVersionInfo(version, row["Date"] is DateTime ? (DateTime)row["Date"] : DateTime.MinValue,
                        row["Author"].ToString(), row["Comment"].ToString());
                    newest.dbId = ConvertToInt32(row["ID"]);
                }
            }
            catch (DatabaseException ex)
            {
                newest.error = ex;
            }
            return newest;
        }

        /// <summary>
        /// Lets the user choose a database file.
        /// </summary>
        /// <returns>true if a file was chosen</returns>
        public static bool SelectDB(ref string dbFileName, bool isEPass)
        {
            DBAdapter adapter = DBAdapter.GetDefaultAdapter();
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = isEPass ? ELoc.Get("DatabaseTools.SelectEPassDB", "Datenbank der Anlagenkomponenten wählen")
                                       : ELoc.Get("DatabaseTools.SelectMainDB", "Datenbank wählen");
                dialog.Filter = string.Format(ELoc.Get("DatabaseTools.DBFilter", "Datenbank (*.{0})|*.{0}"), adapter.GetDBFileExtension());
                // The current file, if any, preselects folder and name; on cancel dbFileName is
                // left unchanged.
                if (!string.IsNullOrEmpty(dbFileName))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(dbFileName);
                    dialog.FileName = Path.GetFileName(dbFileName);
                }
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                dbFileName = dialog.FileName;
                return true;
            }
        }

        /// <summary>
        /// Takes the user data of each database into its update file (*_new) and replaces the database by it.
        /// </summary>
        public static void UpdateDB(string logFile, params DBUpdateArgs[] updates)
        {
            // The log file is appended to, not overwritten.
            using (StreamWriter log = new StreamWriter(logFile, true))
            {
                foreach (DBUpdateArgs update in updates)
                {
                    // Without an update file there is nothing to do for this database.
                    if (update == null || !File.Exists(update.filenameNewDB))
                        continue;
                    log.WriteLine("{0}: {1} <- {2}", DateTime.Now, update.filenameDB, update.filenameNewDB);
                    try
                    {
                        // User data must be copied before the overwrite, since afterwards the old
                        // rows are gone. A database that does not exist yet simply receives the
                        // update file.
                        if (File.Exists(update.filenameDB))
                            CopyUserData(update, log);
                        // Closed before the copy, since the target file is about to be
                        // overwritten.
                        DBAdapter.CloseAllConnections();
                        File.Copy(update.filenameNewDB, update.filenameDB, true);
                        File.Delete(update.filenameNewDB);
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and reported, and the loop goes on with the next
                        // database. If it happens before the copy, the database stays unchanged
                        // and its update file stays in place.
                        log.WriteLine(ex.ToString());
                        EError.Exception(Err.SEVERE, ex, "UpdateDB " + update.filenameDB);
                    }
                }
            }
        }

        static void CopyUserData(DBUpdateArgs update, StreamWriter log)
        {
            // Lists the tables through sqlite_master, so this step needs a SQLite database file.
            DataTable tables = GetDataTable(update.filenameDB, "SELECT name FROM sqlite_master WHERE type = 'table'", false);
            foreach (DataRow tableRow in tables.Rows)
            {
                string table = tableRow[0].ToString();
                DataTable data = GetDataTable(update.filenameDB, "SELECT * FROM [" + table + "]", false);
                // The key column is chosen in the order DataId, Id, CatalogsId; a table with none
                // of them is not copied.
                string idColumn = data.Columns.Contains("DataId") ? "DataId" : data.Columns.Contains("Id") ? "Id" : data.Columns.Contains("CatalogsId") ? "CatalogsId" : null;
                if (idColumn == null)
                    continue;
                // Clone copies only the columns. The name is set so WriteDataTableToDB writes into
                // the table of the same name in the update file.
                DataTable user = data.Clone();
                user.TableName = table;
                // Rows with a null key are left out. Example with firstUserId 5000: DataId 4999 is
                // not copied, DataId 5000 is. Tables keyed by CatalogsId compare against
                // firstUserCatalogsId instead.
                foreach (DataRow row in data.Rows)
                    if (!(row[idColumn] is DBNull) && ConvertToInt32(row[idColumn]) >= (idColumn == "CatalogsId" ? update.firstUserCatalogsId : update.firstUserId))
                        user.ImportRow(row);
                // Each table is written in its own transaction; with SQLite a user row replaces a
                // row with the same key in the update file.
                WriteDataTableToDB(update.filenameNewDB, user);
                log.WriteLine("  {0}: {1} rows", table, user.Rows.Count);
            }
        }

        #region conversions
        /// <summary>
        /// A value as SQL text of the current database (strings quoted, numbers culture invariant).
        /// </summary>
        public static string ConvertToDBString(this object value)
        {
            // Order matters: enums are tested before the final fallback, which would write their
            // name instead of their number.
            if (value == null || value is DBNull)
                return "NULL";
            // Single quotes are doubled, so it's becomes 'it''s'.
            if (value is string)
                return "'" + ((string)value).Replace("'", "''") + "'";
            // Booleans and dates are written in whatever form the default adapter gives for its
            // database.
            if (value is bool)
                return ConvertToDBBool((bool)value);
            if (value is DateTime)
                return DBAdapter.GetDefaultAdapter().GetDefaultDateValue((DateTime)value);
            if (value is Enum)
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            // "R" with the invariant culture keeps every digit and a dot, so 0.1 is written 0.1
            // even where the current culture would write 0,1.
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            // Other types, such as int or decimal, are written with invariant formatting.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string ConvertToDBBool(bool value)
        {
            return DBAdapter.GetDefaultAdapter().GetDefaulteBooleanValue(value);
        }

        /// <param name="dbAdapter">the adapter of the database, or null for the default one</param>
        public static string ConvertToDBBool(bool value, DBAdapter dbAdapter)
        {
            return (dbAdapter ?? DBAdapter.GetDefaultAdapter()).GetDefaulteBooleanValue(value);
        }

        public static int ConvertToInt32(this object value)
        {
            // Null and DBNull give 0. Other values go through Convert.ToInt32, which parses
            // strings and rounds doubles at .5 to the even neighbour: 2.5 gives 2, 3.5 gives 4.
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static bool ConvertToBoolean(object value)
        {
            // Null and DBNull give false. Strings must read "True" or "False", and numbers count
            // as true when they are not zero.
            return value != null && !(value is DBNull) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
