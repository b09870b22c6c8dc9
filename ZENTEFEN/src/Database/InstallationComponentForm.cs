/*
 * Builds a Windows Forms data entry panel for one installation component and moves values between
 * its controls and the component's key/value store. RenderControlsStatic chooses the fields from
 * the component type and calls MakeEntry for each one. MakeEntry creates a label, an input control
 * and, optionally, a "Standardwert" checkbox, and records an InstallationComponentFormEntry in a
 * list. ReadFromBindingObject, ReadFromDBObject and SetEntryValue later walk that list, which for
 * instance use is the shared static icfeList, so RenderControls must run first. Thermostatic
 * valves also get a k_V grid whose rows are stored as flattened keys like "k_V.value.3" plus
 * "k_V.count". Two VDI 3805 importers, one for semicolon text and one for XML, fill components in
 * that same key layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ZENTEFEN.PDM;
using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.Database {
  // Diese Klasse rendert die Ein-/Ausgabeoberfläche für die Klasse EInstallationComponent
  public class InstallationComponentForm {
    /// <summary>
    /// Describes one rendered field: what kind of control it is, where it binds, which controls
    /// were created for it, and, for a grid, which columns it has.
    /// </summary>
    public class InstallationComponentFormEntry {
      /// <summary>
      /// Selects which control MakeEntryControls creates and which typed accessor
      /// SetEntryValueIntern and dg_DisplayRowHandler use for the value.
      /// </summary>
      public EntryType entryType;

      /// <summary>
      /// When true, the control binds to "&lt;bindingName&gt;.value" and gets a checkbox bound to
      /// "&lt;bindingName&gt;.useStandard"; while that checkbox is checked, the value is not
      /// written from the database.
      /// </summary>
      public bool isStandardValue;
      public string labelText;
      /// <summary>
      /// Property path used for binding when bindingFromEObject is set; SetEntryValue also finds
      /// entries by this name.
      /// </summary>
      public string bindingName;
      /// <summary>
      /// Key into EInstallationComponent. The value "typename" is mapped to eic.name instead of a
      /// key, and for grids it is the prefix of every flattened row key.
      /// </summary>
      public string dbName;
      public EDecimalFormat decimalformat;

      public ELabel eLabel;
      public EBaseCtrl eBaseCtrl; // ETextBox, EDecimalBox, ECheckBox
      /// <summary>
      /// Null unless isStandardValue; its tag points back to this entry so the static checkbox
      /// handler can find the field.
      /// </summary>
      public ECheckBox chbStandard; // Form ctrl to signalize standard value

      public string controlText1; // Text für CheckBox, bzw. 1. Text für Radiobutton
      public string controlText2; // 2. Text für Radiobutton
      /// <summary>
      /// Per-entry copy of the form flag, so that static handlers without an instance can decide
      /// whether to reload from the binding.
      /// </summary>
      public bool bindingFromEObject;

      /// <summary>
      /// Entries whose standard-value state follows this entry's checkbox.
      /// chbStandard_ModifiedHandler and ReadOneControlFromDBObject copy the checked state onto
      /// them, and SetEntryValue searches this list when given a parent.
      /// </summary>
      public readonly List<InstallationComponentFormEntry> dependantControls = new List<InstallationComponentFormEntry>();

      /// <summary>
      /// Set only for editable grids and null otherwise, which is why dg_SelectedRowChangedHandler
      /// checks each button before use.
      /// </summary>
      public EButton btnNew;
      public EButton btnDelete;
      public EButton btnUp;
      public EButton btnDown;

      /// <summary>
      /// Column descriptors for a TDataGrid entry. Only entryType, labelText, dbName and
      /// decimalformat are read from them; column j's dbName forms the key "&lt;grid
      /// dbName&gt;.&lt;column dbName&gt;.&lt;row&gt;".
      /// </summary>
      public List<InstallationComponentFormEntry> dataGridColumns = new List<InstallationComponentFormEntry>();

      internal void AddDependantControl(InstallationComponentFormEntry icfeDependant) {
        dependantControls.Add(icfeDependant);
      }
    }
    public enum EntryType { TString, TDouble, TInt, TBool, TRadio, TDataGrid }

    public EForm eform;
    public ETableLayout layout;
    protected ETableLayoutHints etlh;
    protected bool bindingFromEObject;
    /// <summary>
    /// Static, so every instance and the static handlers share one list; RenderControls clears it,
    /// and btn3805Import_Click replaces it with the list carried in a button Tag.
    /// </summary>
    protected static List<InstallationComponentFormEntry> icfeList = new List<InstallationComponentFormEntry>();

    public InstallationComponentForm(EForm eform) {
      this.eform = eform;
    }

    /// <summary>
    /// Renders the fields for compType into this form's layout and fills the shared list,
    /// optionally adding the two import buttons below them.
    /// </summary>
    public void RenderControls(
          EInstallationComponentTypes compType, Type bindingType, bool bindingFromEObject,
          string headerText, bool showName, bool addButton) {
      // Stored for ReadFromBindingObject, which does nothing unless the controls were created with
      // bindings.
      this.bindingFromEObject = bindingFromEObject;

      // Clearing here drops entries from any previously rendered form before the new entries are
      // added.
      icfeList.Clear();

      // Bound controls need the binding type registered on the form before they are created, so a
      // missing type stops rendering with an exception.
      if (bindingFromEObject) {
        if (bindingType == null) {
          throw new EBaseException("RenderInPanel: bindingType is not defined");
        }
        eform.SetBindingType(bindingType);
      }

      // callEndLayout is passed as false so that the button row below can still be appended before
      // EndTableLayout is called at the end of this method.
      layout = RenderControlsStatic(compType, headerText, showName, bindingFromEObject, eform, layout, icfeList, false, false);

      if (addButton) {
        // Row for button
        ERowHints rhHeight40 = new ERowHints(System.Windows.Forms.SizeType.Absolute, 20);
        // Absolute row of height 20 that acts as spacing above the button row.
        layout.AddRow(rhHeight40);

        layout.AddRow();
        EFlowLayoutPanel flp = layout.AddFlowLayoutPanel();
        // Both buttons are exposed as public fields without click handlers, so the code that owns
        // the form has to attach their actions.
        btnDB = flp.AddButton("aus Datenbank wählen ...");
        btnVDI3805 = flp.AddButton("Kennwerte aus VDI 3805-Datensatz importieren ...");
      }

      layout.EndTableLayout();
    }

    public EButton btnDB;
    public EButton btnVDI3805;

    /// <summary>
    /// Computes group flags from compType and runs exactly one branch, so a type in several groups
    /// gets the fields of the first matching branch. The branch order is heat generators, heat
    /// pumps, biomass, solar, storage, ventilation units, thermostatic valve, then a placeholder.
    /// Example: CondensingBoiler_4701_H_DHW sets both the H_DHW flag and isCondensingBoiler, which
    /// produces seven fields: P_H_n, both efficiencies, qB_70, both electric powers and theta_30.
    /// Boiler_4701_H_DHW produces the same fields except theta_30. Returns the newly created
    /// layout, which replaces the one passed in.
    /// </summary>
    public static ETableLayout RenderControlsStatic(
            EInstallationComponentTypes compType, string headerText, bool showName, bool bindingFromEObject,
            EForm eForm, ETableLayout layout, List<InstallationComponentFormEntry> icfeList, bool readOnly, bool callEndLayout) {

      // Gruppe CondensingBoiler = 4701_H
      bool isCondensingBoiler_4701_H = compType == EInstallationComponentTypes.Boiler_4701_H || compType == EInstallationComponentTypes.CondensingBoiler_4701_H;
      // Gruppe CondensingBoiler = 4701_DHW
      bool isCondensingBoiler_4701_DHW = compType == EInstallationComponentTypes.Boiler_4701_DHW || compType == EInstallationComponentTypes.CondensingBoiler_4701_DHW;
      // Gruppe CondensingBoiler = 4701_H_DHW
      bool isCondensingBoiler_4701_H_DHW = compType == EInstallationComponentTypes.Boiler_4701_H_DHW || compType == EInstallationComponentTypes.CondensingBoiler_4701_H_DHW;
      // Gruppe Brennwertkessel
      bool isCondensingBoiler =
            compType == EInstallationComponentTypes.CondensingBoiler_4701_H ||
            compType == EInstallationComponentTypes.CondensingBoiler_4701_DHW ||
            compType == EInstallationComponentTypes.CondensingBoiler_4701_H_DHW;

      // Gruppe Kessel für Heizung
      bool isHeatgenerators_H = isCondensingBoiler_4701_H || isCondensingBoiler_4701_H || compType == EInstallationComponentTypes.CondensingBoiler_4701_H;
      // Gruppe Kessel für Warmwasser
      bool isHeatgenerators_DHW = isCondensingBoiler_4701_DHW || isCondensingBoiler_4701_DHW || isCondensingBoiler_4701_H_DHW;

      // Gruppe Wärmepumpen
      bool isWPs =
            compType == EInstallationComponentTypes.Heatpump_4701_AirWater ||
            compType == EInstallationComponentTypes.Heatpump_4701_WaterWater ||
            compType == EInstallationComponentTypes.Heatpump_4701_SoilWater ||
            compType == EInstallationComponentTypes.Heatpump_4701_ExhaustAirWater;

      // Gruppe Speicher
      bool isStorage =
            compType == EInstallationComponentTypes.Storage_4701 ||
            compType == EInstallationComponentTypes.Storage_4701_Indirect ||
            compType == EInstallationComponentTypes.Storage_4701_Bivalent ||
            compType == EInstallationComponentTypes.Storage_4701_Heating;

      // Only the plain Storage_4701 type counts here; it is the one storage type without a pump
      // power field.
      bool isSimpleStorage =  compType == EInstallationComponentTypes.Storage_4701;
      
      // Biomasseanlagen
      bool isSimpleBiomasse = compType == EInstallationComponentTypes.Biomass_4701;

      // Solar DHW
      bool isSimpleSolardhw = compType == EInstallationComponentTypes.Solar_4701_DHW;
      

      // DIBt Anlagen
      bool isDIBtAnlagen =
            compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftMitWRG ||
            compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftOhneWRG ||
            compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT ||
            compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT ||
            compType == EInstallationComponentTypes.Airing_4701_Heizregister;
      
      // Thermostatventil
      bool isThermostatventil = compType == EInstallationComponentTypes.ThermostaticValve;

      // Four columns: column 0 holds labels, column 1 the input control, column 2 the standard
      // checkbox, and the last Percent 100 column takes the remaining width.
      ETableLayoutHints etlh = new ETableLayoutHints(new EColHints[] {
            new EColHints(SizeType.AutoSize, 0),
            new EColHints(SizeType.AutoSize, 0, 150),
            new EColHints(SizeType.AutoSize, 0),
            new EColHints(SizeType.Percent, 100),
          });

      // If the given layout does not belong to this form, the form's first panel is used. The
      // replaced layout is then rebuilt, so calling this method again does not append a second set
      // of fields.
      if (!eForm.HasPanel(layout)) {
        layout = eForm.GetPanel(0) as ETableLayout;
      }
      layout = eForm.ReplaceTableLayout(layout, etlh);

      // Optional header line: a bold label in an absolute row of height 40, followed by a row of
      // height 10 holding an empty label as spacing.
      if (headerText != null) {
        Font headerFont = new Font(ESettings.defFont, FontStyle.Bold);
        ERenderHints rh1 = new ERenderHints(0, -98, 3, 1, Alignment.CENTER, headerFont);

        layout.AddRow(new ERowHints(SizeType.Absolute, 40));
        layout.AddLabel(rh1, headerText);
        layout.AddRow(new ERowHints(SizeType.Absolute, 10));
        layout.AddLabel(null, ""); // empty space
      }

      ERenderHints rhCtrl = new ERenderHints(1, -98, 1, 1);
      ERenderHints rhChb = new ERenderHints(1, -98, 2, 1);
      // Passed as the rhChb argument of every MakeEntry call, so it positions the standard-value
      // checkbox next to each control.
      ERenderHints rhDataGrid = new ERenderHints(2, -98, 1, 1);

      // Decimalboxen Definition
      EDecimalFormat df0 = new EDecimalFormat(1);
      EDecimalFormat df1 = new EDecimalFormat(2);
      EDecimalFormat df2 = new EDecimalFormat(3);
      EDecimalFormat df3 = new EDecimalFormat(4);

      // Typname
      if (showName) {
        // The name field is not a standard value and binds to "typename_db" itself. Its dbName
        // "typename" is what ReadOneControlFromDBObject maps to eic.name and what
        // btn3805Import_Click searches for.
        MakeEntry(EntryType.TString, false, ERenderHints.RestOfRowHints, rhDataGrid, "typename_db", "typename", ELoc.Get("InstallationComponentForm.dbname", "Typ-Bezeichnung"),
              null, null, null, bindingFromEObject, layout, icfeList, readOnly, false);
      }

      // Boilers for heating, hot water or both; the nested conditions add efficiency and power
      // fields depending on the group.
      if (isHeatgenerators_DHW || isHeatgenerators_H) {
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_P_H_n", "P_H_n", ELoc.Get("InstallationComponentForm.P_H_n", "Kessel-Nennwärmeleistung [kW]"),
              new EDecimalFormat(1, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);

        if (isCondensingBoiler_4701_H || isCondensingBoiler_4701_H_DHW) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_Kessel_eta_30", "Kessel_eta_30", ELoc.Get("InstallationComponentForm.Kessel_eta_30", "Wirkungsgrad bei 30% Teillast [-]"),
                new EDecimalFormat(0.1, 3, 0.01, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        if (isCondensingBoiler_4701_DHW || isCondensingBoiler_4701_H_DHW) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_Kessel_eta_100", "Kessel_eta_100", ELoc.Get("InstallationComponentForm.Kessel_eta_100", "Wirkungsgrad bei 100% Volllast [-]"),
                new EDecimalFormat(0.1, 3, 0.01, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_Kessel_qB_70", "Kessel_qB_70", ELoc.Get("InstallationComponentForm.Kessel_qB_70", "Bereitschaftswärmeverlust bei 70°C Kesseltemperatur [%]"),
              new EDecimalFormat(0, 100, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);

        if (isCondensingBoiler_4701_H || isCondensingBoiler_4701_H_DHW) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_P_HE_H_g", "P_HE_H_g", ELoc.Get("InstallationComponentForm.P_HE_H_g", "El. Leistungsaufnahme bei 30% Teillast [W]"),
                new EDecimalFormat(0, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        if (isCondensingBoiler_4701_DHW || isCondensingBoiler_4701_H_DHW) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_Kessel_P_HE_TW_g_100", "Kessel_P_HE_TW_g_100", ELoc.Get("InstallationComponentForm.P_HE_TW_g", "El. Leistungsaufnahme bei 100% Volllast [W]"),
                new EDecimalFormat(0, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }

        // The return temperature for the 30% measurement is shown only for condensing boilers in
        // the heating or heating plus hot water groups, not for plain boilers.
        if ((isCondensingBoiler_4701_H || isCondensingBoiler_4701_H_DHW) && isCondensingBoiler) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_Kessel_theta_30", "Kessel_theta_30",
                ELoc.Get("InstallationComponentForm.Kessel_theta_30", "Mittlere Rücklauftemperatur bei\r\nMessung des 30%-Wirkungsgrads [°C]"),
                new EDecimalFormat(10, 100, 5, 0, false, true), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
      } else if (isWPs) {
        // Fallback label; each of the four heat pump types replaces it with its own localized
        // test-point text.
        string labelEps = "eps1";
        if (compType == EInstallationComponentTypes.Heatpump_4701_SoilWater) {
          labelEps = ELoc.Get("InstallationComponentForm.WP_eps_1_soil", "Leistungszahl bei B0/W35 [-]");
        } else if (compType == EInstallationComponentTypes.Heatpump_4701_WaterWater) {
          labelEps = ELoc.Get("InstallationComponentForm.WP_eps_1_water", "Leistungszahl bei W10/W35 [-]");
        } else if (compType == EInstallationComponentTypes.Heatpump_4701_AirWater) {
          labelEps = ELoc.Get("InstallationComponentForm.WP_eps_1_air", "Leistungszahl bei A-7/W35 [-]");
        } else if (compType == EInstallationComponentTypes.Heatpump_4701_ExhaustAirWater) {
          labelEps = ELoc.Get("InstallationComponentForm.WP_eps_1_exhaustair", "Leistungszahl bei A20/W40 [-]");
        }

        // The eps1 entry is kept in a variable so that, for air/water pumps, the eps2 and eps3
        // entries can be attached to it as dependants.
        InstallationComponentFormEntry icfeEps1 = MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_WP_eps_1", "WP_eps_1", labelEps, new EDecimalFormat(1, 10, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        if (compType == EInstallationComponentTypes.Heatpump_4701_AirWater) {
          // The last argument hides the standard checkboxes of eps2 and eps3. Their standard state
          // is then driven only by eps1's checkbox through dependantControls.
          InstallationComponentFormEntry icfeEps2 = MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_WP_eps_2", "WP_eps_2", ELoc.Get("InstallationComponentForm.WP_eps_2", "Leistungszahl bei A2/W35 [-]"),
                new EDecimalFormat(1, 10, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, true);
          InstallationComponentFormEntry icfeEps3 = MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_WP_eps_3", "WP_eps_3", ELoc.Get("InstallationComponentForm.WP_eps_3", "Leistungszahl bei A10/W35 [-]"),
                new EDecimalFormat(1, 10, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, true);
          icfeEps1.AddDependantControl(icfeEps2); icfeEps1.AddDependantControl(icfeEps3);
        }

        // Source inlet temperature exists only for brine and water sources, with a different label
        // and decimal format for each.
        if ((compType == EInstallationComponentTypes.Heatpump_4701_SoilWater || compType == EInstallationComponentTypes.Heatpump_4701_WaterWater)) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_WP_theta_Eintritt", "WP_theta_Eintritt",
                ELoc.Get("InstallationComponentForm.WP_theta_Eintritt",
                      (compType == EInstallationComponentTypes.Heatpump_4701_SoilWater ? "Minimale Soletemperatur am Eintritt in den Verdampfer [°C]" : "Minimale Wassertemperatur am Eintritt in den Verdampfer [°C]")),
                (compType == EInstallationComponentTypes.Heatpump_4701_SoilWater ? new EDecimalFormat(-3, 2, 0.5, 1) : new EDecimalFormat(8, 12, 1, 1)),
                null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }

        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_WP_deltatheta_M", "WP_deltatheta_M", ELoc.Get("InstallationComponentForm.WP_deltatheta_M", "Temperaturdifferenz am Verflüssiger (bei Messung) [K]"),
              new EDecimalFormat(3, 15, 0.5, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);

        if (compType == EInstallationComponentTypes.Heatpump_4701_SoilWater || compType == EInstallationComponentTypes.Heatpump_4701_WaterWater) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_P_HE_H_g", "P_HE_H_g", ELoc.Get("InstallationComponentForm.P_HE_H_g_WP", "Leistungsaufnahme der Wärmequellenförderpumpe [W]"),
                new EDecimalFormat(0, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
      } else if (isSimpleBiomasse ) {
        // Biomass fields. P_H_n reuses the boiler's binding and key but allows a larger maximum in
        // its decimal format.
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_eta_SB", "bio_eta_SB", ELoc.Get("InstallationComponentForm.bio_eta_SB", "Wirkungsgrad im stationären Betrieb [-]"),
              new EDecimalFormat(0.1, 2, 0.1, 4, true), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_eta_GZ", "bio_eta_GZ", ELoc.Get("InstallationComponentForm.bio_eta_GZ", "Wirkungsgrad im Grundzyklus [-]"),
              new EDecimalFormat(0.1, 2, 0.1, 4), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_Q_N_GZ", "bio_Q_N_GZ", ELoc.Get("InstallationComponentForm.bio_Q_N_GZ", "Vom WE bei einem Grundzyklus abgegebene Nutzwärme [kWh]"),
              new EDecimalFormat(1, 100000, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_z_HK_m", "bio_z_HK_m", ELoc.Get("InstallationComponentForm.bio_z_HK_m", "Leistungsanteil Heizkreis [-]"),
              new EDecimalFormat(0.1, 1, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_P_H_n", "P_H_n", ELoc.Get("InstallationComponentForm.P_H_n", "Kessel-Nennwärmeleistung [kW]"),
              new EDecimalFormat(1, 100000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_deltaTheta", "bio_deltaTheta", ELoc.Get("InstallationComponentForm.bio_deltaTheta", "Temperaturhysterese [K]"),
              new EDecimalFormat(5, 80, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_V_HK", "bio_V_HK", ELoc.Get("InstallationComponentForm.bio_V_HK", "Wasservolumen des Heizkreises [l]"),
              new EDecimalFormat(1, 100000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_Q_HE_GZ", "bio_Q_HE_GZ", ELoc.Get("InstallationComponentForm.bio_Q_HE_GZ", "Hilfsenergiebedarf Grundzyklus [kWh]"),
              new EDecimalFormat(0.01, 1000, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_bio_P_el_SB", "bio_P_el_SB", ELoc.Get("InstallationComponentForm.bio_P_el_SB", "mittlere elektrische Leistungsaufnahme im stationären Betrieb [W]"),
              new EDecimalFormat(0, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        // A TBool field gets no label text; its caption is passed as controlText1 and becomes the
        // checkbox text.
        MakeEntry(EntryType.TBool, true, rhCtrl, rhDataGrid, "sv_bio_zus_Foerdereinrichtung", "bio_zus_Foerdereinrichtung", null, null,
              ELoc.Get("InstallationComponentForm.bio_zus_Foerdereinrichtung", "mit zusätzlicher Fördereinrichtung"), null, bindingFromEObject, layout, icfeList, readOnly, false);
      } else if (isSimpleSolardhw) {
        // The solar and storage labels are literal German strings and do not go through ELoc.
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_A_C", "solar_A_C", "Kollektorfläche (Apertur) [m²]",
              new EDecimalFormat(1, 1000, 1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_gamma_Neigung", "solar_gamma_Neigung", "Neigung des Kollektorfelds [°]",
              new EDecimalFormat(0, 90, 5, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_gamma_Ausrichtung", "solar_gamma_Ausrichtung", "Abweichung der Ausrichtung von Süd [°]",
              new EDecimalFormat(-90, 90, 5, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_P_P_sol", "solar_P_P_sol", "Leistungsaufnahme der Solarpumpe [W]",
              new EDecimalFormat(1, 100000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_t_P_sol", "solar_t_P_sol", "Laufzeit der Solarpumpe [h/a]",
              new EDecimalFormat(1, 8000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_eta_0", "solar_eta_0", "Konversionsfaktor [-]",
              new EDecimalFormat(0.01, 1, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_k1", "solar_k1", "Wärmeverlustbeiwert k1 [W/(m²K)]",
              new EDecimalFormat(0, 100, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_k2", "solar_k2", "Wärmeverlustbeiwert k2 [W/(m²K)]",
              new EDecimalFormat(0, 100, 1, 4), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_IAM50", "solar_IAM50", "Einstrahlwinkelkorrekturfaktor bei 50° [-]",
              new EDecimalFormat(0, 2, 0.1, 3), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_C", "solar_C", "effektive Wärmekapazität [kJ/(m²K)]",
              new EDecimalFormat(0.1, 100, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_Q_Sys", "solar_Q_Sys", "Referenz-Jahresenergieertrag der Solarkollektoren [kWh]",
              new EDecimalFormat(1, 1000000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_solar_L_sol", "solar_L_sol", "Länge der gesamten Rohrleitungen des Solarkreises [m]",
              new EDecimalFormat(1, 1000000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
      } else if (isStorage) {
        // Bivalent storage splits the volume into a standby part and a solar part, so it gets a
        // different first label and one extra field.
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_volumeAux", "volumeAux",
              (compType == EInstallationComponentTypes.Storage_4701_Bivalent ? "Nenninhalt des Bereitschaftsteils des Speichers [l]" : "Nenninhalt des Speichers [l]"),
              new EDecimalFormat(1, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        if (compType == EInstallationComponentTypes.Storage_4701_Bivalent) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_volumeSolar", "volumeSolar", "Nenninhalt des Solarteils des Speichers [l]",
                new EDecimalFormat(0, 10000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_heatLoss", "heatLoss", "Bereitschafts-Wärmeverlust [kWh/d]",
              new EDecimalFormat(0, 1000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        if (!isSimpleStorage) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_pumpPower", "pumpPower", "Nennleistung der Pumpe [W]",
                new EDecimalFormat(0, 1000, 1, 1), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        if (compType == EInstallationComponentTypes.Storage_4701_Heating) {
          MakeEntry(EntryType.TBool, true, rhCtrl, rhDataGrid, "sv_controlledWithHeatGenerator", "controlledWithHeatGenerator", "Regelung", null,
                "mit Wärme-Erzeuger geregelt", null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
      } else if (isDIBtAnlagen) {
        // isWRG covers heat-recovery variants and isWP the heat pump variants;
        // AbluftZuluftWPmitWUT sets both flags and so gets both field sets.
        bool isWRG = compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftMitWRG || compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT;
        bool isWP = compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT || compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT;

        // The fan type is a two-choice radio group without a standard value, so its checkbox hint
        // is null.
        MakeEntry(EntryType.TRadio, false, ERenderHints.RestOfRowHints, null, "wrg_ac_vent", "wrg_ac_vent", "Ventilatortyp", null,
              "AC-Ventilator", "DC-Ventilator", bindingFromEObject, layout, icfeList, readOnly, false);
        if (isWRG) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wrg_eta_WRG", "wrg_eta_WRG", "Wärmebereitstellungsgrad [-]",
                new EDecimalFormat(0, 1, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
          MakeEntry(EntryType.TBool, true, rhCtrl, rhDataGrid, "sv_wrg_eta_WRG_ist_korrigiert", "wrg_eta_WRG_ist_korrigiert", "Wärmebereitstellungsgrad entspricht DIBt-Kriterien",
                null, null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wrg_P_el_Vent", "wrg_P_el_Vent", "Leistungsaufnahme der Ventilatoren (bez. auf 70% Betriebsvolumenstrom) [W/(m³/h)]",
              new EDecimalFormat(0, 10000, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wrg_P_el_Reg", "wrg_P_el_Reg", "Leistungsaufnahme der Regelung bei abgeschaltetem Ventilator [W]",
              new EDecimalFormat(0, 10000, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        if (isWRG) {
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wrg_f_z", "wrg_f_z", "Korrekturfaktor für intermittierenden Frostschutzbetrieb [-]",
                new EDecimalFormat(0, 1, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wrg_theta_grenz", "wrg_theta_grenz", "Grenztemperatur für elektrischen Frostschutz [°C]",
                new EDecimalFormat(-10, 2, 1, 1, false, true), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
        if (isWP) {
          InstallationComponentFormEntry icfeWP04 = MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_q_WP_04", "wp_q_WP_04", "Nennleistung bei Luftwechsel = 0,4 1/h [kW]",
                new EDecimalFormat(0, 1000, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
          // chbStandard is guaranteed to exist here, because the entry is a standard value with
          // its checkbox shown; this handler is added next to the one MakeEntryControls
          // registered.
          icfeWP04.chbStandard.ModifiedHandler += icfeWP04_chbStandard_ModifiedHandler;
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_eps_el", "wp_eps_el", "elektrisches Wirkverhältnis [-]",
                new EDecimalFormat(0, 1000, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_p_el_WP", "sv_wp_p_el_WP", "Leistungsaufnahme des Kompressors bezogen auf 70%-Volumenstrom [W/(m³/h)]",
                new EDecimalFormat(0, 1000, 1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);

          if (compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT) {
            MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_eps_N_A3", "sv_wp_eps_N_A3", "Arbeitszahl bei Außenluft -3°C [-]",
                  new EDecimalFormat(0, 10, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
            MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_eps_N_A4", "sv_wp_eps_N_A4", "Arbeitszahl bei Außenluft 4°C [-]",
                  new EDecimalFormat(0, 10, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
            MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_eps_N_A10", "sv_wp_eps_N_A10", "Arbeitszahl bei Außenluft 10°C [-]",
                  new EDecimalFormat(0, 10, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
          }
          if (compType == EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT) {
            MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_eps_N_A20", "sv_wp_eps_N_A20", "Arbeitszahl bei Außenluft 20°C [-]",
                  new EDecimalFormat(0, 10, 0.1, 2), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
          }
          MakeEntry(EntryType.TDouble, true, rhCtrl, rhDataGrid, "sv_wp_V_L_Betrieb", "sv_wp_V_L_Betrieb", "Luftvolumenstrom bezogen auf max. Betriebsvolumenstrom-Bereich [%]",
                new EDecimalFormat(30, 90, 10, 1, false, true), null, null, bindingFromEObject, layout, icfeList, readOnly, false);
        }
      } else if (isThermostatventil) {
        // The DN box is not a standard value, so the hideStandardCheckbox argument has no effect
        // here.
        MakeEntry(EntryType.TDouble, false, rhCtrl, null, "DN_value", "DN_value", "DN-Wert",
              new EDecimalFormat(0) { isInteger = false, increment = 5 }, null, null, bindingFromEObject, layout, icfeList, readOnly, true);

        // The grid entry is assembled directly, given its two column descriptors, and then
        // rendered with MakeEntryControls. Its rows are therefore stored under
        // "k_V.adjustment.<i>" and "k_V.value.<i>", with the row count under "k_V.count".
        InstallationComponentFormEntry entry = new InstallationComponentFormEntry();
        entry.entryType = EntryType.TDataGrid;
        entry.dbName = "k_V";

        entry.dataGridColumns.Add(new InstallationComponentFormEntry() { entryType = EntryType.TString, labelText = "Einstellung", dbName = "adjustment" });
        entry.dataGridColumns.Add(new InstallationComponentFormEntry() { entryType = EntryType.TDouble, labelText = "kV-Wert [m³/h]", dbName = "value", decimalformat = new EDecimalFormat(3) });

        MakeEntryControls(ERenderHints.RestOfRowHints, ERenderHints.RestOfRowHints, layout, readOnly, false, entry);
        // The grid entry is added to the list by hand, because MakeEntryControls only creates
        // controls and never adds to the list.
        icfeList.Add(entry);

        if (!readOnly) {
          layout.AddRow();
          EFlowLayoutPanel panel3 = layout.AddFlowLayoutPanel();
          // The button Tag carries the list being filled, so the static click handler can locate
          // this form's controls even after the shared list changes.
          panel3.AddButton("VDI 3805-Import", btn3805Import_Click).Button.Tag = icfeList;
        }
      } else {
        // Any component type not matched above gets only a "not implemented" label and no entries.
        layout.AddRow();
        layout.AddLabel(null, "Noch nicht implementiert");
      }
      if (callEndLayout) {
        layout.EndTableLayout();
      }
      return layout;
    }

    /// <summary>
    /// Restores the shared list from the button Tag and looks up the name box, the DN box and the
    /// k_V grid by entry type and dbName. It imports only when all three are found, so a form
    /// rendered with showName false never imports. After the user picks an XML file, the name, DN
    /// and grid are filled from a temporary component.
    /// </summary>
    private static void btn3805Import_Click(object sender, EventArgs e) {
      icfeList = (sender as Button).Tag as List<InstallationComponentFormEntry>;
      ETextBox textBox = null; EDecimalBox dnBox = null; EDataGrid<EObject> dataGrid = null;
      InstallationComponentFormEntry icfeDataGrid = null; InstallationComponentFormEntry icfeStr = null; InstallationComponentFormEntry icfeDN = null;
      // If several entries match, the last match wins, because the loop does not stop at the first
      // one.
      foreach (InstallationComponentFormEntry icfe in icfeList) {
        if (icfe.entryType == EntryType.TString && icfe.dbName == "typename") {
          textBox = icfe.eBaseCtrl as ETextBox; icfeStr = icfe;
        }
        if (icfe.entryType == EntryType.TDouble && icfe.dbName == "DN_value") {
          dnBox = icfe.eBaseCtrl as EDecimalBox; icfeDN = icfe;
        }
        if (icfe.entryType == EntryType.TDataGrid && icfe.dbName == "k_V") {
          dataGrid = icfe.eBaseCtrl as EDataGrid<EObject>; icfeDataGrid = icfe;
        }
      }
      if (textBox != null && dnBox != null && dataGrid != null) {
        EInstallationComponent eic = new EInstallationComponent() {
          type = EInstallationComponentTypes.ThermostaticValve
        };
        if (ReadVDI3805Data_HeatingValve(eic)) {
          // write to controls
          ReadOneControlFromDBObject(eic, icfeStr, null, false); // Name
          // Called with no parent and isDependant false, so the DN value is simply written into
          // its decimal box.
          ReadOneControlFromDBObject(eic, icfeDN, null, false); // DN
          ReadDataGrid(eic, icfeDataGrid); // DataGrid
        }
      }
    }

    // Read alls HeatingValve ECS in given vdi3805-file
    public static IEnumerable<EInstallationComponent> ReadVDI3805Data_HeatingValves(string fileNameVdi = null) {
      const string lastVdiInputDirFoldername = "vdi3805_import.default_dir";

      List<EInstallationComponent> eicList = new List<EInstallationComponent>();
      try {
        if (fileNameVdi != null || FileDialogTools.ChooseOpenFile("VDI 3805-Daten importieren ...", lastVdiInputDirFoldername, "", "VDI 3805-Datei (*.vdi)|*.vdi", "vdi", ref fileNameVdi)) {
          string[] lines = File.ReadAllLines(fileNameVdi);

          // Alle Kompartimente einlesen
          List<List<string>> hvDataList = new List<List<string>>();
          // lastCompno starts at 1000, but the first numbered line always opens a block anyway,
          // because hvData is still null at that point.
          int lastCompno = 1000; List<string> hvData = null;
          foreach (string line in lines) {
            int nowCompno;
            if (line != null) {
              // The record number is the text before the first ';' or '.', so "710.01;..." yields
              // 710. A line that fails to parse leaves nowCompno at 0 and is skipped.
              int.TryParse(line.Split(new char[] { ';', '.' }).FirstOrDefault() ?? "", out nowCompno);
            } else {
              nowCompno = 0;
            }
            if (nowCompno > 0) {
              // A block ends when the record number drops by more than 100. Example: after 710, a
              // line numbered 10 gives 10 < 610, so it starts a new component, while a step from
              // 710 back to 700 stays in the same block.
              if (hvData == null || nowCompno < lastCompno - 100) {
                // neues Komp
                hvData = new List<string>();
                hvDataList.Add(hvData);
              }
              lastCompno = nowCompno;
              hvData.Add(line);
            }
          }

          foreach (List<string> hvLines in hvDataList) {
            EInstallationComponent eic = new EInstallationComponent() {
              type = EInstallationComponentTypes.ThermostaticValve
            };
            List<Tuple<string, double>> dnAdjList = new List<Tuple<string, double>>();

            foreach (string hvLine in hvLines) {
              // Fields are indexed directly, so a record with too few fields throws. The outer
              // catch then turns the whole import into null.
              string[] parts = hvLine.Split(new char[] { ';' });
              if (parts.Any()) {
                switch (parts[0]) {
                  case "110":
                    // Record 110 supplies the name from the fourth field; only a name that is
                    // quoted on both ends has its quotes trimmed.
                    eic.name = parts[3];
                    if (eic.name.StartsWith("\"") && eic.name.EndsWith("\"")) {
                      eic.name = eic.name.Trim('"');
                    }
                    break;
                  case "700":
                    // Record 700 supplies the DN value from the fifth field, stored as text.
                    eic.SetValue("DN_value", new DataEntry(parts[4], false));
                    break;
                  case "710.01":
                    string desc = parts[4];
                    // The numeric setting parses with the invariant culture and becomes null when
                    // the field is empty or not a number.
                    double? dblAdj =
                            (string.IsNullOrEmpty(parts[5]) ? (double?)null :
                                  (double.TryParse(parts[5], NumberStyles.Any, CultureInfo.InvariantCulture, out double dblValue) ? (double?)dblValue : null));
                    // The value from the ninth field defaults to 0 when it is empty or unparsable,
                    // so such rows are still added with 0.
                    double dnValueAtAdj = 0;
                    if (!string.IsNullOrEmpty(parts[8])) {
                      if (double.TryParse(parts[8], NumberStyles.Any, CultureInfo.InvariantCulture, out double dblValue2)) {
                        dnValueAtAdj = dblValue2;
                      }
                    }
                    // The row label prefers the text setting and falls back to the numeric one; if
                    // both are missing it stays empty.
                    string desc2 = "";
                    if (!string.IsNullOrEmpty(desc)) {
                      desc2 = desc;
                    } else if (dblAdj.HasValue) {
                      desc2 = dblAdj.ToString();
                    }
                    dnAdjList.Add(new Tuple<string, double>(desc2, dnValueAtAdj));
                    break;
                }
              }
            }

            int j = 0;
            // The sort key is the value formatted as "N5" in the current culture followed by the
            // label, compared as a string. Rows with equal values are therefore ordered by label.
            foreach (Tuple<string, double> dnAdj in dnAdjList.OrderBy(t => t.Item2.ToString("N5") + t.Item1)) {
              eic.SetValue(string.Format("k_V.adjustment.{0:N0}", j), new DataEntry(dnAdj.Item1, false));
              eic.SetValue(string.Format("k_V.value.{0:N0}", j), new DataEntry(dnAdj.Item2.ToString(), false));
              j++;
            }
            // The count equals the number of rows written, which ReadDataGrid needs to find the
            // rows "k_V.*.0" up to "count-1".
            eic.SetValue("k_V.count", new DataEntry(j.ToString(), false));

            eicList.Add(eic);
          }
        }
      } catch (Exception) {
        return null;
      }
      return eicList;
    }

    /// <summary>
    /// Lets the user pick a VDI 3805 XML file and fills eic with the name, the DN value and a new
    /// k_V table. Returns false on cancel, on a missing REC010 element or on an XmlException, each
    /// failure after showing a message box. Exceptions of any other type are not caught here.
    /// </summary>
    public static bool ReadVDI3805Data_HeatingValve(EInstallationComponent eic) {
      const string lastVdiInputDirFoldername = "vdi3805_import.default_dir";

      string fnVDI3805 = "";
      if (FileDialogTools.ChooseOpenFile("VDI 3805-Daten (XML-Dateien vom Portal www.vdi3805-portal.de) importieren ...", lastVdiInputDirFoldername, "", "VDI 3805 XML-Datei (*.xml)|*.xml", "xml", ref fnVDI3805)) {
        string fileName = fnVDI3805;
        XmlDocument doc = new XmlDocument();
        // With a null resolver, XmlDocument fetches no external DTDs or entities while loading.
        doc.XmlResolver = null;
        try {
          doc.Load(fileName);
          // The element is matched by local name only, so namespace prefixes in the file do not
          // matter.
          var xmlNode = doc.SelectSingleNode("//*[local-name()='REC010']");
          if (xmlNode == null) {
            System.Windows.Forms.MessageBox.Show("Error while parsing XML file:" + fileName + ", message: REC010 not found");
            return false;
          }
          string content;

          // Typname: Ventilbezeichnung REC110
          content = GetContentAttribute(xmlNode, "REC100");
          string typename = GetContentPart(content, 4);
          content = GetContentAttribute(xmlNode, "REC110");
          // The name comes from the fourth ';' field of REC110's content attribute, and an empty
          // string results when that element or field is missing.
          typename = GetContentPart(content, 4);
          eic.name = typename;

          // DN Wert "as DN"
          content = GetContentAttribute(xmlNode, "REC700");
          // The DN is the fifth field of REC700; when it is missing, GetValueOrDefault stores 0.
          double dn = GetContentPartDouble(content, 5).GetValueOrDefault();
          eic.SetValue("DN_value", new DataEntry(dn.ToString(), false));

          // kV-Kennlinie
          // clean up
          foreach (string key in eic.GetKeys().Where(k => k.StartsWith("k_V.")).ToList()) {
            eic.Remove(key);
          }

          var enumerableAdjNodes = GetContentAttributes(xmlNode, "REC71001");
          // kV-Kennlinie in Liste sammeln...
          var kV = new List<Tuple<string, double>>();
          foreach (string content2 in enumerableAdjNodes) {
            // Each REC71001 element is one table row: field 5 is a text setting, field 6 a numeric
            // setting and field 9 the kV value, which defaults to 0.
            string adjuestment = GetContentPart(content2, 5);
            double? adjusterPosition = GetContentPartDouble(content2, 6);
            double kv = GetContentPartDouble(content2, 9).GetValueOrDefault();
            string adjusterDescr = "";
            if (!string.IsNullOrEmpty(adjuestment)) {
              // Text
              adjusterDescr = adjuestment;
            } else if (adjusterPosition.HasValue) {
              // Number
              adjusterDescr = adjusterPosition.ToString();
            }
            kV.Add(new Tuple<string, double>(adjusterDescr, kv));
          }
          // ..., sortieren und in eic eintragen
          int j = 0;
          // Uses the same ordering and key layout as the text importer, so both importers produce
          // identical component layouts.
          foreach (var kv2 in kV.OrderBy(t => t.Item2.ToString("N5") + t.Item1)) {
            eic.SetValue(string.Format("k_V.adjustment.{0:N0}", j), new DataEntry(kv2.Item1, false));
            eic.SetValue(string.Format("k_V.value.{0:N0}", j), new DataEntry(kv2.Item2.ToString(), false));
            j++;
          }
          eic.SetValue("k_V.count", new DataEntry(j.ToString(), false));
          return true;

        } catch (XmlException ex) {
          System.Windows.Forms.MessageBox.Show("Error while parsing XML file:" + fileName + ", message:" + ex.Message +
                "+, Line:" + ex.LineNumber + "; Position:" + ex.LinePosition);
          return false;
        }
      }
      return false;
    }

    // Case insensitive content-Attribut holen
    private static string GetContentAttribute(XmlNode topNode, string path) {
      XmlNode xmlNode = topNode.SelectSingleNode("//*[local-name()='" + path + "']");
      if (xmlNode == null) {
        return null;
      }
      return xmlNode.Attributes["content"]?.Value;
    }

    // Mit der gegebenen Nummer den Teil des content-Attribut holen
    private static string GetContentPart(string content, int partNo, bool throwException = false) {
      if (string.IsNullOrEmpty(content)) {
        return "";
      }
      string[] parts = content.Split(new char[] { ';' });
      if (parts.Length > partNo - 1) {
        string part = parts[partNo - 1];
        return part.Trim();
      }
      if (throwException) {
        throw new Exception("GetAttributePart() failed on content:" + content + ", partNo:" + partNo);
      }

      return "";
    }

    /// <summary>
    /// A lazy iterator that yields one content string per matching element, or null when that
    /// element has no content attribute; GetContentPart treats such a null as "".
    /// </summary>
    private static IEnumerable<string> GetContentAttributes(XmlNode topNode, string path) {
      XmlNodeList allChildNodes = topNode.SelectNodes("//*[local-name()='" + path + "']");
      foreach (XmlNode childNode in allChildNodes) {
        yield return childNode.Attributes["content"]?.Value;
      }
    }

    /// <summary>
    /// Returns null for a missing or empty field, so callers can use HasValue or GetValueOrDefault.
    /// Otherwise the parsed value is multiplied by factor, which is 1 by default.
    /// </summary>
    private static double? GetContentPartDouble(string content, int partNo, double factor = 1) {
      string part = GetContentPart(content, partNo);
      if (!string.IsNullOrEmpty(part)) {
        double part1 = XmlHelper.ParseDouble(part) * factor;
        return part1;
      }
      return null;
    }

    /// <summary>
    /// Copies the field description into a new entry, creates its controls and, when a list is
    /// given, appends the entry to it. The entry is returned so that callers can attach dependants
    /// or extra handlers.
    /// </summary>
    protected static InstallationComponentFormEntry MakeEntry(EntryType entryType, bool isStandardValue, ERenderHints rhCtrl, ERenderHints rhChb,
          string bindingName, string dbName, string labelText, EDecimalFormat decimalformat, string controlText1, string controlText2,
          bool bindingFromEObject, ETableLayout layout, List<InstallationComponentFormEntry> icfeList, bool readOnly, bool hideStandardCheckbox) {
      InstallationComponentFormEntry entry = new InstallationComponentFormEntry();
      entry.entryType = entryType;
      entry.isStandardValue = isStandardValue;
      entry.labelText = labelText;
      entry.bindingName = bindingName;
      entry.dbName = dbName;
      entry.decimalformat = decimalformat;
      entry.controlText1 = controlText1;
      entry.controlText2 = controlText2;
      entry.bindingFromEObject = bindingFromEObject;
      MakeEntryControls(rhCtrl, rhChb, layout, readOnly, hideStandardCheckbox, entry);
      if (icfeList != null) {
        icfeList.Add(entry);
      }
      return entry;
    }

    /// <summary>
    /// Builds either a label row with an input control and an optional standard checkbox, or a grid
    /// row with column hints, row handlers and, when editable, four buttons.
    /// </summary>
    private static void MakeEntryControls(ERenderHints rhCtrl, ERenderHints rhChb, ETableLayout layout, bool readOnly, bool hideStandardCheckbox, InstallationComponentFormEntry icfe) {
      if (icfe.entryType != EntryType.TDataGrid) {
        layout.AddRow();
        icfe.eLabel = layout.AddLabel(null, icfe.labelText);
        // Example: bindingName "sv_P_H_n" as a standard value binds to "sv_P_H_n.value", while
        // "typename_db" binds as is. Without EObject binding the name is null and the control is
        // unbound.
        string bindingName = (icfe.bindingFromEObject ? icfe.isStandardValue ? $"{icfe.bindingName}.value" : icfe.bindingName : null);
        switch (icfe.entryType) {
          case EntryType.TString:
            icfe.eBaseCtrl = layout.AddTextBox(rhCtrl, bindingName);
            break;
          case EntryType.TDouble:
          case EntryType.TInt:
            icfe.eBaseCtrl = layout.AddDecimalBox(rhCtrl, bindingName, icfe.decimalformat);
            break;
          case EntryType.TBool:
            // An empty caption is replaced by a single space, so the checkbox always receives
            // non-empty text.
            icfe.eBaseCtrl = layout.AddCheckBox(rhCtrl, bindingName, string.IsNullOrEmpty(icfe.controlText1) ? " " : icfe.controlText1);
            break;
          case EntryType.TRadio:
            icfe.eBaseCtrl = layout.AddBooleanRadioButtonGroup(rhCtrl, bindingName, null, icfe.controlText1, icfe.controlText2, true, false, false);
            break;
          // This case cannot be reached, because the outer if already excludes grids.
          case EntryType.TDataGrid:
            break;
          default: throw new EBaseException("unknown EntryType:" + icfe.entryType);
        }
        // Every created control gets the read-only state; chbStandard_ModifiedHandler later
        // recomputes it from the checkbox.
        icfe.eBaseCtrl.ReadOnly = readOnly;
        if (icfe.isStandardValue) {
          string bindingNameChb = (icfe.bindingFromEObject ? icfe.bindingName + ".useStandard" : null);
          icfe.chbStandard = layout.AddCheckBox(rhChb, bindingNameChb, ELoc.Get("InstallationComponentForm.StandardCheckbox", "Standardwert"));
          icfe.chbStandard.tag = icfe;
          // A hidden checkbox gets no handler and is not made read-only. Its checked state is set
          // only through the parent entry's handler or by ReadOneControlFromDBObject.
          if (hideStandardCheckbox) {
            icfe.chbStandard.Visible = false;
          } else {
            icfe.chbStandard.ReadOnly = readOnly;
            icfe.chbStandard.ModifiedHandler += chbStandard_ModifiedHandler;
          }
        }
      } else {
        // DataGrid
        layout.AddRow(new ERowHints(SizeType.Absolute, readOnly ? 150 : 300));
        EDataGrid<EObject> dataGrid;
        icfe.eBaseCtrl = dataGrid = layout.AddDataGrid<EObject>(ERenderHints.RestOfRowHints, true, false, false);

        // One hint per column, matching the column index used by DataEntryContainer.values. A
        // TDataGrid column leaves its hint null.
        EGridColHints[] gridColHints = new EGridColHints[icfe.dataGridColumns.Count];
        for (int j = 0; j < icfe.dataGridColumns.Count; j++) {
          InstallationComponentFormEntry icfeColumn = icfe.dataGridColumns[j];
          switch (icfeColumn.entryType) {
            case EntryType.TString:
              gridColHints[j] = new EGridColHints(icfeColumn.labelText, 100, 100, !readOnly);
              break;
            case EntryType.TDouble:
            case EntryType.TInt:
              gridColHints[j] = new EGridColHintsDecimal(icfeColumn.labelText, 100, 100, !readOnly, false, icfeColumn.decimalformat);
              break;
            case EntryType.TBool:
              gridColHints[j] = new EGridColHintsCheckBox(icfeColumn.labelText, 100, 100, !readOnly);
              break;
            case EntryType.TRadio:
              gridColHints[j] = new EGridColHintsComboBox(icfeColumn.labelText, 100, 100, !readOnly, false, ESelectChoice.Empty);
              break;
            case EntryType.TDataGrid:
              break;
            default: throw new EBaseException("unknown EntryType:" + icfeColumn.entryType);
          }
        }
        dataGrid.SetGridColumnHints(gridColHints);
        dataGrid.DisplayRowHandler += dg_DisplayRowHandler;
        dataGrid.ModifiedRowHandler += dg_ModifiedRowHandler;
        dataGrid.SelectedRowChangedHandler += dg_SelectedRowChangedHandler;
        // The tag lets the static grid handlers find the column descriptors for the grid.
        dataGrid.tag = icfe;

        // Buttons fuer Datagrid
        if (!readOnly) {
          layout.AddRow();
          EFlowLayoutPanel panel3 = layout.AddFlowLayoutPanel();
          icfe.btnNew = panel3.AddButton("Neu", btnNew_Click);
          icfe.btnNew.Button.Tag = icfe;

          icfe.btnDelete = panel3.AddButton("Löschen", btnDelete_Click);
          icfe.btnDelete.Button.Tag = icfe;

          icfe.btnUp = panel3.AddButton("nach oben", btnUp_Click);
          icfe.btnUp.Button.Tag = icfe;

          icfe.btnDown = panel3.AddButton("nach unten", btnDown_Click);
          icfe.btnDown.Button.Tag = icfe;

          // Handing the delete button to the grid lets the grid manage that button itself.
          dataGrid.DeleteButton = icfe.btnDelete.Button;
        }
      }
    }

    /// <summary>
    /// Adds a row whose container has an empty DataEntry for every column index, so
    /// dg_DisplayRowHandler finds a value for each column.
    /// </summary>
    private static void btnNew_Click(object sender, EventArgs e) {
      InstallationComponentFormEntry icfe = (sender as Button).Tag as InstallationComponentFormEntry;
      EDataGrid<EObject> dataGrid = icfe.eBaseCtrl as EDataGrid<EObject>;

      DataEntryContainer container = new DataEntryContainer();
      for (int j = 0; j < icfe.dataGridColumns.Count; j++) {
        container.values[j] = new DataEntry("", false);
      }
      dataGrid.AddRow(container);
    }

    private static void btnDelete_Click(object sender, EventArgs e) {
      InstallationComponentFormEntry icfe = (sender as Button).Tag as InstallationComponentFormEntry;
      EDataGrid<EObject> dataGrid = icfe.eBaseCtrl as EDataGrid<EObject>;
      // Nothing is removed when no row is selected, which is signalled by a negative index.
      int row = dataGrid.SelectedRowIndex;
      if (row >= 0) {
        dataGrid.RemoveRow(row);
      }
    }

    private static void btnUp_Click(object sender, EventArgs e) {
    }

    private static void btnDown_Click(object sender, EventArgs e) {
    }

    /// <summary>
    /// Delete is enabled when a row is selected, Up when the row is not the first, and Down when it
    /// is not the last. Example: with 3 rows and index 2, Down is disabled because 2 &lt; 2 is
    /// false.
    /// </summary>
    private static void dg_SelectedRowChangedHandler(EDataGrid<EObject> dataGrid, EDataGridEventArgs<EObject> eargs) {
      InstallationComponentFormEntry icfe = dataGrid.tag as InstallationComponentFormEntry;
      if (icfe != null) {
        if (icfe.btnDelete != null) {
          icfe.btnDelete.Enabled = (dataGrid.SelectedValue != null);
        }
        if (icfe.btnUp != null) {
          icfe.btnUp.Enabled = dataGrid.SelectedRowIndex > 0;
        }
        if (icfe.btnDown != null) {
          icfe.btnDown.Enabled = dataGrid.SelectedRowIndex < dataGrid.RowCount - 1;
        }
      }
    }

    /// <summary>
    /// Copies the edited cell's text into the row container at the same column index, creating the
    /// DataEntry if that index is missing.
    /// </summary>
    private static void dg_ModifiedRowHandler(EDataGrid<EObject> dataGrid, EDataGridEventArgs<EObject> eargs) {
      InstallationComponentFormEntry icfe = dataGrid.tag as InstallationComponentFormEntry;
      DataEntryContainer container = eargs.eobj as DataEntryContainer;
      DataEntry de;
      if (container.values.ContainsKey(eargs.col)) {
        de = container.values[eargs.col];
      } else {
        de = container.values[eargs.col] = new DataEntry("", false);
      }
      de.valueString = dataGrid[eargs.row, eargs.col].ToString();
    }

    /// <summary>
    /// Fills each cell from the container's DataEntry with the typed accessor for that column's
    /// type. Every column index must exist in the container, which btnNew_Click and ReadDataGrid
    /// ensure, and a TDataGrid column throws.
    /// </summary>
    private static void dg_DisplayRowHandler(EDataGrid<EObject> dataGrid, EDataGridEventArgs<EObject> eargs) {
      InstallationComponentFormEntry icfe = dataGrid.tag as InstallationComponentFormEntry;

      int colIndex = 0;
      DataEntryContainer container = eargs.eobj as DataEntryContainer;
      foreach (InstallationComponentFormEntry icfeColumn in icfe.dataGridColumns) {
        DataEntry de = container.values[colIndex];
        switch (icfeColumn.entryType) {
          case EntryType.TString:
            dataGrid[eargs.row, colIndex] = de.ValueString;
            break;
          case EntryType.TDouble:
            dataGrid[eargs.row, colIndex] = de.ValueDouble;
            break;
          case EntryType.TInt:
            dataGrid[eargs.row, colIndex] = de.ValueInt;
            break;
          case EntryType.TBool:
            dataGrid[eargs.row, colIndex] = de.ValueBool;
            break;
          case EntryType.TRadio:
            dataGrid[eargs.row, colIndex] = de.ValueInt;
            break;
          default: throw new ArgumentOutOfRangeException();
        }
        colIndex++;
      }
    }

    /// <summary>
    /// Refreshes bound controls from the binding object. A standard-value field is refreshed only
    /// when readAlways is set or its checkbox is checked, so a value the user typed over a
    /// non-standard setting is kept. Standard checkboxes are always refreshed.
    /// </summary>
    public void ReadFromBindingObject(bool readAlways) {
      if (bindingFromEObject) {
        foreach (var icfe in icfeList) {
          if (icfe.eBaseCtrl != null) {
            if (readAlways || !icfe.isStandardValue || icfe.chbStandard != null && icfe.chbStandard.Checked) {
              icfe.eBaseCtrl.FromBindingObject();
              if (icfe.eBaseCtrl is ESelectCtrl) {
                (icfe.eBaseCtrl as ESelectCtrl).UnbufferChoices();
              }
            }
            if (icfe.isStandardValue && icfe.chbStandard != null) {
              icfe.chbStandard.FromBindingObject();
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs when a standard checkbox changes. A checked box makes the value control read-only, and
    /// a read-only checkbox keeps it read-only. The value is reloaded from the binding so the
    /// standard value shows, and the same state is pushed to every dependant. Throws if the
    /// checkbox was not created by MakeEntryControls and so has no entry tag.
    /// </summary>
    private static bool chbStandard_ModifiedHandler(EBaseCtrl ctrl) {
      InstallationComponentFormEntry icfe = (InstallationComponentFormEntry)ctrl.tag;
      if (icfe == null) {
        throw new EBaseException("chbStandard_ModifiedHandler: icfe is null");
      }
      icfe.eBaseCtrl.ReadOnly = icfe.chbStandard.Checked || ctrl.ReadOnly;

      if (icfe.bindingFromEObject) {
        icfe.eBaseCtrl.FromBindingObject();
      }
      foreach (InstallationComponentFormEntry icfeDependant in icfe.dependantControls) {
        // Dependants come from AddDependantControl on standard-value entries, so their chbStandard
        // is expected to exist even when it is hidden.
        icfeDependant.chbStandard.Checked = icfe.chbStandard.Checked;
        icfeDependant.eBaseCtrl.ReadOnly = icfe.eBaseCtrl.ReadOnly;
        icfeDependant.eBaseCtrl.FromBindingObject();
      }
      return true;
    }

    private static bool icfeWP04_chbStandard_ModifiedHandler(EBaseCtrl ctrl) {
      return true;
    }

    /// <summary>
    /// Loads every entry of the shared list from eic. The binding-modified callbacks are switched
    /// off on the top-level form during the loop and switched back on afterwards. The project is
    /// then marked modified once.
    /// </summary>
    public void ReadFromDBObject(EInstallationComponent eic) {
      EForm eForm = (eform is ESubForm) ? eform.GetParentForm() : eform;

      // Bei allen messages Aufruf von CallBindingObjectModifiedHandler unterdrücken
      eForm.suppressCallBindingObjectModified = true;
      foreach (InstallationComponentFormEntry icfe in icfeList) {
        ReadOneControlFromDBObject(eic, icfe);
      }
      eForm.suppressCallBindingObjectModified = false;
      ZENTEFENApplication.Instance.SetProjectModified(true, true);
    }

    /// <summary>
    /// Finds an entry by bindingName in the shared list, or in the parent's dependants when a
    /// parent is given, and throws if it is missing. A null or empty value sets the standard
    /// checkbox through de.useDefault. The control is written only for a non-standard field or an
    /// unchecked checkbox.
    /// </summary>
    public InstallationComponentFormEntry SetEntryValue(string formEntryName, InstallationComponentFormEntry parentIcfe, string value) {
      var list = parentIcfe == null ? icfeList : parentIcfe.dependantControls;
      var icfe = list.Find(ic => ic.bindingName == formEntryName);
      if (icfe == null) {
        throw new Exception("SetEntryValue: unable to find bindingName:" + formEntryName);
      }
      DataEntry de = new DataEntry(value, string.IsNullOrEmpty(value));
      if (icfe.isStandardValue && icfe.chbStandard != null) {
        icfe.chbStandard.Checked = de.useDefault;
      }
      if (!icfe.isStandardValue || icfe.chbStandard != null && !icfe.chbStandard.Checked) {
        if (icfe.eBaseCtrl != null) {
          SetEntryValueIntern(icfe, de);
        }
      }
      return icfe;
    }

    /// <summary>
    /// Converts the DataEntry with the accessor that matches the entry type. Radio groups take a
    /// boolean choice, and grids are skipped because ReadDataGrid handles them.
    /// </summary>
    private static void SetEntryValueIntern(InstallationComponentFormEntry icfe, DataEntry de) {
      switch (icfe.entryType) {
        case EntryType.TString:
          (icfe.eBaseCtrl as ETextBox)?.SetString(de.ValueString);
          break;
        case EntryType.TDouble:
          (icfe.eBaseCtrl as EDecimalBox)?.SetDouble(de.ValueDouble);
          break;
        case EntryType.TInt:
          (icfe.eBaseCtrl as EDecimalBox)?.SetInt(de.ValueInt);
          break;
        case EntryType.TBool:
          (icfe.eBaseCtrl as ECheckBox).Checked = de.ValueBool;
          break;
        case EntryType.TRadio:
          (icfe.eBaseCtrl as ERadioButtonGroup)?.SetSelectedChoice(de.ValueBool);
          break;
        case EntryType.TDataGrid:
          break;
        default: throw new EBaseException("unknown EntryType:" + icfe.entryType);
      }
    }

    /// <summary>
    /// Writes one stored value into its control. Entries with an empty dbName and grid entries are
    /// skipped, and "typename" is read from eic.name. A missing key or a null DataEntry shows a
    /// message box and leaves the control unchanged.
    /// </summary>
    private static void ReadOneControlFromDBObject(EInstallationComponent eic, InstallationComponentFormEntry icfe, InstallationComponentFormEntry icfeParent = null, bool isDependant = false) {
      string key = icfe.dbName;
      if (string.IsNullOrEmpty(key)) {
        return;
      }
      if (key == "typename") {
        (icfe.eBaseCtrl as ETextBox).SetString(eic.name);
        return;
      }
      if (icfe.entryType != EntryType.TDataGrid) {
        if (!eic.ContainsKey(key)) {
          System.Windows.Forms.MessageBox.Show("EInstallationComponent, id:" + eic.id + ",name:" + eic.name + ", no value for key <" + key + ">");
          return;
        }
        // DataEntry holen
        DataEntry de = eic.GetValue(key);
        if (de == null) {
          System.Windows.Forms.MessageBox.Show("EInstallationComponent, id:" + eic.id + ",name:" + eic.name + ", no DataEntry for key <" + key + ">, type is" +
                (eic.GetValue(key) == null ? "null" : eic.GetValue(key).GetType().ToString()));
          return;
        }
        // Eingabesteuerung
        if (icfe.isStandardValue && icfe.chbStandard != null) {
          // A dependant copies the parent's checkbox state and also overwrites the stored
          // useDefault in eic, so a later write of eic keeps the two entries consistent.
          icfe.chbStandard.Checked = isDependant ? icfeParent.chbStandard.Checked : de.useDefault;
          if (isDependant) {
            de.useDefault = icfeParent.chbStandard.Checked;
          }
        }

        // Dependants are loaded only when the parent's own value was written, and the recursion
        // goes one level deep. Because MakeEntry also puts dependants in the shared list,
        // ReadFromDBObject visits them a second time on their own.
        if (!icfe.isStandardValue || isDependant || icfe.chbStandard != null && !icfe.chbStandard.Checked) {
          if (icfe.eBaseCtrl != null) {
            SetEntryValueIntern(icfe, de);
            if (!isDependant) {
              foreach (InstallationComponentFormEntry icfeDependant in icfe.dependantControls) {
                ReadOneControlFromDBObject(eic, icfeDependant, icfe, true);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the grid rows from eic. The row count comes from "&lt;dbName&gt;.count", or 0 when
    /// that key is absent. Example: with dbName k_V and count 2, the keys read are
    /// k_V.adjustment.0, k_V.value.0, k_V.adjustment.1 and k_V.value.1. A missing cell becomes ""
    /// for string columns and "0" for all other types.
    /// </summary>
    internal static void ReadDataGrid(EInstallationComponent eic, InstallationComponentFormEntry icfe) {
      // Daten aus eic in EList schreiben...
      EList<EObject> list = new EList<EObject>();
      EDataGrid<EObject> dataGrid = icfe.eBaseCtrl as EDataGrid<EObject>;
      int count;
      string key = string.Format("{0}.count", icfe.dbName);
      if (eic.ContainsKey(key)) {
        count = eic.GetValue(key).ValueInt;
      } else {
        count = 0;
      }
      for (int i = 0; i < count; i++) {
        DataEntryContainer container = new DataEntryContainer();
        int colIndex = 0;
        foreach (InstallationComponentFormEntry icfeColumn in icfe.dataGridColumns) {
          key = string.Format("{0}.{1}.{2}", icfe.dbName, icfeColumn.dbName, i);
          container.values[colIndex] = new DataEntry(eic.ContainsKey(key) ? eic.GetValue(key).ValueString :
                (icfeColumn.entryType == EntryType.TString ? "" : "0"), false);
          colIndex++;
        }
        list.Add(container);
      }
      // ...und in dataGrid einstellen
      dataGrid.SetEList(list);
    }

    /// <summary>
    /// Replaces this grid's data in eic. Every key starting with "&lt;dbName&gt;." is removed
    /// first, then the count and one key per row and column are written. A missing column index in
    /// a row is stored as an empty DataEntry.
    /// </summary>
    internal static void WriteDataGrid(EInstallationComponent eic, InstallationComponentFormEntry icfe) {
      EDataGrid<EObject> dataGrid = icfe.eBaseCtrl as EDataGrid<EObject>;
      EList<DataEntryContainer> list = new EList<DataEntryContainer>();
      // vorhandene Values zum icfe aus eic loeschen...
      List<string> keys = eic.GetKeys().Where(k => k.StartsWith($"{icfe.dbName}.")).ToList();
      foreach (string key in keys) {
        eic.Remove(key);
      }
      string fieldId = string.Format("{0}.count", icfe.dbName);
      // The stored count is the grid's RowCount, and the rows below are numbered from 0 in list
      // order to match it.
      eic.SetValue(fieldId, new DataEntry(dataGrid.RowCount.ToString(), false));

      // ...und Daten aus dataGrid in eic schreiben
      int i = 0;
      foreach (DataEntryContainer container in dataGrid.GetEList().OfType<DataEntryContainer>()) {
        list.Add(container);
        for (int j = 0; j < icfe.dataGridColumns.Count; j++) {
          InstallationComponentFormEntry icfeColumn = icfe.dataGridColumns[j];
          fieldId = string.Format("{0}.{1}.{2}", icfe.dbName, icfeColumn.dbName, i);
          eic.SetValue(fieldId, container.values.ContainsKey(j) ? container.values[j] : new DataEntry("", false));
        }
        i++;
      }
    }
  }
}
