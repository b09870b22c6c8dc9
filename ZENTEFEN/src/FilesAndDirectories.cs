using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using ZENTEFEN.GUIDeps;

using ZENTEFEN.Persistency;
using ZENTEFEN.UI.Frontend;
using NUnit.Framework;

namespace ZENTEFEN
{
    /// <summary>
    /// Class that prvides access to some standard directories.
    /// Directories provided:
    ///	CommonDir
    ///	PrivateDir     (e.g. My Documents, used to store user's projects)
    ///	PrivateHiddenDir
    ///	TempDir
    ///	DatabaseDir		
    ///	StartupDir
    /// Property SchemaDir is known but not meant for direct access.
    /// 
    /// Tbe following (private) files or directories can be copied if they are newer than the previous version:
    ///	PrivateHiddenDir
    ///	DatabaseDir
    ///	TempDir
    /// 
    /// Some files used by the application can be accessed:
    ///	Persistency		
    ///	DBBuildingFile
    /// 
    /// </summary>
    public class FilesAndDirectories
    {
        public struct Config
        {
            public string DistributorPrefix;
            public string SchemaPrefix;
            public string NewSchemaPrefix;
            public string ApplicationName;
            public string ApplicationNameSuffix;
            public bool CreateDirs;
            public ZENTEFEN.Persistency.PersistencyNonStatic Persistency;
            public UserInteractionNeeded UserInteractionNeeded;
            public string DBFileExtension;
        }

        public readonly Config _config;

        #region Static

        /// <summary>
        /// This methods trace-writes a debug string. The debug string is appended to a log file in the temp directory whose name
        /// contains the process id. If anything goes wrong then inside this method an exception is silently ignored.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="p"></param>
        public static void Log(string format, params object[] p)
        {
            try
            {
                // The log goes to the temp root, not the application temp dir. For example,
                // process id 1234 gives "ZH_FAD_01234.log".
                string dir = GetTempDir("");
                string file = Path.Combine(dir, string.Format("ZH_FAD_{0:00000}.log", System.Diagnostics.Process.GetCurrentProcess().Id));
                // The flag is cleared only after the header is written, so a failed first write
                // retries the header next time.
                if (_firstCallToLog)
                {
                    File.AppendAllText(file, string.Format("New session, time: {0}"+Environment.NewLine, DateTime.Now));
                    _firstCallToLog = false;
                }

                // No newline is added here (LogNl adds one). A format with unmatched braces throws
                // and is swallowed, so the entry is lost.
                File.AppendAllText(file, string.Format(format, p));
            }
            catch
            {
                // ignore any error
            }
        }

        /// <summary>
        /// Writes a debug string for trace analysis. (Calls Log, but with a line-feed at the end.)
        /// </summary>
        /// <param name="format"></param>
        /// <param name="p"></param>
        public static void LogNl(string format, params object[] p)
        {
            // The newline joins the format string, so it passes through string.Format with the
            // arguments.
            Log(format + Environment.NewLine, p);
        }

        public static string PathCombineN(params string[] liste)
        {
            string r = "";
            foreach (string e in liste)
            {
                // Null entries count as empty. Path.Combine drops everything before a rooted
                // element. No arguments gives "".
                r = Path.Combine(r, (e??""));
            }
            return r;
        }

        private static string MyGetFolderPath(Environment.SpecialFolder specialFolder)
        {

            // The DoNotVerify lookup is used only to name the unavailable path in the message. The
            // caller receives an exception, not that path.
            string r = FilesAndDirectories.SpecialFolders.GetFolderPath(specialFolder, MySpecialFolderOption.None);
            if (String.IsNullOrEmpty(r))
            {
                string ret = FilesAndDirectories.SpecialFolders.GetFolderPath(specialFolder, MySpecialFolderOption.DoNotVerify);
                string x = string.Format("Das Standardverzeichnis ('{1}') von Microsoft Windows kann nicht gefunden werden, vermutlich liegt es auf einem zur Zeit nicht verfügbaren Laufwerk (etwa im Netzwerk):{0}'{2}'{0}Bitte prüfen und korrigieren Sie zunächst Ihre Windows-Umgebung, so dass dieses Verzeichnis wieder verfügbar ist.{0}Die Anwendung wird jetzt beendet.", Environment.NewLine, specialFolder, ret);
                throw new Exception(x);
            }

            return r;
        }

