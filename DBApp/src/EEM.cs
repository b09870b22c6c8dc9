namespace DBApp
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Forms;

    using ZENTEFEN.UI.Tools;

    /// <summary>
    /// The energy-saving project (Energieeinsparung): one tab page per craft with its old and new construction, the
    /// heating system, the economic data and the contact data of the creator; the project files (*.eedb) and the
    /// economic results.
    /// </summary>
    /// <remarks>
    /// Energy cost saving [€/a] = Saving [kWh/a] * energySourceCost [€/kg] / energyYield [kWh/kg], energyYield being
    /// the useful heat per kg of fuel: the energy content of the fuel divided by the installation's expenditure factor
    /// (Anlagenaufwandszahl e). The saving of heat of a craft: see TabPagePanel.
    ///
    /// Economics, year by year (extEconomyResults, year 0 = start). I = investment, Z = subsidies, p = energy price
    /// increase, i = calculatory interest rate, L = loan (I - equity - Z), z = loan interest rate, r = initial redemption:
    /// - start: capital reflux (payback) = -(I - Z), debt = L, equity = I - Z - L;
    /// - energy cost saving of year k = S * (1 + p)^(k-1), S = the saving of the first year;
    /// - loan: annuity loan, annuity = L * (z + r); interest = debt * z, redemption = annuity - interest; at the end
    ///   of the loan duration the remaining debt is redeemed (no duration: the annuity runs until the loan is repaid);
    /// - calculatory interest = equity tied up at the start of the year * i (the interest the own capital would earn);
    /// - tax saving by depreciation (withDeduction) = taxRate * I / depreciation time, in each year of the depreciation
    ///   time (the figure that PrintDB prints as initial tax saving);
    /// - capital reflux of the year = energy cost saving + tax saving - loan interest - calculatory interest; payback is
    ///   its sum from the start; equity tied up = max(0, -payback - debt).
    /// The investment is amortised when the payback exceeds the remaining debt (as the report explains it);
    /// CalcAmortisation interpolates linearly within that year. Without a loan this is the dynamic payback period:
    /// the savings, discounted at i, cover I - Z.
    /// The yearly increase of prices (annualPriceIncrease) is stored and printed but enters no figure.
    /// </remarks>
    public partial class EEM
    {
        /// <summary>years after which CalcAmortisation gives up (never amortised)</summary>
        private const int MaxYears = 100;

        /// <summary>years shown in extEconomyResults at least and at most</summary>
        private const int MinResultYears = 20;
        private const int MaxResultYears = 50;

        public static Dictionary<Crafts, string> craftsName = new Dictionary<Crafts, string>
            {
                { Crafts.ExternalWall, ZENTEFEN.ELoc.Get("EEM.Crafts.ExternalWall", "Außenwand") },
                { Crafts.Roof, ZENTEFEN.ELoc.Get("EEM.Crafts.Roof", "Dach") },
                { Crafts.TopFloorCeiling, ZENTEFEN.ELoc.Get("EEM.Crafts.TopFloorCeiling", "Oberste Geschossdecke") },
                { Crafts.CellarCeiling, ZENTEFEN.ELoc.Get("EEM.Crafts.CellarCeiling", "Kellerdecke") }
            };

        /// <summary>
        /// Raised when the output buttons of the program may have to change (constructions chosen or removed, project
        /// loaded or new).
        /// </summary>
        public event EventHandler ButtonsNeedRefresh;

        public Panel mainPanel;
        public TabControl tabControl1;

        public EconomicsData economicsData;
        public InstallationData installationData;
        public EContactData eContactData = new EContactData();

        private readonly List<TabPagePanel> tabPagePanels = new List<TabPagePanel>();
        private List<Installation> installations;

        /// <summary>loan and depreciation are offered (DBApplication.ExtendedEconomy); see SyncEquity</summary>
        private bool extendedEconomy = true;
        private bool filling;
        private readonly List<Action> inputRefreshers = new List<Action>();

        private TabPage tabPageContact;
        private ComboBox cmbInstallation;
        private ComboBox cmbEnergySource;
        private TabPagePanel.CalcSizeGrid gridInvest;
        private Label lblInvest;
        private GroupBox grpLoan;
        private GroupBox grpDeduction;
        private Label lblResults;

        /// <summary>
        /// The creator of the project as printed at the end of the report (if DBApplication.showContactData).
        /// It stays when a new project is started.
        /// </summary>
        [Serializable]
        public class EContactData
        {
            public bool showAddress;
            public string nameOfCreator;
            public string company;
            public string addressStreet;
            public string addressCity;
            public string telephone;
            public string telefax;
            public string eMail;
        }

        /// <summary>
        /// Content of a project file (*.eedb), written with the BinaryFormatter.
        /// </summary>
        [Serializable]
        private class ProjectFile
        {
            public const int CurrentVersion = 1;

            public int version = CurrentVersion;
            public List<TabPagePanelData> crafts;
            public InstallationData installationData;
            public EconomicsData economicsData;
            public EContactData contactData;
        }

        public EEM()
        {
            InitializeComponent();
            NewProject();
            AdjustToProgramSettings();
        }

        /// <summary>
        /// Gets the useful heat per kg of fuel [kWh/kg]: energy content of the energy source / expenditure factor of
        /// the installation.
        /// </summary>
        public double energyYield
        {
            get
            {
                double e = installationData.installation.e;
                return e > 0.0 ? installationData.energySource.Yield / e : installationData.energySource.Yield;
            }
        }

        public List<TabPagePanel> GetTabPagePanels()
        {
            return new List<TabPagePanel>(tabPagePanels);
        }

        /// <summary>
        /// Gets the saving of heat of all crafts with both constructions [kWh/a].
        /// </summary>
        internal double TotalSaving
        {
            get { return tabPagePanels.Where(t => t.eConstruction1 != null && t.eConstruction2 != null).Sum(t => t.Saving); }
        }

        /// <summary>
        /// Gets the energy cost saving of the first year [€/a] (all crafts with both constructions).
        /// </summary>
        internal double AnnualCostSaving
        {
            get { return energyYield > 0.0 ? TotalSaving * economicsData.energySourceCost / energyYield : 0.0; }
        }

        /// <summary>
        /// Gets the amortisation time in years for a first-year energy cost saving [€/a]: the year in which the payback
        /// exceeds the remaining debt, linearly interpolated; PositiveInfinity if that does not happen in 100 years,
        /// 0 if nothing is to be paid back.
        /// </summary>
        public double CalcAmortisation(double annualSaving)
        {
            if (economicsData.invest.result - economicsData.subsidy <= 0.0)
                return 0.0;
            ExtendedEconomicsResults previous = null;
            foreach (ExtendedEconomicsResults results in CalcYears(annualSaving))
            {
                double lead = results.payback - results.loanRestAmount;
                if (lead > 0.0)
                {
                    if (previous == null)
                        return 0.0;
                    double previousLead = previous.payback - previous.loanRestAmount;
                    return previous.year - previousLead / (lead - previousLead);
                }
                if (results.year >= MaxYears)
                    break;
                previous = results;
            }
            return double.PositiveInfinity;
        }

        /// <summary>
        /// Gets the economic development year by year, from the start (year 0) for at least 20 years, and further to
        /// the end of the loan, of the depreciation and to the amortisation (50 years at most).
        /// </summary>
        public IEnumerable<ExtendedEconomicsResults> extEconomyResults
        {
            get
            {
                double annualSaving = AnnualCostSaving;
                double years = Math.Max(MinResultYears, Math.Max(economicsData.loanDuration, economicsData.abschreibungszeit));
                double amortisation = CalcAmortisation(annualSaving);
                if (!double.IsInfinity(amortisation))
                    years = Math.Max(years, Math.Ceiling(amortisation));
                return CalcYears(annualSaving).Take((int)Math.Min(MaxResultYears, Math.Ceiling(years)) + 1).ToList();
            }
        }

        /// <summary>
        /// The economic development year by year (year 0 = start), without end. See the remarks of the class.
        /// </summary>
        private IEnumerable<ExtendedEconomicsResults> CalcYears(double annualSaving)
        {
            EconomicsData ed = economicsData;
            double invest = ed.invest.result;
            double netInvest = invest - ed.subsidy;
            double loan = Math.Max(0.0, ed.initialLoanSum);
            double annuity = loan * (ed.loanInterestRate + ed.loanRedemptionRate) / 100.0;
            double taxSaving = ed.withDeduction && ed.abschreibungszeit > 0.0 ? ed.taxRate / 100.0 * invest / ed.abschreibungszeit : 0.0;

            ExtendedEconomicsResults results = new ExtendedEconomicsResults();
            results.year = 0;
            results.payback = -netInvest;
            results.loanRestAmount = loan;
            results.equity = Math.Max(0.0, netInvest - loan);
            yield return results;

            for (int year = 1; ; year++)
            {
                ExtendedEconomicsResults previous = results;
                results = new ExtendedEconomicsResults();
                results.year = year;
                results.energyCostSavings = annualSaving * Math.Pow(1.0 + ed.energyPriceIncrease / 100.0, year - 1);

                results.loanInterest = previous.loanRestAmount * ed.loanInterestRate / 100.0;
                results.redemption = Math.Min(previous.loanRestAmount, Math.Max(0.0, annuity - results.loanInterest));
                if (ed.loanDuration > 0.0 && year >= ed.loanDuration)
                    results.redemption = previous.loanRestAmount;
                results.loanAnnuity = results.loanInterest + results.redemption;
                results.loanRestAmount = previous.loanRestAmount - results.redemption;

                results.calculatoryInterest = previous.equity * ed.capitalInterest / 100.0;
                results.deduction = year <= ed.abschreibungszeit ? taxSaving : 0.0;
                results.taxSavingsDeduction = previous.taxSavingsDeduction + results.deduction;

                results.costSavings = results.energyCostSavings + results.deduction;
                results.expenses = results.loanInterest + results.calculatoryInterest;
                results.capitalReflux = results.costSavings - results.expenses;
                results.payback = previous.payback + results.capitalReflux;
                results.equity = Math.Max(0.0, -results.payback - results.loanRestAmount);
                yield return results;
            }
        }

        /// <summary>
        /// Starts a new project: no constructions, no areas, the first installation and the default economic data.
        /// </summary>
        public void InitializeNewProject()
        {
            NewProject();
            OnProjectFileChanged(null);
            OnButtonsNeedRefresh();
        }

        private void NewProject()
        {
            installations = CreateInstallations();
            Installation installation = installations[0];
            EconomicsData economics = new EconomicsData(new CalcSize<ZENTEFEN.PDM.EObject>(), installation.Source[0].Cost, 3.0, 3.0);
            economics.annualPriceIncrease = 2.0;
            economics.taxRate = 30.0;
            economics.abschreibungszeit = 10.0;
            SetProject(new List<TabPagePanelData>(), new InstallationData(installation, installation.Source[0]), economics, eContactData);
        }

        /// <summary>
        /// Writes the project into a project file (*.eedb). A failure is shown; the project then stays unsaved.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            tabControl1_Selecting(tabControl1, null);
            ProjectFile projectFile = new ProjectFile();
            projectFile.crafts = tabPagePanels.Select(t => t.Data).ToList();
            projectFile.installationData = installationData;
            projectFile.economicsData = economicsData;
            projectFile.contactData = eContactData;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, projectFile);
                    File.WriteAllBytes(fileName, stream.ToArray());
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SerializationException || ex is ArgumentException || ex is NotSupportedException)
            {
                ShowError(string.Format(ZENTEFEN.ELoc.Get("EEM.SaveFile.Error", "Das Projekt konnte nicht gespeichert werden ({0}):\n\n{1}"), fileName, ex.Message));
                return;
            }
            OnProjectFileChanged(fileName);
        }

        /// <summary>
        /// Reads a project file (*.eedb). A file that cannot be read is reported and the current project stays.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            ProjectFile projectFile;
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    projectFile = new BinaryFormatter { Binder = new ZENTEFEN.PDM.ESerializationBinder() }.Deserialize(stream) as ProjectFile;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SerializationException || ex is ArgumentException || ex is NotSupportedException || ex is InvalidCastException)
            {
                ShowError(string.Format(ZENTEFEN.ELoc.Get("EEM.OpenFile.Error", "Die Projektdatei {0} konnte nicht gelesen werden:\n\n{1}"), fileName, ex.Message));
                return;
            }
            if (projectFile == null || projectFile.version > ProjectFile.CurrentVersion || projectFile.installationData == null || projectFile.economicsData == null)
            {
                ShowError(string.Format(ZENTEFEN.ELoc.Get("EEM.OpenFile.NoProject", "Die Datei {0} ist keine Projektdatei dieser Programmversion."), fileName));
                return;
            }

            installations = CreateInstallations();
            // the installation of the file replaces the one of the same name (its values may have been changed)
            Installation installation = projectFile.installationData.installation;
            int index = installations.FindIndex(i => i.Name == installation.Name);
            if (index >= 0)
                installations[index] = installation;
            else
                installations.Add(installation);

            SetProject(projectFile.crafts ?? new List<TabPagePanelData>(), projectFile.installationData, projectFile.economicsData, projectFile.contactData ?? new EContactData());
            OnProjectFileChanged(fileName);
            OnButtonsNeedRefresh();
        }

        private void SetProject(List<TabPagePanelData> crafts, InstallationData installation, EconomicsData economics, EContactData contactData)
        {
            filling = true;
            foreach (TabPagePanel tabPagePanel in tabPagePanels)
            {
                TabPagePanelData data = crafts.FirstOrDefault(d => d != null && d.Craft == tabPagePanel.Craft);
                tabPagePanel.Data = data ?? new TabPagePanelData(tabPagePanel.Craft, new CalcSize<ZENTEFEN.PDM.EObject>(), ZENTEFEN.Database.DrawingStyle.Standard, null, null);
            }
            installationData = installation;
            economicsData = economics;
            if (economicsData.invest == null)
                economicsData.invest = new CalcSize<ZENTEFEN.PDM.EObject>();
            economicsData.invest.CalculateSafe();
            eContactData = contactData;
            filling = false;
            ShowData();
        }

        /// <summary>
        /// Shows the heating system, the economic and the contact data in the inputs, and the results.
        /// </summary>
        private void ShowData()
        {
            SyncEquity();
            filling = true;
            if (!installations.Contains(installationData.installation))
                installations.Add(installationData.installation);
            cmbInstallation.Items.Clear();
            cmbInstallation.Items.AddRange(installations.ToArray());
            cmbInstallation.SelectedItem = installationData.installation;
            FillEnergySources();
            gridInvest.CalcSize = economicsData.invest;
            foreach (Action refresh in inputRefreshers)
                refresh();
            filling = false;
            RefreshResults();
        }

        /// <summary>
        /// The heating systems and energy sources to choose from. Energy content (net calorific value) and price per kg
        /// are example values and the expenditure factors typical ones (the user may change them in the project).
        /// </summary>
        private static List<Installation> CreateInstallations()
        {
            EnergySource oil = new EnergySource(ZENTEFEN.ELoc.Get("EEM.EnergySource.Oil", "Heizöl EL"), "kg", 11.9, 1.10);
            EnergySource gas = new EnergySource(ZENTEFEN.ELoc.Get("EEM.EnergySource.Gas", "Erdgas H"), "kg", 12.8, 1.40);
            EnergySource lpg = new EnergySource(ZENTEFEN.ELoc.Get("EEM.EnergySource.LPG", "Flüssiggas"), "kg", 12.8, 1.30);
            EnergySource pellets = new EnergySource(ZENTEFEN.ELoc.Get("EEM.EnergySource.Pellets", "Holzpellets"), "kg", 4.9, 0.35);
            return new List<Installation>
                {
                    new Installation(ZENTEFEN.ELoc.Get("EEM.Installation.Standard", "Konstanttemperaturkessel"), 1.30, oil, gas, lpg),
                    new Installation(ZENTEFEN.ELoc.Get("EEM.Installation.LowTemperature", "Niedertemperaturkessel"), 1.15, oil, gas, lpg),
                    new Installation(ZENTEFEN.ELoc.Get("EEM.Installation.Condensing", "Brennwertkessel"), 1.08, gas, oil, lpg),
                    new Installation(ZENTEFEN.ELoc.Get("EEM.Installation.Pellets", "Holzpelletkessel"), 1.25, pellets)
                };
        }

        /// <summary>
        /// Takes over the pending inputs of the page that is left (an area or investment cell still being edited) and
        /// shows the data and results anew (a number that could not be read shows its last value again); called with
        /// e == null before the project is printed.
        /// </summary>
        public void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            foreach (TabPagePanel tabPagePanel in tabPagePanels)
                tabPagePanel.EndEdit();
            gridInvest.EndEdit();
            ShowData();
        }

        /// <summary>connection to the program window (EEM.Program.cs): the modified flag</summary>
        partial void OnProjectModified();

        /// <summary>connection to the program window (EEM.Program.cs): the project now belongs to this file (null: new), unmodified</summary>
        partial void OnProjectFileChanged(string fileName);

        /// <summary>connection to the program window (EEM.Program.cs): extended economy and contact data as the program offers them</summary>
        partial void AdjustToProgramSettings();

        private void OnButtonsNeedRefresh()
        {
            if (ButtonsNeedRefresh != null)
                ButtonsNeedRefresh(this, EventArgs.Empty);
        }

        private void OnEdited()
        {
            if (filling)
                return;
            SyncEquity();
            RefreshResults();
            OnProjectModified();
        }

        /// <summary>
        /// Without the extended economy there is no loan: the investment less subsidies is own capital.
        /// </summary>
        private void SyncEquity()
        {
            if (!extendedEconomy)
                economicsData.equity = Math.Max(0.0, economicsData.invest.result - economicsData.subsidy);
        }

        private void tabPagePanel_DataChanged(object sender, EventArgs e)
        {
            if (filling)
                return;
            OnEdited();
            OnButtonsNeedRefresh();
        }

        private void RefreshResults()
        {
            if (filling || lblResults == null)
                return;
            lblInvest.Text = string.Format(ZENTEFEN.ELoc.Get("EEM.Evaluation.InvestSum", "Summe: {0:N2} €"), economicsData.invest.result);
            double annualSaving = AnnualCostSaving;
            double years = CalcAmortisation(annualSaving);
            string amortisation;
            if (double.IsInfinity(years) || double.IsNaN(years))
                amortisation = ZENTEFEN.ELoc.Get("EEM.Evaluation.AmorisationTime.Never", "nie");
            else if (economicsData.invest.result <= 0)
                amortisation = ZENTEFEN.ELoc.Get("EEM.Evaluation.AmorisationTime.Unknown", "unbekannt");
            else
                amortisation = years.ToString("0.#") + " " + (years.ToString("0.#") == "1" ?
                    ZENTEFEN.ELoc.Get("EEM.Evaluation.AmorisationTime.Year", "Jahr") : ZENTEFEN.ELoc.Get("EEM.Evaluation.AmorisationTime.Years", "Jahre"));
            lblResults.Text = string.Format(ZENTEFEN.ELoc.Get("EEM.Evaluation.ResultText", "Einsparung: {0:N0} kWh/a\nEinsparung: {1:N2} €/a\nAmortisationszeit: {2}"),
                TotalSaving, annualSaving, amortisation);
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, ZENTEFEN.ELoc.Get("EEM.Energysaving", "Energieeinsparung"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void FillEnergySources()
        {
            cmbEnergySource.Items.Clear();
            cmbEnergySource.Items.AddRange(installationData.installation.Source.ToArray());
            if (!installationData.installation.Source.Contains(installationData.energySource))
                cmbEnergySource.Items.Add(installationData.energySource);
            cmbEnergySource.SelectedItem = installationData.energySource;
        }

        private void cmbInstallation_SelectedIndexChanged(object sender, EventArgs e)
        {
            Installation installation = cmbInstallation.SelectedItem as Installation;
            if (filling || installation == null || installation == installationData.installation)
                return;
            EnergySource energySource = installation.Source.Contains(installationData.energySource) ? installationData.energySource : installation.Source[0];
            installationData = new InstallationData(installation, energySource);
            filling = true;
            FillEnergySources();
            economicsData.energySourceCost = energySource.Cost;
            foreach (Action refresh in inputRefreshers)
                refresh();
            filling = false;
            OnEdited();
        }

        private void cmbEnergySource_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnergySource energySource = cmbEnergySource.SelectedItem as EnergySource;
            if (filling || energySource == null || energySource == installationData.energySource)
                return;
            installationData.energySource = energySource;
            filling = true;
            economicsData.energySourceCost = energySource.Cost;
            foreach (Action refresh in inputRefreshers)
                refresh();
            filling = false;
            OnEdited();
        }

        private void InitializeComponent()
        {
            mainPanel = new Panel();
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Margin = new Padding(0);
            mainPanel.Visible = false;

            tabControl1 = new TabControl();
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Selecting += tabControl1_Selecting;

            foreach (Crafts craft in Enum.GetValues(typeof(Crafts)))
            {
                TabPagePanel tabPagePanel = new TabPagePanel(craft);
                tabPagePanel.DataChanged += tabPagePanel_DataChanged;
                tabPagePanels.Add(tabPagePanel);
                TabPage tabPage = NewTabPage(craftsName[craft]);
                tabPage.Controls.Add(tabPagePanel);
                tabControl1.TabPages.Add(tabPage);
            }

            // heating system
            TabPage tabPageInstallation = NewTabPage(ZENTEFEN.ELoc.Get("EEM.HeatingInst", "Heizungsanlage"));
            FlowLayoutPanel flpInstallation = NewPageLayout(tabPageInstallation);
            TableLayoutPanel tlp = NewInputGroup(flpInstallation, ZENTEFEN.ELoc.Get("EEM.HeatingInst", "Heizungsanlage"));
            cmbInstallation = AddChoice(tlp, ZENTEFEN.ELoc.Get("EEM.Installation", "Anlage"));
            cmbInstallation.SelectedIndexChanged += cmbInstallation_SelectedIndexChanged;
            cmbEnergySource = AddChoice(tlp, ZENTEFEN.ELoc.Get("EEM.EnergySource", "Energieträger"));
            cmbEnergySource.SelectedIndexChanged += cmbEnergySource_SelectedIndexChanged;
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Anlagenaufwandszahl", "Anlagenaufwandszahl"), "", () => installationData.installation.e, v => installationData.installation.e = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Energiegehalt", "Energiegehalt"), "kWh/kg", () => installationData.energySource.Yield, v => installationData.energySource.Yield = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.EnergyPrice", "Energieträgerkosten:").TrimEnd(':'), "€/kg", () => economicsData.energySourceCost, v => economicsData.energySourceCost = v);
            tabControl1.TabPages.Add(tabPageInstallation);

            // economics
            TabPage tabPageEconomics = NewTabPage(ZENTEFEN.ELoc.Get("EEM.Evaluation.Title", "Wirtschaftlichkeitsanalyse"));
            FlowLayoutPanel flpEconomics = NewPageLayout(tabPageEconomics);
            GroupBox grpInvest = new GroupBox();
            grpInvest.Text = ZENTEFEN.ELoc.Get("EEM.Evaluation.Invest", "Investitionskosten [€]");
            grpInvest.Size = new System.Drawing.Size(420, 170);
            gridInvest = new TabPagePanel.CalcSizeGrid();
            gridInvest.Dock = DockStyle.Fill;
            gridInvest.ResultChanged += (sender, e) => OnEdited();
            lblInvest = new Label();
            lblInvest.Dock = DockStyle.Bottom;
            lblInvest.Height = 20;
            grpInvest.Controls.Add(gridInvest);
            grpInvest.Controls.Add(lblInvest);
            flpEconomics.Controls.Add(grpInvest);

            tlp = NewInputGroup(flpEconomics, ZENTEFEN.ELoc.Get("EEM.Evaluation.Data", "Wirtschaftliche Daten"));
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.Subsidy", "Zuschüsse"), "€", () => economicsData.subsidy, v => economicsData.subsidy = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.CapitalInterest", "kalkulatorischer Zinssatz"), "% p. a.", () => economicsData.capitalInterest, v => economicsData.capitalInterest = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.EnergyPriceIncrease", "Energiepreissteigerung:").TrimEnd(':'), "% p. a.", () => economicsData.energyPriceIncrease, v => economicsData.energyPriceIncrease = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.AnnualPriceIncrease", "jährliche Preissteigerung:").TrimEnd(':'), "% p. a.", () => economicsData.annualPriceIncrease, v => economicsData.annualPriceIncrease = v);

            tlp = NewInputGroup(flpEconomics, ZENTEFEN.ELoc.Get("EEM.Evaluation.Loan", "Finanzierung:").TrimEnd(':'));
            grpLoan = (GroupBox)tlp.Parent;
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.Equity", "Eigenkapital:").TrimEnd(':'), "€", () => economicsData.equity, v => economicsData.equity = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.InterestRateLoan", "Darlehenszins:").TrimEnd(':'), "% p. a.", () => economicsData.loanInterestRate, v => economicsData.loanInterestRate = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.LoanDuration", "Laufzeit:").TrimEnd(':'), "a", () => economicsData.loanDuration, v => economicsData.loanDuration = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.RedemptionRate", "anfängliche jährliche Tilgung:").TrimEnd(':'), "% p. a.", () => economicsData.loanRedemptionRate, v => economicsData.loanRedemptionRate = v);

            tlp = NewInputGroup(flpEconomics, ZENTEFEN.ELoc.Get("EEM.Evaluation.Deduction", "Steuerersparnis durch Abschreibung:").TrimEnd(':'));
            grpDeduction = (GroupBox)tlp.Parent;
            CheckBox chkDeduction = new CheckBox();
            chkDeduction.Text = ZENTEFEN.ELoc.Get("EEM.Evaluation.WithDeduction", "mit Abschreibung");
            chkDeduction.AutoSize = true;
            chkDeduction.CheckedChanged += (sender, e) => { if (!filling) { economicsData.withDeduction = chkDeduction.Checked; OnEdited(); } };
            inputRefreshers.Add(() => chkDeduction.Checked = economicsData.withDeduction);
            tlp.Controls.Add(chkDeduction);
            tlp.SetColumnSpan(chkDeduction, 3);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.DeductionTime", "Abschreibungszeit:").TrimEnd(':'), "a", () => economicsData.abschreibungszeit, v => economicsData.abschreibungszeit = v);
            AddNumber(tlp, ZENTEFEN.ELoc.Get("EEM.Evaluation.DeductionInterestRate", "Grenzsteuersatz für Abschreibung:").TrimEnd(':'), "%", () => economicsData.taxRate, v => economicsData.taxRate = v);

            GroupBox grpResults = new GroupBox();
            grpResults.Text = ZENTEFEN.ELoc.Get("EEM.Evaluation.Results", "Ergebnisse:").TrimEnd(':');
            grpResults.AutoSize = true;
            grpResults.MinimumSize = new System.Drawing.Size(420, 0);
            lblResults = new Label();
            lblResults.AutoSize = true;
            lblResults.Font = new System.Drawing.Font(lblResults.Font, System.Drawing.FontStyle.Bold);
            lblResults.Location = new System.Drawing.Point(10, 20);
            grpResults.Controls.Add(lblResults);
            flpEconomics.Controls.Add(grpResults);
            tabControl1.TabPages.Add(tabPageEconomics);

            // contact data of the creator
            tabPageContact = NewTabPage(ZENTEFEN.ELoc.Get("EEM.ContactData", "Kontaktdaten"));
            FlowLayoutPanel flpContact = NewPageLayout(tabPageContact);
            tlp = NewInputGroup(flpContact, ZENTEFEN.ELoc.Get("EEM.ContactData", "Kontaktdaten"));
            CheckBox chkShowAddress = new CheckBox();
            chkShowAddress.Text = ZENTEFEN.ELoc.Get("EEM.ContactData.Show", "Kontaktdaten im Bericht ausgeben");
            chkShowAddress.AutoSize = true;
            chkShowAddress.CheckedChanged += (sender, e) => { if (!filling) { eContactData.showAddress = chkShowAddress.Checked; OnEdited(); } };
            inputRefreshers.Add(() => chkShowAddress.Checked = eContactData.showAddress);
            tlp.Controls.Add(chkShowAddress);
            tlp.SetColumnSpan(chkShowAddress, 3);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.Name", "Name"), () => eContactData.nameOfCreator, v => eContactData.nameOfCreator = v);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.Company", "Firma"), () => eContactData.company, v => eContactData.company = v);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.Street", "Straße"), () => eContactData.addressStreet, v => eContactData.addressStreet = v);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.City", "PLZ, Ort"), () => eContactData.addressCity, v => eContactData.addressCity = v);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.Telephone", "Telefon"), () => eContactData.telephone, v => eContactData.telephone = v);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.Telefax", "Fax"), () => eContactData.telefax, v => eContactData.telefax = v);
            AddText(tlp, ZENTEFEN.ELoc.Get("EEM.ContactData.EMail", "E-Mail"), () => eContactData.eMail, v => eContactData.eMail = v);
            tabControl1.TabPages.Add(tabPageContact);

            mainPanel.Controls.Add(tabControl1);
        }

        private static TabPage NewTabPage(string text)
        {
            TabPage tabPage = new TabPage(text);
            tabPage.UseVisualStyleBackColor = false;
            tabPage.BackColor = ZENTEFEN.ESettings.defBackColorTabPages;
            return tabPage;
        }

        private static FlowLayoutPanel NewPageLayout(TabPage tabPage)
        {
            FlowLayoutPanel flp = new FlowLayoutPanel();
            flp.Dock = DockStyle.Fill;
            flp.FlowDirection = FlowDirection.TopDown;
            flp.WrapContents = true;
            flp.AutoScroll = true;
            tabPage.Controls.Add(flp);
            return flp;
        }

        /// <summary>
        /// A group box with a table of three columns (text, input, unit) in the page.
        /// </summary>
        private static TableLayoutPanel NewInputGroup(FlowLayoutPanel page, string title)
        {
            GroupBox grp = new GroupBox();
            grp.Text = title;
            grp.AutoSize = true;
            grp.MinimumSize = new System.Drawing.Size(420, 0);
            TableLayoutPanel tlp = new TableLayoutPanel();
            tlp.ColumnCount = 3;
            tlp.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            tlp.AutoSize = true;
            tlp.Location = new System.Drawing.Point(6, 18);
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220F));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            grp.Controls.Add(tlp);
            page.Controls.Add(grp);
            return tlp;
        }

        private static Label NewLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            return label;
        }

        private static ComboBox AddChoice(TableLayoutPanel tlp, string text)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Width = 180;
            tlp.Controls.Add(NewLabel(text));
            tlp.Controls.Add(comboBox);
            tlp.Controls.Add(NewLabel(""));
            return comboBox;
        }

        /// <summary>
        /// A number input; a text that is no number is marked and not taken over.
        /// </summary>
        private void AddNumber(TableLayoutPanel tlp, string text, string unit, Func<double> get, Action<double> set)
        {
            TextBox textBox = new TextBox();
            textBox.Width = 100;
            textBox.TextAlign = HorizontalAlignment.Right;
            textBox.TextChanged += (sender, e) =>
            {
                if (filling)
                    return;
                double value;
                if (double.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                {
                    textBox.BackColor = System.Drawing.SystemColors.Window;
                    set(value);
                    OnEdited();
                }
                else
                    textBox.BackColor = System.Drawing.Color.MistyRose;
            };
            inputRefreshers.Add(() =>
            {
                textBox.Text = get().ToString("0.###", CultureInfo.CurrentCulture);
                textBox.BackColor = System.Drawing.SystemColors.Window;
            });
            tlp.Controls.Add(NewLabel(text));
            tlp.Controls.Add(textBox);
            tlp.Controls.Add(NewLabel(unit));
        }

        private void AddText(TableLayoutPanel tlp, string text, Func<string> get, Action<string> set)
        {
            TextBox textBox = new TextBox();
            textBox.Width = 180;
            textBox.TextChanged += (sender, e) =>
            {
                if (filling)
                    return;
                set(textBox.Text);
                OnEdited();
            };
            inputRefreshers.Add(() => textBox.Text = get() ?? "");
            tlp.Controls.Add(NewLabel(text));
            tlp.Controls.Add(textBox);
            tlp.Controls.Add(NewLabel(""));
        }
    }
}
