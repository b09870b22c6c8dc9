using System;
using System.IO;

using NUnit.Framework;

using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// The shipped databases (Main.sqlite and EPass2.sqlite beside the tests), copied into a folder of the test's own:
    /// DBSettings points at the copies, the caches are emptied and errors are kept instead of shown.
    /// </summary>
    internal static class ShippedDatabases
    {
        internal static string Copy(string prefix, out string mainDB, out string epassDB)
        {
            // A new GUID per call gives each test its own files, so no test opens or locks another
            // test's database.
            string dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            mainDB = Path.Combine(dir, "Main.sqlite");
            epassDB = Path.Combine(dir, "EPass2.sqlite");
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Main.sqlite"), mainDB);
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "EPass2.sqlite"), epassDB);

            // DBSettings is static. These values hold for every later test until the next Copy
            // sets them again.
            DBSettings.DBAdapterType = DBAdapterType.SQLITE;
            DBSettings.strDatabaseMain = mainDB;
            DBSettings.strDatabaseEPass = epassDB;
            DBSettings.strDatabase = mainDB;
            DBSettings.langId = "de";
            // Every entity's cache is emptied so that no data cached from an earlier test's
            // database is served.
            foreach (Entities entity in Enum.GetValues(typeof(Entities)))
                DBTools.EmptyCache(entity);
            EError.SetOutputType(EError.ErrorOutputType.ShowAfterProgramEnd);
            return dir;
        }

        /// <summary>
        /// Errors are shown again, the connections closed and the folder deleted (files made read-only included).
        /// </summary>
        internal static void Delete(string dir)
        {
            EError.SetOutputType(EError.ErrorOutputType.ShowImmediately);
            // Connections are closed before deleting, since an open connection can keep its file
            // locked.
            DBAdapter.CloseAllConnections();
            // Directory.Delete with recursion fails on read-only files, so the attributes are
            // reset first.
            foreach (string file in Directory.GetFiles(dir))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(dir, true);
        }
    }
}
