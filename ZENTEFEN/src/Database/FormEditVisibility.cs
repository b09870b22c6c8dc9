/*
 * Lets an administrator set, per program, which catalogs of one entity are visible. The
 * constructor builds a checkable tree of the entity's catalogs and a drop-down of the programs
 * from the main database; each change of program calls ReadVisibility, which ticks the catalogs
 * stored as visible in the entity's database. The save button calls WriteVisibility, which
 * replaces the Visibility row of every catalog in the tree for the chosen program with its current
 * tick state. ProgramId is -1 while no program is selected; then reading ticks nothing and writing
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Sichtbarkeitssteuerung (Administration): welche Kataloge der Entität ein Programm (Tabelle Programs) zeigt.
    /// Häkchen = sichtbar; "Speichern" schreibt die Tabelle Visibility für das gewählte Programm.
    /// </summary>
    public class FormEditVisibility : Form
    {
        private readonly Entities entity;
        private readonly ComboBox cmbProgram = new ComboBox();
        private readonly TreeView tvwCatalogs = new TreeView();
        private readonly Label lblResult = new Label();

        public FormEditVisibility(Entities entity)
        {
            this.entity = entity;
            Text = ELoc.Get("DBModule.FormDBModule.tsiVisibility", "Sichtbarkeitssteuerung");
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 520);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            cmbProgram.Name = "cmbProgram";
            cmbProgram.Dock = DockStyle.Fill;
            // DropDownList allows only the listed programs, so ProgramId comes from the bound
            // table or is -1.
            cmbProgram.DropDownStyle = ComboBoxStyle.DropDownList;
            layout.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = ELoc.Get("DBModule.FormEditVisibility.Program", "Programm:") }, 0, 0);
            layout.Controls.Add(cmbProgram, 1, 0);

            tvwCatalogs.Name = "tvwCatalogs";
            tvwCatalogs.Dock = DockStyle.Fill;
            tvwCatalogs.CheckBoxes = true;
            layout.Controls.Add(tvwCatalogs, 0, 1);
            layout.SetColumnSpan(tvwCatalogs, 2);

            lblResult.Name = "lblResult";
            lblResult.AutoSize = true;
            layout.Controls.Add(lblResult, 0, 2);
            layout.SetColumnSpan(lblResult, 2);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            var btnClose = new Button { Text = ELoc.Get("DBModule.FormCopyNewLang.Close", "Schließen"), DialogResult = DialogResult.Cancel };
            var btnSave = new Button { Name = "btnSave", Text = ELoc.Get("DBModule.FormEditVisibility.Save", "Speichern"), AutoSize = true };
            btnSave.Click += (s, e) => WriteVisibility();
            buttons.Controls.Add(btnClose);
            buttons.Controls.Add(btnSave);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            CancelButton = btnClose;

            // The global showAllCatalogs flag is switched on only while the tree is filled and put
            // back in finally, even if filling throws, so the fill runs with the flag on whatever
            // its previous value.
            bool showAll = DBModule.showAllCatalogs;
            DBModule.showAllCatalogs = true;
            try
            {
                DBTools.FillTreeViewFromDB(new CatalogsInfo { treeView = tvwCatalogs }, entity);
            }
            finally
            {
                DBModule.showAllCatalogs = showAll;
            }
            // ExpandAll shows every catalog, so each one can be ticked without opening its parent.
            tvwCatalogs.ExpandAll();

            // Programs come from the main database, not from the entity's database that holds
            // Visibility; a null result leaves the list empty.
            DataTable programs = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT ProgramsId, Name FROM Programs ORDER BY ProgramsId", true);
            if (programs != null)
            {
                cmbProgram.DisplayMember = "Name";
                cmbProgram.ValueMember = "ProgramsId";
                cmbProgram.DataSource = programs;
            }
            // The handler is attached after the binding, so change events raised while binding do
            // not reach ReadVisibility, and the first read happens once through the explicit call
            // below.
            cmbProgram.SelectedIndexChanged += (s, e) => ReadVisibility();
            ReadVisibility();
        }

        private int ProgramId
        {
            // A null SelectedValue, e.g. with an empty program list, maps to -1, which both
            // ReadVisibility and WriteVisibility treat as no program.
            get { return cmbProgram.SelectedValue == null ? -1 : Convert.ToInt32(cmbProgram.SelectedValue); }
        }

        private void ReadVisibility()
        {
            lblResult.Text = "";
            var visible = new HashSet<int>();
            // Only rows with IsVisible set count; a catalog with no row for the program, or with
            // IsVisible false, is shown unticked.
            if (ProgramId >= 0)
            {
                DataTable dt = DatabaseTools.GetDataTable(DBTools.GetDBFileName(entity), "SELECT CatalogsId FROM Visibility WHERE IsVisible AND ProgramsId = "
                    + DatabaseTools.ConvertToDBString(ProgramId), true);
                if (dt != null)
                    foreach (DataRow row in dt.Rows)
                        visible.Add(Convert.ToInt32(row["CatalogsId"]));
            }
            // Every node at any depth is set, so ticks from the previously shown program do not
            // remain; each node's Tag must be a Catalog.
            foreach (TreeNode node in DBTools.GetAllTreeNodes(tvwCatalogs.Nodes))
                node.Checked = visible.Contains(((Catalog)node.Tag).catalogsId);
        }

        private void WriteVisibility()
        {
            // Without a selected program nothing is written and lblResult keeps its text.
            if (ProgramId < 0)
                return;
            string program = DatabaseTools.ConvertToDBString(ProgramId);
            var statements = new List<string>();
            int count = 0;
            // Every catalog in the tree gets its old row deleted and a new one inserted, so the
            // program ends with one row per listed catalog, ticked or not; catalogs not in the
            // tree keep their rows.
            foreach (TreeNode node in DBTools.GetAllTreeNodes(tvwCatalogs.Nodes))
            {
                string id = DatabaseTools.ConvertToDBString(((Catalog)node.Tag).catalogsId);
                statements.Add("DELETE FROM Visibility WHERE ProgramsId = " + program + " AND CatalogsId = " + id);
                // The DELETE comes before the INSERT of the same pair, so a row saved earlier is
                // replaced rather than duplicated.
                statements.Add("INSERT INTO Visibility ( ProgramsId, CatalogsId, IsVisible ) VALUES ( " + program + ", " + id + ", "
                    + DatabaseTools.ConvertToDBBool(node.Checked) + " )");
                // Only ticked catalogs are counted; 12 catalogs with 5 ticked give 24 statements
                // and the message "5".
                if (node.Checked)
                    count++;
            }
            DatabaseTools.DBExecuteNonQuery(DBTools.GetDBFileName(entity), statements.ToArray());
            lblResult.Text = string.Format(ELoc.Get("DBModule.FormEditVisibility.Saved", "Gespeichert: {0} Kataloge sichtbar."), count);
        }
    }
}
