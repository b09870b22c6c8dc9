namespace DBApp
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// The product that starts DBApp: it gives DBApplication its settings and starts it. Licence settings stay
    /// at the defaults of DBApplication.
    /// </summary>
    public class DBAppProduct : DBApplication
    {
        [STAThread]
        public static new void Main(string[] args)
        {
            string langConfig = Path.Combine(Application.StartupPath, "lang_config.txt");
            // Trimmed so that a trailing line break in lang_config.txt does not become part of the
            // locale id. Without the file the program starts in de_DE.
            LocaleId = File.Exists(langConfig) ? File.ReadAllText(langConfig).Trim() : "de_DE";
            multiLanguage = true;
            applicationInfo = new ApplicationInfo("DBApp", applicationVersion);
            ProjectPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            DocXTemplate = "DocXTemplate.docx";
            aboutRTF = "about.rtf";
            extendedFeuchteschutz = true;   // WTA 6-4 page of the Feuchteschutz tab
            WithGlaserChecks = true;        // tab "Voraussetzungen Feuchteschutz" (DIN 4108-3:2018-10)
            // The instance is created only after the static settings above are set, and just
            // before Start.
            dbApplication = new DBAppProduct();
            Start(args);
        }

        public override void SetProgramNameAfterLangInit()
        {
            // The localized program name can only be looked up once the language is loaded.
            applicationInfoLang = new ApplicationInfo(ZENTEFEN.ELoc.Get("DBApp.ProgramName", "ZENTEFEN DBApp"), applicationVersion);
            printProgramName = applicationInfoLang.ApplicationName;     // "Hinweis" of the project's report
        }
    }
}
