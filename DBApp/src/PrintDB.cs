/*
 * Builds printed reports through the Reporting API. DoPrint assembles an energy-saving report from
 * an EEM object. Static entry points print a single construction, either plainly or with
 * moisture-protection pages per WTA 6-4 and DIN 4108. DoPrint and the static construction printers
 * first assign the Reporting instance to rep and run Init, which sets up the page header with
 * title, subtitle and logo and the date footer. Every later call only appends headlines, tables,
 * texts, charts and images in output order. Drawing constructions is delegated to FormConstr, and
 * the WTA pages ask DBTools.ConstructionsPage for checks, diagrams and traffic-light output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZENTEFEN.Reporting;
using ZENTEFEN.Database;
using System.Windows.Forms;
using ZENTEFEN.UI;
using ZENTEFEN.PDM;
using System.IO;
using System.Linq;
using System.Drawing.Imaging;
using ZENTEFEN;

namespace DBApp {
    public partial class PrintDB {
        /// <summary>
        /// Sum over the printed tab pages of the yearly cost saving per craft, e.g. 5,000 kWh/a at
        /// 0.80 per kg with an energy yield of 10 gives 400. DoPrint resets and refills it only
        /// when the constructions section is printed.
        /// </summary>
        public double totalSavings = 0;
        public Bitmap logo;

        /// <summary>
        /// Target report for all instance output. It must be set before Init or any instance print
        /// method runs, because MakeHeaderFooter and PrintConstruction write to it directly.
        /// </summary>
        Reporting rep;

        /// <summary>
        /// Backing field for BoldCellStyle. It is static, so one style object is shared by all
        /// reports printed in the process.
        /// </summary>
        static RpCellStyle boldCellStyle;
        /// <summary>
        /// Built on first read by copying the header-left table style and making it bold at 12 pt.
        /// Later reads return the same object, so changing it alters every cell already using it,
        /// such as the amortisation row.
        /// </summary>
        public static RpCellStyle BoldCellStyle {
            get {
                if (boldCellStyle == null) {
                    boldCellStyle = new RpCellStyle(Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.HeaderLeft).TableDefaultStyle);
                    boldCellStyle.FontStyle = FontStyle.Bold;
                    boldCellStyle.FontSizePt = 12;
                }
                return boldCellStyle;
            }
        }

        /// <summary>
        /// Hands the construction to FormConstr together with this instance's rep, so rep must
        /// already be set. Title, U-value, single mode and the surface resistances Rsi and Rse are
        /// passed through unchanged.
        /// </summary>
        public void PrintConstruction(EConstruction eConstr, string title, double uValue, bool singleMode, double Rsi, double Rse) {
            FormConstr.PrintConstruction(rep, eConstr, title, uValue, singleMode, Rsi, Rse);
        }

        /// <summary>
        /// Appends up to three sections in fixed order, each switched by its flag: crafts with old
        /// and new constructions, then the overview with economics, then the yearly economics table
        /// and chart. The disclaimer and contact data follow when the application settings ask for
        /// them. With all three flags false, only the header, the footer and those two trailing
        /// parts appear.
        /// </summary>
        public void DoPrint(Reporting reporting, EEM eem, bool mitUebersicht, bool mitKonstruktionen, bool mitOekonomie) {
            rep = reporting;
            
            // Header and footer are configured before any content is added, so they apply from the
            // first page on.
            Init();

            if (mitKonstruktionen) {
                rep.AddHeadline(ELoc.Get("DBApp.PrintDB.Crafts", "Gewerke"), RpHeadlineType.Head1);

                // Only tab pages holding both an old and a new construction are printed. Pages
                // with either one missing are skipped here and are also left out of the overview
                // sums below.
                List<TabPagePanel> tabPages = eem.GetTabPagePanels();
                totalSavings = 0.0;
                if (tabPages.Count > 0) {
                    foreach (TabPagePanel tabPage in tabPages) {
                        if (tabPage.eConstruction1 != null && tabPage.eConstruction2 != null) {
                            DrawingStyle drawingStyle = tabPage.Data.DrawingStyle;

                            // The evaluation drawing style is swapped for the standard one for
                            // print only. A local copy is adjusted, so the tab page's own
                            // DrawingStyle stays unchanged.
                            if (drawingStyle == DrawingStyle.ConstructionEvaluation)
                                drawingStyle = DrawingStyle.Standard;

                            rep.AddHeadline(EEM.craftsName[tabPage.Craft], RpHeadlineType.Head2);
                            // printArgs are set on the construction objects themselves before
                            // printing. They carry the drawing style and each panel's 2D x-scale,
                            // and they remain on the objects after printing.
                            tabPage.eConstruction1.printArgs = new EConstruction.PrintArgs(drawingStyle, tabPage.ePanelConstruction1.scaleX2DConstruction);
                            tabPage.eConstruction2.printArgs = new EConstruction.PrintArgs(drawingStyle, tabPage.ePanelConstruction2.scaleX2DConstruction);
                            PrintConstruction(tabPage.eConstruction1, ELoc.Get("DBApp.PrintDB.OldConstruction", "Alte Konstruktion"), tabPage.uValue1, false, tabPage.Rsi, tabPage.Rse);
                            PrintConstruction(tabPage.eConstruction2, ELoc.Get("DBApp.PrintDB.NewConstruction", "Neue Konstruktion"), tabPage.uValue2, false, tabPage.Rsi, tabPage.Rse);
                            // Turns the yearly energy saving into money as Saving times
                            // energySourceCost divided by energyYield, e.g. 5,000 × 0.80 / 10 =
                            // 400 per year. Because the numerator is a double, an energyYield of
                            // zero gives infinity or NaN rather than an exception.
                            double craftSaving = tabPage.Saving * eem.economicsData.energySourceCost / eem.energyYield;
                            totalSavings += craftSaving;
                        }
                    }
                }
            }

            // The overview computes its own sums and does not read totalSavings, so its figures do
            // not depend on the constructions flag.
            if (mitUebersicht) {
                rep.AddHeadline(ELoc.Get("DBApp.PrintDB.Overview", "Übersicht"), RpHeadlineType.Head1);
                rep.AddHeadline(ELoc.Get("DBApp.PrintDB.Crafts", "Gewerke"), RpHeadlineType.Head3);

                // The six column widths add up to 180, the same total as the other overview
                // tables. The first row is the header, with each unit on a second line of its
                // header cell.
                RpItemTable tab = rep.AddTable("Übersicht", RpTableType.NonFixed);
                tab.SetColumns(new RpTableColumn(70.0, ContentAlignment.TopLeft), new RpTableColumn(24, ContentAlignment.TopRight), new RpTableColumn(24, ContentAlignment.TopRight), new RpTableColumn(18, ContentAlignment.TopRight), new RpTableColumn(22, ContentAlignment.TopRight), new RpTableColumn(22, ContentAlignment.TopRight));
                tab.NumHeaderRow = 1;
                tab.AddRow(ELoc.Get("DBApp.PrintDB.Craft", "Gewerk"), ELoc.Get("DBApp.PrintDB.UValueOld", "U-Wert (alt)") + "\n[W/(m²K)]", ELoc.Get("DBApp.PrintDB.UValueNew", "U-Wert (neu)") + "\n[W/(m²K)]", ELoc.Get("DBApp.PrintDB.Area", "Fläche") + "\n[m²]", ELoc.Get("DBApp.PrintDB.Savings", "Einsparung") + "\n[kWh/a]", ELoc.Get("DBApp.PrintDB.Savings", "Einsparung") + "\n[€/a]");

                double totalArea = 0.0, totalSaving = 0.0, totalSavingCost = 0.0;
                // Uses the same filter and cost formula as the crafts section. Area, kWh and money
                // are summed over the printed rows and shown in a final sum row whose two U-value
                // cells stay empty.
                foreach (TabPagePanel tabPage in eem.GetTabPagePanels()) {
                    if (tabPage.eConstruction1 != null && tabPage.eConstruction2 != null) {
                        totalSaving += tabPage.Saving;
                        double craftSaving = tabPage.Saving * eem.economicsData.energySourceCost / eem.energyYield;
                        totalSavingCost += craftSaving;
                        totalArea += tabPage.Area;

                        // U-values are shown with three decimals, while area and savings are
                        // rounded to whole numbers, all in the current culture's number format.
                        tab.AddRow(EEM.craftsName[tabPage.Craft], tabPage.uValue1.ToString("N3"), tabPage.uValue2.ToString("N3"), tabPage.Area.ToString("N0"), tabPage.Saving.ToString("N0"), craftSaving.ToString("N0"));
                    }
                }
                tab.AddRow(ELoc.Get("DBApp.PrintDB.Sum", "Summe"), "", "", totalArea.ToString("N0"), totalSaving.ToString("N0"), totalSavingCost.ToString("N0"));


                rep.AddHeadline(ELoc.Get("EEM.HeatingInst", "Heizungsanlage"), RpHeadlineType.Head3);

                // Heating installation table with columns of 55 and 125. The energy content value
                // is followed by the fixed unit text kWh/kg.
                tab = rep.AddTable("Anlage", RpTableType.NonFixed);
                tab.SetColumns(new RpTableColumn(55.0, ContentAlignment.TopLeft), new RpTableColumn(125.0, ContentAlignment.TopLeft));
                tab.AddRow(ELoc.Get("DBApp.PrintDB.Type", "Typ"), eem.installationData.installation.Name);
                tab.AddRow(ELoc.Get("EEM.EnergySource", "Energieträger"), eem.installationData.energySource.Name);
                tab.AddRow(ELoc.Get("EEM.Anlagenaufwandszahl", "Anlagenaufwandszahl"), eem.installationData.installation.e.ToString("N2"));
                tab.AddRow(ELoc.Get("EEM.Energiegehalt", "Energiegehalt"), eem.installationData.energySource.Yield.ToString("N2") + " kWh/kg");

                rep.AddHeadline(ELoc.Get("EEM.Evaluation.Title", "Wirtschaftlichkeitsanalyse"), RpHeadlineType.Head3);

                // Economics inputs are listed as label and value rows. The RpContentText rows
                // passed with true and an empty second cell separate the groups for financing, tax
                // deduction and results.
                tab = rep.AddTable("Wirtschaft1", RpTableType.NonFixed);
                tab.SetColumns(new RpTableColumn(60.0, ContentAlignment.TopRight), new RpTableColumn(120.0, ContentAlignment.TopLeft));
                tab.AddRow(ELoc.Get("EEM.Evaluation.TotalCost", "Investitionssumme:"), eem.economicsData.invest.result.ToString("N2") + " €");
                tab.AddRow(ELoc.Get("EEM.Evaluation.EnergyPrice", "Energieträgerkosten:"), eem.economicsData.energySourceCost.ToString("N2") + " €/kg");
                tab.AddRow(ELoc.Get("EEM.Evaluation.CapitalInterestExt", "kalkulatorischer Zinssatz:"), eem.economicsData.capitalInterest.ToString("N2") + " % p. a.");
                tab.AddRow(ELoc.Get("EEM.Evaluation.EnergyPriceIncrease", "Energiepreissteigerung:"), eem.economicsData.energyPriceIncrease.ToString("N2") + " % p. a.");
                tab.AddRow(ELoc.Get("EEM.Evaluation.AnnualPriceIncrease", "jährliche Preissteigerung:"), eem.economicsData.annualPriceIncrease.ToString("N2") + " % p. a.");
                tab.AddRow(new RpContentText("|" + ELoc.Get("EEM.Evaluation.Loan", "Finanzierung:") + "|B", true), "");
                tab.AddRow(ELoc.Get("EEM.Evaluation.Equity", "Eigenkapital:"), eem.economicsData.equity.ToString("N2") + " €");
                tab.AddRow(ELoc.Get("EEM.Evaluation.LoanSum", "Darlehenssumme:"), eem.economicsData.initialLoanSum.ToString("N2") + " €");
                tab.AddRow(ELoc.Get("EEM.Evaluation.InterestRateLoan", "Darlehenszins:"), eem.economicsData.loanInterestRate.ToString("N2") + " % p. a.");
                tab.AddRow(ELoc.Get("EEM.Evaluation.LoanDuration", "Laufzeit:"), eem.economicsData.loanDuration.ToString("N0") + " a");
                tab.AddRow(ELoc.Get("EEM.Evaluation.RedemptionRate", "anfängliche jährliche Tilgung:"), eem.economicsData.loanRedemptionRate.ToString("N2") + " % p. a.");

                // The deduction inputs and the matching tax-saving result rows further down both
                // test withDeduction, so they appear or vanish together.
                if (eem.economicsData.withDeduction) {
                    tab.AddRow(new RpContentText("|" + ELoc.Get("EEM.Evaluation.Deduction", "Steuerersparnis durch Abschreibung:") + "|B", true), "");
                    tab.AddRow(ELoc.Get("EEM.Evaluation.DeductionTime", "Abschreibungszeit:"), eem.economicsData.abschreibungszeit.ToString("N0") + " " + ELoc.Get("EEM.Evaluation.AmorisationTime.Years", "Jahre"));
                    tab.AddRow(ELoc.Get("EEM.Evaluation.DeductionInterestRate", "Grenzsteuersatz für Abschreibung:"), eem.economicsData.taxRate.ToString("N2") + " % p. a.");
                }

                tab.AddRow(new RpContentText("|" + ELoc.Get("EEM.Evaluation.Results", "Ergebnisse:") + "|B", true), "");
                // The initial yearly saving shown here is the overview's own totalSavingCost, not
                // the totalSavings field.
                tab.AddRow(ELoc.Get("EEM.Evaluation.TotalSavings", "anfängliche Jahresersparnis:"), totalSavingCost.ToString("N2") + " €");

                if (eem.economicsData.withDeduction)
                {
                    // Yearly tax saving is the tax rate in percent times the investment, divided
                    // by the deduction years and by 100. For example, 30 × 20,000 / 10 / 100 =
                    // 600, and the total row adds the energy saving to it. The cast to double
                    // keeps the division from being integral.
                    double steuerersparnis = eem.economicsData.taxRate * eem.economicsData.invest.result / (double)eem.economicsData.abschreibungszeit / 100;
                    tab.AddRow(ELoc.Get("DBApp.PrintDB.InitialTaxSavings", "anfängliche Steuerersparnis:"), steuerersparnis.ToString("N2") + " €");
                    tab.AddRow(ELoc.Get("DBApp.PrintDB.total", "gesamt:"), (steuerersparnis + totalSavingCost).ToString("N2") + " €");
                }

                // CalcAmortisation receives the money saving summed above, and its result decides
                // which of three texts is printed.
                double years = eem.CalcAmortisation(totalSavingCost);
                string tzs;

                // The checks run in order: infinity or NaN prints the "never" text, then a
                // non-positive investment prints the "unknown" text. An infinite result with zero
                // investment therefore still reads never.
                if (double.IsInfinity(years) || double.IsNaN(years)) {
                    tzs = ELoc.Get("EEM.Evaluation.AmorisationTime.Never", "nie");
                } else if (eem.economicsData.invest.result <= 0) {
                    tzs = ELoc.Get("EEM.Evaluation.AmorisationTime.Unknown", "unbekannt");
                } else {
                    // Years are shown with at most one decimal, and the singular word is chosen
                    // only when that text is exactly "1". For example, 0.96 prints "1 Jahr" while
                    // 2.34 prints "2.3 Jahre", with the decimal separator taken from the current
                    // culture.
                    tzs = years.ToString("0.#") + " " + (years.ToString("0.#") == "1" ? 
                        ELoc.Get("EEM.Evaluation.AmorisationTime.Year", "Jahr") : ELoc.Get("EEM.Evaluation.AmorisationTime.Years", "Jahre"));
                }

                RpTableRow row = tab.AddRow(ELoc.Get("EEM.Evaluation.AmorisationTime", "Amortisationszeit:"), tzs);
                // Both cells of the amortisation row get the shared bold 12 pt style.
                row[0].Style = row[1].Style = BoldCellStyle;
            }

            if (mitOekonomie) {
                rep.AddHeadline(ELoc.Get("DBApp.PrintDB.FurtherEconomyResults", "Weitere Ergebnisse zur Wirtschaftlichkeit"), RpHeadlineType.Head1);
                rep.AddHeadline(ELoc.Get("DBApp.PrintDB.TableTitle", "Kosten- und Kapitalentwicklung"), RpHeadlineType.Head3);

                // Eight columns summing to 180: year, energy cost saving, calculatory interest,
                // equity share, loan interest, remaining debt, tax saving and capital payback.
                // Each entry of extEconomyResults becomes one row.
                RpItemTable tab = rep.AddTable("Wirtschaft22", RpTableType.NonFixed);
                tab.SetColumns(new RpTableColumn(16.0, ContentAlignment.TopRight), new RpTableColumn(24.0, ContentAlignment.TopRight), new RpTableColumn(24.0, ContentAlignment.TopRight)
                    , new RpTableColumn(24.0, ContentAlignment.TopRight), new RpTableColumn(20.0, ContentAlignment.TopRight), new RpTableColumn(24.0, ContentAlignment.TopRight)
                    , new RpTableColumn(24.0, ContentAlignment.TopRight), new RpTableColumn(24.0, ContentAlignment.TopRight));
                tab.NumHeaderRow = 1;
                tab.AddRow(ELoc.Get("DBApp.PrintDB.Table.Year", "Jahr"), ELoc.Get("DBApp.PrintDB.Table.EnergyCostSavings", "Einsparung\nEnergie-\nkosten"), ELoc.Get("DBApp.PrintDB.Table.CalculatoryInterestRate", "kalkul.\nZinsen"), ELoc.Get("DBApp.PrintDB.Table.EquityPart", "Anteil\nEigen-\nkapital")
                    , ELoc.Get("DBApp.PrintDB.Table.Interest", "Zinsen"), ELoc.Get("DBApp.PrintDB.Table.RemainderOfDebt", "Rest-\nschuld"), ELoc.Get("DBApp.PrintDB.Table.TaxSaving", "Steuer-\nersparnis"), ELoc.Get("DBApp.PrintDB.Table.RefluxOfCapital", "Kapital-\nrück-\nfluss"));

                // cnt starts at -1 and is pre-incremented, so the first result gets the start
                // label and the following ones 1, 2, 3 and so on. An empty result list prints only
                // the header row.
                int cnt = -1;
                foreach (ExtendedEconomicsResults results in eem.extEconomyResults) {
                    string yearstr;
                    if (++cnt == 0)
                        yearstr = ELoc.Get("DBApp.PrintDB.Table.FirstYear", "Anfang");
                    else
                        yearstr = cnt.ToString();
                    tab.AddRow(yearstr, results.energyCostSavings.ToString("N0"), results.calculatoryInterest.ToString("N0"), results.equity.ToString("N0")
                        , results.loanInterest.ToString("N0"), results.loanRestAmount.ToString("N0"), results.deduction.ToString("N0"), results.payback.ToString("N0"));
                }

                // The chart shows the same result list as three column series and marks the first
                // year that reaches amortisation.
                rep.AddHeadline(ELoc.Get("DBApp.PrintDB.GraphicsTitle", "Grafische Darstellung"), RpHeadlineType.Head1);

                RpChart chart = new RpChart();
                chart.Height = 130.0;
                chart.Type = RpChartType.Columns;
                chart.Show3D = true;
                chart.ShowLegend = true;

                // Series colours use alpha 200, so the 3D columns are partly transparent.
                RpChartSeries serPayback = chart.AddSeries(ELoc.Get("DBApp.PrintDB.Chart.RefluxOfCapital", "Kapitalrückfluss"));
                serPayback.Color = Color.FromArgb(200, Color.Red);
                RpChartSeries serLoanRest = chart.AddSeries(ELoc.Get("DBApp.PrintDB.Chart.RemainderOfDebt", "Restschuld"));
                serLoanRest.Color = Color.FromArgb(200, Color.Blue);
                RpChartSeries serEquity = chart.AddSeries(ELoc.Get("DBApp.PrintDB.Chart.Equity", "Eigenkapital"));
                serEquity.Color = Color.FromArgb(200, Color.Green);

                // maxAmount and minAmount start at 0, so the computed axis range always includes
                // zero, even when all values share one sign.
                int pointNo = -1;
                double maxAmount = 0.0;
                double minAmount = 0.0;
                bool amortisationFound = false;

                foreach (ExtendedEconomicsResults results in eem.extEconomyResults) {
                    ++pointNo;
                    // The first result whose payback exceeds the remaining debt is the
                    // amortisation year, and all three of its points are drawn in yellow.
                    // amortisationFound keeps every later year in the normal colours. For example,
                    // paybacks -8,000, -2,000 and 3,000 against debts 6,000, 4,000 and 2,000 mark
                    // the third year.
                    if (results.payback - results.loanRestAmount > 0 && !amortisationFound) {
                        amortisationFound = true;
                        serPayback.AddPointY(results.payback).Color = Color.FromArgb(200, Color.Yellow);
                        serLoanRest.AddPointY(results.loanRestAmount).Color = Color.FromArgb(200, Color.Yellow);
                        serEquity.AddPointY(results.equity).Color = Color.FromArgb(200, Color.Yellow);
                    } else {
                        serPayback.AddPointY(results.payback);
                        serLoanRest.AddPointY(results.loanRestAmount);
                        serEquity.AddPointY(results.equity);
                    }
                    maxAmount = Math.Max(maxAmount, results.payback);
                    maxAmount = Math.Max(maxAmount, results.loanRestAmount);
                    maxAmount = Math.Max(maxAmount, results.equity);

                    minAmount = Math.Min(minAmount, results.payback);
                    minAmount = Math.Min(minAmount, results.loanRestAmount);
                    minAmount = Math.Min(minAmount, results.equity);
                }

                // Axis scaling runs only when some value is positive. Otherwise the chart keeps
                // its own axis settings.
                if (maxAmount > 0) {
                    chart.YAxisMargin = false;
                    chart.YAxisMaximum = maxAmount;

                    // The tick step starts at the power of ten at or below the maximum and is
                    // halved until the maximum spans at least four steps; YAxisMaximum still holds
                    // maxAmount here. For example, 23,500 gives log 4.37 and a step of 10,000,
                    // ratio 2.35, then a step of 5,000, ratio 4.7, and the loop ends.
                    double log = Math.Log10(maxAmount);
                    double div = Math.Pow(10.0, Math.Truncate(log));
                    while (chart.YAxisMaximum / div < 4.0)
                        div /= 2.0;

                    // Rounds the top up to the next full step above the maximum: trunc(23,500 /
                    // 5,000) + 1 = 5 steps gives 25,000. An exact multiple such as 20,000 with a
                    // step of 5,000 also rises to 25,000.
                    chart.YAxisMaximum = (Math.Truncate(maxAmount / div) + 1) * div;
                    // A negative minimum is pushed down past the next step: -12,000 with a step of
                    // 5,000 gives -trunc(2.4 + 1) × 5,000 = -15,000. A non-negative minimum keeps
                    // the axis bottom at zero.
                    chart.YAxisMinimum = minAmount >= 0 ? 0 : -Math.Truncate(-minAmount / div + 1) * div;
                    chart.YAxisMajorTickMark = div;
                }
                chart.SetXAxisTitle(ELoc.Get("EEM.Evaluation.AmorisationTime.Years", "Jahre"));
                chart.SetYAxisTitle(ELoc.Get("DBApp.Print.Amount", "Betrag") + " [€]");

                chart.BackColor = Color.White;
                chart.ColumnPointWidth = 0.6;
                chart.ColumnXAngle = 20;
                chart.ColumnYAngle = 20;
                chart.ColumnRightAngleAxes = false;
                // An empty yellow series is added only to get a legend entry naming the
                // amortisation period, because the highlighted points have no legend text of their
                // own.
                if (amortisationFound) {
                    RpChartSeries serLegend = chart.AddSeries();
                    serLegend.Color = Color.Yellow;
                    serLegend.Name = ELoc.Get("DBApp.Print.AmortisationPeriod", "Amortisationszeit");
                }

                rep.AddChart(chart);

                // The printed program name is inserted into the hint text with string.Format. A
                // text without a {0} placeholder is returned without the name.
                string hintText = string.Format(ELoc.Get("DBApp.PrintDB.HintText", "Der {0} ist eine Beratungssoftware in Anlehnung an das Berechnungsverfahren der Energieeinsparverordnung.\nEr verdeutlicht bauteilbezogene Energieeinsparpotentiale durch innovative Wärmeschutzmaßnahmen im Bereich der Transmissionswärmeverluste.\nEine konkrete Planung und Gesamtbilanzierung einer Sanierungsmaßnahme muss zusätzlich von einem Fachmann (Architekt, Bauingenieur, Energieberater) durchgeführt werden.\nDiese überschlägige Berechnung ersetzt nicht den Nachweis gemäß EnEV und den Energie-Gebäudepass."), DBApplication.printProgramName);
                RpItemText text = rep.AddText("|" + ELoc.Get("DBApp.PrintDB.Comment", "Erläuterung:") + "|B\n" + ELoc.Get("DBApp.PrintDB.CommentText", "Der Kapitalrückfluss wird anfangs als negativer Betrag mit der um die Zuschüsse verminderten Investitionssumme angesetzt. Er wird jährlich um die Kosteneinsparungen erhöht.\nAmortisationszeit:\nAm Ende des Jahres, in dem der kumulierte Kapitalrückfluss die Restschuld übersteigt, gilt die Investition als amortisiert."), true);
                // Line breaks in the explanation item are changed to CR LF after the item is
                // created. The hint item below is added without this step.
                text.Text.Text = text.Text.Text.Replace("\n", "\r\n");

                text = rep.AddText("|" + ELoc.Get("DBApp.PrintDB.Hint", "Hinweis:") + "|B\n" + hintText, true);
            }

            //Disclaimer hinzufügen:
            if (DBApplication.showDisclaimer) {
                // Disclaimer and contact data depend on application-wide settings rather than on
                // DoPrint's flags, so they follow whichever sections were chosen.
                PrintDisclaimer(rep);
            }
            
            //Kontaktdaten hinzufügen:
            var contactData = eem.eContactData;
            // Contact data is printed only when all three conditions hold. A null eContactData or
            // a false showAddress leaves it out.
            if (DBApplication.showContactData && contactData != null && contactData.showAddress) {
                PrintContactData(contactData);
            }
        }

        /// <summary>
        /// Writes name, company, street and city as single-cell rows in a fixed 100-wide column,
        /// then a blank spacer row. Label and value rows for telephone, fax and e-mail follow only
        /// when those are non-empty.
        /// </summary>
        private void PrintContactData(EEM.EContactData contactData) {
            rep.AddHeadline("Kontaktdaten", RpHeadlineType.Head2);
            RpItemTable table = rep.AddTable("Kontaktdaten");
            // Inner borders are removed, so the block reads as an address rather than a grid.
            table.TableStyle.SetBorder(RpBorderType.AllInner, RpBorder.NoBorder);
            table.SetColumns(new RpTableColumn(30, ContentAlignment.TopLeft, RpSizeType.Auto), new RpTableColumn(150, ContentAlignment.TopLeft, RpSizeType.Auto));
            table.AddRow(contactData.nameOfCreator).SetColumns(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
            table.AddRow(contactData.company).SetColumns(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
            table.AddRow(contactData.addressStreet).SetColumns(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
            table.AddRow(contactData.addressCity).SetColumns(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
            table.AddRow(" ").SetColumns(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
            if (!string.IsNullOrEmpty(contactData.telephone)) {
                table.AddRow("Telefon:", contactData.telephone);
            }
            if (!string.IsNullOrEmpty(contactData.telefax)) {
                table.AddRow("Fax:", contactData.telefax);
            }
            if (!string.IsNullOrEmpty(contactData.eMail)) {
                table.AddRow("E-Mail:", contactData.eMail);
            }
        }

        /// <summary>
        /// Appends the disclaimer heading and DBApplication.disclaimerText as one text item
        /// starting on a new page. It uses only the given Reporting, so no instance or Init is
        /// needed.
        /// </summary>
        internal static void PrintDisclaimer(Reporting reporting) {
            string hintText = ELoc.Get("DBApp.PrintDB.Disclaimer", "Rechtlicher Hinweis:") + "|B\n" + DBApp.DBApplication.disclaimerText;
            RpItemText text = reporting.AddText("|" + hintText, true);
            text.NewPage = true;
        }

        /// <summary>
        /// Only sets up the header and footer, and requires rep to be assigned first.
        /// </summary>
        void Init() {
            MakeHeaderFooter();
        }

        void MakeHeaderFooter() {
            // Header and footer are enabled on every page, the first one included.
            rep.PrintHeaderFooterOnFirstPage = true;
            rep.PrintPageHeader = rep.PrintPageFooter = true;
            
            string rtfStr1 = ConvertToRTF(DBApplication.printSubTitle);
            string rtfStr2 = ConvertToRTF(DBApplication.printTitle);
            // Builds an RTF header using code page 1252 and Arial. The title is at \fs40 (20 pt)
            // and the subtitle follows in the next paragraph at \fs24 (12 pt). Both strings go
            // through ConvertToRTF first, so their line breaks and umlauts become RTF.
            string rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1031{\fonttbl{\f0\fswiss\fcharset0 Arial;}}\viewkind4\uc1\pard\f0\fs40 " + rtfStr2 + @"\par\fs24 " + rtfStr1 + @"\fs20\par}";
            rep.PageHeaderText = new RpContentText(rtf, true);
            rep.PageHeaderHeight = DBApplication.printHeaderHeight;

            // A logo file in the application's startup folder is preferred. If no file name is
            // configured or the file does not exist, the built-in printLogo bitmap is used, with
            // the configured height in both cases.
            if (DBApplication.printLogoFilename != null && File.Exists(Path.Combine(System.Windows.Forms.Application.StartupPath, DBApplication.printLogoFilename)))
                rep.PageHeaderLogo = new RpContentImage(Path.Combine(System.Windows.Forms.Application.StartupPath, DBApplication.printLogoFilename), 0, (int)DBApplication.printLogoHeight, RpImageSizeType.AutoSize);
            else
                rep.PageHeaderLogo = new RpContentImage(DBApplication.printLogo, 0, (int)DBApplication.printLogoHeight, RpImageSizeType.AutoSize);

            // The left footer shows today's date in the current culture's short format only when
            // showDateOnOutput is set. Otherwise it holds empty text.
            rep.PageFooterTextLeft = new RpContentText(DBApplication.showDateOnOutput ? DateTime.Today.ToShortDateString() : "");

        }

        /// <summary>
        /// Prepares plain text for the RTF header. Null becomes empty, each newline becomes a
        /// paragraph break, and the German umlauts and ß become RTF hex escapes matching code page
        /// 1252. All other characters pass through unchanged.
        /// </summary>
        static string ConvertToRTF(string inString) {
            if (inString == null)
                inString = "";
            return inString.Replace("\n", "\\par ").
                Replace("ä", "\\'e4").Replace("ö", "\\'f6").Replace("ü", "\\'fc").Replace("ß", "\\'df").
                Replace("Ä", "\\'c4").Replace("Ö", "\\'d6").Replace("Ü", "\\'dc");
        }

        /// <summary>
        /// Prints one construction on its own. A fresh PrintDB gets the given report and its header
        /// and footer. It then prints the name, the U-value computed from Rsi and Rse with the
        /// module's heat-flux direction, a note giving both resistances and a blank line, and
        /// finally the construction in single mode without a title.
        /// </summary>
        internal static void PrintConstruction(Reporting reporting, EConstruction constr, double Rsi, double Rse) {
            PrintDB printDB = new PrintDB();
            printDB.rep = reporting;
            printDB.Init();

            // This computed U-value is printed in the text, while the construction call below
            // receives the construction's stored uValue field.
            double uValue = constr.CalculateUValue(Rsi, Rse, DBModule.HeatFluxDirection, false);

            printDB.rep.AddHeadline(ELoc.Get("DBModule.FormConstr.Construction", "Konstruktion"), RpHeadlineType.Head1);
            printDB.rep.AddText("|" + constr.name + "|B", true);
            RpItemText rit = printDB.rep.AddText(string.Format("U-Wert: {0:N3} W/(m|2|HK)", uValue), true);
            rit.Style.FontStyle = FontStyle.Bold;
            rit.Style.FontSizePt = 11;
            printDB.rep.AddText(string.Format("(berechnet mit R|si|D = {0:N2} m|2|HK/W und R|se|D = {1:N2} m|2|HK/W)", Rsi, Rse), true).UpperDistance = 0;
            printDB.rep.AddText("");
            printDB.PrintConstruction(constr, null, constr.uValue, true, Rsi, Rse);
        }

        /// <summary>
        /// Starts like the static PrintConstruction, but puts the name in a level-2 headline. Layer
        /// tables and criteria from PrintWTAData follow, then the evaluation diagram from
        /// PrintWTAEvaluationGraphics, each on a new page. The instance serves only for Init, and
        /// the later parts write straight to reporting.
        /// </summary>
        internal static void PrintConstructionWELMEDEX(Reporting reporting, EConstruction construction, double Rsi, double Rse) {
            PrintDB printDB = new PrintDB() { rep = reporting };
            printDB.Init();

            double uValue = construction.CalculateUValue(Rsi, Rse, DBModule.HeatFluxDirection, false);

            printDB.rep.AddHeadline(string.Format("Konstruktionsname: {0}", construction.name), RpHeadlineType.Head2);
            RpItemText rit = printDB.rep.AddText(string.Format("U-Wert: {0:N3} W/(m|2|HK)", uValue), true);

            rit.Style.FontStyle = FontStyle.Bold;
            rit.Style.FontSizePt = 11;
            printDB.rep.AddText(string.Format("(berechnet mit R|si|D = {0:N2} m|2|HK/W und R|se|D = {1:N2} m|2|HK/W)", Rsi, Rse), true).UpperDistance = 0;
            printDB.rep.AddText("");
            PrintConstructionDataWELMEDEX(reporting, construction);
            PrintWTAData(reporting, construction);
            PrintWTAEvaluationGraphics(reporting, construction);
        }

        /// <summary>
        /// Prints the moisture-protection proof per WTA 6-4 on a new page. It contains layer tables
        /// with R and sd values, the minimum and further criteria tables, the DIN 4108-2 minimum
        /// insulation table and the notes on subsurface absorbency.
        /// </summary>
        private static void PrintWTAData(Reporting reporting, EConstruction construction)
        {
            reporting.NewPage();
            reporting.AddHeadline("Feuchteschutznachweis nach WTA 6-4", RpHeadlineType.Head2);

            // Local helper that prints one layer table with a bold sum row. With true it lists
            // layers numbered below innermostLayerNo as the inner build-up, and with false those
            // from innermostLayerNo upward as the masonry.
            Action<bool> constructionTable = (innerLayers) =>
            {
                reporting.AddHeadline(innerLayers ? "Innerer Aufbau" : "Aufbau Mauerwerk", RpHeadlineType.Head3);
                RpItemTable table = reporting.AddTable(innerLayers ? "Konstruktion - Innerer Aufbau" : "Konstruktion - Aufbau Mauerwerk", RpTableType.NonFixed);
                table.AddColumn(new RpTableColumn(20, ContentAlignment.TopRight, RpSizeType.Fixed));
                table.AddColumn(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
                table.AddColumn(new RpTableColumn(30, ContentAlignment.TopRight, RpSizeType.Fixed));
                table.AddColumn(new RpTableColumn(30, ContentAlignment.TopRight, RpSizeType.Fixed));
                table.NumHeaderRow = 1;
                table.AddRow("Schicht", "Material", "R-Wert [m²K/W]", new RpContentText("s|d|D-Wert [m]", true));

                // Only entries with posInLayer 1 are listed. An empty selection prints just the
                // header and a sum row of zeros.
                IEnumerable<EConstructionLayer> layers = construction.layerList.Where(l => (innerLayers ? l.layerNo < construction.innermostLayerNo : l.layerNo >= construction.innermostLayerNo) && l.posInLayer == 1);
                double sumR = 0.0;
                double sumSd = 0.0;
                string r = "0.00#";
                string sd = "0.0##";
                foreach (EConstructionLayer layer in layers)
                {
                    // R values are taken with heat flux direction up, independent of the module's
                    // direction used for the U-value.
                    double R = EConstruction.GetRValueOfLayer(layer, HeatFluxDirection.Up);
                    double Sd = construction.GetSdValueOfLayer(layer);
                    table.AddRow(layer.layerNo.ToString("N0"), layer.material != null ? layer.material.name : "", R.ToString(r), Sd.ToString(sd));
                    sumR += R;
                    sumSd += Sd;
                }

                // The sum row has three cells for four columns. The label cell spans two columns,
                // so the sums sit under the R and sd columns, and it is left-aligned with all
                // three cells bold.
                RpTableRow sumRow = table.AddRow("Summe:", sumR.ToString(r), sumSd.ToString(sd));
                sumRow.Cells[0].ColSpan = 2;
                sumRow.Cells[0].Style.FontStyle = FontStyle.Bold;
                sumRow.Cells[0].Style.Alignment = ContentAlignment.TopLeft;
                sumRow.Cells[1].Style.FontStyle = FontStyle.Bold;
                sumRow.Cells[2].Style.FontStyle = FontStyle.Bold;
            };
            // The inner build-up table is printed only when innermostLayerNo is above 1. The
            // masonry table is always printed.
            if (construction.innermostLayerNo > 1)
            {
                constructionTable(true);
            }
            constructionTable(false);

            reporting.AddHeadline("Mindestkriterien nach DIN 4108-3 und WTA 6-4", RpHeadlineType.Head3);

            // Maps a check to one of three texts. Unchecked gives the "not checked" text whatever
            // the condition; otherwise the text is yes or no.
            Func<bool, bool, string> booleanToString = (isChecked, condition) => 
            {
                return !isChecked ? "nicht geprüft" : (condition ? "ja" : "nein");
            };

            // Criteria table with columns for description, result and comment. The last row is
            // computed by DBTools and always counts as checked, with an empty comment.
            RpItemTable criteriaTable = reporting.AddTable("Mindestkriterien nach DIN 4108-3 und WTA 6-4", RpTableType.PageFit);
            criteriaTable.SetColumns(new RpTableColumn(120, ContentAlignment.TopLeft, RpSizeType.Fixed),
                new RpTableColumn(60, ContentAlignment.TopCenter, RpSizeType.Fixed),
                new RpTableColumn(120, ContentAlignment.TopLeft, RpSizeType.Fixed));
            criteriaTable.NumHeaderRow = 1;
            criteriaTable.AddRow("Bezeichnung", "Anforderung erfüllt", "Kommentar");
            criteriaTable.AddRow("Wände ohne Schlagregenbeanspruchung, d.h. kein Feuchteeintrag aus Schlagregen (konstruktiver Schlagregenschutz oder wasserab-weisende Fassadenoberfläche gemäß WTA-Merkblatt 6-5)", booleanToString(construction.requirementWTABasic1IsChecked, construction.requirementWTABasic1), construction.requirementWTABasic1Comment);
            criteriaTable.AddRow("Luftdichtigkeit nach DIN 4108-7", booleanToString(construction.requirementWTABasic2IsChecked, construction.requirementWTABasic2), construction.requirementWTABasic2Comment);
            criteriaTable.AddRow("Nicht klimatisierte Wohn- und wohnähnlich genutzte Räume; Innenklima bei normaler Feuchtelast gemäß WTA-Merkblatt 6-2 (oder geringer)", booleanToString(construction.requirementWTABasic3IsChecked, construction.requirementWTABasic3), construction.requirementWTABasic3Comment);
            criteriaTable.AddRow("Mindestwärmeschutz nach DIN 4108-2  Außenwand R >= 1,20 m²K/W", booleanToString(true, DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(construction)), "");
            // The comment column is dropped only when all three user comments are empty. The
            // computed fourth row never contributes one.
            if (String.IsNullOrEmpty(construction.requirementWTABasic1Comment) && String.IsNullOrEmpty(construction.requirementWTABasic2Comment) && String.IsNullOrEmpty(construction.requirementWTABasic3Comment))
            {
                criteriaTable.RemoveLastColumn();
            }

            reporting.AddHeadline("Weitere Kriterien WTA 6-4", RpHeadlineType.Head3);

            criteriaTable = reporting.AddTable("Weitere Kriterien WTA 6-4", RpTableType.PageFit);
            criteriaTable.SetColumns(new RpTableColumn(120, ContentAlignment.TopLeft, RpSizeType.Fixed),
                new RpTableColumn(60, ContentAlignment.TopCenter, RpSizeType.Fixed),
                new RpTableColumn(120, ContentAlignment.TopLeft, RpSizeType.Fixed));
            criteriaTable.NumHeaderRow = 1;
            criteriaTable.AddRow("Bezeichnung", "Anforderung erfüllt", "Kommentar");
            criteriaTable.AddRow("Jahresmitteltemperatur > 7 °C (Höhe über NN < 600 m)", booleanToString(construction.requirementWTAExtended1IsChecked, construction.requirementWTAExtended1), construction.requirementWTAExtended1Comment);
            criteriaTable.AddRow("Kein erdberührtes Bauteil", booleanToString(construction.requirementWTAExtended2IsChecked, construction.requirementWTAExtended2), construction.requirementWTAExtended2Comment);
            criteriaTable.AddRow("Die ehemalige Bestandswand und die verwendeten Materialien müssen feuchtebeständig sein (bis zu 95% rel. LF)", booleanToString(construction.requirementWTAExtended3IsChecked, construction.requirementWTAExtended3), construction.requirementWTAExtended3Comment);
            criteriaTable.AddRow("Mindestwert Mauerwerk R >= 0,40 m²K/W", booleanToString(true, DBTools.ConstructionsPage.MindestwaermeschutzMauerwerkFulfilled(construction)), "");
            // Same rule for the further criteria: the column goes when all three extended comments
            // are empty.
            if (String.IsNullOrEmpty(construction.requirementWTAExtended1Comment) && String.IsNullOrEmpty(construction.requirementWTAExtended2Comment) && String.IsNullOrEmpty(construction.requirementWTAExtended3Comment))
            {
                criteriaTable.RemoveLastColumn();
            }
            
            reporting.AddHeadline("Mindestwärmeschutz nach DIN 4108-2", RpHeadlineType.Head3);

            // Minimum insulation table with three header rows. Removing selected top and bottom
            // borders makes them look like one header block, and in the first two rows the third
            // cell spans both R columns.
            criteriaTable = reporting.AddTable("Mindestwärmeschutz nach DIN 4108-2", RpTableType.PageFit);
            criteriaTable.SetColumns(new RpTableColumn(75, ContentAlignment.TopLeft, RpSizeType.Fixed),
                new RpTableColumn(35, ContentAlignment.TopCenter, RpSizeType.Fixed),
                new RpTableColumn(35, ContentAlignment.TopCenter, RpSizeType.Fixed),
                new RpTableColumn(35, ContentAlignment.TopCenter, RpSizeType.Fixed));
            criteriaTable.NumHeaderRow = 3;

            RpTableRow row1 = criteriaTable.AddRow("Bezeichnung", "Anforderung", "Wärmedurchlass-");
            row1.Cells[2].ColSpan = 2;
            row1.Cells[0].Style.BottomBorder = row1.Cells[1].Style.BottomBorder = row1.Cells[2].Style.BottomBorder = RpBorder.NoBorder;
            RpTableRow row2 = criteriaTable.AddRow("", "erfüllt", "widerstand R [m²K/W]");
            row2.Cells[2].ColSpan = 2;
            row2.Cells[0].Style.TopBorder = row2.Cells[0].Style.BottomBorder = RpBorder.NoBorder;
            row2.Cells[1].Style.TopBorder = row2.Cells[1].Style.BottomBorder = RpBorder.NoBorder;
            row2.Cells[2].Style.TopBorder = row2.Cells[2].Style.BottomBorder = RpBorder.NoBorder;
            RpTableRow row3 = criteriaTable.AddRow("", "", "Ist-Wert", "Mindestwert");
            row3.Cells[0].Style.TopBorder = row3.Cells[1].Style.TopBorder = row3.Cells[2].Style.TopBorder = row3.Cells[3].Style.TopBorder = RpBorder.NoBorder;
            // Actual R values are rounded to two places and printed beside the fixed minima 1.20
            // for the whole wall and 0.40 for the masonry, matching the criteria texts above. The
            // pass or fail text comes from DBTools.
            criteriaTable.AddRow(construction.name, booleanToString(true, DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(construction)), Math.Round(construction.TotalRValueUnrounded, 2).ToString("N2"), 1.2.ToString("N2"));
            criteriaTable.AddRow("Mauerwerk", booleanToString(true, DBTools.ConstructionsPage.MindestwaermeschutzMauerwerkFulfilled(construction)), Math.Round(construction.BrickWallRValue, 2).ToString("N2"), 0.4.ToString("N2"));

            //Saugfähigkeit des ehemaligen Untergrundes

            reporting.AddHeadline(String.Format("Untergrund: {0}", ESelectChoice.GetStringFromChoice(DBTools.ConstructionsPage.SubSurfaceTypeChoices, construction.SubsurfaceType)), true, RpHeadlineType.Head3);
            // Fixed texts describe good and poor absorbency of the subsurface, and the user's
            // absorbency comment is added below only when it is non-empty.
            reporting.AddText("Bei der Ermittlung der Saugfähigkeit des Untergrundes werden die obersten 10 mm der ehem. Wandinnenseite betrachtet.");
            reporting.AddText("Gut saugender Untergrund: z.B. Kalkputz, weich gebrannter Ziegel u.a. w > 1,0 kg/(m|2|Hh|1/2|H)", true).UpperDistance = 10;
            reporting.AddText("Schlecht saugender Untergrund: z.B. Beton, glasierter Ziegel u.a. w < 0,2 kg/(m|2|Hh|1/2|H)", true);
            
            if (!String.IsNullOrEmpty(construction.commentWTAAbsorbent))
            {
                reporting.AddText(construction.commentWTAAbsorbent).UpperDistance = 10;
            }
        }

        /// <summary>
        /// Renders the WTA evaluation diagram offscreen into a bitmap on a new page. Then it adds a
        /// traffic-light image for the construction's WTA colour, the matching message if any and
        /// the user's result comment.
        /// </summary>
        private static void PrintWTAEvaluationGraphics(Reporting reporting, EConstruction construction) 
        {
            reporting.NewPage();
            reporting.AddHeadline("Bewertung nach WTA 6-4", RpHeadlineType.Head2);

           
            // The panel is never shown on screen. It is initialised and the construction's point
            // is drawn in print mode before the panel is sized to 2000 by 1250 for rendering.
            DrawingPanel panel = new DrawingPanel();
            DBTools.ConstructionsPage.InitDrawingPanelWTA(panel);            
            DBTools.ConstructionsPage.DrawDotWTA(panel, construction, DetailsPageShowMode.Print);

            panel.BackColor = Color.White;
            panel.ForeColor = Color.Black;
            panel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            panel.Width = 2000;
            panel.Height = 1250;
            // Font size is 28 divided by the saved auto-scale factor, times 0.8. A factor of 1
            // gives 22.4 and a factor of 1.25 gives 17.92.
            panel.SetCaptionFont(new Font(panel.Font.FontFamily, 28f / DBModule.SavedAutoScaleFactor * 0.8f));
            panel.LegendFont = new Font(panel.LegendFont.FontFamily, 28f / DBModule.SavedAutoScaleFactor * 0.8f);
            panel.leftMargin = 70;
            panel.rightMargin = 20;
            panel.topMargin = 50;
            panel.bottomMargin = 150;

            // Any exception from ToBitmap leaves img null. A notice text then replaces the image
            // and the report carries on.
            Image img = null;
            try
            {
                img = panel.ToBitmap();
            }
            catch (Exception)
            {
            }

            if (img != null)
            {
                // The image is shrunk to fit the maximum report width, and NewPage is false, so it
                // follows the headline without a page break.
                var item = reporting.AddImage(img, Reporting.MaximumWidth, 0, RpImageSizeType.ShrinkToFit, true);
                item.UpperDistance = 0;
                item.NewPage = false;
                item.NoPageFeedAfter = false;
            }
            else
            {
                ((RpItemBase)reporting.AddText("Die grafische Darstellung konnte aufgrund mangelnder Systemressourcen nicht erstellt werden!")).UpperDistance = 5;
            }
            // The colour from GetWTAColor selects both the traffic-light image, added 30 wide, and
            // the message text. An empty message adds nothing.
            var wtaColor = DBTools.ConstructionsPage.GetWTAColor(construction);
            reporting.AddImage(DBTools.ConstructionsPage.GetAmpelImage(wtaColor, true), 30, 0, RpImageSizeType.ShrinkToFit, false);
            string message = DBTools.ConstructionsPage.GetWTAMessageFromColor(wtaColor, construction);
            if (!String.IsNullOrEmpty(message))
            {
                ((RpItemBase)reporting.AddText(message)).UpperDistance = 10;
            }

            if (!String.IsNullOrEmpty(construction.commentWTAEvaluation)) {
                reporting.AddHeadline("Ergebniskommentar", RpHeadlineType.Head3);
                reporting.AddText(construction.commentWTAEvaluation);
            }
        }

        /// <summary>
        /// Appends the legal notes on a new page. Each of the three parts has a level-3 headline
        /// and a fixed German text: calculation service, no advisory contract and exclusion of
        /// liability. The product name and application version are inserted into these texts.
        /// </summary>
        public static void PrintDisclaimerWELMEDEX(Reporting reporting)
        {
            // The product name is read from the running Windows Forms application, not from
            // DBApplication settings.
            string programTitle = System.Windows.Forms.Application.ProductName;
            reporting.NewPage();

            reporting.AddHeadline("Rechenservice:", RpHeadlineType.Head3);
            reporting.AddText(@"Dieser Bericht wurde mit dem im Internet frei zugänglichen Rechenprogramm „" +
                programTitle + " " + DBApplication.ApplicationVersion + "“ erstellt. Dieses Tool steht auf der Website www.welmedex.example zum Download kostenfrei zur Verfügung.");
            reporting.AddHeadline("Kein Auskunftsvertrag:", RpHeadlineType.Head3);
            reporting.AddText(@"Durch die Benutzung der „" +
                programTitle + @"“ kommt kein Vertrag – auch kein Auskunfts- oder Beratungsvertrag – zwischen dem Nutzer der „" +
                programTitle + @"“ und dem Betreiber dieses Programms oder solchen Unternehmen zustande, für deren Produkte die „" +
                programTitle + @"“ genutzt wird.");
            reporting.AddHeadline("Haftungsausschluss:", RpHeadlineType.Head3);
            reporting.AddText(@"Die „" +
                programTitle + @"“ wurde sorgfältig programmiert und die Produktdaten wurden sorgfältig und nach bestem Wissen und Gewissen zusammengestellt. Dennoch ist jede Haftung für Schäden (z.B. eine fehlerhafte Planung) ausgeschlossen, die durch Verwendung von Rechenergebnissen oder von Daten oder Informationen aus diesem Programm verursacht werden, auch gegenüber Dritten. Der Haftungsausschluss gilt nicht für Schäden aus der Verletzung von Leben, Körper oder Gesundheit sowie für Schäden, die aus einer vorsätzlichen oder grob fahrlässigen Pflichtverletzung des Beispielverbands e.V. (WELMEDEX) oder vorsätzlichen oder grobfahrlässigen Pflichtverletzung seiner gesetzlichen Vertreter oder Erfüllungsgehilfen beruhen.");
            reporting.AddText(@"Dies ist erst eine vorläufige (beta) Version und noch in der Testphase.");
            
        }

  
    }
}
