/*
 * Checks the project report that PrintDB.DoPrint builds from the sample project of MakeProject. It
 * checks which headlines appear, cells of the overview, installation, economics and yearly tables,
 * and the single chart. It then renders the same report into a DOCX file with RenderEngineDocX and
 * checks the text and pictures. Expected cell texts are formatted with the de-DE culture that
 * SetUp of the partial class sets, so ToString("N0") gives the same separators as the report. A
 * last DoPrint with all three flags false leaves the report without tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using NUnit.Framework;

using ZENTEFEN.Reporting;

namespace DBApp.Tests
{
    /// <summary>
    /// The project report (PrintDB.DoPrint). Needs PrintDB in the build (FormConstr and the detail pages of DBTools).
    /// </summary>
    public partial class EemTests
    {
        [Test]
        public void ReportHoldsCraftsOverviewEconomicsAndTheYearlyTable()
        {
            // An investment of 20 000 € paid entirely from equity; invest is a CalcSize, so it is
            // built from a formula row like an area.
            EEM eem = MakeProject();
            eem.economicsData.invest = Area("20000");
            eem.economicsData.equity = 20000;
            eem.economicsData.capitalInterest = 3.0;
            eem.economicsData.energyPriceIncrease = 5.0;

            Reporting reporting = new Reporting();
            new PrintDB().DoPrint(reporting, eem, true, true, true);

            // Each headline keeps its string in h.Text.Text.
            List<string> headlines = reporting.Items.OfType<RpItemHeadline>().Select(h => h.Text.Text).ToList();
            // crafts: only those with both constructions (the top floor ceiling has no new one)
            CollectionAssert.IsSubsetOf(new[] { "Gewerke", "Außenwand", "Dach", "Übersicht", "Heizungsanlage", "Wirtschaftlichkeitsanalyse",
                "Weitere Ergebnisse zur Wirtschaftlichkeit", "Kosten- und Kapitalentwicklung", "Grafische Darstellung" }, headlines);
            // In MakeProject the top floor ceiling has only an old construction and the cellar
            // ceiling none, so neither gets a craft headline.
            CollectionAssert.DoesNotContain(headlines, "Oberste Geschossdecke");
            CollectionAssert.DoesNotContain(headlines, "Kellerdecke");

            List<RpItemTable> tables = reporting.Items.OfType<RpItemTable>().ToList();
            // Single fails when no table or more than one table carries the name, so the table
            // names are part of what is tested.
            RpItemTable overview = tables.Single(t => t.Name == "Übersicht");
            // header, wall, roof, sum
            Assert.AreEqual(4, overview.RowCount);
            // Row 0 is the header, so row 1 is the wall and row 3 the sum. Column 4 holds a
            // craft's saving, the sum row's column 3 the total area of 180 + 150 m², and its
            // column 5 the money saving.
            Assert.AreEqual("Außenwand", Cell(overview, 1, 0));
            Assert.AreEqual(Page(eem, Crafts.ExternalWall).Saving.ToString("N0"), Cell(overview, 1, 4));
            Assert.AreEqual((180.0 + 150.0).ToString("N0"), Cell(overview, 3, 3));
            // € per year: saving * 1,20 €/kg / 12 kWh/kg
            double costSaving = (Page(eem, Crafts.ExternalWall).Saving + Page(eem, Crafts.Roof).Saving) * 1.2 / 12.0;
            // With about 14 448 and 6 241 kWh/a from MakeProject this is 20 689.6 * 1.2 / 12 ≈ 2
            // 069 € per year.
            Assert.AreEqual(costSaving.ToString("N0"), Cell(overview, 3, 5));

            RpItemTable installation = tables.Single(t => t.Name == "Anlage");
            Assert.AreEqual("Brennwertkessel", Cell(installation, 0, 1));
            RpItemTable economics = tables.Single(t => t.Name == "Wirtschaft1");
            // The years come from CalcAmortisation with the same saving, so the assert below
            // checks the "0.#" format and the unit, not the number itself.
            double years = eem.CalcAmortisation(costSaving);
            Assert.AreEqual(years.ToString("0.#") + " Jahre", Cell(economics, economics.RowCount - 1, 1));

            RpItemTable yearly = tables.Single(t => t.Name == "Wirtschaft22");
            // One row per entry of extEconomyResults plus the header row.
            Assert.AreEqual(1 + eem.extEconomyResults.Count(), yearly.RowCount);
            Assert.AreEqual("Anfang", Cell(yearly, 1, 0));
            // Row 1 is the start; column 7 shows the whole investment as -20 000, since there is
            // no subsidy and no loan.
            Assert.AreEqual((-20000.0).ToString("N0"), Cell(yearly, 1, 7));
            // Row 2 is year 1, whose saving is the first-year value, not yet raised by the 5 %
            // price increase.
            Assert.AreEqual(costSaving.ToString("N0"), Cell(yearly, 2, 1));
            Assert.AreEqual(1, reporting.Items.OfType<RpChart>().Count());

            // the report as a Word file, with the chart as an EMF picture
            string file = Path.Combine(dir, "Projekt.docx");
            Exception error = null;
            // Exceptions are caught inside DoWork and stored in error, so they can be asserted on
            // the test thread; the assert right after the run relies on
            // RunWorkerAsyncAndShowDialog returning once the work is done.
            ZENTEFEN.EBackgroundWorker worker = new ZENTEFEN.EBackgroundWorker { WorkerReportsProgress = true };
            RenderEngineDocX.Config settings = new RenderEngineDocX.Config { EBackgroundWorker = worker, OutputFileName = file, GenerateHeaderAndFooter = false };
            worker.DoWork += (s, e) => { try { RenderEngineDocX.RenderReport(settings, reporting); } catch (Exception ex) { error = ex; } };
            worker.RunWorkerAsyncAndShowDialog();
            Assert.IsNull(error, error?.ToString());
            using (WordprocessingDocument doc = WordprocessingDocument.Open(file, false))
            {
                string text = doc.MainDocumentPart.Document.Body.InnerText;
                StringAssert.Contains("Kosten- und Kapitalentwicklung", text);
                StringAssert.Contains("Brennwertkessel", text);
                StringAssert.Contains("gilt die Investition als amortisiert", text, "the text after the chart");
                Assert.IsTrue(doc.MainDocumentPart.ImageParts.Any(p => p.ContentType == "image/x-emf"), "chart as EMF");
                // Every drawing extent must have positive Cx and Cy, the width and height in EMU,
                // so no picture is placed with zero size.
                Assert.IsTrue(doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().All(e => e.Cx > 0 && e.Cy > 0), "pictures have a size");
            }

            // nothing chosen in the output dialog: no report (DBApplication.ShowPrintDialog returns before DoPrint)
            Reporting onlyDisclaimer = new Reporting();
            // With all three flags false, only items other than tables may be added.
            new PrintDB().DoPrint(onlyDisclaimer, eem, false, false, false);
            Assert.AreEqual(0, onlyDisclaimer.Items.OfType<RpItemTable>().Count());
        }

        static string Cell(RpItemTable table, int row, int column)
        {
            // The cast to RpContentText throws if a cell holds other content, which fails the test
            // using the cell.
            return ((RpContentText)table[row, column].Content).Text;
        }
    }
}
