/*
 * Tests that one sample report reaches each of its outputs: the bar-based text markup, the print
 * preview dialog, printing to page bitmaps, Word export and the chart's data file. MakeReport
 * builds the shared report, and MakePrinter turns it into a print document plus print items. The
 * preview and print tests swap in a PreviewPrintController, so pages are captured as images
 * instead of going to a real printer. PrintRendersPages and DocxHoldsHeadlinesTableImageChart both
 * write into a "reporting-out" folder under the work directory. The last test checks how
 * program-wide settings are copied into project settings.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using NUnit.Framework;
using ZENTEFEN.Reporting;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Tests.Reporting
{
    [TestFixture]
    public class ReportingTests
    {
        /// <summary>A report as 001's PrintDB builds it: headlines, PTF text, table with header row, image, column chart.</summary>
        internal static ZENTEFEN.Reporting.Reporting MakeReport()
        {
            // The text strings use the bar markup that PtfMarkupRules checks. For example,
            // "m|2|HK" puts 2 in superscript and "R|si|D" puts si in subscript.
            var rep = new ZENTEFEN.Reporting.Reporting();
            rep.AddHeadline("Konstruktion", RpHeadlineType.Head1);
            rep.AddText("U-Wert: 0,240 W/(m|2|HK)", true);
            // UpperDistance 0 removes the gap above this note, so it sits right under the U-value
            // line.
            rep.AddText("(berechnet mit R|si|D = 0,13 m|2|HK/W)", true).UpperDistance = 0;
            rep.AddHeadline("Aufbau", RpHeadlineType.Head2);
            RpItemTable table = rep.AddTable("Aufbau", RpTableType.NonFixed);
            table.AddColumn(new RpTableColumn(20, ContentAlignment.TopRight, RpSizeType.Fixed));
            table.AddColumn(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
            table.AddColumn(new RpTableColumn(30, ContentAlignment.TopRight, RpSizeType.Fixed));
            // The third header cell is a markup text object rather than a plain string, so its
            // subscript survives in the header row.
            table.AddRow("Schicht", "Material", new RpContentText("s|d|D-Wert [m]", true));
            // Set after the header row is added, so only that first row counts as the header.
            table.NumHeaderRow = 1;
            table.AddRow("1", "Kalkzementputz", "0,30");
            table.AddRow("2", "Mauerwerk", "1,75");
            table.TableStyle.SetBorder(RpBorderType.All, RpBorder.SingleBorder);

            rep.AddHeadline("Bild", RpHeadlineType.Head3);
            var bmp = new Bitmap(200, 100);
            // The Graphics is disposed at once, while the bitmap itself passes to the report.
            using (Graphics g = Graphics.FromImage(bmp)) { g.Clear(Color.SteelBlue); g.FillEllipse(Brushes.Orange, 50, 10, 100, 80); }
            rep.AddImage(bmp, 80, 0, RpImageSizeType.ShrinkToFit, true);

            rep.AddHeadline("Grafische Darstellung", RpHeadlineType.Head1);
            RpChart chart = new RpChart { Height = 80, Type = RpChartType.Columns, ShowLegend = true, BackColor = Color.White };
            RpChartSeries s1 = chart.AddSeries("Kapitalrückfluss");
            s1.Color = Color.Red;
            RpChartSeries s2 = chart.AddSeries("Restschuld");
            s2.Color = Color.Blue;
            // Trace: s1 takes -150, -50, 50, 150, 250 and s2 takes 400, 320, 240, 160, 80. One
            // series crosses zero, so the chart has to draw negative columns.
            for (int i = 0; i < 5; i++) { s1.AddPointY(i * 100 - 150); s2.AddPointY(400 - i * 80); }
            chart.SetXAxisTitle("Jahre");
            chart.SetYAxisTitle("Betrag [€]");
            rep.AddChart(chart);
            // "|Hinweis:|B" is a bold run, and the newline puts the sentence on its own line.
            rep.AddText("|Hinweis:|B\nDies ist eine überschlägige Berechnung.", true);
            return rep;
        }

        private static RenderEnginePrinter MakePrinter(ZENTEFEN.Reporting.Reporting rep)
        {
            // Sets up the print document named "export", then builds the print items from the
            // report. Callers use printDocument and PrintItems afterwards.
            var printer = new RenderEnginePrinter();
            printer.InitPrintDocument("export");
            printer.CreatePrintItems(rep);
            return printer;
        }

        [Test]
        public void PtfMarkupRules()
        {
            var style = ZENTEFEN.Reporting.Reporting.MakeCellStyle("Arial", 10, FontStyle.Regular, Color.Black, Color.Empty);
            PTF ptf = PTF.FromString("W/(m|2|HK) R|si|D |fett|B |kursiv|I |3c1|U |a\vb|N x|y", style);
            string[] texts = ptf.items.Select(i => i.Text).ToArray();
            // The separating spaces become their own regular items, so the styled runs sit at even
            // indexes 1, 3, 5, 7 and 9.
            Assert.AreEqual(new[] { "W/(m", "2", "K) R", "si", " ", "fett", " ", "kursiv", " ", "\u03c1", " ", "a|b", " x|y" }, texts);
            Assert.IsTrue(ptf.items[1].IsSuperscript);
            Assert.IsTrue(ptf.items[3].IsSubscript);
            Assert.IsTrue(ptf.items[0].IsRegular);
            Assert.AreEqual(FontStyle.Bold, ptf.items[5].Font.Style & FontStyle.Bold);
            Assert.AreEqual(FontStyle.Italic, ptf.items[7].Font.Style & FontStyle.Italic);
            Assert.AreEqual(FontStyle.Regular, ptf.items[0].Font.Style);
            // GetStandardString joins the item texts and drops all formatting.
            Assert.AreEqual("W/(m2K) Rsi fett kursiv \u03c1 a|b x|y", ptf.GetStandardString());
        }

        [Test]
        public void PreviewShowsPages()
        {
            var printer = MakePrinter(MakeReport());
            Assert.Greater(printer.PrintItems.Count, 5);
            // This controller stands in for the printer picked in the print dialog. The Drucken
            // step later counts its pages to tell them apart from the preview's.
            var chosenPrinter = new PreviewPrintController(); // the printer of the print dialog
            printer.printDocument.PrintController = chosenPrinter;
            using (var dlg = new DlgPrintPreview())
            {
                dlg.PrintDocument = printer.printDocument;
                dlg.CreateTree(printer.PrintItems);
                dlg.ShowTree = true;
                dlg.renderEnginePrinter = printer;
                dlg.Show();
                // Pumps messages for about one second (50 × 20 ms) so the dialog lays out and
                // renders before the checks.
                for (int i = 0; i < 50; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                var shot = Environment.GetEnvironmentVariable("REPORTING_SHOT_SECONDS");
                if (!string.IsNullOrEmpty(shot))
                    for (int i = 0; i < int.Parse(shot) * 50; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                var preview = FindControl<PrintPreviewControl>(dlg);
                Assert.IsNotNull(preview);
                Assert.AreSame(printer.printDocument, preview.Document);
                var tree = FindControl<TreeView>(dlg);
                Assert.Greater(tree.GetNodeCount(true), 0);

                // "+" zooms in from the whole page
                double zoom = dlg.Zoom;
                Assert.Greater(zoom, 0);
                FindControl<ToolStrip>(dlg).Items.Cast<ToolStripItem>().First(i => i.Text == "+").PerformClick();
                // One "+" click multiplies the zoom by 1.25 and turns off automatic fitting.
                Assert.AreEqual(zoom * 1.25, preview.Zoom, 1e-9);
                Assert.IsFalse(preview.AutoZoom);

                // "Drucken": the print dialog is confirmed, the pages go to the chosen printer, not into the preview again
                var timer = new Timer { Interval = 200 };
                // PerformClick on Drucken blocks inside the modal print dialog. This UI-thread
                // timer polls every 200 ms for a visible form other than the preview and confirms
                // it with OK, which closes it.
                timer.Tick += (s, e) =>
                {
                    // LastOrDefault picks the most recently opened visible form, which is the
                    // print dialog.
                    Form printDialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != dlg);
                    if (printDialog == null)
                        return;
                    timer.Stop();
                    printDialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                FindControl<ToolStrip>(dlg).Items.Cast<ToolStripItem>().First(i => i.Text == "Drucken").PerformClick();
                timer.Dispose();
                Assert.GreaterOrEqual(chosenPrinter.GetPreviewPageInfo().Length, 1, "pages printed");
                dlg.Close();
            }
        }

        /// <summary>
        /// Searches depth first in Controls order and returns the first match, or null when no
        /// descendant matches. The parent itself is never tested.
        /// </summary>
        private static T FindControl<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T t) return t;
                var inner = FindControl<T>(c);
                if (inner != null) return inner;
            }
            return null;
        }

        [Test]
        public void PrintRendersPages()
        {
            var printer = MakePrinter(MakeReport());
            var controller = new PreviewPrintController();
            printer.printDocument.PrintController = controller;
            printer.printDocument.Print();
            PreviewPageInfo[] pages = controller.GetPreviewPageInfo();
            Assert.GreaterOrEqual(pages.Length, 1);
            // Copies the page image into a Bitmap so GetPixel can read it.
            var page = (Bitmap)new Bitmap(pages[0].Image);
            bool inked = false;
            // Samples every 4th pixel in both directions and stops at the first pixel darker than
            // brightness 0.5. A page with no dark sample counts as blank.
            for (int x = 0; x < page.Width && !inked; x += 4)
                for (int y = 0; y < page.Height && !inked; y += 4)
                    inked = page.GetPixel(x, y).GetBrightness() < 0.5f;
            Assert.IsTrue(inked, "page 1 is blank");
            string dir = Path.Combine(TestContext.CurrentContext.WorkDirectory, "reporting-out");
            Directory.CreateDirectory(dir);
            for (int i = 0; i < pages.Length; i++)
                new Bitmap(pages[i].Image).Save(Path.Combine(dir, "page" + (i + 1) + ".png"), System.Drawing.Imaging.ImageFormat.Png);
        }

        [Test]
        public void DocxHoldsHeadlinesTableImageChart()
        {
            string dir = Path.Combine(TestContext.CurrentContext.WorkDirectory, "reporting-out");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "export.docx");
            // Removing an old file ensures the checks below read this run's output.
            if (File.Exists(file)) File.Delete(file);
            string template = Path.Combine(TestContext.CurrentContext.TestDirectory, "DocXTemplate.docx");
            Assert.IsTrue(File.Exists(template), "template shipped next to the program");

            var rep = MakeReport();
            var worker = new ZENTEFEN.EBackgroundWorker { ShowStatusWindow = true, WorkerReportsProgress = true, WorkerSupportsCancellation = true, Title = "Word-Ausgabe" };
            var settings = new RenderEngineDocX.Config
            {
                EBackgroundWorker = worker, TableOfContentDepth = 2, OutputFileName = file, UpdateFieldsOnOpen = false,
                PrintHeaderAndFooter = rep.PrintPageHeader, GenerateHeaderAndFooter = false, TemplateFileName = template
            };
            Exception error = null;
            bool completed = false;
            // The work runs off the test thread, so the exception is caught into error to be
            // asserted here. The asserts right after expect the call to return only after the work
            // has finished.
            worker.DoWork += (s, e) => { try { RenderEngineDocX.RenderReport(settings, rep); } catch (Exception ex) { error = ex; } };
            worker.RunWorkerCompleted += (s, e) => completed = true;
            worker.RunWorkerAsyncAndShowDialog();
            Assert.IsNull(error, error?.ToString());
            Assert.IsTrue(completed);

            using (var doc = WordprocessingDocument.Open(file, false))
            {
                var body = doc.MainDocumentPart.Document.Body;
                string text = body.InnerText;
                StringAssert.Contains("Konstruktion", text);
                StringAssert.Contains("Grafische Darstellung", text);
                StringAssert.Contains("Kalkzementputz", text);
                Assert.GreaterOrEqual(body.Descendants<W.Table>().Count(), 1);
                // One drawing is expected for the bitmap and one for the chart.
                Assert.GreaterOrEqual(body.Descendants<W.Drawing>().Count(), 2, "image and chart");
                Assert.GreaterOrEqual(doc.MainDocumentPart.ImageParts.Count(), 2);
                // The chart is expected as a vector EMF image part, not as a bitmap.
                Assert.IsTrue(doc.MainDocumentPart.ImageParts.Any(p => p.ContentType == "image/x-emf"), "chart as EMF");
            }

            // the chart's data file reads back
            RpChart chart = rep.Items.OfType<RpChart>().Single();
            string chartFile = Path.Combine(dir, "chart.dat");
            // ToFile reports success as a bool. FromFile then rebuilds the chart from that file.
            Assert.IsTrue(chart.ToFile(chartFile));
            RpChart read = RpChart.FromFile(chartFile);
            Assert.AreEqual(2, read.Series.Count);
            // Colors are compared through ToArgb because Color equality also compares whether a
            // color is named, and a color read back from a file may not be.
            Assert.AreEqual(Color.Red.ToArgb(), read.Series[0].Color.ToArgb());
        }

        [Test]
        public void WordSettingsFromTheProgramSettingsTakeTheirHeaderText()
        {
            var settings = new ReportingSettings<ZENTEFEN.PDM.EObject> { wordHeaderUseHeaderRTF = true, headerRTF = @"{\rtf1\ansi Kopf aus RTF}" };
            settings.persistencySettings.wordHeaderText = "Energieberatung Muster";
            // With true, the stored header text replaces the project's, and the RTF-header flag is
            // cleared, as the asserts check.
            settings.CopyPersistencySettingsToProjectSettings(true);
            Assert.IsFalse(settings.wordHeaderUseHeaderRTF);
            Assert.AreEqual("Energieberatung Muster", settings.wordHeaderText);
        }
    }
}
