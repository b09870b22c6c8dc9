/*
 * Builds the construction details form and keeps its drawings and colour swatch current, working
 * on the fields and subforms declared here and in the other part of ConstructionsPage.
 * MakeDetailsPage picks where the EForm lives and which form type it binds, then adds the
 * general-data subform and, except in first-page mode, the other subforms, each gated by show mode
 * and module settings. It attaches the binding handlers only after eform.End(). It then syncs
 * state for the initially selected tab before subscribing to later tab changes.
 * CallDrawFeuchteschutz and RefreshColor are the redraw entry points used after a construction is
 * bound.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Newtonsoft.Json;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
  public static partial class DBTools
  {
    public partial class ConstructionsPage
    {
      public const float heightOfConstructionPanel = 250;

      const bool showHint4108Button = false;

      public EGlaserConditions glaserConditions;
      bool fromSetGlaserConditionControls;
      public const float fontSizePrintFSCaption = 28f;
      public const float fontSizePrintFSLegend = 28f;
      /// <summary>
      /// Row indices into dgvClimate: row 0 holds the Tauperiode values and row 1 the
      /// Verdunstungsperiode values, as filled by InitClimateValuesFromConstruction.
      /// </summary>
      const int rowTauperiode = 0;
      const int rowVerdunstungsperiode = 1;

      #region DETAILS PAGE TAB 'KENNDATEN'

      bool dgvClimate_SelectionChangedIsActive = false;
      /// <summary>
      /// Raised while InitClimateValuesFromConstruction writes into dgvClimate and lowered when it
      /// finishes, so other code can tell grid filling apart from user edits.
      /// </summary>
      bool isInitializingDgvClimate = false;
      bool glaserHintShownInThisSession = false;
      ECheckBox cbRoof;
      ECheckBox cbUseStandardClimate;
      ERadioButtonGroup rbgGlaserNorm;
      ECheckBox cbGlaserXAxis;
      public EDecimalBox dcbUValue;
      public EDecimalBox dcbRValue;

      DateTimePicker dtpErfassung;
      #endregion

      #region DETAILS PAGE TAB 'WTA 6-4'

      public const string idSubformWTA = "subform_WTA";

      ESubForm subFormWTA64;
      ETableLayout layoutWTA64;
      DrawingPanel drawingPanelWTA;
      ELabel lblRValueInsulation;
      EDecimalBox dbRValueInsulation;
      ERichLabel lblSdValueInsulation;
      EDecimalBox dbSdValueInsulation;
      static EDecimalBox dbTotalRValue;
      ELabel lblMinR1;
      ELabel lblMinR2;
      PictureBox pbAmpel;
      ELabel lblSubsurfaceType;
      ERadioButtonGroup rbgSubsurfaceType;
      ELabel lblCommentWTAAbsorbent;
      ETextBox tbCommentWTAAbsorbent;
      ELabel lblWTAExtended;
      ELabel lblWTAExtended1;
      ERadioButtonGroup rbgWTAExtended1;
      ELabel lblWTAExtended1Comment;
      ETextBox tbWTAExtended1Comment;
      ELabel lblWTAExtended2;
      ERadioButtonGroup rbgWTAExtended2;
      ELabel lblWTAExtended2Comment;
      ETextBox tbWTAExtended2Comment;
      ELabel lblWTAExtended3;
      ERadioButtonGroup rbgWTAExtended3;
      ELabel lblWTAExtended3Comment;
      ETextBox tbWTAExtended3Comment;
      ELabel lblWTAResult;
      EButton btn4108Hint;
      ELabel lblDryingReserve;
      ECheckBox cbDryingReserve;
      ERadioButtonGroup rbgDryingReserve;
      List<ECheckBox> cbListConditionNotNecessary;
      List<ECheckBox> cbListConditionNotPossible;
      List<ECheckBox> cbListConditionWithRestrictions;
      ECheckBox cbConditionWithoutRestrictions;
      ELabel lblCommentNotNecessary;
      ETextBox tbCommentNotNecessary;
      ELabel lblHintNotPossible1;
      ELabel lblHintNotPossible2;
      ELabel lblHintWithRestriction1;
      ELabel lblHintWithRestriction2;
      ELabel lblHeadlineFeuchteschutzChecks;
      ELabel lblFeuchteschutzCheckHint;
      EComboBox cmbInnermostLayer;
      /// <summary>
      /// Holds the innermost layer remembered from an earlier selection.
      /// </summary>
      EConstructionLayer lastInnermostLayer;
      ELabel lblInnermostLayer;
      ELabel lblBrickWallRValue;
      EDecimalBox dbBrickWallRValue;
      ELabel lblMinRBrickWall1;
      ELabel lblMinRBrickWall2;
      ELabel lblCheckWTA;
      ECheckBox cbCheckWTA;

      /// <summary>
      /// Name of the layer that DrawDotWTA-related drawing uses for the WTA dot.
      /// </summary>
      const string layerDotWTA = "layer1";
      bool withWTA = false;
      bool simplifiedWTA = false;

      #endregion

      bool lastFeuchteschutzVisible;

      private void CallDrawFeuchteschutz()
      {
        // On the RATionalization and E-CAD tabs nothing is drawn, even when a construction is
        // bound.
        if (selectedTabPage is ConstructionsPageTabPages.RATionalization or ConstructionsPageTabPages.Ecad)
          return;

        if (drawingPanel is null || eConstr is null)
          return;

        // Draws with the print caption and legend font sizes rather than screen sizes.
        DrawFeuchteschutz(DrawingPanel.PanelTypes.Feuchteschutz, drawingPanel, eConstr, fontSizePrintFSCaption, fontSizePrintFSLegend, ShowMode);
      }

      #region Tab 'LCA'

      ESubForm subFormLca;
      ETableLayout layoutLca;
      EDataGrid<EMaterial> dgLcaMaterialParts;
      public Dictionary<int, List<LcaMaterialPart>> lcaMaterialParts = [];
      List<LcaMaterialPart> currentLcaMaterialParts;
      ETextBox tbLcaMaterial;
      ETextBox tbLcaParameter;
      EButton btnSelectLcaParameter;
      EDecimalBox dbLcaParamterPercentage;
      ECheckBox cb2ndLcaParameter;
      ETextBox tb2ndLcaParameter;
      EButton btnSelect2ndLcaParameter;
      EDecimalBox db2ndLcaParamterPercentage;
      ELabel lblLcaMaterial;
      ELabel lblLcaParameter;
      ELabel lblLcaParameterPercentage;
      ELabel lbl2ndLcaParameter;
      ELabel lbl2ndLcaParameterPercentage;
      public const string idSubformLca = "subform_Lca";

      #endregion

      #region Tab 'E-CAD'
      public const string idSubformEcad = "subform_Ecad";
      ETextBox tbShortName;
      ETextBox tbColor;
      #endregion


      protected override void MakeDetailsPage(Panel panelBackground)
      {
        if (ShowMode == DetailsPageShowMode.ShowInDBModule)
        {
          // In the DB module the form is not placed in panelBackground; it is registered with
          // DBModule instead.
          eform = new EForm(ELoc.Get("DetailsPage.Parameters", "Kenndaten"), typeof(EConstruction));
          DBModule.AddEForm(eform);
        }
        else
        {
          // Admin editing binds the form to EConstructionAdmin instead of EConstruction, so the
          // admin-only fields can bind.
          if (!adminEdit)
            eform = new EForm(panelBackground, ELoc.Get("DetailsPage.Parameters", "Kenndaten"), typeof(EConstruction));
          else
            eform = new EForm(panelBackground, ELoc.Get("DetailsPage.Parameters", "Kenndaten"), typeof(EConstructionAdmin));
        }

        InitGeneralData();
        // First-page mode stops after the general data: no catalogs, craft component, moisture,
        // WTA, E-CAD or admin subforms are created there, so their fields stay null.
        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitAdditionalData();
          InitCatalogs();
          // Uses the configured external help topic when one exists for the key, otherwise the
          // local page name.
          subFormCatalogs.helpTopic = externalHelpTopics.ContainsKey("ConstructionCatalogs") ? externalHelpTopics["ConstructionCatalogs"] : "ConstructionCatalogs.htm";

          InitCraftComponent();
          // LCA needs all of these: an in-panel edit mode, the LCA licence and the debug setting.
          if ((ShowMode == DetailsPageShowMode.EditInPanel || ShowMode == DetailsPageShowMode.AdminEditInPanel) && DBSettings.CanLca 
            && DBModuleSettings.IsDebug)
          {
            InitLca();
          }
          InitFeuchteschutzChecks();
          InitFeuchteschutz();

          if (DBModuleSettings.ExtendedFeuchteschutz || DBModuleSettings.ExtendedFeuchteschutzForZH)
          {
            // Either extended moisture setting adds the WTA subform; the flag passed in tells it
            // whether the ZH variant applies.
            InitWTA64(DBModuleSettings.ExtendedFeuchteschutzForZH);
          }

          if (DBModuleSettings.ShowECAD && DBSettings.CanECAD)
          {
            InitEcad();
          }

          if (adminEdit)
          {
            InitAdminTab();
          }
        }

        // The binding handlers are attached after End(), once every subform above exists for them
        // to update.
        eform.End();
        eform.PreSetBindingObject += new EventHandler<ZENTEFEN.UI.BindingObjectEventArgs>(eform_PreSetBindingObject);
        eform.AfterSetBindingObject += new EventHandler<ZENTEFEN.UI.BindingObjectEventArgs>(eform_AfterSetBindingObject);

        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          // Called once by hand with null arguments so the state for the tab selected at start is
          // set up. Only then is the handler subscribed for later tab changes.
          TabControl_Selected(null, null);
          eform.TabControl.Selected += new TabControlEventHandler(TabControl_Selected);
        }
      }

      private void InitEcad()
      {
        subFormEcad = eform.AddSubForm(idSubformEcad, "E-CAD");
        layoutEcad = subFormEcad.AddTableLayout(new(2, 1));
        layoutEcad.AddRow();
        layoutEcad.AddLabel(null, "Kurzbezeichnung", false);
        // The short name box binds to shortName and follows the buffered read-only state.
        tbShortName = layoutEcad.AddTextBox(ERenderHints.RestOfRowHints, nameof(EConstruction.shortName));
        tbShortName.ReadOnly = readOnlyBuffered;

        layoutEcad.AddRow();
        layoutEcad.AddLabel(null, "Farbe", false);
        // Unbound and always read-only; RefreshColor paints it with the construction colour, so it
        // works as a swatch rather than a text field.
        tbColor = layoutEcad.AddTextBox(null, null);
        tbColor.ReadOnly = true;

        if (!readOnlyBuffered)
        {
          layoutEcad.AddRow();
          layoutEcad.AddEmptyCell();
          var flp = layoutEcad.AddFlowLayoutPanel(ERenderHints.RestOfRowHints);
          flp.AddButton("Farbe ändern", (sender, args) => 
          {
            var colorDialog = new ColorDialog();
            // ColorDialog.CustomColors takes ints in 0x00BBGGRR order, hence R + (G << 8) + (B <<
            // 16). Pure red (255, 0, 0) becomes 255 and pure blue (0, 0, 255) becomes 16711680.
            colorDialog.CustomColors = GetAllColors().Values.Select(c=> c.R + (c.G << 8) + (c.B << 16)).ToArray();
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
              // Stored as a full ARGB int; RefreshColor reads it back with Color.FromArgb.
              eConstr.Color = colorDialog.Color.ToArgb();
              RefreshColor();

            }
          });
        }
      }

      private void RefreshColor()
      {
        if (tbColor != null)
        {
          var color = Color.FromArgb(eConstr.Color);
          // Replaces the stored alpha with 255, so the swatch is drawn opaque whatever alpha was
          // saved.
          color = Color.FromArgb(255, color);
          // Fore and back colour are set to the same value, so any text vanishes and the box shows
          // a solid block of the colour.
          tbColor.TextBox.ForeColor = tbColor.TextBox.BackColor = eConstr != null && color.A == 255 ? color : SystemColors.Control;
        }
      }
    }
  }
}
