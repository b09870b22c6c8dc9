/*
 * Runs the documented host-program example of DbModuleWrapper end to end on a fresh copy of the
 * shipped SQLite database, then checks the picked objects, the rendered picture and the settings
 * file that is written. SetUp builds a unique temp folder with a settings subfolder, sets
 * DBSettings to SQLite and German, empties every entity cache and saves two process-wide statics
 * that TearDown puts back. SelectDbObject blocks in a modal picker, so each call is preceded by
 * PickWhenShown. PickWhenShown starts a WinForms timer that runs on the same message loop as the
 * dialog and plays the user's part.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using NUnit.Framework;

using DbModule;
using ZENTEFEN.Database;
using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.Tests.Api
{
    /// <summary>
    /// DbModuleWrapper as a host program uses it (the README example of /work/notes/apis.md), on a copy of the
    /// shipped database under Xvfb. The modal picker is driven from a timer: select a row, press "Auswählen".
    /// </summary>
    [TestFixture]
    public class DbModuleApiTests
    {
        string dir;
        string dbPath;
        string dataPath;
        /// <summary>
        /// Process-wide values saved in SetUp and written back in TearDown, so fixtures that run
        /// later see the values they had before.
        /// </summary>
        string savedConfigFile;
        bool savedUsePersistency;

        [SetUp]
        public void SetUp()
        {
            // A GUID in N format, 32 hex digits, keeps runs apart; TearDown deletes the whole
            // folder recursively.
            dir = Path.Combine(Path.GetTempPath(), "zentefen_api_" + Guid.NewGuid().ToString("N"));
            dataPath = Path.Combine(dir, "settings");
            Directory.CreateDirectory(dataPath);
            dbPath = Path.Combine(dir, "Main.sqlite");
            // The module works on a copy, so whatever it writes never reaches the shipped file
            // next to the test assembly.
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Main.sqlite"), dbPath);
            DBSettings.DBAdapterType = DBAdapterType.SQLITE;
            DBSettings.langId = "de";
            // Emptied for every entity so that an object cached by an earlier test in the same
            // process is not returned instead of a row of this copy.
            foreach (ZENTEFEN.Database.Entities entity in Enum.GetValues(typeof(ZENTEFEN.Database.Entities)))
                DBTools.EmptyCache(entity);
            savedConfigFile = ZENTEFEN.Persistency.Persistency.configFile;
            savedUsePersistency = DBModule.UsePersistency;
            // the host process has no other ZENTEFEN application (only for unit tests)
            ZENTEFENApplicationBase.ResetInstanceBase();
        }

        [TearDown]
        public void TearDown()
        {
            ZENTEFENApplicationBase.ResetInstanceBase();
            ZENTEFEN.Persistency.Persistency.configFile = savedConfigFile;
            DBModule.UsePersistency = savedUsePersistency;
            // Connections are closed before the folder is deleted, because an open SQLite file can
            // keep Main.sqlite locked and make Directory.Delete fail.
            DBAdapter.CloseAllConnections();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The user's part: when the picker shows the row of dataId, select it; when its details are loaded
        /// (the pick button is enabled for the selected entry), press the pick button.
        /// </summary>
        static void PickWhenShown(int dataId)
        {
            // A WinForms timer ticks on the UI thread, so its handler runs inside the message loop
            // of the modal picker that the caller opens afterwards.
            var timer = new Timer { Interval = 100 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                // The form is looked up again on every tick because it does not exist yet when the
                // timer starts; only a visible DBModule counts.
                DBModule picker = Application.OpenForms.OfType<DBModule>().FirstOrDefault(f => f.Visible);
                // After 300 ticks, about 30 s at 100 ms, the timer stops and closes any picker, so
                // the blocking SelectDbObject call returns instead of hanging the run.
                if (++ticks > 300)
                {
                    timer.Dispose();
                    if (picker != null)
                        picker.Close();
                    return;
                }
                if (picker == null)
                    return;
                var grid = (DataGridView)picker.Controls.Find("dgvMain", true).First();
                var pick = (Button)picker.Controls.Find("btnPick", true).First();
                // There are two phases. While the picker's DataId differs, the handler moves the
                // current cell to the row whose DataId cell matches. Once DataId matches, it waits
                // until the button is enabled and edbObj is the loaded object with that id, then
                // clicks.
                if (picker.DataId != dataId)
                {
                    // Convert.ToInt32 accepts the cell value whether the grid holds a number or a
                    // numeric string; if the row is not listed yet, the next tick tries again.
                    DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => Convert.ToInt32(r.Cells["DataId"].Value) == dataId);
                    if (row != null)
                        grid.CurrentCell = row.Cells["Name"];
                }
                else if (pick.Enabled && picker.edbObj != null && picker.edbObj.dbId == dataId)
                {
                    // Disposed before the click, so no further tick acts on the closing dialog or
                    // on the picker of the next PickWhenShown call.
                    timer.Dispose();
                    pick.PerformClick();
                }
            };
            timer.Start();
        }

        [Test]
        public void TheHostPicksAMaterialAConstructionAndAWindowAndGetsAPictureOfTheConstruction()
        {
            // --- README example (apis.md), the picks answered by PickWhenShown ---
            var db = new DbModuleWrapper();
            db.Initialize(dbPath, dataPath);

            // Each timer must be armed before its SelectDbObject call, since that call does not
            // return until a row is picked.
            PickWhenShown(104);
            var material = (DbMaterial)db.SelectDbObject(DbModule.Entities.Materials, "");
            PickWhenShown(202);
            // The returned object is the one the timer picks, 202, not the id passed as the second
            // argument.
            var construction = (DbConstruction)db.SelectDbObject(DbModule.Entities.Constructions, "201");
            PickWhenShown(401);
            var window = (DbWindow)db.SelectDbObject(DbModule.Entities.Windows, "401");

            // The height assert below computes 60 * 150 / 25.4 = 354.33, truncated to 354 pixels,
            // which reads 60 as millimetres at 150 pixels per inch.
            byte[] png = db.MakePictureFromConstruction(construction.dbId, 150, 80, 60);
            db.Release();
            // --- end of example ---

            Assert.AreEqual("104", material.dbId);
            Assert.AreEqual("Mineralwolle WLS 035", material.name);
            Assert.AreEqual(0.035, material.lambda, 1e-9);
            Assert.AreEqual(2, material.hatchId);
            CollectionAssert.AreEqual(new[] { 60.0, 100, 140, 160, 200 }, material.thicknessList);
            Assert.AreEqual(new[] { 250, 225, 100 }, new int[] { material.ColorR, material.ColorG, material.ColorB });

            Assert.AreEqual("202", construction.dbId);
            Assert.AreEqual("Außenwand Holzrahmenbau 160 mm mit WDVS", construction.name);
            Assert.AreEqual("AW2", construction.shortName);
            Assert.AreEqual(0.169, construction.uValue, 1e-9);
            Assert.AreEqual(-3298706, construction.Color);
            Assert.AreEqual(7, construction.layerList.Count);
            // layerList holds one entry per position, so the 7 entries include two positions of
            // layer 3; Single also fails if that pair were not unique.
            DbConstructionLayer stud = construction.layerList.Single(l => l.layerNo == 3 && l.posInLayer == 2);
            Assert.IsTrue(stud.isFrameLayer);
            Assert.AreEqual(160, stud.thickness, 1e-9);
            Assert.AreEqual(60, stud.width, 1e-9);
            Assert.AreEqual("108", stud.material.dbId);
            Assert.AreEqual(0.13, stud.material.lambda, 1e-9);

            Assert.AreEqual("401", window.dbId);
            Assert.AreEqual("Holzfenster, Dreifach-Wärmeschutzverglasung", window.name);
            Assert.AreEqual(0.85, window.uValue, 1e-9);

            // The first four bytes must be the PNG file signature.
            CollectionAssert.AreEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
            using (var image = new System.Drawing.Bitmap(new MemoryStream(png)))
            {
                Assert.AreEqual((int)(60 * 150 / 25.4), image.Height);
                // Any non-white pixel on the middle row shows that something was drawn, without
                // fixing what the picture looks like.
                Assert.IsTrue(Enumerable.Range(0, image.Width).Any(x => image.GetPixel(x, image.Height / 2).ToArgb() != System.Drawing.Color.White.ToArgb()),
                    "the construction is drawn");
            }

            Assert.IsTrue(File.Exists(Path.Combine(dataPath, "DBModule.conf")), "Release writes the settings");
            StringAssert.Contains("dbmodule.constructions.width", File.ReadAllText(Path.Combine(dataPath, "DBModule.conf")));
        }
    }
}
