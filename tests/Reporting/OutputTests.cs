/*
 * Renders the report from ReportingTests.MakeReport to PDF, RTF, HTML, Word and Excel files, then
 * reads each file back to check for its headlines, text, table rows and images. It also merges a
 * consulting-report text module through a recording supplier. Each test gets a fresh path from
 * OutFile, calls a render engine and inspects the result: PDFs through PdfReader with PdfText and
 * PdfImageCount, the other formats as plain text or lines. The Word tests run inside
 * WithApplication, which installs a TestApplication with a FilesAndDirectories config between two
 * resets of the base instance. The engine can then write into the application's TempDir.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using NUnit.Framework;
using ZENTEFEN;
using ZENTEFEN.Reporting;
using ZENTEFEN.UI.Frontend;

namespace Tests.Reporting
{
    /// <summary>
    /// The report of ReportingTests.MakeReport as PDF, RTF and HTML (iTextSharp) and through the Word and Excel stand-ins.
    /// </summary>
    [TestFixture]
    public class OutputTests
    {
        /// <summary>
        /// Adds nothing to ZENTEFENApplicationBase; WithApplication instantiates it only to give
        /// the engines an application that carries an FaD.
        /// </summary>
        private class TestApplication : ZENTEFENApplicationBase
        { }

        private static string OutFile(string name)
        {
            // Output goes to a reporting-out folder under NUnit's work directory; CreateDirectory
            // does nothing when the folder already exists.
            string dir = Path.Combine(TestContext.CurrentContext.WorkDirectory, "reporting-out");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            // A file left from an earlier run is deleted, so the File.Exists asserts prove that
            // the engine wrote the file in this run.
            if (File.Exists(file)) File.Delete(file);
            return file;
        }

        /// <summary>The strings shown on the pages (PdfReader, content streams), one line per text object.</summary>
        private static string PdfText(PdfReader reader)
        {
            var sb = new StringBuilder();
            // PdfReader numbers pages from 1, so the loop runs up to and including NumberOfPages.
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                // Reads the raw content stream rather than using a text extractor. String operands
                // are appended as they are and each ET operator closes a line. Numbers are
                // skipped, so a TJ array with kerning values joins its string pieces without
                // spaces.
                var tokens = new PrTokeniser(reader.GetPageContent(page));
                while (tokens.NextToken())
                {
                    if (tokens.TokenType == PrTokeniser.TK_STRING)
                        sb.Append(tokens.StringValue);
                    else if (tokens.TokenType == PrTokeniser.TK_OTHER && tokens.StringValue == "ET")
                        sb.Append('\n');
                }
            }
            return sb.ToString();
        }

        /// <summary>The images on the pages, without the soft masks (alpha channels) that belong to them.</summary>
        private static int PdfImageCount(PdfReader reader)
        {
            int count = 0;
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                // Only XObjects in the page's own resources are seen; the null-conditional covers
                // a page that has no Resources dictionary.
                PdfDictionary xobjects = reader.GetPageN(page).GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
                if (xobjects == null) continue;
                // Keyed by object number, so one image listed under two names counts once.
                var images = new Dictionary<int, PdfDictionary>();
                foreach (PdfName key in xobjects.Keys)
                {
                    // Entries that are not indirect references are skipped, because the mask
                    // matching below works on object numbers.
                    var reference = xobjects.Get(key) as PdfIndirectReference;
                    var xobject = PdfReader.GetPdfObject(reference) as PdfDictionary;
                    if (reference != null && xobject != null && PdfName.Image.Equals(xobject.Get(PdfName.Subtype)))
                        images[reference.Number] = xobject;
                }
                // An alpha channel is itself an Image XObject; if it is also listed on the page,
                // its number is removed here. Example: image 12 with SMask 13, both listed, gives
                // {12, 13} minus {13}, so the page counts 1.
                var masks = images.Values.Select(i => i.Get(PdfName.Smask) as PdfIndirectReference).Where(m => m != null).Select(m => m.Number);
                count += images.Keys.Except(masks).Count();
            }
            return count;
        }

        [Test]
        public void PdfHoldsHeadlinesTextTableImage()
        {
            string file = OutFile("export.pdf");
            RenderEnginePdf.DoOutput(OutputType.Pdf, file, ReportingTests.MakeReport(), false);

            Assert.IsTrue(File.Exists(file));
            var reader = new PdfReader(file);
            try
            {
                string text = PdfText(reader);
                StringAssert.Contains("Konstruktion", text);
                StringAssert.Contains("Grafische Darstellung", text);
                // The check stops after "(m" because the 2 of m² is set as a superscript, as the
                // RTF and HTML checks show, so it need not follow directly in the extracted text.
                StringAssert.Contains("U-Wert: 0,240 W/(m", text);
                StringAssert.Contains("Kalkzementputz", text);
                StringAssert.Contains("Mauerwerk", text);
                StringAssert.Contains("Dies ist eine überschlägige Berechnung.", text);
                // 2 means the report's picture plus the chart, counted without their soft masks.
                Assert.AreEqual(2, PdfImageCount(reader), "image and chart");
            }
            finally
            {
                // Closing in finally releases the file even when an assert fails.
                reader.Close();
            }
        }

        /// <summary>
        /// RTF holds all but the chart; iTextSharp's HtmlWriter writes only the text paragraphs (it drops the headlines,
        /// which RenderEnginePdf adds as PdfPTable, and images without a URL; RenderEnginePdf leaves tables out of HTML).
        /// </summary>
        [TestCase(OutputType.Rtf, "export.rtf")]
        [TestCase(OutputType.Html, "export.html")]
        public void RtfAndHtmlHoldTheText(OutputType type, string name)
        {
            string file = OutFile(name);
            RenderEnginePdf.DoOutput(type, file, ReportingTests.MakeReport(), false);

            // Read as code page 1252, so umlauts written as single bytes come back as characters.
            string text = File.ReadAllText(file, Encoding.GetEncoding(1252));
            StringAssert.Contains("U-Wert: 0,240 W/(m", text);
            StringAssert.Contains("Hinweis:", text);
            if (type == OutputType.Rtf)
            {
                // RTF control words that raise the 2 of m² and then return to normal text.
                StringAssert.Contains(@"\super 2\nosupersub", text);
                StringAssert.Contains("Konstruktion", text);
                StringAssert.Contains("Grafische Darstellung", text);
                StringAssert.Contains("Kalkzementputz", text);
                // A PNG picture group marks the embedded image; no chart is expected in RTF.
                StringAssert.Contains(@"{\pict\pngblip", text, "image");
            }
            else
            {
                // The HTML writer emits umlauts as numeric character references, so the sentence
                // is matched in that form.
                StringAssert.Contains("<sup>2</sup>", text);
                StringAssert.Contains("Dies ist eine &#252;berschl&#228;gige Berechnung.", text);
            }
        }

        /// <summary>Temporary image files of the Word engine go to the application's TempDir.</summary>
        private static void WithApplication(Action action)
        {
            // Resetting first removes any instance left by another test; the reset in finally
            // keeps this instance from leaking into later tests, even when the action throws.
            ZENTEFENApplicationBase.ResetInstanceBase();
            var app = new TestApplication();
            app.FaD = new FilesAndDirectories(new FilesAndDirectories.Config { ApplicationName = "DBApp" });
            // The TempDir is created up front because the Word engine writes its temporary image
            // files there.
            Directory.CreateDirectory(app.FaD.TempDir);
            try
            {
                action();
            }
            finally
            {
                ZENTEFENApplicationBase.ResetInstanceBase();
            }
        }

        [Test]
        public void WordDocumentHoldsHeadlinesTextTableImage()
        {
            string file = OutFile("export-word.doc");
            // Runs inside WithApplication because the engine needs the application's TempDir for
            // image files.
            WithApplication(() => new RenderEngineWord().RenderReport(ReportingTests.MakeReport(), file, null, false, true));

            Assert.IsTrue(File.Exists(file), "the Word stand-in saved the document");
            // The saved document is line-based text with one # per heading level and
            // pipe-separated table rows, so whole lines are compared exactly.
            string[] lines = File.ReadAllLines(file);
            CollectionAssert.Contains(lines, "# Konstruktion");
            CollectionAssert.Contains(lines, "## Aufbau");
            CollectionAssert.Contains(lines, "### Bild");
            // In this output the 2 of m² appears as a plain digit.
            CollectionAssert.Contains(lines, "U-Wert: 0,240 W/(m2K)");
            CollectionAssert.Contains(lines, "| Schicht | Material | sd-Wert [m] |");
            CollectionAssert.Contains(lines, "| 1 | Kalkzementputz | 0,30 |");
            CollectionAssert.Contains(lines, "| 2 | Mauerwerk | 1,75 |");
            // The picture line names the image by a path under a folder named after the document
            // plus .files, and the next assert checks that the PNG really exists there.
            Assert.IsTrue(lines.Any(l => l.StartsWith("[picture export-word.doc.files/image1.png")), "image");
            Assert.IsTrue(File.Exists(file + ".files/image1.png"));
        }

        /// <summary>
        /// The number cells depend on the culture of the worker thread: German reads "0,30" as 0.3 (written "0.30" with a
        /// number format), the invariant culture reads the comma as a thousands separator (30).
        /// </summary>
        [Test]
        public void ExcelSheetHoldsTheTableCells()
        {
            string file = OutFile("export.xls");
            // The Excel engine runs without WithApplication.
            new RenderEngineExcel().RenderExcelReport(ReportingTests.MakeReport(), file, false, true);

            Assert.IsTrue(File.Exists(file), "the Excel stand-in saved the workbook");
            string[] lines = File.ReadAllLines(file);
            // The table caption appears in brackets on a line of its own, followed by the
            // tab-separated header row.
            CollectionAssert.Contains(lines, "[Aufbau]");
            CollectionAssert.Contains(lines, "Schicht\tMaterial\tsd-Wert [m]");
            // Only the start of each data row is checked, because the sd-Wert cell depends on the
            // thread culture, as the summary describes.
            Assert.IsTrue(lines.Any(l => l.StartsWith("1\tKalkzementputz\t")), "row 1");
            Assert.IsTrue(lines.Any(l => l.StartsWith("2\tMauerwerk\t")), "row 2");
        }

        /// <summary>Answers the tokens of a text module as a consulting report's supplier would.</summary>
        private class Supplier : IWordReportSupplier
        {
            /// <summary>
            /// GetText and GetItems append "token:parameter" in call order; a null parameter shows
            /// as a trailing colon.
            /// </summary>
            public readonly List<string> Asked = new List<string>();

            public void SetCurrentModule(WordReportModule module) { }

            public string GetText(string token, string parameter)
            {
                Asked.Add(token + ":" + parameter);
                // Any token other than Projekt gets the U-value text, so UWert:Außenwand resolves
                // to 0,24 W/(m²K).
                return token == "Projekt" ? "Einfamilienhaus Musterstraße 1" : "0,24 W/(m²K)";
            }

            /// <summary>
            /// Returns the same two-row table for any item token and leaves
            /// suppressInsertParagraphAfter as it was passed in.
            /// </summary>
            public List<RpItemBase> GetItems(string token, string parameter, ref bool suppressInsertParagraphAfter)
            {
                Asked.Add(token + ":" + parameter);
                var table = new RpItemTable("Bauteile", true, RpTableType.Fixed);
                // Two percentage columns of 60 and 40, with the value column right-aligned.
                table.SetColumns(new RpTableColumn(60, ContentAlignment.TopLeft, RpSizeType.Percent), new RpTableColumn(40, ContentAlignment.TopRight, RpSizeType.Percent));
                table.AddRow("Bauteil", "U-Wert");
                table.AddRow("Außenwand", "0,24");
                return new List<RpItemBase> { table };
            }

            // true: the text between {epc:start:X} and {epc:end:X} is left out
            public bool SuppressConditionalText(string token, string parameter) { return parameter == "Förderung"; }

            /// <summary>
            /// These members throw NotSupportedException, so the merge test fails if the engine
            /// calls any of them.
            /// </summary>
            public uint GetSectionValueParameter(ReportGeneratorToken reportGeneratorToken) { throw new NotSupportedException(); }
            public string GetParameterTypeString(ReportGeneratorToken reportGeneratorToken) { throw new NotSupportedException(); }
            public string GetTokenUseString(ReportGeneratorToken reportGeneratorToken) { throw new NotSupportedException(); }
            public IEnumerable<KeyValuePair<string, List<string>>> GetReportGeneratorTokensByHeader(bool v) { throw new NotSupportedException(); }
            public ReportGeneratorToken GetReportGeneratorToken(bool v, string item) { throw new NotSupportedException(); }
        }

        [Test]
        public void ConsultingReportTokensAreFoundAndReplaced()
        {
            string module = OutFile("Textmodul.txt");
            // The module holds two ept text tokens, one eps item token and two epc start/end
            // pairs, one of which the supplier suppresses.
            File.WriteAllText(module,
                "Beratungsbericht für {ept:Projekt}\r\n" +
                "Die Außenwand hat einen U-Wert von {ept:UWert:Außenwand}.\r\n" +
                "{eps:Bauteiltabelle}\r\n" +
                "{epc:start:Förderung}Eine Förderung ist möglich.{epc:end:Förderung}\r\n" +
                "{epc:start:Hinweis}Bitte beachten Sie die Hinweise.{epc:end:Hinweis}\r\n", Encoding.UTF8);

            int numTokens;
            List<string[]> tokens = new RenderEngineWord().FetchConsultingReportTokens(module, out numTokens);
            // 7 is 2 ept tokens plus 1 eps token plus the 4 epc markers. Each entry is {kind,
            // name, parameter}, with null when no third part is given, so {epc:end:Hinweis} is the
            // seventh entry.
            Assert.AreEqual(7, numTokens);
            Assert.AreEqual(new[] { "ept", "Projekt", null }, tokens[0]);
            Assert.AreEqual(new[] { "ept", "UWert", "Außenwand" }, tokens[1]);
            Assert.AreEqual(new[] { "eps", "Bauteiltabelle", null }, tokens[2]);
            Assert.AreEqual(new[] { "epc", "end", "Hinweis" }, tokens[6]);

            string file = OutFile("beratungsbericht.doc");
            var supplier = new Supplier();
            var modules = new List<WordReportModule> { new WordReportModule { DocPath = module, NumTokens = numTokens } };
            WithApplication(() => new RenderEngineWord().MergeConsultingReport(supplier, new ZENTEFEN.Reporting.Reporting(), modules, file, null, false, true));

            // Exactly three recorded calls: epc markers go to SuppressConditionalText, which
            // records nothing, and tokens without a parameter end in a colon.
            CollectionAssert.AreEqual(new[] { "Projekt:", "UWert:Außenwand", "Bauteiltabelle:" }, supplier.Asked);
            string[] lines = File.ReadAllLines(file);
            string all = string.Join("\n", lines);
            CollectionAssert.Contains(lines, "Beratungsbericht für Einfamilienhaus Musterstraße 1");
            CollectionAssert.Contains(lines, "Die Außenwand hat einen U-Wert von 0,24 W/(m²K).");
            CollectionAssert.Contains(lines, "| Außenwand | 0,24 |");
            CollectionAssert.Contains(lines, "Bitte beachten Sie die Hinweise.");
            // Förderung occurs both in the suppressed text and in its markers, so its absence
            // shows that both the text and the markers were removed.
            StringAssert.DoesNotContain("Förderung", all);
            // No unreplaced token of any kind may remain in the merged document.
            StringAssert.DoesNotContain("{ep", all);
            StringAssert.DoesNotContain("Dummy-Tabelle", all);
        }
    }
}
