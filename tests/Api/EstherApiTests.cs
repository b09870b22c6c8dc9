/*
 * Runs the documented example of EstherDBWrapperClass on a fresh copy of the shipped database. The
 * example reads a material with its function data points, reads a construction and walks its
 * layers, writes and rereads an .eecon file, and reads an id that does not exist. InitDBModule
 * sets several process-wide statics, so SetUp records each one and TearDown writes them back.
 * TearDown also empties the caches again before closing connections and deleting the folder.
 * Materials and constructions are read through cursor pairs: a Begin call starts the walk, then
 * each ReadNext call that returns true exposes the current entry through properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json.Linq;
using NUnit.Framework;

using EDBObjectEsther;
using ZENTEFEN.Database;
using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.Tests.Api
{
    /// <summary>
    /// EstherDBWrapperClass as the hygrothermal program uses it (the README example of /work/notes/apis.md), on a
    /// copy of the shipped database.
    /// </summary>
    [TestFixture]
    public class EstherApiTests
    {
        string dir;
        string dbPath;
        string savedConfigFile, savedLocaleId, savedLangId, savedDatabaseMain;
        bool savedWithEstherData, savedNoPrinting, savedThrowError, savedObjectCopy;

        [SetUp]
        public void SetUp()
        {
            dir = Path.Combine(Path.GetTempPath(), "zentefen_esther_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            dbPath = Path.Combine(dir, "Main.sqlite");
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Main.sqlite"), dbPath);
            DBSettings.DBAdapterType = DBAdapterType.SQLITE;
            foreach (ZENTEFEN.Database.Entities entity in Enum.GetValues(typeof(ZENTEFEN.Database.Entities)))
                DBTools.EmptyCache(entity);
            // InitDBModule sets these statics for the whole process: the other fixtures get theirs back
            savedConfigFile = ZENTEFEN.Persistency.Persistency.configFile;
            // localeId is read only when LocaleIdIsDefined is true; otherwise null is kept, and
            // TearDown assigns that null back.
            savedLocaleId = DBSettings.LocaleIdIsDefined ? DBSettings.localeId : null;
            savedLangId = DBSettings.langId;
            savedDatabaseMain = DBSettings.strDatabaseMain;
            savedWithEstherData = DBModuleSettings.WithEstherData;
            savedNoPrinting = DBModule.NoPrintingAllowed;
            savedThrowError = DBModule.throwErrorForNonExistentDB;
            savedObjectCopy = DBSettings.EnableObjectCopy;
            // the host process has no other ZENTEFEN application (only for unit tests)
            ZENTEFENApplicationBase.ResetInstanceBase();
        }

        [TearDown]
        public void TearDown()
        {
            ZENTEFENApplicationBase.ResetInstanceBase();
            ZENTEFEN.Persistency.Persistency.configFile = savedConfigFile;
            DBSettings.localeId = savedLocaleId;
            DBSettings.langId = savedLangId;
            DBSettings.strDatabaseMain = savedDatabaseMain;
            DBModuleSettings.WithEstherData = savedWithEstherData;
            DBModule.NoPrintingAllowed = savedNoPrinting;
            DBModule.throwErrorForNonExistentDB = savedThrowError;
            DBSettings.EnableObjectCopy = savedObjectCopy;
            // Emptied again here as well, so objects cached under this fixture's settings do not
            // reach the next fixture.
            foreach (ZENTEFEN.Database.Entities entity in Enum.GetValues(typeof(ZENTEFEN.Database.Entities)))
                DBTools.EmptyCache(entity);
            DBAdapter.CloseAllConnections();
            Directory.Delete(dir, true);
        }

        [Test]
        public void TheHostReadsAWufiMaterialAndAConstructionWalksTheirDataAndRoundTripsAnEeconFile()
        {
            // The .eecon file lies in the temp folder, so TearDown removes it with the rest.
            string eeconFile = Path.Combine(dir, "wall.eecon");

            // --- README example (apis.md) ---
            EstherDBWrapperClass.InitDBModule(dbPath, "de_DE", "");
            // The static InitDBModule call on the line before sets up the module; only then is the
            // wrapper instance created.
            var db = new EstherDBWrapperClass();
            // A false result is reported later with db.error as the assert message.
            bool versionOk = db.CheckDBVersion("1.0.0.44");

            EMaterialEsther material = db.ReadMaterialFromDB(107);
            string materialJson = material.ToJSON();
            // Tuples of function id, x and y collect every data point the cursor yields, across
            // all functions of the material.
            var points = new List<(int function, double x, double y)>();
            // BeginReadEstherMaterialData must come before the ReadNextEstherMaterialData loop;
            // each true result exposes one point through the DataPoint_ properties.
            material.BeginReadEstherMaterialData();
            while (material.ReadNextEstherMaterialData())
                points.Add((material.DataPoint_functionId, material.DataPoint_xValue, material.DataPoint_yValue));

            EConstructionEsther construction = db.ReadConstructionFromDB(202);
            var layers = new List<string>();
            construction.BeginReadLayers();
            // Each step exposes currentMaterial for the current position, and its JSON is kept so
            // the file round trip can be compared string for string.
            while (construction.ReadNextLayer())
                layers.Add(construction.currentMaterial.ToJSON());

            bool written = db.WriteConstructionToFile(construction, eeconFile);
            EConstructionEsther copy = db.ReadConstructionFromFile(eeconFile);

            // Id 999 has no material: the call returns null and sets errorOccurred and error
            // without throwing, as the last three asserts require.
            EMaterialEsther missing = db.ReadMaterialFromDB(999);
            // --- end of example ---

            Assert.IsTrue(versionOk, db.error);

            JObject json = JObject.Parse(materialJson);
            Assert.AreEqual("Kalkzementputz", (string)json["Name"]);
            Assert.AreEqual(1.0, (double)json["lambda"], 1e-9);
            Assert.AreEqual(1800, (double)json["rho"], 1e-9);
            Assert.AreEqual(15, (double)json["mueMin"], 1e-9);
            Assert.AreEqual(35, (double)json["mueMax"], 1e-9);
            Assert.AreEqual(107, (int)json["dbId"]);
            CollectionAssert.AreEqual(new[] { 10.0, 15, 20 }, json["ThicknessList"].Select(t => (double)t));
            // colorRGB packs the colour as R * 65536 + G * 256 + B: 225, 215, 195 give 14 745 600
            // + 55 040 + 195 = 14 800 835.
            Assert.AreEqual(225 * 65536 + 215 * 256 + 195, (int)json["colorRGB"]);
            CollectionAssert.AreEqual(new[] { 0.0, 0.8, 0.95, 1.0 }, json["function_1"]["x"].Select(t => (double)t));
            CollectionAssert.AreEqual(new[] { 0.0, 45, 80, 210 }, json["function_1"]["y"].Select(t => (double)t));
            // Function 1 has four points, and GetValueY(1, 1) is 45, the second y value, so point
            // indexes start at 0 while function ids start at 1.
            Assert.AreEqual(4, material.GetDataCount(1));
            Assert.AreEqual(45, material.GetValueY(1, 1), 1e-9);
            // Nine points in all. The expected positions fix the order in which the cursor yields
            // them: the second point of function 1 at index 1, a point of function 2 at index 6,
            // and two points of function 4.
            Assert.AreEqual(9, points.Count);
            Assert.AreEqual((1, 0.8, 45.0), points[1]);
            Assert.AreEqual((2, 210.0, 1.7E-8), points[6]);
            Assert.AreEqual(2, points.Count(p => p.function == 4));

            Assert.AreEqual("Außenwand Holzrahmenbau 160 mm mit WDVS", construction.Name);
            // GetLayerCount() counts layer numbers, six, while the walk yields seven entries
            // because layer 3 holds two positions; GetLayer(3, 2) is the 60 mm wide second
            // position.
            Assert.AreEqual(6, construction.GetLayerCount());
            Assert.AreEqual(2, construction.GetLayerCount(3));
            Assert.AreEqual(60, construction.GetLayer(3, 2).width, 1e-9);
            Assert.AreEqual(7, layers.Count);
            // Index 3 is the fourth entry in walk order, the second position of layer 3.
            JObject stud = JObject.Parse(layers[3]);
            Assert.AreEqual("Nadelholz (Konstruktionsvollholz)", (string)stud["Name"]);
            Assert.AreEqual(160, (double)stud["Thickness"], 1e-9);
            Assert.AreEqual(0.13, (double)stud["lambda"], 1e-9);
            // The last entry is material 107 again, so the JSON of a layer also carries that
            // material's function data.
            JObject render = JObject.Parse(layers[6]);
            Assert.AreEqual(107, (int)render["dbId"]);
            Assert.AreEqual(4, render["function_1"]["x"].Count());

            Assert.IsTrue(written, db.error);
            Assert.IsTrue(File.Exists(eeconFile));
            Assert.AreEqual(construction.Name, copy.Name);
            Assert.AreEqual(construction.Description, copy.Description);
            Assert.AreEqual(2, copy.GetLayerCount(3));
            copy.BeginReadLayers();
            var copiedLayers = new List<string>();
            while (copy.ReadNextLayer())
                copiedLayers.Add(copy.currentMaterial.ToJSON());
            // The reread file must give the same JSON for every layer, in the same order.
            CollectionAssert.AreEqual(layers, copiedLayers);

            Assert.IsNull(missing);
            Assert.IsTrue(db.errorOccurred);
            Assert.AreEqual("The material with id 999 does not exist (langId = \"de\").", db.error);
        }
    }
}
