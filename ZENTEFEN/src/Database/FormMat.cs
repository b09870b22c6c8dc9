/*
 * Shows a building material for editing and checks it before saving. The constructor creates a
 * MaterialsPage and sets the localized texts. OnLoad builds that page into panel1 and gives it the
 * working copy eMatWork. BeforeSave validates eMatWork, lets the user confirm or cancel when
 * moisture values are missing, and copies the Esther functions, the thickness table and, in admin
 * mode, the per-language texts into it. AfterSave replaces the material's LCA category links in
 * the main database with the categories checked in the page's tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Tools;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Bearbeiten eines Baustoffs
    /// </summary>
    public class FormMat : DetailsFormBase
    {
        /// <summary>
        /// Materialobjekt
        /// </summary>
        public EMaterial eMat
        {
            // The "as" cast yields null when EDBObject holds something other than an EMaterial.
            get { return EDBObject as EMaterial; }
            set { EDBObject = value; }
        }

        /// <summary>
        /// Object des Baustoffs, welches Bearbeitet wird (kann auch der originale Baustoff sein)
        /// </summary>
        private EMaterial eMatWork
        {
            get { return eDBObjectWork as EMaterial; }
        }

        /// <summary>
        /// Details-Seite für die Materialien
        /// </summary>
        DBTools.MaterialsPage materialsPage
        {
            get { return Page as DBTools.MaterialsPage; }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="editMode">Bearbeitungsmodus</param>
        /// <param name="buttonMode">anzuzeigende Buttons</param>
        public FormMat(DetailsPageShowMode editMode, EditPageButtons buttonMode)
            : base(Entities.Materials, editMode, buttonMode)
        {
            InitializeComponent();

            // The page must be created here, with the current EditMode, because materialsPage only
            // casts Page and OnLoad builds this instance into panel1.
            page = new DBTools.MaterialsPage(EditMode);
            DefaultTitle = ELoc.Get("FormEMaterial.edit", "Baustoff bearbeiten");

            savedText = ELoc.Get("FormEMaterial.objectSaved", "Der Baustoff wurde gespeichert."); ;
            AssignToCatalogText = ELoc.Get("DBModule.FormMat.AssignMaterial", "Bitte ordnen Sie den Baustoff einem oder mehreren Katalogen zu.");
            AssignToCatalogTextButton = ELoc.Get("DBModule.FormMat.AssignMaterialAndSave", "Bitte ordnen Sie den Baustoff einem oder mehreren Katalogen zu und drücken Sie dann erneut auf \"{0}\".");
        }

        /// <summary>
        /// beim Laden
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (EditMode == DetailsPageShowMode.AdminEditInPanel)
            {
                // von DB-Admin-Tool geöffnet
                Height += 150; // wegen Mehrsprachigkeit, tlAdminDescription - Komponenten
            }

            // Details-Seite für die Bauprodukte erstellen
            page.MakeDetailsPage(panel1, eMat.IsReadOnlyEDBObject);
            // The page gets its back reference to this form first and then the working copy, so
            // edits on the page go to eMatWork.
            materialsPage.frmMat = this;

            // Material der Seite zuweisen
            materialsPage.eMat = eMatWork;

            // A ventilation value of 0 is replaced by AirLayerVentilation.None, so the material
            // holds an explicit value instead of an unset one.
            if (materialsPage.eMat.ventilation == 0)
                materialsPage.eMat.ventilation = AirLayerVentilation.None;
        }

        /// <summary>
        /// wird vor dem Speichern aufgerufen
        /// </summary>
        /// <returns>false, wenn gar nicht gespeichert werden soll</returns>
        protected override bool BeforeSave()
        {
            string strErrorMessage;

            #region vorab ein paar Prüfungen

            // For WUFI materials, lambda_10, Porositaet, rho and mueWufi must all be greater than
            // zero; if any one is zero or negative, the save is cancelled. Normal materials are
            // checked only when IsValidEDBObject fails, and even then only lambda <= 0 stops the
            // save; other invalid states pass through.
            if (eMatWork.isWufi)
            {
                //WUFI-Baustoff
                if ((eMatWork.lambda_10 <= 0d || eMatWork.Porositaet <= 0d || eMatWork.rho <= 0d)
                    || (eMatWork.mueWufi <= 0.0))
                {
                    // bei WUFI-Baustoffen müssen bestimmte Werte angegeben werden
                    MessageBox.Show("Bitte geben Sie gültige Werte für folgende Kennwerte an:\n" +
                                        "  Wärmeleitfähigkeit (für WUFI)\n  Porosität\n  Rohdichte\n  mue (für Wufi)",
                                        "Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
            }
            else
            {
                // normaler Baustoff
                if (!eMatWork.IsValidEDBObject())
                {
                    if (eMatWork.lambda <= 0d)
                    {
                        MessageBox.Show("Bitte geben Sie einen Wert für die Wärmeleitfähigkeit an.", "Hinweis",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                }
            }

            // bei "normalen" Baustoffen mit Feuchtekennwerten diese prüfen
            strErrorMessage = null;
            // Air layers skip this block. For other materials, only the first missing value is
            // reported, in the order rho, c, then sd or mu. For example, rho = 0 and c = 0 reports
            // only the density. Answering Yes lets the save go on without the values.
            if (!eMatWork.isAirLayer)
            {
                if (eMatWork.rho <= 0d)
                    strErrorMessage = "Es wurde keine Rohdichte angegeben.";
                else if (eMatWork.c <= 0d)
                    strErrorMessage = "Es wurde keine Wärmekapazität angegeben.";
                else if (eMatWork.sd_gueltig && eMatWork.sd_Wert <= 0d)
                    strErrorMessage = "Es wurde kein sd-Wert angegeben.";
                else if (!eMatWork.sd_gueltig && (eMatWork.mueMin <= 0d || eMatWork.mueMax <= 0d))
                    strErrorMessage = "Die µ-Werte wurden nicht angegeben.";

                if (strErrorMessage != null)
                {
                    if (MessageBox.Show(strErrorMessage + "\n\n" + "Möchten Sie fortfahren?", "Fehlende Baustoffkennwerte",
                          MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return false;
                    };
                }
            }

            #endregion

            // Funktionen für Esther-Berechnungen in eMatWork übernehmen
            if (DBModuleSettings.WithEstherData && DBSettings.CanEstherData)
            {
                // These checks run only when both the module setting and the database setting
                // allow Esther data. A failed check shows the page's message and cancels the save.
                if (!materialsPage.CheckEstherFunctions(out strErrorMessage))
                {
                    MessageBox.Show(strErrorMessage);
                    return false;
                }

                // FHG-Code etc. in Baustoff übernehmen
                materialsPage.WriteEstherFunctionsToMaterial(eMatWork);
            }

            #region Dicken-Tabelle an eMat übergeben

            // The grid's DataSource is cast directly to a DataTable. AcceptChanges commits pending
            // row edits so the loop reads the current values.
            DataTable dtbl = (DataTable)(materialsPage.dgvThickness.DataSource);
            dtbl.AcceptChanges();

            eMatWork.thicknessList.Clear();
            List<double> thickUnitList = new List<double>();
            for (int i = 0; i < dtbl.Rows.Count; i++)
            {
                string strThick = dtbl.Rows[i]["Thickness"].ToString();
                if (!string.IsNullOrEmpty(strThick))
                {
                    double valueThickModel = Convert.ToDouble(strThick);
                    if (!thickUnitList.Contains(valueThickModel))
                    {
                        eMatWork.thicknessList.Add(UnitHelpers.GetValue(DBModuleSettings.LengthUnit,
                            LengthUnits.m, valueThickModel));
                        thickUnitList.Add(valueThickModel);
                    }
                    else
                    {
                        // A duplicate only shows a hint; the entry is dropped and saving
                        // continues.
                        strErrorMessage = string.Format("Die Baustoffdicke {0} wurde mehrfach angegeben, in der Datenbank wird diese jedoch nur einmal gespeichert.", valueThickModel);
                        MessageBox.Show(strErrorMessage, "Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }

            #endregion

            // bei eingebetteten Materialien die Texte in Dictionaries übernehmen
            if (EditMode == DetailsPageShowMode.AdminEditInPanel)
            {
                ((EMaterialAdmin)eMatWork).dctName[eMatWork.LangId] = eMatWork.name;
                ((EMaterialAdmin)eMatWork).dctInfoText[eMatWork.LangId] = eMatWork.description;
                ((EMaterialAdmin)eMatWork).dctDataAddition[eMatWork.LangId] = ((EMaterialAdmin)eMatWork).dataAddition;
                ((EMaterialAdmin)eMatWork).dctDataDescription[eMatWork.LangId] = ((EMaterialAdmin)eMatWork).dataDescription;
            }

            // Reaching this point means all checks passed or the user confirmed. In admin mode,
            // the current name and texts were first written under eMatWork.LangId and overwrite
            // that language's earlier entries; the cast assumes the working copy there is an
            // EMaterialAdmin.
            return true;
        }

        /// <summary>
        /// Wird nach dem Speichern aufgerufen
        /// </summary>
        protected override void AfterSave()
        {
            // The base save handling runs first; the category links are written afterwards using
            // eMatWork.dbId.
            base.AfterSave();

            // Ökobilanzkategorien speichern
            if (DBModuleSettings.WithLcaData && DBSettings.CanLca)
            {
                // Only checked tree nodes whose tag is a level-3 LcaCategory count; checked nodes
                // at other levels are ignored.
                List<string> catIdList = new List<string>();
                foreach (TreeNode tn in Helpers.GetAllTreeNodes(materialsPage.treeViewLcaCategories))
                {
                    if (tn.Checked)
                    {
                        LcaCategory ecat = tn.Tag as LcaCategory;
                        if (ecat != null && ecat.level == 3) catIdList.Add(ecat.catId);
                    }
                }

                // vorhandene Kategorien entfernen
                List<string> sqlList = new List<string>();
                // The links are replaced by delete-then-insert in a single DBExecuteNonQuery call.
                // If nothing is checked, every link of this material is removed. catId goes
                // through ConvertToDBString, while dbId is inserted as a number.
                sqlList.Add("DELETE FROM Materials_LcaCategories WHERE MaterialsId = " + eMatWork.dbId.ToString());
                // die jetzt ausgewählten hinzufügen
                foreach (string catId in catIdList) sqlList.Add(string.Format("INSERT INTO Materials_LcaCategories (MaterialsId, CategoryId) VALUES ({0}, {1})", eMatWork.dbId, DatabaseTools.ConvertToDBString(catId)));
                // Änderungen bestätigen
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabaseMain, sqlList);
            }
        }

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container before the base form releases its own
            // resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(754, 437);
            this.panel1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelButtons, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, (float)(35.0 * DBModule.SavedAutoScaleFactor)));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(760, 478);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // FormMat
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size((int)(760 * DBModule.SavedAutoScaleFactor), (int)(478 * DBModule.SavedAutoScaleFactor));
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FormMat";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormMat";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Holds the details page that MakeDetailsPage builds in OnLoad; it fills the upper row of
        /// tableLayoutPanel1.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Has two rows: panel1 takes the remaining height, and the button row is 35 pixels scaled
        /// by DBModule.SavedAutoScaleFactor, the same factor used for ClientSize.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

        #endregion
    }
}
