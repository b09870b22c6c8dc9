/*
 * Finds the main and installation databases on disk, checks them, and prepares the database form's
 * column layouts, entity menu and catalog-id lookups. InitializeData drives startup: it calls
 * LocateDatabase for the one database the initial entity needs, picks DBSettings.strDatabase,
 * stops if the file is read-only, and resolves a starting catalog. It then fills columnTable,
 * builds the entity menu and switches to the initial entity. LocateDatabase writes the paths it
 * finds into the static DBSettings fields, and GetDBFilename reads those same fields to route each
 * entity to its database. GetAllSubCatalogsIds walks a catalog tree and yields every catalog id
 * below and including a node.
 */
using ZENTEFEN.Database.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Represents the Database environment.
    /// </summary>
    public partial class DBModule : Form
    {
        /// <summary>
        /// Runs the form's startup sequence. If the database for the initial entity is missing or
        /// read-only, it sets closed, calls Close and returns, so none of the later setup runs. On
        /// success it fills in a missing starting catalog, builds the column definitions and the
        /// entity menu, and creates the form container. It switches to the initial entity only as
        /// the very last step.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope"), SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private void InitializeData()
        {
            // The two flags are complementary: installation components search only the EPass
            // database, and every other entity searches only the main one. The form's filename
            // fields go by ref, so when LocateDatabase falls back to the startup path, that path
            // is written back into them.
            if (!LocateDatabase(initialEntity != Entities.InstallationComponents,
                initialEntity == Entities.InstallationComponents,
                ref this.DBFilename, ref this.DBFilenameEPass))
            {
                DBTools.Error(ELoc.Get("DBModule.DatabaseNotFound", "Die Datenbank konnte nicht gefunden werden!"));
                closed = true;
                Close();
                return;
            }

            // Uses the same entity-to-database mapping as GetDBFilename, so DBSettings.strDatabase
            // names the file that was just located.
            DBSettings.strDatabase = initialEntity == Entities.InstallationComponents
                ? DBSettings.strDatabaseEPass
                : DBSettings.strDatabaseMain;

            // Masks out every attribute except ReadOnly, so flags such as Archive or Hidden do not
            // affect the test; only a read-only file stops the form.
            if ((File.GetAttributes(DBSettings.strDatabase) & FileAttributes.ReadOnly) ==
                FileAttributes.ReadOnly)
            {
                DBTools.Error(ELoc.Get("DBModule.DatabaseProtected", "Die Datenbank ist schreibgeschützt!"));
                closed = true;
                Close();
                return;
            }

            // The select-database button shows the full path of the active database as its
            // tooltip.
            btnSelectDB.ToolTipText = DBSettings.strDatabase;
            var e = DBSettings.GetEntity(initialEntity);
            int eId = e.EntitiesId;

            // Runs only when the caller named a data record (initialDataId other than -1) but no
            // catalog (initialCatalogsId still -1). It picks the lowest CatalogsId that the record
            // is assigned to within the initial entity. For example, a record assigned to catalogs
            // 12 and 4 starts in catalog 4.
            if ((initialCatalogsId == -1) && (initialDataId != -1))
            {
                DataTable dt = DatabaseTools.GetDataTable(
                    DBModule.GetDBFilename(initialEntity), "SELECT MIN(CatalogsId) FROM Catalogs_Assignments WHERE EntitiesId = "
                    + DatabaseTools.ConvertToDBString(eId) +
                    " AND DataId = " + DatabaseTools.ConvertToDBString(initialDataId), true);
                // SQL MIN over no matching rows returns a single NULL row, which arrives as
                // DBNull. In that case, or when no table or row comes back, initialCatalogsId
                // stays -1.
                if ((dt != null) && (dt.Rows.Count > 0) && (dt.Rows[0][0] != DBNull.Value))
                {
                    initialCatalogsId = Convert.ToInt32(dt.Rows[0][0]);
                }
            }

            // The column definitions and the entity menu are built before ChangeCurrentEntity runs
            // at the end of this method.
            InitColumnTable();
            InitializeDropDownMenu();

            // The entity form container is hosted in the second panel of splitContainerOU.
            eFormContainer = new UI.EFormContainer(this.splitContainerOU.Panel2);
            // The handler is hooked before ChangeCurrentEntity, so selection changes raised while
            // the initial entity loads already reach it.
            this.dgvMain.SelectionChanged += DgvMainSelectionChanged;
            ChangeCurrentEntity(initialEntity);
        }

        /// <summary>
        /// Installation components map to the EPass database path and every other entity maps to
        /// the main path. The static DBSettings fields are read at call time, so the result follows
        /// any later change made by LocateDatabase.
        /// </summary>
        internal static string GetDBFilename(Entities entity)
        {
            return entity == Entities.InstallationComponents
                ? DBSettings.strDatabaseEPass : DBSettings.strDatabaseMain;
        }

        /// <summary>
        /// Resolves a numeric EntitiesId to its enum value through Entity.GetEntity, then applies
        /// the same mapping.
        /// </summary>
        internal static string GetDBFilename(int entitiesId)
        {
            return GetDBFilename(Entity.GetEntity(entitiesId).EnumEntities);
        }

        /// <summary>
        /// Rebuilds the entity menu from scratch. Both the drop-down items and the menu strip are
        /// cleared, so earlier items do not pile up. One item is added per distinct Entities value
        /// that DBSettings has an entity for, and item1 is then re-added as the strip's only
        /// top-level item.
        /// </summary>
        private void InitializeDropDownMenu()
        {
            item1.DropDownItems.Clear();
            menuStrip1.Items.Clear();
            ToolStripMenuItem tsItem;
            // Enum.GetValues returns one element per declared name, so two names sharing a value
            // would appear twice; Distinct keeps a single element per value.
            foreach (var e in System.Linq.Enumerable.Distinct((Entities[])System.Enum.GetValues(typeof(Entities)))) // an alias names a table again
            {
                Entity ce = DBSettings.GetEntity(e);
                // An enum value with no configured entity in DBSettings gets no menu item.
                if (ce == null)
                {
                    continue;
                }

                string title;
                // Uses the title in the current DBSettings.langId and falls back to the "en" entry
                // when no title exists for that language.
                if (!ce.entitiesName.TryGetValue(DBSettings.langId, out title))
                {
                    title = ce.entitiesName["en"];
                }

                string description;
                // The tooltip description uses the same language lookup with the same "en"
                // fallback.
                if (!ce.description.TryGetValue(DBSettings.langId, out description))
                {
                    description = ce.description["en"];
                }

                // Tag carries the enum value that item1_DropDownItemClicked reads back. The item
                // is checked when the configured entity's EnumEntities equals currentEntity.
                tsItem = new ToolStripMenuItem(title) { Tag = e, ToolTipText = description };
                tsItem.Checked = currentEntity == ce.EnumEntities;
                item1.DropDownItems.Add(tsItem);
            }

            // item1 is added to the strip only after all its drop-down items are filled.
            this.menuStrip1.Items.Add(item1);
            item1.DropDownItemClicked += item1_DropDownItemClicked;
        }

        /// <summary>
        /// Switches the form to the entity of the clicked menu item. Clicking the entity that is
        /// already shown does nothing.
        /// </summary>
        private void item1_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // If Tag is not a boxed Entities value, "as Entities?" yields null, and
            // GetValueOrDefault then returns default(Entities), which is the enum value zero.
            Entities entId = (Entities)(e.ClickedItem.Tag as Entities?).GetValueOrDefault();
            if (entId != this.currentEntity)
            {
                ChangeCurrentEntity(entId);
            }
        }

        /// <summary>
        /// Locates the database by using three different ways:
        /// The DBFilename set by the calling form, the current directory or
        /// the last known database location.
        /// </summary>
        /// <param name="lookForDBMain">If true, the main database will be searched for</param>
        /// <param name="lookForDBEPass">If true, the installation database will be searched for</param>
        /// <returns>Whether the database was found or not.</returns>
        public static bool LocateDatabase(bool lookForDBMain, bool lookForDBEPass)
        {
            // Starts the search with empty given filenames, so no caller file is tried first. The
            // outcome is reported only through the DBSettings paths and the returned flag.
            string s = "";
            string sEPass = "";
            return LocateDatabase(lookForDBMain, lookForDBEPass, ref s, ref sEPass);
        }

        /// <summary>
        /// Locates the database by using three different ways:
        /// The DBFilename set by the calling form, the current directory or
        /// the last known database location.
        /// </summary>
        /// <param name="DBFilename">The DBFilename given by the calling form or an empty string.</param>
        /// <param name="DBFilenameEPass">The DBFilename for the installation database given by the calling form or an empty string.</param>
        /// <param name="lookForDBMain">If true, the main database will be searched for</param>
        /// <param name="lookForDBEPass">If true, the installation database will be searched for</param>
        /// <returns>Whether the database was found or not.</returns>
        public static bool LocateDatabase(bool lookForDBMain, bool lookForDBEPass,
            ref string DBFilename, ref string DBFilenameEPass)
        {
            // For each requested database the search order is: the given file; then the last known
            // path in DBSettings, with a file dialog if that path is stale; else the default file
            // name in the current directory; then in the application's database directory; and
            // finally in the startup folder. Any path that is found is stored in
            // DBSettings.strDatabaseMain or DBSettings.strDatabaseEPass.
            bool foundMainDB = false;
            bool foundEPassDB = false;
            if (lookForDBMain)
            {
                // check whether the given filename exists.
                if (!string.IsNullOrEmpty(DBFilename) && File.Exists(DBFilename))
                {
                    DBSettings.strDatabaseMain = DBFilename;
                    foundMainDB = true;
                }
                if (!foundMainDB)
                {
                    // When throwErrorForNonExistentDB is set, any miss on the given file throws,
                    // and none of the fallbacks are tried, not even a valid last known path.
                    if (throwErrorForNonExistentDB)
                    {
                        throw new FileNotFoundException("data base not found: DBFilename = " + (DBFilename ?? "(null)"));
                    }

                    // try last known main DB
                    if (!string.IsNullOrEmpty(DBSettings.strDatabaseMain))
                    {
                        if (File.Exists(DBSettings.strDatabaseMain))
                        {
                            foundMainDB = true;
                        }
                        else
                        {
                            // currentDatabaseFilename does not exist, let the user choose.
                            if (DatabaseTools.SelectDB(ref DBSettings.strDatabaseMain, false) == false)
                            {
                                DBSettings.strDatabaseMain = "";
                                return false;
                            }
                            foundMainDB = true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(Environment.CurrentDirectory)
                        && File.Exists(Path.Combine(Environment.CurrentDirectory, defaultDBName)))
                    {
                        DBSettings.strDatabaseMain = Path.Combine(Environment.CurrentDirectory,
                            defaultDBName);
                        foundMainDB = true;
                    }
                    else if (File.Exists(Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, defaultDBName)))
                    {
                        DBSettings.strDatabaseMain = Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir,
                            defaultDBName);
                        foundMainDB = true;
                    }

                    // if the DB was not found, set the default DB-filename.
                    if (!foundMainDB)
                    {
                        // strDatabaseMain briefly holds the startup folder itself. It becomes the
                        // full file path only if the default file exists there; otherwise it stays
                        // a folder path, and File.Exists returns false for a folder, so
                        // foundMainDB ends false.
                        DBSettings.strDatabaseMain = Application.StartupPath;
                        if (File.Exists(Path.Combine(DBSettings.strDatabaseMain, defaultDBName)))
                        {
                            DBSettings.strDatabaseMain = Path.Combine(DBSettings.strDatabaseMain, defaultDBName);
                        }

                        // This fallback is the only branch that writes a path back into the
                        // caller's DBFilename.
                        DBFilename = DBSettings.strDatabaseMain;

                        // test if we can find the DB somewhere.
                        foundMainDB = File.Exists(DBSettings.strDatabaseMain);
                    }
                }
            }

            // The EPass search mirrors the main search step for step, using defaultDBEPassName and
            // a file dialog opened with true.
            if (lookForDBEPass)
            {
                // check whether the given filename exists.
                if (!string.IsNullOrEmpty(DBFilenameEPass) && File.Exists(DBFilenameEPass))
                {
                    DBSettings.strDatabaseEPass = DBFilenameEPass;
                    foundEPassDB = true;
                }
                if (!foundEPassDB)
                {
                    // As with the main database, the throw setting replaces every fallback
                    // whenever the given EPass file is missing.
                    if (throwErrorForNonExistentDB)
                    {
                        throw new FileNotFoundException("data base not found: DBFilename = " + (DBFilename ?? "(null)"));
                    }

                    // try last known EPass DB
                    if (!string.IsNullOrEmpty(DBSettings.strDatabaseEPass))
                    {
                        if (File.Exists(DBSettings.strDatabaseEPass))
                        {
                            foundEPassDB = true;
                        }
                        else
                        {
                            // currentDatabaseFilename does not exist, let the user choose.
                            if (DatabaseTools.SelectDB(ref DBSettings.strDatabaseEPass, true) == false)
                            {
                                DBSettings.strDatabaseEPass = "";
                                return false;
                            }
                            foundEPassDB = true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(Environment.CurrentDirectory)
                        && File.Exists(Path.Combine(Environment.CurrentDirectory,
                            defaultDBEPassName)))
                    {
                        // The current directory is probed for the default EPass file name.
                        DBSettings.strDatabaseEPass = Path.Combine(Environment.CurrentDirectory,
                            defaultDBEPassName);
                        foundEPassDB = true;
                    }
                    else if (File.Exists(Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir,
                            defaultDBEPassName)))
                    {
                        // The database directory is probed for the default EPass file name.
                        DBSettings.strDatabaseEPass = Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir,
                            defaultDBEPassName);
                        foundEPassDB = true;
                    }

                    // if the DB was not found, set the default DB-filename.
                    if (!foundEPassDB)
                    {
                        // The same startup-folder fallback applies: the path stays a folder unless
                        // the default EPass file exists there.
                        DBSettings.strDatabaseEPass = Application.StartupPath;
                        if (File.Exists(Path.Combine(DBSettings.strDatabaseEPass, defaultDBEPassName)))
                        {
                            DBSettings.strDatabaseEPass = Path.Combine(DBSettings.strDatabaseEPass, defaultDBEPassName);
                        }

                        // Only this fallback writes back into the caller's DBFilenameEPass.
                        DBFilenameEPass = DBSettings.strDatabaseEPass;

                        // test if we can find the DB somewhere.
                        foundEPassDB = File.Exists(DBSettings.strDatabaseEPass);
                    }
                }
            }

            // A database that was not requested counts as found. For example, main=false with
            // EPass=true and EPass missing gives true && false = false, while a call with both
            // flags false returns true.
            return (!lookForDBMain || foundMainDB) && (!lookForDBEPass || foundEPassDB);
        }

        /// <summary>
        /// Fills columnTable with the grid column definitions for seven entities. In every array,
        /// slot 0 is the lock indicator, slot 1 the hidden DataId and slot 2 the Name. Each array's
        /// initializer length must equal the number of slots filled below it, so adding a column
        /// means adding an EntityColumn to the initializer as well as an i++ block; otherwise the
        /// indexer throws IndexOutOfRangeException.
        /// </summary>
        private void InitColumnTable()
        {
            // This one width is shared by the lock column of every entity.
            double tick = 6;
            // Builds one SQL conditional expression, aliased TLocked. A record whose E.DataId is
            // below DBSettings.minUserDataId shows the lock character, and any other record shows
            // a blank.
            string lockedColumn = dbAdapter.GetSqlIfSyntax("E.DataId<" + DBSettings.minUserDataId, "'🔒'", "' '") + " AS TLocked";
            columnTable[Entities.Materials] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn()
            };
            // i walks the current array one slot per block; every block except the last of each
            // entity ends with i++.
            int i = 0;
            columnTable[Entities.Materials][i].HeaderText = "";
            columnTable[Entities.Materials][i].nameInTable = "TLocked";
            // The lock column is the only one given nameInSql here; every other column is
            // described only by its name in the result table.
            columnTable[Entities.Materials][i].nameInSql = lockedColumn;
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Materials][i].data = true;
            columnTable[Entities.Materials][i].width = tick;
            i++;
            columnTable[Entities.Materials][i].HeaderText = "Datennummer";
            columnTable[Entities.Materials][i].nameInTable = "DataId";
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Materials][i].data = true;
            columnTable[Entities.Materials][i].width = 100;
            // DataId is kept in the table but hidden from view.
            columnTable[Entities.Materials][i].visible = false;
            i++;
            columnTable[Entities.Materials][i].HeaderText = ELoc.Get("DBModule.DGMaterials.Name", "Name");
            columnTable[Entities.Materials][i].nameInTable = "Name";
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            // The Name column of each entity has data set to false; among the other columns, only
            // EnergySources' Unit does the same.
            columnTable[Entities.Materials][i].data = false;
            columnTable[Entities.Materials][i].width = 100;
            i++;
            columnTable[Entities.Materials][i].HeaderText = ELoc.Get("DBModule.DGMaterials.Lambda", "Lambda") + " [W/(mK)]";
            columnTable[Entities.Materials][i].nameInTable = "HeatConductivity";
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleRight;
            // The format has two sections, positive or zero first and negative second. The
            // negative section prints the absolute value, so 0.035 shows as "0.035" and -0.25
            // shows as "R-Wert = 0.25 m²K/W". The string is localized, so a translation must keep
            // both sections.
            columnTable[Entities.Materials][i].format = ELoc.Get("DBModule.FormatRValueColumn", "0.###;R-Wert = 0.### m²K/W");
            columnTable[Entities.Materials][i].data = true;
            columnTable[Entities.Materials][i].width = 35;
            i++;
            columnTable[Entities.Materials][i].HeaderText = ELoc.Get("DBModule.DGMaterials.SpecificHeatCapacity", "c") + " [kJ/(kgK)]";
            columnTable[Entities.Materials][i].nameInTable = "SpecificHeatCapacity";
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleRight;
            // "0.###" keeps at most three decimals and drops trailing zeros, so 0.84 shows as
            // "0.84" and 1.23456 shows as "1.235".
            columnTable[Entities.Materials][i].format = "0.###";
            columnTable[Entities.Materials][i].data = true;
            columnTable[Entities.Materials][i].width = 25;
            i++;
            columnTable[Entities.Materials][i].HeaderText = ELoc.Get("DBModule.DGMaterials.Density", "rho") + " [kg/m³]";
            columnTable[Entities.Materials][i].nameInTable = "RawDensity";
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Materials][i].format = "0.###";
            columnTable[Entities.Materials][i].width = 25;
            columnTable[Entities.Materials][i].data = true;
            i++;
            columnTable[Entities.Materials][i].HeaderText = "Baustofftyp";
            // TypeId is loaded but hidden.
            columnTable[Entities.Materials][i].nameInTable = "TypeId";
            columnTable[Entities.Materials][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Materials][i].data = true;
            columnTable[Entities.Materials][i].width = 30;
            columnTable[Entities.Materials][i].visible = false;

            // Constructions have five columns: the shared three plus the U-value and the
            // R_T-value.
            columnTable[Entities.Constructions] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn()
            };
            i = 0;
            columnTable[Entities.Constructions][i].HeaderText = "";
            columnTable[Entities.Constructions][i].nameInTable = "TLocked";
            columnTable[Entities.Constructions][i].nameInSql = lockedColumn;
            columnTable[Entities.Constructions][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Constructions][i].data = true;
            columnTable[Entities.Constructions][i].width = tick;
            i++;
            columnTable[Entities.Constructions][i].HeaderText = "Datennummer";
            columnTable[Entities.Constructions][i].nameInTable = "DataId";
            columnTable[Entities.Constructions][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Constructions][i].data = true;
            columnTable[Entities.Constructions][i].width = 100;
            columnTable[Entities.Constructions][i].visible = false;
            i++;
            columnTable[Entities.Constructions][i].HeaderText = ELoc.Get("DBModule.DGConstructions.Name", "Name");
            columnTable[Entities.Constructions][i].nameInTable = "Name";
            columnTable[Entities.Constructions][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            columnTable[Entities.Constructions][i].data = false;
            columnTable[Entities.Constructions][i].width = 100;
            i++;
            columnTable[Entities.Constructions][i].HeaderText = ELoc.Get("DBModule.DGConstructions.UValue", "U-Wert") + " [W/(m²K)]";
            // The table column name k_Wert differs from the U-Wert header and from the Windows
            // U_Wert column, so each entity keeps its own nameInTable.
            columnTable[Entities.Constructions][i].nameInTable = "k_Wert";
            columnTable[Entities.Constructions][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Constructions][i].format = "0.###";
            columnTable[Entities.Constructions][i].data = true;
            columnTable[Entities.Constructions][i].width = 30;
            i++;
            columnTable[Entities.Constructions][i].HeaderText = ELoc.Get("DBModule.DGConstructions.RValue", "R_T-Wert") + " [m²K/W]";
            columnTable[Entities.Constructions][i].nameInTable = "R_Wert";
            columnTable[Entities.Constructions][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Constructions][i].format = "0.###";
            columnTable[Entities.Constructions][i].data = true;
            columnTable[Entities.Constructions][i].width = 30;

            // Windows have six columns; the frame share (Rahmenanteil) is defined but hidden.
            columnTable[Entities.Windows] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn()
            };
            i = 0;
            columnTable[Entities.Windows][i].HeaderText = "";
            columnTable[Entities.Windows][i].nameInTable = "TLocked";
            columnTable[Entities.Windows][i].nameInSql = lockedColumn;
            columnTable[Entities.Windows][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Windows][i].data = true;
            columnTable[Entities.Windows][i].width = tick;
            i++;
            columnTable[Entities.Windows][i].HeaderText = "Datennummer";
            columnTable[Entities.Windows][i].nameInTable = "DataId";
            columnTable[Entities.Windows][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Windows][i].data = true;
            columnTable[Entities.Windows][i].width = 100;
            columnTable[Entities.Windows][i].visible = false;
            i++;
            columnTable[Entities.Windows][i].HeaderText = ELoc.Get("DBModule.DGWindows.Name", "Fenstername");
            columnTable[Entities.Windows][i].nameInTable = "Name";
            columnTable[Entities.Windows][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            columnTable[Entities.Windows][i].data = false;
            columnTable[Entities.Windows][i].width = 100;
            i++;
            columnTable[Entities.Windows][i].HeaderText = ELoc.Get("DBModule.DGWindows.UValue", "U-Wert") + " [W/(m²K)]";
            columnTable[Entities.Windows][i].nameInTable = "U_Wert";
            columnTable[Entities.Windows][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Windows][i].format = "0.###";
            columnTable[Entities.Windows][i].data = true;
            columnTable[Entities.Windows][i].width = 30;
            i++;
            columnTable[Entities.Windows][i].HeaderText = ELoc.Get("DBModule.DGWindows.gFactor", "g") + " [-]";
            columnTable[Entities.Windows][i].nameInTable = "gFactor";
            columnTable[Entities.Windows][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Windows][i].format = "0.###";
            columnTable[Entities.Windows][i].data = true;
            columnTable[Entities.Windows][i].width = 30;
            i++;
            columnTable[Entities.Windows][i].HeaderText = ELoc.Get("DBModule.DGWindows.Border", "Rahmenanteil") + " [%]";
            columnTable[Entities.Windows][i].nameInTable = "Rahmenanteil";
            columnTable[Entities.Windows][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Windows][i].format = "0.###";
            columnTable[Entities.Windows][i].width = 30;
            columnTable[Entities.Windows][i].data = true;
            columnTable[Entities.Windows][i].visible = false;

            // Climates have seven columns. Temperature and height set no format, so the grid's
            // default formatting applies; latitude and longitude are hidden.
            columnTable[Entities.Climates] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn()
            };
            i = 0;
            columnTable[Entities.Climates][i].HeaderText = "";
            columnTable[Entities.Climates][i].nameInTable = "TLocked";
            columnTable[Entities.Climates][i].nameInSql = lockedColumn;
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Climates][i].data = true;
            columnTable[Entities.Climates][i].width = tick;
            i++;
            columnTable[Entities.Climates][i].HeaderText = "Datennummer";
            columnTable[Entities.Climates][i].nameInTable = "DataId";
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Climates][i].data = true;
            columnTable[Entities.Climates][i].width = 100;
            columnTable[Entities.Climates][i].visible = false;
            i++;
            columnTable[Entities.Climates][i].HeaderText = ELoc.Get("DBModule.DGClimates.Name", "Klimabezeichnung");
            columnTable[Entities.Climates][i].nameInTable = "Name";
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            columnTable[Entities.Climates][i].data = false;
            columnTable[Entities.Climates][i].width = 100;
            i++;
            columnTable[Entities.Climates][i].HeaderText = ELoc.Get("DBModule.DGClimates.Temperature", "Norm-Außentemperatur") + " [°C]";
            columnTable[Entities.Climates][i].nameInTable = "NormOutdoorTemperature";
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Climates][i].data = true;
            columnTable[Entities.Climates][i].width = 50;
            i++;
            columnTable[Entities.Climates][i].HeaderText = ELoc.Get("DBModule.DGClimates.Height", "Höhe über NN") + " [m]";
            columnTable[Entities.Climates][i].nameInTable = "HeightAboveSeaLevel";
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Climates][i].data = true;
            columnTable[Entities.Climates][i].width = 30;
            i++;
            columnTable[Entities.Climates][i].HeaderText = ELoc.Get("DBModule.DGClimates.Latitude", "Geographische Breite") + " [°]";
            columnTable[Entities.Climates][i].nameInTable = "Latitude";
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Climates][i].data = true;
            columnTable[Entities.Climates][i].width = 30;
            columnTable[Entities.Climates][i].visible = false;
            i++;
            columnTable[Entities.Climates][i].HeaderText = ELoc.Get("DBModule.DGClimates.Longitude", "Geographische Länge") + " [°]";
            columnTable[Entities.Climates][i].nameInTable = "Longitude";
            columnTable[Entities.Climates][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Climates][i].data = true;
            columnTable[Entities.Climates][i].width = 30;
            columnTable[Entities.Climates][i].visible = false;

            // Energy sources have seven columns, none of which sets a format string.
            columnTable[Entities.EnergySources] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn()
            };
            i = 0;
            columnTable[Entities.EnergySources][i].HeaderText = "";
            columnTable[Entities.EnergySources][i].nameInTable = "TLocked";
            columnTable[Entities.EnergySources][i].nameInSql = lockedColumn;
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.EnergySources][i].data = true;
            columnTable[Entities.EnergySources][i].width = tick;
            i++;
            columnTable[Entities.EnergySources][i].HeaderText = "Datennummer";
            columnTable[Entities.EnergySources][i].nameInTable = "DataId";
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.EnergySources][i].data = true;
            columnTable[Entities.EnergySources][i].width = 100;
            columnTable[Entities.EnergySources][i].visible = false;
            i++;
            columnTable[Entities.EnergySources][i].HeaderText = ELoc.Get("DBModule.DGEnergySources.Name", "Name");
            columnTable[Entities.EnergySources][i].nameInTable = "Name";
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            columnTable[Entities.EnergySources][i].data = false;
            columnTable[Entities.EnergySources][i].width = 80;
            i++;
            columnTable[Entities.EnergySources][i].HeaderText = ELoc.Get("DBModule.DGEnergySources.Unit", "Einheit");
            columnTable[Entities.EnergySources][i].nameInTable = "Unit";
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.EnergySources][i].data = false;
            columnTable[Entities.EnergySources][i].width = 20;
            i++;
            // Unlike most headers, this localized text already contains its unit, so a translation
            // must supply the unit itself.
            columnTable[Entities.EnergySources][i].HeaderText = ELoc.Get("DBModule.DGEnergySources.HiValue", "Hi-Wert [kWh/Einheit]");
            columnTable[Entities.EnergySources][i].nameInTable = "Hu";
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.EnergySources][i].data = true;
            columnTable[Entities.EnergySources][i].width = 40;
            i++;
            columnTable[Entities.EnergySources][i].HeaderText = ELoc.Get("DBModule.DGEnergySources.CO2", "CO2-Emission") + " [g/kWh]";
            columnTable[Entities.EnergySources][i].nameInTable = "CO2";
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.EnergySources][i].data = true;
            columnTable[Entities.EnergySources][i].width = 40;
            i++;
            columnTable[Entities.EnergySources][i].HeaderText = ELoc.Get("DBModule.DGEnergySources.Cost", "Preis") + " [€]";
            columnTable[Entities.EnergySources][i].nameInTable = "Cost";
            columnTable[Entities.EnergySources][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.EnergySources][i].data = true;
            columnTable[Entities.EnergySources][i].width = 20;

            // Installation components, which are read from the EPass database, get only the three
            // shared columns.
            columnTable[Entities.InstallationComponents] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn()
            };
            i = 0;
            columnTable[Entities.InstallationComponents][i].HeaderText = "";
            columnTable[Entities.InstallationComponents][i].nameInTable = "TLocked";
            columnTable[Entities.InstallationComponents][i].nameInSql = lockedColumn;
            columnTable[Entities.InstallationComponents][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.InstallationComponents][i].data = true;
            columnTable[Entities.InstallationComponents][i].width = tick;
            i++;
            columnTable[Entities.InstallationComponents][i].HeaderText = "Datennummer";
            columnTable[Entities.InstallationComponents][i].nameInTable = "DataId";
            columnTable[Entities.InstallationComponents][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.InstallationComponents][i].data = true;
            columnTable[Entities.InstallationComponents][i].width = 100;
            columnTable[Entities.InstallationComponents][i].visible = false;
            i++;
            columnTable[Entities.InstallationComponents][i].HeaderText = ELoc.Get("DBModule.DGStorages.Name", "Bezeichnung");
            columnTable[Entities.InstallationComponents][i].nameInTable = "Name";
            columnTable[Entities.InstallationComponents][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            columnTable[Entities.InstallationComponents][i].data = false;
            columnTable[Entities.InstallationComponents][i].width = 100;

            // Glazings have five columns: the shared three plus the g-value and the glass U-value.
            columnTable[Entities.Glazings] = new EntityColumn[] 
            { 
                new EntityColumn(), 
                new EntityColumn(),
                new EntityColumn(), 
                new EntityColumn(), 
                new EntityColumn()
            };
            i = 0;
            columnTable[Entities.Glazings][i].HeaderText = "";
            columnTable[Entities.Glazings][i].nameInTable = "TLocked";
            columnTable[Entities.Glazings][i].nameInSql = lockedColumn;
            columnTable[Entities.Glazings][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Glazings][i].data = true;
            columnTable[Entities.Glazings][i].width = tick;
            i++;
            columnTable[Entities.Glazings][i].HeaderText = "Datennummer";
            columnTable[Entities.Glazings][i].nameInTable = "DataId";
            columnTable[Entities.Glazings][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Glazings][i].data = true;
            columnTable[Entities.Glazings][i].width = 100;
            columnTable[Entities.Glazings][i].visible = false;
            i++;
            columnTable[Entities.Glazings][i].HeaderText = ELoc.Get("DBModule.DGGlazings.Name", "Bezeichnung");
            columnTable[Entities.Glazings][i].nameInTable = "Name";
            columnTable[Entities.Glazings][i].alignment = DataGridViewContentAlignment.MiddleLeft;
            columnTable[Entities.Glazings][i].data = false;
            columnTable[Entities.Glazings][i].width = 100;
            i++;
            columnTable[Entities.Glazings][i].HeaderText = ELoc.Get("DBModule.DGGlazings.GValue", "g-Wert [-]");
            columnTable[Entities.Glazings][i].nameInTable = "GValue";
            columnTable[Entities.Glazings][i].alignment = DataGridViewContentAlignment.MiddleRight;
            columnTable[Entities.Glazings][i].format = "0.###";
            columnTable[Entities.Glazings][i].data = true;
            columnTable[Entities.Glazings][i].width = 50;
            i++;
            columnTable[Entities.Glazings][i].HeaderText = ELoc.Get("DBModule.DGGlazings.UValueGlass", "U-Wert [W/(m²K)]");
            columnTable[Entities.Glazings][i].nameInTable = "UValueGlass";
            columnTable[Entities.Glazings][i].alignment = DataGridViewContentAlignment.MiddleRight;
            // "0.##" keeps at most two decimals, so 1.234 shows as "1.23" and 1.1 shows as "1.1".
            columnTable[Entities.Glazings][i].format = "0.##";
            columnTable[Entities.Glazings][i].data = true;
            columnTable[Entities.Glazings][i].width = 50;
        }

        /// <summary>
        /// Joins, through GetCSV, every non-zero catalog id found in the node and all of its
        /// descendants.
        /// </summary>
        internal static string GetAllSubCatalogs(TreeNode node)
        {
            return GetCSV<int>(GetAllSubCatalogsIds(node));
        }

        /// <summary>
        /// Yields catalog ids depth-first, each node's own id before those of its children, and
        /// children in collection order. A node with id 0 and children A (3), whose child B has id
        /// 7, and C (5) yields 3, 7, 5. The iterator is lazy, so nothing is read from the tree
        /// until enumeration starts.
        /// </summary>
        internal static IEnumerable<int> GetAllSubCatalogsIds(TreeNode node)
        {
            var tnc = node.Nodes;
            var cat = GetCatalog(node);
            // A node with no catalog or with catalog id 0 contributes nothing itself, but its
            // children are still visited.
            if ((cat != null) && (cat.catalogsId != 0))
            {
                yield return cat.catalogsId;
            }
            // Each nesting level adds another iterator, so the recursion depth follows the depth
            // of the tree.
            for (int i = 0; i < tnc.Count; ++i)
            {
                foreach (var cid in GetAllSubCatalogsIds(tnc[i]))
                {
                    yield return cid;
                }
            }
        }

    }

}
