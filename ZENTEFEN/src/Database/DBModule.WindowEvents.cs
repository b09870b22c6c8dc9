/*
 * Event handlers and helpers for the database form: printing, the grid's context menu, creating
 * entries, switching entities, loading and showing the details page, closing with settings
 * persistence, WUFI material import and rendering a construction to an image. The details flow
 * runs from a background worker that loads an object by integer id, through its completion
 * handler, into ShowDetailsPage, which picks and lazily builds the matching page. Handlers share
 * form state such as currentEntity, edbObj and catalogsId, and closing stores positions and
 * settings before all database connections are closed. The static picture methods need no form
 * instance and work on a deep copy of the construction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZENTEFEN.Database.Import.Wufi;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Persistency;

namespace ZENTEFEN.Database
{
    public partial class DBModule : Form
    {
        #region PrintTest

        /// <summary>
        /// Draws the construction page's panel into the top quarter of the printable area; with a
        /// margin height of 1000 units the panel gets 250.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            EPanel p = constructionsPage.ePanel;

            p.Print(
                e.Graphics,
                e.MarginBounds.Left,
                e.MarginBounds.Top,
                e.MarginBounds.Width,
                e.MarginBounds.Height / 4);
        }

        #endregion

        #region MouseUp
        private void dgvMain_MouseUp(object sender, MouseEventArgs e)
        {
            // Acts only on a right click while the menu is not already open, so a second click
            // does not reopen it at a new position.
            if (!ctxMenuStripDataGridView.Visible && e.Button == MouseButtons.Right)
            {
                // Only the "add" item stays on: its caption is taken from the toolbar button, and
                // the chained assignment hides every entry-specific item and both separators.
                menuItemAddEntry.Text = btnNewEntry.Text;
                menuItemAddEntry.Visible = true;
                menuItemCopyEntryNew.Visible =
                    menuItemDeleteEntry.Visible =
                        menuItemRemoveEntry.Visible =
                            menuItemEntryProperties.Visible =
                                toolStripSeparator4.Visible = toolStripSeparator5.Visible = false;

                menuItemTranslateEntry.Visible = DBSettings.AdminMode;

                // XML export is offered only in debug mode and only when the current object
                // implements IXmlExport.
                menuItemExportXml.Visible = toolStripSeparator10.Visible = DBModuleSettings.IsDebug && edbObj is IXmlExport;

                ctxMenuStripDataGridView.Show(Control.MousePosition);
            }
        }
        #endregion

        /// <summary>
        /// In admin mode this returns before any object is built; otherwise it opens the edit
        /// dialog on a blank object of the current entity and reports whether the dialog ended with
        /// OK.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            EDBObject edb = new EDBObject();
            if (!DBSettings.AdminMode)
            {
                switch (currentEntity)
                {
                    // Entities.None keeps the plain EDBObject created above, and any value not
                    // listed throws.
                    case Entities.Materials:
                        edb = new EMaterial();
                        break;
                    case Entities.Constructions:
                        // Whether the new construction is partial follows the form's current
                        // ConstructionMode.
                        edb = new EConstruction();
                        ((EConstruction)edb).isPartialConstruction =
                            ConstructionMode == ConstructionMode.PartialConstructions;
                        break;
                    case Entities.Climates:
                        edb = new EClimateData();
                        break;
                    case Entities.Windows:
                        edb = new EWindow();
                        break;
                    case Entities.EnergySources:
                        edb = new EEnergySource();
                        break;
                    case Entities.InstallationComponents:
                        edb = new EInstallationComponent();
                        break;
                    case Entities.None:
                        break;
                    case Entities.Glazings:
                        edb = new EGlazing();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The new object gets id -1, the current language id and an empty name before it
                // is handed to the editor.
                edb.dbId = -1;
                edb.LangId = DBSettings.langId;
                edb.name = "";
            }
            else
            {
                return;
            }

            var backOrOk =
                DBTools.ModifyEDBObject(
                    edb, EditPageButtons.SaveOkCancel) == DialogResult.OK ? ELoc.Get("DBModule.Ok", "Ok") : ELoc.Get("DBModule.Cancel", "Abbruch");

            MessageBox.Show(backOrOk);
        }

        private void DBModule_Shown(object sender, EventArgs e)
        {
            ActiveControl = toolStrip3;
        }

        /// <summary>
        /// The base handler runs first, and the construction-only values (Rsi, Rse, heat flux
        /// direction) are reset to -1, -1 and horizontal before settings are stored.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (currentEntity == Entities.Constructions)
            {
                Rsi = -1.0;
                Rse = -1.0;
                HeatFluxDirection = HeatFluxDirection.Horizontal;
            }

            comboBoxesEnabled = true;

            StoreCatalogPositions();
            SaveWindowState();
            // Admin mode always writes the database paths and the current entity's table name;
            // otherwise settings are written only when both UsePersistency and
            // doPersistencyIOWithinDBModule are set.
            if (DBSettings.AdminMode)
            {
                Persistency.Persistency.SetValue("strDatabaseMain", DBSettings.strDatabaseMain);
                Persistency.Persistency.SetValue("strDatabaseEPass", DBSettings.strDatabaseEPass);
                Persistency.Persistency.SetValue(
                    "entity", DBSettings.GetEntity(currentEntity).TableName);
                Persistency.Persistency.WriteSettings();
            }
            else if (UsePersistency && doPersistencyIOWithinDBModule)
            {
                Persistency.Persistency.WriteSettings();
            }
            // Connections are closed last, after catalog positions, window state and settings have
            // been saved.
            DBAdapter.CloseAllConnections();
        }

        private void toolStripDropDownButton1_DropDownItemClicked(
            object sender, ToolStripItemClickedEventArgs e)
        {
            // The drop-down is closed and pending messages are processed so it disappears before
            // the entity change runs.
            menuEntities.DropDown.Close();
            Application.DoEvents();
            // An item that matches none of the checks below leaves Entities.None, which is still
            // passed to ChangeCurrentEntity.
            Entities entity = Entities.None;
            if (e.ClickedItem == menuMaterials)
            {
                entity = Entities.Materials;
            }

            if (e.ClickedItem == menuConstructions)
            {
                entity = Entities.Constructions;
            }

            if (e.ClickedItem == menuClimates)
            {
                entity = Entities.Climates;
            }

            if (e.ClickedItem == menuWindows)
            {
                entity = Entities.Windows;
            }

            if (e.ClickedItem == menuEnergySources)
            {
                entity = Entities.EnergySources;
            }

            if (e.ClickedItem == menuInstComponents)
            {
                entity = Entities.InstallationComponents;
            }

            if (e.ClickedItem == menuGlazings)
            {
                entity = Entities.Glazings;
            }

            ChangeCurrentEntity(entity);
        }

        private void tsiVisibility_Click(object sender, EventArgs e)
        {
            FormEditVisibility form = new FormEditVisibility(currentEntity);
            form.Icon = Icon;
            form.ShowDialog();
        }

        private void tsbtnDBVersion_Click(object sender, EventArgs e)
        {
            // The version dialog is created once, sized 800 by 600 and centred on this form, then
            // the same instance is reused on later clicks.
            if (formDBVersion == null)
            {
                formDBVersion = new FormDBVersion();
                formDBVersion.Size = new Size(800, 600);
                formDBVersion.StartPosition = FormStartPosition.CenterParent;
                formDBVersion.Icon = Icon;
            }
            formDBVersion.ShowDialog();
        }

        private void btnLcaImport_Click(object sender, EventArgs e)
        {
            // LCA import works only against the main database.
            if (DBSettings.strDatabase != DBSettings.strDatabaseMain)
            {
                MessageBox.Show(
                    "Für LCA-Import kann nur DB_main verwendet werden.");
            }
            else
            {
                // Check if db-tables exists in DB_main (#2954)
                string tblName = "";
                try
                {
                    // Each of the four tables is probed with a query; tblName is set before each
                    // query, so on the first failure it names the table that could not be read.
                    foreach (string tab in "LcaCategories,Materials_LcaCategories,LcaParameter,Materials_LcaParameter".Split(','))
                    {
                        tblName = tab;
                        DatabaseTools.GetDataTable(DBSettings.strDatabase, $"SELECT * FROM {tblName}");
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(
                        $"Fehler: Die Datenbanktabelle \"{tblName}\" wurde nicht gefunden.");
                    return;
                }

                var form = new FormLcaImport();
                form.Icon = Icon;
                form.ShowDialog();
            }
        }

        private void tmrDataGridView_Tick(object sender, EventArgs e)
        {
            // Stopping the timer makes each start a single tick; the flag and the last selected id
            // are reset before the selection handler runs with null event args.
            tmrDataGridView.Stop();
            dontShowProperties = false;
            lastSelectedDataId = -1;
            DgvMainSelectionChanged(sender, null);
        }

        private void ShowDetailsPage(EDBObject eDBObject)
        {
            // A null object leaves the current page as it is.
            if (eDBObject == null)
            {
                return;
            }

            // The active control is saved so that building and filling the page does not move
            // keyboard focus.
            var ctrl = ActiveControl;
            edbObj = eDBObject;
            // The catalog tree nodes and checked catalog ids for this object are fetched once and
            // handed to whichever page is chosen.
            DBTools.GetTreeNodesCatalogs(
                out var nodes, out var checkedCatIds, eDBObject.dbId, currentEntity);
            DBTools.DetailsPage currentPage;
            // The object's runtime type selects the page; a material also pushes the thickness
            // selection settings into the materials page.
            switch (eDBObject)
            {
                case EMaterial _:
                    currentPage = materialsPage;
                    materialsPage.SelectThickness = SelectThickness;
                    materialsPage.SelectedThickness = _selectedThickness;
                    break;
                case EConstruction _:
                    currentPage = constructionsPage;
                    break;
                case EEnergySource _:
                    currentPage = energySourcesPage;
                    break;
                case EWindow _:
                    currentPage = windowsPage;
                    break;
                case EClimateData _:
                    currentPage = climatesPage;
                    break;
                case EInstallationComponent _:
                    currentPage = instComponentsPage;
                    // An installation component page that was already built has its first page
                    // rebuilt for the component's type.
                    if (instComponentsPage.initialized)
                    {
                        instComponentsPage.MakeFirstPage(
                            (eDBObject as EInstallationComponent).type,
                            instComponentsPage.layoutGeneralData,
                            true);
                    }
                    break;
                case EGlazing _:
                    currentPage = glazingsPage;
                    break;
                default:
                    throw new ArgumentException("unknown argument type: " + eDBObject, "eDBObject");
            }
            currentPage.nodesCatalogs = nodes;
            currentPage.listCatalogs = checkedCatIds;

            // While a page is still initializing, its object and tree are not set, but its form is
            // still made visible.
            if (!currentPage.initializing)
            {
                // A page is built lazily into the lower panel of splitContainerOU the first time
                // it is needed.
                if (!currentPage.initialized)
                {
                    currentPage.ShowMode = DetailsPageShowMode.ShowInDBModule;
                    currentPage.MakeDetailsPage(splitContainerOU.Panel2, !eDBObject.IsUserEDBObject);
                }
                currentPage.SetEDBObject(eDBObject);
                currentPage.RefreshTreeView();
            }
            currentPage.eform.Visible = true;
            if (ActiveControl != ctrl) // Mono leaves the focused control even when the same one is set again
                ActiveControl = ctrl;
            // The cursor is reset only after the form has finished initializing.
            if (isInitialized)
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Only the Properties button is supported; any other value throws before a click is
        /// performed.
        /// </summary>
        public void PressButton(DBModuleButtons button)
        {
            ToolStripButton tsb = null;
            switch (button)
            {
                case DBModuleButtons.Properties:
                    tsb = btnEntryProperties;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(button), button, null);
            }
            tsb?.PerformClick();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread; the argument must be a boxed int id, and the object is
            // loaded for the current entity.
            e.Result = DBTools.GetEDBObjectFromDB(currentEntity, (int)e.Argument, false);
            // If cancellation was flagged, the loaded result is discarded as null.
            if (e.Cancel)
            {
                e.Result = null;
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            // The page is shown only for an uncancelled run without error whose result is an
            // EDBObject; exceptions thrown while showing it are swallowed.
            if (!e.Cancelled && e.Error == null && e.Result is EDBObject)
            {
                try
                {
                    ShowDetailsPage((EDBObject)e.Result);
                }
                catch
                {
                }
            }
        }

        public void RefreshDataGrid(bool onlyUserCatalogs)
        {
            // With onlyUserCatalogs set, nothing is refreshed when the current catalog id lies
            // below offsetUserCatalogs.
            if (onlyUserCatalogs && catalogsId < DBSettings.offsetUserCatalogs)
            {
                return;
            }

            FillDataGridView();
            // After the grid is refilled, the object already held in edbObj is shown again.
            ShowDetailsPage(edbObj);
        }

        private void BtnImportWufiMaterial_Click(object sender, EventArgs e)
        {
            // Shift plus admin mode imports every material from a folder into the current catalog;
            // otherwise a single material is imported.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift && DBSettings.AdminMode)
            {
                WufiMaterialImport.ImportAllMaterialsFromFolder(GetCurrentCatalogsId());
                FillDataGridView();
                RefreshDetails();
            }
            else
            {
                var wufiMaterial = WufiMaterialImport.ImportOneMaterial(GetCurrentCatalogsId());
                if (wufiMaterial != null)
                {
                    FillDataGridView();
                    try
                    {
                        // The search leaves i one past the matching row. If row 0 matches, i
                        // becomes 1 and Rows[0] is selected. If row 3 matches, the loop reads row
                        // 3, i becomes 4, and Rows[3] is selected. If no row matches, i ends at
                        // Count and the last row is selected. An empty grid throws on Rows[0], and
                        // the catch skips the selection.
                        var i = 0;
                        if (Convert.ToInt32(dgvMain.Rows[i].Cells["DataId"].Value)
                            != wufiMaterial.dbId)
                        {
                            while (i < dgvMain.Rows.Count)
                            {
                                if (Convert.ToInt32(dgvMain.Rows[i++].Cells["DataId"].Value)
                                    == wufiMaterial.dbId)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            i++;
                        }
                        dgvMain.CurrentCell = dgvMain.Rows[i - 1].Cells["Name"];
                    }
                    catch
                    {
                        // ignore
                    }
                    // Details are refreshed whether or not a row could be selected.
                    RefreshDetails();
                }
            }
        }

        /// <summary>
        /// Static, so the setting applies to every instance of the form.
        /// </summary>
        public static bool SetFocusWhenDialogShown { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Minimizing and then showing again restores the window through its previous state; a
            // window that was minimized comes back as Normal.
            if (SetFocusWhenDialogShown)
            {
                var state = WindowState;
                WindowState = FormWindowState.Minimized;
                Show();
                WindowState = state == FormWindowState.Minimized ? FormWindowState.Normal : state;
            }
        }

        public static byte[] MakePictureFromConstruction(EConstruction construction,
            DrawingStyle drawingStyle = DrawingStyle.Draw2DConstruction,
            EPanel.Plains direction = EPanel.Plains.XY,
            bool withCaptions = true,
            double dpi = 300,
            double width_mm = 100,
            double height_mm = 100,
            ImageFormat imageFormat = null)
        {
            // PNG is used when no format is given.
            var f = imageFormat ?? ImageFormat.Png;
            // Drawing works on a deep copy, so the print arguments set here do not change the
            // caller's construction.
            EConstruction con = (EConstruction)construction.DeepCopy();
            con.printArgs = new EConstruction.PrintArgs
            {
                gefachbemassung = false,
                heatFluxDirection = HeatFluxDirection.Horizontal,
                automaticPrintDirection = false,
                plains = direction,
                drawingStyle = drawingStyle,
                withCaptions = withCaptions
            };
            // The value is pixels per millimetre despite its name. At 300 dpi it is about 11.81,
            // so 100 mm gives 1181 pixels.
            double inchToMm = dpi / 25.4;
            // A right margin of 2 * dpi / 100 pixels, which is 6 at 300 dpi, is added to the width
            // only, giving a 1187 by 1181 bitmap.
            int margin = (int)(2 * dpi / 100);
            int width = (int)(width_mm * inchToMm) + margin;
            int height = (int)(height_mm * inchToMm);
            using (Image image = new Bitmap(width, height))
            {
                Graphics gr = Graphics.FromImage(image);
                // The whole bitmap is filled with white first, so undrawn areas are not
                // transparent.
                gr.FillRectangle(Brushes.White, 0, 0, width, height);
                // The drawing rectangle leaves out the right margin.
                Rectangle rec = new Rectangle(0, 0, width - margin, height);
                PaintEventArgs pea = new PaintEventArgs(gr, rec);
                con.OnPrintToWord(pea);
                using (MemoryStream ms = new MemoryStream())
                {
                    // The image is encoded into memory and returned as a byte array.
                    image.Save(ms, f);
                    var result = ms.ToArray();
                    return result;
                }
            }
        }

        public static byte[] MakePictureFromConstruction(int dataId,
            double dpi = 300,
            double width_mm = 100,
            double height_mm = 100)
        {
            // Loads the construction by id and renders it in the default 2D XY style without
            // captions; if no construction is found it returns null instead of an image.
            EConstruction construction = DBTools.GetConstructionFromDB(dataId);
            return construction != null
                ? MakePictureFromConstruction(construction, DrawingStyle.Draw2DConstruction, EPanel.Plains.XY, false, dpi, width_mm, height_mm)
                : null;
        }

        protected override void Dispose(bool disposing)
        {
            // The designer components are disposed only on an explicit dispose, not from
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
