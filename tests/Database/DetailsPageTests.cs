/*
 * Drives the WinForms detail pages of DBTools on a copied shipped database, placed inside a real
 * Form that is shown so controls get handles and a layout before they are read. SetUp fixes the
 * scale factor, the surface resistances and the heat-flux direction the pages compute with, and
 * TearDown puts the scale back and switches ExtendedFeuchteschutz off again. Tests that open a
 * modal properties dialog through DBTools.OpenEntryProperties play the user from a WinForms Timer,
 * whose Tick runs on the dialog's message loop while that call blocks. Small helpers find controls
 * by name or type, pick a tab by its Tag and scan bitmaps for a colour.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

using NUnit.Framework;

using ZENTEFEN.Database;
using ZENTEFEN.UI;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// The detail pages of DBTools on a copy of the shipped database: a material page shows its values,
    /// a construction page its layers, U-value, drawing, moisture protection (Glaser) and WTA 6-4 traffic light,
    /// the minimum-insulation rules, and a material edited on its page is saved to the database.
    /// </summary>
    [TestFixture]
    public class DetailsPageTests
    {
        /// <summary>
        /// Temporary folder of the database copies, deleted in TearDown.
        /// </summary>
        string dir;
        /// <summary>
        /// The host form; disposing it in TearDown also disposes the panel and every page control
        /// on it.
        /// </summary>
        Form form;
        Panel panel;
        /// <summary>
        /// Scale factor found before the test, put back in TearDown.
        /// </summary>
        float savedScale;

        [SetUp]
        public void SetUp()
        {
            // The database paths are not used here; only the folder is kept for deletion.
            dir = ShippedDatabases.Copy("zentefen_pages_", out _, out _);
            savedScale = DBModule.SavedAutoScaleFactor;
            DBModule.SavedAutoScaleFactor = 1f;
            // The U-values expected below are computed with these same Rsi 0.13 and Rse 0.04.
            DBModule.Rsi = 0.13;
            DBModule.Rse = 0.04;
            DBModule.HeatFluxDirection = HeatFluxDirection.Horizontal;

            // Fixed size and position at the top left so the page is laid out the same way on
            // every run.
            form = new Form { Size = new Size(1100, 900), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            panel = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
        }

        [TearDown]
        public void TearDown()
        {
            form.Dispose();
            DBModuleSettings.ExtendedFeuchteschutz = false;
            DBModule.SavedAutoScaleFactor = savedScale;
            ShippedDatabases.Delete(dir);
        }

        /// <summary>
        /// Searches all descendants by Name and takes the first control of type T; if there is
        /// none, First throws and the test fails at that point.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return parent.Controls.Find(name, true).OfType<T>().First();
        }

        /// <summary>
        /// Depth-first walk of the control tree yielding each control of type T, a parent before
        /// its children, in Controls order.
        /// </summary>
        static System.Collections.Generic.IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T t)
                    yield return t;
                foreach (T d in All<T>(c))
                    yield return d;
            }
        }

        /// <summary>
        /// Tabs are told apart by Tag, which holds either a StandardImage value or a page id; the
        /// static Equals compares boxed enum values by value.
        /// </summary>
        static TabPage Tab(DBTools.DetailsPage page, object id)
        {
            return page.eform.TabControl.TabPages.Cast<TabPage>().First(t => Equals(t.Tag, id));
        }

        /// <summary>
        /// Samples every second pixel in both directions; any patch of at least 2x2 pixels contains
        /// a sampled pixel, so only smaller marks can be missed.
        /// </summary>
        static bool HasColor(Bitmap bmp, Func<Color, bool> match)
        {
            for (int x = 0; x < bmp.Width; x += 2)
                for (int y = 0; y < bmp.Height; y += 2)
                    if (match(bmp.GetPixel(x, y)))
                        return true;
            return false;
        }

        [Test]
        public void MaterialPageShowsLambdaRhoCMuAndThicknesses()
        {
            EMaterial mineralWool = DBTools.GetMaterialFromDB(104, false);
            // The catalogue fields of the page are filled with the same call the database tests
            // use, before the page is built.
            var page = new DBTools.MaterialsPage(DetailsPageShowMode.EditInPanel);
            DBTools.GetTreeNodesCatalogs(out page.nodesCatalogs, out page.listCatalogs, 104, Entities.Materials);
            // The page is built read-only when the shipped material is read-only, and setting eMat
            // afterwards fills the controls.
            page.MakeDetailsPage(panel, mineralWool.IsReadOnlyEDBObject);
            page.eMat = mineralWool;
            form.Show();
            // DoEvents lets the shown form process its pending layout and paint messages before
            // values are read.
            Application.DoEvents();

            Assert.AreEqual("Mineralwolle WLS 035", Find<TextBox>(panel, "name").Text);
            Assert.AreEqual(0.035, Find<ZENTEFEN.Controls.ENumericUpDown>(panel, "lambda").ValueDouble, 1e-9);
            Assert.AreEqual(30, Find<ZENTEFEN.Controls.ENumericUpDown>(panel, "rho").ValueDouble, 1e-9);
            Assert.AreEqual(1.03, Find<ZENTEFEN.Controls.ENumericUpDown>(panel, "c").ValueDouble, 1e-9);
            Assert.AreEqual(1, Find<ZENTEFEN.Controls.ENumericUpDown>(panel, "mueMin").ValueDouble, 1e-9);
            Assert.AreEqual(1, Find<ZENTEFEN.Controls.ENumericUpDown>(panel, "mueMax").ValueDouble, 1e-9);
            CollectionAssert.AreEqual(new[] { 60.0, 100, 140, 160, 200 },
                page.dgvThickness.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToDouble(r.Cells["Thickness"].Value)));
            // a delivered material: read only for the user, assigned to "Dämmstoffe"
            Assert.IsTrue(Find<TextBox>(panel, "name").ReadOnly);
            // Exactly one checked subcatalogue is expected; StartsWith allows the node text to
            // carry more after the catalogue name.
            Assert.IsTrue(page.tvwCat.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Checked).Text.StartsWith("Dämmstoffe"));
        }

        /// <summary>plaster 15 / PE foil 0.2 / mineral wool 40 (interior insulation) / perforated brick 365 / render 20 mm</summary>
        static EConstruction InteriorInsulatedWall()
        {
            // The wall is only assembled in memory and never written to the database.
            EConstruction wall = new EConstruction { name = "Innendämmung", dbId = -1 };
            int layerNo = 1;
            // Layer numbers count up from 1 in the listed order, all at position 1, so the brick
            // becomes layer 4 and the render layer 5.
            foreach (var (materialId, thickness) in new[] { (106, 15.0), (110, 0.2), (104, 40.0), (102, 365.0), (107, 20.0) })
            {
                EMaterial m = DBTools.GetMaterialFromDB(materialId, false);
                wall.layerList.Add(new EConstructionLayer { layerNo = layerNo++, posInLayer = 1, material = m, thickness = thickness, name = m.name });
            }
            // Layer 4, the brick, is where the brick-wall R-value of MinimumInsulationAndWTARules
            // starts counting.
            wall.innermostLayerNo = 4;
            wall.SubsurfaceType = EConstruction.SubsurfaceTypes.Absorbent;
            wall.CalculateUValue(0.13, 0.04, HeatFluxDirection.Horizontal, true);
            return wall;
        }

        [Test]
        public void ConstructionPageShowsLayersUValueDrawingGlaserAndWTATrafficLight()
        {
            DBModuleSettings.ExtendedFeuchteschutz = true;
            EConstruction wall = DBTools.GetConstructionFromDB(201);
            var page = new DBTools.ConstructionsPage(DetailsPageShowMode.EditInPanel);
            page.MakeDetailsPage(panel, false); // editable: the WTA criteria are answered on the page below
            page.SetEDBObject(wall);
            form.Show();
            Application.DoEvents();

            // layers and U-value (DIN EN ISO 6946 with Rsi 0.13, Rse 0.04)
            CollectionAssert.AreEqual(new[] { "Gipsputz ohne Zuschlag", "Hochlochziegel 1400 kg/m³, Normalmörtel", "EPS-Hartschaum WLS 035", "Kalkzementputz" },
                page.dgvMaterials.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Material"].Value));
            // Cells hold text, so the brick thickness is compared as the string "240".
            Assert.AreEqual("240", page.dgvMaterials.Rows[1].Cells["Thickness"].Value);
            // Rsi + Σ d/λ + Rse = 0.13 + 0.029 + 0.414 + 4.0 + 0.01 + 0.04 = 4.623 m²K/W, so U ≈
            // 0.216 W/m²K.
            double u = 1 / (0.13 + 0.015 / 0.51 + 0.240 / 0.58 + 0.140 / 0.035 + 0.010 / 1.0 + 0.04);
            Assert.AreEqual(u, page.dcbUValue.GetDouble(), 0.0005);

            // the drawing of the construction: the brick layer in its colour
            Color brick = DBTools.GetColorFromId(2);
            using (Bitmap bmp = new Bitmap(page.ePanel.Width, page.ePanel.Height))
            {
                page.ePanel.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                Assert.IsTrue(HasColor(bmp, c => Math.Abs(c.R - brick.R) + Math.Abs(c.G - brick.G) + Math.Abs(c.B - brick.B) < 30), "brick colour in the drawing");
            }

            // moisture protection (Glaser, DIN 4108-3:2001): the ETICS wall has a little, permissible condensation at the render
            page.eform.TabControl.SelectedTab = Tab(page, StandardImage.HumidityProtection);
            Application.DoEvents();
            Assert.IsFalse(wall.GlaserData.HasError);
            // The evaluation is the first multiline text box on that tab.
            TextBox evaluation = All<TextBox>(Tab(page, StandardImage.HumidityProtection)).First(t => t.Multiline);
            StringAssert.Contains("Tauwasserausfall zwischen Schicht 3 und Schicht 4", evaluation.Text);
            StringAssert.Contains("Tauwassermasse = 45 g/m²", evaluation.Text);
            StringAssert.Contains("Der Schichtaufbau erfüllt die Anforderungen an den Feuchteschutz.", evaluation.Text);
            // A strongly red pixel anywhere in the rendered panel is taken as the drawn curves.
            using (Bitmap glaser = page.drawingPanel.ToBitmap())
                Assert.IsTrue(HasColor(glaser, c => c.R > 150 && c.G < 80 && c.B < 80), "the red vapour-pressure curves are drawn");

            // WTA 6-4: an interior insulation (R 1.17, sd 20 m) on a brick wall is in the WTA range; all criteria yes -> green
            EConstruction inner = InteriorInsulatedWall();
            // The five properties are set by name through reflection to Yes; extended criterion 3
            // is left open for the radio button below.
            foreach (string name in new[] { "RequirementWTABasic1", "RequirementWTABasic2", "RequirementWTABasic3", "RequirementWTAExtended1", "RequirementWTAExtended2" })
                typeof(EConstruction).GetProperty(name).SetValue(inner, DialogResult.Yes);
            page.SetEDBObject(inner);
            page.eform.TabControl.SelectedTab = Tab(page, DBTools.ConstructionsPage.idSubformWTA);
            Application.DoEvents();
            TabPage wtaTab = Tab(page, DBTools.ConstructionsPage.idSubformWTA);
            // The first combo box on the WTA tab shows the innermost layer; index 4 matches
            // innermostLayerNo 4 of InteriorInsulatedWall.
            Assert.AreEqual(4, All<ComboBox>(wtaTab).First().SelectedIndex, "innermost layer of the brick wall: layer 4");
            Assert.AreEqual(Color.Yellow, DBTools.ConstructionsPage.GetWTAColor(inner), "extended criterion 3 not checked yet");
            // The sixth "ja" radio button on the tab belongs to extended criterion 3; adding or
            // reordering criteria on the page moves this index.
            RadioButton yes3 = All<RadioButton>(wtaTab).Where(r => r.Text == "ja").ElementAt(5);
            // Checking it sets both the answer and its checked flag on the object, which turns the
            // colour from yellow to green.
            yes3.Checked = true;
            Application.DoEvents();
            Assert.IsTrue(inner.requirementWTAExtended3IsChecked && inner.requirementWTAExtended3);
            Assert.AreEqual(Color.Green, DBTools.ConstructionsPage.GetWTAColor(inner));
            StringAssert.Contains("vereinfachten Nachweis nach WTA-Merkblatt 6-4 nachgewiesen",
                string.Join("|", All<Label>(wtaTab).Select(l => l.Text)));
            PictureBox ampel = All<PictureBox>(wtaTab).First();
            // A copy of the lamp image is scanned for pixels that are exactly Color.Green.
            using (Bitmap light = new Bitmap(ampel.Image))
                Assert.IsTrue(HasColor(light, c => c.ToArgb() == Color.Green.ToArgb()), "the green lamp is lit");
            DrawingPanel wtaDiagram = All<DrawingPanel>(wtaTab).First();
            Assert.AreEqual(1.17, inner.RValueOfInsulationLayers, 0.01);
            using (Bitmap diagram = wtaDiagram.ToBitmap())
                Assert.IsTrue(HasColor(diagram, c => c.ToArgb() == Color.Green.ToArgb()), "the dot of the construction in the diagram");
        }

        [Test]
        public void MinimumInsulationAndWTARules()
        {
            // DIN 4108-2: R_T = 1/U >= 1.20 m²K/W (rounded to two places as printed)
            Assert.IsTrue(DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(new EConstruction { uValue = 1 / 1.21 }));
            Assert.IsTrue(DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(new EConstruction { uValue = 1 / 1.2 }));
            Assert.IsFalse(DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(new EConstruction { uValue = 1 / 1.18 }));
            // A construction with no U-value set does not pass.
            Assert.IsFalse(DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(new EConstruction()));
            Assert.IsTrue(DBTools.ConstructionsPage.MindestwaermeschutzFulfilled(DBTools.GetConstructionFromDB(201)));

            // brick wall (innermost layer and outwards) R >= 0.40 m²K/W: 365 mm brick 0.629 + render 0.02
            EConstruction wall = InteriorInsulatedWall();
            // 0.365/0.58 = 0.629 for the brick plus 0.020/1.0 = 0.02 for the render gives 0.649;
            // the layers inside the innermost one, insulation included, are not counted.
            Assert.AreEqual(0.649, wall.BrickWallRValue, 0.001);
            Assert.IsTrue(DBTools.ConstructionsPage.MindestwaermeschutzMauerwerkFulfilled(wall));
            // From layer 5 on only the render's 0.02 remains, far below 0.40.
            wall.innermostLayerNo = 5; // only the render
            Assert.IsFalse(DBTools.ConstructionsPage.MindestwaermeschutzMauerwerkFulfilled(wall));

            // zones of the WTA diagram
            var absorbent = EConstruction.SubsurfaceTypes.Absorbent;
            // Small pairs fall into the DIN 4108-3 zone, the middle pair into WTA 6-4 only on an
            // absorbent subsurface, and the large pair outside both.
            Assert.AreEqual(DBTools.ConstructionsPage.WTAZone.DIN4108_3, DBTools.ConstructionsPage.GetWTAZone(0.5, 0, absorbent));
            Assert.AreEqual(DBTools.ConstructionsPage.WTAZone.DIN4108_3, DBTools.ConstructionsPage.GetWTAZone(1.0, 0.5, absorbent));
            Assert.AreEqual(DBTools.ConstructionsPage.WTAZone.WTA6_4, DBTools.ConstructionsPage.GetWTAZone(2.0, 1.0, absorbent));
            Assert.AreEqual(DBTools.ConstructionsPage.WTAZone.Outside, DBTools.ConstructionsPage.GetWTAZone(2.0, 1.0, EConstruction.SubsurfaceTypes.NonAbsorbent));
            Assert.AreEqual(DBTools.ConstructionsPage.WTAZone.Outside, DBTools.ConstructionsPage.GetWTAZone(3.0, 50, absorbent));

            // traffic light: no innermost layer -> gray; a criterion answered "no" -> red
            wall = InteriorInsulatedWall();
            wall.innermostLayerNo = 0;
            Assert.AreEqual(Color.Gray, DBTools.ConstructionsPage.GetWTAColor(wall));
            wall.innermostLayerNo = 4;
            // Criteria not answered yet give yellow; a single No outranks that and gives red with
            // the matching message.
            Assert.AreEqual(Color.Yellow, DBTools.ConstructionsPage.GetWTAColor(wall));
            wall.RequirementWTABasic2 = DialogResult.No;
            Assert.AreEqual(Color.Red, DBTools.ConstructionsPage.GetWTAColor(wall));
            StringAssert.Contains("Nicht alle Mindestkriterien sind erfüllt.", DBTools.ConstructionsPage.GetWTAMessageFromColor(Color.Red, wall));
        }

        [Test]
        public void MaterialEditedOnItsPageIsSavedToTheDatabase()
        {
            // a user material (copy of mineral wool) in the catalogue "Eigene Baustoffe"
            int dataId = DBTools.FindFreeEntriesId(Entities.Materials);
            DBTools.AddNewEntryToDataBase(dataId, Entities.Materials, 11);
            EMaterial material = DBTools.GetMaterialFromDB(104, false);
            material.dbId = dataId;
            material.name = "Eigene Mineralwolle";
            DBTools.WriteMaterialToDB(material);

            // "Eigenschaften" of the DB module: the material opens in FormMat; λ and ρ are changed on the page, OK saves
            string pageName = null;
            bool nameReadOnly = true;
            // Ticks every 300 ms until a FormMat is open, then stops itself, records the name box,
            // changes λ and ρ and presses OK (btnSelect), which ends the modal call.
            Timer user = new Timer { Interval = 300 };
            user.Tick += (s, e) =>
            {
                FormMat formMat = Application.OpenForms.OfType<FormMat>().FirstOrDefault();
                if (formMat == null)
                    return;
                user.Stop();
                pageName = Find<TextBox>(formMat, "name").Text;
                nameReadOnly = Find<TextBox>(formMat, "name").ReadOnly;
                Find<ZENTEFEN.Controls.ENumericUpDown>(formMat, "lambda").ValueDouble = 0.032;
                Find<ZENTEFEN.Controls.ENumericUpDown>(formMat, "rho").ValueDouble = 45;
                formMat.Controls.Find("btnSelect", true).OfType<Button>().Single().PerformClick();
            };
            // If the dialog never shows or never closes, after 20 s every open details form is
            // closed, so the test fails instead of hanging.
            Timer safety = new Timer { Interval = 20000 };
            safety.Tick += (s, e) => { safety.Stop(); foreach (Form f in Application.OpenForms.OfType<DetailsFormBase>().ToList()) f.Close(); };
            user.Start();
            safety.Start();
            // Blocks until the dialog closes and reports whether the entry was changed;
            // DBTools.eDBObjectClone keeps the state from before the edit.
            bool modified = DBTools.OpenEntryProperties(dataId, Entities.Materials);
            user.Stop();
            safety.Stop();

            Assert.IsTrue(modified);
            Assert.AreEqual("Eigene Mineralwolle", pageName);
            Assert.IsFalse(nameReadOnly, "a user material is editable");
            // The clone still has the 0.035 copied from mineral wool.
            Assert.AreEqual(0.035, ((EMaterial)DBTools.eDBObjectClone).lambda, 1e-9, "the state before, for undo");
            EMaterial saved = DBTools.GetMaterialFromDB(dataId, false);
            Assert.AreEqual(0.032, saved.lambda, 1e-9);
            Assert.AreEqual(45, saved.rho, 1e-9);
            Assert.AreEqual("Eigene Mineralwolle", saved.name);
            DBTools.GetTreeNodesCatalogs(out _, out var catalogs, dataId, Entities.Materials);
            // Saving from the page leaves the catalogue assignment untouched.
            CollectionAssert.AreEqual(new[] { 11 }, catalogs);
        }

        [Test]
        public void LayerThicknessEditedInTheTableChangesTheUValueAndIsSaved()
        {
            // a user construction (copy of the brick wall with EPS 140 mm) in "Eigene Konstruktionen"
            int dataId = DBTools.FindFreeEntriesId(Entities.Constructions);
            DBTools.AddNewEntryToDataBase(dataId, Entities.Constructions, 21);
            EConstruction wall = DBTools.GetConstructionFromDB(201);
            wall.dbId = dataId;
            wall.name = "Eigene Wand";
            DBTools.WriteConstructionToDB(wall);

            // the user edits d of layer 3 (140 -> 200 mm) and then d of layer 4 in the layer table, each ended with Enter;
            // the table refills after its end-edit event
            var uValues = new System.Collections.Generic.List<double>();
            int step = 0;
            Timer user = new Timer { Interval = 300 };
            user.Tick += (s, e) =>
            {
                DetailsFormBase details = Application.OpenForms.OfType<DetailsFormBase>().FirstOrDefault();
                if (details == null)
                    return;
                // The layer table is the grid that has a Thickness column.
                DataGridView layers = All<DataGridView>(details).First(g => g.Columns.Contains("Thickness"));
                if (step > 0)
                    uValues.Add(DBModuleTests.Field<DBTools.ConstructionsPage>(details, "page").dcbUValue.GetDouble());
                if (step < 2)
                {
                    // Rows are zero-based, so row 2 is layer 3 and row 3 is layer 4.
                    layers.CurrentCell = layers.Rows[2 + step].Cells["Thickness"];
                    layers.BeginEdit(true);
                    layers.EditingControl.Text = step == 0 ? "200" : "20";
                    // DBModuleTests.Call sends Enter through ProcessDialogKey, ending the edit so
                    // the table's end-edit handling runs.
                    DBModuleTests.Call(layers, "ProcessDialogKey", Keys.Enter);
                }
                else
                {
                    user.Stop();
                    details.Controls.Find("btnSelect", true).OfType<Button>().Single().PerformClick();
                }
                step++;
            };
            user.Start();
            bool modified = DBTools.OpenEntryProperties(dataId, Entities.Constructions);
            user.Stop();

            Assert.IsTrue(modified);
            // 0.2/0.035 = 5.714 replaces 4.0, so the sum is 6.338 and U ≈ 0.158; the render at
            // 0.02 adds 0.01, so U ≈ 0.1575.
            Assert.AreEqual(1 / (0.13 + 0.015 / 0.51 + 0.24 / 0.58 + 0.2 / 0.035 + 0.01 / 1.0 + 0.04), uValues[0], 0.0005, "U after the first edit");
            Assert.AreEqual(1 / (0.13 + 0.015 / 0.51 + 0.24 / 0.58 + 0.2 / 0.035 + 0.02 / 1.0 + 0.04), uValues[1], 0.0005, "U after the second edit");
            EConstruction saved = DBTools.GetConstructionFromDB(dataId);
            // Saved thicknesses in layer order: 15, 240, the new 200 and the new 20.
            CollectionAssert.AreEqual(new[] { 15.0, 240.0, 200.0, 20.0 }, saved.layerList.OrderBy(l => l.layerNo).Select(l => l.thickness));
        }
    }
}
