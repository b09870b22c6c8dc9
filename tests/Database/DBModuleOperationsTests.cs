/*
 * Drives the DBModule window through its own buttons, combo boxes and private event handlers, then
 * checks the outcome directly in a copy of the main database. SetUp copies the shipped databases
 * into a fresh folder and starts a timer that closes modal forms left open for 20 s; TearDown
 * disposes the timer and deletes the folder, so each test begins from the shipped data. A dialog
 * is answered by registering the answer with WhenShown or AnswerMessageBox before the click that
 * opens it. Helpers select a grid row by DataId, create a user catalogue under node 11, and look
 * up an entry's catalogue in Catalogs_Assignments.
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

using static ZENTEFEN.Tests.Database.DBModuleTests;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// Jobs of the DBModule window driven through its own controls and handlers, each on a copy of the shipped databases:
    /// entries (new, edit, copy, insert as copy, delete, undo/redo), the crafts/components and construction-mode filters,
    /// and moving an entry to another catalogue by drag and drop.
    /// </summary>
    [TestFixture]
    public class DBModuleOperationsTests
    {
        /// <summary>
        /// Temporary folder and main-database path of the copies, set anew by each SetUp; the SQL
        /// checks below read mainDB.
        /// </summary>
        string dir;
        string mainDB;
        string epassDB;

        [SetUp]
        public void SetUp()
        {
            dir = ShippedDatabases.Copy("zentefen_dbo_", out mainDB, out epassDB);
            // safety: a dialog nobody answers is closed after 20 s (the test then fails instead of hanging)
            safety = new Timer { Interval = 20000 };
            safety.Tick += (s, e) =>
            {
                // ToList takes a snapshot because closing a form changes Application.OpenForms
                // while the loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    TestContext.Progress.WriteLine("unanswered dialog closed: " + f.GetType().Name + " " + f.Text);
                    f.Close();
                }
            };
            safety.Start();
        }

        /// <summary>
        /// A Windows Forms timer ticks through the message loop, so it fires only while messages
        /// are pumped, for example by a modal dialog or DoEvents.
        /// </summary>
        Timer safety;

        [TearDown]
        public void TearDown()
        {
            safety.Dispose();
            ShippedDatabases.Delete(dir);
        }

        static void SelectRow(DBModule module, int dataId)
        {
            // First throws if no row has that DataId, so a missing entry fails the test here.
            // Setting CurrentCell on the Name column moves the selection, and DoEvents lets the
            // selection handlers run.
            DataGridViewRow row = Grid(module).Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells["DataId"].Value) == dataId);
            Grid(module).CurrentCell = row.Cells["Name"];
            DoEvents();
        }

        /// <summary>FormMat (the details dialog of a material) gets name and λ and is left with "Übernehmen".</summary>
        static void AnswerFormMat(string name, double lambda)
        {
            // Registered before the click that opens the dialog. A null name leaves the name the
            // dialog already shows, as in the edit step.
            WhenShown<FormMat>(f =>
            {
                if (name != null)
                    Control<TextBox>(f, "name").Text = name;
                Control<ZENTEFEN.Controls.ENumericUpDown>(f, "lambda").ValueDouble = lambda;
                // a new material has no ρ, c, µ: "Möchten Sie fortfahren?" is answered "Ja"
                AnswerMessageBox(DialogResult.Yes);
                Control<Button>(f, "btnSelect").PerformClick();
            });
        }

        /// <summary>A user catalogue under "Eigene Baustoffe", made with the window's "Neuer Katalog".</summary>
        static int NewCatalog(DBModule module, string name)
        {
            // Node 11 is the parent catalogue. The new catalogue is taken as its last child after
            // btnNewCatalog_Click and is named by calling the label-edit handler directly, not by
            // editing the label in the tree.
            Select(module, 11);
            Call(module, "btnNewCatalog_Click", null, EventArgs.Empty);
            TreeNode newNode = Node(module, 11).Nodes.Cast<TreeNode>().Last();
            Call(module, "tvwCatalogs_AfterLabelEditNewCatalog", Tree(module), new NodeLabelEditEventArgs(newNode, name));
            Tree(module).LabelEdit = false;
            return ((Catalog)newNode.Tag).catalogsId;
        }

        int CatalogOf(int dataId, int entitiesId = 1)
        {
            // The ids are integers from the test, joined into the SQL; entities id 1 is the one
            // used with the Materials table throughout these tests.
            return Convert.ToInt32(Scalar(mainDB, "SELECT CatalogsId FROM Catalogs_Assignments WHERE EntitiesId = " + entitiesId + " AND DataId = " + dataId));
        }

        [Test]
        public void EntriesAreCreatedEditedCopiedInsertedAsCopyAndDeletedAndEditsAreUndone()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                int catalog = NewCatalog(module, "Testkatalog");
                Select(module, catalog);

                // new entry: the details dialog opens, name and λ are entered, "Übernehmen"
                AnswerFormMat("Testbaustoff", 0.04);
                Field<ToolStripButton>(module, "btnNewEntry").PerformClick();
                // The new entry is found by its German name, because the window assigns its
                // DataId.
                object newId = Scalar(mainDB, "SELECT DataId FROM Materials_Lang WHERE LangId = 'de' AND Name = 'Testbaustoff'");
                Assert.IsNotNull(newId, "new entry written");
                int id = Convert.ToInt32(newId);
                // A new entry goes into the catalogue selected at the time.
                Assert.AreEqual(catalog, CatalogOf(id));
                Assert.AreEqual(0.04, DBTools.GetMaterialFromDB(id, false).lambda, 1e-9);
                CollectionAssert.AreEqual(new[] { "Testbaustoff" }, Names(module));

                // edit and save through "Eigenschaften"
                SelectRow(module, id);
                AnswerFormMat(null, 0.05);
                Field<ToolStripButton>(module, "btnEntryProperties").PerformClick();
                // The materials cache is emptied before every read, so that each λ check is not
                // served an earlier cached material.
                DBTools.EmptyCache(Entities.Materials);
                Assert.AreEqual(0.05, DBTools.GetMaterialFromDB(id, false).lambda, 1e-9);

                // undo and redo the edit
                Field<ToolStripSplitButton>(module, "btnUndo").PerformButtonClick();
                DBTools.EmptyCache(Entities.Materials);
                Assert.AreEqual(0.04, DBTools.GetMaterialFromDB(id, false).lambda, 1e-9, "undone");
                Field<ToolStripSplitButton>(module, "btnRedo").PerformButtonClick();
                DBTools.EmptyCache(Entities.Materials);
                Assert.AreEqual(0.05, DBTools.GetMaterialFromDB(id, false).lambda, 1e-9, "redone");

                // copy, insert as copy into the same catalogue
                SelectRow(module, id);
                // Copy followed by insert as copy: the new entry gets the name prefixed with
                // "Kopie von ", the edited λ of 0.05 and the same catalogue.
                Field<ToolStripButton>(module, "btnCopyEntry").PerformClick();
                Field<ToolStripButton>(module, "btnInsertEntryAsCopy").PerformClick();
                object copyId = Scalar(mainDB, "SELECT DataId FROM Materials_Lang WHERE LangId = 'de' AND Name = 'Kopie von Testbaustoff'");
                Assert.IsNotNull(copyId, "copy inserted");
                Assert.AreEqual(catalog, CatalogOf(Convert.ToInt32(copyId)));
                Assert.AreEqual(0.05, DBTools.GetMaterialFromDB(Convert.ToInt32(copyId), false).lambda, 1e-9);
                CollectionAssert.AreEqual(new[] { "Kopie von Testbaustoff", "Testbaustoff" }, Names(module));

                // delete the copy (the question is answered with "Ja")
                SelectRow(module, Convert.ToInt32(copyId));
                // The "Ja" answer is registered before the delete click that asks for it.
                AnswerMessageBox(DialogResult.Yes);
                Field<ToolStripButton>(module, "btnDeleteEntry").PerformClick();
                // Deleting removes both the material row and its catalogue assignment, and leaves
                // the original entry in place.
                Assert.IsNull(Scalar(mainDB, "SELECT DataId FROM Materials WHERE DataId = " + copyId));
                Assert.IsNull(Scalar(mainDB, "SELECT DataId FROM Catalogs_Assignments WHERE EntitiesId = 1 AND DataId = " + copyId));
                Assert.IsNotNull(Scalar(mainDB, "SELECT DataId FROM Materials WHERE DataId = " + id));
                CollectionAssert.AreEqual(new[] { "Testbaustoff" }, Names(module));
                module.Close();
            }
        }

        [Test]
        public void CraftComponentAndConstructionModeFilterTheListedConstructions()
        {
            // The flag is static, so it stays switched on for later tests in the same run.
            DBModule.AllowPartialConstructions = true;   // the full/partial filter is offered only then (DBApp's tests switch it off)
            // a partial construction and a second component of craft 1 without constructions
            DatabaseTools.DBExecuteNonQuery(mainDB, "UPDATE Constructions SET Partial = 1 WHERE DataId = 203");
            // Component 2 of craft 1 gets a German name but no construction, so selecting it must
            // empty the list.
            DatabaseTools.DBExecuteNonQuery(mainDB, "INSERT INTO Components (CraftsId, ComponentsId) VALUES (1, 2)");
            DatabaseTools.DBExecuteNonQuery(mainDB, "INSERT INTO Components_Lang (CraftsId, ComponentsId, LangId, Name) VALUES (1, 2, 'de', 'Innenwand')");
            string wall1 = "Außenwand Hochlochziegel 240 mm mit WDVS EPS 140 mm";
            string wall2 = "Außenwand Holzrahmenbau 160 mm mit WDVS";
            string roof = "Flachdach Stahlbeton 200 mm, Warmdach EPS 200 mm";
            using (DBModule module = Open(Entities.Constructions))
            {
                // Catalogue node 20 is opened; with no craft chosen, the full constructions of all
                // crafts are listed.
                Select(module, 20);
                var gewerk = Field<ComboBox>(module, "cmbGewerk");
                var bauteil = Field<ComboBox>(module, "cmbBauteil");
                var mode = Field<ToolStripComboBox>(module, "cmbConstructionMode");
                CollectionAssert.AreEqual(new[] { wall1, wall2 }, Names(module), "full constructions of all crafts");

                // Each filter change is followed by DoEvents, so the grid is reloaded before Names
                // reads it.
                gewerk.SelectedValue = 1;
                DoEvents();
                CollectionAssert.AreEqual(new[] { wall1 }, Names(module), "craft 1");
                bauteil.SelectedValue = 2;
                DoEvents();
                CollectionAssert.IsEmpty(Names(module), "craft 1, component Innenwand");
                bauteil.SelectedValue = 1;
                DoEvents();
                CollectionAssert.AreEqual(new[] { wall1 }, Names(module), "craft 1, component Außenwand");
                // Index 0 is the entry for all crafts, which brings back both walls.
                gewerk.SelectedIndex = 0;
                DoEvents();
                CollectionAssert.AreEqual(new[] { wall1, wall2 }, Names(module), "all crafts again");

                // partial constructions
                mode.SelectedIndex = 1;
                DoEvents();
                Assert.AreEqual(ConstructionMode.PartialConstructions, module.ConstructionMode);
                CollectionAssert.AreEqual(new[] { roof }, Names(module));
                mode.SelectedIndex = 0;
                DoEvents();
                CollectionAssert.AreEqual(new[] { wall1, wall2 }, Names(module));
                module.Close();
            }
        }

        [Test]
        public void AnEntryIsMovedToAnotherCatalogueByDragAndDrop()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                int source = NewCatalog(module, "Quelle");
                int target = NewCatalog(module, "Ziel");
                // a user material in "Quelle" (entered through the window)
                Select(module, source);
                AnswerFormMat("Zu verschieben", 0.04);
                Field<ToolStripButton>(module, "btnNewEntry").PerformClick();
                int id = Convert.ToInt32(Scalar(mainDB, "SELECT DataId FROM Materials_Lang WHERE LangId = 'de' AND Name = 'Zu verschieben'"));
                Assert.AreEqual(source, CatalogOf(id));
                SelectRow(module, id);

                // the data object as DgvMainCellMouseMove builds it, dropped on the target node with "Move"
                var data = new DataObject("CatalogEntry", new int[] { (int)Entities.Materials, module.CurrentCatalogsId, id });
                TreeNode targetNode = Node(module, target);
                // DragEventArgs carries screen coordinates, so a point 2 px inside the target
                // node's left edge, at half its height, is converted with PointToScreen.
                System.Drawing.Point p = Tree(module).PointToScreen(new System.Drawing.Point(targetNode.Bounds.Left + 2, targetNode.Bounds.Top + targetNode.Bounds.Height / 2));
                // Move and Copy are allowed and Move is chosen; the assertions then check that
                // exactly one assignment remains and that it is in the target.
                var args = new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move);
                Call(module, "tvwCatalogs_DragDrop", Tree(module), args);

                Assert.AreEqual(target, CatalogOf(id));
                Assert.AreEqual(1L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM Catalogs_Assignments WHERE EntitiesId = 1 AND DataId = " + id)));
                Select(module, target);
                CollectionAssert.AreEqual(new[] { "Zu verschieben" }, Names(module));

                // undo moves it back
                Field<ToolStripSplitButton>(module, "btnUndo").PerformButtonClick();
                Assert.AreEqual(source, CatalogOf(id));
                module.Close();
            }
        }
    }
}
