/*
 * Tests of PersistencyNonStatic against a config file unique to each test. A first instance sets
 * values, recent files, messages or a form's bounds and writes them. A second instance then reads
 * the same file through NewPersistency and must get the same data back. SetUp picks the file name
 * and TearDown deletes it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using NUnit.Framework;

using ZENTEFEN.Persistency;

namespace ZENTEFEN.Tests.Framework
{
    [TestFixture]
    public class PersistencyTests
    {
        string configFile;

        [SetUp]
        public void SetUp()
        {
            // A GUID in the name keeps test runs from reading one another's settings.
            configFile = Path.Combine(Path.GetTempPath(), "zentefen_persistency_" + Guid.NewGuid().ToString("N") + ".config");
        }

        [TearDown]
        public void TearDown()
        {
            File.Delete(configFile);
        }

        /// <summary>
        /// ConfigFile must be set before ReadSettings so the new instance reads the test's file.
        /// Each call gives a fresh instance that loads whatever the last WriteSettings wrote.
        /// </summary>
        PersistencyNonStatic NewPersistency()
        {
            PersistencyNonStatic persistency = new PersistencyNonStatic(false);
            persistency.ConfigFile = configFile;
            persistency.ReadSettings();
            return persistency;
        }

        [Test]
        public void ValuesRecentFilesAndMessagesAreReadBackFromTheFile()
        {
            PersistencyNonStatic first = NewPersistency();
            first.SetValue("Width", 42);
            first.SetValue("Text", "zwei\r\nZeilen");
            first.SetRecent(@"C:\a.eedb");
            first.SetRecent(@"C:\b.eedb");
            // Adding a path that is already in the list adds no second entry, so the list read
            // back holds a then b.
            first.SetRecent(@"C:\a.eedb");
            first.WriteMessage(new EMessage("News", "{\\rtf1 Hallo}", "12/31/2099", "7"));
            Assert.IsTrue(first.WriteSettings());

            PersistencyNonStatic second = NewPersistency();
            // The value was stored as "Width" and is read as "width", so key lookup ignores case.
            Assert.AreEqual(42, second.GetInt("width"));
            Assert.AreEqual("zwei\r\nZeilen", second.GetString("Text"));
            CollectionAssert.AreEqual(new[] { @"C:\a.eedb", @"C:\b.eedb" }, second.GetRecent());
            EMessage message = second.GetAllMessages()[0];
            Assert.AreEqual("{\\rtf1 Hallo}", message.Rtf);
            // Period and expiry are passed as strings and come back parsed, as an int and as a
            // DateTime built from the month/day/year text.
            Assert.AreEqual(7, message.Period);
            Assert.AreEqual(new DateTime(2099, 12, 31), message.Expiry);
        }

        [Test]
        public void WindowPositionOfAFormIsSavedAndRestored()
        {
            PersistencyNonStatic first = NewPersistency();
            using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(120, 80), Size = new Size(400, 300) })
            {
                // The form is shown and its messages are pumped first, so its handle and bounds
                // exist when SaveForm reads them.
                form.Show();
                Application.DoEvents();
                first.SaveForm(form, "main");
            }
            // Settings are written after the form is disposed, so SaveForm must already have
            // copied the bounds.
            first.WriteSettings();

            // With a Manual start position, Windows Forms does not move the form on its own, so
            // the asserted location comes from RestoreForm.
            using (Form form = new Form { StartPosition = FormStartPosition.Manual })
            {
                NewPersistency().RestoreForm(form, "main");
                Assert.AreEqual(new Point(120, 80), form.Location);
                Assert.AreEqual(new Size(400, 300), form.Size);
                Assert.AreEqual(FormWindowState.Normal, form.WindowState);
            }
        }

        [Test]
        public void PersistentDirectoryNameCasesOfItsOwnFixture()
        {
            // Runs two test methods of another fixture directly, inside this fixture.
            PersistentDirectoryNameTests fixture = new PersistentDirectoryNameTests();
            fixture.Cascade();
            fixture.Persistence();
        }
    }
}
