/*
 * Copies the rows of a language text table for a list of entries from one language id to another.
 * The caller sets langTable and dataIds before showing the dialog; the Copy button checks the two
 * language ids picked or typed in the combo boxes and calls CopyTexts. CopyTexts reads the source
 * rows and the DataIds already present in the target, builds a cloned DataTable with LangId
 * switched to the target, deletes the target rows for the copied ids and writes the table. The
 * number of rows written is shown in lblResult, and the dialog stays open for further copies.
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
    /// Kopiert die Texte (Zeilen von langTable) der Einträge dataIds aus einer Sprache in eine neue Sprache, damit
    /// die Einträge dort sichtbar sind und übersetzt werden können. Vorhandene Texte der Zielsprache bleiben
    /// erhalten, außer "Vorhandene überschreiben" ist gewählt.
    /// </summary>
    public class FormCopyNewLang : Form
    {
        /// <summary>Tabelle der Texte, z.B. "Materials_Lang"</summary>
        public string langTable;
        /// <summary>die zu kopierenden Einträge</summary>
        public List<int> dataIds;

        private readonly ComboBox cmbSource = new ComboBox();
        private readonly ComboBox cmbTarget = new ComboBox();
        private readonly CheckBox chkOverwrite = new CheckBox();
        private readonly Label lblResult = new Label();

        public FormCopyNewLang()
        {
            Text = ELoc.Get("DBModule.FormCopyNewLang.Title", "In neue Sprache kopieren");
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 170);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            cmbSource.Name = "cmbSource";
            cmbTarget.Name = "cmbTarget";
            foreach (var cmb in new[] { cmbSource, cmbTarget })
            {
                cmb.Dock = DockStyle.Fill;
                // Both lists offer the ids of DBSettings.adminLang; the combo boxes keep their
                // default editable style, so an id not in the list can also be typed.
                foreach (var lang in DBSettings.adminLang)
                    cmb.Items.Add(lang.Id);
            }
            // The source defaults to the current language id; the target starts empty.
            cmbSource.Text = DBSettings.langId;
            layout.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = ELoc.Get("DBModule.FormCopyNewLang.Source", "Von Sprache:") }, 0, 0);
            layout.Controls.Add(cmbSource, 1, 0);
            layout.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = ELoc.Get("DBModule.FormCopyNewLang.Target", "In Sprache:") }, 0, 1);
            layout.Controls.Add(cmbTarget, 1, 1);

            chkOverwrite.Name = "chkOverwrite";
            chkOverwrite.AutoSize = true;
            chkOverwrite.Text = ELoc.Get("DBModule.FormCopyNewLang.Overwrite", "Vorhandene Texte überschreiben");
            layout.Controls.Add(chkOverwrite, 1, 2);
            lblResult.Name = "lblResult";
            lblResult.AutoSize = true;
            layout.Controls.Add(lblResult, 1, 3);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            var btnClose = new Button { Text = ELoc.Get("DBModule.FormCopyNewLang.Close", "Schließen"), DialogResult = DialogResult.Cancel };
            var btnCopy = new Button { Name = "btnCopy", Text = ELoc.Get("DBModule.FormCopyNewLang.Copy", "Kopieren"), AutoSize = true };
            btnCopy.Click += btnCopy_Click;
            buttons.Controls.Add(btnClose);
            buttons.Controls.Add(btnCopy);
            layout.Controls.Add(buttons, 0, 4);
            layout.SetColumnSpan(buttons, 2);

            Controls.Add(layout);
            // CancelButton lets Escape close the dialog through btnClose.
            CancelButton = btnClose;
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            string source = cmbSource.Text.Trim();
            string target = cmbTarget.Text.Trim();
            // An empty id or two equal ids are rejected before any database access; blanks were
            // trimmed, so " de" and "de" count as the same.
            if (source.Length == 0 || target.Length == 0 || source == target)
            {
                MessageBox.Show(ELoc.Get("DBModule.FormCopyNewLang.SelectLanguages", "Bitte wählen Sie zwei verschiedene Sprachen."));
                return;
            }
            int count = CopyTexts(source, target, chkOverwrite.Checked);
            lblResult.Text = string.Format(ELoc.Get("DBModule.FormCopyNewLang.Result", "{0} Texte kopiert."), count);
        }

        private int CopyTexts(string source, string target, bool overwrite)
        {
            // With no entries to copy nothing is read and 0 is reported.
            if (dataIds == null || dataIds.Count == 0)
                return 0;
            // The ids form the IN list directly, e.g. 3, 7 and 12 give "3, 7, 12".
            string ids = string.Join(", ", dataIds);
            DataTable sourceRows = DatabaseTools.GetDataTable(DBSettings.strDatabase,
                "SELECT * FROM " + langTable + " WHERE LangId = " + DatabaseTools.ConvertToDBString(source) + " AND DataId IN ( " + ids + " )");
            DataTable targetRows = DatabaseTools.GetDataTable(DBSettings.strDatabase,
                "SELECT DataId FROM " + langTable + " WHERE LangId = " + DatabaseTools.ConvertToDBString(target) + " AND DataId IN ( " + ids + " )");
            // DataIds that already have a text in the target language; they decide which source
            // rows are skipped.
            var existing = new HashSet<int>();
            foreach (DataRow row in targetRows.Rows)
                existing.Add(Convert.ToInt32(row["DataId"]));

            // Clone copies the columns of the source result without its rows, so source rows can
            // be re-added with a changed LangId.
            var copy = sourceRows.Clone();
            // The clone is named after langTable, the table it is written to below.
            copy.TableName = langTable;
            foreach (DataRow row in sourceRows.Rows)
            {
                // Without overwrite, an entry that already has a target text keeps it; e.g. ids 3
                // and 7 with a target text for 7 copy only 3.
                if (!overwrite && existing.Contains(Convert.ToInt32(row["DataId"])))
                    continue;
                // ItemArray carries every column value of the source row, including its DataId;
                // only LangId is changed afterwards.
                DataRow newRow = copy.Rows.Add(row.ItemArray);
                newRow["LangId"] = target;
            }
            // If every entry was skipped, or the source language has no texts for them, nothing is
            // deleted or written.
            if (copy.Rows.Count == 0)
                return 0;
            var statements = new List<string>();
            // One DELETE per copied DataId clears any target row for that id; without overwrite
            // these ids had no target row, so the deletes only matter when overwriting.
            foreach (DataRow row in copy.Rows)
                statements.Add("DELETE FROM " + langTable + " WHERE LangId = " + DatabaseTools.ConvertToDBString(target)
                    + " AND DataId = " + DatabaseTools.ConvertToDBString(row["DataId"]));
            // The deletes must run before the write; in the other order they would remove the rows
            // just written.
            DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, statements.ToArray());
            DatabaseTools.WriteDataTableToDB(DBSettings.strDatabase, copy);
            // The count is the number of rows written, not the number of dataIds.
            return copy.Rows.Count;
        }
    }
}
