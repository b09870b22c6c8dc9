/*
 * Tests the reporting layer end to end through a sample host. HostReport stands in for a program
 * using the reporting API: it defines the Word tokens of the consulting report and a small report
 * tree, and reads its values from two mutable fields. UiScript drives modal dialogs from a timer
 * so that tests can click through them. A one-time setup writes a Word template and two module
 * documents with the Open XML SDK. The tests then merge and update a report directly, run the same
 * through the consulting-report dialog, go through the API's two dialogs as a user would, and
 * build a report from the tree under different print flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NUnit.Framework;
using ZENTEFEN;
using ZENTEFEN.PDM;
using ZENTEFEN.Reporting;
using ZENTEFEN.UI;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Timer = System.Windows.Forms.Timer;

namespace Tests.Reporting
{
    /// <summary>
    /// The host program's report type, as a program using the reporting API writes it: the report tree for the
    /// output dialog (ReportProcessor) and the Word tokens of the consulting report.
    /// </summary>
    public class HostReport : ReportingApiType
    {
        /// <summary>
        /// Parameter type used by the section token below, by GetParameterTypeName and by the test
        /// helper that gives each module a "Wand" parameter.
        /// </summary>
        public const int ParameterBauteil = 1;

        /// <summary>
        /// Public and mutable so a test can change the host's data between merge and update. The
        /// token lambdas read these fields at render time.
        /// </summary>
        public string Project = "Musterhaus";
        public string UValue = "0,24";

        public HostReport()
        {
            AddHeaderToken("Projekt", RpHeadlineType.Head1);
            AddTextToken("projekt", "Name des Projekts", (int)EpassConsultingReport.Parameter.ParameterType.None, p => Project);
            // The value spans two lines. The merge test expects exactly one line break across the
            // first two text controls.
            AddTextToken("bearbeiter", "Bearbeiter (zweizeilig)", (int)EpassConsultingReport.Parameter.ParameterType.None, p => "Erika Mustermann\nEnergieberaterin");
            AddHeaderToken("Bauteile", RpHeadlineType.Head1);
            // The section token receives the parameter value, for example "Wand", as p and builds
            // a three-row table: one header row, then "Außenwand" with UValue and "Dach".
            AddSectionToken("bauteile", "Tabelle der Bauteile", false, ParameterBauteil, p =>
            {
                RpItemTable table = Reporting.AddTable("Bauteile", RpTableType.NonFixed);
                table.AddColumn(new RpTableColumn(60, ContentAlignment.TopLeft, RpSizeType.Fixed));
                table.AddColumn(new RpTableColumn(40, ContentAlignment.TopRight, RpSizeType.Fixed));
                table.AddRow("Bauteil (" + p + ")", "U-Wert [W/(m²K)]");
                table.NumHeaderRow = 1;
                table.AddRow("Außenwand", UValue);
                table.AddRow("Dach", "0,14");
            });
        }

        /// <summary>
        /// Type 1 is named "Bauteil"; every other type is left to the base class.
        /// </summary>
        public override string GetParameterTypeName(int parameterType)
        {
            return parameterType == ParameterBauteil ? "Bauteil" : base.GetParameterTypeName(parameterType);
        }

        /// <summary>
        /// The host itself supplies the Word report; both flags are ignored.
        /// </summary>
        public override IWordReportSupplier MakeWordReportSupplier(bool suppress, bool adhocMode)
        {
            return this;
        }

        public override string GetDocumentName()
        {
            return "Wandbericht";
        }

        // report tree: group "bauteile" with the items "aufbau" and "uwert" (option "bFormel"), item "glaser"
        public override StringTreeNode GetRootNode2015(string filename = null)
        {
            return new StringTreeNode(null,
                new StringTreeNode("bauteile", new StringTreeNode("aufbau"), new StringTreeNode("uwert")),
                new StringTreeNode("glaser"));
        }

        /// <summary>
        /// Each group gets the title "Bauteile" whatever its id, which fits the single group in
        /// this tree. Its headline is printed before any child.
        /// </summary>
        public override void ParameterizeGroup<R, V>(RGroup2015<R, V> group, string id, PrintParameters printParameters)
        {
            group.title = "Bauteile";
            group.id = id;
            group.PrintBeforeChildren = (r, flags, v) => r.Reporting.AddHeadline("Bauteile", RpHeadlineType.Head1);
        }

        /// <summary>
        /// The id becomes the print flag name, so flags named "aufbau", "uwert" and "glaser" switch
        /// the items on and off. The option of "uwert" is set in the processor test under
        /// "uwert.bFormel".
        /// </summary>
        public override void ParameterizeItem<R, V>(RItem2015<R, V> item, string id, PrintParameters printParameters)
        {
            item.PrintFlagName = id;
            switch (id)
            {
                case "aufbau":
                    item.title = "Schichtaufbau";
                    item.Print = (r, flags, v) =>
                    {
                        r.Reporting.AddHeadline("Schichtaufbau", RpHeadlineType.Head2);
                        RpItemTable table = r.Reporting.AddTable("Aufbau", RpTableType.NonFixed);
                        table.AddColumn(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Fixed));
                        table.AddColumn(new RpTableColumn(30, ContentAlignment.TopRight, RpSizeType.Fixed));
                        table.AddRow("Material", "d [cm]");
                        table.NumHeaderRow = 1;
                        table.AddRow("Kalkzementputz", "1,5");
                        table.AddRow("Mauerwerk", "36,5");
                    };
                    break;
                case "uwert":
                    item.title = "U-Wert";
                    item.AddOption("bFormel", "mit Berechnungsformel");
                    item.Print = (r, flags, v) =>
                    {
                        r.Reporting.AddHeadline("U-Wert", RpHeadlineType.Head2);
                        r.Reporting.AddText("U = " + UValue + " W/(m|2|HK)", true);
                        // The formula line appears only when the option is true for the current
                        // flags. That gives two texts with the option on and one without.
                        if (item.GetBooleanOptionValue("bFormel", flags, v))
                            r.Reporting.AddText("U = 1 / (R|si|D + Σ d/λ + R|se|D)", true);
                    };
                    break;
                case "glaser":
                    item.title = "Feuchteschutz (Glaser)";
                    item.Print = (r, flags, v) =>
                    {
                        r.Reporting.AddHeadline("Feuchteschutz", RpHeadlineType.Head1);
                        r.Reporting.AddText("Kein Tauwasser im Bauteil.", false);
                    };
                    break;
            }
        }
    }

    /// <summary>
    /// Drives modal windows from a timer, as a user would: each step waits for its window and acts on it;
    /// message boxes that come up on the way are closed and their captions kept.
    /// </summary>
    internal sealed class UiScript : IDisposable
    {
        /// <summary>
        /// Steps run in order. A step returns false while its window is not there yet, stays at the
        /// head of the queue, and is tried again on the next tick.
        /// </summary>
        private readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread and keeps ticking while a modal dialog runs
        /// its message loop, so steps can act inside ShowDialog calls made by the code under test.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 150 };
        public readonly List<string> ClosedMessageBoxes = new List<string>();

        public UiScript()
        {
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to a list first, because closing a form changes
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // A message box is recognised by its type name. One box is closed per tick,
                    // and that tick runs no step.
                    if (f.GetType().FullName.Contains("MessageBox"))
                    {
                        ClosedMessageBoxes.Add(f.Text);
                        f.Close();
                        return;
                    }
                }
                // Only the head step runs, and it is removed only once it reports success.
                if (steps.Count > 0 && steps.Peek()())
                    steps.Dequeue();
            };
            timer.Start();
        }

        /// <summary>
        /// True once every queued step has succeeded. The tests check this after the dialog-opening
        /// call has returned.
        /// </summary>
        public bool Done
        {
            get { return steps.Count == 0; }
        }

        public UiScript Then(Func<bool> step)
        {
            steps.Enqueue(step);
            return this;
        }

        /// <summary>answers the file dialog titled title with path (Mono's dialog: file name box, then Open/Save)</summary>
        public UiScript AnswerFileDialog(string title, string path)
        {
            // Finds the dialog by its exact caption. The file name box is the first control whose
            // type is exactly ComboBox with DropDown style. The step then clicks "Open" or "Save".
            // If the dialog lacks either control, First throws inside the tick.
            return Then(() =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == title);
                if (f == null)
                    return false;
                ComboBox name = All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = path;
                All(f).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                return true;
            });
        }

        /// <summary>waits for a form of type T and acts on it once</summary>
        public UiScript On<T>(Action<T> action) where T : Form
        {
            return Then(() =>
            {
                // Only a visible form counts, so a form that exists but is not yet shown is waited
                // for.
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null)
                    return false;
                action(f);
                return true;
            });
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each control before its children.
        /// </summary>
        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control cc in All(c))
                    yield return cc;
            }
        }

        /// <summary>
        /// Matches the button text exactly, including any &amp; mnemonic and padding spaces. If no
        /// such button exists, First throws.
        /// </summary>
        public static void Click(Control parent, string text)
        {
            All(parent).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Stops the timer; steps still queued are never run.
        /// </summary>
        public void Dispose()
        {
            timer.Dispose();
        }
    }

    [TestFixture]
    public class ConsultingReportTests
    {
        /// <summary>
        /// Output directory shared by all tests of the fixture and filled once in the one-time
        /// setup.
        /// </summary>
        private string dir;

        [OneTimeSetUp]
        public void MakeTemplateAndModules()
        {
            dir = Path.Combine(TestContext.CurrentContext.WorkDirectory, "consulting-out");
            // Removed and recreated so that no file from an earlier run is read by mistake.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            MakeTemplate(Path.Combine(dir, "vorlage.docx"));
            // module 1: a token split over two runs, a two-line text token, a section token with parameter, conditional text
            MakeDocx(Path.Combine(dir, "modul1.docx"), null,
                Para(null, "Beratungsbericht für {ept:pro", "jekt}"),
                Para(null, "Bearbeiter: {ept:bearbeiter}"),
                Para(null, "{eps:bauteile:Wand}"),
                Para(null, "{epc:start:keller}"),
                Para(null, "Der Keller bleibt unbeheizt."),
                Para(null, "{epc:end}"));
            // module 2: a paragraph style only the module defines
            MakeDocx(Path.Combine(dir, "modul2.docx"), "Zitat",
                Para("Zitat", "Anhang zum Projekt {ept:projekt}"));
        }

        /// <summary>
        /// Each string becomes its own run. That lets a token be split across runs, as "{ept:pro"
        /// and "jekt}" are. Preserved spaces keep leading and trailing blanks of a run.
        /// </summary>
        private static W.Paragraph Para(string style, params string[] runs)
        {
            W.Paragraph p = new W.Paragraph();
            if (style != null)
                p.ParagraphProperties = new W.ParagraphProperties(new W.ParagraphStyleId { Val = style });
            foreach (string r in runs)
                p.Append(new W.Run(new W.Text(r) { Space = SpaceProcessingModeValues.Preserve }));
            return p;
        }

        /// <summary>
        /// The default paragraph style has the id "Standard" and uses Arial at size 22 half-points,
        /// that is 11 pt. An optional custom style based on it is added in italic blue, so a module
        /// can carry a style the template lacks.
        /// </summary>
        private static W.Styles MakeStyles(string extraStyle)
        {
            W.Styles styles = new W.Styles(
                new W.Style(new W.StyleName { Val = "Normal" }, new W.StyleRunProperties(new W.RunFonts { Ascii = "Arial", HighAnsi = "Arial" }, new W.FontSize { Val = "22" }))
                { Type = W.StyleValues.Paragraph, StyleId = "Standard", Default = true });
            if (extraStyle != null)
                styles.Append(new W.Style(new W.StyleName { Val = extraStyle }, new W.BasedOn { Val = "Standard" },
                    new W.StyleRunProperties(new W.Italic(), new W.Color { Val = "1F4E79" }))
                { Type = W.StyleValues.Paragraph, StyleId = extraStyle, CustomStyle = true });
            return styles;
        }

        /// <summary>
        /// The document is saved when the using block disposes it.
        /// </summary>
        private static void MakeDocx(string file, string extraStyle, params W.Paragraph[] paragraphs)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = doc.AddMainDocumentPart();
                main.AddNewPart<StyleDefinitionsPart>().Styles = MakeStyles(extraStyle);
                main.Document = new W.Document(new W.Body(paragraphs));
            }
        }

        /// <summary>template: A4, styles, a header with the project token, a footer with a section token</summary>
        private static void MakeTemplate(string file)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = doc.AddMainDocumentPart();
                // the styles the report engine's tables and texts refer to come from the template
                W.Styles styles = MakeStyles(null);
                // Adds the paragraph style "ZHText" and a bordered table style named "Table Grid"
                // with the id "Tabellengitternetz".
                styles.Append(new W.Style(new W.StyleName { Val = "ZHText" }, new W.BasedOn { Val = "Standard" }) { Type = W.StyleValues.Paragraph, StyleId = "ZHText", CustomStyle = true });
                styles.Append(new W.Style(new W.StyleName { Val = "Table Grid" }, new W.StyleTableProperties(new W.TableBorders(
                    new W.TopBorder { Val = W.BorderValues.Single, Size = 4 }, new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 })))
                { Type = W.StyleValues.Table, StyleId = "Tabellengitternetz" });
                main.AddNewPart<StyleDefinitionsPart>().Styles = styles;
                HeaderPart header = main.AddNewPart<HeaderPart>();
                // The header carries a text token and the footer a section token. The merge test
                // expects both to be replaced even though neither belongs to a module.
                header.Header = new W.Header(Para(null, "Energieberatung – Projekt {ept:projekt}"));
                FooterPart footer = main.AddNewPart<FooterPart>();
                footer.Footer = new W.Footer(Para(null, "{eps:bauteile:Wand}"));
                // Sizes are in twentieths of a point: 11906 × 16838 is A4. Margins of 1134 and
                // 1418 are 2 cm and 2.5 cm, and 567 is 1 cm.
                main.Document = new W.Document(new W.Body(
                    new W.Paragraph(),
                    new W.SectionProperties(
                        new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(header) },
                        new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(footer) },
                        new W.PageSize { Width = 11906, Height = 16838 },
                        new W.PageMargin { Top = 1134, Bottom = 1134, Left = 1418, Right = 1134, Header = 567, Footer = 567 })));
            }
        }

        /// <summary>
        /// Joins the body paragraphs with newlines. Header and footer text is not included.
        /// </summary>
        private static string BodyText(string file)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(file, false))
                return string.Join("\n", doc.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().Select(p => p.InnerText));
        }

        /// <summary>
        /// Each module gets one "Bauteil" parameter named "Wand", matching the token
        /// {eps:bauteile:Wand}. The module object travels in Tag.
        /// </summary>
        private List<WordReportModule> Modules(params string[] names)
        {
            return names.Select(n =>
            {
                var module = new EpassConsultingReport.Module();
                module.fileBuffer.origFilePath = Path.Combine(dir, n);
                module.parameters.Add(new EpassConsultingReport.Parameter { type = HostReport.ParameterBauteil, name = "Wand", typeName = "Bauteil" });
                return new WordReportModule { DocPath = module.fileBuffer.origFilePath, Tag = module };
            }).ToList();
        }

        /// <summary>
        /// Connects the dialog's callbacks to the host. Message boxes are collected in the given
        /// list, so a test can assert that none was raised.
        /// </summary>
        private static ReportingFunctions<HostReport, DummyVariantType> Functions(HostReport host, List<string> messages)
        {
            return new ReportingFunctions<HostReport, DummyVariantType>
            {
                ShowMessageBox = messages.Add,
                ParameterizeGroup = (g, id, p) => host.ParameterizeGroup(g, id, p),
                ParameterizeItem = (i, id, p) => host.ParameterizeItem(i, id, p),
                MakeWordReportSupplier = (suppress, adhoc) => host,
                MergeModuleParameterList = host.MergeModuleParameterList,
                GetParameterColumn2 = host.GetParameterColumn2,
                GetVariantList = host.GetVariantList,
            };
        }

        [Test]
        public void MergeBuildsTheReportFromTemplateAndModulesAndUpdateRefreshesTheTokens()
        {
            string output = Path.Combine(dir, "bericht-merge.docx");
            var host = new HostReport();
            List<WordReportModule> modules = Modules("modul1.docx", "modul2.docx");
            ReportMergerDocX<HostReport, DummyVariantType>.MergeAndUpdateResult result = null;
            // The result is taken from the completion event. The asserts right after Merge and
            // Update rely on this handler having run by the time those calls return.
            RunWorkerCompletedEventHandler done = (s, e) => result = (ReportMergerDocX<HostReport, DummyVariantType>.MergeAndUpdateResult)e.Result;

            ReportMergerDocX<HostReport, DummyVariantType>.Merge(new ReportMergerDocX<HostReport, DummyVariantType>.MergeConfig
            {
                TemplateFilename = Path.Combine(dir, "vorlage.docx"), OutputFilename = output, WordReportSupplier = host,
                WordReportModules = modules, LockTokensForUpdate = true, UpdateFieldsOnOpen = false
            }, done, output);

            Assert.IsNotNull(result);
            Assert.IsNull(result.MessageToShow);
            string text = BodyText(output);
            StringAssert.Contains("Beratungsbericht für Musterhaus", text);
            StringAssert.Contains("Erika Mustermann", text);
            StringAssert.Contains("Der Keller bleibt unbeheizt.", text);
            StringAssert.Contains("Anhang zum Projekt Musterhaus", text);
            // No brace left means every token was replaced, including the split one and the
            // conditional start and end markers.
            Assert.IsFalse(text.Contains("{"), "no token left: " + text);
            using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
            {
                MainDocumentPart main = doc.MainDocumentPart;
                // text tokens are locked content controls tagged prefix|token|parameter|module
                var tags = main.Document.Body.Descendants<W.SdtRun>().Select(s => s.SdtProperties.GetFirstChild<W.Tag>().Val.Value).ToList();
                // The last field is the module index: "ept|projekt||1" is the projekt token of the
                // second module. The parameter field is empty for text tokens.
                CollectionAssert.AreEqual(new[] { "ept|projekt||0", "ept|bearbeiter||0", "ept|projekt||1" }, tags);
                // The two-line token value produces a single Break across the first two content
                // controls.
                Assert.AreEqual(1, main.Document.Body.Descendants<W.SdtRun>().First().Descendants<W.Break>().Count() + main.Document.Body.Descendants<W.SdtRun>().ElementAt(1).Descendants<W.Break>().Count());
                // the section token became a block with the table
                W.SdtBlock block = main.Document.Body.Descendants<W.SdtBlock>().Single();
                // The section tag keeps the parameter "Wand" and module index 0, which Update
                // later checks against the modules it is given.
                Assert.AreEqual("eps|bauteile|Wand|0", block.SdtProperties.GetFirstChild<W.Tag>().Val.Value);
                W.Table table = block.Descendants<W.Table>().Single();
                // Three rows: the header row, "Außenwand" and "Dach".
                Assert.AreEqual(3, table.Elements<W.TableRow>().Count());
                StringAssert.Contains("Bauteil (Wand)", table.InnerText);
                StringAssert.Contains("0,24", table.InnerText);
                // the module's own style was copied, the header token replaced
                Assert.IsTrue(main.StyleDefinitionsPart.Styles.Elements<W.Style>().Any(s => s.StyleId == "Zitat"));
                StringAssert.Contains("Projekt Musterhaus", string.Join(" ", main.HeaderParts.Select(h => h.Header.InnerText)));
                // a section token in the footer belongs to no module
                StringAssert.Contains("Außenwand", string.Join(" ", main.FooterParts.Select(f => f.Footer.InnerText)));
            }

            // Update: the host's data changed; the tokens of the existing report are rendered anew
            // (a content control of Word without a tag, as a table of contents, stays as it is)
            using (WordprocessingDocument doc = WordprocessingDocument.Open(output, true))
                doc.MainDocumentPart.Document.Body.PrependChild(new W.SdtBlock(new W.SdtProperties(), new W.SdtContentBlock(new W.Paragraph(new W.Run(new W.Text("Inhalt"))))));
            host.Project = "Musterhaus (saniert)";
            host.UValue = "0,18";
            result = null;
            // Same modules, changed host data: every tagged token is rendered again, so 0,24
            // disappears and 0,18 appears.
            ReportMergerDocX<HostReport, DummyVariantType>.Update(new ReportMergerDocX<HostReport, DummyVariantType>.UpdateConfig
            {
                OutputFilename = output, WordReportSupplier = host, WordReportModules = modules
            }, done, output);
            Assert.IsNull(result.MessageToShow);
            text = BodyText(output);
            StringAssert.Contains("Beratungsbericht für Musterhaus (saniert)", text);
            StringAssert.Contains("Anhang zum Projekt Musterhaus (saniert)", text);
            StringAssert.Contains("0,18", text);
            Assert.IsFalse(text.Contains("0,24"));

            // modules in another order: the first one has no parameter "Bauteil (Wand)" any more, Update refuses
            List<WordReportModule> swapped = Modules("modul2.docx", "modul1.docx");
            ((EpassConsultingReport.Module)swapped[0].Tag).parameters.Clear();
            ReportMergerDocX<HostReport, DummyVariantType>.Update(new ReportMergerDocX<HostReport, DummyVariantType>.UpdateConfig
            {
                OutputFilename = output, WordReportSupplier = host, WordReportModules = swapped
            }, done, output);
            StringAssert.Contains("Die Aktualisierung des Berichts kann nicht durchgeführt werden", result.MessageToShow);
        }

        [Test]
        public void FormConsultingReport2ListsModulesAndParametersAndGeneratesAndUpdatesTheReport()
        {
            var host = new HostReport();
            var messages = new List<string>();
            // Settings are kept in memory and not written to a file.
            var persistency = new ZENTEFEN.Persistency.PersistencyNonStatic(false) { dontWriteSettingsToFile = true };
            var settings = new ReportingSettings<DummyVariantType>
            {
                name = "Musterhaus", projectsDir = dir,
                reportGeneratorDir = new PersistentDirectoryName(dir, "test.report_generator_dir", persistency, ""),
                WordvorlagenDir = new PersistentDirectoryName(dir, "test.wordvorlagen_dir", persistency, "")
            };
            // Token locking is switched on so the report generated below can be updated
            // afterwards.
            var report = new EpassConsultingReport { LockTokensForUpdate = true };
            report.templateFile.origFilePath = Path.Combine(dir, "vorlage.docx");
            foreach (string name in new[] { "modul1.docx", "modul2.docx" })
            {
                var module = new EpassConsultingReport.Module();
                module.fileBuffer.origFilePath = Path.Combine(dir, name);
                report.modules.Add(module);
            }
            string output = Path.Combine(dir, "bericht-dialog.docx");

            using (var dlg = new DlgConsultingReport2<HostReport, DummyVariantType>(settings, Functions(host, messages), report))
            {
                dlg.Eform.SetBindingObject(report, null, null, true);
                dlg.Show();
                // Lets the dialog finish showing and fill its grids before they are read.
                Application.DoEvents();

                // the modules, and the parameters read from their tokens ({eps:bauteile:Wand} in module 1)
                DataGridView[] grids = UiScript.All(dlg).OfType<DataGridView>().ToArray();
                Assert.AreEqual(new[] { "modul1.docx", "modul2.docx" }, grids[0].Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value).ToArray());
                // Module 1 holds five tokens: projekt, bearbeiter, the bauteile section and the
                // start and end markers of the conditional text.
                Assert.AreEqual(5, report.modules[0].numTokens);
                Assert.AreEqual(1, report.modules[0].parameters.Count);
                Assert.AreEqual("Bauteil", report.modules[0].parameters[0].typeName);
                Assert.AreEqual("Wand", report.modules[0].parameters[0].name);
                CollectionAssert.IsEmpty(report.modules[1].parameters);
                // Selecting the first module fills the parameter grid with its parameters, shown
                // as "type (name)".
                grids[0].CurrentCell = grids[0][0, 0];
                Assert.AreEqual("Bauteil (Wand)", grids[1][0, 0].Value);
                Assert.IsTrue(UiScript.All(dlg).OfType<Label>().Any(l => l.Text == "Parameter für Textmodul: modul1.docx"));

                // generate: the save dialog gets the file name; opening it in Word fails here (no Word) with a message box
                using (UiScript script = new UiScript().AnswerFileDialog("Beratungsbericht erzeugen", output))
                {
                    UiScript.Click(dlg, "&Beratungsbericht erstellen");
                    Assert.IsTrue(script.Done);
                }
                StringAssert.Contains("Beratungsbericht für Musterhaus", BodyText(output));
                StringAssert.Contains("Außenwand", BodyText(output));

                host.Project = "Musterhaus (saniert)";
                using (UiScript script = new UiScript().AnswerFileDialog("Beratungsbericht aktualisieren", output))
                {
                    UiScript.Click(dlg, "Beratungsbericht aktualisieren");
                    Assert.IsTrue(script.Done);
                }
                StringAssert.Contains("Beratungsbericht für Musterhaus (saniert)", BodyText(output));
                CollectionAssert.IsEmpty(messages);
            }
        }

        [Test]
        public void ReportingApiReadmeExample()
        {
            string module = Path.Combine(dir, "modul1.docx");
            string template = Path.Combine(dir, "vorlage.docx");
            // the user: unticks "Feuchteschutz (Glaser)" and closes the output dialog; in the generator adds a module, picks the template, closes
            UiScript user = new UiScript();
            user.On<DlgOutput<ReportingApiType, DummyVariantType>>(dlg =>
                {
                    TreeView tree = UiScript.All(dlg).OfType<TreeView>().First();
                    // Unticking the node turns off the "glaser" print flag, which is checked in
                    // the project data at the end.
                    tree.Nodes.Cast<TreeNode>().First(n => n.Text == "Feuchteschutz (Glaser)").Checked = false;
                    dlg.Close();
                })
                .On<DlgConsultingReport2<ReportingApiType, DummyVariantType>>(dlg => dlg.BeginInvoke((Action)(() => UiScript.Click(dlg, "Hinzufügen ..."))))
                .AnswerFileDialog("Word-Datei wählen", module)
                .On<DlgConsultingReport2<ReportingApiType, DummyVariantType>>(dlg => dlg.BeginInvoke((Action)(() => UiScript.Click(dlg, "Wählen ..."))))
                .AnswerFileDialog("Vorlagendatei wählen", template)
                .On<DlgConsultingReport2<ReportingApiType, DummyVariantType>>(dlg => UiScript.Click(dlg, "          Schließen          "));

            // README example (/work/notes/consulting.md), exactly: the host program calls the API with its project data as XML
            ReportingApi api = new ReportingApi();
            // An empty string stands for no project data; the returned XML holds the defaults,
            // including the print flags.
            string xml = api.OpenOutputDlg(new HostReport(), "");      // no project data yet: the defaults
            // The XML from the first dialog goes into the second one and comes back extended with
            // the chosen module and template.
            xml = api.OpenGeneratorDlg(new HostReport(), xml);         // the project data go in again, come back with the module
            api.Close();
            XDocument project = XDocument.Parse(xml);
            // Print flags sit in the XML as "element" entries with a key and a nested value.
            foreach (var flag in project.Descendants("values").Elements("element"))
                Console.WriteLine(flag.Element("key").Value + " = " + flag.Element("value").Element("value").Value);
            Console.WriteLine("Textmodul: " + project.Descendants("origFilePath").First().Value);
            // end of the README example

            Assert.IsTrue(user.Done);
            user.Dispose();
            // The same XML parsed into typed project data, which the asserts read.
            ReportingApiProjectData data = ReportingApiProjectData.FromXml(xml);
            Assert.IsFalse(data.printFlags.GetBool("glaser"));
            Assert.IsTrue(data.printFlags.GetBool("aufbau"));
            Assert.AreEqual(1, data.consultingReport.modules.Count);
            Assert.AreEqual(module, data.consultingReport.modules[0].fileBuffer.origFilePath);
            Assert.AreEqual("Wand", data.consultingReport.modules[0].parameters.Single().name);
            Assert.AreEqual(template, data.consultingReport.templateFile.origFilePath);
        }

        [Test]
        public void ReportProcessorBuildsTheReportFromTheTreeAsThePrintFlagsSay()
        {
            var host = new HostReport();
            var messages = new List<string>();
            var flags = new ReportingPrintFlags();
            flags.SetValue("glaser", false);
            flags.SetValue("uwert.bFormel", true);
            // Switches on the page header, which the report then shows with the RTF text and the
            // logo.
            flags.SetValue("general.bWithHeaderAndFooter", true);
            string logo = Path.Combine(dir, "logo.png");
            // A 40 × 20 single-colour bitmap is saved as the logo file.
            using (var bmp = new Bitmap(40, 20)) { using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.SeaGreen); bmp.Save(logo); }
            var settings = new ReportingSettings<DummyVariantType>
            {
                headerRTF = @"{\rtf1\ansi Energieberatung}", headerHeight = 2, useHeaderLogo = true, headerLogoUseWidth = true, headerLogoWidth = 3,
                headerLogo = new SyberiaPicture { origFilePath = logo }
            };
            var processor = new ReportProcessor<HostReport, DummyVariantType>(host, flags, settings, Functions(host, messages));

            RGroup2015<HostReport, DummyVariantType> root = processor.InitRootGroup();
            // The tree gives the titles of the group and of the top-level item, in tree order.
            Assert.AreEqual(new[] { "Bauteile", "Feuchteschutz (Glaser)" }, root.Children.Select(c => c.Title(flags, null)).ToArray());
            var group = (RGroup2015<HostReport, DummyVariantType>)root.Children[0];
            Assert.AreEqual(new[] { "aufbau", "uwert" }, group.Children.Select(c => c.PrintFlagName).ToArray());
            Assert.IsTrue(group.Children[1].HasOptions);

            ZENTEFEN.Reporting.Reporting rep = processor.GenerateReport(flags, new DummyVariantType(), "Seite");
            string[] headlines = rep.Items.OfType<RpItemHeadline>().Select(h => h.Text.Text).ToArray();
            // With "glaser" off, only the group's headline and its two items' headlines appear, in
            // print order.
            Assert.AreEqual(new[] { "Bauteile", "Schichtaufbau", "U-Wert" }, headlines);
            Assert.AreEqual(1, rep.Items.OfType<RpItemTable>().Count());
            // Two texts: the U-value line plus the formula, because "uwert.bFormel" is true.
            Assert.AreEqual(2, rep.Items.OfType<RpItemText>().Count(), "U-value with formula");
            Assert.IsTrue(rep.PrintPageHeader);
            Assert.IsNotNull(rep.PageHeaderLogo);
            // The header height setting of 2 comes back on the report as 20.0.
            Assert.AreEqual(20.0, rep.PageHeaderHeight);

            // without group items nothing of the group, without the option no formula
            flags.SetValue("aufbau", false);
            flags.SetValue("uwert", false);
            flags.SetValue("glaser", true);
            rep = processor.GenerateReport(flags, new DummyVariantType(), "Seite");
            Assert.AreEqual(new[] { "Feuchteschutz" }, rep.Items.OfType<RpItemHeadline>().Select(h => h.Text.Text).ToArray());
            // Without a variant GenerateReport returns null.
            Assert.IsNull(new ReportProcessor<HostReport, DummyVariantType>(host, flags, settings, Functions(host, messages)).GenerateReport(flags, null, "") , "no variant, no report");

            // the print profile is saved to a file and loaded back
            string profile = Path.Combine(dir, "profil.txt");
            // Each flag is written as a typed line such as "bool uwert.bFormel = True".
            flags.SaveToKeyValueFile(profile);
            StringAssert.Contains("bool uwert.bFormel = True", File.ReadAllText(profile));
            var loaded = new ReportingPrintFlags();
            loaded.FillFromKeyValueFile(profile);
            Assert.IsTrue(ReportingPrintFlags.AreEqual(flags, loaded));
            Assert.IsFalse(loaded.GetBool("aufbau"));
            Assert.IsTrue(loaded.GetBool("uwert.bFormel"));
            // Reading the PNG logo as a profile file throws.
            Assert.Throws<Exception>(() => loaded.FillFromKeyValueFile(logo));
            CollectionAssert.IsEmpty(messages);
        }
    }
}
