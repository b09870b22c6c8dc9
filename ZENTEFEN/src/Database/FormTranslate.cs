/*
 * A modal grid for editing one name per administration language, either of a catalog or of a
 * database entry. Assigning Catalog or EDBObject selects the target, clears the other and loads
 * the stored names at once. The private properties DBFilename, LangTable, IdColumn and Id then
 * derive file, table, key column and key from whichever is set. The grid is bound to the names
 * table, whose hidden OldName column remembers the loaded value. WriteToDB compares against
 * OldName to issue UPDATE for existing names and INSERT for new languages, and skips unchanged or
 * blank cells; all statements run in one transaction.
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
    /// Übersetzt den Namen eines Katalogs (Catalogs_Lang) oder eines Eintrags (&lt;Tabelle&gt;_Lang) in die
    /// Sprachen der Administration (DBSettings.adminLang). WriteToDB schreibt die geänderten Namen.
    /// </summary>
    public class FormTranslate : Form
    {
        private readonly DataGridView dgvNames = new DataGridView();
        /// <summary>
        /// Backing table of the grid. Name is the editable value and OldName the value read from
        /// the database; OldName holds no string when the language had no row yet.
        /// </summary>
        private readonly DataTable names = new DataTable();
        private Catalog catalog;
        private EDBObject eDBObject;

        public FormTranslate()
        {
            Text = ELoc.Get("DBModule.FormTranslate.Title", "Übersetzen");
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(520, 260);

            names.Columns.Add("LangId", typeof(string));
            names.Columns.Add("Language", typeof(string));
            names.Columns.Add("Name", typeof(string));
            names.Columns.Add("OldName", typeof(string));

            dgvNames.Name = "dgvNames";
            dgvNames.Dock = DockStyle.Fill;
            dgvNames.AllowUserToAddRows = dgvNames.AllowUserToDeleteRows = false;
            dgvNames.RowHeadersVisible = false;
            dgvNames.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // Columns are generated on binding, so their visibility, read-only state and headers
            // can only be set once binding is complete.
            dgvNames.DataBindingComplete += (s, e) =>
            {
                dgvNames.Columns["LangId"].Visible = dgvNames.Columns["OldName"].Visible = false;
                dgvNames.Columns["Language"].ReadOnly = true;
                dgvNames.Columns["Language"].HeaderText = ELoc.Get("DBModule.FormTranslate.Language", "Sprache");
                dgvNames.Columns["Language"].FillWeight = 30;
                dgvNames.Columns["Name"].HeaderText = ELoc.Get("DBModule.FormTranslate.Name", "Name");
            };

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            var btnCancel = new Button { Text = ELoc.Get("DBModule.FormDBModule.btnCancel", "Abbrechen"), DialogResult = DialogResult.Cancel };
            var btnOk = new Button { Name = "btnOk", Text = ELoc.Get("DBModule.FormTranslate.Ok", "Übernehmen"), DialogResult = DialogResult.OK };
            // Commits a cell that is still being edited, so its text reaches the names table
            // before the dialog closes with OK.
            btnOk.Click += (s, e) => dgvNames.EndEdit();
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOk);

            Controls.Add(dgvNames);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Der zu übersetzende Katalog.
        /// </summary>
        public Catalog Catalog
        {
            get { return catalog; }
            set
            {
                catalog = value;
                // The two targets exclude each other, because every helper property below decides
                // by catalog != null. A catalog left over from an earlier assignment would
                // otherwise win over a newly set entry.
                eDBObject = null;
                Text = ELoc.Get("DBModule.FormTranslate.Catalog", "Katalog übersetzen") + ": " + value.name;
                ReadNames();
            }
        }

        /// <summary>
        /// Der zu übersetzende Eintrag.
        /// </summary>
        public EDBObject EDBObject
        {
            get { return eDBObject; }
            set
            {
                eDBObject = value;
                // Cleared for the same reason as eDBObject in the Catalog setter.
                catalog = null;
                Text = ELoc.Get("DBModule.FormTranslate.Entry", "Eintrag übersetzen") + ": " + value.name;
                ReadNames();
            }
        }

        /// <summary>
        /// Needs Catalog or EDBObject to be set. Catalog names live in the main database, entry
        /// names in the file DBTools returns for the entry's entity.
        /// </summary>
        private string DBFilename
        {
            get { return catalog != null ? DBSettings.strDatabase : DBTools.GetDBFileName(eDBObject.GetEntity()); }
        }

        private string LangTable
        {
            get { return catalog != null ? "Catalogs_Lang" : DBSettings.GetEntity(eDBObject.GetEntity()).TableName + "_Lang"; }
        }

        private string IdColumn
        {
            get { return catalog != null ? "CatalogsId" : "DataId"; }
        }

        private int Id
        {
            get { return catalog != null ? catalog.catalogsId : eDBObject.dbId; }
        }

        private void ReadNames()
        {
            names.Rows.Clear();
            var existing = new Dictionary<string, string>();
            // Errors return null instead of throwing, so an unreadable table leaves every language
            // without a stored name.
            DataTable dt = DatabaseTools.GetDataTable(DBFilename, "SELECT LangId, Name FROM " + LangTable + " WHERE " + IdColumn + " = "
                + DatabaseTools.ConvertToDBString(Id), true);
            if (dt != null)
                foreach (DataRow row in dt.Rows)
                    existing[row["LangId"].ToString()] = row["Name"].ToString();

            // Copied, so the fallback languages are added only to this local list and not to
            // DBSettings.adminLang.
            var languages = new List<DBSettings.LanguageInfo>(DBSettings.adminLang);
            if (languages.Count == 0)
            {
                // Fallback, so the grid is not empty when no administration languages are
                // configured.
                languages.Add(new DBSettings.LanguageInfo("de", "deutsch"));
                languages.Add(new DBSettings.LanguageInfo("en", "englisch"));
            }
            foreach (var lang in languages)
            {
                string name;
                // For a language without a stored name, name stays null: Name shows an empty cell,
                // and OldName gets no string, which later marks the row for INSERT. A LangId
                // listed twice in the table keeps its last name.
                existing.TryGetValue(lang.Id, out name);
                names.Rows.Add(lang.Id, lang.Name, name ?? "", name);
            }
            dgvNames.DataSource = names;
        }

        /// <summary>
        /// Schreibt die geänderten Namen (neue Sprachen werden eingefügt, geleerte Namen bleiben unverändert).
        /// </summary>
        public void WriteToDB()
        {
            // Ends a pending edit, so a cell still being typed in is included even when WriteToDB
            // is called without pressing OK.
            dgvNames.EndEdit();
            var statements = new List<string>();
            foreach (DataRow row in names.Rows)
            {
                string langId = row["LangId"].ToString();
                string name = row["Name"].ToString().Trim();
                // Blank or unchanged names are skipped, so a blank cell never deletes or clears a
                // stored name. Example: OldName "Ziegel" and Name " Ziegel " trim to the same text
                // and are skipped.
                if (name.Length == 0 || name == row["OldName"] as string)
                    continue;
                if (catalog == null)
                    name = DBTools.ShortenNameString(name, eDBObject.GetEntity());
                string where = " WHERE " + IdColumn + " = " + DatabaseTools.ConvertToDBString(Id) + " AND LangId = " + DatabaseTools.ConvertToDBString(langId);
                // OldName is a string only when the name was loaded from the table, so that row
                // exists and is updated; otherwise a new row is inserted.
                if (row["OldName"] is string)
                    statements.Add("UPDATE " + LangTable + " SET Name = " + DatabaseTools.ConvertToDBString(name) + where);
                else
                    statements.Add("INSERT INTO " + LangTable + " ( " + IdColumn + ", LangId, Name ) VALUES ( " + DatabaseTools.ConvertToDBString(Id) + ", "
                        + DatabaseTools.ConvertToDBString(langId) + ", " + DatabaseTools.ConvertToDBString(name) + " )");
                // Only the name in the language currently in use is copied to the in-memory
                // object, so the object shows the same name as the database for that language.
                if (langId == DBSettings.langId)
                {
                    if (catalog != null)
                        catalog.name = name;
                    else
                        eDBObject.name = name;
                }
            }
            // Nothing changed, so there is no database access and no cache clearing.
            if (statements.Count == 0)
                return;
            // One transaction: either every changed name is written or none is.
            DatabaseTools.DBExecuteNonQuery(DBFilename, statements.ToArray());
            // Only entries come from an entity table whose cache DBTools empties after the write.
            if (eDBObject != null)
                DBTools.EmptyCache(eDBObject.GetEntity());
        }
    }
}
