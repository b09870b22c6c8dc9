/*
 * Holds the state of a form for browsing a database. This includes static switches that apply to
 * every instance and per-instance selection state: current entity, catalog and data ids, pick mode
 * and construction mode. It also holds a static table of grid columns for each entity, undo/redo
 * stacks and the control fields. The constructors create the database adapter and run
 * InitializeComponent, then add a centred hint label over the grid and load the tree view icons;
 * in admin mode they also read database file names and the starting entity from a configuration
 * file next to the executable. strSearchCraftsComponents turns the current entity and the two
 * filter combo boxes into extra SQL conditions, and setting ConstructionMode updates the
 * construction-mode combo box and reloads the grid. Several switches are OR-ed with
 * DBSettings.AdminMode, so admin mode turns those features on whatever their stored value.
 */
using ZENTEFEN.Database.Properties;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Persistency;
using ZENTEFEN.Tools;
using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;
using EnEV;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Constants = EnEV.Constants;

namespace ZENTEFEN.Database {
    public partial class DBModule : Form {
        /// <summary>
        /// Created lazily by GetObjectFromResources on its first call and reused for every later
        /// lookup.
        /// </summary>
        private ComponentResourceManager resources;
        
        /// <summary>
        /// These switches are static, so a value set on the class applies to every DBModule opened
        /// afterwards in the process, not just to one window.
        /// </summary>
        private static bool showDINMaterialHint = false;
        private static bool allowCompoundMaterials = false;
        private static bool allowImportWufiMaterials = false;
        private static bool allowAddNewMaterials = false;
        /// <summary>
        /// Static like the switches above, so assigning through this property changes the behaviour
        /// of every instance, including ones already open.
        /// </summary>
        private static bool useCraftSelectorInFormConstr = true;
        public static bool UseCraftSelectorInFormConstr {
            get {
                return DBModule.useCraftSelectorInFormConstr;
            }
            set {
                DBModule.useCraftSelectorInFormConstr = value;
            }
        }
        public static bool useInitialCraftInFormConstr = true;
        /// <summary>
        /// Null until a caller assigns a craft; kept static so it can be set before any form
        /// exists.
        /// </summary>
        public static CraftForConstruction initialCraft = null;
        public static bool overridePrintConstruction = false;
        /// <summary>
        /// The getter returns FullConstructions whenever AllowPartialConstructions is false,
        /// whatever was stored. Example: with admin mode off, allowPartialConstructions false and
        /// constructionMode set to the partial value, reads return FullConstructions, and the
        /// [Partial] filter in strSearchCraftsComponents becomes NOT [Partial].
        /// </summary>
        public ConstructionMode ConstructionMode {
            get {
                return AllowPartialConstructions ? constructionMode : ConstructionMode.FullConstructions;
            }
            set {
                // The change check keeps a repeated assignment of the same mode from reloading the
                // grid.
                if (constructionMode != value) {
                    constructionMode = value;
                    // Uses the gated property rather than the raw value, so when partial
                    // constructions are not allowed the combo box shows the full-construction text
                    // even if the partial mode was assigned.
                    cmbConstructionMode.SelectedItem = ConstructionMode == ConstructionMode.FullConstructions ? fullConstr : partialConstr;
                    // Reloads the grid so that the Partial condition built from ConstructionMode
                    // in strSearchCraftsComponents takes effect at once.
                    this.FillDataGridView();
                }
                // Written outside the change check and with the raw, ungated value, so the static
                // copy matches the last assignment on any instance even when that assignment
                // changed nothing here.
                ConstructionModeStatic = value;
            }
        }
        #region EPass Kennwerte
        /// <summary>
        /// No initializer, so it stays null until assigned; readers must handle null.
        /// </summary>
        public static Dictionary<string, string> hintsForDINMaterial;
        /// <summary>
        /// Static event, so handlers receive every print request from every instance.
        /// </summary>
        public static event EventHandler<PrintConstructionEventArgs> PrintConstruction;
        /// <summary>
        /// Raises the event with a null sender, because no instance is tied to a static event;
        /// handlers must get everything they need from the event arguments.
        /// </summary>
        internal static void OnPrintConstruction(PrintConstructionEventArgs e) {
            // Checks for subscribers first, since invoking a null delegate would throw.
            if (PrintConstruction != null) {
                PrintConstruction(null, e);
            }
        }
        public static bool ShowDINMaterialHint {
            get {
                return showDINMaterialHint;
            }
            set {
                showDINMaterialHint = value;
            }
        }
        public static bool AllowCompoundMaterials {
            get {
                return allowCompoundMaterials;
            }
            set {
                allowCompoundMaterials = value;
            }
        }
        /// <summary>
        /// Admin mode always allows the import here; the setter only stores the flag used when
        /// admin mode is off, so assigning false has no visible effect in admin mode.
        /// </summary>
        public static bool AllowImportWufiMaterials {
            get {
                return DBSettings.AdminMode || allowImportWufiMaterials;
            }
            set {
                allowImportWufiMaterials = value;
            }
        }
        /// <summary>
        /// Same pattern as the import switch: DBSettings.AdminMode overrides the stored flag, which
        /// only matters outside admin mode.
        /// </summary>
        public static bool AllowAddNewMaterials {
            get {
                return DBSettings.AdminMode || allowAddNewMaterials;
            }
            set {
                allowAddNewMaterials = value;
            }
        }
        /// <summary>
        /// The value of this and of ShowDINMaterialHint is read once, when the static columnTable
        /// is built. Assignments made after the class has been initialized do not change the
        /// visibility flags stored in that table.
        /// </summary>
        public static bool ShowColorColumn {
            get;
            set;
        }
        public static bool MaximizePrintPreview {
            get;
            set;
        }
        public static bool checkIfTauD65GT0 = true;
        private static bool showProductInfo = true;
        /// <summary>
        /// Combined once, when the class is initialized, from the executable's folder, the content
        /// folder name and the image file name in Constants; later changes to those inputs do not
        /// update it.
        /// </summary>
        public static string ProductInfoPath = Path.Combine(Application.StartupPath, Constants.contentFolderName, Constants.OptimalRollerLocationImageFile);
        public static bool ShowProductInfo {
            get {
                return showProductInfo;
            }
            set {
                showProductInfo = value;
            }
        }
        private static bool allowPartialConstructions = true;
        /// <summary>
        /// The getter ORs in DBSettings.AdminMode, and the ConstructionMode getter depends on this
        /// value, so admin mode always exposes partial constructions.
        /// </summary>
        public static bool AllowPartialConstructions {
            get {
                return DBSettings.AdminMode || allowPartialConstructions;
            }
            set {
                allowPartialConstructions = value;
            }
        }
        private static bool binaryViewConstrEdit = true;
        public static bool BinaryViewConstrEdit {
            get {
                return binaryViewConstrEdit;
            }
            set {
                binaryViewConstrEdit = value;
            }
        }
        public static bool addPartialConstrLikeLayers = false;
        /// <summary>
        /// The instance's raw construction mode, which may differ from what ConstructionMode
        /// returns when partial constructions are not allowed.
        /// </summary>
        ConstructionMode constructionMode = ConstructionMode.FullConstructions;
        /// <summary>
        /// Static mirror of the last mode assigned through ConstructionMode on any instance; code
        /// without a form instance can read the most recent choice from it.
        /// </summary>
        internal static ConstructionMode ConstructionModeStatic = ConstructionMode.FullConstructions;

        /// <summary>
        /// Created in the constructor after InitializeComponent, because it needs the catalog tree
        /// view that InitializeComponent creates.
        /// </summary>
        public CatalogsInfo catalogsInfo;


