/*
 * Chooses, per instance, between OLE DB for Access .mdb files and System.Data.SQLite, and hands
 * out matching connections, commands, data adapters, parameters, transactions and SQL text
 * fragments. Callers get a connection from NewDbConnectionFromFileName, open it with
 * OpenDbConnection, build commands and adapters on it, and release it with CloseDbConnection. The
 * command, adapter and parameter factories throw if given an object of the other provider. When
 * DBSettings.KeepDbConnectionAlive is set, connections are cached in a static dictionary shared by
 * all instances, and SQLite connections stay open across CloseDbConnection until
 * CloseAllConnections closes them. Dates, booleans and conditional expressions are rendered as SQL
 * text in each dialect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.IO;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Klasse zur Festlegung und Anwendung der verwendeten Datenbank (dbAdapterType) für MDB- oder SQLite-Datenbanken.
    /// Die Methoden sind eine Teilmenge des ADO.Net-Dataproviders und ermöglichen es, auch SQLite-Datenbanken zu verwenden.
    /// </summary>
    /// <remarks>Beispiel:
    /// DBAdapter dbAdapter = new DBAdapter(DBAdapterType.MDB);
    /// </remarks>
    public class DBAdapter
    {
        /// <summary>
        /// Shared by every instance and keyed by the file name exactly as passed to
        /// NewDbConnectionFromFileName. It is filled only while KeepDbConnectionAlive is set, can
        /// hold null for missing or empty files, and is emptied by CloseAllConnections.
        /// </summary>
        private static readonly Dictionary<string, DbConnection> connectionDict = new Dictionary<string, DbConnection>();
        private DBAdapterType dbAdapterType = DBAdapterType.MDB;

        /// <summary>
        /// Initialisierung der DBAdapter. Über das Enummeration DBAdapterType kann die verwendete Datenbank festgelegt werden:
        /// MDB oder SQLite.
        /// </summary>
        /// <param name="dbAdapterType">MDB oder SQLite</param>
        public DBAdapter(DBAdapterType dbAdapterType)
        {
            this.dbAdapterType = dbAdapterType;
        }

        /// <summary>
        /// Über das Enummeration DBAdapterType kann die verwendete Datenbank abgefragt werden:
        /// MDB oder SQLite.
        /// </summary>
        public DBAdapterType DBAdapterType => dbAdapterType;

        /// <summary>
        /// Builds an unopened connection for the provider chosen in the constructor; the string
        /// must already suit that provider, as MakeConnectionString produces it.
        /// </summary>
        internal DbConnection NewDbConnection(string strAccessConn)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return new OleDbConnection(strAccessConn);
                case DBAdapterType.SQLITE:
                    return new SQLiteConnection(strAccessConn);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OpenDbConnection(DbConnection connection, string filenameOfConnection)
        {
            // The bitwise test treats any state that includes Open as already open, so a call on
            // an open connection does nothing, and neither the password nor the license is sent
            // again.
            if (connection != null && (connection.State & ConnectionState.Open) != ConnectionState.Open)
            {
                var encrypted = false;
                if (DBSettings.UseSqliteEncryption)
                {
                    // The password is looked up per database file; an empty or missing one leaves
                    // the file treated as unencrypted.
                    var sqlitePassword = DBSettings.GetSqlitePassword(filenameOfConnection);
                    encrypted = !string.IsNullOrEmpty(sqlitePassword);
                    // System.Data.SQLite accepts SetPassword only on a closed connection, which is
                    // why this step comes before Open.
                    if (encrypted && connection is SQLiteConnection typedConn)
                    {
                        typedConn.SetPassword(sqlitePassword);
                    }
                }

                connection.Open();

                if (encrypted)
                {
                    var license = "<CIPHER_LICENSE>";
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = $"PRAGMA cipher_license = '{license}';";
                        command.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Erzeugung einer datenbank-spezifischen Verbindung (DbConnection)
        /// </summary>
        /// <param name="fileName">Der Name der Datenbank oder ein leerer String.</param>
        /// <returns>Ein DbConnection-Objekt, falls ein Name angegeben wurde, ansonsten NULL.</returns>
        internal DbConnection NewDbConnectionFromFileName(string fileName)
        {
            // The returned connection is not opened here unless it came from the cache, so callers
            // still go through OpenDbConnection, which skips connections that are already open.
            DbConnection connection;

            if (DBSettings.KeepDbConnectionAlive)
            {
                // A cached entry is reused only while it is still open; a closed or null entry
                // falls through and is replaced below.
                if (connectionDict.TryGetValue(fileName, out connection) && connection != null &&
                    connection.State == ConnectionState.Open)
                {
                    return connection;
                }
            }

            // A missing or zero-length file yields null rather than a connection. Existence is
            // checked on fileName as given, while MakeConnectionString may swap the extension
            // before it builds the connection string.
            connection = File.Exists(fileName) && new FileInfo(fileName).Length > 0
                ? NewDbConnection(MakeConnectionString(fileName))
                : null;

            if (DBSettings.KeepDbConnectionAlive)
            {
                // Overwrites any earlier entry, with null as well, so the cache holds the result
                // of the last lookup for this name.
                connectionDict[fileName] = connection;
            }

            return connection;
        }

        public static void CloseAllConnections()
        {
            // Uses the adapter type from DBSettings, not that of the instance that created each
            // connection, and passes forceClose true so SQLite connections are closed even while
            // KeepDbConnectionAlive holds.
            var dbAdapter = GetDefaultAdapter();
            foreach (var connection in connectionDict.Values)
            {
                dbAdapter.CloseDbConnectionPrivate(connection, true);
            }

            // After clearing, the next NewDbConnectionFromFileName builds fresh connections.
            connectionDict.Clear();
        }

        /// <summary>
        /// Checks the connection's concrete type against the adapter type, so a SQLite connection
        /// is never paired with an OleDb command or the other way round; a mismatch, or a null
        /// connection, raises EBaseException.
        /// </summary>
        internal DbCommand NewDbCommand(string cmdText, DbConnection dbConnection)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    if (!(dbConnection is OleDbConnection))
                    {
                        throw new EBaseException(
                            "DBAdapter.NewDbCommand, DbConnection is not of type OleDbConnection.");
                    }

                    return new OleDbCommand(cmdText, (OleDbConnection) dbConnection);
                case DBAdapterType.SQLITE:
                    if (!(dbConnection is SQLiteConnection))
                    {
                        throw new EBaseException(
                            "DBAdapter.NewDbCommand, DbConnection is not of type SQLiteConnection.");
                    }

                    return new SQLiteCommand(cmdText, (SQLiteConnection) dbConnection);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Same provider check as NewDbCommand, applied to the command, which becomes the adapter's
        /// SelectCommand.
        /// </summary>
        internal DbDataAdapter NewDbDataAdapter(DbCommand dbCommand)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    if (!(dbCommand is OleDbCommand))
                    {
                        throw new EBaseException(
                            "DBAdapter.NewDbDataAdapter, DbCommand is not of type OleDbCommand.");
                    }

                    return new OleDbDataAdapter((OleDbCommand) dbCommand);
                case DBAdapterType.SQLITE:
                    if (!(dbCommand is SQLiteCommand))
                    {
                        throw new EBaseException(
                            "DBAdapter.NewDbDataAdapter, DbCommand is not of type SQLiteCommand.");
                    }

                    return new SQLiteDataAdapter((SQLiteCommand) dbCommand);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Returns an adapter without commands; callers assign SelectCommand and the others
        /// themselves.
        /// </summary>
        internal DbDataAdapter NewDbDataAdapter()
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return new OleDbDataAdapter();
                case DBAdapterType.SQLITE:
                    return new SQLiteDataAdapter();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Returns a command with neither text nor connection; both must be set before it runs.
        /// </summary>
        internal DbCommand NewDbCommand()
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return new OleDbCommand();
                case DBAdapterType.SQLITE:
                    return new SQLiteCommand();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Adds a parameter bound to the source column sourceName, so a data adapter fills its
        /// value from each row on update. colType goes through GetOleDbColumnType or
        /// GetSQLiteColumnType, and an unmapped value throws; Integer, for example, becomes
        /// OleDbType.Integer for MDB and DbType.Int32 for SQLite.
        /// </summary>
        internal void AddParameter(DbCommand dbCommand, string paraName, DBAdapterColumnType colType, int length, string sourceName)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    if (!(dbCommand is OleDbCommand))
                    {
                        throw new EBaseException(
                            "DBAdapter.AddParameter, DbCommand is not of type OleDbCommand.");
                    }

                    (dbCommand as OleDbCommand).Parameters.Add(paraName, GetOleDbColumnType(colType), length,
                        sourceName);
                    break;
                case DBAdapterType.SQLITE:
                    if (!(dbCommand is SQLiteCommand))
                    {
                        throw new EBaseException(
                            "DBAdapter.AddParameter, DbCommand is not of type SQLiteCommand.");
                    }

                    (dbCommand as SQLiteCommand).Parameters.Add(paraName, GetSQLiteColumnType(colType), length,
                        sourceName);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For MDB no transaction is started and null comes back; RollbackTransaction and
        /// CommitTransaction skip null, so the same calling code runs without a transaction on MDB
        /// and inside one on SQLite.
        /// </summary>
        internal DbTransaction BeginTransaction(DbConnection dbConnection, IsolationLevel isolationLevel)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return null;
                case DBAdapterType.SQLITE:
                    return dbConnection.BeginTransaction(isolationLevel);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal void RollbackTransaction(DbTransaction transaction)
        {
            // Errors during rollback are swallowed, so a call from a catch block does not replace
            // the exception being handled.
            if (transaction != null)
            {
                try
                {
                    transaction.Rollback();
                }
                catch (Exception)
                {
                }
            }
        }

        internal void CommitTransaction(DbTransaction transaction)
        {
            // Unlike rollback, a failed commit reaches the caller.
            if (transaction != null)
            {
                try
                {
                    transaction.Commit();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Never forces a close, so with KeepDbConnectionAlive a SQLite connection stays open for
        /// the cache.
        /// </summary>
        internal void CloseDbConnection(DbConnection connection, params DbCommand[] dbCommands)
        {
            CloseDbConnectionPrivate(connection, false, dbCommands);
        }

        private void CloseDbConnectionPrivate(DbConnection connection, bool forceClose, params DbCommand[] dbCommands)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    try
                    {
                        // For MDB the connection is only closed, not disposed, and the passed
                        // commands are left alone; close errors, including one from a null
                        // connection, are ignored.
                        connection.Close();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case DBAdapterType.SQLITE:
                    // Bei der SQLite-Datenbank kann man den Connection-Stream ruhig weiter offen lassen, da Vorgänge wie Kopieren von Dateien weiterhin möglich sind.
                    // Wird der Datenbank-Stream allerdings nicht geschlossen, werden die Commit-Vorgänge in der Log-Datei wiederholt, siehe Issue 5.
                    // Falls die Datenbank zum "überschreiben" geöffnet wird, kann es dabei unter Umständen zu einem OutOfMemory-Fehler kommen,
                    // wenn die Datenbank nicht geschlossen wurde. Näheres siehe Issue #6368.
                    if (!forceClose && DBSettings.KeepDbConnectionAlive)
                    {
                        // Leaving here skips disposing the commands as well as the connection.
                        break;
                    }

                    try
                    {
                        // After the connection, each non-null command is disposed and a full
                        // garbage collection is forced; any exception, including one from a null
                        // connection, is swallowed, so this branch never throws.
                        connection.Close();
                        connection.Dispose();

                        foreach (var dbCommand in dbCommands)
                        {
                            dbCommand?.Dispose();
                        }

                        GC.Collect();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Maps the four column kinds to DbType for SQLite parameters; any other value throws.
        /// </summary>
        private DbType GetSQLiteColumnType(DBAdapterColumnType colType)
        {
            switch (colType)
            {
                case DBAdapterColumnType.Boolean:
                    return DbType.Boolean;
                case DBAdapterColumnType.Integer:
                    return DbType.Int32;
                case DBAdapterColumnType.Single:
                    return DbType.Single;
                case DBAdapterColumnType.VarChar:
                    return DbType.String;
                default:
                    throw new ArgumentOutOfRangeException(nameof(colType), colType, null);
            }
        }

        /// <summary>
        /// The same four kinds mapped to OleDbType for Jet parameters.
        /// </summary>
        private OleDbType GetOleDbColumnType(DBAdapterColumnType colType)
        {
            switch (colType)
            {
                case DBAdapterColumnType.Boolean:
                    return OleDbType.Boolean;
                case DBAdapterColumnType.Integer:
                    return OleDbType.Integer;
                case DBAdapterColumnType.Single:
                    return OleDbType.Single;
                case DBAdapterColumnType.VarChar:
                    return OleDbType.VarChar;
                default:
                    throw new ArgumentOutOfRangeException(nameof(colType), colType, null);
            }
        }

        /// <summary>
        /// Der Verbindungsstring des aktuellen Datenbank-Providers
        /// </summary>
        /// <param name="dbFilename">Der Pfadname
        /// </param>
        /// <returns>Liefert einen String zur Verwendung als DB-Connection String</returns>
        internal string MakeConnectionString(string dbFilename)
        {
            // The extension is normalized first, so a name that ends in the other provider's
            // suffix still yields a connection string for this provider's file.
            dbFilename = ReplaceDBFileExtension(dbFilename);

            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    // {0} receives DBSettings.dbpw as the Jet database password and {1} the path.
                    return string.Format(mdbConnectionString, DBSettings.dbpw, dbFilename);
                case DBAdapterType.SQLITE:
                    // Bei UNC-Pfaden wird der Präfix verdoppelt, siehe Issue 7044.
                    var isUnc = dbFilename != null && dbFilename.StartsWith(@"\\") &&
                                dbFilename.Length > 2 && dbFilename[2] != '\\';
                    var dbFilenameSql = dbFilename;
                    // A path starting with exactly two backslashes, such as
                    // \\server\share\a.sqlite, gets two more and becomes
                    // \\\\server\share\a.sqlite; a path already starting with three or more
                    // backslashes is left unchanged.
                    if (isUnc)
                    {
                        dbFilenameSql = @"\\" + dbFilename;
                    }

                    // The SQLite template uses only {1}, so the password argument has no effect on
                    // this string; encryption is handled in OpenDbConnection.
                    return string.Format(sqliteConnectionString, DBSettings.dbpw, dbFilenameSql);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Falls das Datenbank-Datei-Suffix falsch ist, wird dieses durch das korrekte ersetzt
        /// </summary>
        /// <param name="dbFilename">Der Name der Task-Datenbank mit korrektem Suffix</param>
        public string ReplaceDBFileExtension(string dbFilename)
        {
            // The test compares the end of the lower-cased name with the extension without its
            // dot, and a null name throws NullReferenceException. For SQLite, C:\data\task.mdb
            // becomes C:\data\task.sqlite, while C:\data\task.SQLite is kept as it is.
            if (!dbFilename.ToLower().EndsWith(GetDBFileExtension()))
            {
                dbFilename = Path.Combine(Path.GetDirectoryName(dbFilename),
                    Path.GetFileNameWithoutExtension(dbFilename) + "." + GetDBFileExtension());
            }

            return dbFilename;
        }

        /// <summary>
        /// Gibt den Datenbank-Datei-Endungsstring
        /// </summary>
        public string GetDBFileExtension()
        {
            // Returned without a leading dot; ReplaceDBFileExtension adds the dot itself.
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return "mdb";
                case DBAdapterType.SQLITE:
                    return "sqlite";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Gibt den DBAdapter, der über DBSettings.DBAdapterType festgelegt wird.
        /// </summary>
        /// <returns></returns>
        public static DBAdapter GetDefaultAdapter()
        {
            // Creates a new instance on each call; it shares the static connection cache with
            // every other instance.
            return new DBAdapter(DBSettings.DBAdapterType);
        }

        /// <summary>
        /// Gibt den SQL-String für den Ausdruck einer IF ... ELSE .. zurück (in SQLite heißt das CASE WHEN ...)
        /// </summary>
        /// <returns></returns>
        internal string GetSqlIfSyntax(string condition, string valueTrue, string valueFalse)
        {
            // For the condition a>0 with values 1 and 0, MDB yields IIF(a>0,1,0) and SQLite CASE
            // WHEN a>0 THEN 1 ELSE 0 END; the arguments are inserted verbatim, so callers pass
            // finished SQL fragments.
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return $"IIF({condition},{valueTrue},{valueFalse})";
                case DBAdapterType.SQLITE:
                    return $"CASE WHEN {condition} THEN {valueTrue} ELSE {valueFalse} END";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gibt das wahr oder falsch in Datenbank-Sprech
        /// </summary>
        /// <returns></returns>
        internal string GetDefaulteBooleanValue(bool isTrue)
        {
            // Jet takes TRUE and FALSE as literals, while SQLite stores booleans as the integers 1
            // and 0.
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    return isTrue ? "TRUE" : "FALSE";
                case DBAdapterType.SQLITE:
                    return isTrue ? "1" : "0";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Wandelt ein DateTime-Objekt automatisch in den korrekten Unix-Timestamp um.
        /// Entspricht: SELECT CAST ((julianday('2014-03-18 19:00:54') - 2440587.5)*86400.0 AS INTEGER);
        /// </summary>
        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            try
            {
                // The span is measured from 1970-01-01 00:00 without regard to DateTime.Kind, so
                // the result counts seconds in whatever time zone the input is in; 1970-01-02
                // 12:00 gives 129600.
                var ts = (dateTime - new DateTime(1970, 1, 1, 0, 0, 0, 0));
                // Convert.ToInt32 rounds fractional seconds to the nearest integer and throws
                // outside the Int32 range, which the catch turns into Int32.MaxValue; a date
                // before mid-December 1901 therefore also yields that maximum.
                return Convert.ToInt32(ts.TotalSeconds);
            }
            catch (Exception)
            {
                // Falls die Jahreszahl über 2038 geht, gibt es eine Overflow Exception
                return 2147483647;
            }
        }

        /// <summary>
        /// Wandelt ein DateTime-Objekt automatisch in den für die Datenbank korrekten Text um
        /// </summary>
        internal string GetDefaultDateValue(DateTime value)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    // Uhrzeit soll weggelassen werden, falls 00:00:00
                    if (value.Hour == 0 && value.Minute == 0 && value.Second == 0)
                    {
                        // Midnight values are rendered date-only in the current culture's short
                        // date format; milliseconds are not checked.
                        return "'" + value.ToShortDateString() + "'";
                    }

                    // Any other time uses DateTime.ToString in the current culture, giving date
                    // and time with seconds inside single quotes.
                    return "'" + value + "'";
                case DBAdapterType.SQLITE:
                    // Integer seconds since 1970, which matches DateTimeFormat=UnixEpoch in the
                    // SQLite connection string.
                    return DateTimeToUnixTimestamp(value).ToString();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Wandelt ein DateTime-Objekt automatisch in den für die Datenbank korrekten Text um
        /// </summary>
        internal string GetDefaultDateTimeValue(DateTime value)
        {
            switch (dbAdapterType)
            {
                case DBAdapterType.MDB:
                    // Always writes date and time in the current culture's short patterns, so
                    // unlike GetDefaultDateValue a midnight value keeps its time part.
                    return "'" + value.ToShortDateString() + " " + value.ToShortTimeString() + "'";
                case DBAdapterType.SQLITE:
                    return DateTimeToUnixTimestamp(value).ToString();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Template for Jet 4.0 over OLE DB: {0} is the database password, {1} the file path. The
        /// field is static and writable, so a change affects every instance.
        /// </summary>
        internal static string mdbConnectionString =
            "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password={0};Data Source={1}";

        /// <summary>
        /// Sets UTF-8 text and makes the provider read and write DateTime values as Unix epoch
        /// seconds, in line with DateTimeToUnixTimestamp.
        /// </summary>
        internal static string sqliteConnectionString =
            "Data Source={1};UTF8Encoding=True;DateTimeFormat=UnixEpoch;";
    }
}
