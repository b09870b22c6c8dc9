/*
 * Builds the detail editing pages for window, climate data, energy source, installation component
 * and glazing records, each a DetailsPage subclass. Each page's MakeDetailsPage creates a form for
 * the record type, adds labelled rows bound by property name, adds the catalog and additional-data
 * sections unless ShowMode is ShowFirstPageInPanel, and closes the form with eform.End. Values the
 * binding does not cover, such as monthly grids and component key/value lists, are copied into
 * grids from the AfterSetBindingObject event and written back to the bound object from cell-edit
 * events. Calculation buttons exist only when the page is not read-only; they store a rounded
 * result on the object and then call RefreshBindingData so the bound boxes show it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
  public static partial class DBTools
  {
    #region Fenster

    /// <summary>
    /// Details-Seite eines Fensters: Uw, g, Rahmenanteil, Ug, Uf, τD65 und die Flächen und Längen, aus denen Uw nach
    /// DIN EN ISO 10077-1 berechnet werden kann.
    /// </summary>
    public class WindowsPage : DetailsPage
    {
      EDecimalBox dbUValue;

      /// <summary>
      /// Stores the mode that MakeDetailsPage checks before adding the catalog, additional-data and
      /// admin sections.
      /// </summary>
      public WindowsPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      /// <summary>
      /// Returns null when nothing is bound or the bound object is not an EWindow, because of the
      /// as cast; the setter rebinds through SetEDBObject.
      /// </summary>
      public EWindow eWindow
      {
        get { return EDBObject as EWindow; }
        set { SetEDBObject(value); }
      }

      protected override void MakeDetailsPage(Panel panelBackground)
      {
        // In admin mode the form is built for the admin window type; every row below binds by the
        // property name string it passes, for example "uValue".
        CreateEForm(panelBackground, adminEdit ? typeof(EWindowAdmin) : typeof(EWindow));
        layoutGeneralData = eform.AddTableLayout(GeneralDataHints());
        AddNameRow(layoutGeneralData);
        dbUValue = AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.UValue", "Wärmedurchgangskoeffizient Uw"), "uValue", new EDecimalFormat(0, 10, 0.01, 2), "W/(m²K)");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.GFactor", "Gesamtenergiedurchlassgrad g"), "gFactor", new EDecimalFormat(0, 1, 0.01, 2), "");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.GCorrection", "Abminderungsfaktor Fw"), "gCorrection", new EDecimalFormat(0, 1, 0.01, 2), "");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.FrameFraction", "Rahmenanteil"), "rahmenanteil", new EDecimalFormat(0, 100, 1, 1), "%");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.TauD65", "Lichttransmissionsgrad τD65"), "tauD65", new EDecimalFormat(0, 1, 0.01, 2), "");
        AddCheckBoxRow(layoutGeneralData, "", "Sonderverglasung", ELoc.Get("WindowsPage.SpecialGlazing", "Sonderverglasung"));

        // Starts a headline row that introduces the inputs used by the Uw calculation below it.
        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, ERenderHints.flags.RestOfRow, 1, Alignment.MiddleLeft, DBSettings.headlineFont),
          ELoc.Get("WindowsPage.Details", "Berechnung von Uw nach DIN EN ISO 10077-1"), false);
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Ag", "Glasfläche Ag"), "ag", new EDecimalFormat(0, 1000, 0.01, 3), "m²");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Ug", "Ug"), "ug", new EDecimalFormat(0, 10, 0.01, 2), "W/(m²K)");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Af", "Rahmenfläche Af"), "af", new EDecimalFormat(0, 1000, 0.01, 3), "m²");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Uf", "Uf"), "uf", new EDecimalFormat(0, 10, 0.01, 2), "W/(m²K)");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Ap", "Paneelfläche Ap"), "ap", new EDecimalFormat(0, 1000, 0.01, 3), "m²");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Up", "Up"), "up", new EDecimalFormat(0, 10, 0.01, 2), "W/(m²K)");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Lg", "Umfang der Verglasung lg"), "lg", new EDecimalFormat(0, 1000, 0.01, 2), "m");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Psig", "Ψg"), "psig", new EDecimalFormat(0, 10, 0.001, 3), "W/(mK)");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Lp", "Umfang des Paneels lp"), "lp", new EDecimalFormat(0, 1000, 0.01, 2), "m");
        AddDecimalRow(layoutGeneralData, ELoc.Get("WindowsPage.Psip", "Ψp"), "psip", new EDecimalFormat(0, 10, 0.001, 3), "W/(mK)");
        // Only an editable page gets the calculate button, so a read-only page cannot change
        // uValue this way.
        if (!readOnlyBuffered)
        {
          layoutGeneralData.AddRow();
          layoutGeneralData.AddEmptyCell();
          EButton btnCalculate = layoutGeneralData.AddButton(null, ELoc.Get("WindowsPage.CalculateUValue", "Uw berechnen"));
          // The handler reads eWindow when it is clicked, so it always works on the object bound
          // at that moment, not the one bound when the page was built.
          btnCalculate.Click += (s, e) =>
          {
            if (eWindow == null)
              return;
            // CalculateUValue works from the current area, U-value, length and Ψ fields; the
            // result is rounded to two decimals, so 1.2345 is stored as 1.23.
            eWindow.uValue = Math.Round(eWindow.CalculateUValue(), 2);
            // uValue was set on the object directly rather than through its box, so the form must
            // reread the bound values to show the new Uw.
            eform.RefreshBindingData();
          };
        }

        // When only the first page is shown in a panel, the catalog, additional-data and admin
        // sections are left out.
        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitCatalogs();
          InitAdditionalData();
          if (adminEdit)
            InitAdminTab();
        }
        eform.End();
      }
    }

    #endregion

    #region Klimadaten

    /// <summary>
    /// Details-Seite eines Klimadatensatzes: Normaußentemperatur, Höhe, Lage, Region, Monatsmitteltemperaturen und
    /// die Strahlungsangebote je Monat, Orientierung und Neigung.
    /// </summary>
    public class ClimatesPage : DetailsPage
    {
      /// <summary>
      /// Neither grid is data-bound; both are filled in code and edits are copied back by the
      /// CellEndEdit handlers.
      /// </summary>
      DataGridView dgvTemperatures;
      DataGridView dgvRadiation;
      EComboBox cmbInclination;
      /// <summary>
      /// Holds an index into inclinations rather than degrees; the start value 4 selects 90°.
      /// </summary>
      int inclination = 4;

      /// <summary>
      /// The order of these arrays defines the indices: the month position is the grid column and
      /// the first index of Temperature and SolarRadiation, and the orientation position is the
      /// radiation grid row.
      /// </summary>
      static readonly string[] months = { "Jan", "Feb", "Mär", "Apr", "Mai", "Jun", "Jul", "Aug", "Sep", "Okt", "Nov", "Dez" };
      static readonly string[] orientations = { "N", "NO", "O", "SO", "S", "SW", "W", "NW" };
      static readonly int[] inclinations = { 0, 30, 45, 60, 90 };

      public ClimatesPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      public EClimateData eClimate
      {
        get { return EDBObject as EClimateData; }
        set { SetEDBObject(value); }
      }

      protected override void MakeDetailsPage(Panel panelBackground)
      {
        CreateEForm(panelBackground, adminEdit ? typeof(EClimateDataAdmin) : typeof(EClimateData));
        layoutGeneralData = eform.AddTableLayout(GeneralDataHints());
        AddNameRow(layoutGeneralData);
        AddDecimalRow(layoutGeneralData, ELoc.Get("ClimatesPage.NormOutdoorTemp", "Normaußentemperatur"), "NormOutdoorTemp", new EDecimalFormat(-60, 40, 0.1, 1), "°C");
        AddDecimalRow(layoutGeneralData, ELoc.Get("ClimatesPage.Height", "Höhe über NN"), "Height", new EDecimalFormat(-500, 9000, 1, 0), "m");
        AddDecimalRow(layoutGeneralData, ELoc.Get("ClimatesPage.Latitude", "Geographische Breite"), "Latitude", new EDecimalFormat(-90, 90, 0.01, 2), "°");
        AddDecimalRow(layoutGeneralData, ELoc.Get("ClimatesPage.Longitude", "Geographische Länge"), "Longitude", new EDecimalFormat(-180, 180, 0.01, 2), "°");
        AddDecimalRow(layoutGeneralData, ELoc.Get("ClimatesPage.Region", "Klimaregion"), "Region", new EDecimalFormat(0, 100, 1, 0, false, true), "");
        AddCheckBoxRow(layoutGeneralData, "", "isReferenceClimate", ELoc.Get("ClimatesPage.ReferenceClimate", "Referenzklima"));

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(ERenderHints.RestOfRowHints, ELoc.Get("ClimatesPage.Temperatures", "Monatsmitteltemperaturen [°C]"), false);
        // A fixed 60-pixel row is enough for the header plus the single row of temperatures.
        layoutGeneralData.AddRow(new ERowHints(SizeType.Absolute, 60));
        dgvTemperatures = NewMonthGrid();
        // Row 0 is the only row and holds all twelve monthly means.
        dgvTemperatures.Rows.Add();
        // Column index equals month index, so an edit in the "Mär" column goes to Temperature[2];
        // text that does not parse leaves the object unchanged.
        dgvTemperatures.CellEndEdit += (s, e) =>
        {
          if (eClimate != null && TryGetCell(dgvTemperatures, e.RowIndex, e.ColumnIndex, out double v))
            eClimate.Temperature[e.ColumnIndex] = v;
        };
        layoutGeneralData.AddControlToLayout(ERenderHints.RestOfRowHints, dgvTemperatures);

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(null, ELoc.Get("ClimatesPage.Radiation", "Strahlungsangebot [W/m²], Neigung"), false);
        // Each choice id is its position in inclinations, for example id 2 shows "45°", so the
        // selected id can be used directly as the third SolarRadiation index.
        cmbInclination = layoutGeneralData.AddComboBox(null, null, inclinations.Select((inc, i) => new ESelectChoice(i, inc + "°")).ToArray());
        cmbInclination.SetSelectedChoice(inclination);
        cmbInclination.ModifiedHandler += (c) =>
        {
          // The new index is accepted only when the selected choice is an int, and the grid is
          // then refilled from that inclination's slice of the data.
          if (cmbInclination.GetSelectedChoice() is int i)
          {
            inclination = i;
            FillRadiation();
          }
          return true;
        };
        layoutGeneralData.AddRow(new ERowHints(SizeType.Absolute, 230));
        dgvRadiation = NewMonthGrid();
        // Row headers are turned on here because NewMonthGrid hides them; they show the
        // orientation names.
        dgvRadiation.RowHeadersVisible = true;
        dgvRadiation.RowHeadersWidth = 60;
        // Adds eight rows in orientations order, so row 0 is N and row 4 is S.
        foreach (string o in orientations)
          dgvRadiation.Rows[dgvRadiation.Rows.Add()].HeaderCell.Value = o;
        // The value is stored only for the inclination currently selected; each inclination keeps
        // its own 12 × 8 slice.
        dgvRadiation.CellEndEdit += (s, e) =>
        {
          if (eClimate != null && TryGetCell(dgvRadiation, e.RowIndex, e.ColumnIndex, out double v))
            eClimate.SolarRadiation[e.ColumnIndex, e.RowIndex, inclination] = v;
        };
        layoutGeneralData.AddControlToLayout(ERenderHints.RestOfRowHints, dgvRadiation);

        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitCatalogs();
          InitAdditionalData();
          if (adminEdit)
            InitAdminTab();
        }
        eform.End();
        // Registered after End; each time a new record is bound the grids are refilled, otherwise
        // they would keep showing the previous record.
        eform.AfterSetBindingObject += (s, e) =>
        {
          FillTemperatures();
          FillRadiation();
        };
      }

      /// <summary>
      /// Creates a grid with one column per month; rows cannot be added or deleted by the user, so
      /// the callers fix the row count, and the grid is read-only when the page is.
      /// </summary>
      DataGridView NewMonthGrid()
      {
        DataGridView dgv = new DataGridView
        {
          Dock = DockStyle.Fill,
          AllowUserToAddRows = false,
          AllowUserToDeleteRows = false,
          AllowUserToResizeRows = false,
          RowHeadersVisible = false,
          ReadOnly = readOnlyBuffered,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
          BackgroundColor = SystemColors.Window
        };
        foreach (string m in months)
          dgv.Columns.Add(m, m);
        return dgv;
      }

      /// <summary>
      /// Header cells have index -1 and are rejected; the text is parsed with the current culture,
      /// so in a German culture "12,5" gives 12.5; on failure value is 0 and false is returned so
      /// callers skip the write.
      /// </summary>
      static bool TryGetCell(DataGridView dgv, int row, int col, out double value)
      {
        value = 0;
        return row >= 0 && col >= 0 && double.TryParse(Convert.ToString(dgv[col, row].Value), NumberStyles.Any, CultureInfo.CurrentCulture, out value);
      }

      /// <summary>
      /// Shows one decimal in the current culture, the same culture TryGetCell parses with, so
      /// displayed values read back unchanged; 3.14 appears as "3.1".
      /// </summary>
      void FillTemperatures()
      {
        if (eClimate == null)
          return;
        for (int m = 0; m < 12; m++)
          dgvTemperatures[m, 0].Value = eClimate.Temperature[m].ToString("0.0");
      }

      /// <summary>
      /// The loop bounds 8 and 12 match the orientation rows and month columns; values appear as
      /// whole numbers, so 123.6 appears as "124".
      /// </summary>
      void FillRadiation()
      {
        if (eClimate == null)
          return;
        for (int o = 0; o < 8; o++)
          for (int m = 0; m < 12; m++)
            dgvRadiation[m, o].Value = eClimate.SolarRadiation[m, o, inclination].ToString("0");
      }
    }

    #endregion

    #region Energieträger

    /// <summary>
    /// Details-Seite eines Energieträgers: Einheit, Heizwert, Preise, Emissionen und die Art (für den Filter des
    /// DBModuls).
    /// </summary>
    public class EnergySourcesPage : DetailsPage
    {
      public EnergySourcesPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      public EEnergySource eEnergySource
      {
        get { return EDBObject as EEnergySource; }
        set { SetEDBObject(value); }
      }

      /// <summary>
      /// Die Arten der Energieträger (TypeEpH) mit ihren Namen in der Sprache langId (sonst Deutsch).
      /// </summary>
      public static ESelectChoice[] GetEnergySourceTypesChoices(string langId)
      {
        Dictionary<string, DataTable> tables = DBModule.eSourcesTypesEpHTable;
        DataTable table = null;
        if (tables != null && !tables.TryGetValue(langId ?? "", out table))
          tables.TryGetValue("de", out table);
        if (table == null)
          return new ESelectChoice[0];
        return table.Rows.Cast<DataRow>()
          .Select(row => new ESelectChoice(Convert.ToInt32(row["TypeEpH"]), Convert.ToString(row["Name"])))
          .OrderBy(c => (int)c.id)
          .ToArray();
      }

      protected override void MakeDetailsPage(Panel panelBackground)
      {
        CreateEForm(panelBackground, typeof(EEnergySource));
        layoutGeneralData = eform.AddTableLayout(GeneralDataHints());
        AddNameRow(layoutGeneralData);

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(null, ELoc.Get("EnergySourcesPage.Type", "Art des Energieträgers"), false);
        ESelectChoice[] types = GetEnergySourceTypesChoices(DBSettings.langId);
        // A choice with id 0 for "no value" is put before the table entries; the combo box is
        // bound to "typeEpH".
        EComboBox cmbType = layoutGeneralData.AddComboBox(null, "typeEpH",
          new[] { new ESelectChoice(0, ELoc.Get("EnergySourcesPage.TypeNone", "(keine Angabe)")) }.Concat(types).ToArray());
        // The type box and the unit box are added directly rather than through row helpers, so
        // their read-only state is set here from readOnlyBuffered.
        cmbType.ReadOnly = readOnlyBuffered;

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(null, ELoc.Get("EnergySourcesPage.Unit", "Einheit"), false);
        ETextBox tbUnit = layoutGeneralData.AddTextBox(null, "unit");
        tbUnit.ReadOnly = readOnlyBuffered;

        AddDecimalRow(layoutGeneralData, ELoc.Get("EnergySourcesPage.Hu", "Heizwert Hu"), "hu", new EDecimalFormat(0, 1e6, 0.1, 2), ELoc.Get("EnergySourcesPage.HuUnit", "kWh/Einheit"));
        AddDecimalRow(layoutGeneralData, ELoc.Get("EnergySourcesPage.Cost", "Arbeitspreis"), "cost", new EDecimalFormat(0, 1e6, 0.01, 3), ELoc.Get("EnergySourcesPage.CostUnit", "€/Einheit"));
        AddDecimalRow(layoutGeneralData, ELoc.Get("EnergySourcesPage.BaseCost", "Grundpreis"), "baseCost", new EDecimalFormat(0, 1e6, 1, 2), "€/a");
        AddDecimalRow(layoutGeneralData, ELoc.Get("EnergySourcesPage.AnnualIncrease", "Jährliche Preissteigerung"), "annualIncrease", new EDecimalFormat(-100, 100, 0.1, 1), "%");

        layoutGeneralData.AddRow();
        layoutGeneralData.AddLabel(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, ERenderHints.flags.RestOfRow, 1, Alignment.MiddleLeft, DBSettings.headlineFont),
          ELoc.Get("EnergySourcesPage.Emissions", "Emissionen"), false);
        AddDecimalRow(layoutGeneralData, "CO2", "co2", new EDecimalFormat(0, 1e6, 1, 1), "g/kWh");
        AddDecimalRow(layoutGeneralData, "NO2", "no2", new EDecimalFormat(0, 1e6, 0.001, 3), "g/kWh");
        AddDecimalRow(layoutGeneralData, "SO2", "so2", new EDecimalFormat(0, 1e6, 0.001, 3), "g/kWh");
        AddDecimalRow(layoutGeneralData, "CO", "co", new EDecimalFormat(0, 1e6, 0.001, 3), "g/kWh");
        AddDecimalRow(layoutGeneralData, "CxHy", "cxhy", new EDecimalFormat(0, 1e6, 0.001, 3), "g/kWh");

        // Unlike the window, climate and glazing pages, this page always uses EEnergySource and
        // never adds an admin tab.
        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitCatalogs();
          InitAdditionalData();
        }
        eform.End();
      }
    }

    #endregion

    #region Anlagenkomponenten

    /// <summary>
    /// Details-Seite einer Anlagenkomponente (EPass-Datenbank): Art, Name und die Kennwerte der Komponente
    /// (Installation_Components_Data: Name, Wert, Standardwert).
    /// </summary>
    public class InstComponentsPage : DetailsPage
    {
      /// <summary>
      /// shownType and firstPageMade record which component type the current first page was built
      /// for, so it is rebuilt only when the type changes.
      /// </summary>
      DataGridView dgvValues;
      ELabel lblType;
      EInstallationComponentTypes shownType = EInstallationComponentTypes.None;
      bool firstPageMade;

      public InstComponentsPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      public EInstallationComponent eInstComponent
      {
        get { return EDBObject as EInstallationComponent; }
        set { SetEDBObject(value); }
      }

      /// <summary>
      /// Die Art der Komponente als Text.
      /// </summary>
      public static string GetTypeText(EInstallationComponentTypes type)
      {
        switch (type)
        {
          case EInstallationComponentTypes.None: return ELoc.Get("InstComponentsPage.Type.None", "keine Angabe");
          case EInstallationComponentTypes.ThermostaticValve: return ELoc.Get("InstComponentsPage.Type.ThermostaticValve", "Thermostatventil");
          case EInstallationComponentTypes.Boiler_4701_H: return "Kessel (Heizung)";
          case EInstallationComponentTypes.Boiler_4701_DHW: return "Kessel (Trinkwasser)";
          case EInstallationComponentTypes.Boiler_4701_H_DHW: return "Kessel (Heizung und Trinkwasser)";
          case EInstallationComponentTypes.CondensingBoiler_4701_H: return "Brennwertkessel (Heizung)";
          case EInstallationComponentTypes.CondensingBoiler_4701_DHW: return "Brennwertkessel (Trinkwasser)";
          case EInstallationComponentTypes.CondensingBoiler_4701_H_DHW: return "Brennwertkessel (Heizung und Trinkwasser)";
          case EInstallationComponentTypes.Heatpump_4701_AirWater: return "Wärmepumpe Luft/Wasser";
          case EInstallationComponentTypes.Heatpump_4701_WaterWater: return "Wärmepumpe Wasser/Wasser";
          case EInstallationComponentTypes.Heatpump_4701_SoilWater: return "Wärmepumpe Sole/Wasser";
          case EInstallationComponentTypes.Heatpump_4701_ExhaustAirWater: return "Wärmepumpe Abluft/Wasser";
          case EInstallationComponentTypes.Biomass_4701: return "Biomassekessel";
          case EInstallationComponentTypes.Solar_4701_DHW: return "Solaranlage (Trinkwasser)";
          case EInstallationComponentTypes.Storage_4701: return "Speicher";
          case EInstallationComponentTypes.Storage_4701_Indirect: return "Speicher, indirekt beheizt";
          case EInstallationComponentTypes.Storage_4701_Heating: return "Pufferspeicher (Heizung)";
          case EInstallationComponentTypes.Storage_4701_Bivalent: return "Speicher, bivalent";
          case EInstallationComponentTypes.Airing_4701_AbluftZuluftMitWRG: return "Zu-/Abluftanlage mit WRG";
          case EInstallationComponentTypes.Airing_4701_AbluftZuluftOhneWRG: return "Zu-/Abluftanlage ohne WRG";
          case EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT: return "Zu-/Abluftanlage mit Wärmepumpe und WÜT";
          case EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT: return "Zu-/Abluftanlage mit Wärmepumpe ohne WÜT";
          case EInstallationComponentTypes.Airing_4701_Heizregister: return "Lüftungsanlage mit Heizregister";
          default: return type.ToString();
        }
      }

      protected override void MakeDetailsPage(Panel panelBackground)
      {
        // The general layout starts empty; its rows depend on the component type and are built
        // once a record is bound.
        CreateEForm(panelBackground, typeof(EInstallationComponent));
        layoutGeneralData = eform.AddTableLayout(GeneralDataHints());
        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitCatalogs();
          InitAdditionalData();
        }
        eform.End();
        // The layout is rebuilt only on the first binding or when the type differs from the one
        // last built, but the value grid is refilled on every binding.
        eform.AfterSetBindingObject += (s, e) =>
        {
          EInstallationComponent eic = eInstComponent;
          if (eic == null)
            return;
          if (!firstPageMade || eic.type != shownType)
            MakeFirstPage(eic.type, layoutGeneralData, readOnlyBuffered);
          FillValues(eic);
        };
      }

      /// <summary>
      /// Baut die erste Seite (Kenndaten) für die Art der Komponente neu auf: Art, Name und die Tabelle der Kennwerte.
      /// </summary>
      /// <param name="readOnly">Kennwerte nur anzeigen</param>
      public void MakeFirstPage(EInstallationComponentTypes type, ETableLayout layout, bool readOnly)
      {
        ETableLayout newLayout = layout != null && eform.HasPanel(layout)
          ? eform.ReplaceTableLayout(layout, GeneralDataHints())
          : eform.AddTableLayout(GeneralDataHints());
        layoutGeneralData = newLayout;
        shownType = type;
        firstPageMade = true;

        newLayout.AddRow();
        newLayout.AddLabel(null, ELoc.Get("InstComponentsPage.Type", "Art der Komponente"), false);
        lblType = newLayout.AddLabel(ERenderHints.RestOfRowHints, GetTypeText(type), false);

        newLayout.AddRow();
        newLayout.AddLabel(null, ELoc.Get("DetailsPage.Name", "Bezeichnung"), false);
        ETextBox tbName = newLayout.AddTextBox(ERenderHints.RestOfRowHints, "name");
        tbName.ReadOnly = readOnly;

        newLayout.AddRow();
        newLayout.AddLabel(ERenderHints.RestOfRowHints, ELoc.Get("InstComponentsPage.Values", "Kennwerte"), false);
        newLayout.AddRow(new ERowHints(SizeType.Absolute, 300));
        dgvValues = new DataGridView
        {
          Dock = DockStyle.Fill,
          AllowUserToAddRows = false,
          AllowUserToDeleteRows = false,
          RowHeadersVisible = false,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
          BackgroundColor = SystemColors.Window
        };
        dgvValues.Columns.Add("Key", ELoc.Get("InstComponentsPage.Key", "Kennwert"));
        dgvValues.Columns.Add("Value", ELoc.Get("InstComponentsPage.Value", "Wert"));
        dgvValues.Columns.Add(new DataGridViewCheckBoxColumn { Name = "UseDefault", HeaderText = ELoc.Get("InstComponentsPage.UseDefault", "Standardwert"), FillWeight = 40 });
        // Keys come from the component and each edit is written back under the row's key, so key
        // cells never accept input.
        dgvValues.Columns["Key"].ReadOnly = true;
        dgvValues.ReadOnly = readOnly;
        if (!readOnly)
          dgvValues.Columns["Key"].ReadOnly = true;
        dgvValues.CellEndEdit += dgvValues_CellEndEdit;
        // A checkbox change normally stays pending until the cell is left; committing it at once
        // makes CellValueChanged fire straight away.
        dgvValues.CurrentCellDirtyStateChanged += (s, e) =>
        {
          if (dgvValues.IsCurrentCellDirty && dgvValues.CurrentCell is DataGridViewCheckBoxCell)
            dgvValues.CommitEdit(DataGridViewDataErrorContexts.Commit);
        };
        // Checkbox changes go through the same write-back as text edits; the fillingValues guard
        // there keeps FillValues' own row writes from being stored back.
        dgvValues.CellValueChanged += (s, e) =>
        {
          if (e.RowIndex >= 0 && dgvValues.Columns[e.ColumnIndex].Name == "UseDefault")
            dgvValues_CellEndEdit(s, e);
        };
        newLayout.AddControlToLayout(ERenderHints.RestOfRowHints, dgvValues);
        newLayout.EndTableLayout();
        // The new name box was created after the object was bound, so the binding data is reread
        // to show the current name.
        eform.RefreshBindingData();
      }

      bool fillingValues;

      /// <summary>
      /// Clears the grid and adds one row per key, sorted with the default string comparer; a key
      /// whose entry is null gets an empty value and an unticked checkbox.
      /// </summary>
      void FillValues(EInstallationComponent eic)
      {
        if (dgvValues == null)
          return;
        fillingValues = true;
        dgvValues.Rows.Clear();
        foreach (string key in eic.GetKeys().OrderBy(k => k))
        {
          DataEntry de = eic.GetValue(key);
          dgvValues.Rows.Add(key, de?.valueString, de != null && de.useDefault);
        }
        fillingValues = false;
      }

      /// <summary>
      /// Rebuilds the whole entry from the row, so value and checkbox are always saved together; a
      /// checkbox cell that does not hold a bool counts as false.
      /// </summary>
      void dgvValues_CellEndEdit(object sender, DataGridViewCellEventArgs e)
      {
        EInstallationComponent eic = eInstComponent;
        if (fillingValues || eic == null || e.RowIndex < 0)
          return;
        string key = Convert.ToString(dgvValues["Key", e.RowIndex].Value);
        string value = Convert.ToString(dgvValues["Value", e.RowIndex].Value);
        bool useDefault = dgvValues["UseDefault", e.RowIndex].Value is bool b && b;
        eic.SetValue(key, new DataEntry(value, useDefault));
      }
    }

    #endregion

    #region Verglasungen

    /// <summary>
    /// Details-Seite einer Verglasung: Ug, g, Scheibenzahl, Absorptionsgrade, Transmissionsgrad und (wenn bekannt)
    /// Dicken und Wärmeleitfähigkeiten der Scheiben; g kann nach EGlazingCalculator berechnet werden.
    /// </summary>
    public class GlazingsPage : DetailsPage
    {
      /// <summary>
      /// Only slots 0 to 2 are filled, one per pane; paneControls holds the label and αe box of a
      /// pane, paneThicknessControls its thickness and λ boxes.
      /// </summary>
      readonly List<EBaseCtrl>[] paneControls = new List<EBaseCtrl>[5];
      readonly List<EBaseCtrl>[] paneThicknessControls = new List<EBaseCtrl>[5];

      public GlazingsPage(DetailsPageShowMode ShowMode)
      {
        this.ShowMode = ShowMode;
      }

      public EGlazing eGlazing
      {
        get { return EDBObject as EGlazing; }
        set { SetEDBObject(value); }
      }

      protected override void MakeDetailsPage(Panel panelBackground)
      {
        CreateEForm(panelBackground, adminEdit ? typeof(EGlazingAdmin) : typeof(EGlazing));
        // Six columns leave room for the pane label, three boxes and the unit on each pane row.
        layoutGeneralData = eform.AddTableLayout(new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.AutoSize, 200),
          new EColHints(SizeType.Absolute, 110),
          new EColHints(SizeType.Absolute, 110),
          new EColHints(SizeType.Absolute, 110),
          new EColHints(SizeType.AutoSize, 80),
          new EColHints(SizeType.Percent, 100)
        }));
        AddNameRow(layoutGeneralData);
        AddDecimalRow(layoutGeneralData, ELoc.Get("GlazingsPage.UValue", "Wärmedurchgangskoeffizient Ug"), "uValueGlass", new EDecimalFormat(0, 10, 0.01, 2), "W/(m²K)");
        AddDecimalRow(layoutGeneralData, ELoc.Get("GlazingsPage.GValue", "Gesamtenergiedurchlassgrad g"), "gValue", new EDecimalFormat(0, 1, 0.01, 3), "");
        // Changing the pane count or the known-thickness checkbox reruns EnablePanes, so the pane
        // rows shown follow the entered values at once.
        AddDecimalRow(layoutGeneralData, ELoc.Get("GlazingsPage.NumberOfPanes", "Anzahl der Scheiben"), "NumberOfPanes", new EDecimalFormat(1, 3, 1, 0, false, true), "")
          .ModifiedHandler += EnablePanes;
        AddDecimalRow(layoutGeneralData, ELoc.Get("GlazingsPage.TauGes", "Solarer Transmissionsgrad τe"), "tau_ges", new EDecimalFormat(0, 1, 0.01, 3), "");
        AddCheckBoxRow(layoutGeneralData, "", "thicknessAndHeatConductivityAreKnown",
          ELoc.Get("GlazingsPage.ThicknessKnown", "Dicken und Wärmeleitfähigkeiten der Scheiben sind bekannt")).ModifiedHandler += EnablePanes;

        // Builds pane rows 1 to 3 bound to names such as "alpha_e1", "d1_mm" and "lambda1"; all of
        // them are created here and only hidden or shown later.
        for (int i = 1; i <= 3; i++)
        {
          paneControls[i - 1] = new List<EBaseCtrl>();
          paneThicknessControls[i - 1] = new List<EBaseCtrl>();
          layoutGeneralData.AddRow();
          paneControls[i - 1].Add(layoutGeneralData.AddLabel(null, string.Format(ELoc.Get("GlazingsPage.Pane", "Scheibe {0}: αe / d [mm] / λ [W/(mK)]"), i), false));
          EDecimalBox alpha = layoutGeneralData.AddDecimalBox(null, "alpha_e" + i, new EDecimalFormat(0, 1, 0.01, 3));
          alpha.ReadOnly = readOnlyBuffered;
          paneControls[i - 1].Add(alpha);
          EDecimalBox d = layoutGeneralData.AddDecimalBox(null, "d" + i + "_mm", new EDecimalFormat(0, 100, 0.1, 1));
          d.ReadOnly = readOnlyBuffered;
          EDecimalBox lambda = layoutGeneralData.AddDecimalBox(null, "lambda" + i, new EDecimalFormat(0, 10, 0.01, 2));
          lambda.ReadOnly = readOnlyBuffered;
          paneThicknessControls[i - 1].Add(d);
          paneThicknessControls[i - 1].Add(lambda);
        }
        if (!readOnlyBuffered)
        {
          layoutGeneralData.AddRow();
          layoutGeneralData.AddEmptyCell();
          EButton btnCalculate = layoutGeneralData.AddButton(null, ELoc.Get("GlazingsPage.CalculateGValue", "g-Wert berechnen"));
          btnCalculate.Click += (s, e) =>
          {
            if (eGlazing == null)
              return;
            try
            {
              // The computed g is rounded to three decimals; an ArgumentOutOfRangeException from
              // the calculator is shown as a message box and leaves gValue unchanged, while other
              // exceptions are not caught here.
              eGlazing.gValue = Math.Round(EGlazingCalculator.CalculateGValue(eGlazing), 3);
              eform.RefreshBindingData();
            }
            catch (ArgumentOutOfRangeException ex)
            {
              MessageBox.Show(ex.Message);
            }
          };
        }

        if (ShowMode != DetailsPageShowMode.ShowFirstPageInPanel)
        {
          InitCatalogs();
          InitAdditionalData();
          if (adminEdit)
            InitAdminTab();
        }
        eform.End();
        // Runs EnablePanes after each binding so the visible pane rows match the newly bound
        // glazing.
        eform.AfterSetBindingObject += (s, e) => EnablePanes(null);
      }

      /// <summary>
      /// With NumberOfPanes 2 and thicknesses not known, panes 1 and 2 show their label and αe,
      /// pane 3 is hidden, and all d and λ boxes are hidden; the layout is redone only when a
      /// SetVisible call reports a change.
      /// </summary>
      bool EnablePanes(EBaseCtrl sender)
      {
        EGlazing glazing = eGlazing;
        if (glazing == null)
          return true;
        bool modified = false;
        for (int i = 0; i < 3; i++)
        {
          modified |= EForm.SetVisible(i < glazing.NumberOfPanes, paneControls[i].ToArray());
          modified |= EForm.SetVisible(i < glazing.NumberOfPanes && glazing.thicknessAndHeatConductivityAreKnown, paneThicknessControls[i].ToArray());
        }
        if (modified)
          layoutGeneralData.PerformLayoutEForm();
        return true;
      }
    }

    #endregion
  }
}