        /// <summary>
        /// Returns the Startup path of this application.
        /// </summary>
        public static string StartupDir
        {
            get
            {
                return FilesAndDirectories.SpecialFolders.GetApplicationStartupPath();
            }
        }

        /// <summary>
        /// Provides access to the ApplicationData Environment.SpecialFolder.
        /// </summary>
        public static string ApplicationData
        {
            get
            {
                return MyGetFolderPath( Environment.SpecialFolder.ApplicationData );
            }
        }

        /// <summary>
        /// Provides access to the CommonApplicationData Environment.SpecialFolder.
        /// </summary>
        public static string CommonApplicationData
        {
            get
            {
                return MyGetFolderPath( Environment.SpecialFolder.CommonApplicationData );
            }
        }

        /// <summary>
        /// Provides access to the Personal Environment.SpecialFolder.
        /// </summary>
        public static string Personal
        {
            get
            {
                try
                {
                    return MyGetFolderPath( Environment.SpecialFolder.Personal );
                }
                catch (Exception)
                {
                    // The fallback is the temp root from GetTempDir(""), not the per-application
                    // temp dir.
                    string tempDir = GetTempDir("");
                    
                    // The static flag limits the message to once per process, while the fallback
                    // is returned on every failing access.
                    if ( !_personalFolderRelocationMessageShown )
                    {
                        Dialogs.MessageBoxShow1( DialogIds.PersonalDirUnavailable, string.Format( "Das Verzeichnis 'Eigene Dokumente' wurde nicht gefunden, vermutlich liegt es auf einem zur Zeit nicht verfügbaren Laufwerk (etwa im Netzwerk).{1}Bis das Verzeichnis 'Eigene Dokumente' wieder benutzbar ist, wird das Verzeichnis '{0}' verwendet.", tempDir, Environment.NewLine) );
                        _personalFolderRelocationMessageShown = true;
                    }
                    
                    return tempDir;
                }
            }
        }

