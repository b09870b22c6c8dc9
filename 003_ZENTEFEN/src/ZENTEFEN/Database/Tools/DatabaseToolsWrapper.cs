using System;
using System.Data.SQLite;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ZENTEFEN.Database.Tools
{
    /// <summary>
    /// Database and file helpers that the framework (002) uses without depending on the database module.
    /// </summary>
    public static class DatabaseToolsWrapper
    {
        /// <summary>
        /// Gives every user full access to a file (on Windows by its ACL; elsewhere the file mode of the OS applies).
        /// </summary>
        public static void PermitFileAccessForEveryone(object owner, string fileName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !File.Exists(fileName))
                return;
            FileSecurity security = File.GetAccessControl(fileName);
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(fileName, security);
        }
            /// <summary>
        /// version of a database (error set when it could not be read)
        /// </summary>
        public class DBVersionResult
        {
            public Version version;
            public Exception error;
        }

        /// <summary>
        /// Reads the highest version from the table DB_Version of an SQLite database.
        /// </summary>
        public static DBVersionResult GetDBVersion(string fileName)
        {
            DBVersionResult result = new DBVersionResult();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + fileName + ";Read Only=True;FailIfMissing=True"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT Version FROM DB_Version", conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Version v;
                            if (Version.TryParse(Convert.ToString(reader[0]), out v) && (result.version == null || v > result.version))
                                result.version = v;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.error = ex;
            }
            return result;
        }
    }
}
