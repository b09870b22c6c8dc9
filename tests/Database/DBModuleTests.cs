/*
 * Drives the catalogue window of the database module and several of its static entry points
 * against a throw-away copy of the shipped databases, and checks both the controls and the rows
 * written to the main database file. Reflection helpers reach private fields and event handlers,
 * so each test clicks buttons and raises events by calling the handlers directly. Modal dialogs
 * are answered by a timer that has to be armed before the call that opens them. The Scalar helper
 * then reads the database back so each test can assert on it. SetUp makes a new copy for every
 * test and TearDown deletes it, so writes from one test never reach another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using NUnit.Framework;

using ZENTEFEN.Database;
using ZENTEFEN.Database.Import.Wufi;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// The DBModule window (under Xvfb) and its static APIs, each test on a copy of the shipped databases.
    /// Modal dialogs of the flows are answered from a timer (ShowDialog runs the message loop).
    /// </summary>
    [TestFixture]
    public class DBModuleTests
    {
        /// <summary>
        /// Folder holding this test's copy of the databases; TearDown removes it.
        /// </summary>
        string dir;
        /// <summary>
        /// Path of the copied main database; every Scalar check reads it, and the entity-switch
        /// test asserts that DBSettings.strDatabase equals it.
        /// </summary>
        string mainDB;
        /// <summary>
        /// Path of the second copied database, compared against DBSettings.strDatabaseEPass in the
        /// entity-switch test.
        /// </summary>
        string epassDB;

        [SetUp]
        public void SetUp()
        {
            // Runs before every test, so each test starts from the unmodified shipped content even
            // though most tests write to it.
            dir = ShippedDatabases.Copy("zentefen_dbm_", out mainDB, out epassDB);
        }

        [TearDown]
        public void TearDown()
        {
            // Runs even after a failed test, so copies do not pile up in the temporary location.
            ShippedDatabases.Delete(dir);
        }

        #region helpers
        /// <summary>
        /// Reads an instance field by name, public or private, and returns it cast to T.
        /// </summary>
        internal static T Field<T>(object obj, string name)
        {
            // The search starts at the runtime type and walks up through the base types, because
            // GetField with NonPublic does not return private fields declared on a base class.
            Type type = obj.GetType();
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }
            // If no type in the chain declares the name, field is still null here and the call
            // throws NullReferenceException; a wrong T throws InvalidCastException.
            return (T)field.GetValue(obj);
        }

        /// <summary>
        /// Invokes an instance method by name on obj and returns its result, for example a private
        /// event handler called as Call(module, "tsbtnSearch_Click", null, EventArgs.Empty).
        /// </summary>
        internal static object Call(object obj, string name, params object[] args)
        {
            Type type = obj.GetType();
            MethodInfo method = null;
            while (method == null && type != null)
            {
                // DeclaredOnly limits each pass to one level of the hierarchy, so a handler
                // declared on the derived form wins over a base one. Only the name and the
                // argument count are matched, so among overloads with the same count the first one
                // returned is used.
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                type = type.BaseType;
            }
            // A missing method leaves this null and throws; an exception inside the invoked method
            // arrives wrapped in TargetInvocationException.
            return method.Invoke(obj, args);
        }

        internal static void DoEvents()
        {
            // Pumps the message queue several times, so that messages posted while earlier ones
            // were handled, such as selection changes, are processed as well.
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
        }

        /// <summary>
        /// Creates the window for one entity, shows it and brings it to its ready state; pickMode
        /// shows the pick buttons checked in the window-picking test.
        /// </summary>
        internal static DBModule Open(Entities entity, bool pickMode = false)
        {
            var module = new DBModule(entity, pickMode);
            module.Show();
            DoEvents();
            // the first idle of the message loop ends the loading state (DoEvents raises no Application.Idle on Mono)
            Call(module, "Application_Idle", null, EventArgs.Empty);
            return module;
        }

        internal static TreeView Tree(DBModule module) => Field<TreeView>(module, "tvwCatalogs");
        internal static DataGridView Grid(DBModule module) => Field<DataGridView>(module, "dgvMain");

        /// <summary>
        /// Finds the tree node whose Catalog tag has the given id at any depth; First throws if the
        /// id is not in the tree.
        /// </summary>
        internal static TreeNode Node(DBModule module, int catalogsId)
        {
            return DBTools.GetAllTreeNodes(Tree(module).Nodes).First(n => ((Catalog)n.Tag).catalogsId == catalogsId);
        }

        internal static void Select(DBModule module, int catalogsId)
        {
            // Assigning SelectedNode raises the tree's selection events, and the DoEvents that
            // follows lets the grid refill before the caller asserts.
            Tree(module).SelectedNode = Node(module, catalogsId);
            DoEvents();
        }

        /// <summary>
        /// Names are sorted so that assertions do not depend on the grid's row order; a null Name
        /// cell would throw.
        /// </summary>
        internal static List<string> Names(DBModule module)
        {
            return Grid(module).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value.ToString()).OrderBy(n => n).ToList();
        }

        /// <summary>
        /// The next visible form the predicate accepts gets the action (from a timer: works inside ShowDialog).
        /// </summary>
        internal static void WhenShown(Func<Form, bool> predicate, Action<Form> action)
        {
            // A Windows Forms timer ticks on the UI thread through the message loop, and
            // ShowDialog runs that loop, so the tick also fires while a modal dialog blocks the
            // caller.
            var timer = new Timer { Interval = 100 };
            // Counts ticks without a match; after 100 ticks at 100 ms, about ten seconds, the
            // timer gives up and the action never runs.
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                // Picks the first visible open form the predicate accepts, so a form that is
                // created but not yet shown is skipped until a later tick.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && predicate(f));
                if (form != null || ++ticks > 100)
                {
                    // The timer is stopped and disposed before the action runs, so a second tick
                    // cannot fire while the action is still answering the dialog.
                    timer.Stop();
                    timer.Dispose();
                    if (form != null)
                        action(form);
                }
            };
            timer.Start();
        }

        internal static void WhenShown<T>(Action<T> action) where T : Form
        {
            // Typed version: matches any visible form of type T, including a derived one, and
            // hands it over already cast.
            WhenShown(f => f is T, f => action((T)f));
        }

        internal static void AnswerMessageBox(DialogResult answer)
        {
            // Matches the message box by its runtime type name. Setting DialogResult on a form
            // shown with ShowDialog closes it and makes that value the result of the call.
            WhenShown(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = answer);
        }

        internal static T Control<T>(Control parent, string name) where T : Control
        {
            // Controls.Find with true searches all nested containers; First throws when no control
            // has that name.
            return (T)parent.Controls.Find(name, true).First();
        }

        internal static object Scalar(string file, string sql)
        {
            // Returns the first column of the first row, or null when the query finds no rows,
            // which the IsNull assertions rely on. A stored SQL NULL comes back as DBNull, not
            // null.
            DataTable dt = DatabaseTools.GetDataTable(file, sql);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        /// <summary>
        /// Import document shared by the U-value test and the database import test: two materials,
        /// the first with German and English names, a catalogue name and two thicknesses, plus one
        /// construction of 15 on imp-mat-2 and 80 on imp-mat-1 referenced by their external ids.
        /// </summary>
        const string importXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<DBModuleImport>
  <Version>1.0.0.0</Version>
  <Materials>
    <Material>
      <ExternalId>imp-mat-1</ExternalId>
      <Name lang=""de"">Holzfaserdämmplatte</Name>
      <Name lang=""en"">Wood fibre insulation board</Name>
      <CatalogName lang=""de"">Dämmung</CatalogName>
      <Lambda>0.04</Lambda>
      <Rho>160</Rho>
      <C>2.1</C>
      <MuMin>3</MuMin>
      <MuMax>5</MuMax>
      <Thickness>60</Thickness>
      <Thickness>80</Thickness>
    </Material>
    <Material>
      <ExternalId>imp-mat-2</ExternalId>
      <Name lang=""de"">Kalkputz</Name>
      <Lambda>0.7</Lambda>
      <Rho>1600</Rho>
      <C>1.0</C>
      <MuMin>10</MuMin>
      <MuMax>10</MuMax>
    </Material>
  </Materials>
  <Constructions>
    <Construction>
      <ExternalId>imp-con-1</ExternalId>
      <Name lang=""de"">Innendämmung Holzfaser</Name>
      <Layers>
        <SimpleLayer><Thickness>15</Thickness><MaterialExternalId>imp-mat-2</MaterialExternalId></SimpleLayer>
        <SimpleLayer><Thickness>80</Thickness><MaterialExternalId>imp-mat-1</MaterialExternalId></SimpleLayer>
      </Layers>
    </Construction>
  </Constructions>
</DBModuleImport>";

        // R_T = 0.13 + 0.015/0.7 + 0.08/0.04 + 0.04
        static readonly double importedUValue = 1.0 / (0.13 + 0.015 / 0.7 + 0.08 / 0.04 + 0.04);
        #endregion

        /// <summary>
        /// Checks the initial tree, the entries listed for a root and for a sub-catalogue, and the
        /// details shown for the selected row, first for materials and then for constructions.
        /// </summary>
        [Test]
        public void TheWindowOpensWithItsCatalogueTreeAndListsTheEntriesOfTheSelectedCatalogue()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                CollectionAssert.AreEqual(new[] { "Baustoffe", "Eigene Baustoffe" }, Tree(module).Nodes.Cast<TreeNode>().Select(n => n.Text));
                // the delivered root lists the entries of its sub-catalogues, the first row's details are shown
                Assert.AreEqual(12, Grid(module).Rows.Count);
                // edbObj holds the entry whose details are shown; the next line ties it to the
                // DataId of the selected grid row.
                Assert.IsInstanceOf<EMaterial>(module.edbObj);
                Assert.AreEqual(Convert.ToInt32(Grid(module).SelectedRows[0].Cells["DataId"].Value), module.edbObj.dbId);
                Assert.IsTrue(Field<DBTools.DetailsPage>(module, "materialsPage").eform.Visible);

                // Catalogue 13 of the shipped data holds exactly the two WLS 035 materials, so the
                // entry count label reads "2 Einträge".
                Select(module, 13);
                CollectionAssert.AreEqual(new[] { "EPS-Hartschaum WLS 035", "Mineralwolle WLS 035" }, Names(module));
                Assert.AreEqual("2 Einträge", Field<ToolStripLabel>(module, "lblEntryCount").Text);
                Assert.AreEqual(13, module.CurrentCatalogsId);
                Assert.AreEqual(0.035, ((EMaterial)module.edbObj).lambda, 1e-9);
                // Each window is closed inside its using block before the next one opens, so the
                // constructions window starts without the first one still open.
                module.Close();
            }

            using (DBModule module = Open(Entities.Constructions))
            {
                CollectionAssert.AreEqual(new[] { "Konstruktionen", "Eigene Konstruktionen" }, Tree(module).Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.AreEqual(3, Grid(module).Rows.Count);
                Assert.IsInstanceOf<EConstruction>(module.edbObj);
                Select(module, 23);
                CollectionAssert.AreEqual(new[] { "Flachdach Stahlbeton 200 mm, Warmdach EPS 200 mm" }, Names(module));
                // Checks the k_Wert column against 0.167 with a tolerance of 0.001.
                Assert.AreEqual(0.167, Convert.ToDouble(Grid(module).Rows[0].Cells["k_Wert"].Value), 0.001);
                module.Close();
            }
        }

        [Test]
        public void TheSearchFiltersTheEntriesAndResetShowsAllAgain()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                // Typing into the box does not start the search; the click handler has to be
                // called.
                Field<ToolStripTextBox>(module, "tbSearch").Text = "wls 035";
                Call(module, "tsbtnSearch_Click", null, EventArgs.Empty);
                // "wls 035" finds names written "WLS 035", so the match ignores case here.
                CollectionAssert.AreEqual(new[] { "EPS-Hartschaum WLS 035", "Mineralwolle WLS 035" }, Names(module));

                // The asterisk matches any text in between, so only "Mineralwolle WLS 035" remains
                // and becomes the shown entry.
                Field<ToolStripTextBox>(module, "tbSearch").Text = "Mineral*035";
                Call(module, "tsbtnSearch_Click", null, EventArgs.Empty);
                CollectionAssert.AreEqual(new[] { "Mineralwolle WLS 035" }, Names(module));
                Assert.AreEqual("Mineralwolle WLS 035", module.edbObj.name);
                Assert.IsTrue(Grid(module).Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText != c.Name), "headers after the refill");

                // The reset empties the search box and brings back all 12 entries of the root.
                Call(module, "tsbtnAll_Click", null, EventArgs.Empty);
                Assert.AreEqual("", Field<ToolStripTextBox>(module, "tbSearch").Text);
                Assert.AreEqual(12, Grid(module).Rows.Count);
                module.Close();
            }
        }

        [Test]
        public void TheEntitySwitchShowsTheCataloguesAndEntriesOfEachEntity()
        {
            // Each tuple gives the menu item field, the expected entity, the root and window
            // title, and a name that must appear in the grid, or null to skip that check.
            // Materials comes last, so the window ends on the entity it opened with.
            var expected = new[]
            {
                Tuple.Create("menuConstructions", Entities.Constructions, "Konstruktionen", "Außenwand Hochlochziegel 240 mm mit WDVS EPS 140 mm"),
                Tuple.Create("menuWindows", Entities.Windows, "Fenster", (string)null),
                Tuple.Create("menuClimates", Entities.Climates, "Klima", (string)null),
                Tuple.Create("menuEnergySources", Entities.EnergySources, "Energieträger", (string)null),
                Tuple.Create("menuInstComponents", Entities.InstallationComponents, "Anlagenkomponenten", (string)null),
                Tuple.Create("menuGlazings", Entities.Glazings, "Verglasungen", (string)null),
                Tuple.Create("menuMaterials", Entities.Materials, "Baustoffe", "Bitumenbahn"),
            };
            using (DBModule module = Open(Entities.Materials))
            {
                // Set on the module before the switches; the test does not assert on it later.
                module.initialInstType = EInstallationComponentTypes.CondensingBoiler_4701_H_DHW;
                foreach (var e in expected)
                {
                    var menu = Field<ToolStripDropDownButton>(module, "menuEntities");
                    // Calls the menu's ItemClicked handler directly with the menu item, as a click
                    // on that entry would.
                    Call(module, "toolStripDropDownButton1_DropDownItemClicked", menu,
                        new ToolStripItemClickedEventArgs(Field<ToolStripMenuItem>(module, e.Item1)));
                    Application.DoEvents();

                    Assert.AreEqual(e.Item3, Tree(module).Nodes[0].Text, e.Item1);
                    Assert.AreEqual(e.Item3, module.Text, e.Item1);
                    Assert.Greater(Grid(module).Rows.Count, 0, e.Item1);
                    Assert.IsNotNull(module.edbObj, e.Item1);
                    Assert.AreEqual(e.Item2, module.edbObj.GetEntity(), e.Item1);
                    // the refilled grid keeps its headers, the details pane shows only the current entity's page
                    Assert.IsTrue(Grid(module).Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText != c.Name), e.Item1);
                    // Only one details form in the shared eFormContainer may be visible after each
                    // switch.
                    Assert.AreEqual(1, DBModule.eFormContainer.Forms.Count(f => f.Visible), e.Item1);
                    if (e.Item4 != null)
                        CollectionAssert.Contains(Names(module), e.Item4, e.Item1);
                }
                // The entity entries under item1 must have unique texts.
                var entityItems = Field<ToolStripMenuItem>(module, "item1").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToList();
                CollectionAssert.AllItemsAreUnique(entityItems, "one menu entry per table");
                // After all the switches, DBSettings must still point at the two copies made in
                // SetUp.
                Assert.AreEqual(DBSettings.strDatabaseEPass, epassDB);
                Assert.AreEqual(mainDB, DBSettings.strDatabase);
                module.Close();
            }
        }

        /// <summary>
        /// Walks the catalogue lifecycle on root 11: create, name, rename, undo, delete, checking
        /// Catalogs and Catalogs_Lang after each step.
        /// </summary>
        [Test]
        public void ACatalogueIsCreatedRenamedWithUndoAndDeleted()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                Select(module, 11);
                Call(module, "btnNewCatalog_Click", null, EventArgs.Empty);
                // Single asserts that node 11 had no children before and holds exactly the new one
                // now.
                TreeNode newNode = Node(module, 11).Nodes.Cast<TreeNode>().Single();
                int id = ((Catalog)newNode.Tag).catalogsId;
                // Catalogues created at run time are expected to get ids of at least 1000000000.
                Assert.GreaterOrEqual(id, 1000000000);
                Assert.AreEqual("Neuer Katalog", newNode.Text);
                Assert.AreEqual(11, Convert.ToInt32(Scalar(mainDB, "SELECT ParentId FROM Catalogs WHERE Id = " + id)));
                Assert.AreEqual("Neuer Katalog", Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE LangId = 'de' AND CatalogsId = " + id));

                // the user types the name of the new catalogue
                Call(module, "tvwCatalogs_AfterLabelEditNewCatalog", Tree(module), new NodeLabelEditEventArgs(newNode, "Dämmung innen"));
                // Label editing is turned off after the simulated edit, so the later edit and the
                // delete start from a non-editing tree.
                Tree(module).LabelEdit = false;
                Assert.AreEqual("Dämmung innen", Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE LangId = 'de' AND CatalogsId = " + id));

                // rename, and undo the rename
                Call(module, "tvwCatalogs_AfterLabelEdit", Tree(module), new NodeLabelEditEventArgs(newNode, "Innendämmung"));
                Assert.AreEqual("Innendämmung", Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE LangId = 'de' AND CatalogsId = " + id));
                Assert.AreEqual("Innendämmung", Node(module, id).Text);
                Assert.IsTrue(Field<ToolStripSplitButton>(module, "btnUndo").Enabled);
                Call(module, "splitbtnUndo_ButtonClick", null, EventArgs.Empty);
                Assert.AreEqual("Dämmung innen", Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE LangId = 'de' AND CatalogsId = " + id));
                Assert.AreEqual("Dämmung innen", Node(module, id).Text);

                // delete (the question is answered with "Ja")
                Select(module, id);
                // The answer has to be armed before the delete handler runs, because the question
                // blocks inside that handler.
                AnswerMessageBox(DialogResult.Yes);
                Call(module, "btnDeleteCatalog_Click", null, EventArgs.Empty);
                Assert.IsNull(Scalar(mainDB, "SELECT Id FROM Catalogs WHERE Id = " + id));
                Assert.IsNull(Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE CatalogsId = " + id));
                // Node 11 has no children again, so the tree was refreshed after the delete.
                Assert.AreEqual(0, Node(module, 11).Nodes.Count);
                module.Close();
            }
        }

        [Test]
        public void CopyAsNewAsksForAWritableCatalogueAndCreatesIt()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                Select(module, 13);
                // Selecting the row changes the shown entry; the DoEvents after it lets that
                // change run before the copy starts.
                Grid(module).Rows.Cast<DataGridViewRow>().First(r => r.Cells["Name"].Value.ToString() == "Mineralwolle WLS 035").Selected = true;
                Application.DoEvents();

                // Inside the dialog the root 11 is chosen first, which leaves OK disabled. A new
                // catalogue named "Kopien" is then created under it, which enables OK, and OK
                // accepts the dialog.
                WhenShown<FormSelectCatalog>(f =>
                {
                    var tree = Control<TreeView>(f, "tvwCatalogs");
                    tree.SelectedNode = DBTools.GetAllTreeNodes(tree.Nodes).First(n => ((Catalog)n.Tag).catalogsId == 11);
                    Assert.IsFalse(Control<Button>(f, "btnOk").Enabled, "a root is no target");
                    Control<TextBox>(f, "tbNewName").Text = "Kopien";
                    Control<Button>(f, "btnNewCatalog").PerformClick();
                    Assert.IsTrue(Control<Button>(f, "btnOk").Enabled);
                    Control<Button>(f, "btnOk").PerformClick();
                });
                // The copy blocks on the catalogue dialog until the timer callback above presses
                // OK.
                Call(module, "tsbtnCopyNew_Click", null, EventArgs.Empty);

                object catalogId = Scalar(mainDB, "SELECT CatalogsId FROM Catalogs_Lang WHERE Name = 'Kopien'");
                Assert.IsNotNull(catalogId);
                Assert.AreEqual(11, Convert.ToInt32(Scalar(mainDB, "SELECT ParentId FROM Catalogs WHERE Id = " + catalogId)));
                Assert.AreEqual(Convert.ToInt32(catalogId), module.CurrentCatalogsId);
                // The window moves to the new catalogue and lists only the copy, named with the
                // "Kopie von " prefix. It gets a new high id and keeps the source lambda of 0.035.
                CollectionAssert.AreEqual(new[] { "Kopie von Mineralwolle WLS 035" }, Names(module));
                EMaterial copy = (EMaterial)module.edbObj;
                Assert.GreaterOrEqual(copy.dbId, 1000000000);
                Assert.AreEqual(0.035, copy.lambda, 1e-9);
                module.Close();
            }
        }

        [Test]
        public void SearchReplaceTranslateAndCopyToANewLanguageChangeTheNamesInTheDatabase()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                Select(module, 13);
                var ctx = Field<ContextMenuStrip>(module, "ctxMenuStripTreeViewNode");

                // search and replace in the names of the catalogue's entries
                Call(module, "tvwCatalogs_NodeMouseClick", Tree(module), new TreeNodeMouseClickEventArgs(Node(module, 13), MouseButtons.Right, 1, 0, 0));
                // "wls" is replaced by "WLG" in the two names that contain it. The preview shows
                // those two rows and the result label counts 2.
                WhenShown<FormSearchReplace>(f =>
                {
                    Control<TextBox>(f, "tbSearch").Text = "wls";
                    Control<TextBox>(f, "tbReplace").Text = "WLG";
                    Assert.AreEqual(2, Control<DataGridView>(f, "dgvPreview").Rows.Count);
                    Control<Button>(f, "btnReplace").PerformClick();
                    Assert.AreEqual("2 Namen ersetzt.", Control<Label>(f, "lblResult").Text);
                    f.Close();
                });
                Call(module, "ctxMenuStripTreeViewNode_ItemClicked", ctx, new ToolStripItemClickedEventArgs(Field<ToolStripMenuItem>(module, "menuItemSearchReplace")));
                Assert.AreEqual("Mineralwolle WLG 035", Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'de' AND DataId = 104"));
                Assert.AreEqual("EPS-Hartschaum WLG 035", Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'de' AND DataId = 105"));
                // Entry 103, whose name does not contain the search text, keeps its name.
                Assert.AreEqual("Kalksandstein 1800 kg/m³", Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'de' AND DataId = 103"));

                // translate the catalogue: a new French name (the languages of DBSettings.adminLang: de, en, fr)
                Call(module, "tvwCatalogs_NodeMouseClick", Tree(module), new TreeNodeMouseClickEventArgs(Node(module, 13), MouseButtons.Right, 1, 0, 0));
                // Only the French row of the name grid is filled in, and setting DialogResult to
                // OK accepts the dialog.
                WhenShown<FormTranslate>(f =>
                {
                    var grid = Control<DataGridView>(f, "dgvNames");
                    var fr = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["LangId"].Value.ToString() == "fr");
                    fr.Cells["Name"].Value = "Isolants";
                    f.DialogResult = DialogResult.OK;
                });
                Call(module, "ctxMenuStripTreeViewNode_ItemClicked", ctx, new ToolStripItemClickedEventArgs(Field<ToolStripMenuItem>(module, "menuItemTranslate")));
                Assert.AreEqual("Isolants", Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE LangId = 'fr' AND CatalogsId = 13"));
                // The German name of catalogue 13 keeps its value.
                Assert.AreEqual("Dämmstoffe", Scalar(mainDB, "SELECT Name FROM Catalogs_Lang WHERE LangId = 'de' AND CatalogsId = 13"));

                // copy the texts of the catalogue's entries into the new language
                Call(module, "tvwCatalogs_NodeMouseClick", Tree(module), new TreeNodeMouseClickEventArgs(Node(module, 13), MouseButtons.Right, 1, 0, 0));
                WhenShown<FormCopyNewLang>(f =>
                {
                    // The two entries of catalogue 13 get French texts copied from the current
                    // names, so entry 104 now reads "Mineralwolle WLG 035".
                    Control<ComboBox>(f, "cmbTarget").Text = "fr";
                    Control<Button>(f, "btnCopy").PerformClick();
                    Assert.AreEqual("2 Texte kopiert.", Control<Label>(f, "lblResult").Text);
                    f.Close();
                });
                Call(module, "ctxMenuStripTreeViewNode_ItemClicked", ctx, new ToolStripItemClickedEventArgs(Field<ToolStripMenuItem>(module, "menuItemCopyNewLang")));
                Assert.AreEqual("Mineralwolle WLG 035", Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'fr' AND DataId = 104"));
                // Entry 101 is not in catalogue 13 and gets no French row, so Scalar returns null.
                Assert.IsNull(Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'fr' AND DataId = 101"));
                module.Close();
            }
        }

        [Test]
        public void PickModeGivesTheSelectedWindowAndAsksForTauD65()
        {
            // Sets TauD65 of window 401 to zero before the window opens; in this state the pick is
            // expected to ask for a glazing.
            DatabaseTools.DBExecuteNonQuery(mainDB, "UPDATE Helena_Windows SET TauD65 = 0 WHERE DataId = 401");
            using (DBModule module = Open(Entities.Windows, true))
            {
                Assert.IsFalse(Field<SplitContainer>(module, "splitContainer2").Panel2Collapsed, "pick buttons shown");
                // The fourth entry of the glazing list is chosen and confirmed; the pick then
                // stores 0.72 as the window's tauD65.
                WhenShown<FormSelectTauD65>(f =>
                {
                    Control<ListBox>(f, "lbxGlazings").SelectedIndex = 3;
                    Control<Button>(f, "btnOk").PerformClick();
                });
                Call(module, "btnPick_Click", null, EventArgs.Empty);
                // Picking sets the module's DialogResult to OK and exposes the chosen id through
                // pickedDataId.
                Assert.AreEqual(DialogResult.OK, module.DialogResult);
                Assert.AreEqual(401, module.pickedDataId);
                Assert.AreEqual(0.72, ((EWindow)module.edbObj).tauD65, 1e-9);
                module.Close();
            }
        }

        [Test]
        public void MakePictureFromConstructionGivesPngBytes()
        {
            // The result must start with the first four bytes of the PNG signature and load as an
            // image.
            byte[] png = DBModule.MakePictureFromConstruction(202, 150, 80, 60);
            Assert.IsNotNull(png);
            CollectionAssert.AreEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(png)))
                Assert.AreEqual((int)(60 * 150 / 25.4), image.Height);

            EConstruction construction = DBTools.GetConstructionFromDB(201);
            // Drawing from an EConstruction object instead of an id must also give PNG bytes.
            byte[] layers = DBModule.MakePictureFromConstruction(construction, DrawingStyle.Draw2DLayer);
            CollectionAssert.AreEqual(png.Take(4).ToArray(), layers.Take(4).ToArray());
            // For id 999 the method returns null instead of bytes.
            Assert.IsNull(DBModule.MakePictureFromConstruction(999));
        }

        [Test]
        public void CalulateUValueAndEditEConstructionXmlWorkOnConstructionXml()
        {
            // DBModuleImport XML with one construction: the dialog is left with "Übernehmen"
            WhenShown<DetailsFormBase>(f => Field<Button>(f, "btnSelect").PerformClick());
            double u;
            string xmlOut;
            DBModule.CalulateUValue(importXml, 0.04, 0.13, (int)HeatFluxDirection.Horizontal, out u, out xmlOut);
            // The expected value is 1 / (0.13 + 0.0214 + 2.0 + 0.04) = 1 / 2.1914, about 0.4563,
            // built from the imported layers 15 on lambda 0.7 and 80 on lambda 0.04. The two
            // surface values 0.13 and 0.04 are the ones passed to CalulateUValue.
            Assert.AreEqual(importedUValue, u, 1e-6);
            StringAssert.Contains("<DBModuleImport>", xmlOut);
            StringAssert.Contains("Innendämmung Holzfaser", xmlOut);

            // <Construction> XML of a construction of the database: "Übernehmen" gives the XML back with its U-value
            string xmlIn = DBModule.GetXmlString(DBTools.GetConstructionFromDB(201));
            // GetXmlString must give a document whose root element is <Construction>.
            StringAssert.StartsWith("<Construction", new XmlDocument { InnerXml = xmlIn }.DocumentElement.OuterXml);
            WhenShown<DetailsFormBase>(f => Field<Button>(f, "btnSelect").PerformClick());
            double uValue;
            // Each of these calls opens the dialog again, so each needs its own WhenShown armed
            // before it.
            string edited = DBModule.EditEConstructionXml(xmlIn, out uValue, true);
            Assert.IsNotNull(edited);
            Assert.AreEqual(0.216, uValue, 0.001);
            var doc = new XmlDocument();
            doc.LoadXml(edited);
            EConstruction back = EConstruction.FromXml(doc);
            // The returned XML parses back into a construction with as many layers as construction
            // 201 in the database.
            Assert.AreEqual(DBTools.GetConstructionFromDB(201).layerList.Count, back.layerList.Count);

            // cancelled: nothing
            WhenShown<DetailsFormBase>(f => f.DialogResult = DialogResult.Cancel);
            // A cancelled dialog makes EditEConstructionXml return null.
            Assert.IsNull(DBModule.EditEConstructionXml(xmlIn, out uValue, true));
        }

        [Test]
        public void RunImportMaterialsConstructionsWritesTheXmlIntoTheDatabase()
        {
            string file = Path.Combine(dir, "import.xml");
            File.WriteAllText(file, importXml, Encoding.UTF8);
            // The import reads the file from disk, so the XML is first written as UTF-8 into the
            // test folder, which TearDown removes.
            DBModule.RunImportMaterialsConstructions("Import", "Import", file);

            object woodFibre = Scalar(mainDB, "SELECT DataId FROM Materials WHERE ExternalId = 'imp-mat-1'");
            Assert.IsNotNull(woodFibre);
            Assert.GreaterOrEqual(Convert.ToInt32(woodFibre), 1000000000);
            EMaterial material = DBTools.GetMaterialFromDB(Convert.ToInt32(woodFibre), false);
            Assert.AreEqual("Holzfaserdämmplatte", material.name);
            Assert.AreEqual(0.04, material.lambda, 1e-9);
            Assert.AreEqual(160, material.rho, 1e-9);
            // AreEquivalent ignores order: both thicknesses 60 and 80 must be stored.
            CollectionAssert.AreEquivalent(new[] { 60.0, 80.0 }, material.thicknessList);
            Assert.AreEqual("Wood fibre insulation board", Scalar(mainDB, "SELECT Name FROM Materials_Lang WHERE LangId = 'en' AND DataId = " + woodFibre));
            // in the catalogue Eigene Baustoffe/Import/Dämmung
            Assert.AreEqual("Dämmung", Scalar(mainDB, "SELECT CL.Name FROM Catalogs_Assignments CA, Catalogs_Lang CL WHERE CL.CatalogsId = CA.CatalogsId AND CL.LangId = 'de' AND CA.EntitiesId = 1 AND CA.DataId = " + woodFibre));

            object constructionId = Scalar(mainDB, "SELECT DataId FROM Constructions WHERE ExternalId = 'imp-con-1'");
            Assert.IsNotNull(constructionId);
            EConstruction construction = DBTools.GetConstructionFromDB(Convert.ToInt32(constructionId));
            Assert.AreEqual("Innendämmung Holzfaser", construction.name);
            Assert.AreEqual(2, construction.layerList.Count);
            // The imported construction stores the same U-value, about 0.4563, that CalulateUValue
            // gives for this XML.
            Assert.AreEqual(importedUValue, construction.uValue, 1e-6);
            Assert.AreEqual("Kalkputz", construction.layerList[0].Material.name);

            // a second import updates, it does not duplicate
            DBModule.RunImportMaterialsConstructions("Import", "Import", file);
            Assert.AreEqual(1L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Materials WHERE ExternalId = 'imp-mat-1'")));
            Assert.AreEqual(1L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Constructions WHERE ExternalId = 'imp-con-1'")));
        }

        [Test]
        public void WufiMaterialFilesAreImportedIntoACatalogue()
        {
            string folder = Path.Combine(dir, "wufi");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Kalkputz.txt");
            // Key = value lines followed by a section of two value pairs. Porositaet uses a
            // decimal comma and the other numbers a point, and the asserts show both are read.
            File.WriteAllText(file, "; WUFI-Baustoff\nName = Kalkputz (WUFI)\nRohdichte = 1600\nPorositaet = 0,3\n"
                + "Waermekapazitaet = 850\nWaermeleitfaehigkeit = 0.7\nDiffusionswiderstandszahl = 7\nBezugswassergehalt = 30\n"
                + "FreieWassersaettigung = 250\n[Feuchtespeicherfunktion]\n0.8 30\n1.0 250\n", Encoding.UTF8);
            // A second file without Rohdichte sits in the same folder, so the folder import must
            // report it.
            File.WriteAllText(Path.Combine(folder, "kaputt.txt"), "Name = ohne Rohdichte\n");

            // Both import methods are private static, so they are found and called by reflection;
            // wrong names leave the MethodInfo null and the Invoke throws.
            MethodInfo import = typeof(WufiMaterialImport).GetMethod("ImportMaterialFile", BindingFlags.Static | BindingFlags.NonPublic);
            EMaterial material = (EMaterial)import.Invoke(null, new object[] { file, 11 });
            Assert.GreaterOrEqual(material.dbId, 1000000000);
            Assert.IsTrue(material.isWufi);
            Assert.AreEqual(0.3, material.Porositaet, 1e-9);
            // The two lines under the section header become two data points of the moisture data.
            Assert.AreEqual(2, material.EstherMaterialData.GetDataCount(1));

            EMaterial read = DBTools.GetMaterialFromDB(material.dbId, false);
            Assert.AreEqual("Kalkputz (WUFI)", read.name);
            Assert.AreEqual(0.7, read.lambda, 1e-9);
            Assert.AreEqual(0.7, read.lambda_10, 1e-9);
            Assert.AreEqual(1600, read.rho, 1e-9);
            // The file gives Waermekapazitaet = 850, and the material reads back c = 0.85, a
            // factor of 1000.
            Assert.AreEqual(0.85, read.c, 1e-9);
            Assert.AreEqual(7, read.mueMax, 1e-9);
            Assert.AreEqual(11, Convert.ToInt32(Scalar(mainDB, "SELECT CatalogsId FROM Catalogs_Assignments WHERE EntitiesId = 1 AND DataId = " + material.dbId)));

            // an ANSI file (Windows-1252) keeps its umlauts
            string ansiFile = Path.Combine(dir, "Lehmputz.txt");
            // Written with code page 1252 outside the wufi folder, so the folder import below does
            // not see it; the umlauts must survive the read.
            File.WriteAllText(ansiFile, "Name = Lehmputz für Innenräume\nRohdichte = 1700\n", Encoding.GetEncoding(1252));
            Assert.AreEqual("Lehmputz für Innenräume", ((EMaterial)import.Invoke(null, new object[] { ansiFile, 11 })).name);

            // the folder: the same material is updated, the broken file is reported
            MethodInfo importFolder = typeof(WufiMaterialImport).GetMethod("ImportFolder", BindingFlags.Static | BindingFlags.NonPublic);
            var errors = new StringBuilder();
            // ImportFolder returns 1 for the one good file and writes the broken file's name and
            // the missing Rohdichte key into errors.
            Assert.AreEqual(1, importFolder.Invoke(null, new object[] { folder, 11, errors }));
            StringAssert.Contains("kaputt.txt", errors.ToString());
            StringAssert.Contains("Rohdichte", errors.ToString());
            // Kalkputz.txt was imported twice, directly and through the folder, yet the count
            // stays at 1.
            Assert.AreEqual(1L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Materials WHERE ExternalId = 'WUFI:Kalkputz'")));
        }

        [Test]
        public void TheVisibilityOfCataloguesIsEditedPerProgram()
        {
            using (var form = new FormEditVisibility(Entities.Materials))
            {
                form.Show();
                Application.DoEvents();
                // SelectedValue is set as a long, 3L, for the program combo box.
                Control<ComboBox>(form, "cmbProgram").SelectedValue = 3L;
                var tree = Control<TreeView>(form, "tvwCatalogs");
                // Catalogue 12 starts checked for program 3, is unchecked, and the form is saved.
                TreeNode masonry = DBTools.GetAllTreeNodes(tree.Nodes).First(n => ((Catalog)n.Tag).catalogsId == 12);
                Assert.IsTrue(masonry.Checked);
                masonry.Checked = false;
                Control<Button>(form, "btnSave").PerformClick();
                form.Close();
            }
            // Only the unchecked catalogue for program 3 is stored as hidden; catalogue 13 for the
            // same program and catalogue 12 for program 1 stay visible.
            Assert.IsFalse(DatabaseTools.ConvertToBoolean(Scalar(mainDB, "SELECT IsVisible FROM Visibility WHERE ProgramsId = 3 AND CatalogsId = 12")));
            Assert.IsTrue(DatabaseTools.ConvertToBoolean(Scalar(mainDB, "SELECT IsVisible FROM Visibility WHERE ProgramsId = 3 AND CatalogsId = 13")));
            Assert.IsTrue(DatabaseTools.ConvertToBoolean(Scalar(mainDB, "SELECT IsVisible FROM Visibility WHERE ProgramsId = 1 AND CatalogsId = 12")));
        }
        [Test]
        public void FormConstrPrintsTheDrawingTheLayersAndTheUValueAndShowsThemInItsInfoPanel()
        {
            EConstruction construction = DBTools.GetConstructionFromDB(202);
            var rep = new ZENTEFEN.Reporting.Reporting();
            // Prints construction 202 with the U-value 0.169 into a report, which then starts with
            // a headline and holds one drawing and one layer table.
            FormConstr.PrintConstruction(rep, construction, "Neue Konstruktion", 0.169, false, 0.13, 0.04);

            var items = rep.Items;
            Assert.IsInstanceOf<ZENTEFEN.Reporting.RpItemHeadline>(items[0]);
            var drawing = items.OfType<ZENTEFEN.Reporting.RpItemUserdraw>().Single();
            var table = items.OfType<ZENTEFEN.Reporting.RpItemTable>().Single();
            // The table has one row more than the construction has layers.
            Assert.AreEqual(construction.layerList.Count + 1, table.RowCount);
            // Points are turned into commas so the U-value is found whichever decimal separator
            // the text uses.
            StringAssert.Contains("0,169", string.Join("|", items.OfType<ZENTEFEN.Reporting.RpItemText>().Select(t => t.Text.Text)).Replace('.', ','));

            // the user drawing paints the construction
            using (var bitmap = new System.Drawing.Bitmap(600, 250))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(System.Drawing.Color.White);
                drawing.Userdraw.UserdrawFunction(new PaintEventArgs(g, new System.Drawing.Rectangle(0, 0, 600, 250)));
                // Samples every fifth pixel, 120 × 50 = 6000 points, and expects more than 20 that
                // are not white, meaning the drawing painted something.
                int coloured = 0;
                for (int x = 0; x < 600; x += 5)
                    for (int y = 0; y < 250; y += 5)
                        if (bitmap.GetPixel(x, y).ToArgb() != System.Drawing.Color.White.ToArgb())
                            coloured++;
                Assert.Greater(coloured, 20);
            }

            using (var form = new FormConstr())
            {
                // Assigning the construction fills the info panel's labels. "Schichten: 6" matches
                // the layer count of construction 202.
                form.infoPanel.EConstruction = construction;
                StringAssert.Contains(construction.name, form.infoPanel.Controls.Find("lblName", true)[0].Text);
                StringAssert.Contains("Schichten: 6", form.infoPanel.Controls.Find("lblValues", true)[0].Text);
            }
        }
    }
}
