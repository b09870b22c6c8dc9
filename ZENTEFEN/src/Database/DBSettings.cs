/*
 * Keeps process-wide database configuration in static state: database file paths, program and
 * locale identity, admin mode, per-file SQLite passwords, and feature gates based on the schema
 * version. DBVersion reads the version from strDatabase on first use and caches it, so strDatabase
 * must be set before any Can... gate is read, and ResetDBVersion must be called after the path
 * changes. langId is worked out from localeId once and then cached. GetEntity builds one Entity
 * per supported Entities value and keeps it for later calls. GetSqlCipherVersion opens
 * strDatabaseMain through the default DBAdapter to query the cipher version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Drawing;
using ZENTEFEN.Database.Tools;
using System.IO.IsolatedStorage;
using System.Data.Common;

namespace ZENTEFEN.Database
{
    public static class DBSettings
    {
        /// <summary>
        /// Program ist sed to identify the authorized user. 
        /// Each project that is connected to this database, gets a unigue ID 
        /// </summary>
        public enum ProgramIdEnum
        {
            /// <summary>Producer DB RALLETEC</summary>
            RALLETEC_DB = 1, 
            /// <summary>Producer DB Obvivel</summary>
            Obvivel = 2,
            /// <summary>Producer DB WELSALIN </summary>
            WELSALIN_DB = 3, 
            /// <summary>Producer DB Quaterex</summary>
            QUATEREX_DB = 4,
			/// <summary>Producer DB Cyvovio</summary>
			Cyvovio = 5,
		}

        /// <summary>
        /// Class used to hold information about languages
        /// </summary>
        public class LanguageInfo
        {
            private readonly string id;
            private readonly string name;
            /// <summary>
            /// Generates the class
            /// </summary>
            /// <param name="id">The ID of the language</param>
            /// <param name="name">Naming of the language</param>
            public LanguageInfo(string id, string name)
            {
                this.id = id;
                this.name = name;
            }
            /// <summary>
            /// The ID of the language
            /// </summary>
            public string Id
            {
                get { return id; }
            }
            /// <summary>
            /// The name of the language (e.g. "English" or "German")
            /// </summary>
            public string Name
            {
                get { return name; }
            }
        }
        /// <summary>
        /// StrhaDatabase, which contains the material catalogue textbooks and replicates
        /// </summary>
        public static string strDatabase;
        /// <summary>
        /// StrhaDatabase, which contains the main catalogue textbooks and replicates
        /// </summary>
        public static string strDatabaseMain;
        public static string strDatabaseEPass;
        /// <summary>
        /// StrhaDatabase, which contains the catalogue textbooks and replicates of KFW
        /// </summary>
        public static string strDatabaseKF;
        public static string strDatabaseGeo;

        /// <summary>
        /// Verzeichnis der Datenbankdateien relativ zu den Suchorten des DBModuls (aktuelles Verzeichnis,
        /// FaD.DatabaseDir, Programmverzeichnis); leer: die Dateien liegen direkt dort.
        /// </summary>
        public static string PathToDBDirectory = "";

        // Wird in DBObjectListDataRow benutzt zum gehen in einen tiefer liegenden Ordner
        private static string applicationsName;

        /// <summary>
        /// -1 means no id is assigned yet. The ApplicationsName setter puts it back to -1 whenever
        /// the name changes, so ProgramId has to be set again after any new name is assigned.
        /// </summary>
        private static int programId = -1;

        /// <summary>
        /// Used by localeId whenever _localeId is null or empty.
        /// </summary>
        public static string defaultLocaleId = "de_DE";
        private static string _localeId;
        private static string _langId;
        private static bool adminMode = false;
        /// <summary>
        /// Only matters while adminMode is true; the two Set...AdminMode methods always set both
        /// fields together.
        /// </summary>
        private static bool adminModeIsRestricted;
        public static List<LanguageInfo> adminLang = new List<LanguageInfo>();

        public static bool dbMainCanBeAccessed = true;
        public static bool dbEPassCanBeAccessed = true;
        public static bool dbKFCanBeAccessed = true;
        public static bool dbGeoCanBeAccessed = true;

        public const int minUserDataId = 1000000000;
        public const int minUserDataIdForTemporaryEntries = 2000000000;
        public const int offsetUserCatalogs = 1000000000;

        public const string EntityMaterials = "Materials";
        public const string EntityConstructions = "Constructions";
        public const string EntityClimates = "Helena_Climates";
        public const string EntityWindows = "Helena_Windows";
        public const string EntityEnergySources = "Helena_EnergySources";
        public const string EntityInstallationComponents = "Installation_Components";
        public const string EntityGlazings = "Helena_Glazings";

        /// <summary>
        /// One Font instance shared by every caller that reads this field.
        /// </summary>
        public static Font headlineFont = new Font("Microsoft Sans Serif", 12, FontStyle.Bold | FontStyle.Underline);

        public static string dateFormat = "dd. MM. yyyy";

        public static string ApplicationsName
        {
            get { return applicationsName; }
            set 
            {
                // Assigning the same name again leaves programId untouched. Only a real change
                // clears it.
                if (applicationsName != value)
                {
                    applicationsName = value;
                    programId = -1;
                }
            }
        }

        public static int ProgramId
        {
            get
            {
                return programId;
            }
            set
            {
                programId = value;
            }
        }

        public static string localeId
        {
            // Example: with _localeId unset or "", the getter returns "de_DE"; after setting
            // "en_GB" it returns "en_GB".
            get { return LocaleIdIsDefined ? _localeId : defaultLocaleId; }
            set
            {
                _localeId = value;
            }
        }

        public static bool LocaleIdIsDefined => !string.IsNullOrEmpty(_localeId);

        public static string langId
        {
            get
            {
                // The language id is cached on first read, e.g. "en_GB" gives "en". Changing
                // localeId later does not update a cached value. Setting langId to null or ""
                // makes the next read derive it again.
                if (string.IsNullOrEmpty(_langId))
                    _langId = GetLangId(localeId);
                return _langId;
            }
            set
            {
                _langId = value;
            }
        }

        public static void SetFullAdminMode()
        {
            adminMode = true;
            adminModeIsRestricted = false;
        }
        public static void SetRestrictedAdminMode()
        {
            adminMode = true;
            adminModeIsRestricted = true;
        }
        public static bool AdminMode => adminMode;
        /// <summary>
        /// RestrictedAdminMode and FullAdminMode can never both be true, and both are false until
        /// one of the Set methods has run.
        /// </summary>
        public static bool RestrictedAdminMode => AdminMode && adminModeIsRestricted;
        public static bool FullAdminMode => AdminMode && !adminModeIsRestricted;

        /// <summary>
        /// Minimum schema version checked by CanLca.
        /// </summary>
        internal static Version versionLca = new Version(1, 0, 0, 65);

        private static Version dbVersion = null;
        /// <summary>
        /// Reads the version from the file at strDatabase only on the first access and then reuses
        /// it until ResetDBVersion clears the cache.
        /// </summary>
        public static Version DBVersion => dbVersion ?? (dbVersion = DatabaseTools.GetDBVersion(strDatabase).version);
        internal static void ResetDBVersion()
        {
            dbVersion = null;
        }

        public static bool CanMaterialCategory => DBVersion >= new Version(1, 0, 0, 47);
        public static bool CanGlazings => DBVersion >= new Version(1, 0, 0, 52);
        public static bool CanEstherData => DBVersion >= new Version(1, 0, 0, 44);
        public static bool CanUValueAdditionForConstructions => DBVersion >= new Version(1, 0, 0, 55);
        public static bool CanExternalId => DBVersion >= new Version(1, 0, 0, 56);
        public static bool CanLambda10 => DBVersion >= new Version(1, 0, 0, 60);
        public static bool CanLca => DBVersion >= versionLca;

        /// <summary>
        /// Wird als Suffix bei bei Verwendung von LCA-Daten verwendet.
        /// </summary>
        public static string LcaCatalog
        {
            get
            {
                // Falls back to "RW2023" only when no value was set or null was assigned. An
                // assigned empty string is returned as is.
                return lcaCatalog ?? "RW2023";
            }
            set
            {
                lcaCatalog = value;
            }
        }

        private static string lcaCatalog;

        /// <summary>
        /// A single threshold shared by CanConstructionColor, CanShortName and CanECAD, so all
        /// three switch on at the same schema version.
        /// </summary>
        private static readonly Version dbVersion_ConstructionColor = new Version(1, 0, 0, 68);
        public static bool CanConstructionColor => DBVersion >= dbVersion_ConstructionColor;

        public static bool CanShortName => DBVersion >= dbVersion_ConstructionColor;

        public static bool CanECAD => DBVersion >= dbVersion_ConstructionColor;


        public static string AdminToolVersion = "";

        public static string helpFile;

        /// <summary>
        /// Defaults to true until a caller turns it off.
        /// </summary>
        public static bool UseSqliteEncryption { get; set; } = true;

        /// <summary>
        /// Keys are file names compared with the default ordinal, case-sensitive string comparer,
        /// so the same file spelled differently gets a separate entry.
        /// </summary>
        private static readonly Dictionary<string, string> dictPasswords = new Dictionary<string, string>();

        public static string GetSqlitePassword(string filename = null)
        {
            // Returns "" for a null or empty file name and for any file without a stored password.
            return (!string.IsNullOrEmpty(filename) && dictPasswords.ContainsKey(filename)) ? dictPasswords[filename] : "";
        }

        /// <summary>
        /// Get the version of SQLCipher. 
        /// Returns null if SQLCipher is not present.
        /// Returns a string like "4.4.6 community" in case of success.
        /// Returns an empty string if the version could not be read.
        /// </summary>
        /// <returns>Version string (will be null if not present)</returns>
        public static object GetSqlCipherVersion()
        {
            try
            {
                // Any failure while building, opening or querying the connection is swallowed by
                // the catch below, and the method then returns null.
                DBAdapter adapter = DBAdapter.GetDefaultAdapter();
                using (var cnn = adapter.NewDbConnection(adapter.MakeConnectionString(DBSettings.strDatabaseMain)))
                {
                    adapter.OpenDbConnection(cnn, DBSettings.strDatabaseMain);
                    using (var cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "PRAGMA cipher_version;";
                        var x = cmd.ExecuteScalar();
                        return x;  // should not be null if SQLCipher is present
                    }
                }
            }
            catch (Exception)
            { }
            return null;
        }

        public static void SetSqlitePassword(string filename, string password)
        {
            // A null or empty file name is ignored. A null or empty password removes the stored
            // entry instead of storing "".
            if (!string.IsNullOrEmpty(filename))
            {
                if (string.IsNullOrEmpty(password))
                {
                    dictPasswords.Remove(filename);
                }
                else
                {
                    dictPasswords[filename] = password;
                }
            }
        }

        private const string charsForDBPw = "<DB_PASSWORD_ALPHABET>";

		internal static string dbpw
        {   

			// Builds the string from fixed constants only, so every call returns the same value.
			// Nothing is stored between calls.
			get
			{
				double log = Math.Log(Math.PI);
				int lengthOfPw = (int)(log * 10000000);

				lengthOfPw = (int)(((double)lengthOfPw/10d - (double)(lengthOfPw / 10))*10d);

				double ee = 0.57721566490153;

				StringBuilder sb = new StringBuilder();

				// Math.Min(Math.Max(x, 8), 8) is 8 for any x, so the loop appends eight
				// characters.
				for (int i = 0; i < Math.Min(Math.Max(lengthOfPw, 8), 8); i++)
				{
					// Each iteration replaces ee with the log of its absolute value, so every
					// character depends on all earlier steps.
					ee = Math.Log(Math.Abs(ee));
					int idx = -1;
					while (idx < 0 || idx >= charsForDBPw.Length)
					{
                        // The difference between rounding to ten and to seven decimals lies within
                        // about ±5e-8. Scaled by 1e10 and shifted by 500, it gives roughly 0 to
                        // 1000.
                        idx = (int)(((Math.Round(Math.Abs(ee), 10) - Math.Round(Math.Abs(ee), 7)) * 10000000000) + 500);
                        // Maps that per-mille value onto the alphabet length, rounding half away
                        // from zero. The while condition keeps only indexes inside charsForDBPw.
                        idx = (int)Math.Round((double)charsForDBPw.Length * idx / 1000d, 0, MidpointRounding.AwayFromZero);
                    }

					sb.Append(charsForDBPw[idx]);
				}

                return sb.ToString();
            }
		}


		/// <summary>
		/// A caching dictionary to to enable singleton instances for the entities relevant for the replication
		/// </summary>
		private static readonly Dictionary<Entities, Entity> entDict = new Dictionary<Entities, Entity>();

        /// <summary>
        /// Creates (or returns an already created) Entity if one of the supported types is specified. 
        /// If entity = Entities.None null is returned.
        /// </summary>
        /// <param name="entity">The entity</param>
        /// <returns>An Entity or null</returns>
        public static Entity GetEntity(Entities entity)
        {
            // Entities.None and unlisted values are never cached and return null on every call.
            // Each supported value is built only once and then served from entDict.
            if (!entDict.ContainsKey(entity))
            {
                Entity e;
                switch (entity)
                {
                    case Entities.Materials:
                        // The second constructor argument is different for each entity. The
                        // AddLanguage calls register a display name and description for "de", "en"
                        // and "fr".
                        e = new Entity(Entities.Materials, 1, EntityMaterials);
                        e.AddLanguage("de", "Baustoffe", "beinhaltet alle Baustoffe");
                        e.AddLanguage("en", EntityMaterials, "contains all Materials");
                        e.AddLanguage("fr", "Matériaux", "contenir tous matériaux");
                        break;
                    case Entities.Constructions:
                        e = new Entity(Entities.Constructions, 2, EntityConstructions);
                        e.AddLanguage("de", "Konstruktionen", "beinhaltet alle Konstruktionen");
                        e.AddLanguage("en", EntityConstructions, "contains all Constructions");
                        e.AddLanguage("fr", EntityConstructions, "contenir tous constructions");
                        break;
                    case Entities.Climates:
                        e = new Entity(Entities.Climates, 3, EntityClimates);
                        e.AddLanguage("de", "Klima", "beinhaltet alle Klimazonen");
                        e.AddLanguage("en", "Climate", "contains all climate zones");
                        e.AddLanguage("fr", "Climat", "contenir tous climat");
                        break;
                    case Entities.Windows:
                        e = new Entity(Entities.Windows, 4, EntityWindows);
                        e.AddLanguage("de", "Fenster", "beinhaltet alle Fenster");
                        e.AddLanguage("en", "Windows", "contains all windows");
                        e.AddLanguage("fr", "Fenêtres", "contenir tous fenêtres");
                        break;
                    case Entities.EnergySources:
                        e = new Entity(Entities.EnergySources, 7, EntityEnergySources);
                        e.AddLanguage("de", "Energieträger", "beinhaltet alle Energieträger");
                        e.AddLanguage("en", "Energy Sources", "contains all energy sources");
                        e.AddLanguage("fr", "Énergies", "contenir tous énergies");
                        break;
                    case Entities.InstallationComponents:
                        e = new Entity(Entities.InstallationComponents, 8, EntityInstallationComponents);
                        e.AddLanguage("de", "Anlagenkomponenten", "beinhaltet alle Anlagenkomponenten");
                        e.AddLanguage("en", "Installation Components", "contains all installation components");
                        e.AddLanguage("fr", "Installation Components", "contains all installation components");
                        break;
                    case Entities.Glazings:
                        e = new Entity(Entities.Glazings, 9, EntityGlazings);
                        e.AddLanguage("de", "Verglasungen", "beinhaltet alle Verglasungen");
                        e.AddLanguage("en", "Glazings", "contains all installation glazings");
                        e.AddLanguage("fr", "Glazings", "contains all installation glazings");
                        break;
                    case Entities.None:
                    default:
                        return null;
                }
                // Set before the entity is cached, so every cached entity starts with
                // RootCatalogsNo = 1.
                e.RootCatalogsNo = 1;
                entDict.Add(entity, e);
            }
            return entDict[entity];
        }

        private static string GetLangId(string localeId)
        {
            // Expects the "ll_CC" form, e.g. "de_DE" gives "de". Any other length throws
            // FormatException, and that exception reaches callers of the langId getter.
            if (localeId.Length != 5)
                throw new FormatException(string.Format("localeId is expected to have 5 characters, localeId = {0}", localeId));
            return localeId.Substring(0, 2);
        }

        /// <summary>
        /// Depends on the adapter type chosen at the time of the call. Switching DBAdapterType
        /// changes the result right away.
        /// </summary>
        public static bool KeepDbConnectionAlive => DBAdapterType == DBAdapterType.SQLITE;

        /// <summary>
        /// SQLite unless a caller sets another adapter type.
        /// </summary>
        private static DBAdapterType dbAdapterType = DBAdapterType.SQLITE;
        public static DBAdapterType DBAdapterType
        {
            get { return dbAdapterType; }
            set { dbAdapterType = value; }
        }
        /// <summary>
        /// true: Objekte dürfen kopiert werden
        /// false: Objekte dürfen nicht kopiert werden
        /// </summary>
        public static bool enableObjectCopy = true;

        /// <summary>
        /// Reads and writes the public enableObjectCopy field, so setting either one changes both.
        /// </summary>
        public static bool EnableObjectCopy
		{
			get{ return enableObjectCopy;}
			set{ enableObjectCopy = value;}
		}
    }
}
