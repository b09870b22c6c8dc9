/*
 * Fills and manages the main entry grid of the database form. It builds a SQL query that joins the
 * current entity's table, its _Lang table and Catalogs_Assignments, binds the result to dgvMain,
 * restores sorting and selection, and keeps the entry count label and hide panel in step. A
 * selection change loads the selected entry's details either directly or through a
 * BackgroundWorker. Deleting an entry is wrapped in a Command whose undo writes back DataTables
 * collected on a shared stack and then refills the grid. DoUndo and DoRedo move such commands
 * between commandStack and redoCommandStack, switching the current entity first and mirroring both
 * stacks in the Undo and Redo drop-down menus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Controls;

#pragma warning disable 1591	// Fehlende XML-Kommentare ignorieren
namespace ZENTEFEN.Database
{
    public partial class DBModule : Form
    {
        #region Fill dgv
        /// <summary>

        /// Fill DataGridView with data based on current entity
        /// </summary>
        private void FillDataGridView(params EntityColumn[] columns)
        {
            // Hide the empty-catalog hint first; it is only re-evaluated at the end of a complete
            // fill, so any early return leaves it hidden.
            lblHint.Visible = false;
            // Nothing can be queried until a catalog root and an entity are set; catalogsId of -1
            // and Entities.None mark that state.
            if (catalogsId == -1 || currentEntity == Entities.None) return;
            if (columns.Length == 0)
            {
                // Called without columns, the method recurses once with the column set registered
                // for the current entity in columnTable; that call passes a non-empty array and
                // takes the else branch.
                FillDataGridView(columnTable[currentEntity]);
            }
            else
            {
                // Detach the selection handler while the data source is replaced, so rebinding
                // does not trigger detail loads for intermediate rows; it is attached again near
                // the end.
                dgvMain.SelectionChanged -= DgvMainSelectionChanged;

                // Remember the user's sort column and direction so they can be reapplied after
                // rebinding; columnIndex stays -1 when the grid is unsorted or SortOrder is None.
                var sortingColumn = dgvMain.SortedColumn;
                var direction = ListSortDirection.Ascending;
                var columnIndex = -1;
                if (sortingColumn != null)
                {
                    columnIndex = sortingColumn.Index;
                    if (dgvMain.SortOrder == SortOrder.Ascending)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else if (dgvMain.SortOrder == SortOrder.Descending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        columnIndex = -1;
                    }
                }

                var sqlSb = new StringBuilder("SELECT DISTINCT");
                for (var i = 0; i < columns.Length; i++)
                {
                    // A column whose nameInSql differs from nameInTable is emitted verbatim as a
                    // SQL expression. Otherwise it is prefixed with E. when its data flag is set,
                    // or with EL. when it is not. Example: Name (data false) and DataId (data
                    // true) give "SELECT DISTINCT EL.Name, E.DataId,".
                    if (columns[i].nameInSql != columns[i].nameInTable)
                    {
                        // calculated column => add name  
                        sqlSb.Append(" " + columns[i].nameInSql + ",");
                    }
                    else
                    {
                        // normal mapped column
                        sqlSb.Append(columns[i].data ? " E." + columns[i].nameInSql + "," : " EL." + columns[i].nameInSql + ",");
                    }
                }
                // Drop the comma after the last select item; this needs at least one column, which
                // this branch guarantees.
                sqlSb.Remove(sqlSb.Length - 1, 1);	// Trim trailing comma
                // Join the entity table (E), its language table (EL, limited to DBSettings.langId)
                // and the catalog assignments (CA, limited to this entity's EntitiesId).
                var entity = DBSettings.GetEntity(currentEntity);
                sqlSb.Append(" FROM " + entity.TableName + " E,");
                sqlSb.Append(" " + entity.TableName + "_Lang EL,");
                sqlSb.Append(" Catalogs_Assignments CA");
                sqlSb.Append(" WHERE E.DataId = EL.DataId");
                sqlSb.Append(" AND EL.LangId = '");
                sqlSb.Append(DBSettings.langId);
                sqlSb.Append("' AND E.DataId = CA.DataId");
                sqlSb.Append(" AND CA.EntitiesId = ");
                sqlSb.Append(entity.EntitiesId);

                // Fall back to the node stored in the tree view's Tag when nothing is selected
                // yet.
                var selectedNode = tvwCatalogs.SelectedNode ?? (TreeNode)tvwCatalogs.Tag;	// wenn noch kein Node im Treeview ausgewählt
                sqlSb.Append(" AND CA.CatalogsId " );
                // A leaf catalog is restricted to the current catalog id. So is any catalog when
                // the current-catalog-only setting is on and the search text is null or blank.
                // Otherwise the IN list covers the sub-catalogs, so a non-blank search on a
                // catalog with children spans its whole subtree.
                if (selectedNode.Nodes.Count == 0 || (DBModuleSettings.ShowOnlyEntriesInCurrentCatalog && (SearchText == null || string.IsNullOrEmpty(SearchText.Trim()))))
                {
                    // Catalog without children or only the current catalog => => do not get entries of sub catalogs
                    sqlSb.Append("= ");
                    // GetCurrentCatalogsId supplies the single id compared with CA.CatalogsId.
                    sqlSb.Append(GetCurrentCatalogsId().ToString());
                }
                else
                {
                    // Catalog with children => get entries of sub catalogs
                    sqlSb.Append("IN ( ");
                    // GetAllSubCatalogs supplies the comma-separated id list for the IN clause,
                    // built from the selected node.
                    sqlSb.Append(GetAllSubCatalogs(selectedNode));
                    sqlSb.Append(" )");
                }
                sqlSb.Append(" AND ");
                // Append the name filter that GetSQLSearchString produces for SearchText, followed
                // by the extra condition text held in strSearchCraftsComponents.
                sqlSb.Append(GetSQLSearchString("EL.Name", SearchText));
                sqlSb.Append(strSearchCraftsComponents);

                // A null table ends the fill without rebinding, so the grid keeps its previous
                // rows.
                var dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, sqlSb.ToString(), true);
                if (dt == null)
                {
                    return;
                }
                // DataId becomes the primary key so that Rows.Find can locate rows by id in
                // GetDGVRowByDataId and DeleteEntryFromDatabaseAux.
                dt.PrimaryKey = new[] {
                        dt.Columns["DataId"]
                    };
                // Bind new content
                dgvMain.DataSource = dt;

                UpdateEntryCount();

                // init headers only if entity changed (Mono's DataGridView makes new columns for each DataSource)
                if (entityChanged || isMono)
                {
                    // Header setup also sorts by Name, so the saved sort restored just below
                    // overrides it whenever the user had sorted.
                    InitDataGridViewHeader(columnTable[currentEntity]);
                    entityChanged = false;
                }

                // Reapply the sort captured before rebinding; only the column index was saved, so
                // this relies on the columns keeping their order under the new data source.
                if (columnIndex >= 0)
                {
                    dgvMain.Sort(dgvMain.Columns[columnIndex], direction);
                }

                // Select last entry
                var dgvRow = GetDGVRowByDataId(initialDataId);
                // initialDataId names the entry to reselect, for example after undoing a delete;
                // when that id is not among the new rows, the first row is selected instead.
                if (dgvRow != null)
                {
                    // Show row
                    dgvMain.FirstDisplayedCell = dgvRow.Cells["Name"];

                    // Select row
                    dgvMain.CurrentCell = dgvRow.Cells["Name"];
                }
                else if (dgvMain.Rows.Count > 0)
                {
                    // Select first row
                    dgvMain.Rows[0].Selected = true;
                }
                // Consume the requested id so later refills do not jump back to it.
                initialDataId = -1;

                // Update properties
                var bkupUseBackgroundWorker = useBackgroundWorker;
                // Run the selection handler once synchronously: with useBackgroundWorker forced
                // off and a null sender, the details page is loaded on this thread, then the
                // previous setting is restored.
                useBackgroundWorker = false;
                DgvMainSelectionChanged(null, null);
                useBackgroundWorker = bkupUseBackgroundWorker;

                dgvMain.SelectionChanged += DgvMainSelectionChanged;
                
                var catalogNode = tvwCatalogs.SelectedNode;	// z.B. wenn keine Einträge mehr im Catalog sind, Hinweis anzeigen

                // The hint appears only when the current-catalog-only setting applies, no search
                // text is set, the grid is empty and the selected catalog has sub-catalogs, which
                // are the only places entries could still be.
                lblHint.Visible = DBModuleSettings.ShowOnlyEntriesInCurrentCatalog 
                    && dgvMain.Rows.Count == 0 
                    && catalogNode != null 
                    && catalogNode.Nodes.Count > 0
                    && string.IsNullOrEmpty(SearchText);
            }
        }

        /// <summary>
        /// Sets the localized count text from the grid's row count. Zero rows brings panelHide to
        /// the front and shows it; any other count hides it. Example: 5 rows give "5 " followed by
        /// the Entries text.
        /// </summary>
        private void UpdateEntryCount()
        {
            // update entry count
            switch (dgvMain.Rows.Count)
            {
                case 0:
                    lblEntryCount.Text = ELoc.Get("DBModule.NoEntries", "keine Einträge");
                    panelHide.BringToFront();
                    panelHide.Visible = true;
                    break;
                case 1:
                    lblEntryCount.Text = ELoc.Get("DBModule.OneEntry", "1 Eintrag");
                    panelHide.Visible = false;
                    break;
                default:
                    lblEntryCount.Text = dgvMain.Rows.Count + " " + ELoc.Get("DBModule.Entries", "Einträge");
                    panelHide.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Collects the DataIds for the selected catalog node and the current search, using the
        /// same joins and filters as the grid query. It ignores the current-catalog-only setting,
        /// so a node with children always includes its sub-catalogs. It returns an empty list when
        /// the query yields null.
        /// </summary>
        private List<int> GetAllDataIdsNode()
        {
            var result = new List<int>();
            var langId = DBSettings.langId;
            var entities = DBSettings.GetEntity(currentEntity);
            var strSQL = new StringBuilder("SELECT DISTINCT E.DataId as DataId FROM " + entities.TableName + " E,");
            strSQL.Append(entities.TableName + "_Lang EL, Catalogs_Assignments CA");
            strSQL.Append(" WHERE E.DataId = EL.DataId AND EL.LangId = '" + langId + "' AND E.DataId = CA.DataId");
            strSQL.Append(" AND CA.EntitiesId = " + entities.EntitiesId.ToString());
            var node = tvwCatalogs.SelectedNode;
            if (node == null) node = (TreeNode)tvwCatalogs.Tag;
            strSQL.Append(" AND CA.CatalogsId ");
            if (node.Nodes.Count == 0)
            {	// Catalog without children => => current catalog
                strSQL.Append("= ");
                strSQL.Append(GetCurrentCatalogsId().ToString());
            }
            else
            {   // Catalog with children => all catalogs
                strSQL.Append("IN ( ");
                strSQL.Append(GetAllSubCatalogs(node));
                strSQL.Append(" )");
            }
            strSQL.Append(" AND ");
            strSQL.Append(GetSQLSearchString("EL.Name", SearchText));
            strSQL.Append(strSearchCraftsComponents);

            var dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabase, strSQL.ToString(), true);
            if (dataTable == null) return result;
            foreach (DataRow dr in dataTable.Rows)
            {
                // Convert.ToInt32 accepts whichever numeric type the data provider returns for
                // DataId.
                result.Add(Convert.ToInt32(dr["DataId"]));

            }
            return result;
        }
        #endregion

        #region Select entry
        /// <summary>
        /// Uses WPF's font model to test whether any typeface of the font's family has a glyph for
        /// the given code point. It returns true at the first glyph typeface whose character map
        /// contains it, and false when none does. It depends on PresentationCore, which is why the
        /// caller runs it only on Windows NT.
        /// </summary>
        private static bool CheckIfFontSupportsChar(Font font, int characterToCheck)
        {
            var fontFamily = new System.Windows.Media.FontFamily(font.FontFamily.Name);
            var typefaces = fontFamily.GetTypefaces();

            foreach (var typeface in typefaces)
            {
                // The out value can be null when no glyph typeface is available, which the null
                // check below covers.
                typeface.TryGetGlyphTypeface(out var glyh);
                if (glyh != null &&
                    glyh.CharacterToGlyphMap.TryGetValue(characterToCheck, out var glyphIndex))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the font for the first grid column: Segoe UI Symbol at 9.75 pt when it is
        /// installed and, on Windows NT, has a glyph for characterToCheck; otherwise Microsoft Sans
        /// Serif at 12 pt. Any exception falls back to the grid's default cell font.
        /// </summary>
        private Font GetLockFont()
        {
            var characterToCheck = 128274;

            try
            {
                var fontName = "Segoe UI Symbol";

                var font = new Font(fontName, 9.75f);
                // GDI+ substitutes another family when the requested one is missing, so a
                // differing Name means Segoe UI Symbol is not available.
                if (font.Name != fontName)
                {
                    font = new Font("Microsoft Sans Serif", 12);
                }
                if (Environment.OSVersion.Platform == PlatformID.Win32NT // WPF (PresentationCore) only on Windows
                    && CheckIfFontSupportsChar(font, characterToCheck))
                    return font;

                font = new Font("Microsoft Sans Serif", 12);
                return font;
            }
            catch (Exception)
            {
                // Holt Fonteinstellungen aus default cell style
                return dgvMain.DefaultCellStyle.Font;
            }
        }

        /// <summary>
        /// True when running on Mono, detected by the presence of the Mono.Runtime type; it makes
        /// every fill rebuild the headers and keeps the default row height.
        /// </summary>
        static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Applies each EntityColumn's visibility, header text, alignment, format and fill weight
        /// to the grid column matching its nameInTable, so every listed column must exist in the
        /// grid. The first column sizes itself from its displayed cells and gets the symbol font in
        /// goldenrod. Ends by sorting ascending by Name.
        /// </summary>
        private void InitDataGridViewHeader(params EntityColumn[] columns)
        {
            var font = GetLockFont();
            // Row height is the font height plus 4 pixels; for example, a 13-pixel font gives
            // 17-pixel rows.
            if (!isMono) dgvMain.RowTemplate.Height = dgvMain.Font.Height + 4; // Mono draws no text in rows that low
            for (var i = 0; i < columns.Length; i++)
            {
                var column = dgvMain.Columns[columns[i].nameInTable];
                column.Visible = columns[i].visible;
                column.HeaderText = columns[i].HeaderText;
                column.DefaultCellStyle.Alignment = columns[i].alignment;
                column.DefaultCellStyle.Format = columns[i].format;
                column.FillWeight = (float)columns[i].width;
                // Special handling for first column: use font for lock symbol
                if (i == 0)
                {
                    column.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;
                    
                    try
                    {
                        // Setting the template style may throw; failures are swallowed so header
                        // setup continues with default cell styling.
                        column.CellTemplate.Style.Font = font;
                        column.CellTemplate.Style.ForeColor = Color.Goldenrod;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Name must be a column of the bound table; FillDataGridView replaces this default
            // sort with the saved one when the user had sorted.
            dgvMain.Sort(dgvMain.Columns["Name"], ListSortDirection.Ascending);
        }

        /// <summary>
        /// Open details form if an entry is focused.
        /// </summary>
        private void DgvMainSelectionChanged(object sender, EventArgs e)
        {
            RefreshButtons();

            if (dgvMain.SelectedRows.Count > 0)
            {
                // dataId caches the DataId of the current selection for the rest of the form.
                dataId = DataId;
                if (lastSelectedDataId == dataId)
                {
                    return;
                }
                lastSelectedDataId = dataId;

                if (!dontShowProperties)
                {
                    if (sender == null || !useBackgroundWorker)
                    {
                        ShowDetailsPage(dataId);
                    }
                    else
                    {
                        InitializeBackgroundWorker();
                        // Cancellation is enabled so that InitializeBackgroundWorker can call
                        // CancelAsync on this worker if it is still busy at the next selection
                        // change.
                        backgroundWorker1.RunWorkerAsync(dataId);
                        backgroundWorker1.WorkerSupportsCancellation = true;
                    }
                }
            }
            else
            {
                // -1 means no remembered selection, so selecting any row afterwards loads its
                // details again.
                lastSelectedDataId = -1;
                edbObj = null;
                #region Formulare ausblenden
                if (materialsPage != null && materialsPage.eform != null)
                {
                    materialsPage.eform.Visible = false;
                }
                if (constructionsPage != null && constructionsPage.eform != null)
                {
                    constructionsPage.eform.Visible = false;
                }
                if (energySourcesPage != null && energySourcesPage.eform != null)
                {
                    energySourcesPage.eform.Visible = false;
                }
                if (windowsPage != null && windowsPage.eform != null)
                {
                    windowsPage.eform.Visible = false;
                }
                if (climatesPage != null && climatesPage.eform != null)
                {
                    climatesPage.eform.Visible = false;
                }
                if (instComponentsPage != null && instComponentsPage.eform != null)
                {
                    instComponentsPage.eform.Visible = false;
                }
                if (glazingsPage != null && glazingsPage.eform != null)
                {
                    glazingsPage.eform.Visible = false;
                } 
                #endregion
            }
        }

        /// <summary>
        /// Replaces backgroundWorker1 with a new worker wired to the DoWork and RunWorkerCompleted
        /// handlers. A previous worker that is still running is asked to cancel and disposed first,
        /// so each selection change starts its own load.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            if (backgroundWorker1 != null && backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
                backgroundWorker1.Dispose();
            }

            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
        }

        /// <summary>
        /// Loads the entry with the given id for the current entity through DBTools and passes it
        /// to the overload that takes the object; this is the synchronous path used by
        /// DgvMainSelectionChanged.
        /// </summary>
        private void ShowDetailsPage(int dId)
        {
            var edbObj = DBTools.GetEDBObjectFromDB(currentEntity, dId, false);
            ShowDetailsPage(edbObj);
        }
        #endregion

        #region Context menu & Toolbar
        /// <summary>
        /// Ctrl+C copies the entry and suppresses the key so the grid's own copy does not also run.
        /// Delete triggers the remove button only when a row is selected and the catalog is
        /// writable or admin mode is on. Up and Down set dontShowProperties so stepping through
        /// rows skips loading details.
        /// </summary>
        private void dgvMain_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Control | Keys.C:
                    CopyEntryToClipboard();
                    e.SuppressKeyPress = true;
                    break;
                case Keys.Delete:
                    // Delete selected entry
                    if (dgvMain.SelectedRows.Count > 0)
                    {
                        var node = tvwCatalogs.SelectedNode ?? (TreeNode)tvwCatalogs.Tag;
                        if (!((Catalog)node.Tag).writeProtected || DBSettings.AdminMode)
                        {
                            btnRemoveEntry.PerformClick();
                        }
                    }
                    break;
                case Keys.Up:
                case Keys.Down:
                    dontShowProperties = true;
                    break;
            }
        }

        /// <summary>
        /// On a right click, builds the context menu from the toolbar. Each entry item takes its
        /// button's text and is shown only when that button is enabled; properties always shows,
        /// translate needs admin mode, and XML export needs debug mode plus an edbObj implementing
        /// IXmlExport. The menu opens at the mouse position.
        /// </summary>
        private void dgvMain_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                dgvMain.CellMouseMove -= DgvMainCellMouseMove;

                var newAddButton = btnNewEntry.Enabled;
                var newCopyButton = btnCopyNew.Enabled;
                var deleteButton = btnDeleteEntry.Enabled;
                var removeButton = btnRemoveEntry.Enabled;

                menuItemAddEntry.Text = btnNewEntry.Text;
                menuItemAddEntry.Visible = newAddButton;

                menuItemCopyEntryNew.Text = btnCopyNew.Text;
                menuItemCopyEntryNew.Visible = newCopyButton;

                menuItemDeleteEntry.Text = btnDeleteEntry.Text;
                menuItemDeleteEntry.Visible = deleteButton;

                menuItemRemoveEntry.Text = btnRemoveEntry.Text;
                menuItemRemoveEntry.Visible = removeButton;

                menuItemEntryProperties.Text = btnEntryProperties.Text;
                menuItemEntryProperties.Visible = true;

                // Separator 4 shows only when at least one delete or remove item and at least one
                // add or copy item are visible; separator 5 shows when any of the four is visible.
                toolStripSeparator4.Visible = (deleteButton || removeButton) && (newAddButton || newCopyButton);
                toolStripSeparator5.Visible = newAddButton || newCopyButton || deleteButton || removeButton;

                menuItemTranslateEntry.Visible = DBSettings.AdminMode;

                // One boolean sets both the export item and its separator.
                menuItemExportXml.Visible = toolStripSeparator10.Visible = DBModuleSettings.IsDebug && edbObj is IXmlExport;

                ctxMenuStripDataGridView.Show(MousePosition);
            }
        }

        /// <summary>
        /// Closes the menu first, then dispatches the clicked item to the matching toolbar handler
        /// or action, passing null sender and arguments.
        /// </summary>
        private void ctxMenuStripDataGridView_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ctxMenuStripDataGridView.Close(ToolStripDropDownCloseReason.ItemClicked);

            if (e.ClickedItem == menuItemAddEntry)
            {
                btnNewEntry_Click(null, null);
            }
            else if (e.ClickedItem == menuItemCopyEntry)
            {
                CopyEntryToClipboard();
            }
            else if (e.ClickedItem == menuItemCopyEntryNew)
            {
                tsbtnCopyNew_Click(null, null);
            }
            else if (e.ClickedItem == menuItemDeleteEntry)
            {
                btnDeleteEntry_Click(null, null);
            }
            else if (e.ClickedItem == menuItemRemoveEntry)
            {
                btnRemoveEntry_Click(null, null);
            }
            else if (e.ClickedItem == menuItemEntryProperties)
            {
                OpenDetails(DataId);
            }
            else if (e.ClickedItem == menuItemTranslateEntry)
            {
                // The translation dialog works on the cached edbObj; changes reach the database
                // only when it returns OK.
                var form = new FormTranslate { EDBObject = edbObj };
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.WriteToDB();
                }
            }
            else if (e.ClickedItem == menuItemExportXml)
            {
                var xmlExport = edbObj as IXmlExport;
                if (xmlExport != null)
                {
                    var sfd = new SaveFileDialog();
                    sfd.Filter = "XML-Dateien (*.xml)|*.xml";
                    sfd.DefaultExt = "xml";
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        var filename = sfd.FileName;
                        try
                        {
                            // Writes the export, reads the file back and passes the text through
                            // EditEConstructionXml. A non-empty result is saved in the same folder
                            // with "_modified" added to the base name, so wall.xml also yields
                            // wall_modified.xml.
                            var xml = GetXmlString(xmlExport);
                            File.WriteAllText(filename, xml);

                            var xml2 = File.ReadAllText(filename);
                            double uWert;	// nicht benötigt
                            var xml3 = EditEConstructionXml(xml2, out uWert, false);
                            if (!string.IsNullOrEmpty(xml3))
                            {
                                var modifiedFilename = Path.Combine(Path.GetDirectoryName(filename),
                                    Path.ChangeExtension(Path.GetFileNameWithoutExtension(filename) + "_modified",
                                        Path.GetExtension(filename)));
                                File.WriteAllText(modifiedFilename, xml3);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from writing, reading or editing is shown in a message
                            // box; a file already written before the failure stays on disk.
                            MessageBox.Show("Es ist ein Fehler aufgetreten:\n" + ex.Message);
                        }
                    }
                }
            }
        }

        private void btnCopyEntry_Click(object sender, EventArgs e)
        {
            // Copy entry to clipboard
            CopyEntryToClipboard();
        }

        /// <summary>
        /// Deletes the selected entry completely after confirmation. It needs a selected catalog
        /// node that is writable, or admin mode. It picks the localized question for the current
        /// entity; None gives no question and so no action, and an unlisted entity throws. It then
        /// deletes through the undoable command and reselects a row near the old position.
        /// </summary>
        private void btnDeleteEntry_Click(object sender, EventArgs e)
        {
            var node = tvwCatalogs.SelectedNode;
            if (node == null || !(node.Tag is Catalog)) return;

            var allowed = !((Catalog)node.Tag).writeProtected || DBSettings.AdminMode;
            if (!allowed) return;

            var question = "";
            switch (currentEntity)
            {
                case Entities.Materials:
                    question = ELoc.Get("DBModule.Question.RemoveMaterial", "Sind Sie sicher, dass Sie den ausgewählten Baustoff vollständig löschen möchten?");
                    break;
                case Entities.Constructions:
                    question = ELoc.Get("DBModule.Question.RemoveConstruction", "Sind Sie sicher, dass Sie die ausgewählte Konstruktion vollständig löschen möchten?");
                    break;
                case Entities.Climates:
                    question = ELoc.Get("DBModule.Question.RemoveClimate", "Sind Sie sicher, dass Sie das ausgewählte Klima vollständig löschen möchten?");
                    break;
                case Entities.Windows:
                    question = ELoc.Get("DBModule.Question.RemoveWindow", "Sind Sie sicher, dass Sie das ausgewählte Fenster vollständig löschen möchten?");
                    break;
                case Entities.EnergySources:
                    question = ELoc.Get("DBModule.Question.RemoveEnergySource", "Sind Sie sicher, dass Sie den ausgewählten Energieträger vollständig löschen möchten?");
                    break;
                case Entities.InstallationComponents:
                    question = ELoc.Get("DBModule.Question.RemoveInstComponent", "Sind Sie sicher, dass Sie die ausgewählte Anlagenkomponente vollständig löschen möchten?");
                    break;
                case Entities.Glazings:
                    question = ELoc.Get("DBModule.Question.RemoveGlazing", "Sind Sie sicher, dass Sie die ausgewählte Verglasung vollständig löschen möchten?");
                    break;
                case Entities.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!string.IsNullOrEmpty(question))
            {
                // Yes is the default button, so pressing Enter confirms the deletion.
                if (MessageBox.Show(question, ELoc.Get("DBModule.ConfirmDelete", "Löschen bestätigen"), MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    var pos = dgvMain.SelectedRows[0].Index;
                    DeleteEntryFromDatabase(DataId);

                    if (dgvMain.Rows.Count > 0)
                    {
                        // Step back until pos is a valid index. Example: deleting the row at index
                        // 4 of 5 leaves 4 rows, so index 3 is selected.
                        while (pos >= dgvMain.Rows.Count)
                            pos--;
                        dgvMain.Rows[pos].Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only materials are checked: a material referenced in Constructions_Layers or
        /// Compound_Material_Layers of the main database is refused with a message naming the
        /// reason. A query that returns null also refuses, without a message. Every other entity
        /// passes.
        /// </summary>
        private bool CheckDeleteEntryOk(int dataId)
        {
            if (currentEntity == Entities.Materials)
            {
                var result = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, string.Format("SELECT * FROM Constructions_Layers WHERE MaterialId = {0}", dataId), true);
                if (result == null)
                {
                    return false;
                }
                if (result.Rows.Count > 0)
                {
                    MessageBox.Show(ELoc.Get("DBModule.MaterialCouldNotBeDeleted","Der Baustoff kann nicht gelöscht werden, weil er in noch mindestens einer Konstruktion verwendet wird."), 
                        ELoc.Get("DBModule.Error", "Fehler"));
                    return false;
                }

                result = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, string.Format("SELECT * FROM Compound_Material_Layers WHERE MaterialId = {0}", dataId), true);
                if (result == null)
                {
                    return false;
                }
                if (result.Rows.Count > 0)
                {
                    MessageBox.Show(ELoc.Get("DBModule.MaterialCouldNotBeDeleted_Compound","Der Baustoff kann nicht gelöscht werden, weil er in noch mindestens einem Verbundwerkstoff verwendet wird."),
                        ELoc.Get("DBModule.Error","Fehler"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Optionally runs the reference check, then executes the delete as an undoable command;
        /// with doCheckDelete false the check is skipped entirely.
        /// </summary>
        private void DeleteEntryFromDatabase(int dataId, bool doCheckDelete)
        {
            if (doCheckDelete)
            {
                // is it allowed to delete entry? if not => return
                if (!CheckDeleteEntryOk(dataId))
                {
                    return;
                }
            }

            var command = GetDeleteEntryCommand(dataId);
            ExecuteCommandWithUndo(command);
        }

        /// <summary>
        /// Builds the undoable delete for the current entity. doArguments carry the id and an empty
        /// DataTable stack, which DoDeleteEntryFromDatabase receives and
        /// UndoDeleteEntryFromDatabase pops and writes back, so both directions share one stack
        /// instance. The command name is the localized format filled with entryName.
        /// </summary>
        private Command GetDeleteEntryCommand(int dataId)
        {
            var command = new Command(currentEntity);
            var dtStack = new Stack<DataTable>();
            command.doArguments = new object[] { dataId, dtStack };
            command.doCommand = DeleteEntryFromDatabaseAux;
            command.undoCommand = UndoDeleteEntryFromDatabase;
            command.name = string.Format(ELoc.Get("DBModule.Command.DeleteEntry", "{0} löschen"), entryName);
            return command;
        }

        /// <summary>
        /// Default path, which always checks whether the entry may be deleted.
        /// </summary>
        private void DeleteEntryFromDatabase(int dataId)
        {
            DeleteEntryFromDatabase(dataId, true);
        }

        /// <summary>
        /// Do step of the delete command: removes the row from the bound table first through its
        /// DataId primary key and updates the count, then deletes in the database with the shared
        /// stack. It returns its two arguments unchanged.
        /// </summary>
        private object[] DeleteEntryFromDatabaseAux(object[] args)
        {
            var dataId = (int)args[0];

            // Row to delete
            var row = ((DataTable)dgvMain.DataSource).Rows.Find(dataId);
            // The row is absent when the grid does not show this id; the database delete below
            // still runs.
            if (row != null)
            {
                // Remove entry as quickly as possible from UI
                ((DataTable)dgvMain.DataSource).Rows.Remove(row);
                UpdateEntryCount();
            }
            DBTools.DoDeleteEntryFromDatabase(dataId, (Stack<DataTable>)args[1], currentEntity);

            return new object[] { args[0], args[1] };
        }

        /// <summary>
        /// Confirms through Rows.Find on the DataId key that the id is in the bound table, then
        /// scans the grid rows for the one whose DataId cell matches, because grid order follows
        /// the sort rather than the table. Returns null for an empty grid or an unknown id.
        /// </summary>
        private DataGridViewRow GetDGVRowByDataId(int dId)
        {
            if (dgvMain.Rows.Count > 0)
            {
                var dt = (DataTable)dgvMain.DataSource;
                var dr = dt.Rows.Find(dId);
                if (dr != null)
                {
                    foreach (DataGridViewRow dgvr in dgvMain.Rows)
                    {
                        if (Convert.ToInt32(dgvr.Cells["DataId"].Value) == dId)
                        {
                            return dgvr;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Undo step: pops every DataTable saved by the delete and writes each back to the
        /// database, in reverse order of pushing. It then refills the grid with initialDataId set
        /// so the restored entry is selected. The stack ends empty, ready for a redo to fill it
        /// again.
        /// </summary>
        private object[] UndoDeleteEntryFromDatabase(object[] args)
        {
            var dataId = (int)args[0];
            var dtStack = (Stack<DataTable>)args[1];

            while (dtStack.Count > 0)
            {
                var dt = dtStack.Pop();
                DatabaseTools.WriteDataTableToDB(DBSettings.strDatabase, dt);
            }

            dgvMain.SelectionChanged -= DgvMainSelectionChanged;

            // Select last entry
            initialDataId = dataId;
            FillDataGridView();

            dgvMain.SelectionChanged += DgvMainSelectionChanged;


            return args;
        }
        #endregion

        #region Actions
        /// <summary>
        /// Resets every item to image and text, then, if the overflow button has items, switches
        /// buttons to image only; items that are not ToolStripButton keep their text.
        /// </summary>
        private void toolStrip1_Resize(object sender, EventArgs e)
        {
            // Iterate through all buttons/menu items in ToolStrip and set DisplayStyle according to min size
            foreach (ToolStripItem item in toolStrip1.Items)
            {
                item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            }

            if (toolStrip1.OverflowButton.HasDropDownItems)
            {
                foreach (ToolStripItem item in toolStrip1.Items)
                {
                    if (item is ToolStripButton)
                    {
                        item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as toolStrip1_Resize, applied to the second tool strip.
        /// </summary>
        private void toolStrip2_Resize(object sender, EventArgs e)
        {
            // Iterate through all buttons/menu items in ToolStrip and set DisplayStyle according to min size
            foreach (ToolStripItem item in toolStrip2.Items)
            {
                item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            }

            if (toolStrip2.OverflowButton.HasDropDownItems)
            {
                foreach (ToolStripItem item in toolStrip2.Items)
                {
                    if (item is ToolStripButton)
                    {
                        item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a child catalog under the selected node. When that catalog is write-protected and
        /// admin mode is off, the parent becomes the last writable top-level node instead; nothing
        /// is added when no such node exists.
        /// </summary>
        private void btnNewCatalog_Click(object sender, EventArgs e)
        {
            var parentNode = tvwCatalogs.SelectedNode;
            if (parentNode == null || !(parentNode.Tag is Catalog))
            {
                return;
            }
            var parentCatalog = GetCatalog(parentNode);
            if (parentCatalog.writeProtected && !DBSettings.AdminMode)
            {	// Catalog writeprotected
                // => Append new catalog to last node of treeview which is not writeprotected
                parentNode = null;
                foreach (TreeNode node in tvwCatalogs.Nodes)
                {
                    if (!GetCatalog(node).writeProtected)
                    {
                        parentNode = node;
                    }
                }
            }

            if (parentNode != null)
            {
                AddNewCatalog(parentNode);
            }
        }

        /// <summary>
        /// Returns the Catalog held in the node's Tag, or null for a null node or a tag of another
        /// type.
        /// </summary>
        private static Catalog GetCatalog(TreeNode node)
        {
            return node == null ? null : node.Tag as Catalog;
        }

        private void btnCatalogProperties_Click(object sender, EventArgs e)
        {
            ShowProperties(tvwCatalogs.SelectedNode);
        }

        private void btnDeleteCatalog_Click(object sender, EventArgs e)
        {
            var selectedNode = tvwCatalogs.SelectedNode;
            DeleteCatalogQuestion(selectedNode);
        }

        private void btnInsertIntoCatalog_Click(object sender, EventArgs e)
        {
            InsertFromClipboardToTreeView(tvwCatalogs.SelectedNode);
        }
        #endregion

        #region Undo / Redo
        /// <summary>
        /// Undoes count commands from the top of commandStack. Each is switched to its entity if
        /// needed, undone and pushed onto redoCommandStack. Its name is inserted at the top of the
        /// Redo drop-down and the top Undo item is removed, so both menus stay in stack order.
        /// Running out of commands before count is reached is logged and throws.
        /// </summary>
        private void DoUndo(int count)
        {
            for (var i = 0; i < count; i++)
            {
                if (commandStack.Count == 0)
                {
                    DBTools.Error("Der Undo-Stack müsste noch Elemente enthalten, tut es aber nicht!");
                    throw new Exception();
                }
                var command = commandStack.Pop();
                // Change current entity to entity, which needs to be changed
                if (command.Entity != currentEntity)
                {
                    // A command acts on the grid of its own entity, so the view is switched before
                    // running it.
                    ChangeCurrentEntity(command.Entity);
                }
                command.Undo();
                redoCommandStack.Push(command);
                btnRedo.DropDownItems.Insert(0, new ToolStripMenuItem(command.name));
                btnRedo.Enabled = true;
                if (commandStack.Count == 0)
                {
                    btnUndo.Enabled = false;
                }
                // Index 0 of each drop-down matches the top of its stack; the tooltips concatenate
                // that item, whose string form is its text.
                btnUndo.DropDownItems.RemoveAt(0);
                if (btnUndo.DropDownItems.Count == 0)
                {
                    btnUndo.ToolTipText = "Undo";
                }
                else
                {
                    btnUndo.ToolTipText = "Undo: " + btnUndo.DropDownItems[0];
                }
                btnRedo.ToolTipText = "Redo: " + btnRedo.DropDownItems[0];
            }
        }

        /// <summary>
        /// Mirror of DoUndo: redoes count commands from redoCommandStack onto commandStack,
        /// updating both drop-downs and tooltips. It has no empty-stack check, so count must not
        /// exceed the redo stack's size, or Pop throws.
        /// </summary>
        private void DoRedo(int count)
        {
            for (var i = 0; i < count; i++)
            {
                var command = redoCommandStack.Pop();
                // Change current entity to entity, which needs to be changed
                if (command.Entity != currentEntity)
                {
                    ChangeCurrentEntity(command.Entity);
                }
                command.Do();
                commandStack.Push(command);
                btnUndo.DropDownItems.Insert(0, new ToolStripMenuItem(command.name));
                btnUndo.Enabled = true;
                if (redoCommandStack.Count == 0)
                {
                    btnRedo.Enabled = false;
                }
                btnRedo.DropDownItems.RemoveAt(0);
                if (btnRedo.DropDownItems.Count == 0)
                {
                    btnRedo.ToolTipText = "Redo";
                }
                else
                {
                    btnRedo.ToolTipText = "Redo: " + btnRedo.DropDownItems[0];
                }
                btnUndo.ToolTipText = "Undo: " + btnUndo.DropDownItems[0];
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
