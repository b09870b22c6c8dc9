namespace DBApp
{
    using System.IO;
    using System.Windows.Forms;

    using ZENTEFEN.UI.Frontend;

    /// <summary>
    /// The About box of the program, from the settings of DBApplication (aboutRTF, LogoAbout, homepageLink,
    /// licenseFile, textLicenseButton).
    /// </summary>
    public class FormAbout : ZENTEFENFormAbout
    {
        /// <summary>
        /// InitSettings runs as the base constructor's argument, so these static settings are
        /// assigned before the base constructor runs.
        /// </summary>
        public FormAbout()
            : base(InitSettings(), null)
        {
        }

        static string InitSettings()
        {
            // the framework's About box shows the program's name and version from the application object
            ZENTEFENApplicationBase.ApplicationDisplayName = DBApplication.applicationInfoLang.ApplicationName;
            ZENTEFENApplicationBase.InstanceBase.ApplicationVersionString = DBApplication.applicationInfoLang.Version;
            // A null aboutRTF falls back to about.rtf beside the executable.
            AboutRTFFile = Path.Combine(Application.StartupPath, DBApplication.aboutRTF ?? "about.rtf");
            HomepageLink = DBApplication.homepageLink;
            LicenseFile = DBApplication.licenseFile;
            TextLicenseButton = DBApplication.textLicenseButton;
            if (DBApplication.LogoAbout != null)
            {
                // The logo goes to a fixed temp file name, so each run overwrites the previous
                // copy.
                LogoAboutFileMiddle = Path.Combine(Path.GetTempPath(), "DBApp_LogoAbout.png");
                DBApplication.LogoAbout.Save(LogoAboutFileMiddle, System.Drawing.Imaging.ImageFormat.Png);
            }
            return ZENTEFEN.Database.DBSettings.strDatabaseMain;
        }
    }
}
