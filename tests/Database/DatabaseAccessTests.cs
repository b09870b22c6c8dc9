/*
 * Exercises DBTools and DatabaseTools against fresh copies of the shipped Main and EPass2 SQLite
 * files, one temporary folder per test, so a write in one test never reaches another. Reads are
 * checked against known values of shipped entries, writes by reading the same id back, and
 * catalogue logic through the TreeView that CatalogsInfo fills. Several tests change static
 * settings such as DBSettings.langId, DBSettings.ProgramId or DBModule.showAllCatalogs. The two
 * visibility settings are put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using NUnit.Framework;

using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// DBTools on the shipped database: every test works on a copy of Main.sqlite and EPass2.sqlite in a temp folder.
    /// </summary>
    [TestFixture]
    public class DatabaseAccessTests
    {
        /// <summary>
        /// Temporary folder holding this test's database copies; TearDown hands it to
        /// ShippedDatabases.Delete.
        /// </summary>
        string dir;
        /// <summary>
        /// Path of the copied Main database, used directly for raw SQL, the read-only attribute and
        /// the version read.
        /// </summary>
        string mainDB;
        /// <summary>
        /// Path of the copied EPass2 database; here only its version is read directly.
        /// </summary>
        string epassDB;

        [SetUp]
        public void SetUp()
        {
            // A new copy for each test, so the material and construction changes written below
            // always start from the shipped values.
            dir = ShippedDatabases.Copy("zentefen_db_", out mainDB, out epassDB);
        }

        [TearDown]
        public void TearDown()
        {
            // NUnit runs TearDown after a failed test too, so the copies are removed even when an
            // assertion fails.
            ShippedDatabases.Delete(dir);
        }

        [Test]
        public void MaterialsAndConstructionsAreReadWithTheirValuesAndLayers()
        {
            // Material 104 is checked field by field; the 1e-9 tolerance only absorbs
            // floating-point storage, so any change to the shipped row fails here.
            EMaterial mineralWool = DBTools.GetMaterialFromDB(104, false);
            Assert.AreEqual("Mineralwolle WLS 035", mineralWool.name);
            Assert.AreEqual(0.035, mineralWool.lambda, 1e-9);
            Assert.AreEqual(30, mineralWool.rho, 1e-9);
            Assert.AreEqual(1.03, mineralWool.c, 1e-9);
            Assert.AreEqual(1, mineralWool.mueMin, 1e-9);
            Assert.AreEqual(1, mineralWool.mueMax, 1e-9);
            Assert.AreEqual(4, mineralWool.colorId);
            // The offered thicknesses are compared in order, so they must come back in the stored
            // sequence.
            CollectionAssert.AreEqual(new[] { 60.0, 100, 140, 160, 200 }, mineralWool.thicknessList);
            Assert.IsTrue(DBTools.GetMaterialFromDB(111, false).isAirLayer);

            // timber-frame wall: layer 3 is a frame layer of mineral wool (565 mm) and softwood studs (60 mm)
            EConstruction wall = DBTools.GetConstructionFromDB(202);
            // 7 layer rows but a highest layerNo of 6: one layer number holds two rows side by
            // side, the frame layer 3 below.
            Assert.AreEqual(0.169, wall.uValue, 1e-9);
            Assert.AreEqual(7, wall.layerList.Count);
            Assert.AreEqual(6, wall.GetMaxLayerNo());
            Assert.IsTrue(wall.HasFrameLayers);
            // GetLayer takes the layer number and the position within it; position 1 is the bay
            // and position 2 the stud, each with its own width across the frame.
            EConstructionLayer bay = wall.GetLayer(3, 1), stud = wall.GetLayer(3, 2);
            Assert.IsTrue(bay.isFrameLayer && stud.isFrameLayer);
            Assert.AreEqual(565, bay.width, 1e-9);
            Assert.AreEqual(60, stud.width, 1e-9);
            Assert.AreEqual(160, stud.thickness, 1e-9);
            // A layer carries a full EMaterial: the bay points back to entry 104, and the stud
            // brings its own lambda.
            Assert.AreEqual(104, bay.material.dbId);
            Assert.AreEqual(0.13, stud.material.lambda, 1e-9);
            Assert.AreEqual("AW2", wall.shortName);

            // langId changes the language of names read afterwards, so the same entry 104 now
            // comes with its English name.
            DBSettings.langId = "en";
            Assert.AreEqual("Mineral wool 035", DBTools.GetMaterialFromDB(104, false).name);
        }

        [Test]
        public void ClimatesWindowsEnergySourcesGlazingsAndInstallationComponentsAreRead()
        {
            // GetEDBObjectFromDB returns the common base type and the caller casts by entity; a
            // cast that does not match the entity would throw InvalidCastException.
            EClimateData climate = (EClimateData)DBTools.GetEDBObjectFromDB(Entities.Climates, 301, false);
            Assert.AreEqual("Potsdam (Beispiel)", climate.name);
            Assert.AreEqual(-14, climate.NormOutdoorTemp, 1e-9);
            Assert.AreEqual(0.9, climate.Temperature[0], 1e-9);
            Assert.AreEqual(2.0, climate.Temperature[11], 1e-9);
            // The month is the first, zero-based index, as with Temperature above.
            Assert.AreEqual(205, climate.SolarRadiation[5, 0, 0], 1e-9);  // June, horizontal
            Assert.AreEqual(50, climate.SolarRadiation[0, 4, 4], 1e-9);   // January, south, vertical

            EWindow window = (EWindow)DBTools.GetEDBObjectFromDB(Entities.Windows, 401, false);
            Assert.AreEqual(0.85, window.uValue, 1e-9);
            Assert.AreEqual(30, window.rahmenanteil, 1e-9);
            // CalculateUValue recomputes from the window's parts; it has to agree with the stored
            // uValue within 0.01.
            Assert.AreEqual(window.uValue, window.CalculateUValue(), 0.01);

            EEnergySource gas = (EEnergySource)DBTools.GetEDBObjectFromDB(Entities.EnergySources, 701, false);
            Assert.AreEqual(10, gas.hu, 1e-9);
            Assert.AreEqual("m³", gas.unit);
            Assert.AreEqual(1, gas.typeEpH);

            EGlazing glazing = (EGlazing)DBTools.GetEDBObjectFromDB(Entities.Glazings, 901, false);
            Assert.AreEqual(3, glazing.NumberOfPanes);
            Assert.AreEqual(0.5, glazing.gValue, 1e-9);
            Assert.AreEqual(0.05, glazing.alpha_e2, 1e-9);
            Assert.IsTrue(glazing.thicknessAndHeatConductivityAreKnown);

            // installation components live in EPass2
            EInstallationComponent boiler = (EInstallationComponent)DBTools.GetEDBObjectFromDB(Entities.InstallationComponents, 801, false);
            Assert.AreEqual(EInstallationComponentTypes.CondensingBoiler_4701_H_DHW, boiler.type);
            // Component values are looked up by string key and come back as DataEntry, whose
            // valueString keeps the text form "20".
            Assert.AreEqual("20", boiler.GetValue("P_H_n").valueString);
            // The shipped boiler has exactly 7 keys; a parameter added to that entry changes this
            // count.
            Assert.AreEqual(7, boiler.GetKeys().Count());
        }

        [Test]
        public void ChangedObjectsAreWrittenBackAndReadAgain()
        {
            // Changes are made on the object just read and written with WriteMaterialToDB; each
            // check below reads the entry again from the file.
            EMaterial eps = DBTools.GetMaterialFromDB(105, false);
            eps.lambda = 0.032;
            eps.name = "EPS-Hartschaum WLS 032";
            eps.thicknessList.Add(240);
            DBTools.WriteMaterialToDB(eps);

            EMaterial read = DBTools.GetMaterialFromDB(105, false);
            Assert.AreEqual(0.032, read.lambda, 1e-9);
            Assert.AreEqual("EPS-Hartschaum WLS 032", read.name);
            // The added 240 is found again, so changes to thicknessList are stored as well.
            Assert.Contains(240.0, read.thicknessList);
            // the English name stays, the construction sees the new lambda
            DBSettings.langId = "en";
            // Writing with the German language touched only the German name; the English name of
            // 105 is still the shipped one.
            Assert.AreEqual("Expanded polystyrene (EPS) 035", DBTools.GetMaterialFromDB(105, false).name);
            DBSettings.langId = "de";
            // Layer 3 of construction 201 uses material 105, so the construction sees the new
            // lambda without being written itself.
            Assert.AreEqual(0.032, DBTools.GetConstructionFromDB(201).GetLayer(3, 1).material.lambda, 1e-9);

            EConstruction wall = DBTools.GetConstructionFromDB(201);
            wall.GetLayer(3, 1).thickness = 200;
            // Removing layer 4 from layerList and writing the whole object brings the stored layer
            // rows in line with it: 4 rows become 3.
            wall.layerList.Remove(wall.GetLayer(4, 1));
            wall.uValue = 0.15;
            // The generic write call takes constructions here and installation components below.
            DBTools.WriteEDBOjectToDB(wall);
            wall = DBTools.GetConstructionFromDB(201);
            Assert.AreEqual(3, wall.layerList.Count);
            Assert.AreEqual(200, wall.GetLayer(3, 1).thickness, 1e-9);
            Assert.AreEqual(0.15, wall.uValue, 1e-9);

            EInstallationComponent boiler = (EInstallationComponent)DBTools.GetEDBObjectFromDB(Entities.InstallationComponents, 801, false);
            // The second argument of DataEntry comes back as useDefault, so both the text and the
            // flag survive the round trip.
            boiler.SetValue("P_H_n", new DataEntry("24", true));
            DBTools.WriteEDBOjectToDB(boiler);
            DataEntry power = ((EInstallationComponent)DBTools.GetEDBObjectFromDB(Entities.InstallationComponents, 801, false)).GetValue("P_H_n");
            Assert.AreEqual("24", power.valueString);
            Assert.IsTrue(power.useDefault);
        }

        [Test]
        public void AnEntryIsAddedToACatalogAndDeletedWithItsRowsForUndo()
        {
            // With no user entries yet, the first free id is DBSettings.minUserDataId.
            int dataId = DBTools.FindFreeEntriesId(Entities.Materials);
            Assert.AreEqual(DBSettings.minUserDataId, dataId);
            // The last argument is the catalogue the new entry is assigned to; catalogue 11 is
            // checked again after the undo.
            DBTools.AddNewEntryToDataBase(dataId, Entities.Materials, 11);
            // The new row takes up that id, so the next free id is one higher.
            Assert.AreEqual(dataId + 1, DBTools.FindFreeEntriesId(Entities.Materials));

            EMaterial material = DBTools.GetMaterialFromDB(dataId, false);
            // A new entry starts with a default German name and counts as a user object.
            Assert.AreEqual("Neuer Baustoff", material.name);
            Assert.IsTrue(material.IsUserEDBObject);
            material.lambda = 0.04;
            material.thicknessList.Add(50);
            DBTools.WriteMaterialToDB(material);

            var undoStack = new Stack<DataTable>();
            // Deleting pushes the removed rows onto undoStack as DataTables; afterwards both the
            // material and its catalogue assignment are gone.
            DBTools.DoDeleteEntryFromDatabase(dataId, undoStack, Entities.Materials);
            // A deleted id reads back as null here, not as an exception.
            Assert.IsNull(DBTools.GetMaterialFromDB(dataId, false));
            DBTools.GetTreeNodesCatalogs(out _, out List<int> catalogs, dataId, Entities.Materials);
            CollectionAssert.IsEmpty(catalogs);

            // undo as the DBModule does it: the deleted rows back into the database
            while (undoStack.Count > 0)
                DatabaseTools.WriteDataTableToDB(DBSettings.strDatabase, undoStack.Pop());
            // Values written before the delete (lambda 0.04, thickness 50) come back, so the stack
            // held the full rows and not just the id.
            material = DBTools.GetMaterialFromDB(dataId, false);
            Assert.AreEqual(0.04, material.lambda, 1e-9);
            CollectionAssert.AreEqual(new[] { 50.0 }, material.thicknessList);
            DBTools.GetTreeNodesCatalogs(out _, out catalogs, dataId, Entities.Materials);
            CollectionAssert.AreEqual(new[] { 11 }, catalogs);

            // a new installation component goes into EPass2
            int componentId = DBTools.FindFreeEntriesId(Entities.InstallationComponents);
            // The component type passed here is exactly what the read-back object reports as its
            // type.
            DBTools.AddNewInstComponentToDB(componentId, 81, EInstallationComponentTypes.Solar_4701_DHW);
            Assert.AreEqual(EInstallationComponentTypes.Solar_4701_DHW,
                ((EInstallationComponent)DBTools.GetEDBObjectFromDB(Entities.InstallationComponents, componentId, false)).type);
        }

        [Test]
        public void TheCatalogueTreeShowsTheCataloguesAndTheAssignmentsOfAnEntry()
        {
            // FillTreeViewFromDB writes into the TreeView held by CatalogsInfo; a TreeView that is
            // never shown is enough.
            var catalogsInfo = new CatalogsInfo { treeView = new TreeView() };
            DBTools.FillTreeViewFromDB(catalogsInfo, Entities.Materials);

            TreeNodeCollection roots = catalogsInfo.treeView.Nodes;
            // Two roots, the write-protected shipped catalogue and the editable user catalogue;
            // each node's Tag holds its Catalog.
            Assert.AreEqual(2, roots.Count);
            Assert.AreEqual("Baustoffe", roots[0].Text);
            Assert.IsTrue(((Catalog)roots[0].Tag).writeProtected);
            Assert.AreEqual("Eigene Baustoffe", roots[1].Text);
            Assert.IsFalse(((Catalog)roots[1].Tag).writeProtected);
            CollectionAssert.AreEqual(new[] { "Bahnen, Folien und Luftschichten", "Dämmstoffe", "Holz und Holzwerkstoffe", "Mauerwerk und Beton", "Putze" },
                roots[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            // GetAllTreeNodes flattens the whole tree: 2 roots plus 5 subcatalogues make 7.
            Assert.AreEqual(7, DBTools.GetAllTreeNodes(roots).Count);
            // GetTreeNode maps a catalogue id to its node; catalogue 13 sits directly under the
            // shipped root.
            Assert.AreEqual(roots[0], catalogsInfo.GetTreeNode(13).Parent);
            // ContainsNode searches the subtree below the given node, so 13 is found under the
            // first root but not under the user root.
            Assert.IsTrue(DBTools.ContainsNode(roots[0], catalogsInfo.GetTreeNode(13)));
            Assert.IsFalse(DBTools.ContainsNode(roots[1], catalogsInfo.GetTreeNode(13)));

            // the entry's catalogues are checked; the assignment is rewritten
            DBTools.GetTreeNodesCatalogs(out List<TreeNode> nodes, out List<int> catalogs, 104, Entities.Materials);
            CollectionAssert.AreEqual(new[] { 13 }, catalogs);
            CollectionAssert.AreEqual(new[] { "Dämmstoffe" },
                nodes.SelectMany(n => DBTools.GetAllTreeNodes(n.Nodes)).Where(n => n.Checked).Select(n => n.Text));
            // The list passed replaces the assignment, so 104 is afterwards in both 11 and 13.
            DBTools.WriteListCatalogsToDB(Entities.Materials, new List<int> { 11, 13 }, 104);
            DBTools.GetTreeNodesCatalogs(out nodes, out catalogs, 104, Entities.Materials);
            CollectionAssert.AreEqual(new[] { 11, 13 }, catalogs);

            // with the visibility of the program: a catalogue hidden for the program is left out
            DatabaseTools.DBExecuteNonQuery(mainDB, new[] { "UPDATE Visibility SET IsVisible = 0 WHERE CatalogsId = 14" });
            // The old program id is kept so the finally block can put both static settings back
            // even if an assertion fails.
            int programId = DBSettings.ProgramId;
            DBModule.showAllCatalogs = false;
            DBSettings.ProgramId = (int)DBSettings.ProgramIdEnum.WELSALIN_DB;
            try
            {
                DBTools.FillTreeViewFromDB(catalogsInfo, Entities.Materials);
                // Five subcatalogues minus the hidden 14 leave 4, and GetCatalog no longer knows
                // 14.
                Assert.AreEqual(4, catalogsInfo.treeView.Nodes[0].Nodes.Count);
                Assert.IsNull(catalogsInfo.GetCatalog(14));
            }
            finally
            {
                DBModule.showAllCatalogs = true;
                DBSettings.ProgramId = programId;
            }
        }

        [Test]
        public void TheVersionOfADatabaseFileIsRead()
        {
            // GetDBVersion reports failure in error instead of throwing: null for a readable file,
            // set for the missing one below.
            DBVersionInfo main = DatabaseTools.GetDBVersion(mainDB);
            Assert.IsNull(main.error);
            Assert.AreEqual(new Version(1, 0, 0, 68), main.Version);
            Assert.AreEqual("dbdata", main.author);
            Assert.AreEqual(new Version(1, 0, 0, 68), DatabaseTools.GetDBVersion(epassDB).Version);
            Assert.IsNotNull(DatabaseTools.GetDBVersion(Path.Combine(dir, "missing.sqlite")).error);
        }

        [Test]
        public void AMissingDatabaseIsRefused()
        {
            string missing = Path.Combine(dir, "Missing.sqlite");
            // Both path settings point at a file that does not exist in the temp folder.
            DBSettings.strDatabaseMain = missing;
            DBSettings.strDatabase = missing;

            // With false the read throws DatabaseNotFoundException, whose DBPath names the missing
            // file.
            var notFound = Assert.Throws<DatabaseTools.DatabaseNotFoundException>(() => DBTools.GetEDBObjectFromDB(Entities.Materials, 101, false));
            StringAssert.Contains("Missing", notFound.DBPath);

            // with message: reported through EError, no object
            int errors = EError.SavedErrors.Count;
            Assert.IsNull(DBTools.GetEDBObjectFromDB(Entities.Materials, 101));
            Assert.AreEqual(errors + 1, EError.SavedErrors.Count);
            StringAssert.Contains("Die Datenbank konnte nicht gefunden werden", EError.SavedErrors.Last());

            // the tree stays empty: the DBModule then says "Es wurden keine Kataloge gefunden."
            var catalogsInfo = new CatalogsInfo { treeView = new TreeView() };
            // Filling the tree fails quietly as well and leaves no nodes.
            DBTools.FillTreeViewFromDB(catalogsInfo, Entities.Materials);
            Assert.AreEqual(0, catalogsInfo.treeView.Nodes.Count);
        }

        [Test]
        public void AReadOnlyDatabaseIsReadButNotChanged()
        {
            // Only the ReadOnly attribute is set on the file; reads still work, writes fail.
            File.SetAttributes(mainDB, FileAttributes.ReadOnly);
            // the condition DBModule.InitializeData refuses the database with
            Assert.AreEqual(FileAttributes.ReadOnly, File.GetAttributes(mainDB) & FileAttributes.ReadOnly);

            EMaterial concrete = DBTools.GetMaterialFromDB(101, false);
            Assert.AreEqual(2.5, concrete.lambda, 1e-9);
            concrete.lambda = 2.3;
            // The write is refused with a DatabaseException carrying the German read-only message,
            // and adding an entry fails the same way.
            var ex = Assert.Throws<DatabaseTools.DatabaseException>(() => DBTools.WriteMaterialToDB(concrete));
            StringAssert.Contains("Die Datenbank ist schreibgeschützt!", ex.Message);
            Assert.Throws<DatabaseTools.DatabaseException>(() => DBTools.AddNewEntryToDataBase(DBSettings.minUserDataId, Entities.Materials, 11));
            // The in-memory change to 2.3 never reached the file.
            Assert.AreEqual(2.5, DBTools.GetMaterialFromDB(101, false).lambda, 1e-9);
        }
    }
}
