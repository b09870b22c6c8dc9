/*
 * Switches the database window between entity kinds (materials, constructions, climates, windows,
 * energy sources, installation components, glazings) and fills the filter combos, undo/redo
 * buttons, search timer and detail editing that go with each kind. ChangeCurrentEntity drives a
 * switch: it clears the cache and the undo history, picks the database file, sets the localized
 * texts, then calls AdjustFormHeader, which reads currentEntity and fills cmbGewerk/cmbBauteil
 * through ReadCrafts, ReadComponents, ReadEnergySourceTypes or FillInstCompTypes. Selection
 * handlers are detached while a combo is refilled, so binding changes don't reload the grid. The
 * initial* fields preselect a combo entry, and most of them are reset after use. OpenDetails
 * pushes a command onto commandStack, and ModifyEDBObjectAux serves as both its do and its undo by
 * swapping stored and database state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

// Meine Bibliotheken
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Output;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Unterfenster zur Verwaltung der Bauteile, Konstruktionen und Klimadaten
    /// </summary>
    public partial class DBModule : Form
    {
        # region Fensterbehandlung
        /// <summary>
        /// Beim Wechsel der aktuellen Entität wird das entsprechende Grid Füllen und die Fenster/ Komponenten ausgewählt
        /// </summary>
        private void ChangeCurrentEntity(Entities entity)
        {
            // Precondition: None is rejected here, so the None cases in the switches below are
            // never reached from this method.
            if (entity == Entities.None)
            {
                throw new ArgumentException("entity cannot be changed to Entities.None");
            }

            // The cache for the target entity is emptied before anything loads entity data, so the
            // grid and the detail pages read fresh rows.
            DBTools.EmptyCache(entity);
            // The compound-material and WUFI import buttons show only on Materials, and only when
            // their Allow flag is set; every other entity hides both.
            btnNewCompoundMaterial.Visible = (entity == Entities.Materials) && AllowCompoundMaterials;
            btnImportWufiMaterial.Visible = (entity == Entities.Materials) && AllowImportWufiMaterials;
            btnNewEntry.Enabled = (entity == Entities.Materials) && AllowImportWufiMaterials;
            // The entity descriptor is fetched now; its entitiesName dictionary gives the window
            // title further down when not in pick mode.
            Entity entityEnum = DBSettings.GetEntity(entity);
            // Undo and redo history refers to the data of one entity, so both stacks, both buttons
            // and their dropdown lists are reset on a switch; the check skips this when both
            // stacks are already empty.
            if ((commandStack.Count + redoCommandStack.Count > 0))
            {
                commandStack.Clear();
                redoCommandStack.Clear();
                btnUndo.Enabled = btnRedo.Enabled = false;
                btnUndo.DropDownItems.Clear();
                btnRedo.DropDownItems.Clear();
            }

            // currentEntity must be set before GetDBFilename and AdjustFormHeader run, since both
            // read it rather than the parameter.
            currentEntity = entity;

            // DatenbankDatename für vorgegeben EntityType setzen
            LocateDatabase(entity != Entities.InstallationComponents || DBSettings.AdminMode,
                           entity == Entities.InstallationComponents || DBSettings.AdminMode, ref DBFilename,
                           ref DBFilenameEPass);
            // The LocateDatabase call above gets two flags: the first is false only for
            // InstallationComponents outside admin mode, the second is true for
            // InstallationComponents or in admin mode (both true in admin mode). The file name for
            // currentEntity is then stored in DBSettings.strDatabase, which SetTitle and
            // ReadCrafts use.
            DBSettings.strDatabase = GetDBFilename(currentEntity);

            // DataGrid anpassen
            switch (entity)
            {
                // Each case sets three localized strings: newEntryName becomes the new-entry
                // button text, deleteEntry the delete button text, and entryName feeds undo
                // command names such as "Baustoff ändern".
                case Entities.Materials:
                    {
                        newEntryName = ELoc.Get("newEntryName.Materials", "Neuer Baustoff");
                        entryName = ELoc.Get("entryName.Materials", "Baustoff");
                        deleteEntry = ELoc.Get("deleteEntry.Materials", "Baustoff löschen");
                        break;
                    }

                case Entities.Constructions:
                    {
                        newEntryName = ELoc.Get("newEntryName.Constructions", "Neue Konstruktion");
                        entryName = ELoc.Get("entryName.Constructions", "Konstruktion");
                        deleteEntry = ELoc.Get("deleteEntry.Constructions", "Konstruktion löschen");
                        break;
                    }
                // Climates, Windows and EnergySources use resource keys with a "Helena_" part,
                // unlike the other entities; resource files must use these exact keys.
                case Entities.Climates:
                    {
                        newEntryName = ELoc.Get("newEntryName.Helena_Climates", "Neues Klima");
                        entryName = ELoc.Get("entryName.Helena_Climates", "Klima");
                        deleteEntry = ELoc.Get("deleteEntry.Helena_Climates", "Klima löschen");
                        break;
                    }
                case Entities.Windows:
                    {
                        newEntryName = ELoc.Get("newEntryName.Helena_Windows", "Neues Fenster");
                        entryName = ELoc.Get("entryName.Helena_Windows", "Fenster");
                        deleteEntry = ELoc.Get("deleteEntry.Helena_Windows", "Fenster löschen");
                        break;
                    }
                case Entities.EnergySources:
                    {
                        newEntryName = ELoc.Get("newEntryName.Helena_EnergySources", "Neuer Energieträger");
                        entryName = ELoc.Get("entryName.Helena_EnergySources", "Energieträger");
                        deleteEntry = ELoc.Get("deleteEntry.Helena_EnergySources", "Energieträger löschen");
                        break;
                    }
                case Entities.InstallationComponents:
                    {
                        newEntryName = ELoc.Get("newEntryName.InstallationComponents", "Neue Komponente");
                        entryName = ELoc.Get("entryName.InstallationComponents", "Anlagenkomponente");
                        deleteEntry = ELoc.Get("deleteEntry.InstallationComponents", "Komponente löschen");
                        break;
                    }
                case Entities.Glazings:
                    {
                        newEntryName = ELoc.Get("newEntryName.Glazings", "Neue Verglasung");
                        entryName = ELoc.Get("entryName.Glazings", "Verglasung");
                        deleteEntry = ELoc.Get("deleteEntry.Glazings", "Verglasung löschen");
                        break;
                    }
                // None cannot arrive here because of the guard at the top; default throws for any
                // value outside the listed members.
                case Entities.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("entity", entity, null);
            }

            // Titel
            btnNewEntry.Text = newEntryName;
            btnDeleteEntry.Text = deleteEntry;
            entityChanged = true;

            // AdjustFormHeader reads currentEntity and refills the filter combos, so it must
            // follow the assignment above.
            AdjustFormHeader();
            // PrepareInfoPanel replaces all seven detail page objects with new instances, so the
            // Clear calls below act on fresh pages.
            PrepareInfoPanel();
            // The construction-mode combo is changed only when partial constructions are allowed;
            // otherwise its visibility is left as it was.
            if (AllowPartialConstructions)
            {
                cmbConstructionMode.Visible = entity == Entities.Constructions;
            }
            // Alle Details ausblenden
            materialsPage.Clear();
            constructionsPage.Clear();
            energySourcesPage.Clear();
            windowsPage.Clear();
            climatesPage.Clear();
            instComponentsPage.Clear();
            glazingsPage.Clear();

            // Menu anpassen
            foreach (ToolStripMenuItem m in item1.DropDownItems)
            {
                // An item is checked only when its Tag is an Entities value equal to the new
                // entity; items with any other tag, or none, are unchecked.
                m.Checked = (m.Tag is Entities) && ((Entities) m.Tag == entity);
            }

            // Outside pick mode the title is the entity name in DBSettings.langId, falling back to
            // the "en" entry when that language is missing.
            if (!_pickMode)
            {
                string entityName;
                if (!entityEnum.entitiesName.TryGetValue(DBSettings.langId, out entityName))
                {
                    entityName = entityEnum.entitiesName["en"];
                }

                SetTitle(entityName);
            }
            else
            {
                // In pick mode the title is a "select ..." prompt for the entity instead of its
                // plain name.
                switch (entity)
                {
                    case Entities.Materials:
                        SetTitle(ELoc.Get("FormMat.Text", "Baustoff auswählen"));
                        break;
                    case Entities.Constructions:
                        SetTitle(ELoc.Get("FormConstr.Text", "Konstruktion auswählen"));
                        break;
                    case Entities.Climates:
                        SetTitle(ELoc.Get("FormClimates.Text", "Klima auswählen"));
                        break;
                    case Entities.Windows:
                        SetTitle(ELoc.Get("FormEWindows.Text", "Fenster auswählen"));
                        break;
                    case Entities.EnergySources:
                        SetTitle(ELoc.Get("FormESources.Text", "Energieträger auswählen"));
                        break;
                    case Entities.InstallationComponents:
                        SetTitle(ELoc.Get("FormInstComponents.Text", "Anlagenkomponente auswählen"));
                        break;
                    case Entities.Glazings:
                        SetTitle(ELoc.Get("FormGlazings.Text", "Verglasung auswählen"));
                        break;
                    case Entities.None:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("entity", entity, null);
                }
            }

            // The plural label for the hint text; Climates (and None) use fixed German text
            // without a resource lookup.
            string entityInitialString;
            switch (entity)
            {
                case Entities.None:
                    entityInitialString = "Einträge";
                    break;
                case Entities.Materials:
                    entityInitialString = ELoc.Get("DBModule.FormDBModule.menuMaterials", "Baustoffe");
                    break;
                case Entities.Constructions:
                    entityInitialString = ELoc.Get("DBModule.FormDBModule.menuConstructions", "Konstruktionen");
                    break;
                case Entities.Climates:
                    entityInitialString = "Klimadaten";
                    break;
                case Entities.Windows:
                    entityInitialString = ELoc.Get("DBModule.FormDBModule.menuWindows", "Fenster");
                    break;
                case Entities.EnergySources:
                    entityInitialString = ELoc.Get("DBModule.FormDBModule.menuEnergySources", "Energieträger");
                    break;
                case Entities.InstallationComponents:
                    entityInitialString = ELoc.Get("DBModule.FormDBModule.menuInstComponents", "Anlagenkomponenten");
                    break;
                case Entities.Glazings:
                    entityInitialString = ELoc.Get("DBModule.FormDBModule.menuGlazings", "Verglasungen");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("entity");
            }

            // Example: for Materials with no translation the hint reads "Baustoffe werden bei
            // Auswahl eines Katalogs" on one line and "oder bei der Volltextsuche angezeigt" on
            // the next.
            lblHint.Text = string.Format("{0} werden bei Auswahl eines Katalogs\noder bei der Volltextsuche angezeigt",
                                         entityInitialString);

            // Beim wechsel "vergessen" wir das letzte ausgewählte Data Object
            lastSelectedDataId = -1;
            // Treeview bauen
            FillTree(tvwCatalogs);

            // The window state is restored last, after the header, the detail pages and the
            // catalog tree are rebuilt for the new entity.
            RestoreWindowState();
        }
        #endregion // Fensterbehandlung
        #region Steuerelemente

        /// <summary>
        /// Setzt den Titel
        /// </summary>
        public void SetTitle(string title)
        {
            // Titel des Unterfensters anpassen
            Text = externalTitle ?? (DBSettings.AdminMode ? "AdminTool (v" + DBSettings.AdminToolVersion + ") - " + title : title);
            // externalTitle, when set, replaces the whole base text in every mode; otherwise admin
            // mode prefixes "AdminTool (v<version>) - ". In admin mode the database path is
            // appended either way, e.g. "AdminTool (v<version>) - Baustoffe - <path>".
            if (DBSettings.AdminMode)
            {
                Text += " - " + DBSettings.strDatabase;
                var dbVersionInfo = DatabaseTools.GetDBVersion(DBSettings.strDatabase);
            }
        }

        /// <summary>
        /// Creates all seven detail pages in ShowInDBModule mode; it runs on every entity switch,
        /// so earlier page objects are dropped.
        /// </summary>
        private void PrepareInfoPanel()
        {
            materialsPage = new DBTools.MaterialsPage(DetailsPageShowMode.ShowInDBModule);
            constructionsPage = new DBTools.ConstructionsPage(DetailsPageShowMode.ShowInDBModule);
            energySourcesPage = new DBTools.EnergySourcesPage(DetailsPageShowMode.ShowInDBModule);
            windowsPage = new DBTools.WindowsPage(DetailsPageShowMode.ShowInDBModule);
            climatesPage = new DBTools.ClimatesPage(DetailsPageShowMode.ShowInDBModule);
            instComponentsPage = new DBTools.InstComponentsPage(DetailsPageShowMode.ShowInDBModule);
            glazingsPage = new DBTools.GlazingsPage(DetailsPageShowMode.ShowInDBModule);
        }

        /// <summary>
        /// passt die Überschrift des Hauptfensters an
        /// </summary>
        private void AdjustFormHeader()
        {
            ReadCatalogPositions();

            // Constructions show crafts in cmbGewerk and components in cmbBauteil; the splitter
            // sits at the table layout's bottom plus its bottom margin, so both rows show.
            if (currentEntity == Entities.Constructions)
            {
                cmbGewerk.Visible = true;
                // cmbBauteil is hidden here, but ReadComponents below sets it visible again once
                // it is bound.
                cmbBauteil.Visible = false;
                splitContainer1.Panel1Collapsed = false;
                splitContainer1.SplitterDistance = tableLayoutPanelCraftsComponents.Bottom +
                                                   tableLayoutPanelCraftsComponents.Margin.Bottom;

                label4.Text = ELoc.Get("DBModule.LabelCraftType", "Gewerk:");
                label5.Text = ELoc.Get("DBModule.LabelComponentType", "Bauteil:");

                tableLayoutPanelCraftsComponents.PerformLayout();
                // For constructions the label width only grows to the label-to-combo offset; the
                // other branches set it to exactly that offset.
                toolStripLabel1.Width = Math.Max(cmbGewerk.Left - label4.Left, toolStripLabel1.Width);


                // Both handlers are detached while the combos are rebound, so setting DataSource
                // and SelectedValue doesn't trigger FillDataGridView once per change; they are
                // reattached right after.
                cmbGewerk.SelectedIndexChanged -= cmbGewerk_SelectedIndexChanged;
                cmbBauteil.SelectedIndexChanged -= cmbBauteil_SelectedIndexChanged;

                ReadCrafts();
                ReadComponents();

                cmbGewerk.SelectedIndexChanged += cmbGewerk_SelectedIndexChanged;
                cmbBauteil.SelectedIndexChanged += cmbBauteil_SelectedIndexChanged;
            }
            else if (currentEntity == Entities.EnergySources)
            {
                // Energy sources use only cmbGewerk, for the energy type; label5 is blanked and
                // the splitter stops just below that combo (combo bottom plus margin plus layout
                // top).
                cmbGewerk.Visible = true;
                splitContainer1.Panel1Collapsed = false;
                splitContainer1.SplitterDistance = cmbGewerk.Bottom + tableLayoutPanelCraftsComponents.Margin.Bottom +
                                                   tableLayoutPanelCraftsComponents.Top;

                label4.Text = ELoc.Get("DBModule.LabelEnergyType", "Art des Energieträgers:");
                label5.Text = string.Empty;

                tableLayoutPanelCraftsComponents.PerformLayout();
                toolStripLabel1.Width = cmbGewerk.Left - label4.Left;

                cmbGewerk.SelectedIndexChanged -= cmbGewerk_SelectedIndexChanged;
                ReadEnergySourceTypes();
                cmbGewerk.SelectedIndexChanged += cmbGewerk_SelectedIndexChanged;
            }
            else if (currentEntity == Entities.InstallationComponents)
            {
                // Installation components list the four component categories in cmbGewerk and the
                // matching subtypes in cmbBauteil.
                cmbGewerk.Visible = true;
                cmbBauteil.Visible = true;
                splitContainer1.Panel1Collapsed = false;
                splitContainer1.SplitterDistance = tableLayoutPanelCraftsComponents.Bottom +
                                                   tableLayoutPanelCraftsComponents.Margin.Bottom;

                label4.Text = ELoc.Get("DBModule.Component", "Komponente:");
                label5.Text = ELoc.Get("DBModule.ComponentType", "Typ:");

                tableLayoutPanelCraftsComponents.PerformLayout();
                toolStripLabel1.Width = cmbGewerk.Left - label4.Left;

                cmbGewerk.SelectedIndexChanged -= cmbGewerk_SelectedIndexChanged;
                // FillInstCompTypes may call cmbGewerk_SelectedIndexChanged directly for a
                // preselected type, which is why the handler can be detached here.
                FillInstCompTypes();
                cmbGewerk.SelectedIndexChanged += cmbGewerk_SelectedIndexChanged;
            }
            else
            {
                // Every other entity detaches both handlers without reattaching them, collapses
                // the filter panel and unbinds both combos. A later switch reattaches them through
                // the same -=/+= pairs; removing a handler that isn't attached does nothing, so no
                // duplicate subscription builds up.
                cmbGewerk.SelectedIndexChanged -= cmbGewerk_SelectedIndexChanged;
                cmbBauteil.SelectedIndexChanged -= cmbBauteil_SelectedIndexChanged;
                splitContainer1.Panel1Collapsed = true;
                cmbGewerk.Visible = cmbBauteil.Visible = false;
                cmbGewerk.DataSource = null;
                cmbBauteil.DataSource = null;
            }

            // Forces an immediate repaint after the layout and visibility changes.
            Refresh();
        }

        /// <summary>
        /// Builds the four installation categories in fixed order as ESelectChoice items,
        /// HeatGenerator first, so index 0 selects heat generators.
        /// </summary>
        private void FillInstCompTypes()
        {
            var typesList = new List<ESelectChoice>();
            typesList.Add(new ESelectChoice(InstComponentType.HeatGenerator,
                                            ELoc.Get("DBModule.InstComponentType.HeatGenerator", "Wärmeerzeuger")));
            typesList.Add(new ESelectChoice(InstComponentType.Storage,
                                            ELoc.Get("DBModule.InstComponentType.Storage", "Speicher")));
            typesList.Add(new ESelectChoice(InstComponentType.Airing,
                                            ELoc.Get("DBModule.InstComponentType.Airing", "Lüftungsanlage")));
            typesList.Add(new ESelectChoice(InstComponentType.HeatingSystem,
                                            ELoc.Get("DBModule.InstComponentType.HeatingSystem", "Heizungssystem")));

            // The source is unbound and DisplayMember/ValueMember are cleared before rebinding, so
            // member names from the crafts binding ("name", "craftsId") don't apply to
            // ESelectChoice items; with empty members the combo shows each item's ToString and
            // SelectedValue is the item itself.
            cmbGewerk.DataSource = null;
            cmbGewerk.DisplayMember = "";
            cmbGewerk.ValueMember = "";
            cmbGewerk.DataSource = typesList;

            // A preset initialInstTypeId selects the matching category. The handler is called by
            // hand because it is detached while this runs. The field isn't reset here, so the
            // preset applies again on each refill.
            if (initialInstTypeId != InstComponentType.None)
            {
                ESelectChoice matchingChoice = null;
                foreach (var c in typesList)
                {
                    if (c.id.Equals(initialInstTypeId))
                    {
                        matchingChoice = c;
                        break;
                    }
                }
                if (matchingChoice != null)
                {
                    cmbGewerk.SelectedItem = matchingChoice;
                    // The handler ignores sender and arguments, so passing null is enough to
                    // rebind cmbBauteil for the chosen category.
                    cmbGewerk_SelectedIndexChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Liste der ESelectChoices zu Wärmeerzeugung
        /// </summary>
        public static List<ESelectChoice> ChoicesHeatGenerators
        {
            // Built lazily on first access and cached in a static field, so the localized names
            // are the ones current at that first call. The list has eight entries; cmbBauteil
            // falls back to index 0, the first entry, when no preset matches.
            get
            {
                if (choicesHeatGenerators == null)
                {
                    choicesHeatGenerators = new List<ESelectChoice>();
                    choicesHeatGenerators.Add(new ESelectChoice(EInstallationComponentTypes.Boiler_4701_H_DHW,
                                                                ELoc.Get(
                                                                         "EInstallationComponentTypes.Boiler_4701_H_DHW",
                                                                         "Niedertemperatur-Kessel")));
                    choicesHeatGenerators.Add(new ESelectChoice(EInstallationComponentTypes.CondensingBoiler_4701_H_DHW,
                                                                ELoc.Get(
                                                                         "EInstallationComponentTypes.CondensingBoiler_4701_H_DHW",
                                                                         "Brennwert-Kessel")));
                    choicesHeatGenerators.Add(new ESelectChoice(
                                                  EInstallationComponentTypes.Heatpump_4701_AirWater,
                                                  ELoc.Get("EInstallationComponentTypes.Heatpump_4701_AirWater",
                                                           "Wärmepumpe Luft/Wasser")));
                    choicesHeatGenerators.Add(new ESelectChoice(
                                                  EInstallationComponentTypes.Heatpump_4701_WaterWater,
                                                  ELoc.Get("EInstallationComponentTypes.Heatpump_4701_WaterWater",
                                                           "Wärmepumpe Wasser/Wasser")));
                    choicesHeatGenerators.Add(new ESelectChoice(
                                                  EInstallationComponentTypes.Heatpump_4701_SoilWater,
                                                  ELoc.Get("EInstallationComponentTypes.Heatpump_4701_SoilWater",
                                                           "Wärmepumpe Sole/Wasser")));
                    choicesHeatGenerators.Add(new ESelectChoice(
                                                  EInstallationComponentTypes.Heatpump_4701_ExhaustAirWater,
                                                  ELoc.Get("EInstallationComponentTypes.Heatpump_4701_ExhaustAirWater",
                                                           "Wärmepumpe Abluft/Wasser")));
                    choicesHeatGenerators.Add(new ESelectChoice(EInstallationComponentTypes.Biomass_4701,
                                                                ELoc.Get("EInstallationComponentTypes.Biomass_4701",
                                                                         "Biomasse-Wärmeerzeuger")));
                    choicesHeatGenerators.Add(new ESelectChoice(EInstallationComponentTypes.Solar_4701_DHW,
                                                                ELoc.Get("EInstallationComponentTypes.Solar_4701_DHW",
                                                                         "Trinkwarmwasser-Solaranlage")));
                }
                return choicesHeatGenerators;
            }
        }

        /// <summary>
        /// Liste der ESelectChoices zu Speichern
        /// </summary>
        public static List<ESelectChoice> ChoicesStorages
        {
            // Same lazy static caching as the heat generators: four storage subtypes, built once
            // on first access.
            get
            {
                if (choicesStorages == null)
                {
                    choicesStorages = new List<ESelectChoice>();
                    choicesStorages.Add(new ESelectChoice(EInstallationComponentTypes.Storage_4701_Indirect,
                                                          ELoc.Get("EInstallationComponentTypes.Storage_4701_Indirect",
                                                                   "Indirekt beheizter Speicher")));
                    choicesStorages.Add(new ESelectChoice(EInstallationComponentTypes.Storage_4701_Bivalent,
                                                          ELoc.Get("EInstallationComponentTypes.Storage_4701_Bivalent",
                                                                   "Bivalenter Trinkwasserspeicher")));
                    choicesStorages.Add(new ESelectChoice(EInstallationComponentTypes.Storage_4701_Heating,
                                                          ELoc.Get("EInstallationComponentTypes.Storage_4701_Heating",
                                                                   "Heizkreis-Pufferspeicher")));
                    choicesStorages.Add(new ESelectChoice(EInstallationComponentTypes.Storage_4701,
                                                          ELoc.Get("EInstallationComponentTypes.Storage_4701",
                                                                   "Sonstige Speicher")));
                }
                return choicesStorages;
            }
        }

        /// <summary>
        /// Liste der ESelectChoices zu Lüftungsanlagen
        /// </summary>
        public static List<ESelectChoice> ChoicesAirings
        {
            // Same lazy static caching: four ventilation subtypes, built once on first access.
            get
            {
                if (choicesAirings == null)
                {
                    choicesAirings = new List<ESelectChoice>();
                    choicesAirings.Add(new ESelectChoice(
                                           EInstallationComponentTypes.Airing_4701_AbluftZuluftMitWRG,
                                           ELoc.Get(
                                                    "EInstallationComponentTypes.Airing_4701_AbluftZuluftMitWRG",
                                                    "Abluft/Zuluftanlage mit Wärmerückgewinnung")));
                    choicesAirings.Add(new ESelectChoice(
                                           EInstallationComponentTypes.Airing_4701_AbluftZuluftOhneWRG,
                                           ELoc.Get(
                                                    "EInstallationComponentTypes.Airing_4701_AbluftZuluftOhneWRG",
                                                    "Abluft/Zuluftanlage ohne Wärmerückgewinnung")));
                    choicesAirings.Add(new ESelectChoice(
                                           EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT,
                                           ELoc.Get(
                                                    "EInstallationComponentTypes.Airing_4701_AbluftZuluftWPmitWUT",
                                                    "Abluft/Zuluft-Wärmepumpeanlage mit Wärmeübertrager")));
                    choicesAirings.Add(new ESelectChoice(
                                           EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT,
                                           ELoc.Get(
                                                    "EInstallationComponentTypes.Airing_4701_AbluftZuluftWPohneWUT",
                                                    "Abluft/Zuluft-Wärmepumpeanlage ohne Wärmeübertrager")));
                }
                return choicesAirings;
            }
        }

        /// <summary>
        /// Liste der ESelectChoices zu Heizungssystemen
        /// </summary>
        public static List<ESelectChoice> ChoicesHeatingSystem
        {
            // Same lazy static caching, with a single entry.
            get
            {
                if (choicesHeatingSystem == null)
                {
                    choicesHeatingSystem = new List<ESelectChoice>();
                    choicesHeatingSystem.Add(new ESelectChoice(EInstallationComponentTypes.ThermostaticValve,
                                                               ELoc.Get(
                                                                        "EInstallationComponentTypes.ThermostaticValve",
                                                                        "Thermostatventil")));
                }
                return choicesHeatingSystem;
            }
        }

        /// <summary>
        /// Liste der Wärmeerzeugung, Speicher, Lüftung und Heizungssysteme-Choices
        /// </summary>
        public static ESelectChoice[] InstComponentTypeChoices
        {
            // Concatenates the four lists in the order airings, heat generators, storages, heating
            // systems, which differs from the category combo's order. With the current lists the
            // array holds 4 + 8 + 4 + 1 = 17 entries. It holds the same ESelectChoice objects, and
            // it is cached after the first call.
            get
            {
                if (instComponentTypeChoices == null)
                {
                    instComponentTypeChoices =
                        new ESelectChoice[ChoicesAirings.Count + ChoicesHeatGenerators.Count + ChoicesStorages.Count +
                                          ChoicesHeatingSystem.Count];
                    // Running write index shared by the four loops; each list continues where the
                    // previous one ended, so the first heat generator lands at index 4.
                    int ii = 0;
                    foreach (var choice in ChoicesAirings)
                    {
                        instComponentTypeChoices[ii++] = choice;
                    }
                    foreach (var choice in ChoicesHeatGenerators)
                    {
                        instComponentTypeChoices[ii++] = choice;
                    }
                    foreach (var choice in ChoicesStorages)
                    {
                        instComponentTypeChoices[ii++] = choice;
                    }
                    foreach (var choice in ChoicesHeatingSystem)
                    {
                        instComponentTypeChoices[ii++] = choice;
                    }
                }
                return instComponentTypeChoices;
            }
        }

        /// <summary>
        /// Builds the energy-type filter with an "Alle" entry of id 0 first, then the catalog types
        /// in their given order.
        /// </summary>
        private void ReadEnergySourceTypes()
        {
            var energyTypeCatalogs = DBTools.EnergySourcesPage.GetEnergySourceTypesChoices(DBSettings.langId);

            var choices = new List<ESelectChoice>();
            choices.Add(new ESelectChoice(0, ELoc.Get("DBModule.cmbEnergySources.All", "Alle")));

            // Fehlenden Typen hinzufügen
            foreach (var choice in energyTypeCatalogs)
            {
                // Id 11 is skipped; e.g. catalog ids 1 to 12 give Alle, 1 to 10, 12.
                if ((int) choice.id == 11) continue; // Ausgeschlossene Typen
                choices.Add(choice);
            }

            cmbGewerk.DisplayMember = "";
            cmbGewerk.ValueMember = "";
            cmbGewerk.DataSource = choices;

            // A preset initialEnergyTypeId at or above 0 is looked up by id in energyTypeCatalogs
            // and selected, then reset to -1 so it applies only once.
            if (initialEnergyTypeId >= 0)
            {
                choices.CopyTo(energyTypeCatalogs);
                cmbGewerk.SelectedItem = ESelectChoice.GetFromId(energyTypeCatalogs, initialEnergyTypeId);
                initialEnergyTypeId = -1;
            }
        }

        /// <summary>
        /// Loads the crafts filter from the database in DBSettings.strDatabase, in
        /// DBSettings.langId, sorted by localized name.
        /// </summary>
        private void ReadCrafts()
        {
            // The query keeps only crafts whose Helena column is true and joins their names for
            // the current language. A null language id becomes an empty string, and single quotes
            // are doubled so the id stays one SQL literal.
            DataTable dataTable =
                DatabaseTools.GetDataTable(DBSettings.strDatabase,
                                           "SELECT C.CraftsId, CL.Name FROM Crafts C, Crafts_Lang CL WHERE C.Helena " +
                                           "AND CL.LangId = '" + (DBSettings.langId ?? string.Empty).Replace("'", "''") + "' " +
                                           "AND C.CraftsId = CL.CraftsId ORDER BY CL.Name");

            // When no table comes back, the method returns before the combo is unbound, so the
            // previous list stays.
            if (null == dataTable)
                return;

            // Unbinding before Clear keeps the combo from showing the list while it is emptied and
            // refilled; the same list object is reused.
            cmbGewerk.DataSource = null;
            if (listCrafts == null)
            {
                listCrafts = new List<Craft>();
            }
            else
            {
                listCrafts.Clear();
            }

            // "Alle" with id 0 always comes first, ahead of the database rows.
            listCrafts.Add(new Craft(0, ELoc.Get("DBModule.Crafts.All", "Alle")));

            for (int i = 0; i < dataTable.Rows.Count; ++i)
            {
                object id = dataTable.Rows[i]["CraftsId"];
                object name = dataTable.Rows[i]["Name"];

                listCrafts.Add(new Craft(Convert.ToInt32(id), name.ToString()));
            }

            // "name" and "craftsId" must match member names of Craft, or the binding can't find
            // the text and value.
            cmbGewerk.DisplayMember = "name";
            cmbGewerk.ValueMember = "craftsId";
            cmbGewerk.DataSource = listCrafts;

            // A preset initialCraftsId selects by value and is then reset to -1, so it applies
            // only to the first fill after it was set.
            if (initialCraftsId >= 0)
            {
                cmbGewerk.SelectedValue = initialCraftsId;
                initialCraftsId = -1;
            }
            else if (cmbBauteil.Items.Count > 0)
                cmbGewerk.SelectedIndex = 0;
        }

        /// <summary>
        /// Binds cmbBauteil to listComponents, which is filled elsewhere; nothing here filters it
        /// by the selected craft.
        /// </summary>
        private void ReadComponents()
        {
            cmbBauteil.DataSource = null;
            cmbBauteil.DisplayMember = "name";
            cmbBauteil.ValueMember = "componentsId";
            cmbBauteil.DataSource = listComponents;

            // A preset initialComponentsId selects by value once and is then reset to -1;
            // otherwise the first component is selected when any exist.
            if (initialComponentsId >= 0)
            {
                cmbBauteil.SelectedValue = initialComponentsId;
                initialComponentsId = -1;
            }
            else if (cmbBauteil.Items.Count > 0)
                cmbBauteil.SelectedIndex = 0;

            // Making the combo visible here undoes the hiding done in AdjustFormHeader for
            // constructions.
            cmbBauteil.Visible = true;
        }

        /// <summary>
        /// Undoes one step. The wait cursor stays until the next Application.Idle, after the undo
        /// work and the messages it queues are processed.
        /// </summary>
        private void splitbtnUndo_ButtonClick(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            Application.Idle += Application_IdleResetCursor;
            DoUndo(1);
        }

        private void splitbtnRedo_ButtonClick(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            Application.Idle += Application_IdleResetCursor;
            DoRedo(1);
        }

        /// <summary>
        /// The position of the clicked item gives the step count: the third item (i = 2) undoes
        /// three commands. DoEvents lets the dropdown close and the wait cursor paint before the
        /// blocking work starts.
        /// </summary>
        private void splitbtnUndo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            for (int i = 0; i < btnUndo.DropDownItems.Count; ++i)
            {
                if (btnUndo.DropDownItems[i] == e.ClickedItem)
                {
                    this.btnRedo.DropDown.Close();
                    SetWaitCursor();
                    Application.DoEvents();
                    DoUndo(i + 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor and registers a one-shot idle handler that restores it once the
        /// application goes idle.
        /// </summary>
        private void SetWaitCursor()
        {
            this.Cursor = Cursors.WaitCursor;
            Application.Idle += Application_IdleResetCursor;
        }
        /// <summary>
        /// The handler unsubscribes itself first, so each registration resets the cursor exactly
        /// once.
        /// </summary>
        void Application_IdleResetCursor(object sender, EventArgs e)
        {
            Application.Idle -= Application_IdleResetCursor;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Same scheme as the undo dropdown: clicking item i redoes i + 1 commands.
        /// </summary>
        private void splitbtnRedo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            for (int i = 0; i < btnRedo.DropDownItems.Count; ++i)
            {
                if (btnRedo.DropDownItems[i] == e.ClickedItem)
                {
                    this.btnRedo.DropDown.Close();
                    SetWaitCursor();
                    Application.DoEvents();
                    DoRedo(i + 1);
                    Cursor = Cursors.Default;
                    break;
                }
            }
        }

        /// <summary>
        /// Lazily creates a one-second WinForms timer, so its Tick runs on the UI thread. Tick
        /// stops the timer first, so each restart gives at most one delayed search.
        /// </summary>
        private System.Windows.Forms.Timer TmrSearch
        {
            get
            {
                if (tmrSearch == null)
                {
                    tmrSearch = new System.Windows.Forms.Timer();
                    tmrSearch.Interval = 1000;
                    tmrSearch.Tick += (a, b) =>
                                      {
                                          // Exceptions from the delayed search are caught and
                                          // dropped inside the Tick handler.
                                          try
                                          {
                                              tmrSearch.Stop();
                                              SearchEntries(false);
                                          }
                                          catch
                                          {
                                          }
                                      };
                }
                return tmrSearch;
            }
        }

        /// <summary>
        /// Enter stops any pending delayed search and searches at once with true; any other key
        /// restarts the timer, so typing "abc" quickly gives one search one second after the last
        /// key.
        /// </summary>
        private void tstbxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Mit Enter sofort suchen, sonst verzögert
            e.Handled = false;
            if (Keys.Return == e.KeyData)
            {
                TmrSearch.Stop();
                SearchEntries(true);
                e.Handled = true;
            }
            else
            {
                TmrSearch.Stop();
                TmrSearch.Start();
            }
        }

        /// <summary>
        /// Clears lastSearchString on every filter change, then rebinds dependent combos and
        /// reloads the grid.
        /// </summary>
        private void cmbGewerk_SelectedIndexChanged(object sender, EventArgs e)
        {
            lastSearchString = string.Empty;
            // Constructions rebind the component list and force index 0 with the component handler
            // detached, so only the grid reload at the end runs.
            if (currentEntity == Entities.Constructions)
            {
                cmbBauteil.SelectedIndexChanged -= cmbBauteil_SelectedIndexChanged;
                ReadComponents();
                cmbBauteil.SelectedIndex = 0;
                cmbBauteil.SelectedIndexChanged += cmbBauteil_SelectedIndexChanged;
            }
            else if (currentEntity == Entities.InstallationComponents)
            {
                // Hier werden die cmbBoxen gefüllt
                cmbBauteil.SelectedIndexChanged -= cmbBauteil_SelectedIndexChanged;
                {
                    // With empty ValueMember, SelectedValue is the bound ESelectChoice itself, so
                    // its id is the category.
                    if (cmbGewerk.SelectedValue is ESelectChoice)
                    {
                        cmbBauteil.DisplayMember = "";
                        cmbBauteil.ValueMember = "";
                        // The category id picks one of the four cached subtype lists; None leaves
                        // the current source bound, and any other value throws.
                        currentInstComponentType = (InstComponentType) (cmbGewerk.SelectedValue as ESelectChoice).id;
                        switch (currentInstComponentType)
                        {
                            case InstComponentType.HeatGenerator:
                                cmbBauteil.DataSource = ChoicesHeatGenerators;
                                break;
                            case InstComponentType.Storage:
                                cmbBauteil.DataSource = ChoicesStorages;
                                break;
                            case InstComponentType.Airing:
                                cmbBauteil.DataSource = ChoicesAirings;
                                break;
                            case InstComponentType.HeatingSystem:
                                cmbBauteil.DataSource = ChoicesHeatingSystem;
                                break;
                            case InstComponentType.None:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // A preset initialInstType is searched for among the new items. It is
                        // reset to None only when found; otherwise index 0 is selected and the
                        // preset is kept for a later refill.
                        if (initialInstType != EInstallationComponentTypes.None)
                        {
                            ESelectChoice matchingChoice = null;
                            foreach (var item in cmbBauteil.Items)
                            {
                                if (item is ESelectChoice &&
                                    (item as ESelectChoice).id.Equals(initialInstType))
                                {
                                    matchingChoice = item as ESelectChoice;
                                    break;
                                }
                            }
                            if (matchingChoice != null)
                            {
                                cmbBauteil.SelectedItem = matchingChoice;
                                initialInstType = EInstallationComponentTypes.None;
                            }
                            else
                            {
                                cmbBauteil.SelectedIndex = 0;
                            }
                        }
                    }
                }
                cmbBauteil.SelectedIndexChanged += cmbBauteil_SelectedIndexChanged;
            }
            // The grid reload runs for every entity, after the dependent combos have settled.
            FillDataGridView();
        }

        private void cmbBauteil_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clears lastSearchString and reloads the grid for the new component filter.
            lastSearchString = string.Empty;
            FillDataGridView();
        }

        private void btnEntryProperties_Click(object sender, EventArgs e)
        {
            // Opens the properties of the entry in DataId.
            OpenDetails(DataId);
        }
        /// <summary>
        /// Opens the properties dialog. When OpenEntryProperties returns true, the grid and details
        /// are reloaded and an undo command is recorded.
        /// </summary>
        private void OpenDetails(int dId)
        {

            Cursor = Cursors.WaitCursor;
            if (DBTools.OpenEntryProperties(dId, currentEntity))
            {
                // The selection handler is detached during the reload, and initialDataId is set to
                // the current entry, so the grid can reselect it without firing selection events.
                dgvMain.SelectionChanged -= DgvMainSelectionChanged;
                initialDataId = DataId;
                FillDataGridView();
                RefreshDetails();
                dgvMain.SelectionChanged += DgvMainSelectionChanged;
                // Undo arguments are the catalog ids and object clone that DBTools holds after
                // OpenEntryProperties, so they must be read right after that call. Both doCommand
                // and undoCommand are ModifyEDBObjectAux, which writes one state and returns the
                // state it replaced, so undo and redo swap the two versions.
                var newCommand = new Command(currentEntity);
                newCommand.undoArguments = new object[]
                                           { DBTools.oldListCatalogIDs, DBTools.eDBObjectClone, currentEntity };
                newCommand.doCommand = ModifyEDBObjectAux;
                newCommand.undoCommand = ModifyEDBObjectAux;
                newCommand.name = string.Format(ELoc.Get("DBModule.Command.ModifyEntry", "{0} ändern"), entryName);
                commandStack.Push(newCommand);
                AdjustUndoRedoButtons(newCommand);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Writes a stored object version back to the database and returns the version it replaced,
        /// in the same argument layout, as arguments for the opposite command.
        /// </summary>
        private object[] ModifyEDBObjectAux(object[] args)
        {
            var oldListCatalogIDs = (List<Int32>) args[0];
            var eDBObject = (EDBObject) args[1];
            var entity = (Entities) args[2];
            // The current database object and its catalog ids are read before the write; they
            // become the return value.
            var oldEDBObject = DBTools.GetEDBObjectFromDB(entity, eDBObject.dbId);
            // The out arguments overwrite the static DBTools.catalogNodes and
            // DBTools.oldListCatalogIDs fields, which the return statement then reads.
            DBTools.GetTreeNodesCatalogs(out DBTools.catalogNodes, out DBTools.oldListCatalogIDs, eDBObject.dbId, entity);
            WriteEDBObjectToDB(eDBObject);
            // The catalog ids from the arguments, not the ones just read, are written back with
            // the object. E.g. undo with clone A writes A and returns the current B, and redo then
            // writes B.
            DBTools.WriteListCatalogsToDB(entity, oldListCatalogIDs, eDBObject.dbId);
            // The current entry is reselected after the grid reloads.
            initialDataId = DataId;
            FillDataGridView();
            RefreshDetails();
            return new object[] { DBTools.oldListCatalogIDs, oldEDBObject, entity };
        }

        /// <summary>
        /// Dispatches on the runtime type to the matching DBTools writer; an object of none of
        /// these seven types writes nothing.
        /// </summary>
        private static void WriteEDBObjectToDB(EDBObject eDBObject)
        {
            if (eDBObject is EMaterial)
            {
                DBTools.WriteMaterialToDB((EMaterial) eDBObject);
            }
            else if (eDBObject is EConstruction)
            {
                DBTools.WriteConstructionToDB((EConstruction) eDBObject);
            }
            else if (eDBObject is EClimateData)
            {
                // Climate data is the only type written through an explicit adapter, the default
                // one.
                DBTools.WriteClimateToDB((EClimateData) eDBObject, DBAdapter.GetDefaultAdapter());
            }
            else if (eDBObject is EWindow)
            {
                DBTools.WriteWindowToDB((EWindow) eDBObject);
            }
            else if (eDBObject is EEnergySource)
            {
                DBTools.WriteESourceToDB((EEnergySource)eDBObject);
            }
            else if (eDBObject is EInstallationComponent)
            {
                DBTools.WriteInstComponentToDB((EInstallationComponent)eDBObject);
            }
            else if (eDBObject is EGlazing)
            {
                DBTools.WriteGlazingToDB((EGlazing)eDBObject);
            }
        }
        #endregion Steuerelemente
    }
}