        #endregion


        /// <summary>
        /// Backing value for the DataId setter only; the DataId getter never reads it.
        /// </summary>
        private int dataId = -1;
        public int DataId {
            // Reads the DataId cell of the first selected grid row, or -1 when nothing is
            // selected. The getter ignores the stored field, so after DataId = 5 a read still
            // returns whatever row is selected, for example 42.
            get { return this.dgvMain.SelectedRows.Count == 0 ? -1 : Convert.ToInt32(this.dgvMain.SelectedRows[0].Cells["DataId"].Value); }
            set {
                // The event fires only when the stored value changes; assigning the same id twice
                // raises it once.
                if (dataId != value) {
                    dataId = value;
                    OnDataIdChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler DataIdChanged;
        /// <summary>
        /// Raises DataIdChanged with this form as sender; does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void OnDataIdChanged(EventArgs e) {
            if (DataIdChanged != null) {
                DataIdChanged(this, e);
            }
        }

        /// <summary>
        /// Uses System.IO's ErrorEventHandler, so handlers get the exception through
        /// ErrorEventArgs.GetException().
        /// </summary>
        public event ErrorEventHandler DataBaseErrorHasOccurred;
        protected void OnDataBaseErrorHasOccurred(ErrorEventArgs e) {
            if (DataBaseErrorHasOccurred != null) {
                DataBaseErrorHasOccurred(this, e);
            }
        }

        /// <summary>
        /// Returns the named object from this form's resources, or null. ResourceManager.GetObject
        /// returns null for an unknown name, and the catch also turns any exception into null, so
        /// callers must test for null rather than catch.
        /// </summary>
        object GetObjectFromResources(string name) {
            try {
                // The resource manager is keyed to the DBModule type, so it reads this form's own
                // resources; it is created only once.
                if (this.resources == null) { this.resources = new System.ComponentModel.ComponentResourceManager(typeof(DBModule)); }
                return this.resources.GetObject(name);
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Static entry point for the import, so callers can run it without creating a form; all
        /// the work is done by DBModuleXmlIO.
        /// </summary>
        public static void RunImportMaterialsConstructions(string materialCatalog, string constructionsCatalog, string pathToImportFile) {
            DBModuleXmlIO.RunImportMaterialsConstructions(materialCatalog, constructionsCatalog, pathToImportFile);
        }

        /// <summary>
        /// Static forwarder: the U value and the returned construction data both come directly from
        /// DBModuleXmlIO, which receives every argument unchanged.
        /// </summary>
        public static void CalulateUValue(string constructionDataIn, double rse, double rsi, int heatFluxDirection, out double uvalue, out string constructionDataOut) {
            DBModuleXmlIO.CalulateUValue(constructionDataIn, rse, rsi, heatFluxDirection, out uvalue, out constructionDataOut);
        }

        /// <summary>
        /// Created in the constructor from DBAdapterType, so assigning DBAdapterType after
        /// construction does not replace this adapter.
        /// </summary>
        private DBAdapter dbAdapter;
        /// <summary>
        /// Field initializers run before the constructor body, so the adapter is built from the
        /// DBSettings value current when the form is created.
        /// </summary>
        public DBAdapterType DBAdapterType = DBSettings.DBAdapterType;

        /// <summary>
        /// Created in the constructor before InitializeComponent.
        /// </summary>
        private EPerformance ep = null;

        /// <summary>
        /// Created in code in the constructor, not by the designer, and placed over the grid.
        /// </summary>
        private Label lblHint;

        /// <summary>
        /// Static and set to true by every DBModule constructor, so constructing a form turns it
        /// back on even if it was switched off before.
        /// </summary>
        private static bool enablePrintFeuchteschutz;
        private static Image logoFeuchteschutz = null;

        ///<summary>
        ///Datei, die geöffnet wird, wenn das DBModule über die Funktion DBModule() gestartet wird.
        ///</summary>
        public string DBFilename;

        ///<summary>
        ///Datei, die geöffnet wird, wenn das DBModule über die Funktion DBModule() gestartet wird.
        ///</summary>
        public static string defaultDBName = Path.Combine(DBSettings.PathToDBDirectory, "Main." + DBAdapter.GetDefaultAdapter().GetDBFileExtension());

        /// <summary>
        /// In admin mode the constructor fills this from the strDatabaseEPass key of the
        /// configuration file when that key is present.
        /// </summary>
        public string DBFilenameEPass;

        /// <summary>
        /// Built once, when the class is initialized, from the database directory and the file
        /// extension of the default adapter; the file name is EPass2 plus that extension.
        /// </summary>
        public static string defaultDBEPassName = Path.Combine(DBSettings.PathToDBDirectory, "EPass2." + DBAdapter.GetDefaultAdapter().GetDBFileExtension());

        #region Fields
        /// <summary>
        /// The setter always runs, with no change check. Pick mode hides the form from the taskbar
        /// and expands the second panel of splitContainer2; leaving pick mode shows it in the
        /// taskbar and collapses that panel. The parameterless constructor sets it to false, so
        /// that panel starts collapsed.
        /// </summary>
        public bool pickMode {
            get {
                return _pickMode;
            }
            set {
                _pickMode = value;
                this.ShowInTaskbar = !_pickMode;
                if (_pickMode) {
                    splitContainer2.Panel2Collapsed = false;
                } else {
                    splitContainer2.Panel2Collapsed = true;
                }
            }
        }

        /////////////////////////////////////////////
        // Kompatibilität mit EPass, EEWaerme
        public bool ignoreCompoundMaterials = false;
        string entryName, newEntryName, deleteEntry;
        /// <summary>
        /// Shared cache of the main database version; RefreshDBMainVersion overwrites both this and
        /// dbVersionInfo on every call.
        /// </summary>
        static Version dbVersion;
        static DBVersionInfo dbVersionInfo;
        bool dontShowProperties = false;
        int lastSelectedDataId = -1;
        /// <summary>
        /// Default -1, the same value DataId reports when no row is selected.
        /// </summary>
        public int initialCatalogsId = -1;
        public int initialDataId = -1;
        private int catalogsId = -1;
        public int initialCraftsId = -1;
        public int initialEnergyTypeId = -1;
        public int initialComponentsId = -1;
        public EInstallationComponentTypes initialInstType = EInstallationComponentTypes.None;
        /// <summary>
        /// Overwritten as a side effect each time strSearchCraftsComponents is read, so they hold
        /// the last filter values used.
        /// </summary>
        int craftsId,
            componentsId, energySourceId;
        /// <summary>
        /// Builds extra SQL conditions from the current entity and the combo boxes. Each condition
        /// starts with " AND" and refers to alias E, so the string must be appended to a query
        /// whose WHERE clause already has a condition. It returns an empty string when no filter
        /// applies. Reading it also changes craftsId, componentsId, energySourceId and
        /// currentInstComponentSubType.
        /// </summary>
        string strSearchCraftsComponents {
            get {
                StringBuilder sb = new StringBuilder();
                if (currentEntity == Entities.Materials) {
                    // The && stops evaluation early, so CanCompoundMaterial, which queries the
                    // database version on every read, is only checked when ignoreCompoundMaterials
                    // is true.
                    if (ignoreCompoundMaterials && CanCompoundMaterial) {
                        sb.Append(" AND NOT IsCompoundMaterial");
                    }
                } else if (currentEntity == Entities.Constructions) {
                    // Reset to 0 on every read so that a cleared combo box removes the filter; 0
                    // is the value that means no filter below.
                    craftsId = 0;
                    componentsId = 0;
                    if (cmbGewerk.SelectedItem != null) {
                        // The unboxing cast needs SelectedValue to hold a boxed int; the combo
                        // box's value member must supply ints.
                        craftsId = (int)cmbGewerk.SelectedValue;
                    }
                    if (cmbBauteil.SelectedItem != null) {
                        componentsId = (int)cmbBauteil.SelectedValue;
                    }

                    // Example: crafts 3 and components 7 give " AND E.DataId IN ( SELECT DataId
                    // FROM Components_Constructions_Assignments WHERE CraftsId = 3 AND
                    // ComponentsId = 7 )".
                    if (craftsId != 0) {
                        sb.AppendFormat(" AND E.DataId IN ( SELECT DataId FROM Components_Constructions_Assignments WHERE CraftsId = {0}", craftsId);
                        // The component filter exists only inside the crafts subquery, so a
                        // component chosen while the crafts combo gives 0 adds no condition at
                        // all.
                        if (componentsId != 0) {
                            sb.AppendFormat(" AND ComponentsId = {0}", componentsId);
                        }
                        sb.Append(" )");
                    }

                    if (DBSettings.DBVersion >= new Version(1,0,0,14)) {
                        sb.Append(" AND");
                        if (ConstructionMode == ConstructionMode.FullConstructions) {
                            sb.Append(" NOT");
                        }
                        sb.Append(" [Partial]");
                    }
                } else if (currentEntity == Entities.EnergySources) {
                    // Reset to 0 so that a missing or unrecognized selection adds no TypeEpH
                    // condition.
                    energySourceId = 0;
                    if (cmbGewerk.SelectedItem != null) {
                        // Accepts two kinds of combo value: an ESelectChoice whose id is a boxed
                        // int, or a plain boxed int. Any other value leaves the id at 0 and the
                        // filter off.
                        if (cmbGewerk.SelectedValue is ESelectChoice && (cmbGewerk.SelectedValue as ESelectChoice).id is int) {
                            // int vom choice
                            energySourceId = (int)(cmbGewerk.SelectedValue as ESelectChoice).id;
                        } else if (cmbGewerk.SelectedValue is int) {
                            // int aus combobox
                            energySourceId = (int)cmbGewerk.SelectedValue;
                        }
                    }
                    if (energySourceId != 0) {
                        // Example: energy source id 4 adds " AND E.TypeEpH = 4".
                        sb.AppendFormat(" AND E.TypeEpH = {0}", energySourceId);
                    }
                } else if (currentEntity == Entities.InstallationComponents) {
                    // Only an ESelectChoice value updates the subtype; any other value keeps the
                    // subtype from the previous read.
                    if (cmbBauteil.SelectedValue is ESelectChoice) {
                        currentInstComponentSubType = (EInstallationComponentTypes)(cmbBauteil.SelectedValue as ESelectChoice).id;
                    }
                    // Always added, even with nothing chosen. Formatting an enum writes its member
                    // name, so the column is compared as text with that name; with the initial
                    // value None the condition is " AND E.TypeId = 'None'".
                    sb.AppendFormat(" AND E.TypeId = '{0}'", currentInstComponentSubType);
                }
                return sb.ToString();
            }
        }
        #endregion
        /// <summary>
        /// Entity shown first unless changed, for example by the constructor taking an entity or by
        /// the admin configuration.
        /// </summary>
        Entities _initialEntity = Entities.Constructions;
        /// <summary>
        /// None until an entity has been chosen; strSearchCraftsComponents returns an empty string
        /// for None.
        /// </summary>
        Entities currentEntity = Entities.None;

        bool entityChanged = true;

        readonly Color treeNodeBackColor = Color.MediumTurquoise;

        readonly ToolStripMenuItem item1 = new ToolStripMenuItem("Entities");

        List<Craft> listCrafts = new List<Craft>();

        /// <summary>
        /// Static, so one container is shared by every DBModule instance.
        /// </summary>
        internal static EFormContainer eFormContainer;

        private bool initialized = false;
        const bool useBeginInvokeTreeView = true;
        /// <summary>
        /// Page objects for each entity; SelectedThickness prefers materialsPage's value once that
        /// page exists.
        /// </summary>
        internal DBTools.MaterialsPage materialsPage;
        public DBTools.ConstructionsPage constructionsPage;
        internal DBTools.EnergySourcesPage energySourcesPage;
        internal DBTools.WindowsPage windowsPage;
        internal DBTools.ClimatesPage climatesPage;
        internal DBTools.InstComponentsPage instComponentsPage;
        internal DBTools.GlazingsPage glazingsPage;
        #region Commands

        TreeNode temporarySelectedNode;

        /// <summary>
        /// None means no entity's window state has been recorded yet.
        /// </summary>
        Entities lastEntityForRestoreWindowState = Entities.None;

        /// <summary>
        /// Column definitions for each entity: field name, header, visibility flag and optional
        /// alignment. The Name header comes from DBTools.GetString("entry") and the others from
        /// ELoc.Get with a key and default text. The whole table, including every header and
        /// visibility flag, is evaluated once when the class is initialized. Material columns tied
        /// to ShowDINMaterialHint come in two opposite sets (flag and !flag), so only one set is
        /// visible.
        /// </summary>
        private static readonly Dictionary<Entities, EntityColumn[]> columnTable = new Dictionary<Entities, EntityColumn[]> {
            {
                Entities.Materials, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),//1.18
					new EntityColumn("DIN_4108_3_AlternativeName", ELoc.Get("listNamesDIN", "Name DIN 4108-3"), true),//1.18
					new EntityColumn("HasDINName", ELoc.Get("listHasDINName", "DIN genormt"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("HasLivingAreaAllowance", ELoc.Get("listHasLivingAreaAllowance", "LF gestattet"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("IsCompoundMaterial", ELoc.Get("listIsCompoundMaterial", "Verbundbaustoff"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("IsWaermeschutz", ELoc.Get("listIsWaermeschutz", "Wärmeschutz"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Supplier", ELoc.Get("listSupplier", "Hersteller"), true), // 1.18
					new EntityColumn("U33_0_Lambda_10_R_Tparam", ELoc.Get("listU33Lambda10RTparam", "U33-2020/Lambda-2020"), !ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight), //1.18
					new EntityColumn("Lambda", ELoc.Get("listLambda", "Wärmeleitfähigkeit"), !ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("R", ELoc.Get("listR", "Wärmedurchlasswiderstand"), !ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Tparam", ELoc.Get("fldTemperaturgrenzwert", "Temperaturgrenzwert"), !ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("MinBauweise", ELoc.Get("fldMinBauweise", "Bauweise"), !ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Uvalue_EN_ISO_10456_2010", ELoc.Get("listUvalue_EN_ISO_10456_2010", "Uvalue_ISO_10456_2010"), !ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Lambda_10_90_90_R_Tparam_2010", ELoc.Get("listLambda_10_90_90_R_Tparam_2010", "TD_65_2020"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Uvalue_Ue_Um2K_2010", ELoc.Get("listUvalue_Ue_Um2K_2010", "Uvalue_Ue_Um2K_2010"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Density", ELoc.Get("listDensity", "Rohdichte"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("PHeatCapacity", ELoc.Get("fldPHeatCapacity", "Wärmespeicherfähigkeit"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("WaterVapDiffResType", ELoc.Get("listWaterVapDiffResType", "mu-Typ"), true ),
                    new EntityColumn("WaterVapDiffResFactor", ELoc.Get("listWaterVapDiffResFactor", "mu-Wert"), true),
                    new EntityColumn("DateOfEntry", ELoc.Get("listDateOfEntry", "Erstellungsdatum"), true),
                    new EntityColumn("DateOfChange", ELoc.Get("listDateOfChange", "Änderungsdatum"), true),
                    new EntityColumn("DateOfExpiration", ELoc.Get("listDateOfExpiration", "Ablaufdatum"), true),
                    new EntityColumn("Color", ELoc.Get("listColor", "Farbe"), ShowColorColumn),////1.18
					new EntityColumn("CreatedWithDINData", ELoc.Get("listCreatedWithDINData", "Erstellt aus DIN"), false, DataGridViewContentAlignment.MiddleRight ),////1.18
					new EntityColumn("IsCreatedFromDINMaterial", ELoc.Get("listIsCreatedFromDINMaterial", "Aus DIN erstellt"), true, DataGridViewContentAlignment.MiddleRight),////1.18
					new EntityColumn("FireProtection_DIN_4102_2", ELoc.Get("listFireProtection", "Fireprotection_DIN_4102_2"), true),////1.18
					new EntityColumn("FireProtection_DIN_4102_4", ELoc.Get("", "Fireprotection_DIN_4102_4"), true),////1.18
					new EntityColumn("FireProtection_Mohg_ETAG_20", ELoc.Get("", "Fireprotection_Mohg_ETAG_20"), true),////1.18
                    new EntityColumn("Comment", ELoc.Get("listComment", "Kommentar"), true),
                    new EntityColumn("UnitCostPrice", ELoc.Get("listUnitCostPrice", "Einheitspreis"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CostGroup", ELoc.Get("listCostGroup", "Kostengruppe"), true, DataGridViewContentAlignment.MiddleRight ),

                    new EntityColumn("CMaterialBase", ELoc.Get("listCMaterialBase", "Basismaterialtyp"), true, DataGridViewContentAlignment.MiddleRight ),
					new EntityColumn("HeatCapacity", ELoc.Get("listHeatCapacity", "Spez. Wärmekapazität"), true, DataGridViewContentAlignment.MiddleRight ),


                    new EntityColumn("IDofManufactOrCommercName", ELoc.Get("listIDofManufactOrCommercName", "Hersteller- oder Handelsname"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("IDofManufactOrCommercNameText", ELoc.Get("listIDofManufactOrCommercNameText", "Hersteller oder Handelsname"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("IDIDofSupplierOftheManufNameText", ELoc.Get("listIDIDofSupplierOftheManufNameText", "Lieferant des Herstellers Handelsnamen"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("AdditionalCharacteristics", ELoc.Get("listAdditionalCharacteristics", "Zusatzmerkmale"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Matdbid", ELoc.Get("listMatdbid", "ID Materialdatenbank"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CMaterialBase", ELoc.Get("listCMaterialBase", "Materialbasis"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CProductTypeHomogeneous", ELoc.Get("listProductTypeHomogeneous", "Produkttyp homogen"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CProductTypeHomogeneousText", ELoc.Get("listProductTypeHomogeneousText", "Produkttypt homogen Text"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CProductTypeInhomogeneous", ELoc.Get("listProductTypeInhomogeneous", "Produkttyp inhomogen"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CMaterialgroup", ELoc.Get("listMaterialgroup", "Materialgruppe"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CProductname", ELoc.Get("listProductname", "Produktname"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),

                    new EntityColumn("CMaterialgroupOrEquivalentRule", ELoc.Get("listMaterialgroupOrEquivalentRule", "Materialgruppe oder Gleichstellungsregel"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CMaterialgroupOrEquivalentRuleText", ELoc.Get("listMaterialgroupOrEquivalentRuleText", "Materialgruppe oder Gleichstellungsregel Text"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CManifacturingMaterialType", ELoc.Get("listCManifacturingMaterialType", "Herstellungsinformationen"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CManifacturingMaterialTypeText", ELoc.Get("listManifacturingMaterialTypeText", "Herstellungsinformationen Text"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CBowHigh", ELoc.Get("listBowHigh", "Rohdichte"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CPoreFormation", ELoc.Get("listPoreFormation", "Porenbildnerklasse"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CPoreDistribution", ELoc.Get("listPoreDistribution", "Porenverteilung/Anordnung"), ShowDINMaterialHint, DataGridViewContentAlignment.MiddleRight ),

                    new EntityColumn("Supplier", ELoc.Get("listSupplier", "Lieferant"), true ),
                    new EntityColumn("DataId", ELoc.Get("listDataId", "ID"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("IsGapFilling", ELoc.Get("listIsGapFilling", "Hinterfüllung"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Thickness", ELoc.Get("listThickness", "Dicke des Materials"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("UserData01", ELoc.Get("listUserData01", "UserData01"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CUserData02", ELoc.Get("listUserData02", "UserData02"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CUserData03", ELoc.Get("listUserData03", "UserData03"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CUserData04", ELoc.Get("listUserData04", "UserData04"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CUserData05", ELoc.Get("listUserData05", "UserData05"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("DryDensity", ELoc.Get("listDryDensity", "DryDensity"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("HalfWaterDensity", ELoc.Get("listHalfWaterDensity", "HalfWaterDensity"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("HighWaterDensity", ELoc.Get("listHighWaterDensity", "HighWaterDensity"), false, DataGridViewContentAlignment.MiddleRight ),
                }
            },
            {
                Entities.Constructions, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),
                    new EntityColumn("Partial", ELoc.Get("listPartial", "Teilkonstruktion"), false, DataGridViewContentAlignment.MiddleRight ),//1.18
					new EntityColumn("Nu", ELoc.Get("listNu", "U-Wert (nach EN ISO 13370:2017)"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CostGroup", ELoc.Get("listCostGroup", "Kostengruppe"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("HasAddon_d", ELoc.Get("listHasAddon_d", "Hat Ansatz zu d"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("NoCreation", ELoc.Get("listNoCreation", "Nicht erstellt 1"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("d", ELoc.Get("listD", "d [m]"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("QuantityRelatedUValue", ELoc.Get("listQuantityRelatedUValue", "Quantitativer U-Wert"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("SdValue", ELoc.Get("listSdValue", "s_d Wert"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Nu_Min_1", ELoc.Get("listNu_Min_1", "Mindestwert 1"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Nu_Min_2", ELoc.Get("listNu_Min_2", "Mindestwert 2"), true, DataGridViewContentAlignment.MiddleRight ),

                    new EntityColumn("HeatStorageCapability", ELoc.Get("listHeatStorageCapability", "Wärmespeicherfähigkeit"), true, DataGridViewContentAlignment.MiddleRight ), //1.18
					new EntityColumn("HeatStorageCapabilityAbs",
                        ELoc.Get("listHeatStorageCapabilityAbs", "Wärmespeicherfähigkeit (absolut)"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("DateOfEntry", ELoc.Get("listDateOfEntry", "Erstellungsdatum"), true),
                    new EntityColumn("UserData01", ELoc.Get("listUserData01", "User Data 01"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("ComponentType", ELoc.Get("listComponentType", "Bauteiltyp"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("U33_dL_dn_2020", ELoc.Get("listU33_dL_dn_2020", "listU33_dL_dn_2020"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Ug50_Lg50_lL_ln_D52_2020", ELoc.Get("listUg50_Lg50_lL_ln_D52_2020", "listUg50_Lg50_lL_ln_D52_2020"), false, DataGridViewContentAlignment.MiddleRight ),
                }
            },
            {
                Entities.EnergySources, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),
                    new EntityColumn("UsageFactor", ELoc.Get("listUsageFactor", "UsageFactor"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Price", ELoc.Get("listPrice", "Price"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("BaseFee", ELoc.Get("listBaseFee", "BaseFee"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("CO2Factor", ELoc.Get("listCO2Factor", "CO2Factor"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Oekobil", ELoc.Get("listOekobil", "Ökobilanzdaten"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("TypeEpH", ELoc.Get("listTypeEpH", "TypeEpH"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("TcEpH", ELoc.Get("listTcEpH", "TcEpH"), false, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("QuEpH", ELoc.Get("listQuEpH", "QuEpH"), false, DataGridViewContentAlignment.MiddleRight ),
                }
            },
            {
                Entities.InstallationComponents, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),
                    new EntityColumn("Ova", ELoc.Get("listOva", "Ova"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Lss", ELoc.Get("listLss", "Lss"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Lsa", ELoc.Get("listLsa", "Lsa"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("FcA", ELoc.Get("listFcA", "FcA"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("FlS", ELoc.Get("listFlS", "FlS"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("FrFc", ELoc.Get("listFrFc", "FrFc"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("MuL", ELoc.Get("listMuL", "MuL"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Ca_temp_dependant", ELoc.Get("listCa_temp_dependant", "Ca_temp_dependant"), true ),
                    new EntityColumn("bStor_1", ELoc.Get("listbStor_1", "bStor_1"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Power_n50", ELoc.Get("listPower_n50", "Power_n50"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("factor_n50", ELoc.Get("listfactor_n50", "factor_n50"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Ne", ELoc.Get("listNe", "Ne"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Gt", ELoc.Get("listGt", "Gt"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("TwTDes", ELoc.Get("listTwTDes", "TwTDes"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Alpha", ELoc.Get("listAlpha", "Alpha"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("bStor_2", ELoc.Get("listbStor_2", "bStor_2"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("QhDes", ELoc.Get("listQhDes", "QhDes"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Capacity", ELoc.Get("listCapacity", "Capacity"), true, DataGridViewContentAlignment.MiddleRight ),
                }
            },
            {
                Entities.Windows, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),
                    new EntityColumn("Sdim", ELoc.Get("listSdim", "Sdim"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Sd", ELoc.Get("listSd", "Sd"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("fsd", ELoc.Get("listfsd", "fsd"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Umw", ELoc.Get("listUmw", "Umw"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("fglas", ELoc.Get("listfglas", "fglas"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("bmass2", ELoc.Get("listbmass2", "bmass2"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("plate", ELoc.Get("listplate", "plate"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Ucw", ELoc.Get("listUcw", "Ucw"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Uf", ELoc.Get("listUf", "Uf"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("isoverg", ELoc.Get("listisoverg", "isoverg"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("facdiv", ELoc.Get("listfacdiv", "facdiv"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("div", ELoc.Get("listdiv", "div"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Ull", ELoc.Get("listUll", "Ull"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("facgs", ELoc.Get("listfacgs", "facgs"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("gs", ELoc.Get("listgs", "gs"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Uw", ELoc.Get("listUw", "Uw"), true, DataGridViewContentAlignment.MiddleRight ),
                }
            },
            {
                Entities.Climates, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),
                    new EntityColumn("EpHEafa", ELoc.Get("listEpHEafa", "EpHEafa"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("EpHEafaNN", ELoc.Get("listEpHEafaNN", "EpHEafaNN"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("EpHAtnbe", ELoc.Get("listEpHAtnbe", "EpHAtnbe"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("EpHThetaea", ELoc.Get("listEpHThetaea", "EpHThetaea"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("EpHThetae", ELoc.Get("listEpHThetae", "EpHThetae"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("EpHThetaeTf", ELoc.Get("listEpHThetaeTf", "TF"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("SummerClimateApartment", ELoc.Get("listSummerClimateApartment", "SCA"), true ),
                    new EntityColumn("Climate", ELoc.Get("listClimate", "TRY"), true ),
                    new EntityColumn("ClimateRegion", ELoc.Get("listClimateRegion", "TRY-Region"), true ),
                    new EntityColumn("SummerClimate", ELoc.Get("listSummerClimate", "SCH"), true),
                    new EntityColumn("ReferenceLocation", ELoc.Get("listReferenceLocation", "Referenzort"), true ),
                    new EntityColumn("CommentClimate", ELoc.Get("listCommentClimate", "Beschreibung"), true ),
                }
            },
            {
                Entities.Glazings, new[] {
                    new EntityColumn("DataId", ELoc.Get("ValueController.DataId", "Id"), true, DataGridViewContentAlignment.MiddleRight),
                    new EntityColumn("Name", DBTools.GetString("entry"), true),
                    new EntityColumn("g_value", ELoc.Get("listg_value", "g-Wert [%] (Gesamtenergiedurchlassgrad g)"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("n_value", ELoc.Get("listn_value", "n-Wert [%] (Luftdurchlässigkeit)"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("Ug", ELoc.Get("listUg", "Ug-Wert [W/(m2K)] (Wärmedurchgangskoeffizient)"), true, DataGridViewContentAlignment.MiddleRight ),
                    new EntityColumn("UserData01", ELoc.Get("listUserData01", "UserData01"), false, DataGridViewContentAlignment.MiddleRight ),
                }
            },
        };

        /// <summary>
        /// Compile-time constant, so code guarded by it is fixed at build time.
        /// </summary>
        const bool mouseLabelEdit = false;

        // Dragged DataGridView rows
        Point dragDropStart;

        /// <summary>
        /// Bit values of the WinForms DragEventArgs.KeyState flags. Test them with bitwise AND: a
        /// KeyState of 9 means left button plus Ctrl, since 9 &amp; 1 and 9 &amp; 8 are both
        /// non-zero.
        /// </summary>
        const int keyStateLeftMouseButton = 1;
        const int keyStateRightMouseButton = 2;
        const int keyStateShift = 4;
        const int keyStateCtrl = 8;
        const int keyStateMiddleMouseButton = 16;
        const int keyStateAlt = 32;

        /// <summary>
        /// Public switch read by the drag-and-drop code in this class.
        /// </summary>
        public bool createXmlFilesForDragDrop;

        #endregion

        #region Undo/Redo

        /// <summary>
        /// Evaluation of DataGridView row changes.
        /// </summary>
        internal static Stack<Command> commandStack = new Stack<Command>();
        /// <summary>
        /// Static like commandStack, so undo and redo history is shared by every DBModule in the
        /// process; both stacks are last-in, first-out.
        /// </summary>
        internal static Stack<Command> redoCommandStack = new Stack<Command>();

        #endregion

        #region Properties

        /// <summary>
        /// Kompatibilität mit dem Rest-EnEV
        /// </summary>
        public bool isInitialized {
            // Plain accessor over _isInitialized with no side effects.
            get {
                return _isInitialized;
            }
            set {
                _isInitialized = value;
            }
        }

        /// <summary>
        /// Passes the colour on to the three tool strips and the four split containers so the whole
        /// form changes together.
        /// </summary>
        public override Color BackColor {
            get {
                return base.BackColor;
            }
            set {
                base.BackColor = value;
                // A chained assignment gives every listed control the same value; it needs
                // InitializeComponent to have created them, otherwise these fields are still null.
                this.toolStrip1.BackColor = this.toolStrip2.BackColor = this.toolStrip3.BackColor = this.splitContainer1.BackColor = this.splitContainer2.BackColor = value;
                this.splitContainerLR.BackColor = value;
                this.splitContainerOU.BackColor = value;
            }
        }

        /// <summary>
        /// Static property over enablePrintFeuchteschutz; every DBModule constructor sets it to
        /// true.
        /// </summary>
        public static bool EnablePrintFeuchteschutz {
            get { return enablePrintFeuchteschutz; }
            set { enablePrintFeuchteschutz = value; }
        }

        /// <summary>
        /// Static and null until assigned.
        /// </summary>
        public static Image LogoFeuchteschutz {
            get { return logoFeuchteschutz; }
            set { logoFeuchteschutz = value; }
        }

        bool _selectThickness = false;

        public bool SelectThickness {
            get { return _selectThickness; }
            set { _selectThickness = value; }
        }

        /// <summary>
        /// Default 100; the property comment gives the unit as millimetres.
        /// </summary>
        double _selectedThickness = 100;
        /// <summary>
        /// Materialstärke in Millimeter
        /// </summary>
        public double SelectedThickness {
            // Once materialsPage exists, the getter returns the page's value and ignores this
            // field. Example: after SelectedThickness = 50 with no page, reads give 50; once the
            // page is created, reads give the page's value even if 50 is assigned again.
            get { return materialsPage != null ? materialsPage.SelectedThickness : this._selectedThickness; }
            set { _selectedThickness = value; }
        }

        /// <summary>
        /// Starts at -1; pickedDataId has no public setter, so only this class changes it.
        /// </summary>
        int _pickedDataId = -1;

        /// <summary>
        /// Id of the data row, that was selected in pick mode
        /// </summary>
        public int pickedDataId {
            get {
                return _pickedDataId;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Refreshes before returning, so every call queries the version of the main database file
        /// again instead of using the cached value.
        /// </summary>
        private static Version GetDBMainVersion() {
            RefreshDBMainVersion();
            return dbVersion;
        }

        /// <summary>
        /// Updates both static fields from DBSettings.strDatabaseMain so they stay consistent with
        /// each other.
        /// </summary>
        static void RefreshDBMainVersion() {
            dbVersionInfo = DatabaseTools.GetDBVersion(DBSettings.strDatabaseMain);
            dbVersion = dbVersionInfo.version;
        }

        internal static bool CanCompoundMaterial {
            get {
                return GetDBMainVersion() >= new Version(1, 0, 0, 27);
            }
        }

        private bool useBackgroundWorker = true;

        /// <summary>
        /// The order matters: the adapter and EPerformance are created before InitializeComponent,
        /// while catalogsInfo, the hint label and the image list need the controls
        /// InitializeComponent creates. AdjustScaling resizes the form once those controls exist.
        /// </summary>
        public DBModule() {
            this.dbAdapter = new DBAdapter(this.DBAdapterType);

            InitAutoScaling();
            ep = new EPerformance();
            InitializeComponent();
            AdjustScaling();

            catalogsInfo = new CatalogsInfo();
            catalogsInfo.treeView = tvwCatalogs;

            #region Hinweise
            // Hinweise einblenden für die DIN-Materialien
            lblHint = new Label();
            // The label goes into the grid's parent, not the grid, and BringToFront puts it in
            // front of the grid so it can overlay it.
            this.dgvMain.Parent.Controls.Add(lblHint);
            lblHint.BringToFront();
            lblHint.Text = "Hallo";
            // AutoSize lets the label take its size from its text, and SetHintLabelPosition needs
            // that size to centre it.
            lblHint.AutoSize = true;
            lblHint.BorderStyle = BorderStyle.FixedSingle;

            // Integer centring: with the grid at Top 0 and Height 400 and a label 30 high, Top
            // becomes 0 + (400 - 30) / 2 = 185; Left is worked out the same way.
            SetHintLabelPosition(lblHint);
            // Re-centres the label each time the grid is resized, so it stays in the middle after
            // layout changes.
            this.dgvMain.SizeChanged += (a, b) => {
                SetHintLabelPosition(lblHint);
            };
            // Hidden until a hint has to be shown.
            lblHint.Visible = false;
            lblHint.Padding = new System.Windows.Forms.Padding(10);
            #endregion

            // ugly... hack to load image with transparent colour
            Color c = Color.FromArgb(255, 0, 255);  // transparency
            // The colour c (red 255, green 0, blue 255) is treated as transparent when each image
            // is added. The images take consecutive indices in this order, so reordering these
            // lines changes which icon a tree node index refers to.
            imlTreeView.Images.Add((Image)Properties.Resources.book_blue, c);
            imlTreeView.Images.Add((Image)Properties.Resources.book_open, c);
            imlTreeView.Images.Add((Image)Properties.Resources.book_yellow, c);
            imlTreeView.Images.Add((Image)Properties.Resources.book_yellow_open, c);
            imlTreeView.Images.Add((Image)Properties.Resources.earth, c);
            imlTreeView.Images.Add((Image)Properties.Resources.environment, c);

            // Set default icon and default title
            if (ZENTEFENApplicationBase.AppIcon != null) {
                // Falls back to the designer's icon when the application supplies none.
                this.Icon = ZENTEFENApplicationBase.AppIcon;
            }

            DBTools.AdjustWindowPosition(this);

            // Goes through the property setter, so the form starts visible in the taskbar with
            // splitContainer2's second panel collapsed; DBModule(bool) sets it again after this
            // body has run.
            pickMode = false;
            // Runs on every construction, turning the static print switch back on for all
            // instances.
            DBModule.EnablePrintFeuchteschutz = true;

            // For use of DBAdminTool
            if (DBSettings.AdminMode) {
                // Admin mode widens the form by 100 pixels and reads its settings from
                // DBAdminTool.conf in the executable's folder.
                this.Width += 100;
                string conffile = Path.Combine(Application.StartupPath, "DBAdminTool.conf");

                // configFile is static, so this redirects Persistency for the whole process, not
                // only for this form.
                Persistency.Persistency.configFile = conffile;
                Persistency.Persistency.ReadSettings();
                // Each key only overrides its database file name when present; a missing key
                // leaves the field unchanged.
                if (Persistency.Persistency.Contains("strDatabaseMain")) {
                    DBFilename = Persistency.Persistency.GetValue("strDatabaseMain");
                }
                if (Persistency.Persistency.Contains("strDatabaseEPass")) {
                    DBFilenameEPass = Persistency.Persistency.GetValue("strDatabaseEPass");
                }
                if (Persistency.Persistency.Contains("entity")) {
                    // Compared in lowercase, so MATERIALS and Materials both match a table named
                    // materials. Entities with no Entity object are skipped. If several entities
                    // match, the last one in enum order is the one assigned.
                    string name = Persistency.Persistency.GetValue("entity").ToLowerInvariant();
                    foreach (Entities e in (Entities[])Enum.GetValues(typeof(Entities))) {
                        Entity entity = DBSettings.GetEntity(e);
                        if (entity != null) {
                            if (entity.TableName.ToLowerInvariant() == name) {
                                this.initialEntity = e;
                            }
                        }
                    }
                }

                // Admin mode also turns on the WithLcaData switch in DBModuleSettings.
                DBModuleSettings.WithLcaData = true;
            }
        }

        /// <summary>
        /// Scales a base client size of 1016 by 734 pixels. With a factor of 1.25 this gives 1270
        /// by 917, because the cast cuts 917.5 down to 917.
        /// </summary>
        private void AdjustScaling() {
            this.ClientSize = new System.Drawing.Size((int)(1016 * DBModule.SavedAutoScaleFactor), (int)(734 * DBModule.SavedAutoScaleFactor));
        }

        /// <summary>
        /// Centres the label over the grid in the parent's coordinates using integer division; the
        /// constructor and the grid's SizeChanged handler both call it.
        /// </summary>
        private void SetHintLabelPosition(Label lbl) {
            lbl.Top = dgvMain.Top + (dgvMain.Height - lbl.Height) / 2;
            lbl.Left = dgvMain.Left + (dgvMain.Width - lbl.Width) / 2;
        }

        /// <summary>
        /// The parameterless constructor runs first and sets pick mode off, then this body applies
        /// the requested mode through the setter.
        /// </summary>
        public DBModule(bool pickMode)
            : this() {
            this.pickMode = pickMode;
        }

        private void InitAutoScaling() {
            float f = DBModule.SavedAutoScaleFactor;
        }

        /// <summary>
        /// Runs the parameterless constructor first, including the admin-mode configuration, so
        /// this argument overrides any entity read from that configuration.
        /// </summary>
        public DBModule(Entities initialEntity)
            : this() {
            this.initialEntity = initialEntity;
        }

        /// <summary>
        /// Chain: this(), then this(initialEntity), then this body. DBFilename is set after the
        /// admin configuration has been read, so the argument wins over the configured name, and
        /// PreLoadInitialization sees the final file name.
        /// </summary>
        public DBModule(Entities initialEntity, string DBFilename)
            : this(initialEntity) {
            this.DBFilename = DBFilename;
            PreLoadInitialization();
        }

        public event EventHandler EDBObjectChanged;
        /// <summary>
        /// Virtual so that subclasses can react before or instead of the subscribers; raises
        /// nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnEDBObjectChanged(EventArgs e) {
            if (EDBObjectChanged != null) {
                EDBObjectChanged(this, e);
            }
        }

        EDBObject _edbObj = null;

        bool _pickMode = false;

        bool _isInitialized = false;

        /// <summary>
        /// The setter also copies the title into the form's Text, so it is visible at once.
        /// </summary>
        public string externalTitle {
            get {
                return this._externalTitle;
            }
            set {
                this._externalTitle = value;
                this.Text = this._externalTitle;
            }
        }

        string _externalTitle = null;

        /// <summary>
        /// The event fires only when a different object is assigned. In pick mode the pick button's
        /// Enabled state is updated on every assignment, enabled exactly when an object is set.
        /// </summary>
        public EDBObject edbObj {
            get {
                return _edbObj;
            }
            set {
                if (_edbObj != value) {
                    _edbObj = value;
                    OnEDBObjectChanged(EventArgs.Empty);
                }
                if (pickMode) {
                    btnPick.Enabled = _edbObj != null;
                }
            }
        }


        #endregion

        bool menuItemSetMaterialCategoryDropDownItemsInitialized = false;

        private static List<ESelectChoice> choicesHeatGenerators;
        private static List<ESelectChoice> choicesStorages;
        private static List<ESelectChoice> choicesAirings;
        private static List<ESelectChoice> choicesHeatingSystem;

        /// <summary>
        /// Built once, when the class is initialized: four choices pairing InstComponentType values
        /// with labels from DBModule.GetString, in the order heating system, heat generator,
        /// storage, air system.
        /// </summary>
        static ESelectChoice[] instComponentTypeChoices
            = new ESelectChoice[] {
                        new ESelectChoice(DBModule.InstComponentType.HeatingSystem, DBModule.GetString("Installations")),
                        new ESelectChoice(DBModule.InstComponentType.HeatGenerator, DBModule.GetString("HeatGenerator")),
                        new ESelectChoice(DBModule.InstComponentType.Storage, DBModule.GetString("HeatStorage")),
                        new ESelectChoice(DBModule.InstComponentType.Airing, DBModule.GetString("AirSystem"))
                    };

        private System.Windows.Forms.Timer tmrSearch;
        private DBModule.InstComponentType currentInstComponentType;
        private EInstallationComponentTypes currentInstComponentSubType;
        /// <summary>
        /// Static, so one dialog instance is shared across all forms.
        /// </summary>
        private static FormSelectTauD65 formSelectTauD65;
        private static bool showHeatCapacityInConstructionDetails;
        private ContextMenuStrip cmsSelectDB;
        private FormDBVersion formDBVersion;
        private static bool startupInfoInitialised;
        public static string initialDetailsPageSubFormId;
        private static bool doPersistencyIOWithinDBModule;

        bool updateDB = false;
        /// <summary>
        /// Instance field initializers run before the constructor body, so these texts are
        /// localized once per form. The ConstructionMode setter picks one of these two strings as
        /// the combo box item.
        /// </summary>
        string fullConstr = ELoc.Get("DBModule.fullConstr", "vollständige Konstruktionen");
        string partialConstr = ELoc.Get("DBModule.partialConstr", "Teilkonstruktionen");
        public bool comboBoxesEnabled = true;
        /// <summary>
        /// DateTime.MinValue is the earliest representable time and is the default here.
        /// </summary>
        public DateTime dontOpenBefore = DateTime.MinValue;
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        string lastSearchString = string.Empty;
        int clickedDataId = -1;
        /// <summary>
        /// None until a task is started.
        /// </summary>
        DBModule.RunningTask runningTask = DBModule.RunningTask.None;

        #region Methods

        /// <summary>
        /// Static, so every form showing the same entity shares one auto-complete collection.
        /// </summary>
        private static readonly Dictionary<Entities, AutoCompleteStringCollection> autoCompleteStrings
            = new Dictionary<Entities, AutoCompleteStringCollection>();
        /// <summary>
        /// Static caches shared by all instances; none of them has an initializer here except
        /// _selectionLists, so the others start as null.
        /// </summary>
        private static Dictionary<int, List<DBModule.Component>> dictOfComponentLists;
        private static DataTable _colorTable;//1.18
        private static DataTable applicationsTable;
        internal static Dictionary<string, DataTable> materialsTypesTable;
        internal static DataTable fireProtectionTable;

        /// <summary>
        /// Static readonly: the dictionary object is never replaced, but its entries can still be
        /// added and removed.
        /// </summary>
        private static readonly Dictionary<int, DataTable> _selectionLists = new Dictionary<int, DataTable>();

        private bool formLoading;
        private bool closed;
        /// <summary>
        /// Static switch with a default of false.
        /// </summary>
        public static bool throwErrorForNonExistentDB = false;

        public static bool keepCatalogPosition;
        public static bool storeCatalogPositionInFile;
        public static string positionsFileName;
        /// <summary>
        /// Static, so catalog positions are shared across instances; keepCatalogPosition and
        /// storeCatalogPositionInFile are the switches for this state.
        /// </summary>
        private static DBModule.CatalogPositions catalogPositions;
        private static bool startupInfoCalledFirstTime;

        /// <summary>
        /// One update argument object for each database: main, EPass, KF and Geo.
        /// </summary>
        private ZENTEFEN.Database.Tools.DBUpdateArgs updateArgsMain;
        private ZENTEFEN.Database.Tools.DBUpdateArgs updateArgsEPass;
        private ZENTEFEN.Database.Tools.DBUpdateArgs updateArgsKF;
        private ZENTEFEN.Database.Tools.DBUpdateArgs updateArgsGeo;
        /// <summary>
        /// Static, so the choice persists across instances.
        /// </summary>
        private static bool dbMainSelectedForAdminMode = false;

        /// <summary>
        /// Reads one table and turns failures into message boxes, returning null instead of
        /// throwing. Callers must check for null. Only DatabaseTools.DatabaseException shows
        /// messages; any other exception is caught silently and also gives null.
        /// </summary>
        public static DataTable ReadDataTableAndHandleExceptions(string dbFileName, string sql)
        {
            DataTable dataTable = null;

            try
            {
                // Passes false as the third argument to GetDataTable; every exception from the
                // read is handled by the catch blocks below.
                dataTable = DatabaseTools.GetDataTable(dbFileName, sql, false);
            }
            catch(DatabaseTools.DatabaseException ex)
            {
                // A missing database shows two boxes: first this one with the path, then the
                // general message box after the chain below.
                if (ex is DatabaseTools.DatabaseNotFoundException)
                {
                    MessageBox.Show(string.Format(
                        ELoc.Get("Database.DatabaseNotFoundException", "Die Datenbank konnte nicht gefunden werden.\n({0})")
                      , ((DatabaseTools.DatabaseNotFoundException)ex).DBPath));
                }
                else if (ex is DatabaseTools.DatabaseOpenException || ex is DatabaseTools.DatabaseReadException)
                {
                }

                // The text starts with the exception's own message.
                string msg = ex.Message;

                // Adds up to two levels of inner exceptions. Example: outer A, inner B,
                // inner-inner C gives "A\nInnerException: B\nInnerException2: C"; a third inner
                // level is not shown.
                if (ex.InnerException != null)
                {
                    msg += "\nInnerException: " + ex.InnerException.Message;
                    if (ex.InnerException.InnerException != null)
                    {
                        msg += "\nInnerException2: " + ex.InnerException.InnerException.Message;
                    }
                }

                // Shown for every DatabaseException, including the missing-database case that
                // already had its own box.
                MessageBox.Show(msg);
            }
            catch (Exception)
            {
            }
            // Null when either catch block ran, because dataTable is only assigned by a successful
            // read.
            return dataTable;
        }

        /// <summary>
        /// Static switches shared by all instances; restoreSplitter is public and defaults to true.
        /// </summary>
        private static bool LegacySettingsInitialized = false;
        private static bool usePersistency = false;
        public static bool restoreSplitter = true;
        #endregion//Methods

        #region Controls
        /// <summary>
        /// Public, so outside code can reach this panel directly.
        /// </summary>
        public Panel mainPanel;
        private SplitContainer splitContainerLR;
        private SplitContainer splitContainerOU;
        private TabControl tabControl1;
        private TabPage tabPage1;
        /// <summary>
        /// The constructor hands this tree view to catalogsInfo.
        /// </summary>
        private ZENTEFEN.Controls.ETreeView tvwCatalogs;
        private Label label1;
        private TabPage tabPage3;
        private Label label2;
        /// <summary>
        /// The constructor adds six icons to this list after InitializeComponent.
        /// </summary>
        private ImageList imlTreeView;
        private RadioButton rbtnEn;
        private RadioButton rbtnDe;
        private Label label3;
        private MenuStrip menuStrip1;
        /// <summary>
        /// The DataId getter reads the selected row from this grid, and the hint label is centred
        /// over it.
        /// </summary>
        private DataGridView dgvMain;
        private System.Windows.Forms.Timer tmrTreeView;
        private ContextMenuStrip ctxMenuStripDragDrop;
        private ToolStripMenuItem menuItemMoveTo;
        private ToolStripMenuItem menuItemCopyTo;
        private GroupBox groupBox1;
        private ContextMenuStrip ctxMenuStripTreeViewNode;
        private ToolStripMenuItem menuItemRename;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItemCopy;
        private ToolStripMenuItem menuItemInsert;
        private ToolStripMenuItem menuItemDelete;
        private ToolStripMenuItem menuItemTranslate;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem menuItemProperties;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem menuItemExpandCollapse;
        private ToolStripMenuItem menuItemNewCatalog;
        private ContextMenuStrip ctxMenuStripDataGridView;
        private ToolStripMenuItem menuItemAddEntry;
        private ToolStripMenuItem menuItemTranslateEntry;
        private ToolStripMenuItem menuItemExportXml;
        private ToolStripMenuItem menuItemImportVDI3805;
        private ToolStripMenuItem menuItemCopyEntry;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem menuItemEntryProperties;
        private ToolStripMenuItem menuItemDeleteEntry;
        private ToolStripSeparator toolStripSeparator5;
        private TextBox textBox1;
        private ToolStrip toolStrip1;
        private ToolStripButton btnNewCatalog;
        private ToolStripButton btnCatalogProperties;
        private ToolStripButton btnDeleteCatalog;
        private ToolStripButton btnCopyCatalog;
        private ToolStripButton btnInsertIntoCatalog;
        private ToolStrip toolStrip2;
        private ToolStripButton btnNewEntry;
        private ToolStripButton btnNewCompoundMaterial;
        private ToolStripButton btnEntryProperties;
        private ToolStripButton btnDeleteEntry;
        private ToolStripButton btnCopyEntry;
        private ToolStripButton btnInsertEntry;
        private ToolStrip toolStrip3;
        private ToolStripSplitButton btnUndo;
        private ToolStripSplitButton btnRedo;
        private ToolStripTextBox tbSearch;
        private ToolStripButton btnSearch;
        private ToolStripButton btnAll;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripSeparator toolStripSeparator9;
        private SplitContainer splitContainer1;
        /// <summary>
        /// strSearchCraftsComponents reads this combo's SelectedValue for the crafts filter of
        /// constructions and the energy-source filter.
        /// </summary>
        private ComboBox cmbGewerk;
        /// <summary>
        /// strSearchCraftsComponents reads this combo's SelectedValue for the components filter and
        /// for the subtype of installation components.
        /// </summary>
        private ComboBox cmbBauteil;
        private TableLayoutPanel tableLayoutPanelCraftsComponents;
        private Label label4;
        private Label label5;
        private TabPage tabPage4;
        private ToolStripLabel lblEntryCount;
        private ToolStripLabel toolStripLabel1;
        private ToolStripButton btnInsertEntryAsCopy;
        private Button button6;
        private Button button5;
        private Button button4;
        private Button button3;
        private CheckBox checkBox1;
        /// <summary>
        /// The pickMode setter expands or collapses this container's second panel.
        /// </summary>
        private SplitContainer splitContainer2;
        private Button btnCancel;
        /// <summary>
        /// The edbObj setter enables this button in pick mode only when an object is set.
        /// </summary>
        private Button btnPick;
        private ToolStripButton btnSelectDB;
        private ToolStripButton btnDBVersion;
        private ToolStripButton btnLcaImport;
        private ToolStripMenuItem menuItemInsertAsCopy;
        private ToolStripButton btnCopyNew;
        private ToolStripButton btnRemoveEntry;
        private Button button1;
        private ToolStripMenuItem menuItemRemoveEntry;
        private ToolStripMenuItem menuItemCopyEntryNew;
        private Button button2;
        private Panel panelHide;
        private ToolStripDropDownButton menuEntities;
        private ToolStripMenuItem menuMaterials;
        private ToolStripMenuItem menuConstructions;
        private ToolStripMenuItem menuClimates;
        private ToolStripMenuItem menuWindows;
        private ToolStripMenuItem menuEnergySources;
        private ToolStripMenuItem menuInstComponents;
        private ToolStripMenuItem menuGlazings;
        private ToolStripButton btnVisibility;
        private System.Windows.Forms.Timer tmrDataGridView;
        private BackgroundWorker backgroundWorker1;
        private ToolStripComboBox toolStripComboBox1;
        /// <summary>
        /// The ConstructionMode setter selects one of the two localized mode texts in this combo
        /// box.
        /// </summary>
        private ToolStripComboBox cmbConstructionMode;
        private ToolStripMenuItem menuItemCopyNewLang;
        private ToolStripMenuItem menuItemSearchReplace;
        private ToolStripMenuItem menuItemSetMaterialCategory;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton btnImportWufiMaterial;
        private IContainer components = null;
        #endregion
    }
}