        /// <summary>
        /// Creates a new directory. If this directory already exists then nothing is done. If creating the 
        /// directory fails then a message will be shown.
        /// </summary>
        /// <param name="dir">Name of the directory to create.</param>
        /// <param name="usage">A name that's meaning can be represented to the user. A message box may show this name.</param>
        public static void CreateDirIfNotExists(string dir, string usage)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception x)
            {
                string s;
                try
                {
                    // The caption falls back to the product name when the application instance is
                    // not available.
                    s = ZENTEFENApplication.Instance.ApplicationName;
                }
                catch
                {
                    s = Application.ProductName;
                }
                // Errors are reported, not thrown, so callers continue with a possibly missing
                // directory.
                FilesAndDirectories.Dialogs.MessageBoxShow2(DialogIds.ErrorWhileCreatingDirectory, string.Format("Beim Anlegen des Verzeichnisses '{0}' ({2}) ist ein Fehler aufgetreten:\n{1}", dir, x.Message, usage), s);
            }
        }

        /// <summary>
        /// Synchronizes two directories by their last write time. If one file in sourceDir is newer than the corresponding file in targetDir
        /// then the targetdir-file will be copied to backupDir before it is overwritten.
        /// </summary>
        /// <param name="sourceDir">The directory where files and subdirectories will be copied from.</param>
        /// <param name="targetDir">The directory where files and subdirectories will be copied to.</param>
        /// <param name="backupDir">Relative name of the backup directory.</param>
        public static void CopyDirIfNewer(string sourceDir, string targetDir, string backupDir)
        {
            Directory.CreateDirectory(targetDir);
            DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDir);
            FileInfo[] sourceFileInfos = sourceDirInfo.GetFiles();
            foreach (FileInfo sourceFileInfo in sourceFileInfos)
            {
                string targetFile = PathCombineN(targetDir, sourceFileInfo.Name);
                
                // A target file is overwritten only when it is missing or strictly older. Files
                // that exist only in the target are left alone.
                bool copyNewer = !File.Exists(targetFile) || File.GetLastWriteTime(targetFile) < sourceFileInfo.LastWriteTime;
                bool backup = File.Exists(targetFile) && !string.IsNullOrEmpty(backupDir);

                if (copyNewer)
                {
                    if (backup)
                    {
                        // backupDir is relative to each target level, so every recursion level
                        // gets its own backup subdirectory. Only a file that already exists is
                        // backed up, and it is overwritten by later backups.
                        string backupFile = PathCombineN(targetDir, backupDir, sourceFileInfo.Name);
                        Directory.CreateDirectory(PathCombineN(targetDir, backupDir));
                        File.Copy(targetFile, backupFile, true);
                    }
                    sourceFileInfo.CopyTo(targetFile, true);
                }
            }
            DirectoryInfo[] sourceDirInfos = sourceDirInfo.GetDirectories();
            foreach (DirectoryInfo tempInfo in sourceDirInfos)
            {
                CopyDirIfNewer(PathCombineN(sourceDir, tempInfo.Name), PathCombineN(targetDir, tempInfo.Name), backupDir);
            }

        }

        /// <summary>
        /// Copies a directory with all subdirs and files to another directory. Do never try to copy the application's startup directory or subdirs of
        /// it to the user's directory because the Database will be copied as well, which will not work because MSAccess has locked the database file.
        /// </summary>
        /// <param name="sourceDir">Source directory.</param>
        /// <param name="targetDir">Destination directory.</param>
        public static void CopyDir(string sourceDir, string targetDir)
        {
            // The target is created before the try block, so a missing source
            // (DirectoryNotFoundException is an IOException) also takes the cleanup path.
            Directory.CreateDirectory(targetDir);
            try
            {
                DirectoryInfo SourceDirInfo = new DirectoryInfo(sourceDir);
                FileInfo[] SourceFileInfos = SourceDirInfo.GetFiles();
                foreach (FileInfo sourceFileInfo in SourceFileInfos)
                {
                    // Overwrite is false, so an existing target file throws an IOException.
                    sourceFileInfo.CopyTo(PathCombineN(targetDir, sourceFileInfo.Name), false);
                }
                DirectoryInfo[] sourceDirInfos = SourceDirInfo.GetDirectories();
                foreach (DirectoryInfo tempInfo in sourceDirInfos)
                {
                    CopyDir(PathCombineN(sourceDir, tempInfo.Name), PathCombineN(targetDir, tempInfo.Name));
                }
            }
            catch (IOException)
            {
                // may occur if the database file is locked because MSAccess is running
                try
                {
                    // This non-recursive delete removes the target only if it is still empty.
                    // Partially copied content stays, and the original exception is rethrown.
                    Directory.Delete(targetDir);
                }
                catch
                {
                    // ignore
                }
                throw;
            }
        }

        /// <summary>
        /// Query the directory where the temp files for the running process can be stored.
        /// </summary>
        /// <returns>The name of the temp dir.</returns>
        public static string GetTempDir(string applicationName)
        {
            string dir = null;
            // The first line that does not start with "#" and names an existing directory is used
            // as is, without applicationName appended. If no line qualifies, the OS temp dir is
            // used.
            if (File.Exists(Path.Combine(StartupDir, "tempdir.txt")))
            {
                string[] temp = System.IO.File.ReadAllLines(Path.Combine(StartupDir, "tempdir.txt"));
                foreach (string x0 in temp)
                {
                    if (!x0.StartsWith("#") && Directory.Exists(x0))
                    {
                        dir = x0;
                        break;
                    }
                }
            }
            if (dir == null)
            {
                string tempFolder = SpecialFolders.GetTempDirFromOS();
                if (tempFolder == null) throw new Exception("environment setting TEMP is not defined");
                // An empty applicationName yields the OS temp dir itself.
                dir = Path.Combine(tempFolder, applicationName);
            }
            return dir;
        }

        /// <summary>
        /// Get the name of the application.
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationName()
        {
            return Application.ProductName;
        }

        #endregion
        
        /// <summary>
        /// Triggers the event 'UserInteractionNeeded'.
        /// </summary>
        public void TriggerUserInteractionNeeded()
        {
            // Nothing happens when no handler is configured.
            if (_config.UserInteractionNeeded != null) _config.UserInteractionNeeded();
        }

        #region public delegates and types

        /// <summary>
        /// Triggered when the user must be asked for complex input, e.g. to open persistency.
        /// </summary>
        public delegate void UserInteractionNeeded();

        #endregion

        #region public properties

        /// <summary>
        /// Gets the directory name for common, that is not user-specific data.
        /// </summary>
        public string CommonDir { get; private set; }

        /// <summary>
        /// Gets the directory name for user-specific data.
        /// </summary>
        public string PrivateDir { get; private set; }

        /// <summary>
        /// Gets the directory name for user-specific data which is not presented in the normal user interface (eg. Windows Explorer).
        /// </summary>
        public string PrivateHiddenDir { get; private set; }

        /// <summary>
        /// Gets the directory name for the user's projects.
        /// </summary>
        /// <remarks>
        /// PersistencyKey == "user_document_dir".
        /// </remarks>
        public PersistentDirectoryName ProjectsDir { get; private set; }

        /// <summary>
        /// Gets the directory name for databases.
        /// </summary>
        public string DatabaseDir { get; private set; }

        /// <summary>
        /// Gets the temp dir name, that is the directory where temporary file for this process can be stored.
        /// </summary>
        public string TempDir { get; private set; }

        /// <summary>
        /// Gets the directory name for schemas.
        /// </summary>
        public string SchemaDir { get; private set; }

        /// <summary>
        /// Only the exact value "sqlite" selects the sqlite persistency keys. Any other value is
        /// used only as the default file extension.
        /// </summary>
        public string DBFileExtension { get; set; }

        /// <summary>
        /// Gets the file name for the application's persistency.
        /// </summary>
        public string PersistencyFile { get; private set; }

        /// <summary>
        /// Gets the file name for the application's debug persistency.
        /// </summary>
        public string DebugPersistencyFile { get; private set; }

        #endregion

        #region public constructors

        public FilesAndDirectories(Config config)
        {
            // copy from DistributorPrefix and ApplicationName to PrivateDir, CommonDir, etc.

            _config.DistributorPrefix = config.DistributorPrefix ?? "";
            _config.SchemaPrefix = config.SchemaPrefix ?? "";
            _config.NewSchemaPrefix = config.NewSchemaPrefix ?? "";
            // Null fields fall back to defaults. A null ApplicationName uses the product name, and
            // a null Persistency gets a fresh instance.
            _config.ApplicationName = config.ApplicationName ?? GetApplicationName();
            _config.ApplicationNameSuffix = config.ApplicationNameSuffix ?? "";
            _config.CreateDirs = config.CreateDirs;
            _config.Persistency = config.Persistency ?? new PersistencyNonStatic( false );
            _config.UserInteractionNeeded = config.UserInteractionNeeded;
            // Must stay after the ApplicationName assignment, because the temp dir name is derived
            // from it.
            TempDir = GetTempDir();
            CommonDir = PathCombineN(CommonApplicationData, _config.DistributorPrefix, _config.ApplicationName);
            // Personal may show a one-time message and return the temp dir, in which case
            // PrivateDir and ProjectsDir end up under the temp dir.
            PrivateDir = PathCombineN(Personal, _config.DistributorPrefix, _config.ApplicationName);

            // the default value of ProjectsDir is PathCombineN(PrivateDir, "Projects").
            ProjectsDir = new PersistentDirectoryName( PathCombineN( PrivateDir, "Projects" ), "user_document_dir", _config.Persistency, "Projektverzeichnis" );

            PrivateHiddenDir = PathCombineN(ApplicationData, _config.DistributorPrefix, _config.ApplicationName);
            // An empty suffix still leaves the underscore, so ApplicationName "App" gives
            // "App_.config".
            PersistencyFile = PathCombineN(PrivateHiddenDir, string.Format("{0}_{1}.config", _config.ApplicationName, _config.ApplicationNameSuffix));
            // This must be set before any DB*File access, because GetDatabasePath and
            // SetDatabasePathInPersistency consult persistency only when ConfigFile is set.
            _config.Persistency.ConfigFile = PersistencyFile;
            
            // Defaults to "mdb", which matches the extension already in the DB* name constants.
            DBFileExtension = config.DBFileExtension != null ? config.DBFileExtension : "mdb";
            
            // With a distributor prefix, the database dir is shared by all applications of that
            // distributor. Otherwise it is per application.
            if (_config.DistributorPrefix.Length > 0 )
            {
                DatabaseDir = PathCombineN(CommonApplicationData, _config.DistributorPrefix, "Database");
            }
            else
            {
                DatabaseDir = PathCombineN(CommonApplicationData, _config.ApplicationName, "Database");
            }

            DebugPersistencyFile = PathCombineN(CommonDir, "debug.config");

            SchemaDir = GetSchemaDir();

            // DatabaseDir and SchemaDir are never created here. Creation failures are shown to the
            // user but do not stop construction.
            if (_config.CreateDirs)
            {
                CreateDirIfNotExists(CommonDir, "CommonApplicationData");
                CreateDirIfNotExists(PrivateHiddenDir, "PrivateHiddenDir");
                CreateDirIfNotExists(PrivateDir, "PrivateDir");
                CreateDirIfNotExists(ProjectsDir.DefaultValue, "ProjectsDir.DefaultValue");
                CreateDirIfNotExists(TempDir, "TempDir");
            }
        }

        public const string DBBuildingName = "DB_main.mdb";
        public const string DBEpassName = "DB_epass2.mdb";
        public const string DBKlimafaktorenName = "DB_kf.mdb";
        public const string DBGeoName = "DB_geo.mdb";
        



        /// <summary>
        /// See member 'DBBuildingFile'.
        /// </summary>
        public string DBBuildingFile
        {
            get { return GetDatabasePath(DBBuildingName); }
            set { SetDatabasePathInPersistency(DBBuildingName, value); }
        }

        /// <summary>
        /// See member 'DBEpassFile'.
        /// </summary>
        public string DBEpassFile
        {
            get { return GetDatabasePath(DBEpassName); }
            set { SetDatabasePathInPersistency(DBEpassName, value); }
        }

        /// <summary>
        /// See member 'DBKlimafaktorenFile'.
        /// </summary>
        public string DBKlimafaktorenFile
        {
            // The extension is replaced before the lookup. Passing false means these databases
            // never get the old ".mdb" default path.
            get { return GetDatabasePath(System.IO.Path.ChangeExtension(DBKlimafaktorenName, DBFileExtension), false); }
        }

        /// <summary>
        /// See member 'DBGeoFile'.
        /// </summary>
        public string DBGeoFile
        {
            get { return GetDatabasePath(System.IO.Path.ChangeExtension(DBGeoName, DBFileExtension), false); }
        }

        private void SetDatabasePathInPersistency(string dbName, string dbPath)
        {
            // The key uses the sqlite or mdb file name according to DBFileExtension, mirroring the
            // first two branches of GetDatabasePath. When ConfigFile is null, nothing is stored.
            string oldfileName = Path.ChangeExtension(dbName, "mdb");
            string newFileName = Path.ChangeExtension(dbName, "sqlite");
            if (_config.Persistency.ConfigFile != null)
            {
                if (DBFileExtension == "sqlite")
                {
                    _config.Persistency.SetValue("db_path." + newFileName, dbPath);
                }
                else
                {
                    _config.Persistency.SetValue("db_path."+oldfileName, dbPath);
                }
            }
        }

        /// <summary>
        /// Gets the path for the specified database.
        /// </summary>
        /// <param name="dbName">The database's name used in persistency.</param>
        /// <returns>The database's path as configured in persistency. If the key is not present, then a default value is returned.</returns>
        /// <remarks>
        /// If the persistency contains an old persistency version then ".mdb" is always used as file extension, disregarding the .config-file's extension part.
        /// </remarks>
        private string GetDatabasePath(string dbName, bool canHaveOldDefaultPath = true)
        {
            string key = "db_path." + dbName;
            string oldKey = Path.ChangeExtension(key, "mdb");
            string newKey = Path.ChangeExtension(key, "sqlite");
            // Every persistency branch requires ConfigFile to be set; without it only the computed
            // defaults under DatabaseDir are returned.
            if (DBFileExtension == "sqlite" && _config.Persistency.ConfigFile != null && _config.Persistency.Contains(newKey))
            {
                return _config.Persistency.GetString(newKey);
            }
            else if (_config.Persistency.ConfigFile != null && _config.Persistency.Contains(oldKey))
            {
                return _config.Persistency.GetString(oldKey);
            }
            else if (canHaveOldDefaultPath && _config.Persistency.ConfigFile!=null && !_config.Persistency.IsNewPersistency && new System.Version(_config.Persistency.GetString("version", "7.0.0.57")) < new System.Version("7.0.0.57"))
            {
                // old persistency file
                return Path.Combine(DatabaseDir, Path.ChangeExtension(dbName, "mdb"));
            }
            else
                return Path.Combine(DatabaseDir, Path.ChangeExtension(dbName, DBFileExtension));
        }
        #endregion

        #region private methods

        /// <summary>
        /// Called by the constructor to compute the temp dir. The directory is determined by the environment variables 'TEMP' and 'TMP' and 
        /// the ApplicationName.
        /// </summary>
        /// <returns></returns>
        private string GetTempDir()
        {
            return GetTempDir(_config.ApplicationName);
        }

        /// <summary>
        /// Called by the constructor to compute the schema dir.
        /// </summary>
        /// <returns></returns>
        private string GetSchemaDir()
        {
            // Strips a trailing "<SchemaPrefix>\bin\Release" or "\bin\Debug" and puts
            // NewSchemaPrefix in its place. For example, "C:\src\App\bin\Debug" with prefixes
            // "App" and "Data" becomes "C:\src\Data\Schemas". Any other startup dir just gets
            // "Schemas" appended.
            string startupDir = StartupDir;
            List<string> litt = new List<string>();
            litt.Add(_config.SchemaPrefix + "\\bin\\Release");
            litt.Add(_config.SchemaPrefix + "\\bin\\Debug");
            foreach (string t in litt)
            {
                if (startupDir.EndsWith(t))
                {
                    startupDir = startupDir.Substring(0, startupDir.Length - t.Length);
                    startupDir = Path.Combine(startupDir, _config.NewSchemaPrefix);
                }
            }
            startupDir = Path.Combine(startupDir, "Schemas");
            return startupDir;
        }

        #endregion

        #region public methods

        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            List<PropertyInfo> p1 = new List<PropertyInfo>();
            List<PropertyInfo> p2 = new List<PropertyInfo>();
            foreach (PropertyInfo x in GetType().GetProperties())
            {
                if (x.PropertyType == typeof(string))
                {
                    p1.Add(x);
                }
                else if (x.PropertyType == typeof(PersistentDirectoryName))
                {
                    p2.Add(x);
                }
            }
            // Ordinal sorting keeps the output order independent of reflection order and culture.
            p1.Sort(new Comparison<PropertyInfo>(delegate(PropertyInfo x, PropertyInfo y) { return String.Compare(x.Name, y.Name, StringComparison.Ordinal); }));
            p2.Sort(new Comparison<PropertyInfo>(delegate(PropertyInfo x, PropertyInfo y) { return String.Compare(x.Name, y.Name, StringComparison.Ordinal); }));

            // The width covers every public property name, including ones not listed, plus the
            // five fixed labels, so that all "=" signs align.
            int maxwidth = 0;
            foreach (PropertyInfo x in GetType().GetProperties())
            {
                maxwidth = Math.Max(x.Name.Length, maxwidth); 
            }
            foreach (string s in new[] {"ApplicationData", "CommonApplicationData", "Personal", "ApplicationStartupPath", "TempDirFromOs"})
            {
                maxwidth = Math.Max(s.Length, maxwidth);
            }
            
            sb.AppendFormat("{0,-" + maxwidth + "} = {1}{2}", "ApplicationStartupPath", SpecialFolders.GetApplicationStartupPath(), Environment.NewLine);
            sb.AppendFormat("{0,-" + maxwidth + "} = {1}{2}", "TempDirFromOs", SpecialFolders.GetTempDirFromOS(), Environment.NewLine);
            sb.AppendLine();
            sb.AppendFormat("{0,-" + maxwidth + "} = {1}{2}", "ApplicationData", ApplicationData, Environment.NewLine);
            sb.AppendFormat("{0,-" + maxwidth + "} = {1}{2}", "CommonApplicationData", CommonApplicationData, Environment.NewLine);
            // Reading Personal here can show the relocation message. The DB*File getters listed
            // below also query persistency.
            sb.AppendFormat("{0,-" + maxwidth + "} = {1}{2}", "Personal", Personal, Environment.NewLine);
            sb.AppendLine();
            foreach (PropertyInfo x in p1)
            {
                var v = x.GetValue(this, null) as string;
                sb.AppendFormat("{0,-" + maxwidth + "} = {1}" + Environment.NewLine, x.Name, v);
            }
            sb.AppendLine();
            foreach (PropertyInfo x in p2)
            {
                PersistentDirectoryName pd = (PersistentDirectoryName)x.GetValue(this, null);
                sb.AppendFormat("{0,-" + maxwidth + "} = " + Environment.NewLine, x.Name);

                sb.AppendFormat("{0,-" + maxwidth + "}   DefaultValue                = {1}" + Environment.NewLine, "", pd.DefaultValue);
                sb.AppendFormat("{0,-" + maxwidth + "}   UserValue                   = {1}" + Environment.NewLine, "", pd.UserValue);
                sb.AppendFormat("{0,-" + maxwidth + "}   SessionValue                = {1}" + Environment.NewLine, "", pd.SessionValue);
                sb.AppendFormat("{0,-" + maxwidth + "}   LastOpenedFolderValue       = {1}" + Environment.NewLine, "", pd.LastOpenedFolderValue);
                sb.AppendFormat("{0,-" + maxwidth + "}   PersistencyKey              = {1}" + Environment.NewLine, "", pd.PersistencyKey);
                sb.AppendFormat("{0,-" + maxwidth + "}   IsUserValueSetInPersistency = {1}" + Environment.NewLine, "", pd.IsUserValueSetInPersistency);
            }

            string caption = sb.ToString();
            return caption;
        }
        
        #endregion

        #region public properties

        public void SetDatabaseDir(string dbDir)
        {
            // This affects only the default paths computed afterwards. Paths already stored in
            // persistency are not changed.
            DatabaseDir = dbDir;
        }

        #endregion

        /// <summary>
        /// All static lookups and messages in this class go through these two fields, so assigning
        /// other implementations changes every caller.
        /// </summary>
        public static ISpecialFolders SpecialFolders = new RealSpecialFolders();
        public static IDialogs Dialogs = new RealDialogs();

        /// <summary>
        /// Identifier (dialog id) of message that is shown when a fallback directory for personal documents is used.
        /// </summary>
        public enum DialogIds
        {
            /// <summary>
            /// The message that is shown when a fallback directory for personal documents is used.
            /// </summary>
            PersonalDirUnavailable = 0,

            /// <summary>
            /// The message that is shown when a directory cannot be created.
            /// </summary>
            ErrorWhileCreatingDirectory = 1
        }

        private static bool _firstCallToLog = true;

        private static bool _personalFolderRelocationMessageShown = false;
    }

    [TestFixture]
    public sealed class FilesAndDirectoryTests
    {
    }
}
