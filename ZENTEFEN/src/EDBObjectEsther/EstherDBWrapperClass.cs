/*
 * Entry point for callers outside the database module. InitDBModule must be called once, as a
 * static call, because a static flag shared by all instances gates every database read and
 * selection. Each instance reports its last failure through error and errorOccurred instead of
 * throwing, and reports cancelled dialogs through userCancelled. Loaded and selected materials and
 * constructions are cached by database ID so they can be fetched again with GetMaterial and
 * GetConstruction. Loading a construction also caches the material of each of its layers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.PDM;

namespace EDBObjectEsther
{
    public class EstherDBWrapperClass
    {
        /// <summary>
        /// Static, so one InitDBModule call covers every instance. It is never reset to false.
        /// </summary>
        private static bool isInitialized = false;

        public string error { get; protected set; }

        /// <summary>
        /// Gets whether an error occurred in the last method call. If true, Error is set.
        /// </summary>
        public bool errorOccurred
        {
            get { return !string.IsNullOrEmpty(error); }
        }

        public bool userCancelled { get; protected set; }

        /// <summary>
        /// Returns the length of the given text, or 0 for null or empty. "abc" gives 3.
        /// </summary>
        public int Test(string test)
        {
            return String.IsNullOrEmpty(test) ? 0 : test.Length;
        }

        /// <summary>
        /// A name starting with ".\" or "./" is resolved against the program's startup folder, so
        /// "./data/x.db" becomes the startup path joined with "data/x.db". A null or empty name
        /// falls back to the application's building database file. For the password, an empty
        /// string sets none, null uses the default, and any other value is used as given. The
        /// locale defaults to "de_DE", and its first two characters give the language ID, so
        /// "en_US" gives "en". A locale must therefore have at least two characters.
        /// </summary>
        public static void InitDBModule(string dbName, string localeId, string dbPasswd)
        {
            DBModuleSettings.WithEstherData = true;

            DBModule.NoPrintingAllowed = true;
            DBModule.throwErrorForNonExistentDB = true;
            if (dbName != null && (dbName.StartsWith(@".\") || dbName.StartsWith("./")))
            {
                dbName = System.IO.Path.Combine(Application.StartupPath, dbName.Substring(2));
            }
            string dbFile = string.IsNullOrEmpty(dbName) ? application.FaD.DBBuildingFile : dbName;
            DBSettings.strDatabaseMain = dbFile;
            if (dbPasswd != "")
            {
                if (dbPasswd == null)
                    dbPasswd = DBSettings.dbpw;
                DBSettings.SetSqlitePassword(dbFile, dbPasswd);
            }

            DBSettings.localeId = string.IsNullOrEmpty(localeId) ? "de_DE" : localeId;
            DBSettings.langId = DBSettings.localeId.Substring(0, 2);

            DBSettings.EnableObjectCopy = false;
            isInitialized = true;
        }

        /// <summary>
        /// Compares versions by component, so "4.10" is newer than "4.2". If reading the version
        /// throws, its message becomes the error and the result is false. On success the error is
        /// cleared. A minRequiredVersion that cannot be parsed throws out of this method.
        /// </summary>
        public bool CheckDBVersion(string minRequiredVersion)
        {
            string dbVersion = null;
            try
            {
                dbVersion = DatabaseTools.GetDBVersion(DBSettings.strDatabaseMain).Version.ToString();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (!string.IsNullOrEmpty(dbVersion))
            {
                if (new Version(dbVersion) >= new Version(minRequiredVersion))
                {
                    error = "";
                }
                else
                {
                    error = string.Format("DBVersion was expected to be {0}, but was {1}.", minRequiredVersion, dbVersion);
                }
            }
            return string.IsNullOrEmpty(error);
        }

        public static string GetDBPath()
        {
            return DBSettings.strDatabaseMain;
        }

        /// <summary>
        /// Keyed by the material's database ID, so reading the same ID again replaces the earlier
        /// wrapper.
        /// </summary>
        private readonly Dictionary<int, EMaterialEsther> materialDict = new Dictionary<int, EMaterialEsther>();
        private readonly Dictionary<int, EConstructionEsther> constrDict = new Dictionary<int, EConstructionEsther>();

        public EMaterialEsther ReadMaterialFromDB(int dataId)
        {
            try
            {
                if (!isInitialized)
                {
                    error = "InitDBModule has to be called first";
                    return null;
                }
                EMaterial eMat = DBTools.GetMaterialFromDB(dataId, false);
                if (eMat == null)
                {
                    error = "The material with id " + dataId + " does not exist (langId = \"" + DBSettings.langId + "\").";
                    return null;
                }
                // InitDBModule always turns this setting on, so a material whose isWufi flag is
                // false is refused. The user sees a message box, and the error text is set for the
                // caller.
                if (DBModuleSettings.WithEstherData && !eMat.isWufi)
                {
                    MessageBox.Show("Der gewählte Baustoff enthält keine WUFI-Kennwerte und kann daher nicht verwendet werden.");
                    error = "The selected material does not contain WUFI data and can therefore not be used.";
                    return null;
                }

                error = "";
                EMaterialEsther eMaterial = new EMaterialEsther(eMat);
                AddMaterialToDictionary(eMaterial);
                return eMaterial;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        public int SelectedDbId { get; set; }

        /// <summary>
        /// On cancel this returns a wrapper with no material, not null, and sets userCancelled with
        /// an empty error. So callers should check userCancelled, and a null result means an
        /// exception occurred. SelectedDbId stays 0 unless a material was picked.
        /// </summary>
        public EMaterialEsther SelectMaterialFromDB()
        {
            userCancelled = false;
            SelectedDbId = 0;

            try
            {
                if (!isInitialized)
                {
                    error = "InitDBModule has to be called first";
                    return null;
                }
                EMaterial eMat = EstherDBApplication.SelectMaterialFromDB();
                userCancelled = (eMat == null);
                error = "";
                EMaterialEsther eMaterial = new EMaterialEsther(eMat);
                AddMaterialToDictionary(eMaterial);
                if (eMat != null)
                {
                    SelectedDbId = eMat.dbId;
                }
                return eMaterial;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Wrappers without a material, such as a cancelled selection, are not cached.
        /// </summary>
        private void AddMaterialToDictionary(EMaterialEsther mat)
        {
            if (mat != null && mat.eMaterial != null)
            {
                materialDict[mat.eMaterial.dbId] = mat;
            }
        }

        public EConstructionEsther ReadConstructionFromDB(int dataId)
        {
            try
            {
                if (!isInitialized)
                {
                    error = "InitDBModule has to be called first";
                    return null;
                }
                EConstruction eConstr = DBTools.GetConstructionFromDB(dataId, false);
                if (eConstr == null)
                {
                    error = "The construction with id " + dataId + " does not exist (langId = \"" + DBSettings.langId + "\").";
                    return null;
                }
                error = "";
                EConstructionEsther eConstruction = new EConstructionEsther(eConstr);
                AddConstructionToDictionary(eConstruction);
                return eConstruction;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Each layer's material is also cached so GetMaterial can find it. A material appearing in
        /// several layers keeps only its last wrapper.
        /// </summary>
        private void AddConstructionToDictionary(EConstructionEsther constr)
        {
            if (constr != null && constr.eConstruction != null)
            {
                foreach (EConstructionLayer eLayer in constr.eConstruction.layerList)
                {
                    AddMaterialToDictionary(new EMaterialEsther(eLayer.material));
                }
                constrDict[constr.eConstruction.dbId] = constr;
            }
        }

        /// <summary>
        /// Mirrors SelectMaterialFromDB: a cancel gives a wrapper around a null construction, with
        /// userCancelled set and nothing cached.
        /// </summary>
        public EConstructionEsther SelectConstructionFromDB()
        {
            userCancelled = false;
            SelectedDbId = 0;

            try
            {
                if (!isInitialized)
                {
                    error = "InitDBModule has to be called first";
                    return null;
                }
                EConstruction eConst = EstherDBApplication.SelectConstructionFromDB();
                userCancelled = (eConst == null);
                error = "";
                if (eConst != null)
                {
                    SelectedDbId = eConst.dbId;
                }
                EConstructionEsther eConstruction = new EConstructionEsther(eConst);
                AddConstructionToDictionary(eConstruction);
                return eConstruction;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Works without InitDBModule and does not add the result to the construction cache. A file
        /// holding another object type is rejected with an error that names the type.
        /// </summary>
        public EConstructionEsther ReadConstructionFromFile(string fileName)
        {
            object econstr;
            try
            {
                DeepCopyContext deepCopyContext = new DeepCopyContext();
                econstr = ESerializeContext.DeserializeWrappedEObject(fileName, deepCopyContext);
            }
            catch (Exception e)
            {
                error = "Beim Import der Konstruktion ist ein Fehler aufgetreten:\n" + e.Message;
                return null;
            }

            var eConst = econstr as EConstruction;
            if (eConst == null)
            {
                error = "Beim Import der Konstruktion ist ein Fehler aufgetreten, falscher Objekttyp:" + econstr.GetType();
                return null;
            }

            return new EConstructionEsther(eConst);
        }

        /// <summary>
        /// Writes the wrapped construction object, so a wrapper built with the parameterless
        /// constructor has nothing to write. A serialisation exception is reported through error
        /// and a false result.
        /// </summary>
        public bool WriteConstructionToFile(EConstructionEsther construction, string fileName)
        {
            try
            {
                ESerializeContext.SerializeWrappedEObject(construction.eConstruction, fileName);
            }
            catch (Exception e)
            {
                error = "Beim Export der Konstruktion ist ein Fehler aufgetreten:\n" + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removing an ID that is not cached does nothing and leaves error unchanged.
        /// </summary>
        public void RemoveMaterial(int id)
        {
            if (materialDict.ContainsKey(id))
            {
                materialDict.Remove(id);
            }
        }

        /// <summary>
        /// A miss returns an empty wrapper whose getters give defaults, not null, and sets error.
        /// Callers should check errorOccurred.
        /// </summary>
        public EMaterialEsther GetMaterial(int id)
        {
            if (materialDict.ContainsKey(id))
            {
                error = "";
                return materialDict[id];
            }
            error = "material with id " + id + " is not present";
            return new EMaterialEsther();
        }

        public void RemoveConstruction(int id)
        {
            if (constrDict.ContainsKey(id))
            {
                constrDict.Remove(id);
            }
        }

        /// <summary>
        /// Same contract as GetMaterial: a miss gives an empty construction wrapper and sets error.
        /// </summary>
        public EConstructionEsther GetConstruction(int id)
        {
            if (constrDict.ContainsKey(id))
            {
                error = "";
                return constrDict[id];
            }
            error = "construction with id " + id + " is not present";
            return new EConstructionEsther();
        }

        /// <summary>
        /// Created once when the type is first used, before any InitDBModule call reads its file
        /// settings for the default database name.
        /// </summary>
        protected static EstherDBApplication application = new EstherDBApplication();
    }
}
