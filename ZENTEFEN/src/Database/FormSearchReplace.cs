/*
 * Replaces a piece of text in the current-language names of given entries and shows the result
 * beforehand. The caller sets langTable and dataIds; every change of the search text, the
 * replacement or the case option calls RefreshPreview, which reads the names from the database
 * again and lists only those that Replace would change. "Replace all" rebuilds that list, runs one
 * UPDATE per row, clears the list and empties the cache of each entity whose text table is
 * langTable. Names in other languages and entries outside dataIds are not changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Sucht einen Text in den Namen (Spalte Name von langTable, aktuelle Sprache) der Einträge dataIds und
    /// ersetzt ihn. Die Vorschau zeigt die betroffenen Namen vorher und nachher.
    /// </summary>
    public class FormSearchReplace : Form
    {
        /// <summary>Tabelle der Texte, z.B. "Materials_Lang"</summary>
        public string langTable;
        /// <summary>die Einträge, in deren Namen gesucht wird</summary>
        public List<int> dataIds;

        private readonly TextBox tbSearch = new TextBox();
        private readonly TextBox tbReplace = new TextBox();
        private readonly CheckBox chkMatchCase = new CheckBox();
        private readonly DataGridView dgvPreview = new DataGridView();
        private readonly Label lblResult = new Label();
        /// <summary>
        /// Rows hold DataId, the current name and the name after replacement; the grid is bound to
        /// it and btnReplace_Click writes from it.
        /// </summary>
        private readonly DataTable preview = new DataTable();

        public FormSearchReplace()
        {
            Text = ELoc.Get("DBModule.FormSearchReplace.Title", "Suchen und Ersetzen");
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(600, 400);

            preview.Columns.Add("DataId", typeof(int));
            preview.Columns.Add("Name", typeof(string));
            preview.Columns.Add("NewName", typeof(string));

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // Rows 0 to 2 (search, replace, case option) size to their content, row 3 with the
            // grid takes the remaining height, and rows 4 and 5 hold the result label and the
            // buttons.
            for (int i = 0; i < 3; i++)
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            tbSearch.Name = "tbSearch";
            tbReplace.Name = "tbReplace";
            tbSearch.Dock = tbReplace.Dock = DockStyle.Fill;
            tbSearch.TextChanged += (s, e) => RefreshPreview();
            tbReplace.TextChanged += (s, e) => RefreshPreview();
            layout.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = ELoc.Get("DBModule.FormSearchReplace.Search", "Suchen nach:") }, 0, 0);
            layout.Controls.Add(tbSearch, 1, 0);
            layout.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = ELoc.Get("DBModule.FormSearchReplace.Replace", "Ersetzen durch:") }, 0, 1);
            layout.Controls.Add(tbReplace, 1, 1);
            chkMatchCase.Name = "chkMatchCase";
            chkMatchCase.AutoSize = true;
            chkMatchCase.Text = ELoc.Get("DBModule.FormSearchReplace.MatchCase", "Groß-/Kleinschreibung beachten");
            chkMatchCase.CheckedChanged += (s, e) => RefreshPreview();
            layout.Controls.Add(chkMatchCase, 1, 2);

            dgvPreview.Name = "dgvPreview";
            dgvPreview.Dock = DockStyle.Fill;
            dgvPreview.ReadOnly = true;
            dgvPreview.AllowUserToAddRows = dgvPreview.AllowUserToDeleteRows = false;
            dgvPreview.RowHeadersVisible = false;
            dgvPreview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // After each binding the DataId column is hidden and the other two get localized
            // headers; the columns are found by the names given to preview.
            dgvPreview.DataBindingComplete += (s, e) =>
            {
                dgvPreview.Columns["DataId"].Visible = false;
                dgvPreview.Columns["Name"].HeaderText = ELoc.Get("DBModule.FormSearchReplace.Before", "Name bisher");
                dgvPreview.Columns["NewName"].HeaderText = ELoc.Get("DBModule.FormSearchReplace.After", "Name neu");
            };
            dgvPreview.DataSource = preview;
            layout.Controls.Add(dgvPreview, 0, 3);
            layout.SetColumnSpan(dgvPreview, 2);

            lblResult.Name = "lblResult";
            lblResult.AutoSize = true;
            layout.Controls.Add(lblResult, 0, 4);
            layout.SetColumnSpan(lblResult, 2);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            var btnClose = new Button { Text = ELoc.Get("DBModule.FormCopyNewLang.Close", "Schließen"), DialogResult = DialogResult.Cancel };
            var btnReplace = new Button { Name = "btnReplace", Text = ELoc.Get("DBModule.FormSearchReplace.ReplaceAll", "Alle ersetzen"), AutoSize = true };
            btnReplace.Click += btnReplace_Click;
            buttons.Controls.Add(btnClose);
            buttons.Controls.Add(btnReplace);
            layout.Controls.Add(buttons, 0, 5);
            layout.SetColumnSpan(buttons, 2);

            Controls.Add(layout);
            CancelButton = btnClose;
        }

        private string Replace(string name)
        {
            // The search text is escaped so it matches literally, and each "$" in the replacement
            // is doubled so it is inserted literally: replacing "Beton" with "$1 Beton" yields "$1
            // Beton", not a group reference. Without the case option "beton" also matches "Beton"
            // and "BETON". Every occurrence in the name is replaced.
            return Regex.Replace(name, Regex.Escape(tbSearch.Text), tbReplace.Text.Replace("$", "$$"),
                chkMatchCase.Checked ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        private void RefreshPreview()
        {
            // The list is cleared first, so an empty search or missing entries leave it empty.
            preview.Rows.Clear();
            // An empty search text stops here, since an empty pattern would match at every
            // position of every name.
            if (string.IsNullOrEmpty(tbSearch.Text) || dataIds == null || dataIds.Count == 0)
                return;
            // One query runs per call, i.e. on every keystroke; names are read for
            // DBSettings.langId only and sorted by name.
            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT DataId, Name FROM " + langTable + " WHERE LangId = "
                + DatabaseTools.ConvertToDBString(DBSettings.langId) + " AND DataId IN ( " + string.Join(", ", dataIds) + " ) ORDER BY Name", true);
            if (dt == null)
                return;
            foreach (DataRow row in dt.Rows)
            {
                string name = row["Name"].ToString();
                string newName = Replace(name);
                // Names without a match are left out, so the list and the later UPDATEs cover only
                // names that actually change.
                if (newName != name)
                    preview.Rows.Add(Convert.ToInt32(row["DataId"]), name, newName);
            }
        }

        private void btnReplace_Click(object sender, EventArgs e)
        {
            // The list is rebuilt from the database right before writing, so the UPDATEs use the
            // current text boxes and the names as stored now.
            RefreshPreview();
            var statements = new List<string>();
            // Each UPDATE targets one DataId in the current language and sets the complete new
            // name.
            foreach (DataRow row in preview.Rows)
                statements.Add("UPDATE " + langTable + " SET Name = " + DatabaseTools.ConvertToDBString(row["NewName"])
                    + " WHERE LangId = " + DatabaseTools.ConvertToDBString(DBSettings.langId) + " AND DataId = " + DatabaseTools.ConvertToDBString(row["DataId"]));
            // With nothing to replace no statement is run, and the message reports 0.
            if (statements.Count > 0)
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, statements.ToArray());
            lblResult.Text = string.Format(ELoc.Get("DBModule.FormSearchReplace.Result", "{0} Namen ersetzt."), statements.Count);
            // Clearing the list leaves the grid empty until the next edit of the search fields
            // builds a new preview.
            preview.Rows.Clear();
            foreach (Entities entity in Enum.GetValues(typeof(Entities)))
            {
                Entity e2 = DBSettings.GetEntity(entity);
                // An entity counts as affected when its TableName plus "_Lang" equals langTable,
                // e.g. TableName "Materials" for "Materials_Lang"; the cache of each such entity
                // is emptied after the update.
                if (e2 != null && e2.TableName + "_Lang" == langTable)
                    DBTools.EmptyCache(entity);
            }
        }
    }
}
