/*
 * Runs the DBApp program inside the test process through DBApplication.Start, the way the launcher
 * starts it, and drives its window from WinForms timers. Run arms a timer that waits until the
 * main window is shown and the message loop is idle, hands the window to the test's job, and then
 * closes it so Start returns. A watchdog closes every form if the run does not end. WhenShown and
 * its wrappers queue further timers that find a modal dialog inside its own message loop and
 * answer it. Exceptions caught on timers go into the shared failure field, and Run rethrows them
 * after Start returns. The program keeps its state in statics of DBApplication, so SetUp resets
 * them by reflection and TearDown empties the entity caches and deletes the database copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

using DocumentFormat.OpenXml.Packaging;

using NUnit.Framework;

using ZENTEFEN;
using ZENTEFEN.Database;
using ZENTEFEN.Tests.Database;
using ZENTEFEN.UI.Frontend;

using static ZENTEFEN.Tests.Database.DBModuleTests;

namespace DBApp.Tests
{
    /// <summary>
    /// The program DBApp, started in-process as the launcher DBAppProduct starts it, with the splash
    /// starter's argument for a child process; driven from a WinForms timer (tool bar items clicked, modal dialogs
    /// answered), then its main window is closed so Application.Run returns. Each test on a copy of the shipped database.
    /// </summary>
    [TestFixture]
    public class ProgramTests
    {
        /// <summary>
        /// Folder of this test's database copy. It is also DBApplication.ProjectPath and the place
        /// where tests write their files, and TearDown deletes it.
        /// </summary>
        string dir;
        /// <summary>
        /// Process whose id goes into the -splash argument. It is killed before each start and in
        /// TearDown, so a test that calls Run twice never leaves two of them running.
        /// </summary>
        Process splash;
        /// <summary>
        /// Exception from a timer callback. It is kept here because Tick handlers run inside
        /// Application.Run. Run rethrows it once Start has returned, and most handlers use ?? so
        /// that the first failure wins.
        /// </summary>
        Exception failure;
        /// <summary>
        /// Timers created by WhenShown in the current run. Run disposes them at its end so that an
        /// answer that was never used cannot act on a window of a later run.
        /// </summary>
        readonly List<Timer> answerTimers = new List<Timer>();

        [SetUp]
        public void SetUp()
        {
            // DBModule.LocateDatabase takes the last known database when it exists
            dir = ShippedDatabases.Copy("dbapp_program_", out _, out _);

            // A failure left over from the previous test would otherwise be rethrown by this
            // test's Run.
            failure = null;
            // The statics are cleared first and the launcher's values are set after that; every
            // test then starts in German, which the tool bar texts in the assertions assume.
            ResetProgram();
            LauncherSettings("de_DE");
        }

        /// <summary>The program runs once per process: what a former run left in the statics of DBApplication goes.</summary>
        static void ResetProgram()
        {
            // The licence state of a former run, for example the refused licence check, would
            // otherwise carry over into this test.
            ZENTEFENApplicationBase.ResetInstanceBase();
            ZENTEFENApplicationBase.ELicense = null;
            // Each name must match a static field of DBApplication exactly. StaticField returns
            // null for an unknown name, and SetStatic then throws a NullReferenceException.
            foreach (string name in new[] { "_dbm2", "_eem", "dlgPrint", "_sfd", "_ofd", "_sfdExport", "_waitWindow", "initialFile", "_fileName", "killStartProcess", "documentDir", "tempDir", "helpFile" })
                SetStatic(name, null);
            // A true flag left over from a former run would make closing the main window ask
            // whether to save, and that question would block the run.
            SetStatic("projectModified", false);
            DBApplication.dbModule = null;
            DBApplication.toolStrip = null;
            DBApplication.tlp = null;
            DBApplication.FVIDReport = false;
            DBApplication.checkLicense = false;
            DBApplication.applicationId = 0;
            // With this output type, errors are collected in EError.SavedErrors instead of being
            // shown. The tests assert that this list is empty after each run.
            EError.SetOutputType(EError.ErrorOutputType.ShowAfterProgramEnd);
            EError.ShowSavedErrors();
        }

        /// <summary>
        /// The settings of the launcher (DBApp/src/Program.cs). The program's files (about.rtf, DocXTemplate.docx) lie
        /// beside DBApp.exe, here the test folder; in-process Application.StartupPath is the test host's folder.
        /// </summary>
        void LauncherSettings(string localeId)
        {
            // The restart test passes the value it reads from lang_config.txt here. SetUp passes
            // de_DE.
            DBApplication.LocaleId = localeId;
            DBApplication.multiLanguage = true;
            DBApplication.applicationInfo = new ApplicationInfo("DBApp", DBApplication.applicationVersion);
            DBApplication.ProjectPath = dir;
            DBApplication.DocXTemplate = Path.Combine(TestContext.CurrentContext.TestDirectory, "DocXTemplate.docx");
            DBApplication.aboutRTF = Path.Combine(TestContext.CurrentContext.TestDirectory, "about.rtf");
            // A new product object, so that nothing of a former test's DBAppProduct is reused.
            DBApplication.dbApplication = new DBAppProduct();
        }

        [TearDown]
        public void TearDown()
        {
            // The program may already have ended this process. It is killed only when it is still
            // running.
            if (splash != null && !splash.HasExited)
                splash.Kill();
            // The entity caches were filled from this test's database copy, which is deleted next;
            // the next test would otherwise read stale entries.
            foreach (Entities entity in Enum.GetValues(typeof(Entities)))
                DBTools.EmptyCache(entity);
            ZENTEFENApplicationBase.ResetInstanceBase();
            ZENTEFENApplicationBase.ELicense = null;
            // A chained assignment that switches all three off. DBAppProduct.Main switches on the
            // first two, as the test of a direct start asserts.
            DBApplication.extendedFeuchteschutz = DBApplication.WithGlaserChecks = ZENTEFEN.Database.DBModuleSettings.ExtendedFeuchteschutz = false;
            ShippedDatabases.Delete(dir);
        }

        #region helpers
        /// <summary>
        /// Searches static fields, both public and non-public. It returns null when no field has
        /// this name.
        /// </summary>
        static FieldInfo StaticField(string name)
        {
            return typeof(DBApplication).GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        }

        static void SetStatic(string name, object value)
        {
            StaticField(name).SetValue(null, value);
        }

        /// <summary>
        /// The value is cast to T. For projectModified this unboxes a bool, so T must match the
        /// field's type.
        /// </summary>
        static T Static<T>(string name)
        {
            return (T)StaticField(name).GetValue(null);
        }

        static bool ProjectModified
        {
            get { return Static<bool>("projectModified"); }
        }

        /// <summary>The tool bar item (or item of a drop-down) with this text, else the one with this tool tip.</summary>
        static ToolStripItem Item(string text)
        {
            // Flattens the top-level items and one level of their drop-down items. Items nested
            // deeper are not searched.
            var items = DBApplication.toolStrip.Items.Cast<ToolStripItem>()
                .SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem ? ((ToolStripDropDownItem)i).DropDownItems.Cast<ToolStripItem>() : new ToolStripItem[0]))
                .ToList();
            // A match on the text across all items is tried before any match on the tool tip. An
            // item whose text differs is still found by its tool tip.
            ToolStripItem item = items.FirstOrDefault(i => i.Text == text) ?? items.FirstOrDefault(i => i.ToolTipText == text);
            // On failure the message lists every text searched, which shows what the tool bar
            // offers in the current language.
            Assert.IsNotNull(item, "no tool bar item " + text + " in " + string.Join(", ", items.Select(i => i.Text)));
            return item;
        }

        /// <summary>
        /// Available reflects the item's own setting. Visible would also be false whenever the tool
        /// strip itself is not on screen.
        /// </summary>
        static bool Shows(ToolStripItem item)
        {
            return item.Available;
        }

        /// <summary>
        /// Starts the program as the launcher does, with the splash starter's argument for the child process; the
        /// job gets the main window once it shows (from a timer: modal dialogs run their own message loop), then the
        /// main window is closed. A failure of the job is thrown here; a minute without an end closes every window.
        /// </summary>
        void Run(Action<ZENTEFEN.Database.DBModule> job, params string[] args)
        {
            // the main window is up once the message loop of Application.Run is idle with it shown
            bool idle = false;
            // Once true, the flag stays true, so a later idle event with the window hidden cannot
            // reset it.
            EventHandler onIdle = (s, e) => idle = idle || (DBApplication.dbModule != null && DBApplication.dbModule.Visible);
            Application.Idle += onIdle;
            // A WinForms timer ticks on the UI thread, so this handler runs inside Application.Run
            // and inside any modal loop that is running.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                ZENTEFEN.Database.DBModule main = DBApplication.dbModule;
                if (!idle)
                    return;
                // Stopped before the job runs, because the job pumps messages through DoEvents and
                // would otherwise fire this tick again and start the job a second time.
                timer.Stop();
                try
                {
                    DoEvents();
                    job(main);
                }
                catch (Exception ex)
                {
                    // Clearing the flag means that closing the window after a failed job does not
                    // stop on a save question that nobody answers.
                    failure = ex;
                    SetStatic("projectModified", false);
                }
                // The job may have closed the window itself. Closing the main window ends
                // Application.Run, and Start then returns.
                if (!main.IsDisposed && main.Visible)
                    main.Close();
            };
            // Allows 60000 ms, one minute, before any form is forced closed.
            Timer watchdog = new Timer { Interval = 60000 };
            watchdog.Tick += (s, e) =>
            {
                // again every 2 s until the program has ended
                watchdog.Interval = 2000;
                // An earlier failure is kept. The timeout message lists each open form's type and
                // caption to show what was left open.
                failure = failure ?? new TimeoutException("the program did not end: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "'")));
                SetStatic("projectModified", false);
                // The forms are closed in reverse order, so the newest dialogs go first. ToList
                // takes a copy because closing a form changes Application.OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    form.Close();
            };
            timer.Start();
            watchdog.Start();
            // A test that calls Run twice would otherwise leave the first process running.
            if (splash != null && !splash.HasExited)
                splash.Kill();
            // Starts sleep directly, without the shell, with 600 seconds as its argument. Its id
            // gives the -splash argument a live process.
            splash = Process.Start(new ProcessStartInfo("sleep", "600") { UseShellExecute = false });
            try
            {
                // The -splash argument comes first and the test's own arguments, such as a project
                // file, follow it. Start blocks until the message loop ends.
                DBApplication.Start(new[] { "-splash:" + splash.Id + ":0" }.Concat(args).ToArray());
            }
            finally
            {
                // The handlers and timers belong to this run only. Unhooking and disposing them
                // keeps them from firing during a later run.
                Application.Idle -= onIdle;
                timer.Dispose();
                watchdog.Dispose();
                // answers that were not needed do not wait for a later window
                foreach (Timer answer in answerTimers)
                    answer.Dispose();
                answerTimers.Clear();
            }
            // ExceptionDispatchInfo rethrows the exception with its original stack trace from the
            // timer callback.
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>The next visible form the predicate accepts gets the action (from a timer: works inside ShowDialog).</summary>
        void WhenShown(Func<Form, bool> predicate, Action<Form> action, bool required = true)
        {
            // Each call gets its own timer. It polls every 100 ms for up to 300 ticks, which is
            // about 30 s.
            Timer timer = new Timer { Interval = 100 };
            answerTimers.Add(timer);
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                // LastOrDefault picks the most recently opened visible form that matches, which is
                // the dialog on top.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && predicate(f));
                // Ticks are counted only while no form is found. The 300th empty tick gives up.
                if (form == null && ++ticks < 300)
                    return;
                timer.Stop();
                timer.Dispose();
                if (form == null)
                {
                    // With required false, a dialog that may or may not appear, such as the
                    // message after opening a document, is simply not waited for.
                    if (required)
                        failure = failure ?? new TimeoutException("no window came");
                    return;
                }
                try
                {
                    // The action runs on the UI thread inside the dialog's own loop. If it throws,
                    // the form is closed so that ShowDialog returns and the test can go on.
                    action(form);
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    form.Close();
                }
            };
            timer.Start();
        }

        void WhenShown<T>(Action<T> action) where T : Form
        {
            // This overload is always required and matches by runtime type, so subclasses of T are
            // accepted too.
            WhenShown(f => f is T, f => action((T)f));
        }

        void AnswerMessageBox(DialogResult answer, Action<string> check = null, bool required = true)
        {
            // The message box is recognised by the name of its type, not by a type reference.
            WhenShown(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                // The check receives the caption, a colon and the text. An empty caption gives a
                // leading ": ", as in the test of a direct start.
                if (check != null)
                    check(f.Text + ": " + MessageText(f));
                // Setting DialogResult on a modal form closes it, and ShowDialog returns this
                // value to the program.
                f.DialogResult = answer;
            }, required);
        }

        /// <summary>The text of Mono's message box (it paints its text itself).</summary>
        static string MessageText(Form messageBox)
        {
            // Takes the first non-public instance string field whose name contains "text". If
            // there is none, the result is an empty string.
            FieldInfo field = messageBox.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(fi => fi.FieldType == typeof(string) && fi.Name.Contains("text"));
            return field == null ? "" : (string)field.GetValue(messageBox);
        }

        /// <summary>Answers Mono's file dialog with this title: the file name, then its Save/Open button.</summary>
        void AnswerFileDialog(string title, string fileName)
        {
            WhenShown(f => f.Text == title, f =>
            {
                // The file name box is a control of exactly the type ComboBox with the DropDown
                // style. Single throws unless there is exactly one such box.
                ComboBox name = f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = fileName;
                // The only visible button other than Cancel is the dialog's Save or Open button.
                f.Controls.OfType<Button>().Single(b => b.Visible && b.Text != "Cancel").PerformClick();
            });
        }
        #endregion

        [Test]
        public void TheMainWindowShowsTheToolBarAndTheConstructionDatabase()
        {
            Run(main =>
            {
                // The tool bar belongs to the main window, which the job received from Run.
                Assert.AreSame(main, DBApplication.toolStrip.FindForm(), "the tool bar is in the main window");
                Assert.IsTrue(((ToolStripButton)Item("Konstruktionen")).Checked);
                Assert.IsTrue(Shows(Item("Baustoffe")));
                Assert.IsTrue(Shows(Item("Energieeinsparung")));
                Assert.IsTrue(Shows(Item("Ausgabe")), "output of the selected construction");
                // Neu is hidden with Available false in the construction mode.
                Assert.IsFalse(Shows(Item("Neu")), "project buttons only in the energy-saving mode");
                Assert.AreEqual("ZENTEFEN DBApp - Konstruktionen", main.Text);
                Assert.IsTrue(main.mainPanel.Visible);
                Assert.Greater(Grid(main).Rows.Count, 0);
                Assert.IsInstanceOf<EConstruction>(main.edbObj);
                // The program ends the process whose id it received through -splash; the test
                // waits up to 5000 ms for that.
                Assert.IsTrue(splash.WaitForExit(5000), "the splash screen was ended");
            });
            // Errors are collected during the run and checked only once Start has returned.
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        [Test]
        public void StartedWithoutTheSplashStartersArgumentTheProgramSaysSoAndEnds()
        {
            string message = null;
            // The answer is queued before Main runs because the message box blocks inside Main. No
            // Run is used here, so the message box's own loop fires the timer.
            AnswerMessageBox(DialogResult.OK, text => message = text);
            DBAppProduct.Main(new string[0]);
            // Run is not used here, so the answer timers are disposed by hand.
            foreach (Timer answer in answerTimers)
                answer.Dispose();
            // The message box has an empty caption, which gives the leading ": ".
            Assert.AreEqual(": Dieses Programm kann nicht direkt gestartet werden!", message);
            Assert.IsNull(DBApplication.dbModule, "no main window");
            // the launcher switched on the WTA 6-4 page and the Glaser conditions
            Assert.IsTrue(DBApplication.extendedFeuchteschutz);
            Assert.IsTrue(DBApplication.WithGlaserChecks);
        }

        [Test]
        public void BaustoffeShowsTheMaterialDatabaseAndKonstruktionenReturns()
        {
            Run(main =>
            {
                // DoEvents lets the switch of modules finish before its state is checked.
                Item("Baustoffe").PerformClick();
                DoEvents();
                // The materials module is read from the static _dbm2, which is non-null after the
                // click.
                ZENTEFEN.Database.DBModule materials = Static<ZENTEFEN.Database.DBModule>("_dbm2");
                Assert.IsNotNull(materials);
                Assert.IsTrue(((ToolStripButton)Item("Baustoffe")).Checked);
                Assert.IsFalse(((ToolStripButton)Item("Konstruktionen")).Checked);
                Assert.IsTrue(materials.mainPanel.Visible);
                Assert.IsFalse(main.mainPanel.Visible);
                // Both modules show inside the one main window. Switching toggles which mainPanel
                // is visible and changes the window title.
                Assert.AreSame(main, materials.mainPanel.FindForm(), "the material database is shown in the main window");
                Assert.AreEqual("ZENTEFEN DBApp - Baustoffe", main.Text);
                Assert.IsFalse(Shows(Item("Ausgabe")), "no construction output for materials");
                Assert.Greater(Grid(materials).Rows.Count, 0);
                Assert.IsInstanceOf<EMaterial>(materials.edbObj);

                Item("Konstruktionen").PerformClick();
                DoEvents();
                Assert.IsTrue(((ToolStripButton)Item("Konstruktionen")).Checked);
                Assert.IsTrue(main.mainPanel.Visible);
                Assert.IsFalse(materials.mainPanel.Visible);
                Assert.AreEqual("ZENTEFEN DBApp - Konstruktionen", main.Text);
                Assert.IsInstanceOf<EConstruction>(main.edbObj);
                Assert.IsTrue(Shows(Item("Ausgabe")));
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        /// <summary>The texts of the report's print items (headlines and text paragraphs).</summary>
        static List<string> Texts(ZENTEFEN.Reporting.RenderEnginePrinter printer)
        {
            // Takes the default field and the other fields of each PITable. Null fields, fields
            // without a value and all other kinds of print item are skipped.
            return printer.PrintItems.OfType<ZENTEFEN.Reporting.PITable>()
                .SelectMany(t => new[] { t.defaultField }.Concat(t.Fields))
                .Where(f => f != null && f.value != null).Select(f => f.value.ToString()).ToList();
        }

        /// <summary>The pages of the document, printed into a preview controller (Mono prints through CUPS: needs a printer).</summary>
        static int PageCount(PrintDocument document)
        {
            // The controller is swapped only for this count and restored in finally. A failed
            // print therefore does not leave the preview controller on the document.
            PrintController saved = document.PrintController;
            PreviewPrintController controller = new PreviewPrintController();
            document.PrintController = controller;
            try
            {
                document.Print();
            }
            finally
            {
                document.PrintController = saved;
            }
            // Print fills the preview controller with one entry per printed page, so its length is
            // the page count.
            return controller.GetPreviewPageInfo().Length;
        }

        /// <summary>Opens Ausgabe > Drucken (or clicks Ausgabe itself) and gives the texts and page count of the report in the print preview.</summary>
        void Preview(out List<string> texts, out int pages, bool clickAusgabe = false)
        {
            List<string> shownTexts = null;
            int shownPages = 0;
            // The handler is queued before the click because the preview opens as a modal dialog
            // and the click returns only after dlg.Close.
            WhenShown<ZENTEFEN.Reporting.DlgPrintPreview>(dlg =>
            {
                Assert.AreSame(dlg.renderEnginePrinter.printDocument, dlg.PrintDocument);
                shownTexts = Texts(dlg.renderEnginePrinter);
                shownPages = PageCount(dlg.PrintDocument);
                dlg.Close();
            });
            if (clickAusgabe)
            {
                // Exactly one split button is titled Ausgabe. Its button part runs the default
                // item, which must be Drucken.
                ToolStripSplitButton output = DBApplication.toolStrip.Items.OfType<ToolStripSplitButton>().Single(i => i.Text == "Ausgabe");
                Assert.AreSame(Item("Drucken"), output.DefaultItem);
                output.PerformButtonClick();
            }
            else
                Item("Drucken").PerformClick();
            // Null means the preview handler never ran before the click returned.
            Assert.IsNotNull(shownTexts, "the print preview was shown");
            texts = shownTexts;
            pages = shownPages;
        }

        [Test]
        public void DruckenShowsTheConstructionReportInThePrintPreview()
        {
            Run(main =>
            {
                EConstruction construction = (EConstruction)main.edbObj;
                List<string> texts;
                int pages;
                Preview(out texts, out pages);
                // headline, name, U-value with Rsi/Rse, the layer table
                CollectionAssert.IsSubsetOf(new[] { "Konstruktion", construction.name, "Baustoff" }, texts);
                // {0:N3} formats three decimals. The U-value computed here with 0.13 and 0.04 must
                // therefore round to the same text as the report's.
                Assert.IsTrue(texts.Contains(string.Format("U-Wert: {0:N3} W/(m2K)", construction.CalculateUValue(0.13, 0.04, ZENTEFEN.Database.DBModule.HeatFluxDirection, false))), string.Join(" | ", texts));
                foreach (EConstructionLayer layer in construction.layerList)
                    CollectionAssert.Contains(texts, layer.material.name);
                Assert.Greater(pages, 0);
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        [Test]
        public void WordAusgabeWritesTheConstructionReportAsDocx()
        {
            string file = Path.Combine(dir, "Konstruktion.docx");
            Run(main =>
            {
                EConstruction construction = (EConstruction)main.edbObj;
                // Queued before the click because the save dialog is modal inside the click.
                AnswerFileDialog("Word-Datei erzeugen", file);
                // opening the document afterwards (xdg-open) may fail here: its message is answered
                AnswerMessageBox(DialogResult.OK, null, false);
                Item("Word-Ausgabe").PerformClick();
                // The click returns only after the dialog and the writing, so the file can be
                // checked right away.
                Assert.IsTrue(File.Exists(file), "the .docx was written");
                // The document is opened read-only. InnerText joins all text of the body, so the
                // checks do not depend on how the runs are split.
                using (WordprocessingDocument document = WordprocessingDocument.Open(file, false))
                {
                    string text = document.MainDocumentPart.Document.Body.InnerText;
                    StringAssert.Contains("Konstruktion", text);
                    StringAssert.Contains(construction.name, text);
                    StringAssert.Contains("U-Wert", text);
                    foreach (EConstructionLayer layer in construction.layerList)
                        StringAssert.Contains(layer.material.name, text);
                }
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        [Test]
        public void KonstruktionExportierenWritesAnEeconFileThatReadsBack()
        {
            string file = Path.Combine(dir, "Export.eecon");
            EConstruction construction = null;
            Run(main =>
            {
                construction = (EConstruction)main.edbObj;
                AnswerFileDialog("Konstruktion exportieren", file);
                Item("Konstruktion exportieren").PerformClick();
            });
            // The export is checked after Run, once the program has ended.
            CollectionAssert.IsEmpty(EError.SavedErrors);
            Assert.IsTrue(File.Exists(file));
            EConstruction read = ZENTEFEN.PDM.ESerializeContext.DeserializeWrappedEObject(file) as EConstruction;
            Assert.IsNotNull(read);
            Assert.AreEqual(construction.name, read.name);
            // Layers are compared in order as "material name" plus thickness strings, so a changed
            // order or thickness fails.
            CollectionAssert.AreEqual(construction.layerList.Select(l => l.material.name + " " + l.thickness), read.layerList.Select(l => l.material.name + " " + l.thickness));
            // The U-values computed from the original and from the reread construction must agree
            // to within 1e-9.
            Assert.AreEqual(construction.CalculateUValue(0.13, 0.04, HeatFluxDirection.Horizontal, false), read.CalculateUValue(0.13, 0.04, HeatFluxDirection.Horizontal, false), 1e-9);
        }

        [Test]
        public void WithFVIDReportDruckenShowsTheWta64Report()
        {
            // Set before Run because the program reads the flag at start.
            DBApplication.FVIDReport = true;
            Run(main =>
            {
                EConstruction construction = (EConstruction)main.edbObj;
                List<string> texts;
                int pages;
                // Passes true, so the preview is opened through the Ausgabe split button itself.
                Preview(out texts, out pages, true);
                CollectionAssert.IsSubsetOf(new[] { "Konstruktionsname: " + construction.name, "Feuchteschutznachweis nach WTA 6-4", "Mindestkriterien nach DIN 4108-3 und WTA 6-4",
                    "Bewertung nach WTA 6-4", "Rechenservice:", "Haftungsausschluss:" }, texts);
                CollectionAssert.DoesNotContain(texts, "Konstruktion", "not the construction report");
                Assert.GreaterOrEqual(pages, 3, "construction, WTA check, evaluation (and disclaimer) each begin a page");
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        /// <summary>
        /// Searches for richTextBox1 at any depth. Its text must name the program with the current
        /// version and must not contain the word fehlt.
        /// </summary>
        void CheckAbout(Form about)
        {
            Assert.IsInstanceOf<FormAbout>(about);
            Assert.AreEqual("Über ZENTEFEN DBApp", about.Text);
            string text = about.Controls.Find("richTextBox1", true).Single().Text;
            StringAssert.Contains("ZENTEFEN DBApp " + DBApplication.applicationVersion, text);
            StringAssert.DoesNotContain("fehlt", text);
            about.Close();
        }

        [Test]
        public void UeberOpensTheAboutBoxWhenThereIsNoHelpFile()
        {
            Run(main =>
            {
                bool shown = false;
                // Queued before the click because the about box opens modally inside it.
                WhenShown<FormAbout>(about => { shown = true; CheckAbout(about); });
                ToolStripItem help = Item("Über ZENTEFEN DBApp");
                Assert.IsInstanceOf<ToolStripButton>(help, "without a help file the help button is the About button");
                help.PerformClick();
                Assert.IsTrue(shown);
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        [Test]
        public void HilfeWithAHelpFileOffersProgramHelpAndAbout()
        {
            // The file's contents are irrelevant: the help button depends only on the file being
            // present. HelpFile is set before Run because the tool bar is built at start.
            string helpFile = Path.Combine(dir, "DBApp.chm");
            File.WriteAllText(helpFile, "help");
            DBApplication.HelpFile = helpFile;
            Run(main =>
            {
                ToolStripSplitButton help = (ToolStripSplitButton)Item("Hilfe");
                Assert.IsTrue(ZENTEFEN.EHelp.EHelp.HelpAvailable);
                Assert.AreSame(Item("Hilfe zum Programm"), help.DefaultItem);
                // the topic of the construction database; Mono's Help.ShowHelp shows nothing (a stub), no error either
                Assert.AreEqual("databasewindow.htm", ZENTEFEN.EHelp.EHelp.defaultHelpTopic);
                help.PerformButtonClick();
                DoEvents();
                // After the help click only the main window may be visible. The message lists
                // every form if another one appeared.
                Assert.AreEqual(1, Application.OpenForms.Cast<Form>().Count(f => f.Visible), string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " " + f.Text + " " + f.Visible)));

                bool shown = false;
                WhenShown<FormAbout>(about => { shown = true; CheckAbout(about); });
                Item("Über ZENTEFEN DBApp").PerformClick();
                Assert.IsTrue(shown);
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        [Test]
        public void ClosingAsksToSaveAModifiedProject()
        {
            string file = Path.Combine(dir, "Projekt.eedb");
            bool closed = false;
            Run(main =>
            {
                // Records whether the program really closed its main window, checked after Run.
                main.FormClosed += (s, e) => closed = true;
                // Switches to the energy-saving module, which the program keeps in the static
                // _eem.
                Item("Energieeinsparung").PerformClick();
                DoEvents();
                EEM eem = Static<EEM>("_eem");
                Assert.IsTrue(eem.mainPanel.Visible);
                TabPagePanel wall = eem.GetTabPagePanels().Single(t => t.Craft == Crafts.ExternalWall);
                // Choosing a construction for the external wall is the edit that marks the project
                // as modified.
                wall.eConstruction2 = DBTools.GetConstructionFromDB(201);
                DoEvents();
                Assert.IsTrue(ProjectModified, "choosing a construction modifies the project");

                string question = null;
                // The Cancel answer is queued before Close. The program asks during closing, and
                // Cancel keeps it open.
                AnswerMessageBox(DialogResult.Cancel, text => question = text);
                main.Close();
                DoEvents();
                StringAssert.StartsWith("Programm schließen: Das aktuelle Projekt wurde geändert.", question);
                Assert.IsFalse(closed, "Abbrechen keeps the program open");
                Assert.IsTrue(main.Visible);

                // Ja: the save dialog, then the program ends
                AnswerMessageBox(DialogResult.Yes);
                // Yes leads to the save dialog, which gets this file name; after saving, the close
                // goes on and Start returns.
                AnswerFileDialog("Projektdatei speichern", file);
                main.Close();
            });
            CollectionAssert.IsEmpty(EError.SavedErrors);
            Assert.IsTrue(closed);
            Assert.IsTrue(File.Exists(file), "saved before closing");
            // The saved project is read into a fresh EEM outside the program, to show that the
            // chosen construction was written.
            EEM reread = new EEM();
            reread.LoadFromFile(file);
            Assert.AreEqual(DBTools.GetConstructionFromDB(201).name, reread.GetTabPagePanels().Single(t => t.Craft == Crafts.ExternalWall).eConstruction2.name);
        }

        [Test]
        public void ASwitchedOnLicenceCheckRefusesAndTheMainWindowDoesNotRun()
        {
            // ResetProgram sets checkLicense and applicationId back to their defaults. The licence
            // file and module id are not reset there, so the finally block clears them.
            DBApplication.checkLicense = true;
            DBApplication.applicationId = 2000120;
            DBApplication.licFileForLicenceProtector = "DBApp.lic";
            DBApplication.moduleId = "DBAPP";
            bool ran = false;
            try
            {
                Assert.AreEqual(ProgramReleases.PRO, DBApplication.programRelease);
                // The job must never run. Run still returns once Start has ended without showing
                // the main window.
                Run(main => ran = true);
            }
            finally
            {
                DBApplication.licFileForLicenceProtector = null;
                DBApplication.moduleId = null;
            }
            Assert.IsFalse(ran, "the main window did not run");
            // The main window object exists after the start but was never shown.
            Assert.IsFalse(DBApplication.dbModule.Visible);
            Assert.IsNotNull(ZENTEFENApplicationBase.ELicense, "the licence was checked");
            // The licence status must be neither passed nor demo mode.
            Assert.AreNotEqual(LicProtector.LPStatusDLL312.lpLicencePassed, ZENTEFENApplicationBase.ELicense.Status);
            Assert.AreNotEqual(LicProtector.LPStatusDLL312.lpLicenceDemoMode, ZENTEFENApplicationBase.ELicense.Status);
            Assert.IsTrue(splash.WaitForExit(10000), "the splash screen is ended after 4 s");
        }

        [Test]
        public void StartingWithAnEedbFileOpensThatProject()
        {
            // a project saved by the energy-saving module
            string file = Path.Combine(dir, "Altbau.eedb");
            // The project is built and saved outside the program. Its path is passed to Run as an
            // argument after -splash.
            EEM project = new EEM();
            TabPagePanel wall = project.GetTabPagePanels().Single(t => t.Craft == Crafts.ExternalWall);
            wall.eConstruction1 = DBTools.GetConstructionFromDB(202);
            wall.eConstruction2 = DBTools.GetConstructionFromDB(201);
            project.SaveToFile(file);
            Assert.IsTrue(File.Exists(file));

            Run(main =>
            {
                Assert.IsTrue(((ToolStripButton)Item("Energieeinsparung")).Checked);
                EEM eem = Static<EEM>("_eem");
                Assert.IsTrue(eem.mainPanel.Visible);
                Assert.IsFalse(main.mainPanel.Visible, "the construction database is hidden");
                Assert.AreEqual("ZENTEFEN DBApp - Energieeinsparung", main.Text);
                TabPagePanel opened = eem.GetTabPagePanels().Single(t => t.Craft == Crafts.ExternalWall);
                Assert.AreEqual(wall.eConstruction1.name, opened.eConstruction1.name);
                Assert.AreEqual(wall.eConstruction2.name, opened.eConstruction2.name);
                // The program keeps the path it opened in _fileName.
                Assert.AreEqual(file, Static<string>("_fileName"));
                Assert.IsFalse(ProjectModified, "just opened");
                Assert.IsTrue(Shows(Item("Neu")));
                Assert.IsTrue(Shows(Item("Öffnen")));
                // the project's output (a button; the construction output is a split button and hidden here)
                Assert.IsTrue(Shows(DBApplication.toolStrip.Items.OfType<ToolStripButton>().Single(i => i.Text == "Ausgabe")), "the project has a craft with both constructions to print");
                Assert.IsFalse(Shows(DBApplication.toolStrip.Items.OfType<ToolStripSplitButton>().Single(i => i.Text == "Ausgabe")));
                // the hint of the project's report names the program as the start names it
                ZENTEFEN.Reporting.Reporting report = new ZENTEFEN.Reporting.Reporting();
                // The report is built directly from the opened EEM; its last text item holds the
                // hint.
                new PrintDB().DoPrint(report, eem, false, false, true);
                StringAssert.StartsWith("|Hinweis:|B\nDer ZENTEFEN DBApp ist eine Beratungssoftware", report.Items.OfType<ZENTEFEN.Reporting.RpItemText>().Last().Text.Text);

                // the catalogue tabs of the database window laid out while hidden fill its left panel
                Item("Konstruktionen").PerformClick();
                DoEvents();
                // After switching back, the catalogue tabs must take the parent's full client
                // width and its client height less a fixed 36.
                TabControl catalogTabs = Field<TabControl>(main, "tabControl1");
                Assert.AreEqual(catalogTabs.Parent.ClientSize.Width, catalogTabs.Width);
                Assert.AreEqual(catalogTabs.Parent.ClientSize.Height - 36, catalogTabs.Height);
                CollectionAssert.AreEqual(new[] { "Konstruktionen", "Eigene Konstruktionen" }, Tree(main).Nodes.Cast<TreeNode>().Select(n => n.Text));
            }, file);
            CollectionAssert.IsEmpty(EError.SavedErrors);
        }

        /// <summary>
        /// Sprache writes lang_config.txt beside the program and offers the restart. Application.Restart works on Mono
        /// (it ends the program and starts it again with the same command line), but in-process that command line is
        /// the test host's: the question is answered No, and the restart is the next start as the launcher does it.
        /// In-process "beside the program" is Application.StartupPath (the test host's folder): its files are restored.
        /// </summary>
        [Test]
        public void SpracheWritesLangConfigAndTheRestartedProgramIsEnglish()
        {
            // These paths lie in the test host's folder. Their former state is recorded first and
            // restored in finally.
            string langConfig = Path.Combine(Application.StartupPath, "lang_config.txt");
            string langDir = Path.Combine(Application.StartupPath, "lang");
            string langFile = Path.Combine(langDir, "en_UK.txt");
            string savedConfig = File.Exists(langConfig) ? File.ReadAllText(langConfig) : null;
            bool hadLangDir = Directory.Exists(langDir);
            bool hadLangFile = File.Exists(langFile);
            try
            {
                string question = null;
                Run(main =>
                {
                    ToolStripDropDownButton language = DBApplication.toolStrip.Items.OfType<ToolStripDropDownButton>().Single();
                    Assert.IsTrue(Shows(language), "multiLanguage");
                    Assert.AreEqual("Sprache: deutsch", language.Text);
                    // Answering No keeps the program running in this process. The question already
                    // comes in English.
                    AnswerMessageBox(DialogResult.No, text => question = text);
                    // Choosing englisch writes lang_config.txt and sets LocaleId at once, without
                    // a restart.
                    language.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "englisch").PerformClick();
                    Assert.AreEqual("Restart: The changes require a restart.\n\nDo you want to restart the application now?", question);
                    Assert.AreEqual("en_UK", File.ReadAllText(langConfig));
                    Assert.AreEqual("en_UK", DBApplication.LocaleId);
                    Assert.AreEqual("Sprache: englisch", language.Text);
                });
                CollectionAssert.IsEmpty(EError.SavedErrors);

                // the restart: the launcher reads lang_config.txt, LanguageHelper the shipped lang/en_UK.txt beside the program
                if (!hadLangFile)
                {
                    Directory.CreateDirectory(langDir);
                    File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "lang", "en_UK.txt"), langFile);
                }
                // The second start is prepared as the launcher would prepare it, with the trimmed
                // contents of lang_config.txt as the locale.
                ResetProgram();
                LauncherSettings(File.ReadAllText(langConfig).Trim());
                Run(main =>
                {
                    Assert.IsTrue(((ToolStripButton)Item("Constructions")).Checked);
                    foreach (string text in new[] { "Materials", "Energy saving", "Output", "Print", "Word output", "Export construction", "About ZENTEFEN DBApp" })
                        Item(text);
                    Assert.AreEqual("Language: English", DBApplication.toolStrip.Items.OfType<ToolStripDropDownButton>().Single().Text);
                    Assert.AreEqual("ZENTEFEN DBApp - Constructions", main.Text);
                    Item("Energy saving").PerformClick();
                    DoEvents();
                    Assert.AreEqual("ZENTEFEN DBApp - Energy saving", main.Text);
                    foreach (string text in new[] { "New", "Open", "Save" })
                        Assert.IsTrue(Shows(Item(text)), text);
                });
                CollectionAssert.IsEmpty(EError.SavedErrors);
            }
            finally
            {
                // The former lang_config.txt is written back if there was one. Otherwise the file
                // the test created is deleted.
                if (savedConfig != null)
                    File.WriteAllText(langConfig, savedConfig);
                else if (File.Exists(langConfig))
                    File.Delete(langConfig);
                if (!hadLangFile && File.Exists(langFile))
                    File.Delete(langFile);
                // The lang folder is removed only if the test created it. Its file was deleted
                // just before.
                if (!hadLangDir && Directory.Exists(langDir))
                    Directory.Delete(langDir);
            }
        }
    }
}
