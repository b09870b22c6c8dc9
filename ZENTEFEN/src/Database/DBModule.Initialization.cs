/*
 * Sets up a WinForms database browser form and the shared lookup data it needs. On load, the form
 * copies database file paths from the application instance into DBSettings. It also checks for
 * pending "_new" database files and, if one exists, runs a database update before the form opens.
 * Initialize then loads languages, localized captions and data, rebuilds the left panel into a tab
 * control and applies admin-only visibility, and the load handler restores the persisted window
 * and splitter layout for the current entity. Static lookup tables and a per-craft component list
 * are filled from the main database the first time they are read, then served from cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Persistency;
using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;
using Newtonsoft.Json;
using JsonFormatting = Newtonsoft.Json.Formatting;

#pragma warning disable 219
namespace ZENTEFEN.Database
{
    public partial class DBModule : Form
    {
        /// <summary>
        /// Maps the detailed initialInstType onto a coarse category: every boiler, condensing
        /// boiler, heat pump, biomass and solar type is a HeatGenerator, the four storage types are
        /// Storage, the five airing types are Airing, and ThermostaticValve is HeatingSystem. Any
        /// value without a case here throws ArgumentOutOfRangeException, so a new
        /// EInstallationComponentTypes member needs its own case.
        /// </summary>
        public InstComponentType initialInstTypeId
        {
            get
            {
                switch (initialInstType)
                {
                    case EInstallationComponentTypes.None:  return InstComponentType.None;
                    case EInstallationComponentTypes.Boiler_4701_H:
                    case EInstallationComponentTypes.Boiler_4701_DHW:
                    case EInstallationComponentTypes.Boiler_4701_H_DHW:
                    case EInstallationComponentTypes.CondensingBoiler_4701_H:
                    case EInstallationComponentTypes.CondensingBoiler_4701_DHW:
                    case EInstallationComponentTypes.CondensingBoiler_4701_H_DHW:
                    case EInstallationComponentTypes.Heatpump_4701_AirWater:
                    case EInstallationComponentTypes.Heatpump_4701_WaterWater:
                    case EInstallationComponentTypes.Heatpump_4701_SoilWater:
                    case EInstallationComponentTypes.Heatpump_4701_ExhaustAirWater:
                    case EInstallationComponentTypes.Biomass_4701:
                    case EInstallationComponentTypes.Solar_4701_DHW:
                        return InstComponentType.HeatGenerator;
                    case EInstallationComponentTypes.Storage_4701:
                    case EInstallationComponentTypes.Storage_4701_Indirect:
                    case EInstallationComponentTypes.Storage_4701_Bivalent:
                    case EInstallationComponentTypes.Storage_4701_Heating:
                        return InstComponentType.Storage;
                    case EInstallationComponentTypes.Airing_4701_AbluftZuluftMitWRG:
                    case EInstallationComponentTypes.Airing_4701_AbluftZuluftOhneWRG:
                    case EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT:
                    case EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT:
                    case EInstallationComponentTypes.Airing_4701_Heizregister:
                        return InstComponentType.Airing;
                    case EInstallationComponentTypes.ThermostaticValve:
                        return InstComponentType.HeatingSystem;
                        default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// When eFormContainer is null, the form is not stored anywhere and the call has no effect.
        /// </summary>
        internal static void AddEForm(EForm eForm)
        {
            if (eFormContainer != null)
                eFormContainer.Add(eForm);
        }

        /// <summary>
        /// Also set by the pick-mode constructor so the form can open on a given entity.
        /// </summary>
        public Entities initialEntity {
            get { return _initialEntity;}
            set { _initialEntity = value;}
        }

        /// <summary>
        /// Builds one list per cmbGewerk.SelectedIndex and keeps it in dictOfComponentLists. Each
        /// list starts with a localized "all" entry with id 0. Index 0 gets only that entry; a
        /// higher index adds the components of the selected craft in the current language, sorted
        /// by name. For example, if a craft has components B and A, its list is [0 all, A, B].
        /// </summary>
        private List<Component> listComponents
        {
            get
            {
                // The dictionary is created on demand because InitializeLanguage sets it to null
                // to force every list to be rebuilt.
                if (dictOfComponentLists == null)
                    dictOfComponentLists = new Dictionary<int, List<Component>>();

                if (!dictOfComponentLists.ContainsKey(cmbGewerk.SelectedIndex))
                {
                    var liste = new List<Component> {new Component(0, ELoc.Get("DBModule.Components.All", "Alle"))};
                    // The list is stored before the query runs, so if the query below returns
                    // null, the next call for this index returns the one-entry list instead of
                    // querying again.
                    dictOfComponentLists[cmbGewerk.SelectedIndex] = liste;

                    if (cmbGewerk.SelectedIndex > 0)
                    {
                        // The craft id comes from SelectedValue, while the cache key is
                        // SelectedIndex, so both must refer to the same combo box entry.
                        var dt =
                        DatabaseTools.GetDataTable(
                            DBSettings.strDatabaseMain,
                            @"SELECT C.ComponentsId, CL.Name FROM Components C, Components_Lang CL WHERE CL.LangId = " +
                            DatabaseTools.ConvertToDBString(DBSettings.langId) + " AND C.CraftsId = " +
                            DatabaseTools.ConvertToDBString(Convert.ToInt32(cmbGewerk.SelectedValue)) +
                            " AND CL.ComponentsId = C.ComponentsId AND CL.CraftsId = C.CraftsId ORDER BY CL.Name", true);

                        if (dt != null)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                liste.Add(new Component(Convert.ToInt32(dt.Rows[i]["ComponentsId"]), dt.Rows[i]["Name"].ToString()));
                            }
                        }
                        else
                        {
                            // A failed query returns null to the caller for this call only.
                            return null;
                        }
                    }
                }  
                return dictOfComponentLists[cmbGewerk.SelectedIndex];
            }
        }

        /// <summary>
        /// Caches each selection list by listId for the whole process. The first request for an id
        /// joins the list elements with their language rows for DBSettings.langId, ordered by
        /// [Order] and then ElementId. A null result from GetDataTable is stored as well, so that
        /// id is not queried again.
        /// </summary>
        public static DataTable GetSelectionList(int listId)
        {
            if (!_selectionLists.ContainsKey(listId))
                _selectionLists[listId] =
                    DatabaseTools.GetDataTable(DBSettings.strDatabaseMain,
                                               @"SELECT * FROM (IntHelena_SelectionsListElements L INNER JOIN " +
                                               @"IntHelena_SelectionsListElements_Lang LL ON L.ListId = LL.ListId) WHERE " +
                                               @"L.ListId = " + DatabaseTools.ConvertToDBString(listId) + @" AND LangId = " +
                                               DatabaseTools.ConvertToDBString(DBSettings.langId) + @" ORDER BY [Order], ElementId", true);

            return _selectionLists[listId];
        }

        /// <summary>
        /// Loads the color table once, on first read. If strDatabaseMain is empty, the building
        /// database file of the application instance is used instead.
        /// </summary>
        internal static DataTable colorTable
        {
            get
            {
                if (_colorTable == null)
                {
                    string DBFile = DBSettings.strDatabaseMain;

                    if (string.IsNullOrEmpty(DBFile))
                        DBFile = ZENTEFENApplicationBase.InstanceBase.FaD.DBBuildingFile;

                        _colorTable = DatabaseTools.GetDataTable(DBFile,
                                                         @"SELECT ColorId, Red, Green, Blue FROM Colors", true);


                    // If the query fails, an empty table with the same four column names is used,
                    // so lookups find no rows instead of failing on a null table.
                    if (_colorTable == null)
                    {
                        _colorTable = new DataTable();

                        _colorTable.Columns.Add("ColorId");
                        _colorTable.Columns.Add("Red");
                        _colorTable.Columns.Add("Green");
                        _colorTable.Columns.Add("Blue");
                    }
                    // ColorId becomes the primary key so callers can look colors up with
                    // Rows.Find. Setting the key throws if the loaded rows contain duplicate
                    // ColorId values.
                    _colorTable.PrimaryKey = new[] { _colorTable.Columns["ColorId"] };
                }
                return _colorTable;
            }
        }

        /// <summary>
        /// Loads the table on the first read through ReadApplicationsTable and returns the cached
        /// instance afterwards.
        /// </summary>
        internal static DataTable ApplicationsTable
        {
            get
            {
                if (applicationsTable == null)
                {
                    ReadApplicationsTable();
                }
                return applicationsTable;
            }
        }

        /// <summary>
        /// Reads the three application columns from the main database. If the query fails, it uses
        /// an empty table with the same column names, then sets ApplicationsId as the key for
        /// Rows.Find lookups.
        /// </summary>
        private static void ReadApplicationsTable()
        {
            applicationsTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain,
                                                 @"SELECT ApplicationsId, Applications, SubsonicNoiseInsulation FROM Applications", true);


            if (applicationsTable == null)
            {
                applicationsTable = new DataTable();
                applicationsTable.Columns.AddRange(new[] {
                    new System.Data.DataColumn("ApplicationsId"),
                    new System.Data.DataColumn("Applications"),
                    new System.Data.DataColumn("SubsonicNoiseInsulation"),
                });
            }
            applicationsTable.PrimaryKey = new[] { applicationsTable.Columns["ApplicationsId"] }; 
        }

        /// <summary>
        /// Marks preloading as finished so Initialize does not run PreLoadInitialization a second
        /// time.
        /// </summary>
        private void bgwPreload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            initialized = true;
        }

        //Initialisierung für Zurgriff wenn bereits DB-Daten bearbeitet werdn (Pickmode).
       public DBModule(ZENTEFEN.Database.Entities initialEntity, bool pickMode) : this()
        {
            // These run after the parameterless constructor chained with this(), so they override
            // any values set there.
            this.initialEntity = initialEntity;
            this.pickMode = pickMode;
        }

        /// <summary>
        /// Runs only when an application instance exists. It sets the config file to
        /// ApplicationName plus ".config" in the private hidden directory, but only if no path is
        /// set yet, so a path passed to the overload below is kept. It always overwrites all four
        /// database paths in DBSettings with the instance's file paths.
        /// </summary>
        internal static void SetPersistencyConfigFile()
        {
            if (ZENTEFENApplicationBase.InstanceValid)
            {
                if (string.IsNullOrEmpty(Persistency.Persistency.configFile))
                {
                    Persistency.Persistency.configFile = Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.PrivateHiddenDir, ZENTEFENApplicationBase.InstanceBase.ApplicationName + ".config");
                }
                 
                DBSettings.strDatabaseMain = ZENTEFENApplicationBase.InstanceBase.FaD.DBBuildingFile;
                DBSettings.strDatabaseEPass = ZENTEFENApplicationBase.InstanceBase.FaD.DBEpassFile;
                DBSettings.strDatabaseKF = ZENTEFENApplicationBase.InstanceBase.FaD.DBKlimafaktorenFile;
                DBSettings.strDatabaseGeo = ZENTEFENApplicationBase.InstanceBase.FaD.DBGeoFile;
            }
        }

        /// <summary>
        /// A null or empty fileName turns persistency off and leaves configFile as it was. The flag
        /// decides whether the load handler reads the persisted settings itself.
        /// </summary>
        public static void SetPersistencyConfigFile(string fileName, bool doPersistencyIOWithinDBModule = false)
        {
            UsePersistency = !String.IsNullOrEmpty(fileName);
            if (UsePersistency)
                Persistency.Persistency.configFile = fileName;
            DBModule.doPersistencyIOWithinDBModule = doPersistencyIOWithinDBModule;
        }

        /// <summary>
        /// Load order: hook the first Idle event, set persistency paths and optionally read
        /// settings, work out the update files, then apply legacy settings, run Initialize, and
        /// restore the layout last, once the controls it sizes exist.
        /// </summary>
        private void frmDBModule_Load(object sender, EventArgs e)
        {
            Application.Idle += Application_Idle;
            formLoading = true;

            // The adapter type picks the extension of the pending update files, for example
            // DB_main_new.sqlite for SQLITE and DB_main_new.mdb otherwise.
            string ext = DBSettings.DBAdapterType == DBAdapterType.SQLITE ? ".sqlite" : ".mdb";

            if (UsePersistency)
            {
                SetPersistencyConfigFile();
                if (doPersistencyIOWithinDBModule)
                    Persistency.Persistency.ReadSettings();
            }

            if (ZENTEFENApplicationBase.InstanceValid)
            {
                // Each update argument pairs the current database file with its "_new" file in
                // DatabaseDir. GetFileNameWithoutExtension("DB_main.mdb") gives DB_main, so the
                // extension is always taken from ext.
                updateArgsMain = new DBUpdateArgs(DatabaseType.Main, ZENTEFENApplicationBase.InstanceBase.FaD.DBBuildingFile, Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, Path.GetFileNameWithoutExtension("DB_main.mdb") + "_new" + ext), DBSettings.minUserDataId, DBSettings.offsetUserCatalogs);
                updateArgsEPass = new DBUpdateArgs(DatabaseType.Epass, ZENTEFENApplicationBase.InstanceBase.FaD.DBEpassFile, Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, "DB_epass_new" + ext), DBSettings.minUserDataId, DBSettings.offsetUserCatalogs);
                updateArgsKF = new DBUpdateArgs(DatabaseType.KF, ZENTEFENApplicationBase.InstanceBase.FaD.DBKlimafaktorenFile, Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, (Path.GetFileNameWithoutExtension("DB_kf.mdb") + "_new" + ext)), DBSettings.minUserDataId, DBSettings.offsetUserCatalogs);
                updateArgsGeo = new DBUpdateArgs(DatabaseType.geo, ZENTEFENApplicationBase.InstanceBase.FaD.DBGeoFile, Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, (Path.GetFileNameWithoutExtension("DB_geo.mdb") + "_new" + ext)), DBSettings.minUserDataId, DBSettings.offsetUserCatalogs);

                //Falls File vorhanden ist Update durchführen
                if (File.Exists(updateArgsMain.filenameNewDB) || File.Exists(updateArgsEPass.filenameNewDB) || File.Exists(updateArgsKF.filenameNewDB) || File.Exists(updateArgsGeo.filenameNewDB))
                    updateDB = true;
            }
            InitializeLegacySettings();
            Initialize();
            RestoreWindowState();
        }

        /// <summary>
        /// Finds the first layer whose material has lambda at or below zero and is not an air
        /// layer. If there is one, the method shows a message naming the construction and that
        /// material, then returns false. An air layer with lambda 0 is skipped, so a construction
        /// whose only such layer is air returns true.
        /// </summary>
        public static bool CheckConstructionForValidLambdas(EConstruction eConstr)
        {
            EConstructionLayer eConstrLayer = eConstr.layerList.Find(l => l.Material.lambda <= 0 && !l.Material.isAirLayer);
            if (eConstrLayer != null)
            {
                MessageBox.Show("Die aus der Datenbank gewählte Konstruktion:\n   " + eConstr.name + "\n\nenthält mindestens ein Material ohne Bemessungsswert für Lambda:\n   " +
                                eConstrLayer.Material.name + ".\n\nDie Konstruktion kann daher nicht für die Berechnung verwendet verwendet werden.",
                                "Ungültige Konstruktion");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Guarded by LegacySettingsInitialized, so the marker-file check runs only once and later
        /// calls change nothing.
        /// </summary>
        private void InitializeLegacySettings()
        {
            if (!LegacySettingsInitialized)
            {
                LegacySettingsInitialized = true;

                // The marker file is looked up next to the executable, not in the working
                // directory.
                if (File.Exists(Path.Combine(Application.StartupPath, @"DBModule_SCmode.txt")))
                {
                    DBSettings.ProgramId = -1;
                    DBSettings.ApplicationsName = "WELSALIN-DB";
                }

            }
        }

        /// <summary>
        /// RestoreWindowState and SaveWindowState read the backing field usePersistency directly,
        /// so setting this property affects both.
        /// </summary>
        public static bool UsePersistency {
            get { return usePersistency; }
            set { usePersistency = value; }
        }

        /// <summary>
        /// Restores the layout only when persistency is on and the entity differs from the last one
        /// restored, so a repeated call for the same entity does not overwrite the user's current
        /// sizes.
        /// </summary>
        private void RestoreWindowState()
        {
            if(usePersistency && !(lastEntityForRestoreWindowState == currentEntity))
            {
                // Fixing Panel1 while RestoreForm resizes the form keeps the left and upper panels
                // from being rescaled before the stored distances are applied. The panels are set
                // back to None afterwards so later resizing works normally.
                if (restoreSplitter)
                {
                    splitContainerLR.FixedPanel = FixedPanel.Panel1;
                    splitContainerOU.FixedPanel = FixedPanel.Panel1;
                }
                Persistency.Persistency.RestoreForm(this, FormNamePersistency);
                if (restoreSplitter)
                {
                    // Stored distances are applied only if their keys exist, so on the first run
                    // the layout stays as designed.
                    if (Persistency.Persistency.Contains(FormNamePersistency + ".splitter_left.SplitterDistance"))
                        splitContainerLR.SplitterDistance = Persistency.Persistency.GetInt(FormNamePersistency + ".splitter_left.SplitterDistance");
                    if (Persistency.Persistency.Contains(FormNamePersistency + ".splitter_details.SplitterDistance"))
                        splitContainerOU.SplitterDistance = Persistency.Persistency.GetInt(FormNamePersistency + ".splitter_details.SplitterDistance");

                    splitContainerLR.FixedPanel = FixedPanel.None;
                    splitContainerOU.FixedPanel = FixedPanel.None;
                }
                lastEntityForRestoreWindowState = currentEntity;                
            }

        }

        /// <summary>
        /// Writes the same keys that RestoreWindowState reads. The keys depend on currentEntity, so
        /// each entity keeps its own layout.
        /// </summary>
        private void SaveWindowState()
        {
            if (usePersistency)
            {
                Persistency.Persistency.SaveForm(this, FormNamePersistency);
                Persistency.Persistency.SetValue(FormNamePersistency + ".splitter_left.SplitterDistance", splitContainerLR.SplitterDistance);
                Persistency.Persistency.SetValue(FormNamePersistency + ".splitter_details.SplitterDistance", splitContainerOU.SplitterDistance);
            }
        }

        /// <summary>
        /// Key prefix for the stored layout, for example "DBModule.Constructions" when
        /// currentEntity is Entities.Constructions.
        /// </summary>
        internal string FormNamePersistency
        {
            get { return "DBModule."+currentEntity.ToString(); }
        }

        /// <summary>
        /// Unsubscribes itself so it runs only on the first idle after load. That is also the point
        /// where formLoading is cleared.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            Application.Idle -= Application_Idle;
            formLoading = false;

            // In admin mode the main database is selected once, after the form is fully shown.
            if (DBSettings.AdminMode && !dbMainSelectedForAdminMode)
            {
                SelectDBMain();
                dbMainSelectedForAdminMode = true;
            }
        }


        /// <summary>
        /// Sets each caption through ELoc.Get with a key and a built-in default text.
        /// </summary>
        private void InitializeControlsLanguage()
        {
            label4.Text = ELoc.Get("DBModule.FormDBModule.cmbCraft.Label", "Gewerk:");
            label5.Text = ELoc.Get("DBModule.FormDBModule.cmbComponent.Label", "Bauteil:");

            btnNewCatalog.Text = ELoc.Get("DBModule.FormDBModule.btnNewCatalog", "Neuer Katalog");
            btnCopyCatalog.Text = ELoc.Get("DBModule.FormDBModule.btnCopyCatalog", "Kopieren");
            btnInsertIntoCatalog.Text = ELoc.Get("DBModule.FormDBModule.btnInsertIntoCatalog", "Einfügen");
            btnDeleteCatalog.Text = ELoc.Get("DBModule.FormDBModule.btnDeleteCatalog", "Löschen");
            btnCatalogProperties.Text = ELoc.Get("DBModule.FormDBModule.btnCatalogProperties", "Eigenschaften");
            btnNewEntry.Text = ELoc.Get("DBModule.FormDBModule.btnNewEntry", "Neuer Eintrag");
            btnNewCompoundMaterial.Text = ELoc.Get("DBModule.FormDBModule.btnNewCompoundMaterial", "Neuer Verbundwerkstoff");
            btnCopyNew.Text = ELoc.Get("DBModule.FormDBModule.btnCopyNew", "Kopie anlegen");
            btnDeleteEntry.Text = ELoc.Get("DBModule.FormDBModule.btnDeleteEntry", "Löschen");
            btnRemoveEntry.Text = ELoc.Get("DBModule.FormDBModule.btnRemoveEntry", "Katalogeintrag entfernen");
            btnEntryProperties.Text = ELoc.Get("DBModule.FormDBModule.btnEntryProperties", "Ändern");
            btnCopyEntry.Text = ELoc.Get("DBModule.FormDBModule.btnCopyEntry", "Kopieren");
            btnInsertEntry.Text = ELoc.Get("DBModule.FormDBModule.btnInsertEntry", "Verweis Einfügen");
            btnInsertEntryAsCopy.Text = ELoc.Get("DBModule.FormDBModule.btnInsertEntryAsCopy", "als Kopie einfügen");
            btnCancel.Text = ELoc.Get("DBModule.FormDBModule.btnCancel", "Abbrechen");
            btnPick.Text = ELoc.Get("DBModule.FormDBModule.btnPick", "Auswählen");

            //toolbox
            btnSearch.Text = ELoc.Get("DBModule.FormDBModule.tsbtnSearch", "Suche");
            toolStripLabel1.Text = ELoc.Get("DBModule.FormDBModule.toolStripLabel1", "Suchbegriff:");
            btnAll.Text = ELoc.Get("DBModule.FormDBModule.tsbtnAll", "Zurücksetzen");
            btnUndo.Text = ELoc.Get("DBModule.FormDBModule.splitbtnUndo", "Undo");
            btnRedo.Text = ELoc.Get("DBModule.FormDBModule.splitbtnRedo", "Redo");
            
            menuEntities.Text = ELoc.Get("DBModule.FormDBModule.menuEntities", "Entity");
            menuMaterials.Text = ELoc.Get("DBModule.FormDBModule.menuMaterials", "Baustoffe");
            menuConstructions.Text = ELoc.Get("DBModule.FormDBModule.menuConstructions", "Konstruktionen");
            menuClimates.Text = ELoc.Get("DBModule.FormDBModule.menuClimates", "Klima");
            menuWindows.Text = ELoc.Get("DBModule.FormDBModule.menuWindows", "Fenster");
            menuEnergySources.Text = ELoc.Get("DBModule.FormDBModule.menuEnergySources", "Energieträger");
            menuInstComponents.Text = ELoc.Get("DBModule.FormDBModule.menuInstComponents", "Anlagenkomponenten");
            menuGlazings.Text = ELoc.Get("DBModule.FormDBModule.menuGlazings", "Verglasungen");
            
            btnVisibility.Text = ELoc.Get("DBModule.FormDBModule.tsiVisibility", "Sichtbarkeitssteuerung");
            btnSelectDB.Text = ELoc.Get("DBModule.FormDBModule.tsbtnSelectDB", "Datenbankauswahl");
            btnDBVersion.Text = ELoc.Get("DBModule.FormDBModule.tsbtnDBVersion", "Versionskontrolle");
            
            btnLcaImport.Text = "LCA-Import";

            menuItemMoveTo.Text = ELoc.Get("DBModule.FormDBModule.menuItemMoveTo", "hierher kopieren");
            menuItemCopyTo.Text = ELoc.Get("DBModule.FormDBModule.menuItemCopyTo", "hierher verschieben");
            menuItemExpandCollapse.Text = ELoc.Get("DBModule.FormDBModule.menuItemExpandCollapse", "Erweitern");
            menuItemNewCatalog.Text = ELoc.Get("DBModule.FormDBModule.menuItemNewCatalog", "Neuer Katalog");
            menuItemCopy.Text = ELoc.Get("DBModule.FormDBModule.menuItemCopy", "Kopieren");
            menuItemInsert.Text = ELoc.Get("DBModule.FormDBModule.menuItemInsert", "Einfügen");
            menuItemInsertAsCopy.Text = ELoc.Get("DBModule.FormDBModule.menuItemInsertAsCopy", "Als Kopie einfügen");
            menuItemRename.Text = ELoc.Get("DBModule.FormDBModule.menuItemRename", "Umbenennen");
            menuItemDelete.Text = ELoc.Get("DBModule.FormDBModule.menuItemDelete", "Löschen");
            menuItemProperties.Text = ELoc.Get("DBModule.FormDBModule.menuItemProperties", "Eigenschaften");
            menuItemTranslate.Text = ELoc.Get("DBModule.FormDBModule.menuItemTranslate", "Übersetzen");

            menuItemAddEntry.Text = ELoc.Get("DBModule.FormDBModule.menuItemAddEntry", "Neuer Eintrag");
            menuItemTranslateEntry.Text = ELoc.Get("DBModule.FormDBModule.menuItemTranslateEntry", "Übersetzen");
            menuItemCopyEntry.Text = ELoc.Get("DBModule.FormDBModule.menuItemCopyEntry", "Kopieren");
            menuItemCopyEntryNew.Text = ELoc.Get("DBModule.FormDBModule.menuItemCopyEntryNew", "Kopie anlegen");
            menuItemDeleteEntry.Text = ELoc.Get("DBModule.FormDBModule.menuItemDeleteEntry", "Löschen");
            menuItemRemoveEntry.Text = ELoc.Get("DBModule.FormDBModule.menuItemRemoveEntry", "Katalogeintrag entfernen");
            menuItemEntryProperties.Text = ELoc.Get("DBModule.FormDBModule.menuItemEntryProperties", "Ändern");

            //Constructions-mode
            fullConstr = ELoc.Get("DBModule.fullConstr", "vollständige Konstruktionen");
            // The two strings are kept in fields because the combo box items are these strings.
            // Initialize and tscmbConstructionMode_SelectedIndexChanged translate between them and
            // ConstructionMode by comparing strings.
            partialConstr = ELoc.Get("DBModule.partialConstr", "Teilkonstruktionen");
            cmbConstructionMode.Items.AddRange(new object[] { fullConstr, partialConstr });

            btnRedo.Image = Properties.Resources.redo;
            btnUndo.Image = Properties.Resources.undo;
        }

        /// <summary>
        /// Default colors are set only when no settings were loaded. Languages are initialized
        /// before the captions because the captions are fetched through ELoc.
        /// </summary>
        private void PreLoadInitialization()
        {
            if (!ESettings.settingsLoaded)
                UIHelpers.SetDefaultColors();

            InitializeLanguage();
            InitializeControlsLanguage();
            InitializeData();

            initialized = true;
        }

        /// <summary>
        /// If an update is pending, this first waits until dontOpenBefore and then runs UpdateDB
        /// for all four databases, writing a log in TempDir named with the current time. Preloading
        /// runs only if the background worker has not set initialized yet. If the form was closed
        /// in the meantime, the rest of the setup is skipped.
        /// </summary>
        public void Initialize()
        {
            if (updateDB)
            {
                // If dontOpenBefore has already passed, the span is zero or negative and the UI
                // thread does not wait.
                TimeSpan span = dontOpenBefore.Subtract(DateTime.Now);
                if (span.TotalMilliseconds > 0)
                    Thread.Sleep((int)span.TotalMilliseconds);
                string logFile = Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.TempDir, @"updateDB" + String.Format("_{0}.log", DateTime.Now.ToString("_yy-MM-dd_HH-mm-ss")));
                DatabaseTools.UpdateDB(logFile, updateArgsMain, updateArgsEPass, updateArgsKF, updateArgsGeo);
            }

            if (!initialized)
                PreLoadInitialization();

            if (closed) return;
            
            tbSearch.TextBox.Clear();
            
            // The handlers are called directly once to line up both toolbars before
            // toolStrip_SizeChanged is subscribed to size changes.
            toolStrip1_Resize(null, null);
            toolStrip2_Resize(null, null);
            toolStrip_SizeChanged(null, null);
            toolStrip1.SizeChanged += toolStrip_SizeChanged;
            toolStrip2.SizeChanged += toolStrip_SizeChanged;

            // Admin mode shows the database tools; the climate, window, energy, installation and
            // glazing menus need FullAdminMode.
            menuEntities.Visible = btnVisibility.Visible = btnSelectDB.Visible = btnDBVersion.Visible =
                btnLcaImport.Visible = toolStripComboBox1.Visible = DBSettings.AdminMode;
            menuClimates.Visible = menuWindows.Visible = menuEnergySources.Visible = menuInstComponents.Visible =
                menuGlazings.Visible = DBSettings.FullAdminMode;

            EnableTscmbConstructionMode();

            // Outside pick mode the form always starts with full constructions. In pick mode the
            // combo box is disabled and keeps the caller's mode.
            if (!pickMode)
                ConstructionMode = ConstructionMode.FullConstructions;
            cmbConstructionMode.Enabled = !pickMode;
            // The selection is set before the handler is attached, so setting it here does not
            // call the handler.
            cmbConstructionMode.SelectedItem = ConstructionMode == ConstructionMode.FullConstructions ? fullConstr : partialConstr;
            cmbConstructionMode.SelectedIndexChanged += tscmbConstructionMode_SelectedIndexChanged;

            if (DBSettings.AdminMode)
            {
                // In admin mode this combo box is hidden again, even though the assignment above
                // made it visible.
                toolStripComboBox1.Visible = false;
                toolStripComboBox1.Items.Add("Alle anzeigen");
                SetDBToolTips();
            }

            // The catalog tree is moved out of the splitter panel into the first page of a tab
            // control built here.
            splitContainerLR.Panel1.Controls.Remove(tvwCatalogs);
            tvwCatalogs.Dock = DockStyle.Fill;

            tabControl1.Alignment = TabAlignment.Bottom;
            tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Controls.Add(tabPage4);
            tabControl1.HotTrack = true;
            tabControl1.Location = new System.Drawing.Point(0, 36);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            // Mono's SplitterPanel reports Width and Height 0 while the panel is hidden (DBApp started with an .eedb file)
            tabControl1.Size = new System.Drawing.Size(splitContainerLR.Panel1.ClientSize.Width, splitContainerLR.Panel1.ClientSize.Height - 36);
            tabControl1.TabIndex = 0;

            tabPage1.Controls.Add(tvwCatalogs);
            tabPage1.Location = new System.Drawing.Point(4, 4);
            tabPage1.Name = "tabPage1";
            tabPage1.Size = new System.Drawing.Size(228, 475);
            tabPage1.TabIndex = 0;
            tabPage1.Text = ELoc.Get("FormDBModule.tabCatalogs", "Kataloge");
            tabPage1.UseVisualStyleBackColor = true;

            tabPage3.Controls.Add(label3);
            tabPage3.Controls.Add(textBox1);
            tabPage3.Controls.Add(label2);
            tabPage3.Controls.Add(rbtnEn);
            tabPage3.Controls.Add(label1);
            tabPage3.Controls.Add(rbtnDe);
            tabPage3.Location = new System.Drawing.Point(4, 4);
            tabPage3.Name = "tabPage3";
            tabPage3.Size = new System.Drawing.Size(228, 475);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "Debug";
            tabPage3.UseVisualStyleBackColor = true;

            tabPage4.Controls.Add(groupBox1);
            tabPage4.Location = new System.Drawing.Point(4, 4);
            tabPage4.Name = "tabPage4";
            tabPage4.Padding = new Padding(3);
            tabPage4.Size = new System.Drawing.Size(228, 475);
            tabPage4.TabIndex = 3;
            tabPage4.Text = "Sonstiges";
            tabPage4.UseVisualStyleBackColor = true;

            splitContainerLR.Panel1.Controls.Add(tabControl1);

            // From here on the form counts as initialized. The search box autocomplete and the
            // final delay follow.
            isInitialized = true;
            Cursor = Cursors.Default;

            // The Component entity gets no autocomplete list; every other entity uses its entry in
            // autoCompleteStrings, if it has one.
            if (currentEntity != Entities.Component && autoCompleteStrings.ContainsKey(currentEntity))
            {
                tbSearch.AutoCompleteCustomSource = autoCompleteStrings[currentEntity];
            }

            // When no update ran, the wait for dontOpenBefore happens here instead of before the
            // update. Either way the form waits once.
            if (!updateDB)
            {
                TimeSpan span = dontOpenBefore.Subtract(DateTime.Now);
                if (span.TotalMilliseconds > 0)
                    Thread.Sleep((int)span.TotalMilliseconds);
            }

            cmbGewerk.Enabled = cmbBauteil.Enabled = comboBoxesEnabled;
        }

        /// <summary>
        /// Any item other than the partial-construction text, including the full-construction text,
        /// selects FullConstructions.
        /// </summary>
        private void tscmbConstructionMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            ConstructionMode = cmbConstructionMode.SelectedItem.ToString() == partialConstr
                                                        ? ConstructionMode.PartialConstructions
                                                        : ConstructionMode.FullConstructions;
        }


        /// <summary>
        /// The mode selector is shown only when partial constructions are allowed and the
        /// constructions view is active.
        /// </summary>
        private void EnableTscmbConstructionMode()
        {
            cmbConstructionMode.Visible = AllowPartialConstructions && currentEntity == Entities.Constructions;
        }


        /// <summary>
        /// Both handlers are detached while heights change so this handler does not call itself
        /// again. Both toolbars take the taller height, and the tree and grid are placed just below
        /// them. For example, heights 25 and 31 make both toolbars 31, with tvwCatalogs.Top and
        /// dgvMain.Top set to 31.
        /// </summary>
        private void toolStrip_SizeChanged(object sender, EventArgs e)
        {
            toolStrip1.SizeChanged -= toolStrip_SizeChanged;
            toolStrip2.SizeChanged -= toolStrip_SizeChanged;
            toolStrip1.Height = toolStrip2.Height = Math.Max(toolStrip1.Height, toolStrip2.Height);
            tvwCatalogs.Top = toolStrip1.Height;
            dgvMain.Top = toolStrip2.Height;
            toolStrip1.SizeChanged += toolStrip_SizeChanged;
            toolStrip2.SizeChanged += toolStrip_SizeChanged;
        }

        /// <summary>
        /// Rebuilds the admin language list from scratch so repeated calls do not add duplicates.
        /// </summary>
        private void InitializeLanguage()
        {
            LanguageHelper.InitELocGet();
            DBSettings.adminLang.Clear();

            // In admin mode, lang.config is read from the working directory. Each line holds a
            // code and a display name separated by a tab; lines without exactly two fields are
            // skipped. Otherwise three built-in languages are used.
            if (DBSettings.AdminMode && File.Exists(@"lang.config"))
            {
                string[] str = File.ReadAllLines(@"lang.config", Encoding.Default);
                foreach (var s in str)
                {
                    var fields = s.Split('\t');
                    if(fields.Length == 2)
                        DBSettings.adminLang.Add(new DBSettings.LanguageInfo(fields[0], fields[1]));
                }
            }
            else
            {
                DBSettings.adminLang.Add(new DBSettings.LanguageInfo("de", "deutsch"));
                DBSettings.adminLang.Add(new DBSettings.LanguageInfo("en", "englisch"));
                DBSettings.adminLang.Add(new DBSettings.LanguageInfo("fr", "französisch"));
            }
            
            dictOfComponentLists = null; //Bauteile-Ressource soll erneuert gelesen werden
        }
    }
}
