/*
 * Builds and fills the details page for one building material inside the form framework.
 * MakeDetailsPage always lays out the general-data table. Unless only the first page is shown, it
 * also adds tabs for thicknesses, catalogs and further data, plus LCA categories, Esther material
 * functions and admin data when the settings allow them. Each time the form binds a material,
 * eform_AfterSetBindingObject fills the controls that aren't data-bound: thickness rows, LCA check
 * marks, Esther rows, compound layers and the colour swatch. It then switches field visibility.
 * Esther rows go back into the material only through WriteEstherFunctionsToMaterial, and
 * CheckEstherFunctions validates them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Tools;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
  public static partial class DBTools
  {
    /// <summary>
    /// Details-Seite eines Baustoffs: Kenndaten (λ, ρ, c, µ bzw. sd, Luftschicht, Farbe, Schraffur), Dicken,
    /// Kataloge, weitere Angaben, Ökobilanz-Kategorien und Esther-Funktionen (wenn eingeschaltet).
    /// </summary>
    public class MaterialsPage : DetailsPage
    {
      /// <summary>der Dialog, in dem die Seite liegt (FormMat), sonst null</summary>
      public FormMat frmMat;
      /// <summary>die Dicken des Baustoffs; DataSource ist eine DataTable mit der Spalte "Thickness" (in der Längeneinheit)</summary>
      public DataGridView dgvThickness;
      /// <summary>die Ökobilanz-Kategorien (Tag: LcaCategory), angehakt die des Baustoffs</summary>
      public TreeView treeViewLcaCategories;
      /// <summary>im DBModul (Auswahlmodus) wird eine Dicke aus der Dickentabelle gewählt</summary>
      public bool SelectThickness;

      /// <summary>
      /// Backing table for dgvThickness, one double per row in the display length unit. It is
      /// created only in InitThickness, so it stays null when the page shows just the first page.
      /// </summary>
      DataTable dtThickness;
      /// <summary>
      /// Fallback for SelectedThickness when no usable grid row is current. It is also the value
      /// FillThickness tries to reselect after reloading.
      /// </summary>
      double selectedThickness;
      /// <summary>
      /// True only while FillLcaCategories sets check marks in code, so the BeforeCheck handler
      /// doesn't cancel them on read-only pages or for non-level-3 nodes.
      /// </summary>
      bool fillingLcaCategories;
      /// <summary>
      /// Sub forms and grids below stay null unless their Init method ran, and the Fill, Check and
      /// Write methods test for that.
      /// </summary>
      ESubForm subFormThickness;
      ESubForm subFormLcaCategories;
      ESubForm subFormEsther;
      ETableLayout layoutThickness;
      DataGridView dgvEsther;
      DataGridView dgvCompoundLayers;
      ELabel lblCompound;

      /// <summary>
      /// Kept as fields because EnableControls shows or hides them depending on the air-layer and
      /// sd flags.
      /// </summary>
      EDecimalBox dbLambda;
      ELabel lblLambda;
      ELabel lblLambdaUnit;
      EDecimalBox dbMueMin;
      EDecimalBox dbMueMax;
      ELabel lblMue;
      ELabel lblMueTo;
      EDecimalBox dbSd;
      ELabel lblSd;
      ELabel lblSdUnit;
      ECheckBox cbSdValid;
      ECheckBox cbAirLayer;
      ELabel lblVentilation;
      EComboBox cmbVentilation;
      PictureBox pbColor;

      /// <summary>
      /// Only stores the mode; all controls come from MakeDetailsPage.
      /// </summary>
      public MaterialsPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      public EMaterial eMat
      {
        // The as-cast gives null when the bound object isn't an EMaterial, and every fill method
        // returns early in that case.
        get { return EDBObject as EMaterial; }
        set { SetEDBObject(value); }
      }

      /// <summary>
      /// Die in der Dickentabelle gewählte Dicke in mm (ohne Auswahl die zuletzt gesetzte).
      /// </summary>
      public double SelectedThickness
      {
        get
        {
          // Reads the thickness from the current grid row, but only if the grid exists, a row is
          // current, it is bound to a DataRowView and that row isn't marked deleted.
          if (dgvThickness != null && dgvThickness.CurrentRow != null && dtThickness != null
              && dgvThickness.CurrentRow.DataBoundItem is DataRowView rowView && rowView.Row.RowState != DataRowState.Deleted)
          {
            object value = rowView["Thickness"];
            // An empty cell (DBNull) falls through to the stored value. Otherwise the cell is
            // converted with the unit arguments swapped relative to FillThickness, taking it from
            // the display unit back to the unit of thicknessList.
            if (value != DBNull.Value)
              return UnitHelpers.GetValue(DBModuleSettings.LengthUnit, LengthUnits.m, Convert.ToDouble(value));
          }
          return selectedThickness;
        }
        set
        {
          // Stored first, so the value survives when the grid isn't built or no row matches.
          // Moving the current cell happens only when SelectThickness is set.
          selectedThickness = value;
          SelectThicknessRow(value);
        }
      }

      /// <summary>
      /// Die Kategorien der Baustoffe (MaterialCategory) zur Auswahl.
      /// </summary>
      public ESelectChoice[] MaterialCategories
      {
        get
        {
          // Produces one choice per MaterialCategory member, in the order Enum.GetValues returns
          // them (by value). Each text comes from a key built from the member name, with the name
          // itself as fallback; None has its own text.
          return Enum.GetValues(typeof(MaterialCategory)).Cast<MaterialCategory>()
            .Select(mc => new ESelectChoice(mc, mc == MaterialCategory.None
              ? ELoc.Get("MaterialsPage.Category.None", "keine Kategorie")
              : ELoc.Get("MaterialsPage.Category." + mc, mc.ToString())))
            .ToArray();
        }
      }

      internal static ESelectChoice[] VentilationChoices
      {
        get
        {
          return new[]
          {
            new ESelectChoice(AirLayerVentilation.None, ELoc.Get("MaterialsPage.Ventilation.None", "ruhend")),
            new ESelectChoice(AirLayerVentilation.Weak, ELoc.Get("MaterialsPage.Ventilation.Weak", "schwach belüftet")),
            new ESelectChoice(AirLayerVentilation.Strong, ELoc.Get("MaterialsPage.Ventilation.Strong", "stark belüftet"))
          };
        }
      }

      internal static ESelectChoice[] HatchChoices
      {
        get
        {
          // The values are passed as int, whereas VentilationChoices passes the enum members
          // themselves.
          return new[]
          {
            new ESelectChoice((int)Hatches.Plain, ELoc.Get("MaterialsPage.Hatch.Plain", "ohne Schraffur")),
            new ESelectChoice((int)Hatches.Crosses, ELoc.Get("MaterialsPage.Hatch.Crosses", "Kreuze")),
            new ESelectChoice((int)Hatches.Insulation, ELoc.Get("MaterialsPage.Hatch.Insulation", "Dämmstoff")),
            new ESelectChoice((int)Hatches.Sealant, ELoc.Get("MaterialsPage.Hatch.Sealant", "Abdichtung")),
            new ESelectChoice((int)Hatches.Wood, ELoc.Get("MaterialsPage.Hatch.Wood", "Holz")),
            new ESelectChoice((int)Hatches.WoodTransverse, ELoc.Get("MaterialsPage.Hatch.WoodTransverse", "Holz (quer)")),
            new ESelectChoice((int)Hatches.WoodLongitudinal, ELoc.Get("MaterialsPage.Hatch.WoodLongitudinal", "Holz (längs)")),
            new ESelectChoice((int)Hatches.Metal, ELoc.Get("MaterialsPage.Hatch.Metal", "Metall")),
            new ESelectChoice((int)Hatches.ConcreteArmoured, ELoc.Get("MaterialsPage.Hatch.ConcreteArmoured", "Stahlbeton")),
            new ESelectChoice((int)Hatches.ConcreteUnarmoured, ELoc.Get("MaterialsPage.Hatch.ConcreteUnarmoured", "Beton")),
            new ESelectChoice((int)Hatches.Brick, ELoc.Get("MaterialsPage.Hatch.Brick", "Mauerwerk")),
            new ESelectChoice((int)Hatches.Plaster, ELoc.Get("MaterialsPage.Hatch.Plaster", "Putz")),
            new ESelectChoice((int)Hatches.None, ELoc.Get("MaterialsPage.Hatch.None", "keine"))
          };
        }
      }

      protected override void MakeDetailsPage(Panel panelBackground)
      {
        // In admin edit the form is built against EMaterialAdmin instead of EMaterial.
        CreateEForm(panelBackground, adminEdit ? typeof(EMaterialAdmin) : typeof(EMaterial));

        InitGeneralData();
        // With ShowFirstPageInPanel only the general data exist, so dtThickness,
        // treeViewLcaCategories and dgvEsther stay null.
        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitThickness();
          InitCatalogs();
          // An entry in externalHelpTopics overrides the default help file for the catalog tab.
          subFormCatalogs.helpTopic = externalHelpTopics.ContainsKey("MaterialCatalogs") ? externalHelpTopics["MaterialCatalogs"] : "MaterialCatalogs.htm";
          InitAdditionalData();
          // The LCA tab needs both the module option and the database capability; the Esther tab
          // follows the same rule.
          if (DBModuleSettings.WithLcaData && DBSettings.CanLca)
            InitLcaCategories();
          if (DBModuleSettings.WithEstherData && DBSettings.CanEstherData)
            InitEstherFunctions();
          if (adminEdit)
            InitAdminTab();
        }

        // The handler is attached after End. From then on every newly bound material triggers the
        // fill methods and EnableControls.
        eform.End();
        eform.AfterSetBindingObject += eform_AfterSetBindingObject;
      }

      void InitGeneralData()
      {
        layoutGeneralData = eform.AddTableLayout(GeneralDataHints());
        AddNameRow(layoutGeneralData);

        layoutGeneralData.AddRow();
        // Empty placeholder; FillCompoundLayers sets its text and visibility.
        lblCompound = layoutGeneralData.AddLabel(ERenderHints.RestOfRowHints, "", false);

        cbAirLayer = AddCheckBoxRow(layoutGeneralData, ELoc.Get("MaterialsPage.AirLayer", "Luftschicht"), "isAirLayer",
          ELoc.Get("MaterialsPage.AirLayerText", "Luftschicht nach DIN EN ISO 6946 (R aus der Dicke)"));
        // Toggling the checkbox re-runs EnableControls, which swaps the λ row for the ventilation
        // row.
        cbAirLayer.ModifiedHandler += EnableControls;

        layoutGeneralData.AddRow();
        lblVentilation = layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.Ventilation", "Belüftung der Luftschicht"), false);
        // Visible only for air layers, as decided in EnableControls.
        cmbVentilation = layoutGeneralData.AddComboBox(null, "ventilation", VentilationChoices);
        cmbVentilation.ReadOnly = readOnlyBuffered;
        cmbVentilation.Control.Name = "ventilation";

        layoutGeneralData.AddRow();
        lblLambda = layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.Lambda", "Wärmeleitfähigkeit λ"), false);
        dbLambda = layoutGeneralData.AddDecimalBox(null, "lambda", new EDecimalFormat(0, 1000, 0.001, 3));
        dbLambda.ReadOnly = readOnlyBuffered;
        dbLambda.Control.Name = "lambda";
        lblLambdaUnit = layoutGeneralData.AddLabel(null, "W/(mK)", false);

        // λ10 appears only with the capability and either admin mode or Esther data. It isn't kept
        // in a field, so EnableControls never hides it.
        if (DBSettings.CanLambda10 && (DBSettings.AdminMode || DBModuleSettings.WithEstherData))
          AddDecimalRow(layoutGeneralData, ELoc.Get("MaterialsPage.Lambda10", "Wärmeleitfähigkeit λ10,tr"), "lambda_10", new EDecimalFormat(0, 1000, 0.001, 4, true), "W/(mK)");

        AddDecimalRow(layoutGeneralData, ELoc.Get("MaterialsPage.Rho", "Rohdichte ρ"), "rho", new EDecimalFormat(0, 100000, 10, 1, true), "kg/m³");
        AddDecimalRow(layoutGeneralData, ELoc.Get("MaterialsPage.C", "Spezifische Wärmekapazität c"), "c", new EDecimalFormat(0, 100, 0.01, 3, true), "kJ/(kgK)");

        cbSdValid = AddCheckBoxRow(layoutGeneralData, ELoc.Get("MaterialsPage.Moisture", "Feuchteschutz"), "sd_gueltig",
          ELoc.Get("MaterialsPage.SdValid", "sd-Wert statt µ angeben (z.B. Folien)"));
        // Toggling switches between the µ pair (min to max) and the sd row.
        cbSdValid.ModifiedHandler += EnableControls;

        layoutGeneralData.AddRow();
        lblMue = layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.Mue", "Wasserdampf-Diffusionswiderstandszahl µ"), false);
        dbMueMin = layoutGeneralData.AddDecimalBox(null, "mueMin", new EDecimalFormat(0, 10000000, 1, 1, true));
        dbMueMin.ReadOnly = readOnlyBuffered;
        dbMueMin.Control.Name = "mueMin";
        lblMueTo = layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.MueTo", "bis"), false);
        dbMueMax = layoutGeneralData.AddDecimalBox(null, "mueMax", new EDecimalFormat(0, 10000000, 1, 1, true));
        dbMueMax.ReadOnly = readOnlyBuffered;
        dbMueMax.Control.Name = "mueMax";
        // Left anchor with a fixed width keeps the max box from stretching across its cell.
        dbMueMax.Control.Anchor = AnchorStyles.Left;
        dbMueMax.Control.Width = 150;

        layoutGeneralData.AddRow();
        lblSd = layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.Sd", "Diffusionsäquivalente Luftschichtdicke sd"), false);
        dbSd = layoutGeneralData.AddDecimalBox(null, "sd_Wert", new EDecimalFormat(0, 100000, 0.01, 3, true));
        dbSd.ReadOnly = readOnlyBuffered;
        dbSd.Control.Name = "sd_Wert";
        lblSdUnit = layoutGeneralData.AddLabel(null, "m", false);

        if (DBSettings.CanMaterialCategory)
        {
          layoutGeneralData.AddRow();
          layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.Category", "Kategorie"), false);
          EComboBox cmbCategory = layoutGeneralData.AddComboBox(null, "category", MaterialCategories);
          // The category can be changed only in admin mode, and never when the page is read-only.
          cmbCategory.ReadOnly = readOnlyBuffered || !DBSettings.AdminMode;
        }

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(null, ELoc.Get("MaterialsPage.Hatch", "Darstellung"), false);
        EComboBox cmbHatch = layoutGeneralData.AddComboBox(null, "hatchId", HatchChoices);
        cmbHatch.ReadOnly = readOnlyBuffered;
        // Colour swatch with no binding. Its BackColor is set from colorId in
        // eform_AfterSetBindingObject.
        pbColor = new PictureBox { Width = 40, Height = 20, BorderStyle = BorderStyle.FixedSingle };
        layoutGeneralData.AddControlToLayout(new ERenderHints(), pbColor);

        // Fixed-height row for the layer grid, which stays hidden unless the material is compound.
        layoutGeneralData.AddRow(new ERowHints(SizeType.Absolute, 120));
        dgvCompoundLayers = NewReadOnlyGrid();
        dgvCompoundLayers.Columns.Add("LayerNo", ELoc.Get("MaterialsPage.Compound.LayerNo", "Schicht"));
        dgvCompoundLayers.Columns.Add("Material", ELoc.Get("MaterialsPage.Compound.Material", "Baustoff"));
        dgvCompoundLayers.Columns.Add("Thickness", ELoc.Get("MaterialsPage.Compound.Thickness", "Dicke [mm]"));
        dgvCompoundLayers.Columns["Material"].FillWeight = 300;
        layoutGeneralData.AddControlToLayout(ERenderHints.RestOfRowHints, dgvCompoundLayers);
      }

      /// <summary>
      /// Factory for display-only grids with full-row selection and filled columns. Here it makes
      /// the compound layer grid.
      /// </summary>
      internal static DataGridView NewReadOnlyGrid()
      {
        return new DataGridView
        {
          Dock = DockStyle.Fill,
          ReadOnly = true,
          AllowUserToAddRows = false,
          AllowUserToDeleteRows = false,
          AllowUserToResizeRows = false,
          RowHeadersVisible = false,
          SelectionMode = DataGridViewSelectionMode.FullRowSelect,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
          BackgroundColor = SystemColors.Window
        };
      }

      void InitThickness()
      {
        subFormThickness = eform.AddSubForm(StandardImage.Thickness, ELoc.Get("MaterialsPage.Thickness", "Dicken"));
        layoutThickness = subFormThickness.AddTableLayout(new ETableLayoutHints(new EColHints[] { new EColHints(SizeType.Absolute, 250), new EColHints(SizeType.Percent, 100) }));
        layoutThickness.AddRow();
        layoutThickness.AddLabel(ERenderHints.RestOfRowHints, string.Format(ELoc.Get("MaterialsPage.ThicknessHint", "Lieferbare Dicken des Baustoffs [{0}]"), LengthUnitText), false);
        layoutThickness.AddRow(new ERowHints(SizeType.Absolute, 250));
        // A typed double column lets the grid add, edit and delete rows itself. FillThickness
        // reloads it from thicknessList for each material.
        dtThickness = new DataTable("Thickness");
        dtThickness.Columns.Add("Thickness", typeof(double));
        dgvThickness = new DataGridView
        {
          Dock = DockStyle.Fill,
          AllowUserToAddRows = !readOnlyBuffered,
          AllowUserToDeleteRows = !readOnlyBuffered,
          ReadOnly = readOnlyBuffered,
          RowHeadersVisible = !readOnlyBuffered,
          SelectionMode = DataGridViewSelectionMode.FullRowSelect,
          MultiSelect = false,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
          DataSource = dtThickness
        };
        dgvThickness.DataBindingComplete += (s, e) =>
        {
          if (dgvThickness.Columns.Contains("Thickness"))
          {
            dgvThickness.Columns["Thickness"].HeaderText = string.Format(ELoc.Get("MaterialsPage.ThicknessColumn", "Dicke [{0}]"), LengthUnitText);
            dgvThickness.Columns["Thickness"].DefaultCellStyle.Format = "0.###";
          }
        };
        // Suppresses the exception that text which can't be stored in the double column would
        // otherwise raise.
        dgvThickness.DataError += (s, e) => { e.ThrowException = false; };
        layoutThickness.AddControlToLayout(new ERenderHints(), dgvThickness);
      }

      /// <summary>
      /// Die Einheit der Dicken (die Werte in Materials_Thickness sind Millimeter in der Standard-Längeneinheit).
      /// </summary>
      static string LengthUnitText
      {
        get
        {
          switch (DBModuleSettings.LengthUnit)
          {
            case LengthUnits.Centimeters: return "cm";
            case LengthUnits.Millimeters: return "µm";
            default: return "mm";
          }
        }
      }

      void FillThickness()
      {
        if (dtThickness == null)
          return;
        // Clear, then add in order, then AcceptChanges, so the loaded values count as unchanged
        // rows rather than new ones.
        dtThickness.Clear();
        if (eMat?.thicknessList != null)
        {
          // Sorted ascending and converted to the display unit, so a list {0.2, 0.1} shows 0.1
          // first.
          foreach (double thickness in eMat.thicknessList.OrderBy(t => t))
            dtThickness.Rows.Add(UnitHelpers.GetValue(LengthUnits.m, DBModuleSettings.LengthUnit, thickness));
        }
        dtThickness.AcceptChanges();
        SelectThicknessRow(selectedThickness);
      }

      void SelectThicknessRow(double thickness)
      {
        // Runs only in selection mode, and only after InitThickness has built the grid.
        if (dgvThickness == null || dtThickness == null || !SelectThickness)
          return;
        // Compares in the display unit with a 1e-9 tolerance; the first match becomes current. If
        // nothing matches, the current cell stays where it was.
        double shown = UnitHelpers.GetValue(LengthUnits.m, DBModuleSettings.LengthUnit, thickness);
        for (int i = 0; i < dgvThickness.Rows.Count; i++)
        {
          if (dgvThickness.Rows[i].DataBoundItem is DataRowView rowView && rowView["Thickness"] is double d && Math.Abs(d - shown) < 1e-9)
          {
            dgvThickness.CurrentCell = dgvThickness.Rows[i].Cells[0];
            return;
          }
        }
      }

      void InitLcaCategories()
      {
        subFormLcaCategories = eform.AddSubForm(StandardImage.LcaCategories, ELoc.Get("MaterialsPage.LcaCategories", "Ökobilanz"));
        ETableLayout layout = subFormLcaCategories.AddTableLayout(new ETableLayoutHints(new EColHints[] { new EColHints(SizeType.Percent, 100) }));
        layout.AddRow();
        layout.AddLabel(null, ELoc.Get("MaterialsPage.LcaCategoriesHint", "Kategorien der Ökobilanz-Datensätze, die zu diesem Baustoff passen"), false);
        layout.AddRow(new ERowHints(SizeType.Absolute, 300));
        treeViewLcaCategories = new TreeView { CheckBoxes = true, Dock = DockStyle.Fill };
        // Users can tick only level-3 nodes (three dot-separated parts, e.g. "4.1.3") and nothing
        // on read-only pages. While fillingLcaCategories is set, every change passes.
        treeViewLcaCategories.BeforeCheck += (s, e) => { e.Cancel = !fillingLcaCategories && (readOnlyBuffered || !(e.Node.Tag is LcaCategory c) || c.level != 3); };
        layout.AddControlToLayout(ERenderHints.RestOfRowHints, treeViewLcaCategories);

        // Sorting by CategoryId puts a prefix such as "4.1" before "4.1.3" under text ordering.
        // The parent is then already in nodes when its child is read.
        DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM LcaCategories ORDER BY CategoryId", true);
        // Without a result the tree stays empty, and FillLcaCategories then checks nothing.
        if (dt == null)
          return;
        Dictionary<string, TreeNode> nodes = new Dictionary<string, TreeNode>();
        foreach (DataRow row in dt.Rows)
        {
          string catId = Convert.ToString(row["CategoryId"]).Trim();
          // The Name column is optional; without it the id doubles as the name.
          string name = dt.Columns.Contains("Name") ? Convert.ToString(row["Name"]) : catId;
          // Level counts the dot-separated parts: "4" is 1, "4.1" is 2, "4.1.3" is 3.
          LcaCategory category = new LcaCategory { catId = catId, name = name, level = catId.Split('.').Length };
          TreeNode node = new TreeNode(catId + " " + name) { Tag = category, Name = catId };
          nodes[catId] = node;
          int dot = catId.LastIndexOf('.');
          // The parent is looked up by the id up to the last dot. An id without a known parent, or
          // starting with a dot, becomes a root node. A repeated id adds another node and replaces
          // the dictionary entry.
          if (dot > 0 && nodes.TryGetValue(catId.Substring(0, dot), out TreeNode parent))
            parent.Nodes.Add(node);
          else
            treeViewLcaCategories.Nodes.Add(node);
        }
      }

      void FillLcaCategories()
      {
        if (treeViewLcaCategories == null || eMat == null)
          return;
        // Lets the programmatic Checked changes below pass the BeforeCheck filter.
        fillingLcaCategories = true;
        HashSet<string> catIds = new HashSet<string>();
        // A material with dbId below zero has no stored categories, so every node ends up
        // unchecked.
        DataTable dt = eMat.dbId < 0 ? null : DatabaseTools.GetDataTable(DBSettings.strDatabaseMain,
          "SELECT CategoryId FROM Materials_LcaCategories WHERE MaterialsId = " + DatabaseTools.ConvertToDBString(eMat.dbId), true);
        if (dt != null)
          foreach (DataRow row in dt.Rows)
            catIds.Add(Convert.ToString(row["CategoryId"]).Trim());
        foreach (TreeNode node in Helpers.GetAllTreeNodes(treeViewLcaCategories))
        {
          bool check = node.Tag is LcaCategory c && catIds.Contains(c.catId);
          // Assigns only on a real change, so unchanged nodes raise no check events.
          if (node.Checked != check)
            node.Checked = check;
          // Expands all ancestors so each checked node is visible when the tab opens.
          if (check)
            for (TreeNode p = node.Parent; p != null; p = p.Parent)
              p.Expand();
        }
        fillingLcaCategories = false;
      }

      #region Esther-Funktionen

      /// <summary>
      /// The position plus one is the function id, 1 to 7. The combo column shows names by that id,
      /// and CheckEstherFunctions maps the id back with functionId - 1.
      /// </summary>
      static readonly string[] estherFunctionNames =
      {
        "Feuchtespeicherfunktion", "Flüssigtransport Saugen", "Flüssigtransport Weiterverteilung", "Wärmeleitfähigkeit (feuchteabhängig)",
        "Diffusionswiderstandszahl (feuchteabhängig)", "Wärmeleitfähigkeit (temperaturabhängig)", "Enthalpie (temperaturabhängig)"
      };

      void InitEstherFunctions()
      {
        subFormEsther = eform.AddSubForm(StandardImage.EstherFunctions, ELoc.Get("MaterialsPage.EstherFunctions", "Materialfunktionen"));
        ETableLayout layout = subFormEsther.AddTableLayout(new ETableLayoutHints(new EColHints[] { new EColHints(SizeType.Percent, 100) }));
        layout.AddRow(new ERowHints(SizeType.Absolute, 300));
        dgvEsther = new DataGridView
        {
          Dock = DockStyle.Fill,
          AllowUserToAddRows = !readOnlyBuffered,
          AllowUserToDeleteRows = !readOnlyBuffered,
          ReadOnly = readOnlyBuffered,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        // Combo cells hold the Key (1 to 7) as value and show the name.
        DataGridViewComboBoxColumn colFunction = new DataGridViewComboBoxColumn
        {
          Name = "Function",
          HeaderText = ELoc.Get("MaterialsPage.EstherFunction", "Funktion"),
          DataSource = estherFunctionNames.Select((n, i) => new KeyValuePair<int, string>(i + 1, n)).ToList(),
          ValueMember = "Key",
          DisplayMember = "Value",
          FillWeight = 250
        };
        dgvEsther.Columns.Add(colFunction);
        // X and Y are untyped text columns; TryGetEstherRow parses them with the current culture.
        dgvEsther.Columns.Add("X", "x");
        dgvEsther.Columns.Add("Y", "y");
        // Suppresses errors such as a function id in the data that isn't among the combo keys.
        dgvEsther.DataError += (s, e) => { e.ThrowException = false; };
        layout.AddControlToLayout(ERenderHints.RestOfRowHints, dgvEsther);
      }

      void FillEstherFunctions()
      {
        if (dgvEsther == null || eMat == null)
          return;
        // Rebuilt from scratch, with one row per stored point (function id, x, y).
        dgvEsther.Rows.Clear();
        foreach (EstherMaterialDataValue v in eMat.EstherMaterialData.GetAllValues())
          dgvEsther.Rows.Add(v.functionId, v.xValue, v.yValue);
      }

      /// <summary>
      /// Prüft die Einträge der Materialfunktionen: jede Zeile braucht Funktion, x und y als Zahlen, und ein x-Wert
      /// darf je Funktion nur einmal vorkommen.
      /// </summary>
      public bool CheckEstherFunctions(out string errorMessage)
      {
        errorMessage = null;
        // A page without the Esther tab always passes.
        if (dgvEsther == null)
          return true;
        // The key joins function id and invariant x. Function 1 with x = 0.5 twice gives "1;0.5"
        // twice and fails, while the same x in two functions is allowed.
        HashSet<string> seen = new HashSet<string>();
        foreach (DataGridViewRow row in dgvEsther.Rows)
        {
          // Skips the empty placeholder row the grid shows for new entries.
          if (row.IsNewRow)
            continue;
          if (!TryGetEstherRow(row, out int functionId, out double x, out double y))
          {
            // Reports a 1-based row number, counting the placeholder-free rows as the grid shows
            // them.
            errorMessage = string.Format(ELoc.Get("MaterialsPage.EstherRowIncomplete", "Die Materialfunktion in Zeile {0} ist unvollständig."), row.Index + 1);
            return false;
          }
          if (!seen.Add(functionId + ";" + x.ToString(CultureInfo.InvariantCulture)))
          {
            errorMessage = string.Format(ELoc.Get("MaterialsPage.EstherRowDouble", "Der x-Wert {0} kommt in der Funktion \"{1}\" mehrfach vor."), x, estherFunctionNames[functionId - 1]);
            return false;
          }
        }
        return true;
      }

      static bool TryGetEstherRow(DataGridViewRow row, out int functionId, out double x, out double y)
      {
        functionId = 0;
        x = y = 0;
        object f = row.Cells["Function"].Value;
        // Fails on a null function, an id outside 1..7 (e.g. 8), or an x or y that doesn't parse.
        // Parsing uses the current culture, so under German settings "0,5" means 0.5.
        return f != null && int.TryParse(Convert.ToString(f), out functionId) && functionId >= 1 && functionId <= estherFunctionNames.Length
          && double.TryParse(Convert.ToString(row.Cells["X"].Value), NumberStyles.Any, CultureInfo.CurrentCulture, out x)
          && double.TryParse(Convert.ToString(row.Cells["Y"].Value), NumberStyles.Any, CultureInfo.CurrentCulture, out y);
      }

      /// <summary>
      /// Schreibt die Materialfunktionen der Tabelle in den Baustoff.
      /// </summary>
      public void WriteEstherFunctionsToMaterial(EMaterial material)
      {
        if (dgvEsther == null || material == null)
          return;
        // Clears every function that currently has values, then re-adds each complete row. ToList
        // takes a snapshot because clearing changes what GetAllValues enumerates. Incomplete rows
        // are dropped here without a message; CheckEstherFunctions is what reports them.
        EstherMaterialData data = material.EstherMaterialData;
        foreach (EstherMaterialDataValue v in data.GetAllValues().ToList())
          data.GetFunction(v.functionId)?.Clear();
        foreach (DataGridViewRow row in dgvEsther.Rows)
        {
          if (!row.IsNewRow && TryGetEstherRow(row, out int functionId, out double x, out double y))
            data.SetValue(functionId, x, y);
        }
      }

      #endregion

      /// <summary>
      /// Fills thickness, LCA, Esther and compound data and the colour, then fixes visibility for
      /// the newly bound material.
      /// </summary>
      void eform_AfterSetBindingObject(object sender, BindingObjectEventArgs e)
      {
        EMaterial material = eMat;
        if (material == null)
          return;
        FillThickness();
        FillLcaCategories();
        FillEstherFunctions();
        FillCompoundLayers(material);
        if (pbColor != null)
          pbColor.BackColor = GetColorFromId(material.colorId);
        EnableControls(null);
      }

      void FillCompoundLayers(EMaterial material)
      {
        dgvCompoundLayers.Rows.Clear();
        // Counts as compound only when both the flag and the layer data are present.
        bool compound = material.isCompoundMaterial && material.compoundMaterialData != null;
        if (compound)
        {
          foreach (ECompoundMaterialLayer layer in material.compoundMaterialData.GetLayers)
            dgvCompoundLayers.Rows.Add(layer.layerNo, layer.material?.name, layer.thickness.ToString("0.###"));
        }
        // For example, three layers give "Verbundbaustoff aus 3 Schichten, 240.5 mm, R = 1.234
        // m²K/W", with thickness and R taken from the material.
        lblCompound.Text = compound
          ? string.Format(ELoc.Get("MaterialsPage.CompoundMaterial", "Verbundbaustoff aus {0} Schichten, {1:0.###} mm, R = {2:0.000} m²K/W"),
              dgvCompoundLayers.Rows.Count, material.ThicknessCompound, material.RValueCompound)
          : "";
        // For non-compound materials the label and the layer grid are both hidden.
        EForm.SetVisible(compound, lblCompound);
        dgvCompoundLayers.Visible = compound;
      }

      /// <summary>
      /// Luftschichten haben keine Wärmeleitfähigkeit, aber eine Belüftung; statt µ kann ein sd-Wert gelten.
      /// </summary>
      bool EnableControls(EBaseCtrl sender)
      {
        EMaterial material = eMat;
        if (material == null)
          return true;
        bool air = material.isAirLayer;
        bool sd = material.sd_gueltig;
        bool modified = EForm.SetVisible(!air, lblLambda, dbLambda, lblLambdaUnit);
        modified |= EForm.SetVisible(air, lblVentilation, cmbVentilation);
        modified |= EForm.SetVisible(!sd, lblMue, dbMueMin, lblMueTo, dbMueMax);
        modified |= EForm.SetVisible(sd, lblSd, dbSd, lblSdUnit);
        if (modified)
          layoutGeneralData.PerformLayoutEForm();
        return true;
      }

      public override void Clear()
      {
        // The thickness rows live in dtThickness rather than the bound object, so they are emptied
        // here as well. The null check covers pages built without the thickness tab.
        base.Clear();
        dtThickness?.Clear();
      }
    }
  }
}
