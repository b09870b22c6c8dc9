/*
 * Shows the framework's dialogs and drives them as a user would. The tests set private controls
 * found by reflection through Field, click buttons and read the results. The modal DlgQuestion is
 * answered from a WinForms timer that ticks inside its modal loop. Tests that change static
 * application state reset it before they start and again in finally, and temporary files are
 * deleted in finally. AllControls walks the whole control tree for buttons and labels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;
using ZENTEFEN.Update;

namespace ZENTEFEN.Tests.UI
{
    /// <summary>
    /// The dialogs of the framework, shown non-modally under Xvfb (modal ones are driven from a timer).
    /// </summary>
    [TestFixture]
    public class DialogTests
    {
        /// <summary>
        /// An empty subclass, used to create an application instance whose version string the about
        /// form shows.
        /// </summary>
        private class TestApplication : ZENTEFENApplicationBase
        { }

        /// <summary>
        /// Reads an instance field by name, public or not. GetField returns null for an unknown
        /// name, so a wrong name ends in a NullReferenceException, and a wrong T ends in an invalid
        /// cast.
        /// </summary>
        internal static T Field<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
        }

        [Test]
        public void AboutFormFillsThePlaceholdersOfItsRtfFile()
        {
            string rtfFile = Path.GetTempFileName();
            // The RTF holds three placeholder words, one per paragraph. The product name and
            // version, "DBApp 9.1", and the kernel version, "Kern 7", are expected in the shown
            // text. No database version is set, and "nicht vorhanden" is expected instead.
            File.WriteAllText(rtfFile, @"{\rtf1\ansi ProductNameVersion\par DBMainVersion\par KernelVersion\par}");
            // Resets the static application instance first so that state from earlier tests does
            // not leak into the about form.
            ZENTEFENApplicationBase.ResetInstanceBase();
            new TestApplication().ApplicationVersionString = "9.1";
            ZENTEFENApplicationBase.ApplicationDisplayName = "DBApp";
            ZENTEFENFormAbout.AboutRTFFile = rtfFile;
            ZENTEFENFormAbout.KernelVersion = "Kern 7";
            try
            {
                using (ZENTEFENFormAbout about = new ZENTEFENFormAbout(null, null))
                {
                    about.Show();
                    Application.DoEvents();
                    string text = Field<RichTextBox>(about, "richTextBox1").Text;
                    StringAssert.Contains("DBApp 9.1", text);
                    StringAssert.Contains("nicht vorhanden", text);
                    StringAssert.Contains("Kern 7", text);
                    StringAssert.Contains("DBApp", about.Text);
                    about.Close();
                }
            }
            finally
            {
                ZENTEFENApplicationBase.ResetInstanceBase();
                File.Delete(rtfFile);
            }
        }

        [Test]
        public void DlgQuestionReturnsTheIdOfTheClickedButton()
        {
            // The timer waits until the dialog is open, stops itself, and clicks "Nein".
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                DlgQuestion dlg = Application.OpenForms.OfType<DlgQuestion>().FirstOrDefault();
                if (dlg == null)
                    return;
                timer.Stop();
                AllControls(dlg).OfType<Button>().First(b => b.Text == "Nein").PerformClick();
            };
            timer.Start();

            object result = DlgQuestion.ShowWindow("Speichern?", "Frage",
                new ESelectChoice(1, "Ja"), new ESelectChoice(2, "Nein"), new ESelectChoice(3, "Abbrechen"));
            timer.Dispose();

            // ShowWindow returns the id of the clicked choice, boxed as an object; "Nein" carries
            // 2.
            Assert.AreEqual(2, result);
        }

        /// <summary>
        /// Yields lazily in pre-order: each control comes before its own descendants, and those
        /// descendants come before its next sibling.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control cc in AllControls(c))
                    yield return cc;
            }
        }

        [Test]
        public void DlgEnterNumberGivesTheEnteredValue()
        {
            using (DlgEnterNumber dlg = new DlgEnterNumber("Abstand"))
            {
                dlg.Show();
                Application.DoEvents();
                Assert.AreEqual("Abstand", dlg.Text);

                EDecimalBox box = Field<EDecimalBox>(dlg, "dbNewValue");
                box.SetDouble(12.5);
                // The dialog's AcceptButton is cast to Button, so the test clicks the same button
                // that Enter would trigger.
                Button accept = (Button)dlg.AcceptButton;
                accept.PerformClick();

                Assert.AreEqual(DialogResult.OK, dlg.DialogResult);
                Assert.AreEqual(12.5, dlg.Value, 1e-9);
                dlg.Close();
            }
        }

        [Test]
        public void DlgImportImageShrinksAndRotatesAndGivesJpegOrPng()
        {
            string file = Path.Combine(Path.GetTempPath(), "dlgimportimage_test.png");
            // The source image is 3000x1500, a 2:1 ratio, so the expected sizes below show both
            // the shrinking and the rotation.
            using (Bitmap bmp = new Bitmap(3000, 1500))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.SteelBlue);
                bmp.Save(file, ImageFormat.Png);
            }

            try
            {
                // shrink to 1000 pixels, rotate by 90°, JPEG
                using (DlgImportImage dlg = new DlgImportImage(file))
                {
                    dlg.Show();
                    Application.DoEvents();
                    Field<RadioButton>(dlg, "rbShrinkImage").Checked = true;
                    // With shrinking on and rbWidth1 checked, the width becomes 1000 and the
                    // height becomes 500. The rotation through button2 then swaps them to
                    // 500x1000.
                    Field<RadioButton>(dlg, "rbWidth1").Checked = true;
                    Field<Button>(dlg, "button2").PerformClick();
                    Field<RadioButton>(dlg, "rbJpeg").Checked = true;
                    Field<Button>(dlg, "btnOk").PerformClick();

                    // A JPEG stream starts with the bytes FF D8, and a PNG signature starts with
                    // 0x89 followed by "PNG".
                    Assert.AreEqual(new byte[] { 0xFF, 0xD8 }, dlg.imageBytes.Take(2).ToArray());
                    StringAssert.EndsWith(".jpg", dlg.proposedFileName);
                    using (Image img = Image.FromStream(new MemoryStream(dlg.imageBytes)))
                    {
                        Assert.AreEqual(500, img.Width);
                        Assert.AreEqual(1000, img.Height);
                    }
                    dlg.Close();
                }

                // shrink only, PNG
                using (DlgImportImage dlg = new DlgImportImage(file))
                {
                    dlg.Show();
                    Application.DoEvents();
                    Field<RadioButton>(dlg, "rbShrinkImage").Checked = true;
                    Field<RadioButton>(dlg, "rbWidth1").Checked = true;
                    Field<RadioButton>(dlg, "rbPng").Checked = true;
                    Field<Button>(dlg, "btnOk").PerformClick();

                    Assert.AreEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, dlg.imageBytes.Take(4).ToArray());
                    using (Image img = Image.FromStream(new MemoryStream(dlg.imageBytes)))
                        Assert.AreEqual(new Size(1000, 500), img.Size);
                    dlg.Close();
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Test]
        public void FormEmptyOpensWithItsMessage()
        {
            // The empty form's Panel is hosted in a plain Form. End is called before the form is
            // shown, and the panel is expected to hold exactly one label.
            FormEmpty eform = new FormEmpty();
            using (Form form = new Form())
            {
                eform.Panel.Dock = DockStyle.Fill;
                form.Controls.Add(eform.Panel);
                eform.End();
                form.Show();
                Application.DoEvents();

                Assert.IsTrue(eform.Panel.Visible);
                Assert.AreEqual(1, AllControls(eform.Panel).OfType<Label>().Count());
                form.Close();
            }
        }
    }
}
