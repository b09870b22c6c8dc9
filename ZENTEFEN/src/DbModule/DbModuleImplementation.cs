/*
 * Loads records from the shared database through a pick dialog and copies them into plain result
 * objects: DbMaterial, DbConstruction and DbWindow, all derived from DbObject. Callers first call
 * Initialize, which stores the database path and loads settings from a config file in the data
 * folder. Each SelectDbObject call then opens the dialog on that database and converts the chosen
 * record to the result type that matches the requested entity. Release writes the settings back
 * and resets the shared application state. The ECAD flag is switched on once in the constructor.
 */
using System;
using System.Collections.Generic;
using ZENTEFEN.Database;
using System.IO;
using static ZENTEFEN.FilesAndDirectories;
using ZENTEFEN.Persistency;
using ZENTEFEN.UI.Frontend;
using ZENTEFEN;

namespace DbModule
{
    public class DbModuleImplementation: ZENTEFENApplicationBase
    {
        /// <summary>
        /// Set only by Initialize. SelectDbObject hands it to the dialog as the database file, so
        /// Initialize must run before any selection.
        /// </summary>
        private string databasePath;
        private string dataPath;

        /// <summary>
        /// Configures the shared file-and-directory handling for this application, with directory
        /// creation enabled and the master persistency mode.
        /// </summary>
        public DbModuleImplementation()
        {
            ApplicationName = "ArgosDBApplication";
            ApplicationDisplayName = "Argos DBApplication";

            Config defaultFaDConfig = new Config();

            defaultFaDConfig.DistributorPrefix = "WELSALIN-Software";
            defaultFaDConfig.SchemaPrefix = "";
            defaultFaDConfig.NewSchemaPrefix = "";
            defaultFaDConfig.ApplicationName = ApplicationName;
            defaultFaDConfig.ApplicationNameSuffix = "";
            defaultFaDConfig.CreateDirs = true;
            defaultFaDConfig.Persistency = Persistency.Master;

            FaD = new FilesAndDirectories(defaultFaDConfig);

            DBModuleSettings.ShowECAD = true;
        }

        /// <summary>
        /// Points the persistency layer at DBModule.conf inside dataPath and loads it immediately.
        /// Release writes the same file back later.
        /// </summary>
        public void Initialize(string databasePath, string dataPath)
        {
            this.databasePath = databasePath;
            this.dataPath = dataPath;
            Persistency.configFile = Path.Combine(dataPath, "DBModule.conf");
            Persistency.ReadSettings();
        }

        /// <summary>
        /// Opens the dialog in pick mode, preselecting the entity and the record ID. It returns
        /// null when the user closes the dialog without OK or picks nothing. An unknown entity
        /// makes ConvertEntity throw before any dialog appears. An ID that is not numeric becomes
        /// 0.
        /// </summary>
        public DbObject SelectDbObject(Entities wrapperEntity, string initialDataID)
        {
            DBModule.UsePersistency = true;
            DBModule dbMod = new DBModule(pickMode: true);
            dbMod.DBFilename = databasePath;
            dbMod.initialEntity = ConvertEntity(wrapperEntity);
            dbMod.initialDataId = ConvertDbId(initialDataID);
            var dlgRes = dbMod.ShowDialog();
            // A picked object counts only together with an OK result, so an object left in the
            // dialog after a cancel is ignored.
            var edbObj = dlgRes == System.Windows.Forms.DialogResult.OK && dbMod.edbObj != null ? dbMod.edbObj : null;
            return edbObj == null ? null : ConvertToDbObject(edbObj, wrapperEntity);
        }

        /// <summary>
        /// Turns text IDs into the integer IDs the database uses. For example, "42" gives 42, while
        /// "abc", "" or null all give 0.
        /// </summary>
        private static int ConvertDbId(string dbId)
        {
            int result;
            return int.TryParse(dbId, out result) ? result : 0;
        }

        /// <summary>
        /// Casts the picked object to the class that matches the requested entity. If the object
        /// has another type, the cast gives null and the matching converter throws. The trailing
        /// null is reached only for entity values outside the three cases, and on the
        /// SelectDbObject path ConvertEntity has already thrown for those.
        /// </summary>
        private DbObject ConvertToDbObject(EDBObject edbObj, Entities wrapperEntity)
        {
            switch (wrapperEntity)
            {
                case Entities.Materials:
                    return ConvertToDbMaterial(edbObj as EMaterial);
                case Entities.Constructions:
                    return ConvertToDbConstruction(edbObj as EConstruction);
                case Entities.Windows:
                    return ConvertToDbWindow(edbObj as EWindow);
            }
            return null;
        }

        private DbWindow ConvertToDbWindow(EWindow eWindow)
        {
            if (eWindow == null)
            {
                throw new Exception("Oops: ConvertToDbWindow, null value");
            }
            DbWindow dbWindow = new DbWindow();
            FetchBaseValues(dbWindow, eWindow);
            dbWindow.description = eWindow.description;
            dbWindow.uValue = eWindow.uValue;
            return dbWindow;
        }

        /// <summary>
        /// Copies the fields shared by every result type. The integer ID becomes a string, so an ID
        /// of 17 is stored as "17".
        /// </summary>
        private void FetchBaseValues(DbObject dbObj, EDBObject edbObj)
        {
            dbObj.dbId = edbObj.dbId.ToString();
            dbObj.name = edbObj.name;
        }

