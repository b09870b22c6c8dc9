/*
 * Lets the user pick a writable catalog of an entity, or add one new catalog below a selected one.
 * The constructor fills the tree from the database; every selection change runs RefreshButtons,
 * which enables picking and adding according to the catalog in the selected node. A new catalog
 * exists only as a tree node whose Catalog has catalogsId -1 until the caller writes it, and at
 * most one can be added per dialog. After OK, Catalog and RootCatalogsId read the node remembered
 * on the click, falling back to the current selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Auswahl eines beschreibbaren Katalogs der Entität (z.B. das Ziel von "Kopie anlegen", wenn der aktuelle
    /// Katalog schreibgeschützt ist). Ein neuer Katalog kann angelegt werden: dann hat Catalog die catalogsId -1
    /// und der Aufrufer schreibt ihn mit DBModule.WriteCatalogToDB(entity, RootCatalogsId, Catalog).
    /// </summary>
    public class FormSelectCatalog : Form
    {
        private readonly Entities entity;
        private readonly TreeView tvwCatalogs = new TreeView();
        private readonly TextBox tbNewName = new TextBox();
        private readonly Button btnNewCatalog = new Button();
        private readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();
        /// <summary>
        /// The node added with btnNewCatalog, null until then; while it is set, no further catalog
        /// can be added.
        /// </summary>
        private TreeNode newNode;
        /// <summary>
        /// The node selected when OK was clicked; null before that.
        /// </summary>
        private TreeNode selectedNode;

        public FormSelectCatalog(Entities entity, string infoText)
        {
            this.entity = entity;
            Text = ELoc.Get("DBModule.FormSelectCatalog.Title", "Katalog auswählen");
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 460);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var lblInfo = new Label { AutoSize = true, MaximumSize = new Size(400, 0), Text = infoText ?? "" };
            layout.Controls.Add(lblInfo, 0, 0);
            layout.SetColumnSpan(lblInfo, 2);

            tvwCatalogs.Name = "tvwCatalogs";
            tvwCatalogs.Dock = DockStyle.Fill;
            // HideSelection false keeps the selected catalog highlighted while the name box has
            // the focus.
            tvwCatalogs.HideSelection = false;
            tvwCatalogs.AfterSelect += (s, e) => RefreshButtons();
            // A double click picks only when OK is enabled, so it follows the same rules as the
            // button.
            tvwCatalogs.DoubleClick += (s, e) => { if (btnOk.Enabled) btnOk.PerformClick(); };
            layout.Controls.Add(tvwCatalogs, 0, 1);
            layout.SetColumnSpan(tvwCatalogs, 2);

            tbNewName.Name = "tbNewName";
            tbNewName.Dock = DockStyle.Fill;
            tbNewName.Text = ELoc.Get("DBModule.NewCatalogName", "Neuer Katalog");
            layout.Controls.Add(tbNewName, 0, 2);
            btnNewCatalog.Name = "btnNewCatalog";
            btnNewCatalog.AutoSize = true;
            btnNewCatalog.Text = ELoc.Get("DBModule.FormDBModule.btnNewCatalog", "Neuer Katalog");
            btnNewCatalog.Click += btnNewCatalog_Click;
            layout.Controls.Add(btnNewCatalog, 1, 2);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            btnCancel.Text = ELoc.Get("DBModule.FormDBModule.btnCancel", "Abbrechen");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnOk.Name = "btnOk";
            btnOk.Text = ELoc.Get("DBModule.FormDBModule.btnPick", "Auswählen");
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Click += (s, e) => selectedNode = tvwCatalogs.SelectedNode; // the tree may lose its selection when the dialog closes
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOk);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);

            Controls.Add(layout);
            // AcceptButton makes Enter click OK, which also stores selectedNode; while OK is
            // disabled, Enter does nothing.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            DBTools.FillTreeViewFromDB(new CatalogsInfo { treeView = tvwCatalogs }, entity);
            tvwCatalogs.ExpandAll();
            RefreshButtons();
        }

        /// <summary>
        /// Der ausgewählte Katalog (catalogsId -1: neu anzulegen), null wenn keiner ausgewählt ist.
        /// </summary>
        public Catalog Catalog
        {
            get
            {
                // The node stored on OK wins, so the result holds even if the tree lost its
                // selection; before OK the live selection is used, and a node whose Tag is no
                // Catalog gives null.
                TreeNode node = selectedNode ?? tvwCatalogs.SelectedNode;
                return node == null ? null : node.Tag as Catalog;
            }
        }

        /// <summary>
        /// Id des Wurzelkatalogs des ausgewählten Katalogs.
        /// </summary>
        public int RootCatalogsId
        {
            get
            {
                TreeNode node = selectedNode ?? tvwCatalogs.SelectedNode;
                if (node == null)
                    return -1;
                // Walks up to the top node; for a new catalog this is the root of the catalog it
                // was added to. The root's Tag must be a Catalog.
                while (node.Parent != null)
                    node = node.Parent;
                return ((Catalog)node.Tag).catalogsId;
            }
        }

        private static bool IsWritable(Catalog catalog)
        {
            // Write protection is ignored in admin mode; null is never writable.
            return catalog != null && (!catalog.writeProtected || DBSettings.AdminMode);
        }

        private void RefreshButtons()
        {
            Catalog catalog = Catalog;
            // Picking needs a writable catalog with a Parent; catalog.Parent is read only after
            // IsWritable has ruled out null.
            btnOk.Enabled = IsWritable(catalog) && catalog.Parent != null;
            // Adding needs a writable catalog that is already stored (catalogsId 0 or more), so
            // nothing can be added below the unsaved new one, and no new catalog may have been
            // added yet.
            btnNewCatalog.Enabled = IsWritable(catalog) && catalog.catalogsId >= 0 && newNode == null;
        }

        private void btnNewCatalog_Click(object sender, EventArgs e)
        {
            TreeNode parent = tvwCatalogs.SelectedNode;
            string name = tbNewName.Text.Trim();
            if (parent == null || name.Length == 0)
                return;
            // TreeNodeCollection.ContainsKey compares the children's Name keys, ignoring case, so
            // this check finds a duplicate only where a node's Name holds its catalog name.
            if (parent.Nodes.ContainsKey(name))
            {
                MessageBox.Show(ELoc.Get("DBModule.CatalogNameExists", "Der eingegebene Katalogname existiert schon.\nBitte geben Sie einen neuen ein."));
                return;
            }
            // The new Catalog gets -1 as id and the selected node's Catalog as parent; it is not
            // written to the database here.
            newNode = new TreeNode { Tag = new Catalog(-1, (Catalog)parent.Tag, name, DBSettings.AdminMode) };
            parent.Nodes.Add(newNode);
            Catalog.CopyCatalogToTreeNode(newNode);
            parent.Expand();
            tvwCatalogs.SelectedNode = newNode;
            // The new node is now selected, so OK picks it if its parent is writable, while adding
            // is disabled because newNode is set.
            RefreshButtons();
        }
    }
}
