using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    public partial class DBModule
    {
        /// <summary>
        /// Erzeugt die Steuerelemente des DBModuls und verbindet ihre Ereignisse.
        /// Aufbau: mainPanel (wird von DBApp in eigene Fenster umgehängt) mit splitContainer2 (oben der Inhalt, unten
        /// die Schaltflächen des Auswahlmodus); darin splitContainerLR (links Katalogbaum mit toolStrip1, rechts
        /// splitContainerOU: oben toolStrip2, toolStrip3 und splitContainer1 mit Gewerk/Bauteil und Tabelle, unten
        /// die Details-Seite).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainPanel = new Panel();
            this.splitContainer2 = new SplitContainer();
            this.splitContainerLR = new SplitContainer();
            this.splitContainerOU = new SplitContainer();
            this.splitContainer1 = new SplitContainer();
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage3 = new TabPage();
            this.tabPage4 = new TabPage();
            this.tvwCatalogs = new ZENTEFEN.Controls.ETreeView();
            this.imlTreeView = new ImageList(this.components);
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.rbtnDe = new RadioButton();
            this.rbtnEn = new RadioButton();
            this.textBox1 = new TextBox();
            this.menuStrip1 = new MenuStrip();
            this.groupBox1 = new GroupBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.button3 = new Button();
            this.button4 = new Button();
            this.button5 = new Button();
            this.button6 = new Button();
            this.checkBox1 = new CheckBox();
            this.dgvMain = new DataGridView();
            this.panelHide = new Panel();
            this.tableLayoutPanelCraftsComponents = new TableLayoutPanel();
            this.label4 = new Label();
            this.label5 = new Label();
            this.cmbGewerk = new ComboBox();
            this.cmbBauteil = new ComboBox();
            this.btnPick = new Button();
            this.btnCancel = new Button();
            this.tmrTreeView = new Timer(this.components);
            this.tmrDataGridView = new Timer(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();

            this.toolStrip1 = new ToolStrip();
            this.btnNewCatalog = new ToolStripButton();
            this.btnCatalogProperties = new ToolStripButton();
            this.btnDeleteCatalog = new ToolStripButton();
            this.btnCopyCatalog = new ToolStripButton();
            this.btnInsertIntoCatalog = new ToolStripButton();

            this.toolStrip2 = new ToolStrip();
            this.btnNewEntry = new ToolStripButton();
            this.btnNewCompoundMaterial = new ToolStripButton();
            this.btnCopyNew = new ToolStripButton();
            this.btnEntryProperties = new ToolStripButton();
            this.btnDeleteEntry = new ToolStripButton();
            this.btnRemoveEntry = new ToolStripButton();
            this.btnCopyEntry = new ToolStripButton();
            this.btnInsertEntry = new ToolStripButton();
            this.btnInsertEntryAsCopy = new ToolStripButton();
            this.btnImportWufiMaterial = new ToolStripButton();

            this.toolStrip3 = new ToolStrip();
            this.toolStripLabel1 = new ToolStripLabel();
            this.tbSearch = new SearchTextBox();
            this.btnSearch = new ToolStripButton();
            this.btnAll = new ToolStripButton();
            this.toolStripSeparator6 = new ToolStripSeparator();
            this.cmbConstructionMode = new ToolStripComboBox();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.btnUndo = new ToolStripSplitButton();
            this.btnRedo = new ToolStripSplitButton();
            this.toolStripSeparator8 = new ToolStripSeparator();
            this.menuEntities = new ToolStripDropDownButton();
            this.menuMaterials = new ToolStripMenuItem();
            this.menuConstructions = new ToolStripMenuItem();
            this.menuClimates = new ToolStripMenuItem();
            this.menuWindows = new ToolStripMenuItem();
            this.menuEnergySources = new ToolStripMenuItem();
            this.menuInstComponents = new ToolStripMenuItem();
            this.menuGlazings = new ToolStripMenuItem();
            this.btnVisibility = new ToolStripButton();
            this.btnSelectDB = new ToolStripButton();
            this.btnDBVersion = new ToolStripButton();
            this.btnLcaImport = new ToolStripButton();
            this.toolStripComboBox1 = new ToolStripComboBox();
            this.lblEntryCount = new ToolStripLabel();

            this.ctxMenuStripDragDrop = new ContextMenuStrip(this.components);
            this.menuItemMoveTo = new ToolStripMenuItem();
            this.menuItemCopyTo = new ToolStripMenuItem();

            this.ctxMenuStripTreeViewNode = new ContextMenuStrip(this.components);
            this.menuItemExpandCollapse = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.menuItemNewCatalog = new ToolStripMenuItem();
            this.menuItemCopy = new ToolStripMenuItem();
            this.menuItemInsert = new ToolStripMenuItem();
            this.menuItemInsertAsCopy = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.menuItemRename = new ToolStripMenuItem();
            this.menuItemDelete = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.menuItemProperties = new ToolStripMenuItem();
            this.menuItemTranslate = new ToolStripMenuItem();
            this.menuItemCopyNewLang = new ToolStripMenuItem();
            this.menuItemSearchReplace = new ToolStripMenuItem();
            this.menuItemImportVDI3805 = new ToolStripMenuItem();
            this.toolStripSeparator9 = new ToolStripSeparator();
            this.menuItemSetMaterialCategory = new ToolStripMenuItem();

            this.ctxMenuStripDataGridView = new ContextMenuStrip(this.components);
            this.menuItemAddEntry = new ToolStripMenuItem();
            this.menuItemCopyEntryNew = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.menuItemDeleteEntry = new ToolStripMenuItem();
            this.menuItemRemoveEntry = new ToolStripMenuItem();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.menuItemCopyEntry = new ToolStripMenuItem();
            this.menuItemEntryProperties = new ToolStripMenuItem();
            this.menuItemTranslateEntry = new ToolStripMenuItem();
            this.toolStripSeparator10 = new ToolStripSeparator();
            this.menuItemExportXml = new ToolStripMenuItem();

            this.mainPanel.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.splitContainerLR.Panel1.SuspendLayout();
            this.splitContainerLR.Panel2.SuspendLayout();
            this.splitContainerLR.SuspendLayout();
            this.splitContainerOU.Panel1.SuspendLayout();
            this.splitContainerOU.Panel2.SuspendLayout();
            this.splitContainerOU.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanelCraftsComponents.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.ctxMenuStripDragDrop.SuspendLayout();
            this.ctxMenuStripTreeViewNode.SuspendLayout();
            this.ctxMenuStripDataGridView.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).BeginInit();
            this.SuspendLayout();
            // 
            // imlTreeView (Bilder in DBModule())
            // 
            this.imlTreeView.ColorDepth = ColorDepth.Depth32Bit;
            this.imlTreeView.ImageSize = new Size(16, 16);
            // 
            // tmrTreeView: klappt beim Ziehen den Katalog unter der Maus auf
            // 
            this.tmrTreeView.Interval = 1000;
            this.tmrTreeView.Tick += new System.EventHandler(this.tmrTreeView_Tick);
            // 
            // tmrDataGridView: zeigt nach dem Blättern mit der Tastatur die Details
            // 
            this.tmrDataGridView.Interval = 500;
            this.tmrDataGridView.Tick += new System.EventHandler(this.tmrDataGridView_Tick);
            // 
            // toolStrip1: Kataloge
            // 
            this.btnNewCatalog.Name = "btnNewCatalog";
            this.btnNewCatalog.Text = "Neuer Katalog";
            this.btnNewCatalog.Click += new System.EventHandler(this.btnNewCatalog_Click);
            this.btnCatalogProperties.Name = "btnCatalogProperties";
            this.btnCatalogProperties.Text = "Eigenschaften";
            this.btnCatalogProperties.Visible = false;
            this.btnCatalogProperties.Click += new System.EventHandler(this.btnCatalogProperties_Click);
            this.btnDeleteCatalog.Name = "btnDeleteCatalog";
            this.btnDeleteCatalog.Text = "Löschen";
            this.btnDeleteCatalog.Click += new System.EventHandler(this.btnDeleteCatalog_Click);
            this.btnCopyCatalog.Name = "btnCopyCatalog";
            this.btnCopyCatalog.Text = "Kopieren";
            this.btnCopyCatalog.Click += new System.EventHandler(this.btnCopyCatalog_Click);
            this.btnInsertIntoCatalog.Name = "btnInsertIntoCatalog";
            this.btnInsertIntoCatalog.Text = "Einfügen";
            this.btnInsertIntoCatalog.Click += new System.EventHandler(this.btnInsertIntoCatalog_Click);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.btnNewCatalog, this.btnCatalogProperties, this.btnDeleteCatalog, this.btnCopyCatalog, this.btnInsertIntoCatalog });
            this.toolStrip1.Dock = DockStyle.Top;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.LayoutStyle = ToolStripLayoutStyle.Flow; // wraps instead of hiding buttons in the overflow
            this.toolStrip1.MaximumSize = new Size(0, 36); // one row: Initialize() puts the catalogue tabs at y = 36
            this.toolStrip1.AutoSize = false; // toolStrip_SizeChanged sets its height (that of toolStrip2, at most 36): on Mono its own size and that one took turns without end
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Resize += new System.EventHandler(this.toolStrip1_Resize);
            // 
            // tvwCatalogs (Initialize() verschiebt ihn auf die Registerkarte "Kataloge")
            // 
            this.tvwCatalogs.AllowDrop = true;
            this.tvwCatalogs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tvwCatalogs.HideSelection = false;
            this.tvwCatalogs.ImageList = this.imlTreeView;
            this.tvwCatalogs.Location = new Point(0, 25);
            this.tvwCatalogs.Name = "tvwCatalogs";
            this.tvwCatalogs.Size = new Size(330, 640);
            this.tvwCatalogs.TabIndex = 1;
            this.tvwCatalogs.AfterSelect += new TreeViewEventHandler(this.tvwCatalogs_AfterSelect);
            this.tvwCatalogs.AfterLabelEdit += new NodeLabelEditEventHandler(this.tvwCatalogs_AfterLabelEdit);
            this.tvwCatalogs.ItemDrag += new ItemDragEventHandler(this.tvwCatalogs_ItemDrag);
            this.tvwCatalogs.DragOver += new DragEventHandler(this.tvwCatalogs_DragOver);
            this.tvwCatalogs.DragDrop += new DragEventHandler(this.tvwCatalogs_DragDrop);
            this.tvwCatalogs.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.tvwCatalogs_NodeMouseClick);
            this.tvwCatalogs.KeyDown += new KeyEventHandler(this.tvwCatalogs_KeyDown);
            // 
            // tabControl1, tabPage1/3/4 (Initialize() setzt sie in splitContainerLR.Panel1 ein)
            // 
            this.tabControl1.Name = "tabControl1";
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "Kataloge";
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Text = "Debug";
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Text = "Sonstiges";
            // 
            // Registerkarte "Debug": Entitätenmenü, Sprache, Angaben zum Katalog, letzter SQL-Befehl
            // 
            this.menuStrip1.Dock = DockStyle.Top;
            this.menuStrip1.Name = "menuStrip1";
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 34);
            this.label1.Name = "label1";
            this.label1.Text = "Sprache:";
            this.rbtnDe.AutoSize = true;
            this.rbtnDe.Checked = true;
            this.rbtnDe.Location = new Point(80, 32);
            this.rbtnDe.Name = "rbtnDe";
            this.rbtnDe.Text = "deutsch";
            this.rbtnDe.CheckedChanged += new System.EventHandler(this.rbtnDe_CheckedChanged);
            this.rbtnEn.AutoSize = true;
            this.rbtnEn.Location = new Point(80, 56);
            this.rbtnEn.Name = "rbtnEn";
            this.rbtnEn.Text = "englisch";
            this.rbtnEn.CheckedChanged += new System.EventHandler(this.rbtnEn_CheckedChanged);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 84);
            this.label2.Name = "label2";
            this.label2.Text = "Katalog:";
            this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.Font = new Font(FontFamily.GenericMonospace, 8.25F);
            this.textBox1.Location = new Point(6, 102);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.textBox1.Size = new Size(216, 90);
            this.label3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label3.Location = new Point(6, 200);
            this.label3.Name = "label3";
            this.label3.Size = new Size(216, 60);
            this.tabPage3.Controls.Add(this.menuStrip1);
            // 
            // Registerkarte "Sonstiges": Zeichenarten der Konstruktionsdarstellung, Drucktest
            // 
            this.button3.Location = new Point(6, 20);
            this.button3.Name = "button3";
            this.button3.Size = new Size(200, 23);
            this.button3.Text = "3D-Darstellung";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            this.button4.Location = new Point(6, 49);
            this.button4.Name = "button4";
            this.button4.Size = new Size(200, 23);
            this.button4.Text = "2D-Schichtdarstellung";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            this.button5.Location = new Point(6, 78);
            this.button5.Name = "button5";
            this.button5.Size = new Size(200, 23);
            this.button5.Text = "2D-Konstruktion";
            this.button5.Click += new System.EventHandler(this.button5_Click);
            this.button6.Location = new Point(6, 107);
            this.button6.Name = "button6";
            this.button6.Size = new Size(200, 23);
            this.button6.Text = "Keine Darstellung";
            this.button6.Click += new System.EventHandler(this.button6_Click);
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(6, 136);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Text = "symmetrisch";
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            this.button1.Location = new Point(6, 165);
            this.button1.Name = "button1";
            this.button1.Size = new Size(200, 23);
            this.button1.Text = "Drucktest";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Location = new Point(6, 194);
            this.button2.Name = "button2";
            this.button2.Size = new Size(200, 23);
            this.button2.Text = "Neuen Eintrag bearbeiten";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.groupBox1.Controls.Add(this.button3);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Controls.Add(this.button5);
            this.groupBox1.Controls.Add(this.button6);
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Dock = DockStyle.Top;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(222, 226);
            this.groupBox1.Text = "Konstruktionsdarstellung";
            // 
            // splitContainerLR.Panel1: Katalogbaum
            // 
            this.splitContainerLR.Panel1.Controls.Add(this.tvwCatalogs);
            this.splitContainerLR.Panel1.Controls.Add(this.toolStrip1);
            // 
            // toolStrip2: Einträge
            // 
            this.btnNewEntry.Name = "btnNewEntry";
            this.btnNewEntry.Text = "Neuer Eintrag";
            this.btnNewEntry.Click += new System.EventHandler(this.btnNewEntry_Click);
            this.btnNewCompoundMaterial.Name = "btnNewCompoundMaterial";
            this.btnNewCompoundMaterial.Text = "Neuer Verbundwerkstoff";
            this.btnNewCompoundMaterial.Click += new System.EventHandler(this.btnNewEntry_Click);
            this.btnCopyNew.Name = "btnCopyNew";
            this.btnCopyNew.Text = "Kopie anlegen";
            this.btnCopyNew.Click += new System.EventHandler(this.tsbtnCopyNew_Click);
            this.btnEntryProperties.Name = "btnEntryProperties";
            this.btnEntryProperties.Text = "Ändern";
            this.btnEntryProperties.Click += new System.EventHandler(this.btnEntryProperties_Click);
            this.btnDeleteEntry.Name = "btnDeleteEntry";
            this.btnDeleteEntry.Text = "Löschen";
            this.btnDeleteEntry.Click += new System.EventHandler(this.btnDeleteEntry_Click);
            this.btnRemoveEntry.Name = "btnRemoveEntry";
            this.btnRemoveEntry.Text = "Katalogeintrag entfernen";
            this.btnRemoveEntry.Click += new System.EventHandler(this.btnRemoveEntry_Click);
            this.btnCopyEntry.Name = "btnCopyEntry";
            this.btnCopyEntry.Text = "Kopieren";
            this.btnCopyEntry.Click += new System.EventHandler(this.btnCopyEntry_Click);
            // "Verweis einfügen" hat keinen eigenen Handler: btnInsertIntoCatalog_Click fügt auch einen Eintrag
            // aus der Zwischenablage als Verweis ein (InsertFromClipboardToTreeView).
            this.btnInsertEntry.Name = "btnInsertEntry";
            this.btnInsertEntry.Text = "Verweis Einfügen";
            this.btnInsertEntry.Click += new System.EventHandler(this.btnInsertIntoCatalog_Click);
            this.btnInsertEntryAsCopy.Name = "btnInsertEntryAsCopy";
            this.btnInsertEntryAsCopy.Text = "als Kopie einfügen";
            this.btnInsertEntryAsCopy.Click += new System.EventHandler(this.btnInsertCopyEntry_Click);
            this.btnImportWufiMaterial.Name = "btnImportWufiMaterial";
            this.btnImportWufiMaterial.Text = "WUFI-Baustoff importieren";
            this.btnImportWufiMaterial.Visible = false;
            this.btnImportWufiMaterial.Click += new System.EventHandler(this.BtnImportWufiMaterial_Click);
            this.toolStrip2.Items.AddRange(new ToolStripItem[] {
                this.btnNewEntry, this.btnNewCompoundMaterial, this.btnCopyNew, this.btnEntryProperties,
                this.btnDeleteEntry, this.btnRemoveEntry, this.btnCopyEntry, this.btnInsertEntry,
                this.btnInsertEntryAsCopy, this.btnImportWufiMaterial });
            this.toolStrip2.Dock = DockStyle.Top;
            this.toolStrip2.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip2.LayoutStyle = ToolStripLayoutStyle.Flow;
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Resize += new System.EventHandler(this.toolStrip2_Resize);
            // 
            // toolStrip3: Suche, Konstruktionsart, Rückgängig/Wiederholen, Administration, Anzahl der Einträge
            // 
            this.toolStripLabel1.AutoSize = false;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new Size(90, 22);
            this.toolStripLabel1.Text = "Suchbegriff:";
            this.toolStripLabel1.TextAlign = ContentAlignment.MiddleLeft;
            this.tbSearch.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.tbSearch.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new Size(100, 25);
            this.tbSearch.Leave += new System.EventHandler(this.tstbxSearch_Leave);
            this.tbSearch.KeyDown += new KeyEventHandler(this.tstbxSearch_KeyDown);
            this.btnSearch.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Text = "Suche";
            this.btnSearch.Click += new System.EventHandler(this.tsbtnSearch_Click);
            this.btnAll.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnAll.Name = "btnAll";
            this.btnAll.Text = "Zurücksetzen";
            this.btnAll.Click += new System.EventHandler(this.tsbtnAll_Click);
            this.cmbConstructionMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbConstructionMode.Name = "cmbConstructionMode";
            this.cmbConstructionMode.Size = new Size(190, 25);
            this.btnUndo.Enabled = false;
            this.btnUndo.Name = "btnUndo";
            this.btnUndo.Text = "Undo";
            this.btnUndo.ButtonClick += new System.EventHandler(this.splitbtnUndo_ButtonClick);
            this.btnUndo.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.splitbtnUndo_DropDownItemClicked);
            this.btnRedo.Enabled = false;
            this.btnRedo.Name = "btnRedo";
            this.btnRedo.Text = "Redo";
            this.btnRedo.ButtonClick += new System.EventHandler(this.splitbtnRedo_ButtonClick);
            this.btnRedo.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.splitbtnRedo_DropDownItemClicked);
            this.menuMaterials.Name = "menuMaterials";
            this.menuMaterials.Text = "Baustoffe";
            this.menuConstructions.Name = "menuConstructions";
            this.menuConstructions.Text = "Konstruktionen";
            this.menuClimates.Name = "menuClimates";
            this.menuClimates.Text = "Klima";
            this.menuWindows.Name = "menuWindows";
            this.menuWindows.Text = "Fenster";
            this.menuEnergySources.Name = "menuEnergySources";
            this.menuEnergySources.Text = "Energieträger";
            this.menuInstComponents.Name = "menuInstComponents";
            this.menuInstComponents.Text = "Anlagenkomponenten";
            this.menuGlazings.Name = "menuGlazings";
            this.menuGlazings.Text = "Verglasungen";
            this.menuEntities.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.menuEntities.DropDownItems.AddRange(new ToolStripItem[] {
                this.menuMaterials, this.menuConstructions, this.menuClimates, this.menuWindows,
                this.menuEnergySources, this.menuInstComponents, this.menuGlazings });
            this.menuEntities.Name = "menuEntities";
            this.menuEntities.Text = "Entity";
            this.menuEntities.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.toolStripDropDownButton1_DropDownItemClicked);
            this.btnVisibility.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnVisibility.Name = "btnVisibility";
            this.btnVisibility.Text = "Sichtbarkeitssteuerung";
            this.btnVisibility.Click += new System.EventHandler(this.tsiVisibility_Click);
            this.btnSelectDB.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnSelectDB.Name = "btnSelectDB";
            this.btnSelectDB.Text = "Datenbankauswahl";
            this.btnSelectDB.Click += new System.EventHandler(this.btnSelectDB_Click);
            this.btnDBVersion.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnDBVersion.Name = "btnDBVersion";
            this.btnDBVersion.Text = "Versionskontrolle";
            this.btnDBVersion.Click += new System.EventHandler(this.tsbtnDBVersion_Click);
            this.btnLcaImport.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnLcaImport.Name = "btnLcaImport";
            this.btnLcaImport.Text = "LCA-Import";
            this.btnLcaImport.Click += new System.EventHandler(this.btnLcaImport_Click);
            this.toolStripComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Visible = false;
            this.lblEntryCount.Alignment = ToolStripItemAlignment.Right;
            this.lblEntryCount.Name = "lblEntryCount";
            this.lblEntryCount.Text = "keine Einträge";
            this.toolStrip3.Items.AddRange(new ToolStripItem[] {
                this.toolStripLabel1, this.tbSearch, this.btnSearch, this.btnAll, this.toolStripSeparator6,
                this.cmbConstructionMode, this.toolStripSeparator7, this.btnUndo, this.btnRedo, this.toolStripSeparator8,
                this.menuEntities, this.btnVisibility, this.btnSelectDB, this.btnDBVersion, this.btnLcaImport,
                this.toolStripComboBox1, this.lblEntryCount });
            this.toolStrip3.Dock = DockStyle.Top;
            this.toolStrip3.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.TabIndex = 1;
            // 
            // tableLayoutPanelCraftsComponents: Gewerk/Bauteil (Konstruktionen), Art (Energieträger), Komponente/Typ
            // 
            this.label4.Anchor = AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Name = "label4";
            this.label4.Text = "Gewerk:";
            this.label5.Anchor = AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Name = "label5";
            this.label5.Text = "Bauteil:";
            this.cmbGewerk.Dock = DockStyle.Fill;
            this.cmbGewerk.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbGewerk.Name = "cmbGewerk";
            this.cmbBauteil.Dock = DockStyle.Fill;
            this.cmbBauteil.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbBauteil.Name = "cmbBauteil";
            this.tableLayoutPanelCraftsComponents.AutoSize = true;
            this.tableLayoutPanelCraftsComponents.ColumnCount = 2;
            this.tableLayoutPanelCraftsComponents.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanelCraftsComponents.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelCraftsComponents.RowCount = 2;
            this.tableLayoutPanelCraftsComponents.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelCraftsComponents.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanelCraftsComponents.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanelCraftsComponents.Controls.Add(this.cmbGewerk, 1, 0);
            this.tableLayoutPanelCraftsComponents.Controls.Add(this.label5, 0, 1);
            this.tableLayoutPanelCraftsComponents.Controls.Add(this.cmbBauteil, 1, 1);
            this.tableLayoutPanelCraftsComponents.Dock = DockStyle.Top;
            this.tableLayoutPanelCraftsComponents.Name = "tableLayoutPanelCraftsComponents";
            this.tableLayoutPanelCraftsComponents.Size = new Size(680, 58);
            // 
            // dgvMain: Einträge des Katalogs
            // 
            this.dgvMain.AllowUserToAddRows = false;
            this.dgvMain.AllowUserToDeleteRows = false;
            this.dgvMain.AllowUserToResizeRows = false;
            this.dgvMain.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvMain.BackgroundColor = SystemColors.Window;
            this.dgvMain.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMain.Dock = DockStyle.Fill;
            this.dgvMain.MultiSelect = false;
            this.dgvMain.Name = "dgvMain";
            this.dgvMain.ReadOnly = true;
            this.dgvMain.RowHeadersVisible = false;
            this.dgvMain.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvMain.TabIndex = 0;
            this.dgvMain.CellMouseDown += new DataGridViewCellMouseEventHandler(this.dgvMain_CellMouseDown);
            this.dgvMain.CellMouseUp += new DataGridViewCellMouseEventHandler(this.dgvMain_CellMouseUp);
            this.dgvMain.CellDoubleClick += new DataGridViewCellEventHandler(this.dgvMain_CellDoubleClick);
            this.dgvMain.KeyDown += new KeyEventHandler(this.dgvMain_KeyDown);
            this.dgvMain.KeyUp += new KeyEventHandler(this.dgvMain_KeyUp);
            this.dgvMain.MouseUp += new MouseEventHandler(this.dgvMain_MouseUp);
            // 
            // splitContainer1: oben Gewerk/Bauteil, unten die Tabelle
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanelCraftsComponents);
            this.splitContainer1.Panel1Collapsed = true;
            this.splitContainer1.Panel2.Controls.Add(this.dgvMain);
            this.splitContainer1.Size = new Size(680, 260);
            this.splitContainer1.SplitterDistance = 60;
            this.splitContainer1.TabIndex = 2;
            // 
            // panelHide: verdeckt die Details, wenn die Tabelle leer ist
            // 
            this.panelHide.Dock = DockStyle.Fill;
            this.panelHide.Name = "panelHide";
            this.panelHide.Visible = false;
            // 
            // splitContainerOU: oben Werkzeugleisten und Tabelle, unten die Details-Seite
            // 
            this.splitContainerOU.Dock = DockStyle.Fill;
            this.splitContainerOU.Name = "splitContainerOU";
            this.splitContainerOU.Orientation = Orientation.Horizontal;
            this.splitContainerOU.Panel1.Controls.Add(this.splitContainer1);
            this.splitContainerOU.Panel1.Controls.Add(this.toolStrip3);
            this.splitContainerOU.Panel1.Controls.Add(this.toolStrip2);
            this.splitContainerOU.Panel2.Controls.Add(this.panelHide);
            this.splitContainerOU.Size = new Size(680, 700);
            this.splitContainerOU.SplitterDistance = 310;
            this.splitContainerOU.TabIndex = 0;
            // 
            // splitContainerLR: links Kataloge, rechts Einträge und Details
            // 
            this.splitContainerLR.Dock = DockStyle.Fill;
            this.splitContainerLR.Name = "splitContainerLR";
            this.splitContainerLR.Panel2.Controls.Add(this.splitContainerOU);
            this.splitContainerLR.Size = new Size(1016, 700);
            this.splitContainerLR.SplitterDistance = 370;
            this.splitContainerLR.TabIndex = 0;
            // 
            // btnPick, btnCancel: Auswahlmodus (pickMode)
            // 
            this.btnPick.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnPick.Location = new Point(776, 5);
            this.btnPick.Name = "btnPick";
            this.btnPick.Size = new Size(110, 25);
            this.btnPick.TabIndex = 0;
            this.btnPick.Text = "Auswählen";
            this.btnPick.Click += new System.EventHandler(this.btnPick_Click);
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.Location = new Point(894, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(110, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // splitContainer2: oben der Inhalt, unten die Schaltflächen des Auswahlmodus
            // 
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.FixedPanel = FixedPanel.Panel2;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.splitContainerLR);
            this.splitContainer2.Panel2.Controls.Add(this.btnPick);
            this.splitContainer2.Panel2.Controls.Add(this.btnCancel);
            this.splitContainer2.Size = new Size(1016, 734);
            this.splitContainer2.SplitterDistance = 694;
            this.splitContainer2.TabIndex = 0;
            // 
            // mainPanel: alles Sichtbare (DBApp hängt es in sein eigenes Fenster um)
            // 
            this.mainPanel.Controls.Add(this.splitContainer2);
            this.mainPanel.Dock = DockStyle.Fill;
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new Size(1016, 734);
            this.mainPanel.TabIndex = 0;
            // 
            // ctxMenuStripDragDrop: Katalog/Eintrag hierher verschieben oder kopieren
            // 
            this.menuItemMoveTo.Name = "menuItemMoveTo";
            this.menuItemMoveTo.Text = "hierher verschieben";
            this.menuItemCopyTo.Name = "menuItemCopyTo";
            this.menuItemCopyTo.Text = "hierher kopieren";
            this.ctxMenuStripDragDrop.Items.AddRange(new ToolStripItem[] { this.menuItemMoveTo, this.menuItemCopyTo });
            this.ctxMenuStripDragDrop.Name = "ctxMenuStripDragDrop";
            this.ctxMenuStripDragDrop.ItemClicked += new ToolStripItemClickedEventHandler(this.ctxMenuStripDragDrop_ItemClicked);
            // 
            // ctxMenuStripTreeViewNode: Kontextmenü eines Katalogs
            // 
            this.menuItemExpandCollapse.Name = "menuItemExpandCollapse";
            this.menuItemExpandCollapse.Text = "Erweitern";
            this.menuItemNewCatalog.Name = "menuItemNewCatalog";
            this.menuItemNewCatalog.Text = "Neuer Katalog";
            this.menuItemCopy.Name = "menuItemCopy";
            this.menuItemCopy.Text = "Kopieren";
            this.menuItemInsert.Name = "menuItemInsert";
            this.menuItemInsert.Text = "Einfügen";
            this.menuItemInsertAsCopy.Name = "menuItemInsertAsCopy";
            this.menuItemInsertAsCopy.Text = "Als Kopie einfügen";
            this.menuItemRename.Name = "menuItemRename";
            this.menuItemRename.Text = "Umbenennen";
            this.menuItemDelete.Name = "menuItemDelete";
            this.menuItemDelete.Text = "Löschen";
            this.menuItemProperties.Name = "menuItemProperties";
            this.menuItemProperties.Text = "Eigenschaften";
            this.menuItemTranslate.Name = "menuItemTranslate";
            this.menuItemTranslate.Text = "Übersetzen";
            this.menuItemCopyNewLang.Name = "menuItemCopyNewLang";
            this.menuItemCopyNewLang.Text = "In neue Sprache kopieren";
            this.menuItemSearchReplace.Name = "menuItemSearchReplace";
            this.menuItemSearchReplace.Text = "Suchen und Ersetzen";
            this.menuItemImportVDI3805.Name = "menuItemImportVDI3805";
            this.menuItemImportVDI3805.Text = "VDI 3805 importieren";
            this.menuItemSetMaterialCategory.Name = "menuItemSetMaterialCategory";
            this.menuItemSetMaterialCategory.Text = "Baustoffkategorie";
            this.ctxMenuStripTreeViewNode.Items.AddRange(new ToolStripItem[] {
                this.menuItemExpandCollapse, this.toolStripSeparator1, this.menuItemNewCatalog, this.menuItemCopy,
                this.menuItemInsert, this.menuItemInsertAsCopy, this.toolStripSeparator3, this.menuItemRename,
                this.menuItemDelete, this.toolStripSeparator2, this.menuItemProperties, this.menuItemTranslate,
                this.menuItemCopyNewLang, this.menuItemSearchReplace, this.menuItemImportVDI3805,
                this.toolStripSeparator9, this.menuItemSetMaterialCategory });
            this.ctxMenuStripTreeViewNode.Name = "ctxMenuStripTreeViewNode";
            this.ctxMenuStripTreeViewNode.ItemClicked += new ToolStripItemClickedEventHandler(this.ctxMenuStripTreeViewNode_ItemClicked);
            this.ctxMenuStripTreeViewNode.Closed += new ToolStripDropDownClosedEventHandler(this.ctxMenuStripTreeViewNode_Closed);
            // 
            // ctxMenuStripDataGridView: Kontextmenü eines Eintrags
            // 
            this.menuItemAddEntry.Name = "menuItemAddEntry";
            this.menuItemAddEntry.Text = "Neuer Eintrag";
            this.menuItemCopyEntryNew.Name = "menuItemCopyEntryNew";
            this.menuItemCopyEntryNew.Text = "Kopie anlegen";
            this.menuItemDeleteEntry.Name = "menuItemDeleteEntry";
            this.menuItemDeleteEntry.Text = "Löschen";
            this.menuItemRemoveEntry.Name = "menuItemRemoveEntry";
            this.menuItemRemoveEntry.Text = "Katalogeintrag entfernen";
            this.menuItemCopyEntry.Name = "menuItemCopyEntry";
            this.menuItemCopyEntry.Text = "Kopieren";
            this.menuItemEntryProperties.Name = "menuItemEntryProperties";
            this.menuItemEntryProperties.Text = "Ändern";
            this.menuItemTranslateEntry.Name = "menuItemTranslateEntry";
            this.menuItemTranslateEntry.Text = "Übersetzen";
            this.menuItemExportXml.Name = "menuItemExportXml";
            this.menuItemExportXml.Text = "Als XML exportieren";
            this.ctxMenuStripDataGridView.Items.AddRange(new ToolStripItem[] {
                this.menuItemAddEntry, this.menuItemCopyEntryNew, this.toolStripSeparator4, this.menuItemDeleteEntry,
                this.menuItemRemoveEntry, this.toolStripSeparator5, this.menuItemCopyEntry, this.menuItemEntryProperties,
                this.menuItemTranslateEntry, this.toolStripSeparator10, this.menuItemExportXml });
            this.ctxMenuStripDataGridView.Name = "ctxMenuStripDataGridView";
            this.ctxMenuStripDataGridView.ItemClicked += new ToolStripItemClickedEventHandler(this.ctxMenuStripDataGridView_ItemClicked);
            // 
            // DBModule
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1016, 734);
            this.Controls.Add(this.mainPanel);
            this.Name = "DBModule";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Datenbank";
            this.Load += new System.EventHandler(this.frmDBModule_Load);
            this.Shown += new System.EventHandler(this.DBModule_Shown);

            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).EndInit();
            this.ctxMenuStripDataGridView.ResumeLayout(false);
            this.ctxMenuStripTreeViewNode.ResumeLayout(false);
            this.ctxMenuStripDragDrop.ResumeLayout(false);
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanelCraftsComponents.ResumeLayout(false);
            this.tableLayoutPanelCraftsComponents.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainerOU.Panel1.ResumeLayout(false);
            this.splitContainerOU.Panel1.PerformLayout();
            this.splitContainerOU.Panel2.ResumeLayout(false);
            this.splitContainerOU.ResumeLayout(false);
            this.splitContainerLR.Panel1.ResumeLayout(false);
            this.splitContainerLR.Panel1.PerformLayout();
            this.splitContainerLR.Panel2.ResumeLayout(false);
            this.splitContainerLR.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Suchfeld mit fester Breite (Mono's ToolStripTextBox wünscht sich die Breite 0 und verschwindet).
        /// </summary>
        private class SearchTextBox : ToolStripTextBox
        {
            public override Size GetPreferredSize(Size constrainingSize)
            {
                return new Size(Width, base.GetPreferredSize(constrainingSize).Height);
            }
        }
    }
}
