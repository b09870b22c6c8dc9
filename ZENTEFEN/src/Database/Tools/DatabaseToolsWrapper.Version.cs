namespace ZENTEFEN.Database.Tools
{
    public static partial class DatabaseToolsWrapper
    {
        /// <summary>
        /// The newest version of the table DB_Version of a database file.
        /// </summary>
        public static DBVersionInfo GetDBVersion(string dbFileName)
        {
            // A database error is returned in the error field rather than thrown.
            return DatabaseTools.GetDBVersion(dbFileName);
        }
    }
}
