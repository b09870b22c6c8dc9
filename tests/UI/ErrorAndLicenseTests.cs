/*
 * Checks that the error form shows its text and builds a mail link from the application name, the
 * user's comment and the error text. Also checks that ELicense2.CheckLicense refuses in two cases:
 * a plain-text licence file with virtual-machine checking and debug switched on, and no licence
 * file at all.
 */
using System;
using System.IO;
using System.Security;
using System.Windows.Forms;
using NUnit.Framework;

using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.Tests.UI
{
    [TestFixture]
    public class ErrorAndLicenseTests
    {
        [Test]
        public void ErrorFormShowsTheTextAndBuildsItsMailLink()
        {
            ZENTEFENApplicationBase.ApplicationDisplayName = "DBApp";
            using (ErrorForm form = new ErrorForm("NullReferenceException\nin Zeile 12"))
            {
                form.Show();
                Application.DoEvents();
                Assert.AreEqual("Laufzeitfehler", form.Text);
                Assert.AreEqual("NullReferenceException\nin Zeile 12", DialogTests.Field<TextBox>(form, "textBoxStacktrace").Text);
                DialogTests.Field<TextBox>(form, "textBoxComment").Text = "beim Speichern";

                string url = form.BuildMailLink();
                // The link puts the application name in the subject, then "Comments:", a newline,
                // the comment, a blank line and the error text.
                StringAssert.StartsWith("mailto:bugreports@support-desk.example?subject=Bug-Report DBApp", url);
                StringAssert.Contains("Comments:%0Abeim%20Speichern", url);
                StringAssert.EndsWith("NullReferenceException%0Ain%20Zeile%2012", url);
                DialogTests.Field<TextBox>(form, "textBoxComment").Text = "Wand & Dach #2";
                // Percent-encoding turns a newline into %0A, a space into %20, "&" into %26 and
                // "#" into %23, so characters a user types cannot break the query.
                StringAssert.Contains("Comments:%0AWand%20%26%20Dach%20%232%0A%0ANullReferenceException", form.BuildMailLink());
                form.Close();
            }

            // A 3000-character text with the third argument true gives a link of exactly 2047
            // characters. The form is titled "Protokoll" and the subject is "Logfile".
            using (ErrorForm form = new ErrorForm(new string('x', 3000), "Protokoll", true))
            {
                Assert.AreEqual("Protokoll", form.Text);
                string url = form.BuildMailLink();
                StringAssert.Contains("?subject=Logfile", url);
                Assert.AreEqual(2047, url.Length);
            }
        }

        [Test]
        public void CheckLicenseRefusesWithLicenceSettingsSwitchedOn()
        {
            string licFile = Path.GetTempFileName();
            File.WriteAllText(licFile, "[Licence]\nModule=DBAPP\nValid=yes\n");
            // The read key is built one character at a time into a SecureString.
            SecureString key = new SecureString();
            foreach (char c in "geheim")
                key.AppendChar(c);
            try
            {
                ELicense2 license = new ELicense2();
                license.licenseInfo.licenseFileName = licFile;
                license.licenseInfo.readKey = key;
                license.licenseInfo.moduleId = "DBAPP";
                license.licenseInfo.moduleIdForDemoVersion = "DBAPPDEMO";
                license.licenseInfo.checkVirtualMachines = true;
                license.licenseInfo.allowedVirtualMachines.Add(ELicenseInfo.VirtualMachines.zVMWARE);
                license.licenseInfo.releaseDate = DateTime.Today;
                license.licenseInfo.IsDebug = true;

                // A refused check leaves IsDemo false and DaysLeft at 0.
                Assert.IsFalse(license.CheckLicense());
                Assert.IsFalse(license.licenseInfo.IsDemo);
                Assert.AreEqual(0, license.licenseInfo.DaysLeft);

                // no licence file at all
                license.licenseInfo.licenseFileName = licFile + ".fehlt";
                Assert.IsFalse(license.CheckLicense());
            }
            finally
            {
                File.Delete(licFile);
            }
        }
    }
}
