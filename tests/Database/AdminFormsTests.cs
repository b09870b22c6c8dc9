using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using NUnit.Framework;

using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.UI;

using Timer = System.Windows.Forms.Timer;
using static ZENTEFEN.Tests.Database.DBModuleTests;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// The admin and import forms of the DBModule window, under Xvfb, each test on a copy of the shipped
    /// databases. Admin mode is switched on as the admin tool does it (DBSettings.SetFullAdminMode); the window then
    /// reads DBAdminTool.conf beside the program and asks for the main database once at start-up (answered here).
    /// Modal dialogs (forms, message boxes, the file dialog) are answered from a timer.
    /// </summary>
    [TestFixture]
    public class AdminFormsTests
    {
        string dir;
        string mainDB;
        string epassDB;
        string configFile;
        bool withLcaData;

        [SetUp]
        public void SetUp()
        {
            dir = ShippedDatabases.Copy("zentefen_adm_", out mainDB, out epassDB);
            DBSettings.ResetDBVersion();

            // what the admin mode changes globally, restored in TearDown
            configFile = ZENTEFEN.Persistency.Persistency.configFile;
            // the admin window writes DBAdminTool.conf beside the program when it closes: here that is the test
            // host's folder in the .NET SDK, so the settings stay in memory
            ZENTEFEN.Persistency.Persistency.Master.dontWriteSettingsToFile = true;
            // Saved before SetFullAdminMode, so TearDown puts back the value from before admin
            // mode.
            withLcaData = DBModuleSettings.WithLcaData;
            DBSettings.SetFullAdminMode();
        }

        [TearDown]
        public void TearDown()
        {
            // the program has no way back from admin mode: the tests that follow run without it
            typeof(DBSettings).GetField("adminMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            ZENTEFEN.Persistency.Persistency.configFile = configFile;
            ZENTEFEN.Persistency.Persistency.Master.dontWriteSettingsToFile = false;
            // These keys are written by the tests (the database choice, the closing window, the
            // VDI import folder); removed so no test starts with another's files or entity.
            foreach (string key in new[] { "strDatabaseMain", "strDatabaseEPass", "entity", "vdi3805_import.default_dir" })
                ZENTEFEN.Persistency.Persistency.DeleteEntry(key);
            DBModuleSettings.WithLcaData = withLcaData;
            DBSettings.ResetDBVersion();
            ShippedDatabases.Delete(dir);
        }

        #region helpers
        /// <summary>
        /// Opens the window in admin mode. The first admin window of the program asks for the main database
        /// (Application_Idle -> SelectDBMain): answered with the copy.
        /// </summary>
        DBModule Open(Entities entity)
        {
            // Private static flag of the window: once one admin window has had its main database
            // chosen, later Opens in the same run ask nothing. So only the first test to open a
            // window answers the question.
            bool asks = !(bool)typeof(DBModule).GetField("dbMainSelectedForAdminMode", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            bool answered = false;
            // Registered before the window is shown, since the question may come while Show is
            // still running.
            if (asks)
                AnswerFileDialog(mainDB, () => answered = true);
            // DoEvents raises Application.Idle on Mono only at times, so the question may come inside Show: the dialog
            // is answered from the start
            DBModule module = DBModuleTests.Open(entity);
            // Checks both ways: a question when one was expected, and none when the flag was
            // already set.
            Assert.AreEqual(asks, answered, "the main database is asked for once");
            DoEvents();
            return module;
        }

        /// <summary>
        /// Answers the next file dialog with a file (typed into its file name box, then "Öffnen"), or null: "Abbrechen".
        /// Mono's dialog refuses a file while it shows a missing folder (without a start folder it falls back to
        /// ~/Desktop, missing here) and says so in a message box: closed, and after three tries the dialog is
        /// cancelled, so that the test fails instead of waiting.
        /// </summary>
        static void AnswerFileDialog(string file, Action answered = null)
        {
            var timer = new Timer { Interval = 100 };
            int ticks = 0;
            var tries = new Dictionary<Form, int>();
            bool pending = false;
            timer.Tick += (s, e) =>
            {
                // done when the dialogs answered are gone (a later question is another answer's)
                if ((tries.Count > 0 && !tries.Keys.Any(f => f.Visible)) || ++ticks > 600)
                {
                    timer.Stop();
                    timer.Dispose();
                    return;
                }
                // ToList first: setting DialogResult closes the box and changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm"
                    && Field<string>(f, "msgbox_text").Contains("does not exist")).ToList())
                {
                    box.DialogResult = DialogResult.OK;
                }
                // the innermost dialog shown is answered: a window left open by an earlier test may ask too, from inside
                // the first question (its Application.Idle comes with the dialog's message loop)
                List<Form> shown = Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "DialogForm"
                    && Field<object>(f, "owner") is FileDialog).ToList();
                // The last form listed is the one opened last, the innermost dialog.
                Form form = shown.LastOrDefault();
                // While a click is posted and not yet run, the same dialog is not answered a
                // second time, which would add a try and post a second click.
                if (form != null && !pending)
                {
                    var dialog = Field<FileDialog>(form, "owner");
                    // Outer dialogs are registered with 0 tries, so the stop condition also waits
                    // for them; they are answered once the inner one closes and becomes the last
                    // shown.
                    foreach (Form outer in shown.Where(f => !tries.ContainsKey(f)))
                        tries[outer] = 0;
                    int tried = ++tries[form];
                    // A dialog is cancelled with an empty name after three refused tries: the 4th
                    // tick on the same dialog clicks "Abbrechen".
                    bool cancel = file == null || tried > 3;
                    Field<ComboBox>(dialog, "fileNameComboBox").Text = cancel ? "" : file;
                    // The sum is 1 only on the very first answer, so retries and later dialogs
                    // never call answered again.
                    if (tries.Values.Sum() == 1)
                        answered?.Invoke();
                    // posted: a message box of the dialog must not run inside this timer's tick
                    pending = true;
                    form.BeginInvoke(new Action(() =>
                    {
                        pending = false;
                        Call(dialog, cancel ? "OnClickCancelButton" : "OnClickOpenSaveButton", null, EventArgs.Empty);
                    }));
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Answers every message box with OK (or the given answer) and keeps its text, until disposed.
        /// </summary>
        sealed class MessageBoxes : IDisposable
        {
            public readonly List<string> Texts = new List<string>();
            readonly Timer timer = new Timer { Interval = 50 };

            public MessageBoxes(DialogResult answer = DialogResult.OK)
            {
                timer.Tick += (s, e) =>
                {
                    // ToList for the same reason as above. Every visible box is answered and
                    // recorded, expected or not, so a test can compare the full sequence of texts.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        Texts.Add(Field<string>(box, "msgbox_text"));
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
            }

            /// <summary>
            /// Null when no message box has been seen.
            /// </summary>
            public string Last => Texts.LastOrDefault();

            public void Dispose()
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        /// <summary>
        /// The control of an EForm bound to bindingName.
        /// </summary>
        static Control Bound(EForm eForm, string bindingName)
        {
            var ctrls = Field<System.Collections.IEnumerable>(eForm, "controls").Cast<EBaseCtrl>();
            // Throws if no control of the form is bound to bindingName.
            EBaseCtrl ctrl = ctrls.First(c => Field<string>(c, "bindingName") == bindingName);
            return Field<Control>(ctrl, "control");
        }
        #endregion

        [Test]
        public void TheAdminToolbarOpensTheDBVersionFormWhichListsTheVersionsAndAddsANewOne()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                // admin mode: the admin tool's title, its toolbar buttons, the conf file beside the program
                StringAssert.StartsWith("AdminTool", module.Text);
                StringAssert.EndsWith(mainDB, module.Text);
                var btnDBVersion = Field<ToolStripButton>(module, "btnDBVersion");
                // shown in the toolbar or, the window being narrow, in its overflow menu
                Assert.IsTrue(btnDBVersion.Available);
                Assert.AreNotEqual(ToolStripItemPlacement.None, btnDBVersion.Placement);
                Assert.AreEqual("aktuelle Version: 1.0.0.68", btnDBVersion.ToolTipText);
                Assert.AreEqual(Path.Combine(Application.StartupPath, "DBAdminTool.conf"), ZENTEFEN.Persistency.Persistency.configFile);

                List<string> listed = null;
                // Registered before the click: the form is modal, so PerformClick returns only
                // after the handler has closed it.
                WhenShown<FormDBVersion>(form =>
                {
                    var grid = Field<EDataGrid<DBVersionInfo>>(form, "dgVersionList").DataGridView;
                    listed = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value?.ToString()).ToList();
                    Field<EButton>(form, "btnNewVersion").Button.PerformClick();
                    Application.DoEvents();
                    // the new version is shown below the list, author and comment are typed in
                    Assert.AreEqual("1.0.0.69", Field<ETextBox>(form, "tbxVersion").TextBox.Text);
                    EForm eForm = Field<EForm>(form, "eForm");
                    ((TextBox)Bound(eForm, "detailObject.author")).Text = "Admin";
                    ((TextBox)Bound(eForm, "detailObject.comment")).Text = "LCA-Daten ergänzt";
                    // The new version is the grid's first row and shows the typed author before
                    // OK.
                    Assert.AreEqual("Admin", grid.Rows[0].Cells[2].Value);
                    form.DialogResult = DialogResult.OK;
                });
                btnDBVersion.PerformClick();
                CollectionAssert.AreEqual(new[] { "1.0.0.68" }, listed);
            }
            // The shipped version plus the one just added.
            Assert.AreEqual(2L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM DB_Version")));
            DataRow row = DatabaseTools.GetDataTable(mainDB, "SELECT * FROM DB_Version ORDER BY ID DESC").Rows[0];
            Assert.AreEqual("1.0.0.69", row["Version"]);
            Assert.AreEqual("Admin", row["Author"]);
            Assert.AreEqual("LCA-Daten ergänzt", row["Comment"]);
            // The stored date is compared as a local date with today.
            Assert.AreEqual(DateTime.Today, ((DateTime)row["Date"]).ToLocalTime().Date);
            Assert.AreEqual(new Version(1, 0, 0, 69), DatabaseTools.GetDBVersion(mainDB).version);
        }

        #region LCA sample files (';'-separated, German numbers, as FormLcaImport reads them)
        const string uuidMineralWool = "6a0f6e6b-6f2c-4c1e-9d3b-0d7d3f6f1a01";
        const string uuidBrick = "2b7c1d9e-3a4f-4b8e-8c21-5e9a7b6c4d02";

        // LcaCategories: Kategorie;Name;Ebene
        const string categoriesCsv =
            "Kategorie;Name;Ebene\n" +
            "1;Mineralische Baustoffe;1\n" +
            "1.3;Steine und Elemente;2\n" +
            "1.3.01;Ziegel;3\n" +
            "2;Dämmstoffe;1\n" +
            "2.1;Mineralwolle;2\n" +
            "2.1.01;Fassaden-Dämmung;3\n";

        // LcaParameter, ÖKOBAUDAT format (OBD2020II): one line per module, the lines of one UUID are summed up
        const string obdHeader = "UUID;Name (de);Kategorie (original);Typ;Referenzjahr;Gueltig bis;Declaration owner;Bezugsgroesse;Bezugseinheit;"
            + "Schuettdichte (kg/m3);Flaechengewicht (kg/m2);Rohdichte (kg/m3);Schichtdicke (m);Ergiebigkeit (m2);Laengengewicht (kg/m);"
            + "Umrechungsfaktor auf 1kg;Modul;GWP;PENRT\n";
        /// <summary>
        /// Fills the 19 header columns: fixed type "generic dataset", reference year 2020, valid
        /// until 2024, reference size 1 m3; rho goes into "Rohdichte", the other densities stay
        /// empty.
        /// </summary>
        static string ObdLine(string uuid, string name, string category, string rho, string factor, string module, string gwp, string penrt)
            => string.Join(";", uuid, name, category, "generic dataset", "2020", "2024", "", "1", "m3", "", "", rho, "", "", "", factor, module, gwp, penrt) + "\n";
        /// <summary>
        /// 5 CSV lines, 2 data sets: mineral wool with modules A1-A3, C3 and D, brick with A1-A3
        /// and C4. Hence the label "2 Einträge aus 5 CSV-Zeilen".
        /// </summary>
        static readonly string obdCsv = obdHeader
            + ObdLine(uuidMineralWool, "Mineralwolle (Fassaden-Dämmung)", "'Dämmstoffe' / 'Mineralwolle' / 'Fassaden-Dämmung'", "30", "0,0333", "A1-A3", "38,5", "560,2")
            + ObdLine(uuidMineralWool, "Mineralwolle (Fassaden-Dämmung)", "'Dämmstoffe' / 'Mineralwolle' / 'Fassaden-Dämmung'", "30", "0,0333", "C3", "1,25", "3,5")
            + ObdLine(uuidMineralWool, "Mineralwolle (Fassaden-Dämmung)", "'Dämmstoffe' / 'Mineralwolle' / 'Fassaden-Dämmung'", "30", "0,0333", "D", "-0,75", "-12")
            + ObdLine(uuidBrick, "Hochlochziegel", "'Mineralische Baustoffe' / 'Steine und Elemente' / 'Ziegel'", "650", "0,00154", "A1-A3", "120", "1010")
            + ObdLine(uuidBrick, "Hochlochziegel", "'Mineralische Baustoffe' / 'Steine und Elemente' / 'Ziegel'", "650", "0,00154", "C4", "2,5", "30");

        // LcaParameter, format of the catalogue RW2023: a line without UUID names the main category of the lines below
        const string rwCsv =
            "UUID;Bezeichnung;Gewicht;Einheit;Flächengewicht;Rohdichte;Längengewicht;Umrechnungsfaktor;PENRT A1-A3;PENRT C3;PENRT C4;PENRT D1;"
            + "GWP A1-A3;GWP C3;GWP C4;GWP D1;Suchwort 1;Suchwort 2;Suchwort 3\n"
            + ";Dämmstoffe;;;;;;;;;;;;;;;;;\n"
            + uuidMineralWool + ";Mineralwolle (Fassaden-Dämmung);1;m3;;30;;0,0333;555;3,4;0;-11,5;37,9;1,2;0;-0,7;Mineralwolle;Dämmung;Fassade\n";

        // LcaParameter_UsagePeriods: UUID;Baustoffe Datensatz;Nutzungsdauer (eLCA )
        const string usagePeriodsCsv =
            "UUID;Baustoffe Datensatz;Nutzungsdauer (eLCA )\n" +
            uuidMineralWool + ";Mineralwolle (Fassaden-Dämmung);40\n" +
            uuidBrick + ";Hochlochziegel;80\n";
        #endregion

        string WriteCsv(string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text, Encoding.Default); // FormLcaImport reads Encoding.Default
            return file;
        }

        [Test]
        public void TheLcaImportReadsTheCategoriesParametersAndUsagePeriodsIntoTheDatabase()
        {
            string categories = WriteCsv("LcaCategories.csv", categoriesCsv);
            string obd = WriteCsv("OBD2020II.csv", obdCsv);
            // "viel" in the GWP column cannot be parsed: the box shows the parser's message, the
            // item label is left empty and "btnWriteToDB" stays disabled ("|False").
            string broken = WriteCsv("kaputt.csv", obdHeader + ObdLine(uuidBrick, "Hochlochziegel", "'Mineralische Baustoffe' / 'Steine und Elemente' / 'Ziegel'", "650", "0,00154", "A1-A3", "viel", "1010"));
            string rw = WriteCsv("RW2023.csv", rwCsv);
            string usagePeriods = WriteCsv("Nutzungsdauern.csv", usagePeriodsCsv);

            // the admins work with German settings (the import reads numbers in the current culture)
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // With de-DE, "0,0333" is read as 0.0333 and "-0,75" as -0.75.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var labels = new List<string>();
            // Created before the window opens: every box of the import is answered and kept.
            // Disposed in finally so its timer stops even when the test fails.
            var boxes = new MessageBoxes();
            try
            {
                using (DBModule module = Open(Entities.Materials))
                {
                    WhenShown<FormLcaImport>(form =>
                    {
                        // categories
                        Control<TextBox>(form, "textBoxCatFileName").Text = categories;
                        Control<Button>(form, "btnReadCatCsv").PerformClick();
                        labels.Add(Control<Label>(form, "lblCategoriesInfo").Text);
                        Control<Button>(form, "btnWriteCatToDB").PerformClick();

                        // a malformed line: the file is refused with the parser's message
                        form.CatalogName = "OBD2020II";
                        form.CsvFileName = broken;
                        Control<Button>(form, "btnReadCsv").PerformClick();
                        labels.Add(Control<Label>(form, "lblItemInfo").Text + "|" + Control<Button>(form, "btnWriteToDB").Enabled);

                        // the ÖKOBAUDAT data sets, their categories from the categories just read
                        form.CsvFileName = obd;
                        Control<Button>(form, "btnReadCsv").PerformClick();
                        labels.Add(Control<Label>(form, "lblItemInfo").Text + "|" + Control<Button>(form, "btnWriteToDB").Enabled);
                        Control<Button>(form, "btnWriteToDB").PerformClick();

                        // the catalogue RW2023 takes the categories of the same UUIDs in OBD2020II
                        form.CatalogName = "RW2023";
                        form.CsvFileName = rw;
                        Control<Button>(form, "btnReadCsv").PerformClick();
                        labels.Add(Control<Label>(form, "lblItemInfo").Text);
                        // Without the OBD2020II catalogue as source, the RW2023 line has no
                        // category; with it the mineral wool gets 2.1.01 from the same UUID.
                        Control<CheckBox>(form, "cbImportCatalog").Checked = true;
                        Control<TextBox>(form, "tbImportCatalog").Text = "OBD2020II";
                        Control<Button>(form, "btnWriteToDB").PerformClick();

                        // usage periods
                        form.UsagePeriodsCsvFileName = usagePeriods;
                        form.UsagePeriodsCatalogName = "RW2023";
                        Control<Button>(form, "btnReadCsvUsagePeriods").PerformClick();
                        labels.Add(Control<Label>(form, "lblUsagePeriodsInfo").Text);
                        Control<Button>(form, "btnWriteUsagePeriodsToDB").PerformClick();
                        form.Close();
                    });
                    Field<ToolStripButton>(module, "btnLcaImport").PerformClick();
                }
            }
            finally
            {
                boxes.Dispose();
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // One box per read and per write. The broken file gives only its read box, because it
            // is never written.
            CollectionAssert.AreEqual(new[] {
                "Die Datei wurde erfolgreich eingelesen.",
                "6 Kategorien wurde erfolgreich in die Datenbank geschrieben. Es traten keine Fehler auf.",
                "could not parse double: viel",
                "Die Datei wurde erfolgreich eingelesen.",
                "2 Einträge wurde erfolgreich in die Datenbank geschrieben. Es traten keine Fehler auf.",
                "Die Datei wurde erfolgreich eingelesen.",
                "1 Einträge wurde erfolgreich in die Datenbank geschrieben. Es traten keine Fehler auf.",
                "Die Datei wurde erfolgreich eingelesen.",
                "2 Nutzungsdauern wurde erfolgreich in die Datenbank geschrieben. Es traten keine Fehler auf." }, boxes.Texts);
            // "6 Einträge" counts the category lines without the header line.
            CollectionAssert.AreEqual(new[] { "6 Einträge", "|False", "2 Einträge aus 5 CSV-Zeilen|True", "1 Einträge aus 1 CSV-Zeilen", "2 Nutzungsdauern" }, labels);

            // the tables
            Assert.AreEqual("Fassaden-Dämmung", Scalar(mainDB, "SELECT Name FROM LcaCategories WHERE CategoryId = '2.1.01' AND Level = 3"));
            Assert.AreEqual(6L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM LcaCategories")));
            DataTable obdRows = DatabaseTools.GetDataTable(mainDB, "SELECT * FROM LcaParameter WHERE DataSource = 'OBD2020II' ORDER BY Name");
            Assert.AreEqual(2, obdRows.Rows.Count);
            DataRow brick = obdRows.Rows[0], wool = obdRows.Rows[1];
            Assert.AreEqual(uuidBrick, brick["UUID"]);
            Assert.AreEqual("1.3.01", brick["CategoryId"]);
            // "generic dataset" in the type column is stored as TypeId "G".
            Assert.AreEqual("G", brick["TypeId"]);
            Assert.AreEqual(120.0, Convert.ToDouble(brick["GWP_A1_3"]), 1e-9);
            Assert.AreEqual(2.5, Convert.ToDouble(brick["GWP_C4"]), 1e-9);
            Assert.AreEqual("2.1.01", wool["CategoryId"]);
            Assert.AreEqual(38.5, Convert.ToDouble(wool["GWP_A1_3"]), 1e-9);
            Assert.AreEqual(560.2, Convert.ToDouble(wool["PENRT_A1_3"]), 1e-9);
            Assert.AreEqual(-0.75, Convert.ToDouble(wool["GWP_D"]), 1e-9);
            Assert.AreEqual(0.0333, Convert.ToDouble(wool["Umrechungsfaktor"]), 1e-9);
            Assert.AreEqual(2020L, Convert.ToInt64(wool["Referenzjahr"]));
            Assert.AreEqual(2L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM LcaParameter_UsagePeriods WHERE DataSource = 'RW2023'")));

            // LcaDbHelper reads the RW2023 data set (the default LCA catalogue) with its category and usage period
            Assert.AreEqual("RW2023", DBSettings.LcaCatalog);
            LcaParameter parameter = LcaDbHelper.GetLcaParameter(uuidMineralWool, "RW2023");
            Assert.AreEqual("Mineralwolle (Fassaden-Dämmung)", parameter.name);
            Assert.AreEqual("2.1.01", parameter.categoryId);
            Assert.AreEqual("G", parameter.typeId);
            Assert.AreEqual(2024, parameter.gueltigBis);
            Assert.AreEqual("m3", parameter.bezugseinheit);
            Assert.AreEqual(37.9, parameter.GWP_A1_A2_A3, 1e-9);
            Assert.AreEqual(555.0, parameter.PENRT_A1_A2_A3, 1e-9);
            Assert.AreEqual(-0.7, parameter.GWP_D, 1e-9);
            Assert.AreEqual(40.0, parameter.usagePeriod, 1e-9);
            Assert.AreEqual("Mineralwolle (Fassaden-Dämmung)", parameter.usagePeriodComment);
            Assert.AreEqual("Dämmstoffe", Scalar(mainDB, "SELECT Hauptkategorie FROM LcaParameter WHERE DataSource = 'RW2023'"));
            Assert.AreEqual("Fassade", Scalar(mainDB, "SELECT Suchwort3 FROM LcaParameter WHERE DataSource = 'RW2023'"));
        }

        /// <summary>
        /// Ends the label edit of a tree node as a user does: types the text into the edit box and presses Enter.
        /// </summary>
        static void TypeNodeLabel(TreeView tree, string text)
        {
            Application.DoEvents();
            // The tree's private edit box holds the label being edited; DoEvents before lets the
            // edit started by the button begin. EndEdit(false) commits the text rather than
            // cancelling it.
            Field<TextBox>(tree, "edit_text_box").Text = text;
            tree.SelectedNode.EndEdit(false);
            Application.DoEvents();
        }

        [Test]
        public void CraftsAndComponentsAreAddedAndRenamedFromTheConstructionPage()
        {
            var crafts = new List<string>();
            var craftsAfter = new List<string>();
            // a craft named in English only: the editor shows it without a name
            DatabaseTools.DBExecuteNonQuery(mainDB, new[] { "INSERT INTO Crafts (CraftsId) VALUES (5)", "INSERT INTO Crafts_Lang (CraftsId, LangId, Name) VALUES (5, 'en', 'Glazing')" });
            using (DBModule module = Open(Entities.Constructions))
            {
                // admin mode: the tab "Bauteilzuweisung" of the construction page has the button for the editor
                var page = Field<DBTools.ConstructionsPage>(module, "constructionsPage");
                // The button is created later than the page: waits up to 100 × 50 ms = 5 s, then
                // fails on the null check.
                for (int i = 0; i < 100 && Field<EButton>(page, "btnEdit") == null; i++)
                {
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
                EButton btnEdit = Field<EButton>(page, "btnEdit");
                Assert.IsNotNull(btnEdit);
                Assert.AreEqual("Gewerk-Bauteil-Katalog bearbeiten", btnEdit.Text);
                TabPage tab = page.subFormCraftComponent.TabPage;
                ((TabControl)tab.Parent).SelectedTab = tab;
                DoEvents();

                WhenShown<FormEditComponents>(form =>
                {
                    var tree = Field<TreeView>(form, "tvwComp");
                    crafts.AddRange(tree.Nodes.Cast<TreeNode>().Select(n => n.Text + ": " + string.Join(", ", n.Nodes.Cast<TreeNode>().Select(c => c.Text))));

                    // rename a craft and a component (German names)
                    tree.SelectedNode = tree.Nodes.Find("3", false)[0];
                    Assert.AreEqual("Dachabdichtungsarbeiten", Field<TextBox>(form, "tbxCraftsName").Text);
                    Field<TextBox>(form, "tbxCraftsName").Text = "Dachdecker- und Abdichtungsarbeiten";
                    tree.SelectedNode = tree.Nodes.Find("1", false)[0].Nodes.Find("1", false)[0];
                    Assert.AreEqual("Außenwand", Field<TextBox>(form, "tbxComponentsName").Text);
                    Field<TextBox>(form, "tbxComponentsName").Text = "Außenwand, einschalig";

                    // a new craft with a new component: the node is named in the tree
                    Field<Button>(form, "btnNewCraft").PerformClick();
                    TypeNodeLabel(tree, "Trockenbauarbeiten");
                    Assert.IsTrue(Field<Button>(form, "btnNewComponent").Enabled);
                    Field<Button>(form, "btnNewComponent").PerformClick();
                    TypeNodeLabel(tree, "Innenwand");
                    Field<Button>(form, "btnOk").PerformClick();
                });
                btnEdit.Button.PerformClick();

                // the page's tree is read again
                var pageTree = Field<TreeView>(page, "_tvwComp");
                craftsAfter.AddRange(pageTree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }

            // Order is not checked, only the four crafts and their components.
            CollectionAssert.AreEquivalent(new[] { "Dachabdichtungsarbeiten: Flachdach", "Mauer- und WDVS-Arbeiten: Außenwand", "Zimmer- und Holzbauarbeiten: Außenwand", ": " }, crafts);
            CollectionAssert.Contains(craftsAfter, "Trockenbauarbeiten");
            CollectionAssert.Contains(craftsAfter, "Dachdecker- und Abdichtungsarbeiten");

            Assert.AreEqual("Dachdecker- und Abdichtungsarbeiten", Scalar(mainDB, "SELECT Name FROM Crafts_Lang WHERE CraftsId = 3 AND LangId = 'de'"));
            // Only the German name is renamed; the English one stays.
            Assert.AreEqual("Roof waterproofing", Scalar(mainDB, "SELECT Name FROM Crafts_Lang WHERE CraftsId = 3 AND LangId = 'en'"));
            Assert.AreEqual("Außenwand, einschalig", Scalar(mainDB, "SELECT Name FROM Components_Lang WHERE CraftsId = 1 AND ComponentsId = 1 AND LangId = 'de'"));
            // Component 1 of craft 2 keeps its name: the same component id under another craft is
            // a separate entry.
            Assert.AreEqual("Außenwand", Scalar(mainDB, "SELECT Name FROM Components_Lang WHERE CraftsId = 2 AND ComponentsId = 1 AND LangId = 'de'"));
            // The new craft is stored as CraftsId 4, although 5 is already taken by the inserted
            // craft.
            Assert.AreEqual("Trockenbauarbeiten", Scalar(mainDB, "SELECT Name FROM Crafts_Lang WHERE CraftsId = 4 AND LangId = 'de'"));
            Assert.IsTrue(DatabaseTools.ConvertToBoolean(Scalar(mainDB, "SELECT InDevelopment FROM Crafts_Lang WHERE CraftsId = 4")));
            Assert.AreEqual(1L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Crafts WHERE CraftsId = 4")));
            Assert.AreEqual("Innenwand", Scalar(mainDB, "SELECT Name FROM Components_Lang WHERE CraftsId = 4 AND ComponentsId = 1 AND LangId = 'de'"));
            Assert.AreEqual(1L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Components WHERE CraftsId = 4 AND ComponentsId = 1")));
            // the assignments of the constructions are kept
            Assert.AreEqual(3L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Components_Constructions_Assignments")));
        }

        // VDI 3805 (heating valves): "record;number;..." lines; a component starts where the record number falls back.
        // 110 = type name (4th field), 700 = DN (5th field), 710.01 = kv value (9th field) per setting: as text (5th
        // field) or as position (6th field).
        const string vdiFile =
            "010;1;3805;Musterarmaturen GmbH;2024\n" +
            "100;1;Thermostatventile\n" +
            "110;1;TV-DN10;\"Thermostatventil V-exakt DN 10\"\n" +
            "700;1;DN;mm;10\n" +
            "710.01;1;0;0;;1;;;0.05\n" +
            "710.01;2;0;0;;3;;;0.21\n" +
            "710.01;3;0;0;N;;;;0.62\n" +
            "100;2;Thermostatventile\n" +
            "110;2;TV-DN15;Thermostatventil V-exakt DN 15\n" +
            "700;2;DN;mm;15\n" +
            "710.01;1;0;0;;1;;;0.08\n" +
            "710.01;2;0;0;N;;;;0.86\n";

        [Test]
        public void HeatingValvesAreImportedFromAVdi3805FileIntoTheSelectedCatalogue()
        {
            string file = Path.Combine(dir, "Ventile.vdi");
            File.WriteAllText(file, vdiFile);

            List<string> names;
            using (DBModule module = Open(Entities.InstallationComponents))
            {
                // the folder of the last import, as the program remembers it (Mono's dialog needs an existing folder)
                ZENTEFEN.Persistency.Persistency.SetValue("vdi3805_import.default_dir", dir);
                // The installation components live in the EPass database.
                Assert.AreEqual(epassDB, DBSettings.strDatabase);
                // component "Heizungssystem", type "Thermostatventil"
                var cmbGewerk = Field<ComboBox>(module, "cmbGewerk");
                cmbGewerk.SelectedItem = cmbGewerk.Items.Cast<ESelectChoice>().First(c => c.id.Equals(DBModule.InstComponentType.HeatingSystem));
                DoEvents();
                var cmbBauteil = Field<ComboBox>(module, "cmbBauteil");
                cmbBauteil.SelectedItem = cmbBauteil.Items.Cast<ESelectChoice>().First(c => c.id.Equals(EInstallationComponentTypes.ThermostaticValve));
                DoEvents();
                // The target catalogue is empty before the import, so every row afterwards comes
                // from the file.
                Select(module, 81);
                Assert.AreEqual(0, Grid(module).Rows.Count);

                // the catalogue's context menu offers the import (admin mode, thermostatic valves)
                var ctx = Field<ContextMenuStrip>(module, "ctxMenuStripTreeViewNode");
                var menuItem = Field<ToolStripMenuItem>(module, "menuItemImportVDI3805");
                // The right click on node 81 is what makes the window decide which menu items the
                // context menu shows.
                Call(module, "tvwCatalogs_NodeMouseClick", Tree(module), new TreeNodeMouseClickEventArgs(Node(module, 81), MouseButtons.Right, 1, 0, 0));
                DoEvents();
                Assert.IsTrue(menuItem.Visible);
                bool answered = false;
                AnswerFileDialog(file, () => answered = true);
                Call(module, "ctxMenuStripTreeViewNode_ItemClicked", ctx, new ToolStripItemClickedEventArgs(menuItem));
                // Proves the file dialog came up and was answered, not skipped.
                Assert.IsTrue(answered);

                // Selecting another catalogue and then 81 again makes the grid read the catalogue
                // anew.
                Select(module, 80);
                Select(module, 81);
                names = Names(module);
            }
            CollectionAssert.AreEqual(new[] { "Thermostatventil V-exakt DN 10", "Thermostatventil V-exakt DN 15" }, names);

            DataTable rows = DatabaseTools.GetDataTable(epassDB, "SELECT C.DataId, C.TypeId, L.Name FROM Installation_Components C, Installation_Components_Lang L "
                + "WHERE L.DataId = C.DataId AND L.LangId = 'de' AND C.DataId >= 1000000000 ORDER BY L.Name");
            Assert.AreEqual(2, rows.Rows.Count);
            Assert.AreEqual("ThermostaticValve", rows.Rows[0]["TypeId"]);
            int dn10 = Convert.ToInt32(rows.Rows[0]["DataId"]);
            Assert.AreEqual(81, Convert.ToInt32(Scalar(epassDB, "SELECT CatalogsId FROM Catalogs_Assignments WHERE EntitiesId = 8 AND DataId = " + dn10)));

            var valve = (EInstallationComponent)DBTools.GetEDBObjectFromDB(Entities.InstallationComponents, dn10, false);
            Assert.AreEqual(EInstallationComponentTypes.ThermostaticValve, valve.type);
            Assert.AreEqual("10", valve.GetValue("DN_value").valueString);
            // Three kv settings, sorted by kv: 0.05, 0.21, 0.62.
            Assert.AreEqual("3", valve.GetValue("k_V.count").valueString);
            // sorted by kv: setting 1, 3, N
            Assert.AreEqual("1", valve.GetValue("k_V.adjustment.0").valueString);
            Assert.AreEqual(0.05, double.Parse(valve.GetValue("k_V.value.0").valueString, CultureInfo.InvariantCulture), 1e-9);
            Assert.AreEqual("3", valve.GetValue("k_V.adjustment.1").valueString);
            Assert.AreEqual("N", valve.GetValue("k_V.adjustment.2").valueString);
            Assert.AreEqual(0.62, double.Parse(valve.GetValue("k_V.value.2").valueString, CultureInfo.InvariantCulture), 1e-9);
            var dn15 = (EInstallationComponent)DBTools.GetEDBObjectFromDB(Entities.InstallationComponents, Convert.ToInt32(rows.Rows[1]["DataId"]), false);
            Assert.AreEqual("15", dn15.GetValue("DN_value").valueString);
            Assert.AreEqual("2", dn15.GetValue("k_V.count").valueString);
        }

        [Test]
        public void TheDatabaseChoiceOpensTheChosenMainAndEPassFiles()
        {
            // other copies of both databases, told apart by a name
            string otherDir = Path.Combine(dir, "andere");
            Directory.CreateDirectory(otherDir);
            string otherMain = Path.Combine(otherDir, "Main.sqlite");
            string otherEPass = Path.Combine(otherDir, "EPass2.sqlite");
            File.Copy(mainDB, otherMain);
            File.Copy(epassDB, otherEPass);
            DatabaseTools.DBExecuteNonQuery(otherMain, "UPDATE Materials_Lang SET Name = 'Bitumenbahn (andere DB)' WHERE LangId = 'de' AND DataId = 112");
            DatabaseTools.DBExecuteNonQuery(otherEPass, "UPDATE Installation_Components_Lang SET Name = 'Brennwertkessel (andere DB)' WHERE LangId = 'de' AND DataId = 801");

            using (DBModule module = Open(Entities.Materials))
            {
                Select(module, 10);
                CollectionAssert.Contains(Names(module), "Bitumenbahn");
                var btnSelectDB = Field<ToolStripButton>(module, "btnSelectDB");
                Assert.IsTrue(btnSelectDB.Available);
                Assert.AreEqual(mainDB, btnSelectDB.ToolTipText);

                // full admin mode: the button offers both databases
                btnSelectDB.PerformClick();
                DoEvents();
                var cms = Field<ContextMenuStrip>(module, "cmsSelectDB");
                Assert.IsTrue(cms.Visible);
                CollectionAssert.AreEqual(new[] { "Bautechnik (DB_main)", "Anlagentechnik (DB_epass)" }, cms.Items.Cast<ToolStripItem>().Select(i => i.Text));
                ToolStripItem main = cms.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == "main");
                ToolStripItem epass = cms.Items.Cast<ToolStripItem>().First(i => (string)i.Tag == "epass");

                // cancelled: the database stays
                AnswerFileDialog(null);
                Call(module, "cmsSelectDB_ItemClicked", cms, new ToolStripItemClickedEventArgs(main));
                Assert.AreEqual(mainDB, DBSettings.strDatabaseMain);

                // the other main database is opened: catalogues and entries are read from it
                AnswerFileDialog(otherMain);
                Call(module, "cmsSelectDB_ItemClicked", cms, new ToolStripItemClickedEventArgs(main));
                DoEvents();
                Assert.AreEqual(otherMain, DBSettings.strDatabaseMain);
                // strDatabase follows the main database while materials are shown.
                Assert.AreEqual(otherMain, DBSettings.strDatabase);
                Assert.AreEqual(otherMain, btnSelectDB.ToolTipText);
                StringAssert.EndsWith(otherMain, module.Text);
                Select(module, 10);
                CollectionAssert.Contains(Names(module), "Bitumenbahn (andere DB)");

                // the other EPass database: the installation components come from it, the materials stay
                AnswerFileDialog(otherEPass);
                Call(module, "cmsSelectDB_ItemClicked", cms, new ToolStripItemClickedEventArgs(epass));
                DoEvents();
                Assert.AreEqual(otherEPass, DBSettings.strDatabaseEPass);
                // The materials are still shown, so strDatabase stays on the main database until
                // the entity is switched below.
                Assert.AreEqual(otherMain, DBSettings.strDatabase);
                // Set before switching to installation components, so that the switch opens on
                // this type.
                module.initialInstType = EInstallationComponentTypes.CondensingBoiler_4701_H_DHW;
                Call(module, "toolStripDropDownButton1_DropDownItemClicked", Field<ToolStripDropDownButton>(module, "menuEntities"),
                    new ToolStripItemClickedEventArgs(Field<ToolStripMenuItem>(module, "menuInstComponents")));
                DoEvents();
                Assert.AreEqual(otherEPass, DBSettings.strDatabase);
                Select(module, 80);
                CollectionAssert.AreEqual(new[] { "Brennwertkessel (andere DB)" }, Names(module));
                // Closed inside the using block, so the settings are kept before the asserts below
                // read them.
                module.Close();
            }

            // closing keeps the files and the entity for DBAdminTool.conf, the next admin window starts with them
            Assert.AreEqual(otherMain, ZENTEFEN.Persistency.Persistency.GetValue("strDatabaseMain"));
            Assert.AreEqual(otherEPass, ZENTEFEN.Persistency.Persistency.GetValue("strDatabaseEPass"));
            Assert.AreEqual("Installation_Components", ZENTEFEN.Persistency.Persistency.GetValue("entity"));
            // Reset to the first copies: the new window must take the other files from the kept
            // settings, not from these static values.
            DBSettings.strDatabaseMain = mainDB;
            DBSettings.strDatabaseEPass = epassDB;
            using (var again = new DBModule(false))
            {
                again.Show();
                DoEvents();
                Assert.AreEqual(Entities.InstallationComponents, Field<Entities>(again, "currentEntity"));
                Assert.AreEqual(otherMain, DBSettings.strDatabaseMain);
                Assert.AreEqual(otherEPass, DBSettings.strDatabase);
                again.Close();
            }
            // the copies that were not chosen are unchanged
            Assert.AreEqual("Bitumenbahn", Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'de' AND DataId = 112"));
        }
    }
}
