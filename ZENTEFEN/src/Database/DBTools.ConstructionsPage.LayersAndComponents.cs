/*
 * Builds and caches a tree of crafts and their components from the main database, and runs the
 * constructions page's layer table, tab switching and craft-component assignment. The template
 * tree is read once per database file and language; the page clones its nodes into its own tree,
 * ticks the construction's assignments and writes them back with a delete-then-insert. Editing a
 * layer's thickness or width in the table updates the layer and then, after the edit has ended,
 * calls LayersChanged. LayersChanged recalculates U and R values, refills the table, redraws the
 * drawing and refreshes moisture protection. The moisture protection and WTA results are computed
 * only when their tab is shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
  public static partial class DBTools
  {
    #region Vorlage des Gewerk-Bauteil-Baums

    static TreeView _tvwTemplateCraftsComponents;
    static string tvwTemplateCraftsComponentsKey;

    /// <summary>
    /// Gewerke und ihre Bauteile (Tabellen Crafts, Components) als Baum; die Konstruktionsseiten arbeiten auf Kopien.
    /// Knoten: Name = CraftsId bzw. ComponentsId, Tag = CraftComponentTag.
    /// </summary>
    static TreeView tvwTemplateCraftsComponents
    {
      get
      {
        // Rebuild the tree when either the main database file or the language changes, so a switch
        // of either never serves names from the old one.
        string key = DBSettings.strDatabaseMain + "|" + DBSettings.langId;
        if (_tvwTemplateCraftsComponents == null || tvwTemplateCraftsComponentsKey != key)
        {
          _tvwTemplateCraftsComponents = ReadCraftsComponentsTree();
          tvwTemplateCraftsComponentsKey = key;
        }
        return _tvwTemplateCraftsComponents;
      }
    }

    /// <summary>
    /// Gewerk bzw. Bauteil eines Knotens im Gewerk-Bauteil-Baum (componentsId 0: das Gewerk).
    /// </summary>
    public class CraftComponentTag
    {
      public readonly int craftsId;
      public readonly int componentsId;

      public CraftComponentTag(int craftsId, int componentsId)
      {
        this.craftsId = craftsId;
        this.componentsId = componentsId;
      }
    }

    /// <summary>
    /// Yields an empty tree when the database file is missing or a DatabaseException occurs while
    /// reading, so callers always get a usable TreeView.
    /// </summary>
    static TreeView ReadCraftsComponentsTree()
    {
      TreeView tvw = new TreeView();
      string file = DBSettings.strDatabaseMain;
      if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
        return tvw;
      DataTable crafts, components;
      try
      {
        // Each craft and each component has one row per language here; grouping by id below merges
        // them into one node each.
        crafts = DatabaseTools.GetDataTable(file, "SELECT C.CraftsId, CL.LangId, CL.Name FROM Crafts C INNER JOIN Crafts_Lang CL ON C.CraftsId = CL.CraftsId", true);
        components = DatabaseTools.GetDataTable(file, "SELECT C.CraftsId, C.ComponentsId, CL.LangId, CL.Name FROM Components C INNER JOIN Components_Lang CL ON C.CraftsId = CL.CraftsId AND C.ComponentsId = CL.ComponentsId", true);
      }
      catch (DatabaseTools.DatabaseException)
      {
        return tvw;
      }
      if (crafts == null || components == null)
        return tvw;

      // Picks the row in the current language, else the "de" row, else the first row; for example,
      // a craft with "de" and "en" rows under language "fr" shows its "de" name. First() cannot
      // fail because GroupBy never yields an empty group.
      Func<IEnumerable<DataRow>, string> nameInLanguage = rows =>
      {
        DataRow row = rows.FirstOrDefault(r => Convert.ToString(r["LangId"]) == DBSettings.langId)
                      ?? rows.FirstOrDefault(r => Convert.ToString(r["LangId"]) == "de") ?? rows.First();
        return Convert.ToString(row["Name"]);
      };

      // Crafts are sorted by their displayed name, and so are components within each craft; node
      // Name holds the id so nodes can be looked up by key.
      foreach (var craft in crafts.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["CraftsId"])).OrderBy(g => nameInLanguage(g)))
      {
        TreeNode craftNode = new TreeNode(nameInLanguage(craft)) { Name = craft.Key.ToString(), Tag = new CraftComponentTag(craft.Key, 0) };
        // Components are matched to their craft by CraftsId, so a component whose craft has no row
        // in crafts never appears in the tree.
        foreach (var component in components.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["CraftsId"]) == craft.Key)
                   .GroupBy(r => Convert.ToInt32(r["ComponentsId"])).OrderBy(g => nameInLanguage(g)))
        {
          craftNode.Nodes.Add(new TreeNode(nameInLanguage(component)) { Name = component.Key.ToString(), Tag = new CraftComponentTag(craft.Key, component.Key) });
        }
        tvw.Nodes.Add(craftNode);
      }
      return tvw;
    }

    /// <summary>
    /// Hakt im Gewerk-Bauteil-Baum die Bauteile an, denen die Konstruktion dataId zugeordnet ist
    /// (Components_Constructions_Assignments).
    /// </summary>
    /// <returns>false, wenn die Zuordnungen nicht gelesen werden konnten</returns>
    static bool CheckTreeViewComponents(int dataId, TreeView tvw)
    {
      // Keys have the form "craftsId|componentsId", for example "4|17", and are matched against
      // the same key built from each node's tag.
      HashSet<string> assigned = new HashSet<string>();
      bool read = true;
      // A negative dataId or no database leaves the set empty, so every component is unchecked and
      // the method still returns true.
      if (dataId >= 0 && !string.IsNullOrEmpty(DBSettings.strDatabaseMain))
      {
        DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain,
          "SELECT CraftsId, ComponentsId FROM Components_Constructions_Assignments WHERE DataId = " + DatabaseTools.ConvertToDBString(dataId), true);
        read = dt != null; // null bei einem Lesefehler
        if (dt != null)
          foreach (DataRow row in dt.Rows)
            assigned.Add(Convert.ToInt32(row["CraftsId"]) + "|" + Convert.ToInt32(row["ComponentsId"]));
      }
      foreach (TreeNode node in GetAllTreeNodes(tvw.Nodes))
      {
        // Only component nodes are set from the database; craft nodes (componentsId 0) get their
        // tick in the next loop.
        if (node.Tag is CraftComponentTag tag && tag.componentsId > 0)
          node.Checked = assigned.Contains(tag.craftsId + "|" + tag.componentsId);
      }
      // A craft is ticked when at least one of its components is ticked, so its check box mirrors
      // its children rather than being stored.
      foreach (TreeNode craftNode in tvw.Nodes)
        craftNode.Checked = craftNode.Nodes.Cast<TreeNode>().Any(n => n.Checked);
      return read;
    }

    #endregion

    public partial class ConstructionsPage
    {
      /// <summary>
      /// Set while the tree is being filled or checked from code, so the BeforeCheck and AfterCheck
      /// handlers neither block the change nor treat it as a user edit.
      /// </summary>
      bool fillingComponentsTree;
      /// <summary>
      /// Set by a user tick, cleared after loading or writing; WriteComponentsAssignmentsToDB
      /// writes only when it is true.
      /// </summary>
      bool componentsModified;
      /// <summary>
      /// Blocks writing assignments when they could not be read, so a delete-then-insert never
      /// replaces stored assignments based on an incomplete tree.
      /// </summary>
      bool componentsReadFailed;
      ELabel lblRsiRse;
      ELabel lblLayersHint;

      /// <summary>
      /// Die Registerkarte WTA 6-4 wird gezeigt (erweiterter Feuchteschutz; für ZH nur, wenn WTA geprüft wird).
      /// </summary>
      bool ShowWTA
      {
        // True when the extended setting is off or no construction is loaded; otherwise it follows
        // the construction's CheckWTA flag.
        get { return !DBModuleSettings.ExtendedFeuchteschutzForZH || eConstr == null || eConstr.CheckWTA; }
      }

      #region Kenndaten

      void InitGeneralData()
      {
        // Four columns: label, value box, unit, and a last column that takes the remaining width
        // and carries the Rsi/Rse label.
        layoutGeneralData = eform.AddTableLayout(new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.AutoSize, 200),
          new EColHints(SizeType.Absolute, 150),
          new EColHints(SizeType.AutoSize, 80),
          new EColHints(SizeType.Percent, 100)
        }));
        subFormGeneralData = eform;
        layoutGeneralData.OptimizeLayoutPerformance = false;

        ETextBox tbName = AddNameRow(layoutGeneralData);
        tbName.ReadOnly = readOnly;

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(null, ELoc.Get("ConstructionsPage.UValue", "U-Wert"), false);
        // U and R are read-only because they are only ever computed from the layers, in
        // LayersChanged and eform_PreSetBindingObject.
        dcbUValue = layoutGeneralData.AddDecimalBox(null, "uValue", new EDecimalFormat(0, 100, 0.001, 3));
        dcbUValue.ReadOnly = true;
        layoutGeneralData.AddLabel(null, "W/(m²K)", false);
        // Left empty here; eform_PreSetBindingObject writes the current Rsi and Rse into it.
        lblRsiRse = layoutGeneralData.AddLabel(null, "", false);

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(null, ELoc.Get("ConstructionsPage.RValue", "Wärmedurchgangswiderstand RT"), false);
        dcbRValue = layoutGeneralData.AddDecimalBox(null, "rValue", new EDecimalFormat(0, 1000, 0.01, 2));
        dcbRValue.ReadOnly = true;
        layoutGeneralData.AddLabel(null, "m²K/W", false);

        layoutGeneralData.AddRow();
        lblLayersHint = layoutGeneralData.AddLabel(ERenderHints.RestOfRowHints,
          ELoc.Get("ConstructionsPage.Layers", "Schichtaufbau (Schicht 1 innen)"), false);
        layoutGeneralData.AddRow(new ERowHints(SizeType.Absolute, 170));
        InitMaterialsTable(dgvMaterials, readOnly);
        dgvMaterials.CellEndEdit += dgvMaterials_CellEndEdit;
        dgvMaterials.CellToolTipTextNeeded += dgvMaterials_CellToolTipTextNeeded;
        layoutGeneralData.AddControlToLayout(ERenderHints.RestOfRowHints, dgvMaterials);

        // Display-only drawing of the construction; LayersChanged hands it the construction and
        // repaints it.
        ePanel = new EPanel(EPanelPrintMode.DISPLAY);
        ePanel.Dock = DockStyle.Fill;
        ePanel.BackColor = Color.White;
        ePanel.drawingStyle = DrawingStyle.Draw2DConstruction;
        ePanel.readOnly = true;
        layoutGeneralData.AddRow(new ERowHints(SizeType.Absolute, heightOfConstructionPanel));
        layoutGeneralData.AddControlToLayout(ERenderHints.RestOfRowHints, ePanel);
      }

      /// <summary>
      /// Legt die Spalten der Schichttabelle an.
      /// </summary>
      static void InitMaterialsTable(DataGridView dgv, bool readOnly)
      {
        dgv.Dock = DockStyle.Fill;
        dgv.AllowUserToAddRows = false;
        dgv.AllowUserToDeleteRows = false;
        dgv.AllowUserToResizeRows = false;
        dgv.RowHeadersVisible = false;
        dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dgv.MultiSelect = false;
        dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        dgv.BackgroundColor = SystemColors.Window;
        dgv.ShowCellToolTips = true;
        dgv.ReadOnly = readOnly;
        // Clearing first makes the method safe to call again on a grid that already has columns.
        dgv.Columns.Clear();
        dgv.Columns.Add("LayerNo", ELoc.Get("ConstructionsPage.Column.LayerNo", "Nr."));
        dgv.Columns.Add("Material", ELoc.Get("ConstructionsPage.Column.Material", "Baustoff"));
        dgv.Columns.Add("Thickness", ELoc.Get("ConstructionsPage.Column.Thickness", "d [mm]"));
        dgv.Columns.Add("Width", ELoc.Get("ConstructionsPage.Column.Width", "b [mm]"));
        dgv.Columns.Add("Lambda", ELoc.Get("ConstructionsPage.Column.Lambda", "λ [W/(mK)]"));
        dgv.Columns.Add("R", ELoc.Get("ConstructionsPage.Column.R", "R [m²K/W]"));
        dgv.Columns.Add("Mu", ELoc.Get("ConstructionsPage.Column.Mu", "µ"));
        dgv.Columns.Add("Sd", ELoc.Get("ConstructionsPage.Column.Sd", "sd [m]"));
        dgv.Columns["LayerNo"].FillWeight = 30;
        dgv.Columns["Material"].FillWeight = 260;
        foreach (DataGridViewColumn col in dgv.Columns)
        {
          col.SortMode = DataGridViewColumnSortMode.NotSortable;
          // Only thickness and width are editable; every other column is derived from the material
          // or computed from the layer.
          col.ReadOnly = col.Name != "Thickness" && col.Name != "Width";
          if (col.Name != "Material")
            col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }
      }

      /// <summary>
      /// Füllt die Schichttabelle mit den Schichten der Konstruktion (Nr., Baustoff, Dicke, Breite bei Gefachen,
      /// λ, R, µ und sd); der Tag einer Zeile ist ihre Schicht.
      /// </summary>
      public static void FillMaterialsTable(EConstruction eConstr, DataGridView dgv)
      {
        if (dgv == null)
          return;
        // A grid without columns gets them here in read-only form, so the method also works for
        // grids not set up by InitGeneralData.
        if (dgv.Columns.Count == 0)
          InitMaterialsTable(dgv, true);
        dgv.Rows.Clear();
        if (eConstr == null)
          return;

        bool hasFrameLayers = eConstr.layerList.Any(l => l.isFrameLayer);
        // The width column is shown only when at least one layer is a frame layer, since width is
        // written only for frame layers.
        dgv.Columns["Width"].Visible = hasFrameLayers;
        foreach (EConstructionLayer layer in eConstr.layerList.OrderBy(l => l.layerNo).ThenBy(l => l.posInLayer))
        {
          EMaterial m = layer.Material;
          // For a frame layer the resistance is worked out here: air layers from the material,
          // others as d/λ with d in mm, for example 100 mm at λ = 0.04 gives 0.001·100/0.04 = 2.5
          // m²K/W; λ ≤ 0 gives 0 instead of a division by zero.
          double r = layer.isFrameLayer
            ? (m.isAirLayer ? m.GetRValue(layer.thickness, DBModule.HeatFluxDirection) : (m.lambda > 0 ? 0.001 * layer.thickness / m.lambda : 0))
            : EConstruction.GetRValueOfLayer(layer, DBModule.HeatFluxDirection);
          double mu = EConstruction.GetMuValue(eConstr, layer);
          // sd = µ·d with d converted from mm to m, for example µ = 20 and 100 mm give 2 m.
          double sd = 0.001 * mu * layer.thickness;
          // Frame layers show layer and position, for example "3.2" for position 2 in layer 3;
          // other layers show just the layer number.
          string layerNo = layer.isFrameLayer ? layer.layerNo + "." + layer.posInLayer : layer.layerNo.ToString();
          int i = dgv.Rows.Add(layerNo, m.name, layer.thickness.ToString("0.###"),
            layer.isFrameLayer ? layer.width.ToString("0.#") : "",
            m.isAirLayer ? "–" : m.lambda.ToString("0.000#"),
            r.ToString("0.000"), mu.ToString("0.#"), sd.ToString("0.0##"));
          dgv.Rows[i].Tag = layer;
          // A layer with a material but without a positive λ is shown in red, since its resistance
          // cannot be computed from λ.
          if (layer.material != null && !m.isAirLayer && m.lambda <= 0)
            dgv.Rows[i].DefaultCellStyle.ForeColor = Color.Red;
        }
      }

      void dgvMaterials_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
      {
        // Header rows and rows without a layer in their Tag get no tooltip.
        if (e.RowIndex < 0 || !(dgvMaterials.Rows[e.RowIndex].Tag is EConstructionLayer layer))
          return;
        EMaterial m = layer.Material;
        e.ToolTipText = string.Format(ELoc.Get("ConstructionsPage.LayerToolTip", "{0}\nλ = {1:0.000#} W/(mK), ρ = {2:0} kg/m³, µ = {3:0.#} / {4:0.#}"),
          m.name, m.lambda, m.rho, m.mueMin, m.mueMax);
      }

      /// <summary>
      /// Dicke oder Breite einer Schicht wurde in der Tabelle geändert: in die Schicht übernehmen, U-Wert neu berechnen.
      /// </summary>
      void dgvMaterials_CellEndEdit(object sender, DataGridViewCellEventArgs e)
      {
        if (readOnly || e.RowIndex < 0 || !(dgvMaterials.Rows[e.RowIndex].Tag is EConstructionLayer layer))
          return;
        string column = dgvMaterials.Columns[e.ColumnIndex].Name;
        // The value is parsed in the current culture and must be positive; anything else takes the
        // branch that refills the table from the layers, restoring the shown values.
        if (double.TryParse(Convert.ToString(dgvMaterials[e.ColumnIndex, e.RowIndex].Value), NumberStyles.Any, CultureInfo.CurrentCulture, out double value) && value > 0)
        {
          if (column == "Thickness")
          {
            // alle Elemente einer Gefachschicht haben dieselbe Dicke
            foreach (EConstructionLayer l in eConstr.layerList.Where(l => l.layerNo == layer.layerNo))
              l.thickness = value;
          }
          else if (column == "Width" && layer.isFrameLayer)
          {
            layer.width = value;
          }
          // nach dem Ende der Bearbeitung: die Tabelle darf sich nicht in ihrem eigenen Ereignis neu füllen
          dgvMaterials.BeginInvoke(new Action(LayersChanged));
        }
        else
        {
          dgvMaterials.BeginInvoke(new Action(() => FillMaterialsTable(eConstr, dgvMaterials)));
        }
      }

      /// <summary>
      /// Nach einer Änderung der Schichten: U- und R-Wert, Tabelle, Zeichnung und Feuchteschutz neu.
      /// </summary>
      internal void LayersChanged()
      {
        // Works on a local copy of the construction and returns when none is loaded.
        EConstruction c = eConstr;
        if (c == null)
          return;
        // The U value is recalculated before the table is filled and the bindings refreshed, so
        // the R column and the U and R boxes show the new values.
        c.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection, true);
        FillMaterialsTable(c, dgvMaterials);
        eform.RefreshBindingData();
        if (ePanel != null)
        {
          ePanel.eConstr = c;
          ePanel.Invalidate();
        }
        // Dropping the largest homogeneous part forces it to be recomputed; it is computed at once
        // only when the moisture protection tab is open, otherwise on the next selection of that
        // tab in TabControl_Selected.
        largestEConstr = null;
        if (!useForCompoundMaterial && subFormFeuchteschutz != null && eform.TabControl?.SelectedTab == subFormFeuchteschutz.TabPage)
        {
          GetLargestHomogeneousPartOfConstruction();
          CallDrawFeuchteschutz();
        }
        if (cmbInnermostLayer != null)
          RefreshWTA();
      }

      /// <summary>
      /// Vor dem Anzeigen: U- und R-Wert mit den Wärmeübergangswiderständen des DBModuls berechnen, den Feuchteschutz
      /// für die neue Konstruktion vorbereiten.
      /// </summary>
      void eform_PreSetBindingObject(object sender, BindingObjectEventArgs e)
      {
        // The cached largest part belongs to the previous construction and is reset before a new
        // one is shown.
        largestEConstr = null;
        largestEConstrFraction = 0;
        if (e.bindingObject is EConstruction c && c.layerList.Count > 0)
        {
          // The result of the call with false is only compared: a difference above 0.0005 from the
          // stored U value (for example 0.2456 against 0.245) or a non-positive stored R value
          // triggers the call with true.
          double uValue = c.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection, false);
          // nur neu rechnen, wenn der gespeicherte Wert nicht passt (im DBModul nicht als Änderung gewertet)
          if (Math.Abs(uValue - c.uValue) > 0.0005 || c.rValue <= 0)
            c.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection, true);
        }
        if (lblRsiRse != null)
          lblRsiRse.Text = string.Format(ELoc.Get("ConstructionsPage.RsiRse", "(Rsi = {0:0.00} m²K/W, Rse = {1:0.00} m²K/W)"), DBModule.Rsi, DBModule.Rse);
      }

      #endregion

      #region Registerkarten

      /// <summary>
      /// Kataloge: wie alle Seiten, der Hilfe-Text der Konstruktionen setzt MakeDetailsPage.
      /// </summary>
      protected override void InitCatalogs()
      {
        // Only delegates to the base class.
        base.InitCatalogs();
      }

      /// <summary>
      /// Eine andere Registerkarte wurde gewählt: Feuchteschutz und WTA werden erst dann berechnet.
      /// </summary>
      void TabControl_Selected(object sender, TabControlEventArgs e)
      {
        TabControl tc = eform.TabControl;
        if (tc == null)
          return;

        // A null sender marks a direct call rather than a Selected event; only then is the tab
        // requested in DBModule.initialDetailsPageSubFormId selected.
        if (sender == null && !string.IsNullOrEmpty(DBModule.initialDetailsPageSubFormId))
        {
          foreach (TabPage page in tc.TabPages)
          {
            if (Equals(page.Tag, DBModule.initialDetailsPageSubFormId))
            {
              tc.SelectedTab = page;
              return; // Selected ruft diese Methode wieder auf
            }
          }
        }

        // Tab pages are identified by their Tag, which GetTabPage maps to the page enum.
        object id = tc.SelectedTab?.Tag;
        ConstructionsPageTabPages old = selectedTabPage;
        selectedTabPage = GetTabPage(id);

        // Nothing is computed when no construction is loaded or when the page is used for a
        // compound material.
        if (eConstr != null && !useForCompoundMaterial)
        {
          if (selectedTabPage == ConstructionsPageTabPages.Feuchteschutz)
          {
            GetLargestHomogeneousPartOfConstruction();
            CallDrawFeuchteschutz();
          }
          else if (selectedTabPage == ConstructionsPageTabPages.WTA64 && cmbInnermostLayer != null)
          {
            RefreshWTA();
          }
        }
        // Listeners are told about a change of tab, and also after every direct call so they learn
        // the initial tab.
        if (old != selectedTabPage || sender == null)
          OnConstructionsTabPageChanged(new ConstructionsTabPageChangedEventArgs(selectedTabPage));
      }

      /// <summary>
      /// Tags are either a StandardImage value or a string id; anything else, including a null tag,
      /// maps to GeneralData.
      /// </summary>
      static ConstructionsPageTabPages GetTabPage(object id)
      {
        if (id is StandardImage image)
        {
          switch (image)
          {
            case StandardImage.Catalogs: return ConstructionsPageTabPages.Catalogs;
            case StandardImage.AdditionalData: return ConstructionsPageTabPages.AdditionalData;
            case StandardImage.Admin: return ConstructionsPageTabPages.Admin;
            case StandardImage.HumidityProtection: return ConstructionsPageTabPages.Feuchteschutz;
            case StandardImage.HumidityProtectionChecks: return ConstructionsPageTabPages.FeuchteschutzChecks;
            case StandardImage.ComponentsTree: return ConstructionsPageTabPages.CraftComponent;
          }
        }
        switch (id as string)
        {
          case idSubformWTA: return ConstructionsPageTabPages.WTA64;
          case idSubformLca: return ConstructionsPageTabPages.Lca;
          case idSubformEcad: return ConstructionsPageTabPages.Ecad;
        }
        return ConstructionsPageTabPages.GeneralData;
      }

      /// <summary>
      /// Zeigt oder verbirgt die Registerkarten des Feuchteschutzes (Glaser, Prüfungen, WTA 6-4).
      /// </summary>
      void SetSubformFeuchteschutzVisible(bool visible)
      {
        // Glaser and its checks additionally need ShowGlaser, while WTA 6-4 needs ShowWTA, so
        // either group can be hidden alone.
        bool showGlaser = visible && DBModuleSettings.ShowGlaser;
        if (subFormFeuchteschutz != null)
          subFormFeuchteschutz.Visible = showGlaser;
        if (subFormFeuchteschutzChecks != null)
          subFormFeuchteschutzChecks.Visible = showGlaser;
        if (subFormWTA64 != null)
          subFormWTA64.Visible = visible && ShowWTA;
        // Stores the requested state, not what was actually shown after the settings were applied.
        lastFeuchteschutzVisible = visible;
      }

      #endregion

      #region Gewerk-Bauteil-Zuordnung

      /// <summary>
      /// Der Baum der Gewerke und Bauteile; angehakt sind die Bauteile, denen die Konstruktion zugeordnet ist.
      /// </summary>
      void AddComponentsTree(ETableLayout layout)
      {
        layout.AddRow();
        layout.AddLabel(ERenderHints.RestOfRowHints,
          ELoc.Get("ConstructionsPage.ComponentsTreeHint", "Die Konstruktion ist den angehakten Bauteilen zugeordnet."), false);
        layout.AddRow(new ERowHints(SizeType.Absolute, 300));
        tvwComp.Dock = DockStyle.Fill;
        // User ticks are refused in read-only mode, on nodes without a tag and on craft nodes
        // (componentsId 0), whose tick only follows their components.
        tvwComp.BeforeCheck += (s, e) =>
        {
          if (!fillingComponentsTree)
            e.Cancel = readOnly || !(e.Node.Tag is CraftComponentTag tag) || tag.componentsId == 0;
        };
        tvwComp.AfterCheck += (s, e) =>
        {
          if (fillingComponentsTree)
            return;
          componentsModified = true;
          // Setting the parent's Checked raises the check events again; the flag keeps that nested
          // change from being vetoed or counted as an edit.
          fillingComponentsTree = true;
          if (e.Node.Parent != null)
            e.Node.Parent.Checked = e.Node.Parent.Nodes.Cast<TreeNode>().Any(n => n.Checked);
          fillingComponentsTree = false;
        };
        // The tree fills the fixed 300-pixel row added above.
        layout.AddControlToLayout(new ERenderHints(), tvwComp);
      }

      /// <summary>
      /// Klappt die Gewerke mit zugeordneten Bauteilen auf, die anderen zu.
      /// </summary>
      void ExpandComponentsTree()
      {
        // Crafts with at least one ticked component are expanded, so assigned components are
        // visible without scrolling.
        foreach (TreeNode craftNode in tvwComp.Nodes)
        {
          if (craftNode.Nodes.Cast<TreeNode>().Any(n => n.Checked))
            craftNode.Expand();
          else
            craftNode.Collapse();
        }
      }

      /// <summary>
      /// Hakt die Bauteile der Konstruktion an (ohne sie als geändert zu markieren).
      /// </summary>
      void CheckTreeViewComponents(int dataId, TreeView tvw)
      {
        // The flag is reset in finally so the tree accepts user ticks again even if reading the
        // assignments throws.
        fillingComponentsTree = true;
        try
        {
          componentsReadFailed = !DBTools.CheckTreeViewComponents(dataId, tvw);
          // Ticks set from the database are not edits, so writing is not triggered by loading
          // alone.
          componentsModified = false;
        }
        finally
        {
          fillingComponentsTree = false;
        }
      }

      /// <summary>
      /// Schreibt die angehakten Bauteile als Zuordnung der Konstruktion dataId in die Datenbank
      /// (Components_Constructions_Assignments), wenn sie geändert wurden.
      /// </summary>
      public void WriteComponentsAssignmentsToDB(int dataId)
      {
        // Nothing is written without a user change, after a failed read, for a negative id,
        // without a component tree or without a database.
        if (!componentsModified || componentsReadFailed || dataId < 0 || _tvwComp == null || string.IsNullOrEmpty(DBSettings.strDatabaseMain))
          return;
        // All existing assignments of the construction are deleted first, then one row is inserted
        // per ticked component, so the stored set equals the ticked set.
        List<string> sql = new List<string>
        {
          "DELETE FROM Components_Constructions_Assignments WHERE DataId = " + DatabaseTools.ConvertToDBString(dataId)
        };
        foreach (TreeNode node in GetAllTreeNodes(_tvwComp.Nodes))
        {
          // Craft nodes are skipped because their tick is derived from their components and is not
          // stored.
          if (node.Checked && node.Tag is CraftComponentTag tag && tag.componentsId > 0)
            sql.Add(string.Format("INSERT INTO Components_Constructions_Assignments (DataId, CraftsId, ComponentsId) VALUES ({0}, {1}, {2})",
              DatabaseTools.ConvertToDBString(dataId), DatabaseTools.ConvertToDBString(tag.craftsId), DatabaseTools.ConvertToDBString(tag.componentsId)));
        }
        DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabaseMain, sql);
        // Cleared after the write so a second call without new ticks writes nothing.
        componentsModified = false;
      }

      /// <summary>
      /// Öffnet den Editor der Gewerke und Bauteile (Administrator) und liest den Baum danach neu.
      /// </summary>
      void btnEdit_Click(object sender, EventArgs e)
      {
        using (FormEditComponents form = new FormEditComponents())
        {
          if (form.ShowDialog() != DialogResult.OK)
            return;
        }
        // Dropping the cached template makes the property below read the edited crafts and
        // components from the database again.
        _tvwTemplateCraftsComponents = null;
        fillingComponentsTree = true;
        tvwComp.BeginUpdate();
        tvwComp.Nodes.Clear();
        // Nodes are cloned because the template tree keeps its own nodes; the page's tree needs
        // separate copies.
        foreach (TreeNode node in tvwTemplateCraftsComponents.Nodes)
          tvwComp.Nodes.Add((TreeNode)node.Clone());
        tvwComp.EndUpdate();
        fillingComponentsTree = false;
        if (eConstr != null)
        {
          // The fresh nodes carry no ticks for the current construction, so its assignments are
          // read and ticked again.
          CheckTreeViewComponents(eConstr.dbId, tvwComp);
          ExpandComponentsTree();
        }
      }

      #endregion

      public override void Clear()
      {
        // Also drops the cached largest homogeneous part and its fraction, which belong to the
        // cleared construction.
        base.Clear();
        largestEConstr = null;
        largestEConstrFraction = 0;
      }
    }
  }
}
