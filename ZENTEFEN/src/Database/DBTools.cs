/*
 * Core of ConstructionsPage, the details page that edits an EConstruction, with the other part of
 * the class building its tabs. eform_AfterSetBindingObject runs after each new construction is
 * bound. It refills the materials grid and the component tree, shows or hides subforms depending
 * on compound-material use, and redraws the moisture drawing only when its tab is selected. It
 * then loads the climate grid and refreshes the WTA and E-CAD parts when their settings are on.
 * InitClimateValuesFromConstruction fills dgvClimate according to the selected Glaser norm and,
 * during form initialization, sets the Glaser-related controls from the construction's GlaserData.
 * The component tree is built lazily as a copy of a template tree.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
  public static partial class DBTools
  {
    public partial class ConstructionsPage : DetailsPage
    {
      /// <summary>
      /// When true the page serves a compound material: it becomes editable even if the base page
      /// is read-only, and the binding handler hides the catalog, craft component, additional data,
      /// moisture and admin subforms.
      /// </summary>
      public bool useForCompoundMaterial;
      internal ConstructionsPageTabPages selectedTabPage;
      readonly ToolTip toolTipLayers = new ToolTip();

      ETableLayout layoutCraftComponent;
      ETableLayout layoutFeuchteschutz;
      ETableLayout layoutFeuchteschutzChecks;
      ETableLayout layoutEcad;
      internal ESubForm subFormCraftComponent;
      ESubForm subFormFeuchteschutz;
      ESubForm subFormFeuchteschutzChecks;
      ESubForm subFormEcad;
      public FormConstr frmConstr;
      public DrawingPanel drawingPanel;
      DataGridView dgvClimate;
      TextBox tbxEvaluation;
      ELabel lblFraction;
      EButton btnEdit;
      bool fromFillLcaControls;

      public ConstructionsPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      /// <summary>
      /// Read-only only when the base says so and the page is not being used for a compound
      /// material.
      /// </summary>
      internal override bool readOnly => base.readOnly && !useForCompoundMaterial;

      #region EVENT-HANDLERS

      public event EventHandler<ConstructionsTabPageChangedEventArgs> ConstructionsTabPageChanged;
      protected void OnConstructionsTabPageChanged(ConstructionsTabPageChangedEventArgs e)
      {
        // Copied to a local first, so a handler removed between the null check and the call cannot
        // cause a null invocation.
        EventHandler<ConstructionsTabPageChangedEventArgs> handler = ConstructionsTabPageChanged;
        if (handler != null)
          handler(this, e);
      }

      #endregion

      #region EPanel 
      public EPanel ePanel;

      public Color BackgroundColor
      {
        set
        {
          // One chained assignment gives the form and every listed subform the same colour.
          eform.BackgroundColor = subFormCatalogs.BackgroundColor = subFormGeneralData.BackgroundColor =
          subFormAdditionalData.BackgroundColor = subFormCraftComponent.BackgroundColor =
          subFormFeuchteschutz.BackgroundColor = subFormAdmin.BackgroundColor = value;
        }
      }

      EConstruction largestEConstr = null;
      double largestEConstrFraction = 0;

      TreeView _tvwComp;
      public TreeView tvwComp
      {
        get
        {
          // Built on first access only; later calls return the same tree, so check states set on
          // it persist between bindings.
          if (_tvwComp == null)
          {
            _tvwComp = new TreeView();
            _tvwComp.BeginUpdate();

            _tvwComp.CheckBoxes = true;

            // Each top-level template node is cloned with its children. The template itself is
            // never changed when nodes are checked here.
            foreach (TreeNode node in tvwTemplateCraftsComponents.Nodes)
            {
              _tvwComp.Nodes.Add((TreeNode)node.Clone());
            }
            _tvwComp.EndUpdate();
          }
          return _tvwComp;
        }
      }
      public DataGridView dgvMaterials = new DataGridView();
      public EConstruction eConstr
      {
        // A typed view of EDBObject; the 'as' cast yields null when the bound object is not an
        // EConstruction.
        get { return EDBObject as EConstruction; }
        // Goes through SetEDBObject, so assigning a construction runs the normal binding path,
        // including the binding events.
        set { SetEDBObject(value); }
      }
      private void eform_AfterSetBindingObject(object sender, ZENTEFEN.UI.BindingObjectEventArgs e)
      {
        if (ePanel != null)
          ePanel.eConstr = eConstr;

        // The materials grid is refilled on every binding, whatever the show mode.
        FillMaterialsTable(eConstr, dgvMaterials);

        if (!useForCompoundMaterial)
        {
          // Checks the tree nodes that belong to this construction's dbId, then expands the tree
          // so the checked nodes are visible.
          CheckTreeViewComponents(eConstr.dbId, tvwComp);
          ExpandComponentsTree();
          if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
          {
            subFormCraftComponent.Visible = subFormAdditionalData.Visible = true;
            SetSubformFeuchteschutzVisible(true);
            if (subFormAdmin != null) subFormAdmin.Visible = true;
            RefreshTreeView();
            // The costlier largest-part lookup and moisture drawing run only while the moisture
            // tab is shown.
            if (eform.TabControl.SelectedTab == subFormFeuchteschutz.TabPage)
            {
              GetLargestHomogeneousPartOfConstruction();
              CallDrawFeuchteschutz();
            }
            
            // Info-Panels aktualisieren
            if (frmConstr != null && frmConstr.infoPanel != null)
              frmConstr.infoPanel.EConstruction = eConstr;

            if (subFormCatalogs != null)
              subFormCatalogs.Visible = !(EDBObject.dbId == -1);
          }
        }
        else
        {
          subFormCatalogs.Visible = subFormCraftComponent.Visible = subFormAdditionalData.Visible = false;
          SetSubformFeuchteschutzVisible(false);
          if (subFormAdmin != null) subFormAdmin.Visible = false;
        }

        InitClimateValuesFromConstruction();

        if (btn4108Hint is not null)
          btn4108Hint.Visible = eConstr.GlaserData.GlaserNorm is GlaserNorm.DIN_4108_3_2014 or GlaserNorm.DIN_4108_3_2018;

        if (DBModuleSettings.ExtendedFeuchteschutz || DBModuleSettings.ExtendedFeuchteschutzForZH)
        {
          // With the innermost-layer combo present, RefreshWTA handles the update. Otherwise only
          // the WTA dot and the Ampel picture are redrawn, if the WTA panel exists.
          if (cmbInnermostLayer != null)
            RefreshWTA();
          else if (drawingPanelWTA != null)
          {
            DrawDotWTA(drawingPanelWTA, eConstr, ShowMode);
            DrawAmpel();
          }
        }

        if (DBSettings.CanECAD && DBModuleSettings.ShowECAD)
        {
          RefreshColor();
        }
      }
      
      private static void SetCellReadOnly(DataGridView dataGridView, string columnName, int rowIndex, bool readOnly)
      {
        // Looks up the cell by column name and row index; a missing column name fails here.
        var cell = dataGridView[columnName, rowIndex];
        cell.ReadOnly = readOnly;
        // Read-only cells get the Control background and the same colours when selected, so they
        // look disabled and do not highlight. Editable cells go back to the grid defaults.
        cell.Style.ForeColor         = readOnly ? SystemColors.WindowText : dataGridView.DefaultCellStyle.ForeColor;
        cell.Style.BackColor         = readOnly ? SystemColors.Control    : dataGridView.DefaultCellStyle.BackColor;
        cell.Style.SelectionForeColor = readOnly ? SystemColors.WindowText : dataGridView.DefaultCellStyle.SelectionForeColor;
        cell.Style.SelectionBackColor = readOnly ? SystemColors.Control    : dataGridView.DefaultCellStyle.SelectionBackColor;
      }

      /// <summary>
      /// Always writes into dgvClimate, setting the value first and then the read-only styling.
      /// </summary>
      private void SetCellValue(string columnName, int rowIndex, object value, bool ro)
      {
        dgvClimate[columnName, rowIndex].Value = value;
        SetCellReadOnly(dgvClimate, columnName, rowIndex, ro);
      }

      private void InitClimateValuesFromConstruction()
      {
        isInitializingDgvClimate = true;

        var glaserData = eConstr.GlaserData;
        if (dgvClimate is not null)
        {
          // A construction set to the standard climate shows its values locked; cells that show a
          // dash are locked in every case.
          var ro = glaserData.UseStandardClimate;

          if (glaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2001)
          {
            SetCellValue("Time", rowTauperiode         , glaserData.T_T       , ro );
            SetCellValue("Time", rowVerdunstungsperiode, glaserData.T_V       , ro );
            SetCellValue("T_i" , rowTauperiode         , glaserData.Theta_iT  , ro );
            SetCellValue("T_e" , rowTauperiode         , glaserData.Theta_eT  , ro );
            SetCellValue("T_i" , rowVerdunstungsperiode, glaserData.Theta_iV  , ro );
            // Humidities are stored as fractions and shown as percentages, so 0.8 appears as 80.
            SetCellValue("phi_i", rowTauperiode        , glaserData.Phi_iT * 100, ro );
            SetCellValue("phi_e", rowTauperiode        , glaserData.Phi_eT * 100, ro );
            SetCellValue("phi_i", rowVerdunstungsperiode, glaserData.Phi_iV * 100, ro );
            SetCellValue("phi_e", rowVerdunstungsperiode, glaserData.Phi_eV * 100, ro );
            SetCellValue("T_eS", rowTauperiode         ,     "–"                 , true );
            // For a roof, row 1 shows Theta_eVS under T_eS and a locked dash under T_e. Otherwise
            // it shows Theta_eV under T_e and locks T_eS. Both cells are locked anyway under the
            // standard climate.
            SetCellValue("T_eS", rowVerdunstungsperiode, glaserData.Roof ? (object)glaserData.Theta_eVS : "–", ro || !glaserData.Roof);
            SetCellValue("T_e",  rowVerdunstungsperiode, glaserData.Roof ? "–" : (object)glaserData.Theta_eV, ro ||  glaserData.Roof);

            dgvClimate.Columns["T_eS"].Visible = true;
            dgvClimate.Columns["p_Vi"].Visible = false;
            dgvClimate.Columns["p_Ve"].Visible = false;
            dgvClimate.Columns["p_Vc"].Visible = false;
          }
          else // DIN 4108
          {
            SetCellValue("Time", rowTauperiode         , glaserData.T_T       , ro );
            SetCellValue("Time", rowVerdunstungsperiode, glaserData.T_V       , ro );
            SetCellValue("T_i" , rowTauperiode         , glaserData.Theta_iT  , ro );
            SetCellValue("T_e" , rowTauperiode         , glaserData.Theta_eT  , ro );
            // Under the other norms row 1 has no temperatures or humidities; these cells are
            // locked dashes.
            SetCellValue("T_i" , rowVerdunstungsperiode,     "–"                , true );
            SetCellValue("phi_i", rowTauperiode        , glaserData.Phi_iT * 100, ro );
            SetCellValue("phi_e", rowTauperiode        , glaserData.Phi_eT * 100, ro );
            SetCellValue("phi_i", rowVerdunstungsperiode,     "–"                , true );
            SetCellValue("phi_e", rowVerdunstungsperiode,     "–"                , true );
            SetCellValue("T_eS", rowVerdunstungsperiode,      "–"                , true );
            SetCellValue("T_e" , rowVerdunstungsperiode,      "–"                , true );
            
            dgvClimate.Columns["T_eS"].Visible = false;
            dgvClimate.Columns["p_Vi"].Visible = true;
            dgvClimate.Columns["p_Ve"].Visible = true;
            dgvClimate.Columns["p_Vc"].Visible = true;

            // The pressure columns are shown here and hold values only in row 1; row 0 gets locked
            // dashes.
            SetCellValue("p_Vi", rowTauperiode         , "–"            , true );
            SetCellValue("p_Ve", rowTauperiode         , "–"            , true );
            SetCellValue("p_Vc", rowTauperiode         , "–"            , true );
            SetCellValue("p_Vi", rowVerdunstungsperiode, glaserData.P_iV, ro );
            SetCellValue("p_Ve", rowVerdunstungsperiode, glaserData.P_eV, ro );
            SetCellValue("p_Vc", rowVerdunstungsperiode, glaserData.P_cV, ro );

            if (cbRoof is not null)
              cbRoof.Visible = eConstr.GlaserData.UseStandardClimate;
          }
        }

        // Controls are set from GlaserData only while the form initializes. Each control is
        // null-checked because it exists only on the pages that created it.
        if (eform.IsInitializingForm)
        {
          if (rbgGlaserNorm is not null)
            rbgGlaserNorm.SetSelectedChoice(eConstr.GlaserData.GlaserNorm);        
          if (cbGlaserXAxis is not null)
            cbGlaserXAxis.Checked = eConstr.GlaserData.ShowSDOnGlaserAbscissa;
          if (cbRoof is not null)
            cbRoof.Checked = eConstr.GlaserData.Roof;
          if (cbUseStandardClimate is not null)
            cbUseStandardClimate.Checked = eConstr.GlaserData.UseStandardClimate;
          if (cbDryingReserve is not null)
            cbDryingReserve.Checked = eConstr.GlaserData.WithDryingReserve;
          if (rbgDryingReserve is not null)
            rbgDryingReserve.SetSelectedChoice(eConstr.GlaserData.dryingReserveType);
        }

        // Lowered only after the grid and controls are set, so changes made above are never taken
        // for user edits.
        isInitializingDgvClimate = false;
      }
      #endregion
    }
  }
}