        /// <summary>
        /// Copies the scalar fields and then rebuilds each layer in source order. Each layer's
        /// material is converted with ConvertToDbMaterial, so a layer without a material throws
        /// there. The colour is copied as is, with no lookup.
        /// </summary>
        private DbConstruction ConvertToDbConstruction(EConstruction eConstruction)
        {
            if (eConstruction == null)
            {
                throw new Exception("Oops: ConvertToDbConstruction, null value");
            }
            DbConstruction dbConstruction = new DbConstruction();
            FetchBaseValues(dbConstruction, eConstruction);
            dbConstruction.description = eConstruction.description;
            dbConstruction.uValue = eConstruction.uValue;
            dbConstruction.shortName = eConstruction.shortName;
            dbConstruction.Color = eConstruction.Color;
            foreach (EConstructionLayer eLayer in eConstruction.layerList)
            {
                DbConstructionLayer dbLayer = new DbConstructionLayer();
                dbLayer.layerNo = eLayer.layerNo;
                dbLayer.posInLayer = eLayer.posInLayer;
                dbLayer.isFrameLayer = eLayer.isFrameLayer;
                dbLayer.isOrthogonal = eLayer.isOrthogonal;
                dbLayer.thickness = eLayer.thickness;
                dbLayer.width = eLayer.width;
                dbLayer.material = ConvertToDbMaterial(eLayer.material);
                dbConstruction.layerList.Add(dbLayer);
            }
            return dbConstruction;
        }

        /// <summary>
        /// Counterpart of Initialize: it saves the current settings to the config file, then resets
        /// the base application state.
        /// </summary>
        public void Release()
        {
            Persistency.WriteSettings();
            ResetInstanceBase();
        }

        private DbMaterial ConvertToDbMaterial(EMaterial eMaterial)
        {
            if (eMaterial == null)
            {
                throw new Exception("Oops: ConvertToDbMaterial, null value");
            }
            DbMaterial dbMaterial = new DbMaterial();
            FetchBaseValues(dbMaterial, eMaterial);
            // Copies the values one by one into the list the DbMaterial constructor created, so
            // the result holds its own list.
            eMaterial.thicknessList.ForEach(dbl => dbMaterial.thicknessList.Add(dbl));
            dbMaterial.lambda = eMaterial.lambda;
            dbMaterial.hatchId = eMaterial.hatchId;
            dbMaterial.description = eMaterial.description;
            // The colour ID is resolved to a colour and stored in packed ARGB form, which the
            // ColorR, ColorG and ColorB getters on DbMaterial unpack.
            dbMaterial.Color = DBTools.GetColorFromId(eMaterial.colorId).ToArgb();

            return dbMaterial;
        }

        /// <summary>
        /// Maps the wrapper's entity enum onto the database module's enum of the same name. Only
        /// materials, constructions and windows are supported.
        /// </summary>
        private ZENTEFEN.Database.Entities ConvertEntity(Entities wrapperEntity)
        {
            switch (wrapperEntity)
            {
                case Entities.Materials:
                    return ZENTEFEN.Database.Entities.Materials;
                case Entities.Constructions:
                    return ZENTEFEN.Database.Entities.Constructions;
                case Entities.Windows:
                    return ZENTEFEN.Database.Entities.Windows;
                default:
                    throw new Exception(string.Format("ConvertEntity, unknown entity:{0}", wrapperEntity));
            }
        }

        /// <summary>
        /// Renders a construction picture as bytes. By default it uses 300 dpi and an area of 100
        /// mm by 100 mm. The ID string is parsed as in SelectDbObject, so text that is not numeric
        /// asks for ID 0.
        /// </summary>
        public byte[] MakePictureFromConstruction(string dataId, double dpi = 300, double width_mm = 100, double height_mm = 100)
        {
            return DBModule.MakePictureFromConstruction(ConvertDbId(dataId), dpi, width_mm, height_mm);
        }
    }

    #region DBObjects

    public class DbObject
    {
        public string dbId;
        public string name;
    }
    /// <summary>
    /// Its constructor sets name and description to empty strings and gives it its own empty
    /// thickness list, so a fresh instance has no null strings or lists.
    /// </summary>
    public class DbMaterial : DbObject
    {
        public DbMaterial()
        {
            thicknessList = new List<double>();
            name = "";
            description = "";
        }

        public List<double> thicknessList;
        public double lambda;
        public int hatchId;
        public string description;

        int color = 0;
        public int Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Reads bits 16 to 23 of the packed colour. For 0xFF336699 this gives 0x33; ColorG and
        /// ColorB give 0x66 and 0x99.
        /// </summary>
        public byte ColorR
        {
            get
            {
                return (byte)((color >> 16) & 0xff);
            }
        }

        public byte ColorG
        {
            get
            {
                return (byte)((color >> 8) & 0xff);
            }
        }

        public byte ColorB
        {
            get
            {
                return (byte)(color & 0xff);
            }
        }
    }

    /// <summary>
    /// The name and ID fields are not initialised here, so they stay null until FetchBaseValues
    /// fills them.
    /// </summary>
    public class DbConstruction : DbObject
    {
        public DbConstruction()
        {
            layerList = new List<DbConstructionLayer>();
        }

        public double uValue;
        public string shortName;
        public string description = "";
        public List<DbConstructionLayer> layerList;
        int color = 0;
        public int Color
        {
            get { return color; }
            set { color = value; }
        }
        /// <summary>
        /// Uses the same unpacking as DbMaterial: red is bits 16 to 23, green bits 8 to 15 and blue
        /// bits 0 to 7 of Color.
        /// </summary>
        public byte ColorR
        {
            get
            {
                return (byte)((color >> 16) & 0xff);
            }
        }

        public byte ColorG
        {
            get
            {
                return (byte)((color >> 8) & 0xff);
            }
        }

        public byte ColorB
        {
            get
            {
                return (byte)(color & 0xff);
            }
        }
    }

    #endregion
}
