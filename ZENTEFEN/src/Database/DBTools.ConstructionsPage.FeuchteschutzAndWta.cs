/*
 * Moisture-protection tabs of the constructions page: the climate grid writes boundary conditions
 * into the construction's GlaserData, and the Glaser diagram is computed on the largest
 * homogeneous part of the construction. A checklist stores the DIN 4108-3 preconditions through
 * reflection on EGlaserConditions fields and adds a notice to the evaluation text. The WTA 6-4 tab
 * rebuilds its layer choice, limit labels, diagram and traffic light in RefreshWTA from static
 * rules that printing can also call. The LCA tab caches material datasets per dbId until the next
 * binding. Reentrancy flags (isInitializingDgvClimate, fromSetGlaserConditionControls,
 * refreshingWTA, fromFillLcaControls) stop handlers reacting to programmatic changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ZENTEFEN.PDM;
using ZENTEFEN.UI;
using SubsurfaceTypes = ZENTEFEN.Database.EConstruction.SubsurfaceTypes;

namespace ZENTEFEN.Database
{
  public static partial class DBTools
  {
    public partial class ConstructionsPage
    {
      #region Feuchteschutz: Klimarandbedingungen

      /// <summary>
      /// Tabelle der Klimarandbedingungen (Tau- und Verdunstungsperiode); die Spalten zeigt
      /// InitClimateValuesFromConstruction je nach Norm.
      /// </summary>
      void InitializeDGVClimate()
      {
        // The grid holds exactly two fixed rows and has no scrollbars, so users cannot add, delete
        // or resize rows. Its ReadOnly state follows the page's readOnly flag.
        dgvClimate = new DataGridView
        {
          AllowUserToAddRows = false,
          AllowUserToDeleteRows = false,
          AllowUserToResizeRows = false,
          AllowUserToResizeColumns = false,
          RowHeadersWidth = 150,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
          SelectionMode = DataGridViewSelectionMode.CellSelect,
          ScrollBars = ScrollBars.None,
          BackgroundColor = SystemColors.Window,
          ReadOnly = readOnly,
          Dock = DockStyle.Fill
        };
        // The column names ("Time", "T_i", …) are the keys that FillGlaserInputFromDGVClimate uses
        // to read cells, so renaming one here silently stops that value being stored. Only the
        // header texts are localized.
        dgvClimate.Columns.Add("Time", ELoc.Get("ConstructionsPage.Climate.Time", "Dauer [h]"));
        dgvClimate.Columns.Add("T_i", ELoc.Get("ConstructionsPage.Climate.T_i", "θi [°C]"));
        dgvClimate.Columns.Add("phi_i", ELoc.Get("ConstructionsPage.Climate.phi_i", "φi [%]"));
        dgvClimate.Columns.Add("T_e", ELoc.Get("ConstructionsPage.Climate.T_e", "θe [°C]"));
        dgvClimate.Columns.Add("phi_e", ELoc.Get("ConstructionsPage.Climate.phi_e", "φe [%]"));
        dgvClimate.Columns.Add("T_eS", ELoc.Get("ConstructionsPage.Climate.T_eS", "θe Dach [°C]"));
        dgvClimate.Columns.Add("p_Vi", ELoc.Get("ConstructionsPage.Climate.p_Vi", "pi [Pa]"));
        dgvClimate.Columns.Add("p_Ve", ELoc.Get("ConstructionsPage.Climate.p_Ve", "pe [Pa]"));
        dgvClimate.Columns.Add("p_Vc", ELoc.Get("ConstructionsPage.Climate.p_Vc", "pc [Pa]"));
        // Sorting is switched off so the rows stay at the indices rowTauperiode and
        // rowVerdunstungsperiode, which every cell lookup relies on.
        foreach (DataGridViewColumn col in dgvClimate.Columns)
        {
          col.SortMode = DataGridViewColumnSortMode.NotSortable;
          col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }
        // Creates the two rows, condensation period and evaporation period, and labels them
        // through their header cells.
        dgvClimate.Rows.Add(2);
        dgvClimate.Rows[rowTauperiode].HeaderCell.Value = ELoc.Get("ConstructionsPage.Climate.Tauperiode", "Tauperiode");
        dgvClimate.Rows[rowVerdunstungsperiode].HeaderCell.Value = ELoc.Get("ConstructionsPage.Climate.Verdunstungsperiode", "Verdunstungsperiode");
        // The height fits the header plus two rows plus 4 px, so the grid needs no scrolling. For
        // example, a 23 px header and 22 px rows give 23 + 44 + 4 = 71 px, and MinimumSize keeps
        // that height when docked.
        dgvClimate.Height = dgvClimate.ColumnHeadersHeight + 2 * dgvClimate.RowTemplate.Height + 4;
        dgvClimate.MinimumSize = new Size(0, dgvClimate.Height);
        dgvClimate.CellEndEdit += dgvClimate_CellEndEdit;
        // Swallows format errors so an invalid entry raises no exception dialog. The cell parser
        // later skips any cell that holds no number.
        dgvClimate.DataError += (s, e) => { e.ThrowException = false; };
      }

      /// <summary>
      /// Ignores edits while the grid is being filled, when no construction is bound, and when the
      /// standard climate is in use; in that last case the grid only displays values. Otherwise it
      /// stores the edit first, so InitClimateValuesFromConstruction redisplays the updated data
      /// before the diagram is redrawn.
      /// </summary>
      void dgvClimate_CellEndEdit(object sender, DataGridViewCellEventArgs e)
      {
        if (isInitializingDgvClimate || eConstr == null || eConstr.GlaserData.UseStandardClimate)
          return;
        FillGlaserInputFromDGVClimate(eConstr.GlaserData);
        InitClimateValuesFromConstruction();
        CallDrawFeuchteschutz();
      }

      /// <summary>
      /// Übernimmt die Klimarandbedingungen aus der Tabelle (Feuchten in %) in die Glaser-Daten; Zellen ohne Zahl
      /// ("–") bleiben unberücksichtigt.
      /// </summary>
      void FillGlaserInputFromDGVClimate(GlaserData glaserData)
      {
        if (dgvClimate == null || glaserData == null)
          return;
        // Reads a cell as a number. A stored double is returned as is; any other value is parsed
        // as text in the current culture, so "20,5" gives 20.5 under a German culture. Empty cells
        // or "–" give null and leave the target value unchanged.
        Func<string, int, double?> cell = (column, row) =>
        {
          object value = dgvClimate[column, row].Value;
          if (value is double d)
            return d;
          return double.TryParse(Convert.ToString(value), NumberStyles.Any, CultureInfo.CurrentCulture, out double v) ? v : (double?)null;
        };
        double? x;
        // The durations of both periods are taken whatever the norm.
        if ((x = cell("Time", rowTauperiode)).HasValue) glaserData.T_T = x.Value;
        if ((x = cell("Time", rowVerdunstungsperiode)).HasValue) glaserData.T_V = x.Value;
        if ((x = cell("T_i", rowTauperiode)).HasValue) glaserData.Theta_iT = x.Value;
        if ((x = cell("T_e", rowTauperiode)).HasValue) glaserData.Theta_eT = x.Value;
        // Humidities are entered in percent but stored as fractions, so 80 becomes 0.8.
        if ((x = cell("phi_i", rowTauperiode)).HasValue) glaserData.Phi_iT = x.Value / 100;
        if ((x = cell("phi_e", rowTauperiode)).HasValue) glaserData.Phi_eT = x.Value / 100;
        // Under DIN 4108-3:2001 the evaporation period is given as temperatures and humidities.
        // Under the other norms it is given directly as vapour pressures in Pa, which are read in
        // the else branch without conversion.
        if (glaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2001)
        {
          if ((x = cell("T_i", rowVerdunstungsperiode)).HasValue) glaserData.Theta_iV = x.Value;
          if ((x = cell("phi_i", rowVerdunstungsperiode)).HasValue) glaserData.Phi_iV = x.Value / 100;
          if ((x = cell("phi_e", rowVerdunstungsperiode)).HasValue) glaserData.Phi_eV = x.Value / 100;
          // For roofs the exterior evaporation temperature comes from the roof column T_eS into
          // Theta_eVS; for other constructions it comes from T_e into Theta_eV.
          if (glaserData.Roof)
          {
            if ((x = cell("T_eS", rowVerdunstungsperiode)).HasValue) glaserData.Theta_eVS = x.Value;
          }
          else if ((x = cell("T_e", rowVerdunstungsperiode)).HasValue)
          {
            glaserData.Theta_eV = x.Value;
          }
        }
        else
        {
          if ((x = cell("p_Vi", rowVerdunstungsperiode)).HasValue) glaserData.P_iV = x.Value;
          if ((x = cell("p_Ve", rowVerdunstungsperiode)).HasValue) glaserData.P_eV = x.Value;
          if ((x = cell("p_Vc", rowVerdunstungsperiode)).HasValue) glaserData.P_cV = x.Value;
        }
      }

      /// <summary>
      /// The roof flag decides which exterior temperature column applies, so the grid is rebuilt
      /// and the diagram redrawn after the flag is stored.
      /// </summary>
      void cbRoof_CheckedChanged(object sender, EventArgs e)
      {
        // Ignored while the form or the climate grid is being initialized, so setting the checkbox
        // programmatically does not write back into the construction.
        if (eform.IsInitializingForm || isInitializingDgvClimate || eConstr == null)
          return;
        eConstr.GlaserData.Roof = cbRoof.Checked;
        InitClimateValuesFromConstruction();
        CallDrawFeuchteschutz();
      }

      #endregion

      #region Feuchteschutz: Berechnung und Diagramm

      /// <summary>
      /// Das Glaser-Verfahren rechnet homogene Schichten: für Konstruktionen mit Gefachen wird der größte homogene
      /// Bereich (in jeder Gefachschicht das breiteste Element) gerechnet; lblFraction nennt seinen Flächenanteil.
      /// </summary>
      void GetLargestHomogeneousPartOfConstruction()
      {
        // Stores the part in largestEConstr, which DrawFeuchteschutz reuses when it draws this
        // page's own construction.
        if (eConstr == null)
          return;
        largestEConstr = GetLargestHomogeneousPart(eConstr, out largestEConstrFraction);
        if (lblFraction != null)
        {
          // The text appears only when the part covers less than the whole area; a fraction of 0.8
          // shows as "80.0 %". An empty text tells DrawFeuchteschutz to leave the paragraph out.
          lblFraction.Text = largestEConstrFraction < 1
            ? string.Format(ELoc.Get("ConstructionsPage.LargestHomogeneousPart",
                "Berechnet wird der größte homogene Bereich der Konstruktion ({0:0.0} % der Fläche)."), 100 * largestEConstrFraction)
            : "";
        }
      }

      /// <summary>
      /// Der größte homogene Bereich einer Konstruktion: jede Gefachschicht wird durch ihr breitestes Element
      /// ersetzt; fraction ist der Flächenanteil dieses Bereichs (Produkt der Breitenanteile).
      /// </summary>
      public static EConstruction GetLargestHomogeneousPart(EConstruction construction, out double fraction)
      {
        // Without any frame layer the same object is returned with fraction 1, not a copy, so
        // callers must not assume they can modify the result freely.
        fraction = 1;
        if (construction == null || !construction.layerList.Any(l => l.isFrameLayer))
          return construction;

        // Builds a new construction from the source's data and then gives it a fresh layer list,
        // so the source's layers are never changed.
        EConstruction part = new EConstruction();
        part.CopyConstructionData(construction, false);
        part.layerList = new EList<EConstructionLayer>();
        part.isBorderConstruction = false;
        // Each group is one layer number; a frame layer appears as several entries side by side
        // (posInLayer). Groups are processed in ascending layer number, so the part keeps the
        // source's layer order.
        foreach (IGrouping<int, EConstructionLayer> layer in construction.layerList.GroupBy(l => l.layerNo).OrderBy(g => g.Key))
        {
          // Frame entries are ranked by width, non-frame entries count as width 0, and ties go to
          // the lowest posInLayer. For a frame layer of insulation 0.54 and stud 0.06, the
          // insulation is chosen; a plain layer's single entry is taken as is.
          EConstructionLayer chosen = layer.OrderByDescending(l => l.isFrameLayer ? l.width : 0).ThenBy(l => l.posInLayer).First();
          if (chosen.isFrameLayer)
          {
            // The area share is the product of the chosen shares: two frame layers with shares 0.9
            // and 0.8 give 0.72. A zero total width leaves the fraction unchanged, which avoids
            // dividing by zero.
            double totalWidth = layer.Sum(l => l.width);
            if (totalWidth > 0)
              fraction *= chosen.width / totalWidth;
          }
          // The chosen entry is deep-copied and turned into a full-width homogeneous layer (no
          // frame, position 1, width 0), so the Glaser calculation sees one element per layer
          // number.
          EConstructionLayer copy = chosen.DeepCopy() as EConstructionLayer;
          copy.isFrameLayer = false;
          copy.posInLayer = 1;
          copy.width = 0;
          part.layerList.Add(copy);
        }
        return part;
      }

      /// <summary>
      /// Zeichnet das Diagramm der Registerkarte: den Feuchteschutz nach DIN 4108-3 (Glaser) oder die Bewertung nach
      /// WTA 6-4, und zeigt die Auswertung.
      /// </summary>
      public void DrawFeuchteschutz(DrawingPanel.PanelTypes panelType, DrawingPanel panel, EConstruction constr,
        float fontSizeCaption, float fontSizeLegend, DetailsPageShowMode showMode)
      {
        if (panel == null || constr == null)
          return;
        // The WTA panel is fully reinitialized and redrawn, and no evaluation text is produced for
        // it.
        if (panelType == DrawingPanel.PanelTypes.WTA)
        {
          InitDrawingPanelWTA(panel);
          DrawDotWTA(panel, constr, showMode);
          return;
        }

        // The cached part is valid only for the page's own construction. Any other construction,
        // for example one being printed, gets its part computed here, and its area fraction is
        // discarded.
        EConstruction part = ReferenceEquals(constr, eConstr) && largestEConstr != null ? largestEConstr : GetLargestHomogeneousPart(constr, out _);
        string evaluation = DrawFeuchteschutz(panel, constr, part, fontSizeCaption, fontSizeLegend, showMode);

        // The evaluation box shows up to three paragraphs separated by blank lines: the
        // precondition notice, the area fraction text, and the Glaser evaluation.
        string conditions = GetGlaserConditionsText();
        if (tbxEvaluation != null)
        {
          StringBuilder sb = new StringBuilder();
          if (!string.IsNullOrEmpty(conditions))
            sb.AppendLine(conditions).AppendLine();
          if (lblFraction != null && !string.IsNullOrEmpty(lblFraction.Text))
            sb.AppendLine(lblFraction.Text).AppendLine();
          sb.Append(evaluation);
          // Line endings are normalized in two steps: CRLF becomes LF, then every LF becomes
          // Environment.NewLine. Mixed input therefore ends up uniform in the multi-line box
          // without doubling existing CRLFs.
          tbxEvaluation.Text = sb.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }
      }

      /// <summary>
      /// Berechnet den Feuchteschutz (Glaser) der Konstruktion bzw. ihres homogenen Bereichs part mit den
      /// Glaser-Daten der Konstruktion, zeichnet ihn in panel und gibt die Auswertung zurück.
      /// </summary>
      public static string DrawFeuchteschutz(DrawingPanel panel, EConstruction constr, EConstruction part,
        float fontSizeCaption, float fontSizeLegend, DetailsPageShowMode showMode)
      {
        // The GlaserData belongs to constr even when part is calculated; SetConstruction points
        // that shared object at part, so it keeps referring to part after this call.
        GlaserData glaserData = constr.GlaserData;
        glaserData.SetConstruction(part ?? constr);
        // Print fonts are divided by the saved auto-scale factor and reduced to 80 %. With caption
        // size 10 and factor 1.25 the result is 10 / 1.25 × 0.8 = 6.4. A factor of 0 or less
        // counts as 1.
        if (showMode == DetailsPageShowMode.Print)
        {
          float scale = DBModule.SavedAutoScaleFactor > 0 ? DBModule.SavedAutoScaleFactor : 1f;
          panel.SetCaptionFont(new Font(panel.Font.FontFamily, fontSizeCaption / scale * 0.8f));
          panel.LegendFont = new Font(panel.LegendFont.FontFamily, fontSizeLegend / scale * 0.8f);
        }
        // Glaser calculates and draws in one call; the evaluation text is read from glaserData
        // only afterwards, so it matches the drawing.
        Glaser.DrawFeuchteschutz(panel, glaserData);
        panel.Invalidate();
        return glaserData.EvaluationFeuchteschutz ?? "";
      }

      /// <summary>
      /// Hinweis zur Anwendbarkeit des Glaser-Verfahrens aus den Voraussetzungen (glaserConditions).
      /// </summary>
      string GetGlaserConditionsText()
      {
        // Returns nothing when no preconditions are recorded or the feature is switched off in the
        // settings.
        if (glaserConditions == null || !DBModuleSettings.ShowGlaserConditions)
          return "";
        // Only one notice is returned, in order of precedence: not suitable, then no proof needed,
        // then restricted. A construction flagged both "not possible" and "not necessary"
        // therefore shows only the warning.
        if (glaserConditions.AnyConditionNotPossible)
          return ELoc.Get("ConstructionsPage.Conditions.NotPossible",
            "Achtung: Nach den angegebenen Voraussetzungen ist das Glaser-Verfahren für diese Konstruktion nicht geeignet; eine hygrothermische Simulation nach DIN EN 15026 ist erforderlich.");
        if (glaserConditions.AnyConditionNotNecessary)
          return ELoc.Get("ConstructionsPage.Conditions.NotNecessary",
            "Nach den angegebenen Voraussetzungen ist für diese Konstruktion kein rechnerischer Tauwassernachweis erforderlich (DIN 4108-3:2018-10, 5.3).");
        if (glaserConditions.AnyConditionWithRestriction)
          return ELoc.Get("ConstructionsPage.Conditions.WithRestrictions",
            "Nach den angegebenen Voraussetzungen ist das Ergebnis des Glaser-Verfahrens nur eingeschränkt aussagekräftig.");
        return "";
      }

      #endregion

      #region Registerkarte 'Voraussetzungen' (Feuchteschutz nach DIN 4108-3:2018)

      /// <summary>
      /// Registerkarte mit den Voraussetzungen des Feuchteschutznachweises nach DIN 4108-3:2018-10 (glaserConditions).
      /// </summary>
      void InitFeuchteschutzChecks()
      {
        // With the setting off the tab is never built. layoutFeuchteschutzChecks then stays null
        // and SetGlaserConditionControls returns at once.
        if (!DBModuleSettings.ShowGlaserConditions)
          return;
        subFormFeuchteschutzChecks = eform.AddSubForm(StandardImage.HumidityProtectionChecks,
          ELoc.Get("ConstructionsPage.HumidityProtectionChecks", "Voraussetzungen Feuchteschutz"));
        // The first column is a 30 px indent for the checkboxes; the second column takes the
        // remaining width.
        layoutFeuchteschutzChecks = subFormFeuchteschutzChecks.AddTableLayout(new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.Absolute, 30),
          new EColHints(SizeType.Percent, 100)
        }));
        ETableLayout layout = layoutFeuchteschutzChecks;
        ERenderHints headline = new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, ERenderHints.flags.RestOfRow, 1, Alignment.MiddleLeft, DBSettings.headlineFont);

        layout.AddRow();
        lblHeadlineFeuchteschutzChecks = layout.AddLabel(headline, ELoc.Get("ConstructionsPage.Checks.Headline",
          "Voraussetzungen und Randbedingungen des Feuchteschutznachweises nach DIN 4108-3:2018-10"), false);

        // Creates one checkbox per public bool field of EGlaserConditions whose name starts with
        // baseName; a new field with that prefix therefore gets a checkbox with no other change.
        // The FieldInfo in the tag is what the handler writes and SetGlaserConditionControls
        // reads.
        Func<string, List<ECheckBox>> addGroup = baseName =>
        {
          List<ECheckBox> list = new List<ECheckBox>();
          foreach (FieldInfo fi in typeof(EGlaserConditions).GetFields().Where(f => f.Name.StartsWith(baseName) && f.FieldType == typeof(bool)))
          {
            layout.AddRow();
            layout.AddEmptyCell();
            // The checkbox text is looked up by field name, so it follows the field rather than
            // any text stored here.
            ECheckBox cb = layout.AddCheckBox(null, null, EGlaserConditions.GetText(fi.Name));
            cb.tag = fi;
            cb.ReadOnly = readOnly;
            cb.ModifiedHandler += GlaserCondition_ModifiedHandler;
            list.Add(cb);
          }
          return list;
        };

        layout.AddRow();
        layout.AddLabel(ERenderHints.RestOfRowHints, ELoc.Get("ConstructionsPage.Checks.NotNecessary",
          "Kein rechnerischer Nachweis erforderlich (nachweisfreie Bauteile):"), false);
        // Each group is kept as a list so SetGlaserConditionControls can refresh all boxes in one
        // pass.
        cbListConditionNotNecessary = addGroup("conditionNotNecessary");
        layout.AddRow();
        layout.AddEmptyCell();
        lblCommentNotNecessary = layout.AddLabel(null, ELoc.Get("ConstructionsPage.Checks.Comment", "Kommentar:"), false);
        layout.AddRow();
        layout.AddEmptyCell();
        tbCommentNotNecessary = layout.AddTextBox(null, null);
        tbCommentNotNecessary.ReadOnly = readOnly;
        // Comment edits go through the same handler, which stores the text without touching the
        // flags.
        tbCommentNotNecessary.ModifiedHandler += GlaserCondition_ModifiedHandler;

        layout.AddRow();
        layout.AddLabel(ERenderHints.RestOfRowHints, ELoc.Get("ConstructionsPage.Checks.NotPossible",
          "Glaser-Verfahren nicht geeignet (hygrothermische Simulation erforderlich):"), false);
        cbListConditionNotPossible = addGroup("conditionNotPossible");
        layout.AddRow();
        layout.AddEmptyCell();
        lblHintNotPossible1 = layout.AddLabel(null, ELoc.Get("ConstructionsPage.Checks.HintNotPossible1",
          "Für diese Konstruktion ist das Glaser-Verfahren nicht geeignet."), false);
        // Red marks the blocking case. This hint and the next one are shown or hidden in
        // SetGlaserConditionControls.
        lblHintNotPossible1.Label.ForeColor = Color.Red;
        layout.AddRow();
        layout.AddEmptyCell();
        lblHintNotPossible2 = layout.AddLabel(null, ELoc.Get("ConstructionsPage.Checks.HintNotPossible2",
          "Der Nachweis ist mit einer hygrothermischen Simulation nach DIN EN 15026 zu führen."), false);

        layout.AddRow();
        layout.AddLabel(ERenderHints.RestOfRowHints, ELoc.Get("ConstructionsPage.Checks.WithRestrictions",
          "Glaser-Verfahren nur eingeschränkt geeignet:"), false);
        cbListConditionWithRestrictions = addGroup("conditionWithRestrictions");
        layout.AddRow();
        layout.AddEmptyCell();
        lblHintWithRestriction1 = layout.AddLabel(null, ELoc.Get("ConstructionsPage.Checks.HintWithRestriction1",
          "Das Ergebnis des Glaser-Verfahrens ist nur eingeschränkt aussagekräftig."), false);
        // Orange marks the restricted case. SetGlaserConditionControls shows it only when no "not
        // possible" condition is set.
        lblHintWithRestriction1.Label.ForeColor = Color.DarkOrange;
        layout.AddRow();
        layout.AddEmptyCell();
        lblHintWithRestriction2 = layout.AddLabel(null, ELoc.Get("ConstructionsPage.Checks.HintWithRestriction2",
          "Eine hygrothermische Simulation wird empfohlen."), false);

        layout.AddRow();
        layout.AddLabel(ERenderHints.RestOfRowHints, ELoc.Get("ConstructionsPage.Checks.WithoutRestrictions", "Glaser-Verfahren geeignet:"), false);
        layout.AddRow();
        layout.AddEmptyCell();
        cbConditionWithoutRestrictions = layout.AddCheckBox(null, null, ELoc.Get("ConstructionsPage.Checks.WithoutRestrictionsText",
          "Keine der genannten Einschränkungen trifft zu"));
        // This single box is tagged with its FieldInfo as well, so the handler and the refresh
        // loop treat it exactly like the group boxes.
        cbConditionWithoutRestrictions.tag = typeof(EGlaserConditions).GetField(nameof(EGlaserConditions.conditionWithoutRestrictions));
        cbConditionWithoutRestrictions.ReadOnly = readOnly;
        cbConditionWithoutRestrictions.ModifiedHandler += GlaserCondition_ModifiedHandler;

        // Shows the stored conditions right away, since the boxes are not bound through the form's
        // binding.
        SetGlaserConditionControls();
      }

      bool GlaserCondition_ModifiedHandler(EBaseCtrl ctrl)
      {
        // Returns without storing while controls are being set programmatically or the form is
        // initializing, so the refresh below cannot feed back into the data.
        if (fromSetGlaserConditionControls || eform.IsInitializingForm)
          return true;
        // The conditions object is created on the first user edit, so unchanged constructions keep
        // null.
        if (glaserConditions == null)
          glaserConditions = new EGlaserConditions();

        // A comment edit only stores the text; no flags or hints depend on it.
        if (ctrl == tbCommentNotNecessary)
        {
          glaserConditions.commentNotNecessary = tbCommentNotNecessary.Text;
          return true;
        }
        if (ctrl is ECheckBox cb && cb.tag is FieldInfo fi)
        {
          // Writes the checkbox state into the field named by the tag.
          fi.SetValue(glaserConditions, cb.Checked);
          // The choices exclude each other. Checking "no restriction applies" sets all three Any…
          // properties to false; checking any other box clears conditionWithoutRestrictions.
          // Unchecking a box changes nothing else.
          if (cb.Checked && cb == cbConditionWithoutRestrictions)
          {
            glaserConditions.AnyConditionNotNecessary = false;
            glaserConditions.AnyConditionNotPossible = false;
            glaserConditions.AnyConditionWithRestriction = false;
          }
          else if (cb.Checked)
          {
            glaserConditions.conditionWithoutRestrictions = false;
          }
        }
        // The refresh makes the cleared boxes appear unchecked and updates the hints. Controls of
        // the moisture tab are re-enabled, and its check hint is hidden, with a relayout only when
        // SetVisible reports a change.
        SetGlaserConditionControls();
        EnableControlsFeuchteschutz(ctrl);
        if (lblFeuchteschutzCheckHint != null && EForm.SetVisible(false, lblFeuchteschutzCheckHint))
          eform.PerformLayout(layoutFeuchteschutz);
        return true;
      }

      /// <summary>
      /// Zeigt den Stand von glaserConditions in den Kontrollkästchen und die passenden Hinweise.
      /// </summary>
      void SetGlaserConditionControls()
      {
        if (layoutFeuchteschutzChecks == null)
          return;
        // Assigning Checked and Text below fires the handlers; this flag makes them return early.
        // The finally block clears it even if an exception is thrown.
        fromSetGlaserConditionControls = true;
        try
        {
          foreach (ECheckBox cb in cbListConditionNotNecessary.Concat(cbListConditionNotPossible).Concat(cbListConditionWithRestrictions)
                     .Concat(new[] { cbConditionWithoutRestrictions }))
          {
            // Each box reads the field named by its tag; when no conditions exist, every box is
            // unchecked.
            cb.Checked = glaserConditions != null && (bool)((FieldInfo)cb.tag).GetValue(glaserConditions);
          }
          tbCommentNotNecessary.Text = glaserConditions?.commentNotNecessary ?? "";
          bool notPossible = glaserConditions != null && glaserConditions.AnyConditionNotPossible;
          bool withRestriction = glaserConditions != null && glaserConditions.AnyConditionWithRestriction;
          bool modified = EForm.SetVisible(notPossible, lblHintNotPossible1, lblHintNotPossible2);
          // The orange hint is suppressed whenever the red one shows, matching the precedence in
          // GetGlaserConditionsText.
          modified |= EForm.SetVisible(withRestriction && !notPossible, lblHintWithRestriction1, lblHintWithRestriction2);
          // Relayout only when a hint's visibility changed, since hidden rows alter the layout.
          if (modified)
            eform.PerformLayout(layoutFeuchteschutzChecks);
        }
        finally
        {
          fromSetGlaserConditionControls = false;
        }
      }

      #endregion

      #region Registerkarte 'WTA 6-4' (Innendämmung)

      /// <summary>
      /// Registerkarte der Bewertung einer Innendämmung nach WTA-Merkblatt 6-4: innerste Schicht der Bestandswand,
      /// Mindestkriterien, weitere Kriterien, Untergrund, R- und sd-Wert der Innendämmung im Diagramm und die Ampel.
      /// </summary>
      /// <param name="forZH">vereinfachte Abfrage: je eine Antwort für die Mindestkriterien und die weiteren Kriterien,
      /// und der WTA-Nachweis ist abwählbar</param>
      void InitWTA64(bool forZH)
      {
        // forZH only switches the layout between one combined question per criteria group and
        // separate questions, and adds the on/off checkbox.
        simplifiedWTA = forZH;
        withWTA = true;
        subFormWTA64 = eform.AddSubForm(idSubformWTA, ELoc.Get("ConstructionsPage.WTA64", "Innendämmung nach WTA 6-4"));
        layoutWTA64 = subFormWTA64.AddTableLayout(new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.AutoSize, 250),
          new EColHints(SizeType.Absolute, 260),
          new EColHints(SizeType.Percent, 100)
        }));
        ETableLayout layout = layoutWTA64;
        layout.OptimizeLayoutPerformance = false;
        // Uses a configured help topic when the key "WTA64" is present, otherwise the built-in
        // page name.
        subFormWTA64.helpTopic = externalHelpTopics.ContainsKey("WTA64") ? externalHelpTopics["WTA64"] : "WTA64.htm";
        ERenderHints headline = new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, ERenderHints.flags.RestOfRow, 1, Alignment.MiddleLeft, DBSettings.headlineFont);
        // Three answers per criterion: yes, no, and None for not checked. None lets GetWTAColor
        // tell "unchecked" (yellow) apart from "not fulfilled" (red).
        ESelectChoice[] yesNo =
        {
          new ESelectChoice(DialogResult.Yes, ELoc.Get("ConstructionsPage.WTA.Yes", "ja")),
          new ESelectChoice(DialogResult.No, ELoc.Get("ConstructionsPage.WTA.No", "nein")),
          new ESelectChoice(DialogResult.None, ELoc.Get("ConstructionsPage.WTA.NotChecked", "nicht geprüft"))
        };

        layout.AddRow();
        layout.AddLabel(headline, ELoc.Get("ConstructionsPage.WTA.Headline", "Bewertung der Innendämmung nach WTA-Merkblatt 6-4"), false);

        // Only the simplified mode lets the user switch the WTA proof off. RefreshWTA keeps this
        // checkbox and its label visible while it hides everything else.
        if (forZH)
        {
          layout.AddRow();
          lblCheckWTA = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.Check", "Nachweis nach WTA 6-4"), false);
          cbCheckWTA = layout.AddCheckBox(ERenderHints.RestOfRowHints, "CheckWTA", ELoc.Get("ConstructionsPage.WTA.CheckText", "für diese Konstruktion führen"));
          cbCheckWTA.ReadOnly = readOnly;
          cbCheckWTA.ModifiedHandler += WTA_ModifiedHandler;
        }

        layout.AddRow();
        lblInnermostLayer = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.InnermostLayer", "Innerste Schicht der Bestandswand"), false);
        // Starts without choices; RefreshWTA fills it from the construction's layers and binds the
        // result to innermostLayerNo.
        cmbInnermostLayer = layout.AddComboBox(ERenderHints.RestOfRowHints, "innermostLayerNo", new ESelectChoice[0]);
        cmbInnermostLayer.ReadOnly = readOnly;
        cmbInnermostLayer.ModifiedHandler += WTA_ModifiedHandler;

        // Mindestkriterien nach DIN 4108-3 und WTA 6-4
        layout.AddRow();
        layout.AddLabel(headline, ELoc.Get("ConstructionsPage.WTA.BasicHeadline", "Mindestkriterien nach DIN 4108-3 und WTA 6-4"), false);
        // The simplified mode asks once for all basic criteria; the returned label and group are
        // not needed here.
        if (forZH)
        {
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.BasicAll",
            "Keine Schlagregenbeanspruchung, Luftdichtheit nach DIN 4108-7, normale Feuchtelast nach WTA 6-2"),
            "RequirementsWTABasic", "requirementsWTABasicComment", yesNo, out _, out _);
        }
        else
        {
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.Basic1",
            "Wand ohne Schlagregenbeanspruchung (konstruktiver Schlagregenschutz oder wasserabweisende Fassadenoberfläche nach WTA 6-5)"),
            "RequirementWTABasic1", "requirementWTABasic1Comment", yesNo, out _, out _);
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.Basic2", "Luftdichtheit nach DIN 4108-7"),
            "RequirementWTABasic2", "requirementWTABasic2Comment", yesNo, out _, out _);
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.Basic3",
            "Nicht klimatisierte Wohn- oder wohnähnlich genutzte Räume, normale Feuchtelast nach WTA 6-2"),
            "RequirementWTABasic3", "requirementWTABasic3Comment", yesNo, out _, out _);
        }
        layout.AddRow();
        lblRValueInsulation = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.TotalRValue", "Wärmedurchgangswiderstand RT der Wand [m²K/W]"), false);
        // Read-only displays of construction values, bound by name and updated by
        // RefreshBindingData.
        dbTotalRValue = layout.AddDecimalBox(null, "TotalRValue", new EDecimalFormat(0, 1000, 0.01, 2));
        dbTotalRValue.ReadOnly = true;
        layout.AddRow();
        lblMinR1 = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.MinR", "Mindestwärmeschutz nach DIN 4108-2 (Außenwand R ≥ 1,20 m²K/W)"), false);
        // Receives "fulfilled"/"not fulfilled" from SetFulfilledLabel in RefreshWTA.
        lblMinR2 = layout.AddLabel(ERenderHints.RestOfRowHints, "", false);

        // weitere Kriterien WTA 6-4
        layout.AddRow();
        lblWTAExtended = layout.AddLabel(headline, ELoc.Get("ConstructionsPage.WTA.ExtendedHeadline", "Weitere Kriterien WTA 6-4"), false);
        if (forZH)
        {
          // In the simplified mode only the first label and radio-group fields are set; the
          // per-criterion comment fields keep whatever they held.
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.ExtendedAll",
            "Jahresmitteltemperatur > 7 °C, kein erdberührtes Bauteil, feuchtebeständige Bestandswand und Materialien"),
            "RequirementsWTAExtended", "requirementsWTAExtendedComment", yesNo, out lblWTAExtended1, out rbgWTAExtended1);
        }
        else
        {
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.Extended1", "Jahresmitteltemperatur > 7 °C (Höhe über NN < 600 m)"),
            "RequirementWTAExtended1", "requirementWTAExtended1Comment", yesNo, out lblWTAExtended1, out rbgWTAExtended1);
          // lastCommentLabel and lastCommentBox hold the controls of the call just made and must
          // be read before the next AddRequirementRows call overwrites them.
          lblWTAExtended1Comment = lastCommentLabel;
          tbWTAExtended1Comment = lastCommentBox;
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.Extended2", "Kein erdberührtes Bauteil"),
            "RequirementWTAExtended2", "requirementWTAExtended2Comment", yesNo, out lblWTAExtended2, out rbgWTAExtended2);
          lblWTAExtended2Comment = lastCommentLabel;
          tbWTAExtended2Comment = lastCommentBox;
          AddRequirementRows(layout, ELoc.Get("ConstructionsPage.WTA.Extended3",
            "Die Bestandswand und die verwendeten Materialien sind feuchtebeständig (bis 95 % rel. Luftfeuchte)"),
            "RequirementWTAExtended3", "requirementWTAExtended3Comment", yesNo, out lblWTAExtended3, out rbgWTAExtended3);
          lblWTAExtended3Comment = lastCommentLabel;
          tbWTAExtended3Comment = lastCommentBox;
        }
        layout.AddRow();
        lblBrickWallRValue = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.BrickWallRValue", "Wärmedurchlasswiderstand R der Bestandswand [m²K/W]"), false);
        dbBrickWallRValue = layout.AddDecimalBox(null, "BrickWallRValue", new EDecimalFormat(0, 1000, 0.01, 2));
        dbBrickWallRValue.ReadOnly = true;
        layout.AddRow();
        lblMinRBrickWall1 = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.MinRBrickWall", "Mindestwert Mauerwerk (R ≥ 0,40 m²K/W)"), false);
        lblMinRBrickWall2 = layout.AddLabel(ERenderHints.RestOfRowHints, "", false);

        // Untergrund
        layout.AddRow();
        lblSubsurfaceType = layout.AddLabel(headline, ELoc.Get("ConstructionsPage.WTA.Subsurface", "Untergrund (oberste 10 mm der ehemaligen Wandinnenseite)"), false);
        layout.AddRow();
        layout.AddEmptyCell();
        // The choices come from SubSurfaceTypeChoices; the chosen type selects the slope k in
        // GetWTASdSlope.
        rbgSubsurfaceType = layout.AddRadioButtonGroup(ERenderHints.RestOfRowHints, "SubsurfaceType", null, SubSurfaceTypeChoices.ToArray(), false, false);
        rbgSubsurfaceType.ReadOnly = readOnly;
        rbgSubsurfaceType.ModifiedHandler += WTA_ModifiedHandler;
        layout.AddRow();
        lblCommentWTAAbsorbent = layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.Comment", "Kommentar"), false);
        tbCommentWTAAbsorbent = layout.AddTextBox(ERenderHints.RestOfRowHints, "commentWTAAbsorbent");
        tbCommentWTAAbsorbent.ReadOnly = readOnly;

        // Innendämmung: R und sd
        layout.AddRow();
        layout.AddLabel(headline, ELoc.Get("ConstructionsPage.WTA.InsulationHeadline", "Innendämmung (Schichten innerhalb der Bestandswand)"), false);
        layout.AddRow();
        layout.AddLabel(null, ELoc.Get("ConstructionsPage.WTA.RValueInsulation", "Wärmedurchlasswiderstand R [m²K/W]"), false);
        // Bound to the same RValueOfInsulationLayers and SdValueOfInsulationLayers that place the
        // dot in the diagram, so the numbers and the dot agree.
        dbRValueInsulation = layout.AddDecimalBox(null, "RValueOfInsulationLayers", new EDecimalFormat(0, 1000, 0.01, 2));
        dbRValueInsulation.ReadOnly = true;
        layout.AddRow();
        // A rich-text label made single-line, one font height plus 4 px tall, with the control
        // background, so it looks like the plain labels around it.
        lblSdValueInsulation = layout.AddRichLabel(null, ELoc.Get("ConstructionsPage.WTA.SdValueInsulation", "sd-Wert [m]"));
        lblSdValueInsulation.RichTextBox.Multiline = false;
        lblSdValueInsulation.RichTextBox.Height = lblSdValueInsulation.RichTextBox.Font.Height + 4;
        lblSdValueInsulation.RichTextBox.BackColor = SystemColors.Control;
        dbSdValueInsulation = layout.AddDecimalBox(null, "SdValueOfInsulationLayers", new EDecimalFormat(0, 100000, 0.01, 2));
        dbSdValueInsulation.ReadOnly = true;

        // Diagramm und Ampel
        layout.AddRow(new ERowHints(SizeType.Absolute, 330));
        drawingPanelWTA = new DrawingPanel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.Fixed3D, BackColor = Color.White, ForeColor = Color.Black };
        InitDrawingPanelWTA(drawingPanelWTA);
        layout.AddControlToLayout(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 2, 1), drawingPanelWTA);
        // 60 × 150 has the same 0.4 aspect ratio as the 40 × 100 light image, so Zoom fills the
        // box without empty bands.
        pbAmpel = new PictureBox { Width = 60, Height = 150, SizeMode = PictureBoxSizeMode.Zoom, Anchor = AnchorStyles.Top | AnchorStyles.Left };
        layout.AddControlToLayout(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 1, 1, Alignment.TopLeft), pbAmpel);
        layout.AddRow();
        lblWTAResult = layout.AddLabel(ERenderHints.RestOfRowHints, "", false);
        lblWTAResult.Label.Font = new Font(lblWTAResult.Label.Font, FontStyle.Bold);
        // Limits the result label to 800 px so longer reasons wrap instead of widening the layout.
        lblWTAResult.Label.MaximumSize = new Size(800, 0);

        layout.AddRow();
        layout.AddLabel(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 1, 1, Alignment.TopLeft),
          ELoc.Get("ConstructionsPage.WTA.EvaluationComment", "Ergebniskommentar"), false);
        // Kept only as a local; its value is reached through the binding name
        // "commentWTAEvaluation".
        ETextBox tbEvaluation = layout.AddMultilineTextBox(ERenderHints.RestOfRowHints, "commentWTAEvaluation", 3);
        tbEvaluation.ReadOnly = readOnly;
      }

      /// <summary>
      /// Out-channel of AddRequirementRows: the comment controls of the criterion added last.
      /// </summary>
      ELabel lastCommentLabel;
      ETextBox lastCommentBox;

      /// <summary>
      /// Zwei Zeilen für ein Kriterium: Text mit ja/nein/nicht geprüft, darunter ein Kommentar.
      /// </summary>
      void AddRequirementRows(ETableLayout layout, string text, string bindingName, string commentBindingName, ESelectChoice[] choices,
        out ELabel label, out ERadioButtonGroup rbg)
      {
        // Each criterion takes three rows: its text across the full width, the indented answer
        // group, and a right-aligned "Kommentar" label with its text box.
        layout.AddRow();
        label = layout.AddLabel(ERenderHints.RestOfRowHints, text, false);
        label.Label.MaximumSize = new Size(900, 0);
        layout.AddRow();
        layout.AddEmptyCell();
        rbg = layout.AddRadioButtonGroup(ERenderHints.RestOfRowHints, bindingName, null, choices, true, false);
        rbg.ReadOnly = readOnly;
        // Every answer change refreshes the traffic light through WTA_ModifiedHandler.
        rbg.ModifiedHandler += WTA_ModifiedHandler;
        layout.AddRow();
        lastCommentLabel = layout.AddLabel(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 1, 1, Alignment.MiddleRight),
          ELoc.Get("ConstructionsPage.WTA.Comment", "Kommentar"), false);
        lastCommentBox = layout.AddTextBox(ERenderHints.RestOfRowHints, commentBindingName);
        lastCommentBox.ReadOnly = readOnly;
      }

      bool WTA_ModifiedHandler(EBaseCtrl ctrl)
      {
        // During form initialization the bound values are still being set, so the refresh waits.
        if (!eform.IsInitializingForm)
          RefreshWTA();
        return true;
      }

      /// <summary>
      /// Aktualisiert die Registerkarte WTA 6-4: Auswahl der innersten Schicht, Werte, Mindestwerte, Diagramm und Ampel.
      /// </summary>
      void RefreshWTA()
      {
        EConstruction c = eConstr;
        if (c == null || cmbInnermostLayer == null)
          return;

        // die gewählte Schicht behält ihre Wahl, wenn sich die Nummern der Schichten ändern
        if (lastInnermostLayer != null && c.layerList.Contains(lastInnermostLayer) && lastInnermostLayer.layerNo != c.innermostLayerNo
            && ReferenceEquals(cmbInnermostLayerConstruction, c))
          c.innermostLayerNo = lastInnermostLayer.layerNo;
        // A number beyond the last layer, for example after deleting layers, falls back to 0,
        // which is the "(bitte wählen)" entry.
        if (c.innermostLayerNo > c.GetMaxLayerNo())
          c.innermostLayerNo = 0;

        // Value 0 is the placeholder. Each layer number gets one entry, taken from its posInLayer
        // 1 element and shown as "number: material".
        List<ESelectChoice> choices = new List<ESelectChoice> { new ESelectChoice(0, ELoc.Get("ConstructionsPage.WTA.ChooseLayer", "(bitte wählen)")) };
        foreach (EConstructionLayer l in c.layerList.Where(l => l.posInLayer == 1).OrderBy(l => l.layerNo))
          choices.Add(new ESelectChoice(l.layerNo, l.layerNo + ": " + l.Material.name));
        // RefreshBindingData can fire modified handlers that call RefreshWTA again. The nested
        // call sees refreshingWTA set and skips its own binding refresh, and the finally block
        // restores the outer value.
        bool wasInitializing = refreshingWTA;
        refreshingWTA = true;
        try
        {
          // Choices are replaced only when their texts differ, so an unchanged list does not reset
          // the combo box on every refresh.
          if (!cmbInnermostLayer.Choices.Select(ch => ch.text).SequenceEqual(choices.Select(ch => ch.text)))
            cmbInnermostLayer.SetChoices(choices.ToArray());
          if (!wasInitializing)
            eform.RefreshBindingData();
        }
        finally
        {
          refreshingWTA = wasInitializing;
        }
        // Remembers the chosen layer object and the construction for the renumbering check on the
        // next call.
        lastInnermostLayer = c.InnermostLayer;
        cmbInnermostLayerConstruction = c;

        SetFulfilledLabel(lblMinR2, MindestwaermeschutzFulfilled(c));
        SetFulfilledLabel(lblMinRBrickWall2, MindestwaermeschutzMauerwerkFulfilled(c));

        // The detail controls follow CheckWTA, and they are touched only when that state changes;
        // lastWTADetailsVisible starts true because all controls begin visible.
        bool showDetails = c.CheckWTA;
        if (subFormWTA64 != null && showDetails != lastWTADetailsVisible)
        {
          lastWTADetailsVisible = showDetails;
          foreach (Control ctrl in layoutWTA64.Panel.Controls)
          {
            // With the on/off checkbox present, it and its label stay visible so the proof can be
            // switched back on; without it every control follows showDetails.
            if (cbCheckWTA == null || (ctrl != cbCheckWTA.Control && ctrl != lblCheckWTA.Control))
              ctrl.Visible = showDetails;
          }
          eform.PerformLayout(layoutWTA64);
        }

        // The diagram and light exist only once the tab is built.
        if (drawingPanelWTA != null)
        {
          DrawDotWTA(drawingPanelWTA, c, ShowMode);
          DrawAmpel();
        }
      }

      bool refreshingWTA;
      /// <summary>
      /// True at start, matching the initial visibility of all controls on the tab.
      /// </summary>
      bool lastWTADetailsVisible = true;
      EConstruction cmbInnermostLayerConstruction;

      static void SetFulfilledLabel(ELabel label, bool fulfilled)
      {
        if (label == null)
          return;
        label.Text = fulfilled ? ELoc.Get("ConstructionsPage.WTA.Fulfilled", "erfüllt") : ELoc.Get("ConstructionsPage.WTA.NotFulfilled", "nicht erfüllt");
        label.Label.ForeColor = fulfilled ? Color.DarkGreen : Color.Red;
      }

      /// <summary>
      /// Zeigt die Ampel und die Bewertung der Konstruktion.
      /// </summary>
      void DrawAmpel()
      {
        if (pbAmpel == null || eConstr == null)
          return;
        // The old image is disposed only after the new one is assigned, so the picture box never
        // holds a disposed bitmap.
        Color color = GetWTAColor(eConstr);
        Image old = pbAmpel.Image;
        pbAmpel.Image = GetAmpelImage(color, false);
        old?.Dispose();
        if (lblWTAResult != null)
        {
          lblWTAResult.Text = GetWTAMessageFromColor(color, eConstr);
          // Red text for red, dark green for green; yellow and gray use the normal text color for
          // readability.
          lblWTAResult.Label.ForeColor = color == Color.Red ? Color.Red : color == Color.Green ? Color.DarkGreen : SystemColors.ControlText;
        }
      }

      #endregion

      #region WTA 6-4: Regeln, Diagramm, Ampel (auch für den Druck)

      /// <summary>Mindestwärmeschutz nach DIN 4108-2 für Außenwände: R ≥ 1,20 m²K/W</summary>
      public const double MinimumRValueDIN4108_2 = 1.20;
      /// <summary>Mindestwert des Wärmedurchlasswiderstands der Bestandswand (Mauerwerk) nach WTA 6-4: 0,40 m²K/W</summary>
      public const double MinimumRValueBrickWall = 0.40;
      /// <summary>DIN 4108-3, 5.3.2.2: Innendämmung bis R = 0,5 m²K/W ohne Anforderung an sd</summary>
      public const double WTARValueWithoutSd = 0.5;
      /// <summary>DIN 4108-3, 5.3.2.2: Innendämmung bis R = 1,0 m²K/W mit sd ≥ 0,5 m</summary>
      public const double WTARValueDIN = 1.0;
      /// <summary>
      /// sd limit paired with WTARValueDIN: an insulation with R up to 1.0 m²K/W needs at least 0.5
      /// m.
      /// </summary>
      public const double WTASdValueDIN = 0.5;
      /// <summary>größter Wärmedurchlasswiderstand einer Innendämmung im vereinfachten Nachweis nach WTA 6-4</summary>
      public const double WTARValueMax = 2.5;
      /// <summary>
      /// Zones are drawn once in InitDrawingPanelWTA; limits are redrawn per construction in
      /// DrawDotWTA because they depend on the subsurface.
      /// </summary>
      const string layerWTAZones = "layer0";
      const string layerWTALimits = "layer2";
      /// <summary>
      /// Axis ranges in m²K/W and m. DrawDotWTA places values beyond them at 99 % of the axis.
      /// </summary>
      const double wtaXMax = 3.0;
      const double wtaYMax = 4.0;

      /// <summary>
      /// Mindestwärmeschutz nach DIN 4108-2 (Außenwand): der Wärmedurchgangswiderstand RT = 1/U der Konstruktion,
      /// auf zwei Stellen gerundet (wie im Ausdruck), ist mindestens 1,20 m²K/W.
      /// </summary>
      public static bool MindestwaermeschutzFulfilled(EConstruction construction)
      {
        // The tolerance lets a value computed as 1.1999999999 still count as 1.20.
        return construction != null && construction.TotalRValue >= MinimumRValueDIN4108_2 - 1e-9;
      }

      /// <summary>
      /// Mindestwert des Mauerwerks nach WTA 6-4: der Wärmedurchlasswiderstand der Bestandswand (innerste Schicht
      /// der Bestandswand und alle äußeren Schichten), auf zwei Stellen gerundet, ist mindestens 0,40 m²K/W.
      /// </summary>
      public static bool MindestwaermeschutzMauerwerkFulfilled(EConstruction construction)
      {
        // Rounding to two places happens before the comparison: 0.396 rounds to 0.40 and passes,
        // 0.394 rounds to 0.39 and fails.
        return construction != null && Math.Round(construction.BrickWallRValue, 2) >= MinimumRValueBrickWall - 1e-9;
      }

      /// <summary>
      /// Die Arten des Untergrunds (EConstruction.SubsurfaceType).
      /// </summary>
      public static IEnumerable<ESelectChoice> SubSurfaceTypeChoices
      {
        // Builds a new array on each access, so the texts reflect the current localization.
        get
        {
          return new[]
          {
            new ESelectChoice(SubsurfaceTypes.Absorbent, ELoc.Get("ConstructionsPage.Subsurface.Absorbent", "gut saugender Untergrund (w > 1,0 kg/(m²h½), z.B. Kalkputz, weich gebrannter Ziegel)")),
            new ESelectChoice(SubsurfaceTypes.NonAbsorbent, ELoc.Get("ConstructionsPage.Subsurface.NonAbsorbent", "schlecht saugender Untergrund (w < 0,2 kg/(m²h½), z.B. Beton, glasierter Ziegel)")),
            new ESelectChoice(SubsurfaceTypes.NonAbsorbentWithVapourAbsorber, ELoc.Get("ConstructionsPage.Subsurface.NonAbsorbentWithVapourAbsorber", "schlecht saugender Untergrund mit feuchtespeichernder Kontaktschicht"))
          };
        }
      }

      /// <summary>
      /// Steigung der Grenzlinie sd ≥ k · R im Bereich des vereinfachten Nachweises nach WTA 6-4, je nach Untergrund
      /// [m sd je m²K/W]. Ein gut saugender Untergrund verteilt anfallendes Tauwasser und braucht den kleinsten sd-Wert.
      /// </summary>
      public static double GetWTASdSlope(SubsurfaceTypes subsurfaceType)
      {
        // Any type other than the two named ones, including NonAbsorbent, gets the steepest slope
        // 1.0. With R = 2.0, absorbent subsurface needs sd ≥ 1.0 m and non-absorbent needs sd ≥
        // 2.0 m.
        switch (subsurfaceType)
        {
          case SubsurfaceTypes.Absorbent: return 0.5;
          case SubsurfaceTypes.NonAbsorbentWithVapourAbsorber: return 0.75;
          default: return 1.0;
        }
      }

      /// <summary>
      /// Bereiche des Diagramms: nachweisfrei nach DIN 4108-3, vereinfachter Nachweis nach WTA 6-4, außerhalb.
      /// </summary>
      public enum WTAZone
      {
        DIN4108_3,
        WTA6_4,
        Outside
      }

      /// <summary>
      /// Der Bereich, in dem eine Innendämmung mit Wärmedurchlasswiderstand r [m²K/W] und sd-Wert sd [m] liegt:
      /// DIN 4108-3 (R ≤ 0,5, oder R ≤ 1,0 mit sd ≥ 0,5 m), WTA 6-4 (R ≤ 2,5 mit sd ≥ k · R) oder außerhalb.
      /// </summary>
      public static WTAZone GetWTAZone(double r, double sd, SubsurfaceTypes subsurfaceType)
      {
        // The tolerance makes every boundary inclusive despite floating-point error.
        const double eps = 1e-9;
        // The DIN check runs first, so values in both regions count as DIN. For example, R 0.4
        // with any sd, or R 0.8 with sd 0.6, gives DIN4108_3. R 0.8 with sd 0.3 on an absorbent
        // subsurface needs 0.4 and is Outside.
        if (r <= WTARValueWithoutSd + eps || (r <= WTARValueDIN + eps && sd >= WTASdValueDIN - eps))
          return WTAZone.DIN4108_3;
        // R 2.0 with sd 1.2 lies in WTA6_4 for an absorbent subsurface (needs 1.0) but Outside for
        // a non-absorbent one (needs 2.0). Any R above 2.5 is Outside.
        if (r <= WTARValueMax + eps && sd >= GetWTASdSlope(subsurfaceType) * r - eps)
          return WTAZone.WTA6_4;
        return WTAZone.Outside;
      }

      /// <summary>
      /// Bereitet ein Diagramm für die Bewertung nach WTA 6-4 vor: Achsen, Legende und die Bereiche, die nicht vom
      /// Untergrund abhängen (nachweisfrei nach DIN 4108-3).
      /// </summary>
      public static void InitDrawingPanelWTA(DrawingPanel panel)
      {
        if (panel == null)
          return;
        // The three layers are created here, but only the zone layer is cleared; DrawDotWTA clears
        // the limits and the dot.
        panel.AddNewLayer(layerWTAZones, false);
        panel.AddNewLayer(layerWTALimits, false);
        panel.AddNewLayer(layerDotWTA, false);
        panel.ClearLayer(layerWTAZones);
        panel.ShowEmptyPanel = false;
        panel.PaintCoordinateSystemOnTop = true;
        panel.SetXCoordinateRange(0, wtaXMax);
        panel.SetYCoordinateRange(0, wtaYMax);
        panel.XAxis.Text = ELoc.Get("ConstructionsPage.WTA.XAxis", "Wärmedurchlasswiderstand der Innendämmung R [m²K/W]");
        panel.YAxis.Text = ELoc.Get("ConstructionsPage.WTA.YAxis", "sd-Wert der Innendämmung [m]");
        panel.XAxis.FixedStepSize = 0.5;
        panel.YAxis.FixedStepSize = 0.5;
        panel.YAxis2.Visible = false;
        // Raises the margins to at least 55 and 40 px so the long axis labels fit; larger existing
        // margins are kept.
        panel.leftMargin = Math.Max(panel.leftMargin, 55);
        panel.bottomMargin = Math.Max(panel.bottomMargin, 40);

        // DIN 4108-3 (nachweisfrei): R ≤ 0,5 beliebiges sd; R ≤ 1,0 mit sd ≥ 0,5 m
        panel.FillRectangle(layerWTAZones, new SolidBrush(Color.FromArgb(200, 235, 200)), 0, 0, WTARValueWithoutSd, wtaYMax);
        panel.FillRectangle(layerWTAZones, new SolidBrush(Color.FromArgb(200, 235, 200)), WTARValueWithoutSd, WTASdValueDIN, WTARValueDIN - WTARValueWithoutSd, wtaYMax - WTASdValueDIN);

        // The legend is rebuilt on every call, so reinitializing a panel does not duplicate its
        // entries.
        panel.legendList.Clear();
        panel.legendList.Add(new DrawingPanel.Legend(ELoc.Get("ConstructionsPage.WTA.LegendDIN", "nachweisfrei nach DIN 4108-3"), new Pen(Color.FromArgb(120, 190, 120), 6)));
        panel.legendList.Add(new DrawingPanel.Legend(ELoc.Get("ConstructionsPage.WTA.LegendWTA", "vereinfachter Nachweis nach WTA 6-4"), new Pen(Color.FromArgb(240, 220, 130), 6)));
        panel.legendList.Add(new DrawingPanel.Legend(ELoc.Get("ConstructionsPage.WTA.LegendConstruction", "Innendämmung der Konstruktion"), new Pen(Color.Black, 3)));
        panel.Invalidate();
      }

      /// <summary>
      /// Zeichnet den Bereich des vereinfachten Nachweises nach WTA 6-4 für den Untergrund der Konstruktion und ihre
      /// Innendämmung (R, sd) als Punkt; Werte außerhalb des Diagramms am Rand.
      /// </summary>
      public static void DrawDotWTA(DrawingPanel panel, EConstruction construction, DetailsPageShowMode showMode)
      {
        if (panel == null)
          return;
        panel.AddNewLayer(layerWTALimits, false);
        panel.AddNewLayer(layerDotWTA, false);
        panel.ClearLayer(layerWTALimits);
        panel.ClearLayer(layerDotWTA);
        // Without a construction the panel keeps only the subsurface-independent zones.
        if (construction == null)
          return;

        double k = GetWTASdSlope(construction.SubsurfaceType);
        Brush wtaBrush = new SolidBrush(Color.FromArgb(250, 235, 160));
        // The sloped WTA region is filled as 60 strips of width 2.5/60 ≈ 0.042. Strips lying fully
        // within R ≤ 0.5 are skipped because that area is DIN. Each strip's bottom is k at its mid
        // R, capped at 4; its top is 0.5 while the strip ends within R ≤ 1.0 (below the DIN zone)
        // and 4 beyond that.
        const int steps = 60;
        for (int i = 0; i < steps; i++)
        {
          double r0 = i * WTARValueMax / steps;
          double r1 = (i + 1) * WTARValueMax / steps;
          if (r1 <= WTARValueWithoutSd + 1e-9)
            continue; // nachweisfrei nach DIN 4108-3
          double bottom = Math.Min(k * (r0 + r1) / 2, wtaYMax);
          double top = r1 <= WTARValueDIN + 1e-9 ? WTASdValueDIN : wtaYMax;
          // Example strip 15 (R 0.625 to 0.667): with k 0.5 the bottom is 0.323 and it is filled
          // up to 0.5; with k 1.0 the bottom is 0.646, above 0.5, so nothing is drawn.
          if (top > bottom)
            panel.FillRectangle(layerWTALimits, wtaBrush, r0, bottom, r1 - r0, top - bottom);
        }
        Pen limitPen = new Pen(Color.DarkGoldenrod, 2);
        // The limit line sd = k·R runs from the origin to R = 2.5, or to where it would leave the
        // plot at sd 4; with k 1.0 it ends at (2.5, 2.5).
        panel.DrawLine(layerWTALimits, limitPen, 0, 0, Math.Min(WTARValueMax, wtaYMax / k), Math.Min(k * WTARValueMax, wtaYMax));
        // The vertical line closes the region at R = 2.5 from the sloped limit up to the top of
        // the plot.
        panel.DrawLine(layerWTALimits, limitPen, WTARValueMax, Math.Min(k * WTARValueMax, wtaYMax), WTARValueMax, wtaYMax);

        // No dot is drawn until an innermost layer is chosen. With layer 1 a dot appears, but
        // GetWTAColor returns gray, which is filled black.
        if (construction.innermostLayerNo <= 0)
          return;
        // Values are clamped to 99 % of the axis so the dot stays visible: R 5.0 is drawn at 2.97.
        double r = Math.Min(construction.RValueOfInsulationLayers, wtaXMax * 0.99);
        double sd = Math.Min(construction.SdValueOfInsulationLayers, wtaYMax * 0.99);
        // Half sizes of the dot in axis units: 3/60 = 0.05 and 4/40 = 0.1 on screen; print uses
        // 3/80 and 4/50 for a smaller dot with a thicker outline.
        double dx = wtaXMax / (showMode == DetailsPageShowMode.Print ? 80 : 60);
        double dy = wtaYMax / (showMode == DetailsPageShowMode.Print ? 50 : 40);
        Color color = GetWTAColor(construction);
        panel.FillRectangle(layerDotWTA, new SolidBrush(color == Color.Gray ? Color.Black : color), r - dx, sd - dy, 2 * dx, 2 * dy);
        Pen pen = new Pen(Color.Black, showMode == DetailsPageShowMode.Print ? 4 : 2);
        panel.DrawRectangle(layerDotWTA, pen, r - dx, sd - dy, 2 * dx, 2 * dy);
        // Dashed guides run from each axis to the edge of the dot, marking its R and sd.
        panel.DrawLine(layerDotWTA, new Pen(Color.Black, 1) { DashStyle = DashStyle.Dash }, r, 0, r, sd - dy);
        panel.DrawLine(layerDotWTA, new Pen(Color.Black, 1) { DashStyle = DashStyle.Dash }, 0, sd, r - dx, sd);
        panel.Invalidate();
      }

      /// <summary>
      /// Die Ampel der Bewertung nach WTA 6-4:
      /// Grau: nicht bewertbar (keine innerste Schicht der Bestandswand gewählt, keine Innendämmung, WTA nicht geprüft);
      /// Rot: Innendämmung außerhalb der Bereiche, Mindestwärmeschutz nicht erfüllt, ein geprüftes Kriterium nicht
      /// erfüllt oder (Bereich WTA 6-4) Mauerwerk unter 0,40 m²K/W;
      /// Gelb: im zulässigen Bereich, aber noch nicht alle nötigen Kriterien geprüft;
      /// Grün: nachgewiesen (nachweisfrei nach DIN 4108-3 oder vereinfachter Nachweis nach WTA 6-4).
      /// </summary>
      public static Color GetWTAColor(EConstruction construction)
      {
        // Not assessable: proof switched off, no layer chosen (0), layer 1 (no insulation lies
        // inside it), or a layer number beyond the last one.
        if (construction == null || !construction.CheckWTA || construction.innermostLayerNo <= 1
            || construction.innermostLayerNo > construction.GetMaxLayerNo())
          return Color.Gray;

        WTAZone zone = GetWTAZone(construction.RValueOfInsulationLayers, construction.SdValueOfInsulationLayers, construction.SubsurfaceType);
        // Red checks come before yellow, so an unmet rule is never hidden behind missing answers.
        // Zone, minimum insulation and basic criteria apply in both zones.
        if (zone == WTAZone.Outside || !MindestwaermeschutzFulfilled(construction) || construction.RequirementWTABasicAreNotAllFulfilled)
          return Color.Red;
        // Brick-wall minimum and extended criteria apply only in the WTA 6-4 zone; the DIN zone
        // ignores them.
        if (zone == WTAZone.WTA6_4 && (!MindestwaermeschutzMauerwerkFulfilled(construction) || construction.RequirementWTAExtendedAreNotAllFulfilled))
          return Color.Red;
        // Yellow when answers are missing: basic criteria always matter, extended ones only in the
        // WTA zone.
        if (construction.RequirementsBasicAreNotAllChecked || (zone == WTAZone.WTA6_4 && construction.RequirementsExtendedAreNotAllChecked))
          return Color.Yellow;
        return Color.Green;
      }

      /// <summary>
      /// Bild einer Ampel; die Lampe der Farbe leuchtet (Grau: keine). Für den Druck in höherer Auflösung.
      /// </summary>
      public static Image GetAmpelImage(Color color, bool forPrint)
      {
        // Print draws at four times the size, 160 × 400 px, and scales the outline pen the same
        // way.
        int scale = forPrint ? 4 : 1;
        int width = 40 * scale, height = 100 * scale;
        Bitmap bmp = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(bmp))
        {
          g.SmoothingMode = SmoothingMode.AntiAlias;
          g.Clear(Color.White);
          using (Brush housing = new SolidBrush(Color.FromArgb(60, 60, 60)))
            g.FillRectangle(housing, 2 * scale, 2 * scale, width - 4 * scale, height - 4 * scale);
          Color[] lamps = { Color.Red, Color.Yellow, Color.Green };
          Color[] dark = { Color.FromArgb(90, 30, 30), Color.FromArgb(90, 90, 30), Color.FromArgb(30, 80, 30) };
          // Lamp diameter 26 with tops at 6, 37 and 68 keeps the last lamp (ending at 94) inside
          // the housing; centered at x = (40 − 26) / 2 = 7.
          int d = 26 * scale;
          for (int i = 0; i < 3; i++)
          {
            // Colors are compared by ARGB because Color equality also compares whether a color is
            // a named known color. Gray matches no lamp, so all three stay dark.
            bool on = lamps[i].ToArgb() == color.ToArgb();
            using (Brush b = new SolidBrush(on ? lamps[i] : dark[i]))
              g.FillEllipse(b, (width - d) / 2, 6 * scale + i * 31 * scale, d, d);
            using (Pen p = new Pen(Color.Black, scale))
              g.DrawEllipse(p, (width - d) / 2, 6 * scale + i * 31 * scale, d, d);
          }
        }
        return bmp;
      }

      /// <summary>
      /// Die Bewertung nach WTA 6-4 als Text: das Ergebnis der Ampel und die Gründe.
      /// </summary>
      public static string GetWTAMessageFromColor(Color color, EConstruction construction)
      {
        if (construction == null)
          return "";
        StringBuilder sb = new StringBuilder();
        // The ARGB comparison lets any color with the same value select the message, whatever its
        // source.
        if (color.ToArgb() == Color.Green.ToArgb())
        {
          WTAZone zone = GetWTAZone(construction.RValueOfInsulationLayers, construction.SdValueOfInsulationLayers, construction.SubsurfaceType);
          sb.Append(zone == WTAZone.DIN4108_3
            ? ELoc.Get("ConstructionsPage.WTA.Green.DIN", "Die Innendämmung ist nach DIN 4108-3 ohne rechnerischen Nachweis zulässig.")
            : ELoc.Get("ConstructionsPage.WTA.Green.WTA", "Die Innendämmung ist mit dem vereinfachten Nachweis nach WTA-Merkblatt 6-4 nachgewiesen."));
        }
        else if (color.ToArgb() == Color.Yellow.ToArgb())
        {
          sb.Append(ELoc.Get("ConstructionsPage.WTA.Yellow", "Die Innendämmung liegt im zulässigen Bereich; es sind noch nicht alle Kriterien geprüft."));
        }
        else if (color.ToArgb() == Color.Red.ToArgb())
        {
          sb.Append(ELoc.Get("ConstructionsPage.WTA.Red",
            "Der vereinfachte Nachweis nach WTA 6-4 ist nicht möglich. Der Nachweis ist mit einer hygrothermischen Simulation (WTA-Merkblatt 6-5, DIN EN 15026) zu führen."));
          // Every failed rule adds its own sentence after the general one, so several reasons can
          // appear together; the zone is recomputed here.
          WTAZone zone = GetWTAZone(construction.RValueOfInsulationLayers, construction.SdValueOfInsulationLayers, construction.SubsurfaceType);
          if (zone == WTAZone.Outside)
            sb.Append(" ").Append(string.Format(ELoc.Get("ConstructionsPage.WTA.Red.Outside",
              "Die Innendämmung (R = {0:0.00} m²K/W, sd = {1:0.00} m) liegt außerhalb der zulässigen Bereiche."),
              construction.RValueOfInsulationLayers, construction.SdValueOfInsulationLayers));
          if (!MindestwaermeschutzFulfilled(construction))
            sb.Append(" ").Append(ELoc.Get("ConstructionsPage.WTA.Red.MinR", "Der Mindestwärmeschutz nach DIN 4108-2 ist nicht erfüllt."));
          if (construction.RequirementWTABasicAreNotAllFulfilled)
            sb.Append(" ").Append(ELoc.Get("ConstructionsPage.WTA.Red.Basic", "Nicht alle Mindestkriterien sind erfüllt."));
          if (zone == WTAZone.WTA6_4 && !MindestwaermeschutzMauerwerkFulfilled(construction))
            sb.Append(" ").Append(ELoc.Get("ConstructionsPage.WTA.Red.BrickWall", "Der Mindestwert des Mauerwerks (R ≥ 0,40 m²K/W) ist nicht erfüllt."));
          if (zone == WTAZone.WTA6_4 && construction.RequirementWTAExtendedAreNotAllFulfilled)
            sb.Append(" ").Append(ELoc.Get("ConstructionsPage.WTA.Red.Extended", "Nicht alle weiteren Kriterien nach WTA 6-4 sind erfüllt."));
        }
        else
        {
          // Gray has two texts: with the proof on it asks for the innermost layer, with it off it
          // says no WTA proof is made.
          sb.Append(construction.CheckWTA
            ? ELoc.Get("ConstructionsPage.WTA.Gray", "Bitte wählen Sie die innerste Schicht der Bestandswand; die Schichten innerhalb davon bilden die Innendämmung.")
            : ELoc.Get("ConstructionsPage.WTA.NotChecked", "Für diese Konstruktion wird kein Nachweis nach WTA 6-4 geführt."));
        }
        return sb.ToString();
      }

      #endregion

      #region Registerkarte 'Ökobilanz' (Debug)

      /// <summary>
      /// Registerkarte mit den Baustoffen der Konstruktion und ihren Ökobilanz-Datensätzen (Materials_LcaParameter).
      /// </summary>
      void InitLca()
      {
        subFormLca = eform.AddSubForm(idSubformLca, ELoc.Get("ConstructionsPage.Lca", "Ökobilanz"));
        layoutLca = subFormLca.AddTableLayout(new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.AutoSize, 200),
          new EColHints(SizeType.Percent, 100),
          new EColHints(SizeType.Absolute, 100)
        }));
        // A fixed 180 px row holds the material grid above the detail fields.
        layoutLca.AddRow(new ERowHints(SizeType.Absolute, 180));
        dgLcaMaterialParts = layoutLca.AddDataGrid<EMaterial>(ERenderHints.RestOfRowHints);
        dgLcaMaterialParts.SetGridColumnHints(new EGridColHints[]
        {
          new EGridColHints(ELoc.Get("ConstructionsPage.Lca.Material", "Baustoff"), 300, 100, false),
          new EGridColHints(ELoc.Get("ConstructionsPage.Lca.Parameter", "Datensatz"), 300, 100, false)
        });
        dgLcaMaterialParts.DataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        // Column 0 shows the material name; column 1 joins the names of all datasets assigned to
        // it, skipping parts without one. Both go through the per-material cache.
        dgLcaMaterialParts.DisplayRowHandler += (grid, e) =>
        {
          grid[e.row, 0] = e.eobj.name;
          grid[e.row, 1] = string.Join(", ", GetLcaMaterialParts(e.eobj).Where(p => p.lcaParameter != null).Select(p => p.lcaParameter.name));
        };
        // Selecting a row shows that material's first two datasets and their shares below the
        // grid.
        dgLcaMaterialParts.SelectedRowChangedHandler += (grid, e) => FillLcaControls(e.eobj);

        layoutLca.AddRow();
        lblLcaMaterial = layoutLca.AddLabel(null, ELoc.Get("ConstructionsPage.Lca.Material", "Baustoff"), false);
        tbLcaMaterial = layoutLca.AddTextBox(ERenderHints.RestOfRowHints, null);
        tbLcaMaterial.ReadOnly = true;
        layoutLca.AddRow();
        lblLcaParameter = layoutLca.AddLabel(null, ELoc.Get("ConstructionsPage.Lca.Parameter", "Datensatz"), false);
        tbLcaParameter = layoutLca.AddTextBox(null, null);
        tbLcaParameter.ReadOnly = true;
        layoutLca.AddRow();
        lblLcaParameterPercentage = layoutLca.AddLabel(null, ELoc.Get("ConstructionsPage.Lca.Percentage", "Anteil [%]"), false);
        // Shares are shown in percent from 0 to 100 with one decimal; FillLcaControls converts the
        // stored fractions.
        dbLcaParamterPercentage = layoutLca.AddDecimalBox(null, null, new EDecimalFormat(0, 100, 1, 1));
        dbLcaParamterPercentage.ReadOnly = true;
        layoutLca.AddRow();
        lbl2ndLcaParameter = layoutLca.AddLabel(null, ELoc.Get("ConstructionsPage.Lca.Parameter2", "Zweiter Datensatz"), false);
        tb2ndLcaParameter = layoutLca.AddTextBox(null, null);
        tb2ndLcaParameter.ReadOnly = true;
        layoutLca.AddRow();
        lbl2ndLcaParameterPercentage = layoutLca.AddLabel(null, ELoc.Get("ConstructionsPage.Lca.Percentage", "Anteil [%]"), false);
        db2ndLcaParamterPercentage = layoutLca.AddDecimalBox(null, null, new EDecimalFormat(0, 100, 1, 1));
        db2ndLcaParamterPercentage.ReadOnly = true;
        // On each new binding the cache is emptied and the grid lists the construction's
        // materials, without null entries, with each dbId once (first occurrence).
        eform.AfterSetBindingObject += (s, e) =>
        {
          lcaMaterialParts.Clear();
          if (eConstr != null)
            dgLcaMaterialParts.SetEList(eConstr.GetAllMaterials().Where(m => m != null).GroupBy(m => m.dbId).Select(g => g.First()).ToList());
        };
      }

      List<LcaMaterialPart> GetLcaMaterialParts(EMaterial material)
      {
        // Materials are cached by dbId, so each one is looked up in the database at most once per
        // binding.
        if (!lcaMaterialParts.TryGetValue(material.dbId, out List<LcaMaterialPart> parts))
        {
          try
          {
            parts = LcaDbHelper.GetLcaMaterialPartsFromDB(material);
          }
          catch (Exception)
          {
            // A failed lookup is cached as an empty list; the grid then shows no dataset and the
            // lookup is not retried until the next binding.
            parts = new List<LcaMaterialPart>();
          }
          lcaMaterialParts[material.dbId] = parts;
        }
        return parts;
      }

      void FillLcaControls(EMaterial material)
      {
        // Marks the programmatic filling of the detail fields; the finally block clears it even on
        // an exception.
        fromFillLcaControls = true;
        try
        {
          // A null material clears all fields and shares to empty and 0.
          currentLcaMaterialParts = material != null ? GetLcaMaterialParts(material) : null;
          LcaMaterialPart first = currentLcaMaterialParts?.FirstOrDefault();
          LcaMaterialPart second = currentLcaMaterialParts?.Skip(1).FirstOrDefault();
          tbLcaMaterial.Text = material?.name ?? "";
          tbLcaParameter.Text = first?.lcaParameter?.name ?? "";
          // Stored fractions become percent: 0.25 shows as 25.
          dbLcaParamterPercentage.SetDouble(100 * (first?.fraction ?? 0));
          tb2ndLcaParameter.Text = second?.lcaParameter?.name ?? "";
          db2ndLcaParamterPercentage.SetDouble(100 * (second?.fraction ?? 0));
          // The second dataset's four controls are shown only when the material has at least two
          // parts.
          EForm.SetVisible(second != null, lbl2ndLcaParameter, tb2ndLcaParameter, lbl2ndLcaParameterPercentage, db2ndLcaParamterPercentage);
        }
        finally
        {
          fromFillLcaControls = false;
        }
      }

      #endregion
    }
  }
}
