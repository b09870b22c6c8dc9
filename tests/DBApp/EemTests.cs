/*
 * Tests the energy-saving project model EEM on a copy of the shipped databases: U-values and
 * yearly savings of each craft, amortisation and the yearly economics table, saving, resetting and
 * reloading a project file, and reuse of the output dialog. SetUp copies the databases into a temp
 * folder and switches the thread to de-DE, because area formulas such as "12,5 * 8" and the
 * expected texts use a decimal comma. TearDown restores the culture, empties the construction and
 * material caches and deletes the copy. Helpers build materials and constructions in memory and
 * areas from formula rows. MakeProject builds the project that the calculation, file and report
 * tests start from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using NUnit.Framework;

using ZENTEFEN;
using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Tests.Database;
using ZENTEFEN.UI.Tools;

namespace DBApp.Tests
{
    /// <summary>
    /// The energy-saving project: crafts with old and new construction, heating system, economics,
    /// .eedb files and the output dialog; on a copy of the shipped database, numbers in German notation.
    /// </summary>
    [TestFixture]
    public partial class EemTests
    {
        /// <summary>
        /// Holds the copied databases and also receives the project and report files that the tests
        /// write.
        /// </summary>
        string dir;
        CultureInfo savedCulture;

        [SetUp]
        public void SetUp()
        {
            // Copy returns the folder; its two out values are not needed here.
            dir = ShippedDatabases.Copy("dbapp_eem_", out _, out _);
            savedCulture = Thread.CurrentThread.CurrentCulture;
            // The culture is set on the thread before any formula is parsed or any number is
            // formatted.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        }

        [TearDown]
        public void TearDown()
        {
            Thread.CurrentThread.CurrentCulture = savedCulture;
            // Only constructions and materials are emptied, the entities these tests read with
            // GetConstructionFromDB.
            DBTools.EmptyCache(Entities.Constructions);
            DBTools.EmptyCache(Entities.Materials);
            ShippedDatabases.Delete(dir);
        }

        static EMaterial Material(string name, double lambda)
        {
            // Only name and lambda vary; the remaining properties get fixed values, and the
            // U-value formulas in the tests use only thickness and lambda.
            return new EMaterial { name = name, lambda = lambda, rho = 1500, c = 1.0, mueMin = 10, mueMax = 10, colorId = 1 };
        }

        /// <summary>
        /// Layers alternate material and thickness in millimetres, and the pair at index i becomes
        /// layer i / 2 + 1 at position 1. (m1, 15.0, m2, 365.0) gives layers 1 and 2. Thicknesses
        /// must be double literals, since unboxing an int with (double) throws
        /// InvalidCastException.
        /// </summary>
        static EConstruction Construction(string name, params object[] layers)
        {
            EConstruction c = new EConstruction { name = name };
            for (int i = 0; i < layers.Length; i += 2)
                c.layerList.Add(new EConstructionLayer { layerNo = i / 2 + 1, posInLayer = 1, material = (EMaterial)layers[i], thickness = (double)layers[i + 1], name = ((EMaterial)layers[i]).name });
            return c;
        }

        /// <summary>old wall: lime plaster 15 mm (0.70), solid brick 365 mm (0.75), render 20 mm (1.00)</summary>
        static EConstruction OldWall()
        {
            return Construction("Vollziegel 365 mm, verputzt", Material("Kalkputz", 0.70), 15.0, Material("Vollziegel", 0.75), 365.0, Material("Kalkzementputz", 1.00), 20.0);
        }

        /// <summary>old flat roof: concrete 200 mm (2.5), insulation 40 mm (0.04), bitumen 8 mm (0.23)</summary>
        static EConstruction OldRoof()
        {
            return Construction("Flachdach Beton, 4 cm Dämmung", Material("Stahlbeton", 2.5), 200.0, Material("Dämmung alt", 0.04), 40.0, Material("Bitumenbahn", 0.23), 8.0);
        }

        static CalcSize Area(params string[] formulas)
        {
            // Each formula becomes a row, and CalculateSafe evaluates them into the result read as
            // Area or invest.result; rows count with their signs, so "15000", "-500" gives 14 500.
            CalcSize area = new CalcSize<ZENTEFEN.PDM.EObject>();
            foreach (string formula in formulas)
                area.AddRow(formula, "");
            area.CalculateSafe();
            return area;
        }

        static TabPagePanel Page(EEM eem, Crafts craft)
        {
            // Single relies on each craft having exactly one page.
            return eem.GetTabPagePanels().Single(t => t.Craft == craft);
        }

        /// <summary>
        /// wall: old wall -> 201 (ETICS) on 12,5 * 8 + 10 * 8 m²; roof: old roof -> 203 (flat roof) on 150 m²;
        /// top floor ceiling: only an old construction; heating: condensing boiler e = 1,1 with gas 13,2 kWh/kg at 1,20 €/kg.
        /// </summary>
        static EEM MakeProject()
        {
            EEM eem = new EEM();
            TabPagePanel wall = Page(eem, Crafts.ExternalWall);
            // The wall gets its area and style through TabPagePanelData with null constructions,
            // then both constructions through the properties; the roof passes both constructions
            // to the constructor instead.
            wall.Data = new TabPagePanelData(Crafts.ExternalWall, Area("12,5 * 8", "10 * 8"), DrawingStyle.Standard, null, null);
            wall.eConstruction1 = OldWall();
            wall.eConstruction2 = DBTools.GetConstructionFromDB(201);
            TabPagePanel roof = Page(eem, Crafts.Roof);
            roof.Data = new TabPagePanelData(Crafts.Roof, Area("150"), DrawingStyle.Draw3D, OldRoof(), DBTools.GetConstructionFromDB(203));
            // Only an old construction, so this craft keeps uValue2 and Saving at 0.
            Page(eem, Crafts.TopFloorCeiling).eConstruction1 = OldRoof();

            EnergySource gas = new EnergySource("Erdgas H", "kg", 13.2, 1.2);
            eem.installationData = new InstallationData(new Installation("Brennwertkessel", 1.1, gas), gas);
            // energySourceCost is set apart from the price passed to EnergySource; the money
            // savings use this value.
            eem.economicsData.energySourceCost = 1.2;
            return eem;
        }

        [Test]
        public void UValuesAndSavingsOfTheCraftsFollowFromTheConstructionsAndTheArea()
        {
            EEM eem = MakeProject();
            // One page per Crafts value, in enum order.
            CollectionAssert.AreEqual(Enum.GetValues(typeof(Crafts)), eem.GetTabPagePanels().Select(t => t.Craft).ToArray());
            Assert.AreEqual("Außenwand", EEM.craftsName[Crafts.ExternalWall]);
            Assert.AreEqual("Oberste Geschossdecke", EEM.craftsName[Crafts.TopFloorCeiling]);

            // wall, heat flow horizontal: Rsi 0,13, Rse 0,04
            TabPagePanel wall = Page(eem, Crafts.ExternalWall);
            Assert.AreEqual(0.13, wall.Rsi, 1e-12);
            Assert.AreEqual(0.04, wall.Rse, 1e-12);
            Assert.AreEqual(180.0, wall.Area, 1e-9);
            // Thicknesses enter in metres, so 15 mm becomes 0.015 and is divided by lambda 0.70.
            double u1 = 1.0 / (0.13 + 0.015 / 0.70 + 0.365 / 0.75 + 0.020 / 1.00 + 0.04);
            // Construction 201 as stored in the copied database: five layers between the same two
            // surface resistances.
            double u2 = 1.0 / (0.13 + 0.015 / 0.51 + 0.240 / 0.58 + 0.140 / 0.035 + 0.010 / 1.0 + 0.04);
            Assert.AreEqual(u1, wall.uValue1, 1e-9);
            Assert.AreEqual(u2, wall.uValue2, 1e-9);
            Assert.AreEqual(0.216, wall.uValue2, 5e-4, "U-value of construction 201 in the database");
            // by hand: (1,43247 - 0,21630) W/(m²K) * 180 m² * F_x 1,0 * 66 kKh/a = 14 448 kWh/a
            Assert.AreEqual(14448.0, wall.Saving, 1.0);
            // The exact form is (u1 - u2) * 180 m² * 66, while the check above only holds to
            // within 1 kWh.
            Assert.AreEqual((u1 - u2) * 180.0 * 66.0, wall.Saving, 1e-6);
            // The drawing panel holds the same instance as eConstruction2, not a copy.
            Assert.AreSame(wall.eConstruction2, wall.ePanelConstruction2.eConstr);

            // roof, heat flow upwards: Rsi 0,10
            TabPagePanel roof = Page(eem, Crafts.Roof);
            Assert.AreEqual(0.10, roof.Rsi, 1e-12);
            // 0.10 + 0.08 + 1.0 + 0.0348 + 0.04 = 1.2548 m²K/W, so r1 ≈ 0.797.
            double r1 = 1.0 / (0.10 + 0.2 / 2.5 + 0.04 / 0.04 + 0.008 / 0.23 + 0.04);
            // Construction 203 contributes six layers.
            double r2 = 1.0 / (0.10 + 0.01 / 0.51 + 0.2 / 2.5 + 0.004 / 0.23 + 0.2 / 0.035 + 0.008 / 0.23 + 0.04);
            Assert.AreEqual(r1, roof.uValue1, 1e-9);
            Assert.AreEqual(r2, roof.uValue2, 1e-9);
            Assert.AreEqual((r1 - r2) * 150.0 * 66.0, roof.Saving, 1e-6);
            Assert.AreEqual(DrawingStyle.Draw3D, roof.ePanelConstruction1.drawingStyle);

            // a craft without its new construction saves nothing
            TabPagePanel ceiling = Page(eem, Crafts.TopFloorCeiling);
            Assert.Greater(ceiling.uValue1, 0.0);
            // Without a new construction uValue2 stays 0, and Saving is 0 rather than u1 * area *
            // 66.
            Assert.AreEqual(0.0, ceiling.uValue2);
            Assert.AreEqual(0.0, ceiling.Saving);

            // a worse new construction gives a negative saving; the area counts the rows with their signs
            wall.Data = new TabPagePanelData(Crafts.ExternalWall, Area("12,5 * 8", "-1,01 * 2,01"), DrawingStyle.Standard, DBTools.GetConstructionFromDB(201), OldWall());
            Assert.AreEqual(100.0 - 1.01 * 2.01, wall.Area, 1e-9);
            // Negative, because u2 is smaller than u1, times 97.97 m² times 66.
            Assert.AreEqual((u2 - u1) * wall.Area * 66.0, wall.Saving, 1e-6);
        }

        [Test]
        public void AmortisationAndYearlyResultsFollowFromHeatingSystemAndEconomicData()
        {
            EEM eem = MakeProject();
            // useful heat per kg: 13,2 kWh/kg / e 1,1 = 12 kWh/kg
            Assert.AreEqual(12.0, eem.energyYield, 1e-9);

            // no loan: I = 10 000 €, saving 1 000 €/a, 3 % calculatory interest, no price increase.
            // By hand: payback after k years = -10 000 * 1,03^k + 1 000 * (1,03^k - 1) / 0,03:
            // year 12: -65,58 €, year 13: +932,45 € -> 12 + 65,58 / 998,03 = 12,066 years
            EconomicsData ed = eem.economicsData;
            ed.invest = Area("10000");
            ed.equity = 10000;
            ed.capitalInterest = 3.0;
            ed.energyPriceIncrease = 0.0;
            // 12.0657 is interpolated between the last negative and the first positive payback
            // year.
            Assert.AreEqual(12.0657, eem.CalcAmortisation(1000.0), 1e-4);
            // CalcAmortisation reports that the investment never pays back with positive infinity,
            // not with a large year count.
            Assert.IsTrue(double.IsPositiveInfinity(eem.CalcAmortisation(250.0)), "interest of 300 €/a is never earned back");
            // Without interest or price increase the time is invest / saving, 10 000 / 1 000 = 10
            // years. The nested initializer without new sets fields on the economicsData that the
            // new EEM already holds.
            Assert.AreEqual(10.0, new EEM { economicsData = { invest = Area("10000"), equity = 10000, capitalInterest = 0, energyPriceIncrease = 0 } }.CalcAmortisation(1000.0), 1e-9);

            // with a loan and tax savings: I = 20 000 €, subsidy 2 000 €, equity 6 000 € -> loan 12 000 € at 2 %,
            // 8 % initial redemption (annuity 1 200 €/a), 10 years; 3 % calculatory interest, energy price +5 % p. a.,
            // depreciation over 10 years at a tax rate of 30 % -> 600 €/a
            ed.invest = Area("20000");
            ed.subsidy = 2000;
            ed.equity = 6000;
            ed.loanInterestRate = 2.0;
            ed.loanRedemptionRate = 8.0;
            ed.loanDuration = 10;
            ed.energyPriceIncrease = 5.0;
            ed.withDeduction = true;
            ed.taxRate = 30.0;
            ed.abschreibungszeit = 10;
            // invest - subsidy - equity = 20 000 - 2 000 - 6 000 = 12 000.
            Assert.AreEqual(12000.0, ed.initialLoanSum, 1e-9);

            // first-year saving as PrintDB computes it: kWh/a * €/kg / (kWh/kg)
            double saving = eem.GetTabPagePanels().Where(t => t.eConstruction1 != null && t.eConstruction2 != null).Sum(t => t.Saving) * ed.energySourceCost / eem.energyYield;
            // The kWh saving times 1.2 €/kg divided by 12 kWh/kg is one tenth of it, about 2
            // 068.96 €/a.
            Assert.AreEqual((14448.09 + 6241.48) / 10.0, saving, 0.01);

            List<ExtendedEconomicsResults> years = eem.extEconomyResults.ToList();
            Assert.AreEqual(21, years.Count, "start and 20 years");
            // Year 0 is the start row, followed by years 1 to 20.
            CollectionAssert.AreEqual(Enumerable.Range(0, 21), years.Select(y => y.year));
            ExtendedEconomicsResults start = years[0], first = years[1], second = years[2];
            // The start payback is the investment less the subsidy, negated: -(20 000 - 2 000).
            Assert.AreEqual(-18000.0, start.payback, 1e-9);
            Assert.AreEqual(12000.0, start.loanRestAmount, 1e-9);
            Assert.AreEqual(6000.0, start.equity, 1e-9);
            // by hand, year 1: interest 12 000 * 2 % = 240, redemption 1 200 - 240 = 960, rest 11 040,
            // calculatory interest 6 000 * 3 % = 180, tax saving 600;
            // payback = -18 000 + S + 600 - 240 - 180, equity tied up = -payback - rest
            Assert.AreEqual(saving, first.energyCostSavings, 1e-9);
            Assert.AreEqual(240.0, first.loanInterest, 1e-9);
            Assert.AreEqual(960.0, first.redemption, 1e-9);
            Assert.AreEqual(11040.0, first.loanRestAmount, 1e-9);
            Assert.AreEqual(180.0, first.calculatoryInterest, 1e-9);
            Assert.AreEqual(600.0, first.deduction, 1e-9);
            Assert.AreEqual(-18000.0 + saving + 600.0 - 240.0 - 180.0, first.payback, 1e-9);
            Assert.AreEqual(18000.0 - saving - 600.0 + 240.0 + 180.0 - 11040.0, first.equity, 1e-9);
            // year 2: energy price +5 %, interest on the rest
            Assert.AreEqual(saving * 1.05, second.energyCostSavings, 1e-9);
            Assert.AreEqual(11040.0 * 0.02, second.loanInterest, 1e-9);
            // Year 2 interest is 11 040 * 2 % = 220.8, so redemption is 1 200 - 220.8 = 979.2 and
            // the rest is 10 060.8; the annuity stays at 1 200 €/a.
            Assert.AreEqual(11040.0 - (1200.0 - 220.8), second.loanRestAmount, 1e-9);
            // Calculatory interest of year 2 is charged on the equity still tied up at the end of
            // year 1.
            Assert.AreEqual(first.equity * 0.03, second.calculatoryInterest, 1e-9);
            // the loan is repaid at the end of its duration, the depreciation ends after 10 years
            Assert.AreEqual(0.0, years[10].loanRestAmount, 1e-9);
            Assert.AreEqual(600.0, years[10].deduction, 1e-9);
            // The 600 €/a is 20 000 / 10 * 30 %; year 11 is the first without it.
            Assert.AreEqual(0.0, years[11].deduction, 1e-9);

            // the amortisation time lies in the first year in which the payback exceeds the remaining debt
            double amortisation = eem.CalcAmortisation(saving);
            // The first year whose payback exceeds the loan still open; the two asserts below
            // place CalcAmortisation in the range (year - 1, year].
            ExtendedEconomicsResults amortised = years.First(y => y.payback > y.loanRestAmount);
            Assert.AreEqual(amortised.year, (int)Math.Ceiling(amortisation));
            Assert.Greater(amortisation, amortised.year - 1);
        }

        [Test]
        public void SaveNewAndLoadGiveBackTheProject()
        {
            EEM eem = MakeProject();
            // Adds the cellar ceiling with construction 202, so the file also carries a page that
            // MakeProject leaves empty.
            Page(eem, Crafts.CellarCeiling).Data = new TabPagePanelData(Crafts.CellarCeiling, Area("80"), DrawingStyle.Standard, OldWall(), DBTools.GetConstructionFromDB(202));
            // 15 000 - 500 = 14 500, the value checked after loading.
            eem.economicsData.invest = Area("15000", "-500");
            eem.economicsData.capitalInterest = 4.5;
            eem.economicsData.loanDuration = 12;
            eem.economicsData.withDeduction = true;
            eem.eContactData.showAddress = true;
            eem.eContactData.nameOfCreator = "Erika Muster";
            eem.eContactData.eMail = "erika@example.org";
            // Anonymous objects compare by all their property values, so CollectionAssert matches
            // each page's craft, U-values, area, saving and drawing style in order.
            var pagesBefore = eem.GetTabPagePanels().Select(t => new { t.Craft, t.uValue1, t.uValue2, t.Area, t.Saving, t.Data.DrawingStyle }).ToList();

            string file = Path.Combine(dir, "Projekt.eedb");
            eem.SaveToFile(file);
            Assert.IsTrue(File.Exists(file));
            Assert.Greater(new FileInfo(file).Length, 0);

            // The project is cleared in place, so the asserts after the reload show that the
            // values come from the file and not from leftovers.
            eem.InitializeNewProject();
            foreach (TabPagePanel t in eem.GetTabPagePanels())
            {
                Assert.IsNull(t.eConstruction1, t.Craft.ToString());
                Assert.IsNull(t.eConstruction2, t.Craft.ToString());
                Assert.AreEqual(0.0, t.Area);
                Assert.AreEqual(0.0, t.Saving);
            }
            Assert.AreEqual(0.0, eem.economicsData.invest.result);
            Assert.AreEqual(0.0, eem.economicsData.loanDuration);
            Assert.IsFalse(eem.economicsData.withDeduction);
            // This only shows that the condensing boiler is gone; which installation replaces it
            // is not fixed here.
            Assert.AreNotEqual("Brennwertkessel", eem.installationData.installation.Name);

            eem.LoadFromFile(file);
            var pagesAfter = eem.GetTabPagePanels().Select(t => new { t.Craft, t.uValue1, t.uValue2, t.Area, t.Saving, t.Data.DrawingStyle }).ToList();
            CollectionAssert.AreEqual(pagesBefore, pagesAfter);
            TabPagePanel wall = Page(eem, Crafts.ExternalWall);
            Assert.AreEqual("Vollziegel 365 mm, verputzt", wall.eConstruction1.name);
            Assert.AreEqual(201, wall.eConstruction2.dbId);
            // Area rows keep their formula strings with decimal commas, not just the computed
            // result.
            Assert.AreEqual(new[] { "12,5 * 8", "10 * 8" }, wall.Data.Area.Rows.Select(r => r.formula).ToArray());
            Assert.IsNull(Page(eem, Crafts.TopFloorCeiling).eConstruction2);
            Assert.AreEqual("Brennwertkessel", eem.installationData.installation.Name);
            Assert.AreEqual(1.1, eem.installationData.installation.e);
            Assert.AreEqual("Erdgas H", eem.installationData.energySource.Name);
            // After loading, energyYield is 12 again, matching 13.2 / 1.1.
            Assert.AreEqual(12.0, eem.energyYield, 1e-9);
            Assert.AreEqual(14500.0, eem.economicsData.invest.result);
            Assert.AreEqual(1.2, eem.economicsData.energySourceCost);
            Assert.AreEqual(4.5, eem.economicsData.capitalInterest);
            Assert.AreEqual(12.0, eem.economicsData.loanDuration);
            Assert.IsTrue(eem.economicsData.withDeduction);
            Assert.IsTrue(eem.eContactData.showAddress);
            Assert.AreEqual("Erika Muster", eem.eContactData.nameOfCreator);
            Assert.AreEqual("erika@example.org", eem.eContactData.eMail);
        }

        [Test]
        public void OutputDialogGivesTheClickedButtonAndCancelWhenShownAgain()
        {
            // One instance is shown four times: a form shown with ShowDialog is hidden, not
            // disposed, when it closes, and the using block disposes it at the end.
            using (DlgPrint dlgPrint = new DlgPrint())
            {
                // All three output options start checked.
                Assert.IsTrue(dlgPrint.PrintCrafts && dlgPrint.PrintResults && dlgPrint.PrintResultsExt);

                Assert.AreEqual(DialogResult.OK, ShowAndClick(dlgPrint, "Vorschau"));
                Assert.AreEqual(PrintButtons.Preview, dlgPrint.printButton);
                // Height after the first showing, compared at the end to show that repeated
                // showings keep the size.
                int height = dlgPrint.Height;

                // the program shows the same dialog again: Abbrechen (or closing it) is Cancel, nothing is printed
                Assert.AreEqual(DialogResult.Cancel, ShowAndClick(dlgPrint, "Abbrechen"));
                Assert.AreEqual(PrintButtons.Cancel, dlgPrint.printButton);

                Assert.AreEqual(DialogResult.OK, ShowAndClick(dlgPrint, "Drucken"));
                Assert.AreEqual(PrintButtons.Print, dlgPrint.printButton);
                // null closes the window instead of clicking a button; this also gives Cancel and
                // replaces the earlier Print in printButton.
                Assert.AreEqual(DialogResult.Cancel, ShowAndClick(dlgPrint, null));
                Assert.AreEqual(PrintButtons.Cancel, dlgPrint.printButton);
                Assert.AreEqual(height, dlgPrint.Height, "the same size at each showing");
            }
        }

        /// <summary>shows the dialog modally and clicks the button with the text (null: closes the window)</summary>
        static DialogResult ShowAndClick(DlgPrint dlgPrint, string buttonText)
        {
            // The timer is armed before the blocking ShowDialog; its ticks run on the dialog's
            // message loop and do nothing until the dialog is visible.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (!dlgPrint.Visible)
                    return;
                // Stopped before acting, so the click or close happens only once; the timer is
                // disposed after ShowDialog returns.
                timer.Stop();
                if (buttonText == null)
                    dlgPrint.Close();
                else
                    AllControls(dlgPrint).OfType<Button>().First(b => b.Text == buttonText).PerformClick();
            };
            timer.Start();
            DialogResult result = dlgPrint.ShowDialog();
            timer.Dispose();
            return result;
        }

        /// <summary>
        /// Depth first, each control before its children, so buttons inside panels or group boxes
        /// are found too.
        /// </summary>
        static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in AllControls(c))
                    yield return inner;
            }
        }
    }
}
