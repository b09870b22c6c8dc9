/*
 * Hosts a Windows Forms front end built around a construction-database module, configured almost
 * entirely through static fields that must be filled before Start runs. Main hands control to
 * Start, which applies locale and framework settings, optionally loads extra construction data
 * from an XML file, and requires launch through a start process. Start then builds the window
 * through InitApplication and InitializedDBModule, checks a license if configured, and enters the
 * message loop. A toolbar switches one shared panel area between three views: constructions,
 * materials and energy-saving projects; the latter two are created lazily on first use. Project
 * files go through lazily built dialogs whose FileOk handlers do the I/O, while projectModified
 * and fileName drive the save button and the prompts on close, new, open and language change.
 * Output goes through a Reporting object into a preview, a printer or a Word document rendered on
 * a background worker.
 */
namespace DBApp
{
    using System;
    using System.Threading;
    using System.Windows.Forms;

    using ZENTEFEN.Database;

    public class DBApplication
    {
        /// <summary>
        /// Backing field of ApplicationPathName; when null, the getter falls back to the
        /// _ApplicationName field rather than to the ApplicationName property.
        /// </summary>
        private static string _ApplicationPathName;
        private static string _ApplicationName;

        /// <summary>
        /// Cache filled by the first GetTempDir call and returned unchanged afterwards.
        /// </summary>
        private static string tempDir = null;
        /// <summary>
        /// Cache filled by the first GetDocumentDir call, so later changes to DistributorPrefix or
        /// the two prefix flags no longer affect the returned path.
        /// </summary>
        private static string documentDir;

        private static string _ApplicationVersion;

        /// <summary>
        /// Created in Start; its FaD.TempDir is created on demand before a Word export runs.
        /// </summary>
        private static ZENTEFEN.UI.Frontend.ZENTEFENApplication zentefenApplicationForDb;

        /// <summary>
        /// Gets a value indicating whether the project was modified since last save
        /// </summary>
        internal static bool projectModified = false;

        /// <summary>
        /// The main form passed to Application.Run; it is assigned in InitializedDBModule, and the
        /// lazily created views add their panels next to its mainPanel.
        /// </summary>
        public static DBModule dbModule;

        /// <summary>
        /// Second switch for the distributor prefix: the prefix enters the document directory only
        /// when this flag and useDistributorPrefixInDocumentDir are both true and DistributorPrefix
        /// is not empty.
        /// </summary>
        public static bool useDistribName = true;
        /// <summary>
        /// Used as a folder name below the common application data folder, both by GetDocumentDir
        /// and by InitLicense for the license file path.
        /// </summary>
        public static string DistributorPrefix = "WELSALIN-Software";
        public static bool useDistributorPrefixInDocumentDir = true;

        /// <summary>
        /// Filled by KillStartProcess.GetDelay in Start and added to the start time to give the
        /// module's dontOpenBefore.
        /// </summary>
        private static TimeSpan startDelay = new TimeSpan(0);

        /// <summary>
        /// Set only after GetDelay succeeds; when true, InitializedDBModule hooks Application_Idle
        /// so the start process is ended once the window is idle.
        /// </summary>
        private static bool startedFromWin32Starter = false;

        /// <summary>
        /// Stays null if the KillStartProcess constructor throws, which is why CloseSplashScreen
        /// and Application_Idle test it before use.
        /// </summary>
        private static ZENTEFEN.UI.Tools.KillStartProcess killStartProcess = null;

        public static ToolStrip toolStrip;
        public static TableLayoutPanel tlp;
        /// <summary>
        /// Replaced with a fresh instance stamped with the current time whenever a new project is
        /// started.
        /// </summary>
        public static ProjectInfo projectInfo = new ProjectInfo(DateTime.Now);

        /// <summary>
        /// Start folder for the open, save and export dialogs; set in InitLanguageSettings and
        /// moved to the folder of each file that is opened or saved.
        /// </summary>
        private static string path;

        /// <summary>
        /// Set when the first command-line argument ends in .eedb; it makes startup open the
        /// energy-saving view, is loaded there, and is cleared by the first constructions click.
        /// </summary>
        private static string initialFile = null;

        /// <summary>
        /// The three dialogs are built on first access through the sfd, ofd and sfdExport
        /// properties and reused afterwards.
        /// </summary>
        private static System.Windows.Forms.SaveFileDialog _sfd = null;
        private static System.Windows.Forms.OpenFileDialog _ofd = null;
        private static System.Windows.Forms.SaveFileDialog _sfdExport = null;

        /// <summary>
        /// The toolbar item fields are assigned in InitializeToolStrip; buttons added with
        /// Items.Add(text, image, handler) are ToolStripButton instances, which the click handlers
        /// rely on when they cast them.
        /// </summary>
        private static ToolStripItem tsiConstructions;
        private static ToolStripItem tsiMaterials;
        private static ToolStripItem tsiEEM;
        /// <summary>
        /// Assigned only when CanEEM is true; otherwise it stays null.
        /// </summary>
        private static ToolStripItem tsiSeparator1;

        private static ToolStripItem tsiNew;
        private static ToolStripItem tsiOpen;
        private static ToolStripItem tsiSaveAs;

        /// <summary>
        /// Shown instead of tsiSaveAs once fileName names an existing file, offering Save as the
        /// default and Save As in its drop-down.
        /// </summary>
        private static ToolStripSplitButton tssbSave;
        private static ToolStripItem tsiSave;
        private static ToolStripItem tsiSaveAs2;

        /// <summary>
        /// Construction output split button; its DefaultItem is the last output item used, set
        /// through SetOutputMode.
        /// </summary>
        private static ToolStripSplitButton tsiPrintConstruction;
        private static ToolStripButton tsiPrintProject;
        private static ToolStripItem tsiPrintConstr;
        /// <summary>
        /// Stays null when EnableWordExport is false, since the Word item is then never added.
        /// </summary>
        private static ToolStripItem tsiWordOutputConstr;

        private static ToolStripItem tsiExport;

        private static ToolStripItem tsiSeparator2;

        /// <summary>
        /// Either a split button with help and about entries or a plain about button, depending on
        /// whether the help file exists when the toolbar is built.
        /// </summary>
        private static ToolStripItem tsiHelp;
        private static ToolStripItem tsiProgramHelp;
        private static ToolStripItem tsiAbout;

        private static ToolStripItem tsiPicture;
        private static ToolStripItem tsiPicture2;

        /// <summary>
        /// Backing field of the fileName property; write through the property so the save button
        /// follows the change.
        /// </summary>
        private static string _fileName = null;

        /// <summary>
        /// Energy-saving view; created by the eem property on first access, so code that must not
        /// create it checks this field instead.
        /// </summary>
        private static EEM _eem = null;
        /// <summary>
        /// Materials module; created by the dbm2 property on first access.
        /// </summary>
        private static DBModule _dbm2 = null;

        /// <summary>
        /// Created on first use in ShowPrintDialog and then reused, so the same dialog instance is
        /// shown each time.
        /// </summary>
        private static DlgPrint dlgPrint = null;

        /// <summary>
        /// Decides programRelease: 2000120 gives PRO, any other value of zero or more gives
        /// STANDARD, a negative value gives LIGHT; the default 0 therefore means STANDARD.
        /// </summary>
        public static int applicationId = 0;
        public static string applicationVersion = "1.5.99.16";
        /// <summary>
        /// Controls both whether the language button is visible and whether choosing a language in
        /// it does anything.
        /// </summary>
        public static bool multiLanguage = false;
        public static string statusBarText = null;
        public static bool showVersionInTitle = false;
        public static bool ShowAppNameInTitle = true;
        public static bool OmitVersionCheck = true;
        public static string licenseFile = null;
        public static string textLicenseButton = null;
        /// <summary>
        /// Read with StartsWith while the toolbar is built and in the language handler, so it has
        /// to be non-null by the time InitializeToolStrip runs.
        /// </summary>
        public static string LocaleId = null;
        /// <summary>
        /// When true, Start clears DBSettings.localeId and passes LocaleId as
        /// DBSettings.defaultLocaleId; when false, LocaleId is set as localeId directly.
        /// </summary>
        public static bool LocaleIdMayBeOveridden = false;
        public static string LogoRightLink = null;
        public static bool ShowProductInfo = false;

        /// <summary>
        /// Used as the dialog start folder when it names an existing directory, and as the folder
        /// of the persistency configuration file.
        /// </summary>
        public static string ProjectPath = null;

        public static bool AllowPartialConstructions = false;

        public static bool ExtendedEconomy = false;
        public static bool EnableWordExport = true;

        /// <summary>
        /// Gets or sets a value indicating whether the temperature curve
        /// is to be displayed on the Feuchteschutz page.
        /// </summary>
        public static bool ShowTemperatureInFeuchteschutz = false;

        public static double printLogoHeight = 20.0;
        public static double printHeaderHeight = 25.0;

        public static bool Unternehmererklaerung = false;

        /// <summary>
        /// When true, startup opens the energy-saving view instead of the constructions view even
        /// without a file argument.
        /// </summary>
        public static bool startWithEEM = false;

        /// <summary>
        /// Sets the visibility of the 50 pixel banner panel placed in the second row of the layout
        /// table.
        /// </summary>
        public static bool withBannerStrip = false;

        /// <summary>
        /// withPersistency makes InitializedDBModule read persisted settings;
        /// withDBModulePersistency additionally turns on DBModule.UsePersistency, but only inside
        /// that branch.
        /// </summary>
        public static bool withPersistency = false;
        public static bool withDBModulePersistency = false;
        /// <summary>
        /// Name of the persistency configuration file below ProjectPath; when null, the
        /// language-specific application name plus ".config" is used.
        /// </summary>
        public static string persistencyConfigFile = null;

        /// <summary>
        /// When false, backColor is applied to tab pages, the main module and the materials module.
        /// </summary>
        public static bool useDefaultColorScheme = true;
        public static System.Drawing.Color backColor = System.Drawing.SystemColors.Control;

        public static bool showDateOnOutput = false;
        public static bool showContactData = false;
        public static bool showDisclaimer = false;

        /// <summary>
        /// Gates InitLicense, the four-second splash timer and the license check in Start.
        /// </summary>
        public static bool checkLicense = false;

        /// <summary>
        /// File name resolved against the startup folder during Word export; it is used as template
        /// only if that file exists.
        /// </summary>
        public static string DocXTemplate;
        /// <summary>
        /// True while InitializedDBModule performs the first view click, which lets the view
        /// handlers run even when their button is already checked and keeps
        /// ConstructionsButtonClicked from being raised.
        /// </summary>
        private static bool isInitializing;

        /// <summary>
        /// Must be set before Start, which reads its ApplicationName and Version without a null
        /// check; applicationInfoLang supplies the names used in titles, the about text, the
        /// license and the persistency file.
        /// </summary>
        public static ApplicationInfo applicationInfo;
        public static ApplicationInfo applicationInfoLang;
        /// <summary>
        /// Passed to DBSettings.ApplicationsName unless a DB_Filter_off.conf file exists in the
        /// startup folder.
        /// </summary>
        public static string applicationNameDB;
        /// <summary>
        /// Must be set before Start; InitLanguageSettings calls its virtual
        /// SetProgramNameAfterLangInit.
        /// </summary>
        public static DBApplication dbApplication;
        /// <summary>
        /// Set through HelpFile, which turns a bare file name into a path in the startup folder.
        /// </summary>
        private static string helpFile;
        public static string additionalHelpUrl;
        public static string additionalPdfFile;
        public static System.Drawing.Icon Icon;
        public static System.Drawing.Image LogoRight;
        public static System.Drawing.Image LogoLeft;
        public static System.Drawing.Image LogoAbout;
        public static string homepageLink;
        public static string aboutRTF;
        public static string ProductInfoPath;
        public const bool UseNewPrintDialog = true;
        public static string printProgramName;
        public static string printTitle;
        public static string printSubTitle;
        /// <summary>
        /// Also the fallback of PrintLogoConstruction and the logo handed to
        /// DBModule.LogoFeuchteschutz.
        /// </summary>
        public static System.Drawing.Image printLogo;
        public static string printLogoFilename;
        public static string disclaimerText;
        public static string licFileForLicenceProtector;
        public static string moduleId;
        public static string moduleIdForDemoVersion;
        /// <summary>
        /// Handed unchanged to the license info in InitLicense.
        /// </summary>
        public static System.Security.SecureString readKey;
        public static string productURL;
        public static string licenseImagePath;
        public static bool useCraftSelectorInFormConstr;
        public static bool extendedFeuchteschutz;
        /// <summary>
        /// Backing field of WithGlaserChecks, whose setter also pushes the value into
        /// DBModuleSettings.
        /// </summary>
        private static bool withGlaserChecks;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread, for example for the
        /// common file dialogs.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Start(args);
        }
        /// <summary>
        /// Names the subfolders below the common data and temp folders; after Start it equals
        /// applicationInfo.ApplicationName unless set explicitly.
        /// </summary>
        public static string ApplicationPathName
        {
            get
            {
                return _ApplicationPathName ?? _ApplicationName;
            }
            set
            {
                _ApplicationPathName = value;
            }
        }
        public static string ApplicationName
        {
            get
            {
                // Falls back to Application.ProductName, which comes from the assembly's product
                // attribute.
                return _ApplicationName ?? Application.ProductName;
            }
            set
            {
                _ApplicationName = value;
            }
        }

        /// <summary>
        /// Gets the path to the application's document directory below the common application data directory.
        /// The directory is created if it does not exist.
        /// </summary>
        public static string GetDocumentDir()
        {
            if (documentDir == null)
            {
                // The separator is appended so the prefix becomes a parent folder: with prefix "P"
                // the result is "<common data>\P\<ApplicationPathName>", otherwise "<common
                // data>\<ApplicationPathName>".
                string actDistribPrefix = DistributorPrefix.Length > 0 && useDistributorPrefixInDocumentDir ? DistributorPrefix + System.IO.Path.DirectorySeparatorChar : "";
                documentDir = System.IO.Path.Combine(GetCommonAppDataDir(), (useDistribName ? actDistribPrefix : string.Empty) + ApplicationPathName);
                // CreateDirectory also creates missing parent folders, such as the prefix folder.
                if (!System.IO.Directory.Exists(documentDir))
                    System.IO.Directory.CreateDirectory(documentDir);
            }
            return documentDir;
        }

        
        /// <summary>
        /// Gets the path to the startup directory.
        /// </summary>
        public static string GetStartupDir()
        {
            return Application.StartupPath;
        }
        /// <summary>
        /// Gets the path to the common application data directory.
        /// </summary>
        static string GetCommonAppDataDir()
        {
            // CommonApplicationData is a machine-wide folder shared by all users, unlike the
            // per-user application data folder.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Gets the path to the system temp directory, used by the application.
        /// It is a sub processpath of system temp to prevent mixing own files with others                
        /// </summary>
        public static string GetTempDir()
        {
            if (tempDir == null)
            {
                // An optional tempdir.txt in the startup folder can name the temp folder; the
                // first line that does not start with '#' and names an existing directory is used
                // as is, with no application subfolder and nothing created.
                if (System.IO.File.Exists(System.IO.Path.Combine(Application.StartupPath, "tempdir.txt")))
                    foreach (string str in System.IO.File.ReadAllLines(System.IO.Path.Combine(Application.StartupPath, "tempdir.txt")))
                        if (!str.StartsWith("#") && System.IO.Directory.Exists(str))
                        {
                            tempDir = str;
                            break;
                        }

                // Fallback order is TMP, then TEMP; with neither defined an exception is thrown
                // and nothing is cached, so the next call tries again.
                if (tempDir == null)
                {
                    string tmpDir = System.Environment.GetEnvironmentVariable("TMP");
                    if (tmpDir == null)
                        tmpDir = System.Environment.GetEnvironmentVariable("TEMP");
                    if (tmpDir == null)
                        throw new ZENTEFEN.EBaseException("environment setting TEMP is not defined");
                    //tempdir \\AppName
                    tempDir = System.IO.Path.Combine(tmpDir, ApplicationPathName);

                    // Example: TMP "C:\Temp" and ApplicationPathName "App" give "C:\Temp\App",
                    // created here if missing.
                    if (!System.IO.Directory.Exists(tempDir))
                        System.IO.Directory.CreateDirectory(tempDir);
                }
            }
            return tempDir;
        }

        /// <summary>
        /// Gets the application's version (a <see cref="System.String"/>).
        /// </summary>
        public static string ApplicationVersion
        {
            get
            {
                // Falls back to Application.ProductVersion from the assembly attributes until
                // Start copies applicationInfo.Version in.
                return _ApplicationVersion ?? Application.ProductVersion;
            }
            set
            {
                _ApplicationVersion = value;
            }
        }

        /// <summary>
        /// Runs the whole startup: settings first, then the start-process handshake and window
        /// construction, then the license check, and only then the message loop; any early return
        /// ends the program without showing the main window.
        /// </summary>
        public static void Start(string[] args)
        {
            if (LocaleIdMayBeOveridden)
            {
                ZENTEFEN.Database.DBSettings.localeId = null;
                ZENTEFEN.Database.DBSettings.defaultLocaleId = LocaleId;
            }
            else
                ZENTEFEN.Database.DBSettings.localeId = LocaleId;

            // CreateDirs is false, so this configuration creates no folders itself; the Word
            // export creates FaD.TempDir on its own.
            zentefenApplicationForDb = new ZENTEFENApplicationForDB();
            zentefenApplicationForDb.FaD = new ZENTEFEN.FilesAndDirectories(
                    new ZENTEFEN.FilesAndDirectories.Config
                    {
                        ApplicationName = applicationInfo.ApplicationName,
                        ApplicationNameSuffix = "",
                        CreateDirs = false,
                        DistributorPrefix = "WELSALIN-Software",
                        NewSchemaPrefix = "",
                        SchemaPrefix = "",
                        Persistency = ZENTEFEN.Persistency.Persistency.Master
                    });
            // Attached before Application.Run so unhandled exceptions on the UI thread reach
            // OnThreadException and the application keeps running.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnThreadException);
            // The message filter sees F1 key messages for every window of the application.
            Application.AddMessageFilter(new ZENTEFEN.EHelp.F1MessageFilter());

            // Errors reported through EError are collected; ShowSavedErrors below shows them and
            // can stop startup before the main window runs.
            ZENTEFEN.EError.SetOutputType(ZENTEFEN.EError.ErrorOutputType.ShowAfterProgramEnd);

            // Copied into the properties so their assembly-attribute fallbacks are no longer used.
            ApplicationName = applicationInfo.ApplicationName;
            ApplicationVersion = applicationInfo.Version;
            ZENTEFEN.Database.DBSettings.helpFile = helpFile;
            DBModule.MaximizePrintPreview = true;

            // Both calls have to happen before the first window is created;
            // SetCompatibleTextRenderingDefault throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ZENTEFEN.UI.UIHelpers.SetDefaultColors();

            DBModule newDBModule = null;
            ZENTEFEN.Database.DBModule.restoreSplitter = false;
            ZENTEFEN.Database.DBModule.UseCraftSelectorInFormConstr = useCraftSelectorInFormConstr;

            // The side data table is loaded before any construction is read, and the two callbacks
            // make each construction read its extra fields from, and write them to, that in-memory
            // table keyed by dbId.
            if (UseExternalStorageForAdditionalData)
            {
                ReadAdditionalDataFromFile();
                ZENTEFEN.Database.DBTools.ReadAdditionalInformationFromExternalSources = new Action<ZENTEFEN.Database.EDBObject>(ReadAdditionalInformationFromExternalSources);
                ZENTEFEN.Database.DBTools.WriteAdditionalInformationToExternalSources = new Action<ZENTEFEN.Database.EDBObject>(WriteAdditionalInformationToExternalSources);
            }

            try
            {
                killStartProcess = new ZENTEFEN.UI.Tools.KillStartProcess();
                // A false result means the program was not launched through the start process; the
                // user is told and Start returns. args is passed by reference, so GetDelay may
                // change it before the .eedb check below.
                if (!killStartProcess.GetDelay(ref args, out startDelay))
                {
                    MessageBox.Show(ZENTEFEN.ELoc.Get("EEM.Program.NoDirectStart", "Dieses Programm kann nicht direkt gestartet werden!"));

                    return;
                }
                startedFromWin32Starter = true;

                DateTime startTime = DateTime.Now;

                // Only the first argument is considered, and the extension test ignores case, so
                // "Project.EEDB" also counts.
                if (args.Length >= 1 && args[0].ToLower().EndsWith(".eedb"))
                {
                    initialFile = args[0];
                }

                newDBModule = InitApplication();
                // Example: started at 10:00:00 with a two-second delay gives a dontOpenBefore of
                // 10:00:02.
                newDBModule.dontOpenBefore = startTime + startDelay;
            }
            catch (Exception e)
            {
                // An exception here is reported through EError and startup goes on to the license
                // check with whatever module was built.
                ZENTEFEN.EError.Exception(ZENTEFEN.Err.Exception, e, "caught by EPass.RunWin32Starter ExceptionHandler");
            }

            // The license object is prepared only when checkLicense is set; a one-shot timer then
            // ends the start process after 4000 ms, since Timeout.Infinite disables repeating.
            InitLicense();
            if (checkLicense) 
                new System.Threading.Timer(new System.Threading.TimerCallback(CloseSplashScreen), null, 4000, System.Threading.Timeout.Infinite);

            // The license is checked only when the release is PRO, applicationId is positive and
            // checkLicense is set; any other case skips the check, and a failed check ends Start
            // without running the window.
            if (programRelease != ProgramReleases.PRO || applicationId <= 0 || !checkLicense || ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.ELicense.CheckLicense())
            {
                if (ZENTEFEN.EError.ShowSavedErrors())
                    return;

                // Waits four seconds and ends the start process before asking the startup
                // question.
                if (ShowMessageBoxOnStartUp)
                {
                    Thread.Sleep(4000);
                    CloseSplashScreen(null);
                }

                // Without a startup question the window runs directly; answering No only ends the
                // start process and the program then exits.
                if (!ShowMessageBoxOnStartUp || MessageBox.Show(MessageBoxOnStartUpText, MessageBoxOnStartUpTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    RunApplication(newDBModule);
                else
                {
                    CloseSplashScreen(null);
                }
            }
        }

        /// <summary>
        /// Matches TimerCallback, so the timer in Start calls it on a thread-pool thread; the state
        /// argument is ignored.
        /// </summary>
        static void CloseSplashScreen(object state)
        {
            if (killStartProcess != null)
                killStartProcess.KillProcess();
        }

        /// <summary>
        /// Installs a new ELicense2 as the shared license object and fills its licenseInfo;
        /// example: DistributorPrefix "P" and licFileForLicenceProtector "app.lic" give "&lt;common
        /// data&gt;\P\app.lic".
        /// </summary>
        private static void InitLicense()
        {
            if (checkLicense)
            {
                var licenseFile = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), DistributorPrefix), licFileForLicenceProtector);
                ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.ELicense = new ZENTEFEN.UI.Frontend.ELicense2();
                var _licenseInfo = ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.ELicense.licenseInfo;
                {
                    _licenseInfo.licenseFileName = licenseFile;
                    // The display name combines the language-specific name and version, e.g. "App"
                    // and "2.0" give "App 2.0".
                    _licenseInfo.applicationName = applicationInfoLang.ApplicationName + " " + applicationInfoLang.Version;
                    _licenseInfo.moduleId = moduleId;
                    _licenseInfo.checkVirtualMachines = false;
                    // Virtual-machine checking is switched off, yet VMware is still added to the
                    // list of allowed machines.
                    _licenseInfo.allowedVirtualMachines.Add(ZENTEFEN.UI.Frontend.ELicenseInfo.VirtualMachines.zVMWARE);
                    _licenseInfo.moduleIdForDemoVersion = moduleIdForDemoVersion;
                    _licenseInfo.readKey = readKey;
                    _licenseInfo.productURL = productURL;
                    _licenseInfo.imagePath = licenseImagePath;
                }
            }
        }

        /// <summary>
        /// Sets module-wide print and Glaser settings, then language settings, and only then builds
        /// the main module, which reads these settings.
        /// </summary>
        private static DBModule InitApplication()
        {
            ZENTEFEN.EHelp.EHelp.showHelpFileNotFoundError = false;
            DBModule.EnablePrintFeuchteschutz = true;
            // This norm holds only until the first constructions click, which sets a different
            // GlaserNorm value each time it activates the view.
            ZENTEFEN.Database.DBModuleSettings.GlaserNorm = ZENTEFEN.Database.GlaserNorm.DIN_4108_3_2001_08_with_ISO13788_2001_07_A1;
            ZENTEFEN.Database.DBModuleSettings.ExtendedFeuchteschutz = extendedFeuchteschutz;
            // DontShowGlaser is read once here, so changing it after startup no longer affects
            // ShowGlaser.
            ZENTEFEN.Database.DBModuleSettings.ShowGlaser = !DontShowGlaser;

            InitLanguageSettings();
            return InitializedDBModule();
        }

        /// <summary>
        /// Initializes localized text lookups first, so the program name hook and every ELoc.Get
        /// call that follows, including the toolbar captions, come after it.
        /// </summary>
        private static void InitLanguageSettings()
        {
            // Initialize language settings
            ZENTEFEN.Database.LanguageHelper.InitELocGet();
            // Lets a subclass instance stored in dbApplication adjust names once localization is
            // ready.
            dbApplication.SetProgramNameAfterLangInit();

            ZENTEFEN.EHelp.EHelp.SetSingleHelpfile(helpFile);
            {
                // ProjectPath wins only if it names an existing folder; otherwise the user's
                // documents folder becomes the dialog start folder.
                path = !string.IsNullOrEmpty(ProjectPath) && System.IO.Directory.Exists(ProjectPath) ? ProjectPath : System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            DBModule.LogoFeuchteschutz = printLogo;
            DBModule.ShowProductInfo = ShowProductInfo;
            DBModule.ProductInfoPath = ProductInfoPath;
            DBModule.AllowPartialConstructions = AllowPartialConstructions;
            // Copies the static configuration into the module settings before the module is
            // constructed.
            ZENTEFEN.Database.GlaserSettings.drawTemperatureCurve = ShowTemperatureInFeuchteschutz;
        }
        /// <summary>
        /// Empty here; a derived class assigned to dbApplication can override it.
        /// </summary>
        public virtual void SetProgramNameAfterLangInit()
        {

        }

        /// <summary>
        /// Application.Run throws ObjectDisposedException when the form was already disposed; that
        /// case ends the program quietly instead of reaching the error reporting.
        /// </summary>
        private static void RunApplication(DBModule dbModule)
        {
            try
            {
                Application.Run(dbModule);
            }
            catch (System.ObjectDisposedException)
            {
            }
        }


        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The report text is the localized prefix plus the exception's Source, e.g. "Fehler in
            // DBApp".
            ZENTEFEN.EError.Exception(ZENTEFEN.Err.Exception, e.Exception, ZENTEFEN.ELoc.Get("EEM.Program.ExceptionMessage", "Fehler in ") + e.Exception.Source);
        }
        /// <summary>
        /// Every assignment refreshes the save buttons, so the toolbar must exist before the
        /// property is set.
        /// </summary>
        internal static string fileName
        {
            get { return _fileName; }
            set { _fileName = value; AdjustSaveButton(); }
        }
        /// <summary>
        /// An unset or missing file shows the single Save button that opens the Save As dialog; an
        /// existing file shows the split button whose default item saves directly.
        /// </summary>
        private static void AdjustSaveButton()
        {
            if (_fileName == null || !System.IO.File.Exists(_fileName))
            {
                tsiSaveAs.Visible = true;
                tssbSave.Visible = false;
                return;
            }
            tssbSave.Visible = true;
            tsiSaveAs.Visible = false;
            return;
        }
        /// <summary>
        /// On first access the view is created, its ButtonsNeedRefresh event is wired to
        /// RefreshOutputButtonState, and its panel is added to the same parent as
        /// dbModule.mainPanel, the shared module panel of the layout table.
        /// </summary>
        private static EEM eem
        {
            get
            {
                if (_eem == null)
                {
                    _eem = new EEM();
                    _eem.ButtonsNeedRefresh += eem_ButtonsNeedRefresh;
                    dbModule.mainPanel.Parent.Controls.Add(_eem.mainPanel);
                }
                return _eem;
            }
        }

        private static void eem_ButtonsNeedRefresh(object sender, EventArgs e)
        {
            RefreshOutputButtonState();
        }
        private static DBModule dbm2
        {
            get
            {
                if (_dbm2 == null)
                {
                    // Shows a wait cursor on the main form while the materials module is built and
                    // initialized.
                    dbModule.Cursor = Cursors.WaitCursor;
                    _dbm2 = new DBModule(ZENTEFEN.Database.Entities.Materials);
                    if (!useDefaultColorScheme)
                        _dbm2.BackColor = backColor;

                    // The panel is added to the shared module panel before Initialize runs, and
                    // docked afterwards so it fills the cell like the other views.
                    dbModule.mainPanel.Parent.Controls.Add(_dbm2.mainPanel);
                    _dbm2.Initialize();
                    _dbm2.mainPanel.Dock = DockStyle.Fill;
                    _dbm2.mainPanel.Margin = new Padding(0);
                    dbModule.Cursor = Cursors.Default;
                }
                return _dbm2;
            }
        }

        /// <summary>
        /// Builds the main window: framework settings, persistency, the module form, a three-row
        /// layout table with toolbar, banner and module area, and finally the first view click
        /// while isInitializing is true.
        /// </summary>
        private static DBModule InitializedDBModule()
        {
            if (!useDefaultColorScheme)
                ZENTEFEN.ESettings.defBackColorTabPages = backColor;

            // A file named DB_Filter_off.conf in the startup folder stops applicationNameDB from
            // being passed on.
            if (!System.IO.File.Exists(
            System.IO.Path.Combine(Application.StartupPath, "DB_Filter_off.conf")))
            {
                ZENTEFEN.Database.DBSettings.ApplicationsName = applicationNameDB;
            }

            ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.AppIcon = Icon;
            // The path is set even when withPersistency is false; example: ProjectPath "C:\P", no
            // persistencyConfigFile and name "App" give "C:\P\App.config".
            ZENTEFEN.Persistency.Persistency.configFile = System.IO.Path.Combine(ProjectPath, persistencyConfigFile != null ? persistencyConfigFile : applicationInfoLang.ApplicationName + ".config");
            if (withPersistency)
            {
                ZENTEFEN.Persistency.Persistency.ReadSettings();
                if (withDBModulePersistency)
                    DBModule.UsePersistency = true;
            }
            // The constructions module; it is the form that Application.Run shows.
            dbModule = new DBModule(ZENTEFEN.Database.Entities.FeuchteschutzTwo);
            if (!useDefaultColorScheme)
                dbModule.BackColor = backColor;

            // Ends the start process when the message loop first goes idle; the handler stays
            // attached and runs on every idle.
            if (startedFromWin32Starter)
                Application.Idle += new EventHandler(Application_Idle);

            // The module's own panel is taken out of the form and hosted in the layout table so
            // the toolbar and banner rows sit above it.
            dbModule.Controls.Remove(dbModule.mainPanel);
            dbModule.mainPanel.Dock = DockStyle.Fill;
            dbModule.mainPanel.Margin = new Padding(0);

            dbModule.EDBObjectChanged += new EventHandler(dbModule_EDBObjectChanged);
            dbModule.FormClosing += dbModule_FormClosing;

            // Row 0 holds the toolbar and row 1 the banner, both sized to content; row 2 takes all
            // remaining height for the module panels.
            tlp = new TableLayoutPanel();
            tlp.RowCount = 3;
            tlp.ColumnCount = 1;

            tlp.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.AutoSize));
            tlp.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlp.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            // the module panels (constructions, materials, energy saving) share one panel in the cell: Mono's
            // TableLayoutPanel gives each further control of a cell a row of its own, hidden or not
            Panel modulePanels = new Panel() { Dock = DockStyle.Fill, Margin = new Padding(0) };
            modulePanels.Controls.Add(dbModule.mainPanel);
            tlp.Controls.Add(modulePanels, 0, 2);
            tlp.Dock = DockStyle.Fill;
            dbModule.Controls.Add(tlp);

            Panel panelBanner = new Panel();
            panelBanner.Dock = DockStyle.Top;
            panelBanner.Height = 50;
            panelBanner.Visible = withBannerStrip;
            tlp.Controls.Add(panelBanner, 0, 1);
            // The status strip is docked to the form's bottom outside the layout table and exists
            // only when statusBarText is not empty; right-to-left puts the text on the right.
            if (!string.IsNullOrEmpty(statusBarText))
            {
                StatusStrip ss = new StatusStrip();
                ss.Items.Add(statusBarText);
                ss.Dock = DockStyle.Bottom;
                ss.SizingGrip = false;
                ss.RightToLeft = RightToLeft.Yes;
                dbModule.Controls.Add(ss);
            }
            isInitializing = true;

            InitializeToolStrip();
            // A file argument or startWithEEM opens the energy-saving view with the module's
            // database file names cleared and loads the file if one was given; otherwise the
            // constructions view opens.
            if (initialFile != null || startWithEEM)
            {
                dbModule.DBFilename = null;
                dbModule.DBFilenameEPass = null;
                tsiEEM.PerformClick();
                if (initialFile != null)
                    eem.LoadFromFile(initialFile);
            }
            else
                tsiConstructions.PerformClick();

            // The WTA start page is used only when extendedFeuchteschutz is also enabled.
            if (StartWithWTA && extendedFeuchteschutz)
                ZENTEFEN.Database.DBModule.initialDetailsPageSubFormId = "subform_WTA";

            isInitializing = false;
            return dbModule;
        }

        /// <summary>
        /// Cancels closing when the user cancels the prompt or the save leaves the project
        /// modified; the side data file is written only when the window really closes.
        /// </summary>
        private static void dbModule_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = !CheckForModifiedProjectAndSaveOk();
            if(!e.Cancel && UseExternalStorageForAdditionalData)
                WriteAdditionalDataToFile();
        }

        /// <summary>
        /// Skipped when the earlier read failed, so a file that could not be read is not replaced
        /// with the partial in-memory table.
        /// </summary>
        private static void WriteAdditionalDataToFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(filenameForAdditionalData) && !additionalDataReadFailed)
                {
                    // A relative name is resolved against FaD.DatabaseDir and the full path is
                    // stored back into filenameForAdditionalData.
                    if (!System.IO.Path.IsPathRooted(filenameForAdditionalData))
                        filenameForAdditionalData = System.IO.Path.Combine(ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, filenameForAdditionalData);
                    ZENTEFEN.XMLSerializer.SerializeFile(filenameForAdditionalData, additionalConstructionData);
                }
            }
            catch(Exception e)
            {
                MessageBox.Show("Beim Schreiben der zusätzlichen Konstruktionsdaten ist ein Fehler aufgetreten:\n\n" + e.Message);
            }
        }

        /// <summary>
        /// Loads the side data table when the file exists; a missing, unreadable or wrongly typed
        /// file leaves a new empty table, and Init runs on whichever table results.
        /// </summary>
        private static void ReadAdditionalDataFromFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(filenameForAdditionalData))
                {
                    if (!System.IO.Path.IsPathRooted(filenameForAdditionalData))
                        filenameForAdditionalData = System.IO.Path.Combine(ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.InstanceBase.FaD.DatabaseDir, filenameForAdditionalData);
                    if (System.IO.File.Exists(filenameForAdditionalData))
                    {
                        // Cleared first so a throwing deserialization or an object of another type
                        // leaves null and gets the empty fallback below.
                        additionalConstructionData = null;
                        additionalConstructionData = ZENTEFEN.XMLSerializer.DeserializeFile(filenameForAdditionalData) as ZENTEFEN.Database.EConstruction.AdditionalData;
                    }
                }
            }
            catch (Exception e)
            {
                // Marks the read as failed, which keeps WriteAdditionalDataToFile from overwriting
                // the file on close.
                additionalDataReadFailed = true;
                MessageBox.Show("Beim Einlesen der zusätzlichen Konstruktionsdaten ist ein Fehler aufgetreten:\n\n" + e.Message);
            }
            if (additionalConstructionData == null)
                additionalConstructionData = new ZENTEFEN.Database.EConstruction.AdditionalData();
            additionalConstructionData.Init();
        }

        /// <summary>
        /// Returns true when closing may proceed: the project is unmodified, the user answers No,
        /// or the save leaves projectModified false; Cancel, or a save after which projectModified
        /// is still true, returns false.
        /// </summary>
        private static bool CheckForModifiedProjectAndSaveOk()
        {
            if (projectModified)
            {
                string msg = ZENTEFEN.ELoc.Get("EEM.ProgramClose.Question", "Das aktuelle Projekt wurde geändert.\n\nMöchten Sie die Änderungen speichern?");
                string caption = ZENTEFEN.ELoc.Get("EEM.ProgramClose", "Programm schließen");
                DialogResult retVal = MessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                if (retVal == DialogResult.Yes)
                {
                    SaveFile();
                    if (projectModified)//do not close program because save was canceled
                        return false;
                }
                else if (retVal == DialogResult.Cancel)
                    return false;

            }
            return true;
        }
        /// <summary>
        /// Only the constructions panel's output buttons depend on the selected object, so nothing
        /// is adjusted while another view is shown.
        /// </summary>
        private static void dbModule_EDBObjectChanged(object sender, EventArgs e)
        {
            if (dbModule.mainPanel.Visible)
            {
                AdjustOutputButtonConstructions();
            }
        }

        /// <summary>
        /// The output button and its separator show only when the constructions view is active and
        /// an object is selected; even then CanPrintConstruction decides.
        /// </summary>
        private static void AdjustOutputButtonConstructions()
        {
            if (!(tsiConstructions as ToolStripButton).Checked || (dbModule.edbObj == null))
            {
                tsiPrintConstruction.Visible = tsiSeparator2.Visible = false;
                return;
            }
            tsiPrintConstruction.Visible = tsiSeparator2.Visible = CanPrintConstruction;
        }
        /// <summary>
        /// A LIGHT release never shows the project output button, whatever is passed in.
        /// </summary>
        private static void SetTsiPrintProjectVisible(bool visible)
        {
            tsiPrintProject.Visible = programRelease != ProgramReleases.LIGHT && visible;
        }
        private static void Application_Idle(object sender, EventArgs e)
        {
            if (killStartProcess != null)
                killStartProcess.KillProcess();
        }

        /// <summary>
        /// Builds the toolbar in order: view buttons, file buttons, output buttons, right-aligned
        /// logos, help and language items; it then equalizes button widths in two passes and, on
        /// Mono, wires the split buttons' button part to their default item.
        /// </summary>
        private static void InitializeToolStrip()
        {
            toolStrip = new ToolStrip();
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolStrip.RenderMode = ToolStripRenderMode.Professional;

            // Items.Add(text, image, handler) creates a ToolStripButton, so this item's Checked
            // state can mark the active view.
            tsiConstructions = toolStrip.Items.Add(ZENTEFEN.ELoc.Get("DBApp.Constructions", "Konstruktionen"), DBApp.Properties.Resources.brickwall, tsiConstructions_Click);

            tsiMaterials = toolStrip.Items.Add(ZENTEFEN.ELoc.Get("DBApp.Materials", "Baustoffe"), DBApp.Properties.Resources.neopor, tsiMaterials_Click);
            tsiMaterials.Visible = !DontShowMaterials;
            tsiEEM = toolStrip.Items.Add(ZENTEFEN.ELoc.Get("DBApp.Energysaving", "Energieeinsparung"), DBApp.Properties.Resources.home, tsiEEM_Click);
            // Without CanEEM the energy-saving button is hidden and no separator is added after
            // the view buttons.
            tsiEEM.Visible = CanEEM;
            if (CanEEM)
                toolStrip.Items.Add(tsiSeparator1 = new ToolStripSeparator());

            tsiNew = toolStrip.Items.Add(ZENTEFEN.ELoc.Get("DBApp.New", "Neu"), DBApp.Properties.Resources.document_new, tsiNew_Click); ;
            tsiOpen = toolStrip.Items.Add(ZENTEFEN.ELoc.Get("DBApp.Open", "Öffnen"), DBApp.Properties.Resources.folder_out, tsiOpen_Click); ;
            // Labelled Save but wired to Save As; AdjustSaveButton shows it while no existing file
            // is associated with the project.
            tsiSaveAs = toolStrip.Items.Add(ZENTEFEN.ELoc.Get("DBApp.Save", "Speichern"), DBApp.Properties.Resources.disk_blue, tsiSaveAs_Click);

            int buttonWidth;
            // The split button starts hidden; its default item Save makes a click on the button
            // part save to the current file.
            tssbSave = new ToolStripSplitButton("", DBApp.Properties.Resources.disk_blue);
            tssbSave.Visible = false;
            tsiSave = tssbSave.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApp.Save", "Speichern"), DBApp.Properties.Resources.disk_blue_small, tsiSave_Click);
            tsiSaveAs2 = tssbSave.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApp.SaveAs", "Speichern als"), DBApp.Properties.Resources.disk_blue_small, tsiSaveAs_Click);
            tsiSave.TextImageRelation = TextImageRelation.ImageAboveText;
            tsiSaveAs2.TextImageRelation = TextImageRelation.ImageAboveText;
            tsiSave.DisplayStyle = tsiSaveAs2.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tssbSave.Image = DBApp.Properties.Resources.disk_blue;
            tssbSave.Text = tsiSave.Text;
            tssbSave.DefaultItem = tsiSave;
            toolStrip.Items.Add(tssbSave);

            // Holds Print, optional Word output and Export; SetOutputMode makes Print the initial
            // default, and OutputButton_Click changes the default to the item last used.
            tsiPrintConstruction = new ToolStripSplitButton(ZENTEFEN.ELoc.Get("DBApp.Output", "Ausgabe"), DBApp.Properties.Resources.printer);
            tsiPrintConstruction.Overflow = ToolStripItemOverflow.AsNeeded;
            tsiPrintConstruction.Image = DBApp.Properties.Resources.printer;
            tsiPrintConstr = tsiPrintConstruction.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApp.Print", "Drucken"), DBApp.Properties.Resources.printer_small, OutputButton_Click);
            if (EnableWordExport)
                tsiWordOutputConstr = tsiPrintConstruction.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.WordOutput", "Word-Ausgabe"), DBApp.Properties.Resources.clipboard_add, OutputButton_Click);
            tsiExport = tsiPrintConstruction.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApp.ExportConstruction", "Konstruktion exportieren"), DBApp.Properties.Resources.disk_blue_small, tsiExport_Click);
            SetOutputMode(tsiPrintConstr);
            toolStrip.Items.Add(tsiPrintConstruction);

            // The project output button is added only with CanEEM and shown only through
            // SetTsiPrintProjectVisible.
            tsiPrintProject = new ToolStripButton(ZENTEFEN.ELoc.Get("EEM.OutputButton", "Ausgabe"), DBApp.Properties.Resources.printer, ShowPrintDialog);
            if (CanEEM)
                toolStrip.Items.Add(tsiPrintProject);

            toolStrip.Items.Add(tsiSeparator2 = new ToolStripSeparator());

            // A non-empty LogoRightLink turns the right logo into a link that opens that target
            // with Process.Start and shows it as tooltip.
            tsiPicture = new ToolStripLabel(LogoRight);
            if (!string.IsNullOrEmpty(LogoRightLink))
            {
                tsiPicture.Click += (object sender, EventArgs e) => { System.Diagnostics.Process.Start(LogoRightLink); };
                (tsiPicture as ToolStripLabel).IsLink = true;
                tsiPicture.ToolTipText = LogoRightLink;
            }
            tsiPicture.ImageScaling = ToolStripItemImageScaling.None;
            tsiPicture.Alignment = ToolStripItemAlignment.Right;
            tsiPicture.Padding = new Padding(tsiPicture.Padding.Left, tsiPicture.Padding.Top, 10, tsiPicture.Padding.Bottom);
            tsiPicture.Overflow = ToolStripItemOverflow.Never;
            toolStrip.Items.Add(tsiPicture);

            tsiPicture2 = new ToolStripLabel(LogoLeft);
            tsiPicture2.ImageScaling = ToolStripItemImageScaling.None;
            tsiPicture2.Alignment = ToolStripItemAlignment.Right;
            tsiPicture2.Padding = new Padding(tsiPicture.Padding.Left, tsiPicture.Padding.Top, 10, tsiPicture.Padding.Bottom);
            tsiPicture2.Overflow = ToolStripItemOverflow.Never;
            toolStrip.Items.Add(tsiPicture2);

            string txtAbout = String.Format(ZENTEFEN.ELoc.Get("DBApp.About", "Über {0}"), applicationInfoLang.ApplicationName);
            // An existing help file gives a split button whose default entry opens context help,
            // with About in its drop-down; otherwise a plain icon button opens About and
            // missing-help errors are suppressed.
            if (System.IO.File.Exists(helpFile))
                tsiHelp = new ToolStripSplitButton(ZENTEFEN.ELoc.Get("DBApp.Help", "Hilfe"), DBApp.Properties.Resources.help2);
            else
            {
                ZENTEFEN.EHelp.EHelp.showHelpFileNotFoundError = false;
                tsiHelp = new ToolStripButton("", DBApp.Properties.Resources.AboutBig);
                tsiHelp.ToolTipText = txtAbout;
                tsiHelp.Click += tsiAbout_Click;
            }


            tsiHelp.Alignment = ToolStripItemAlignment.Right;
            tsiHelp.Overflow = ToolStripItemOverflow.Never;
            toolStrip.Items.Add(tsiHelp);
            if (System.IO.File.Exists(helpFile))
            {
                tsiProgramHelp = (tsiHelp as ToolStripSplitButton).DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApp.ProgramHelp", "Hilfe zum Programm"), DBApp.Properties.Resources.help2, tsiHelp_Click);
                tsiProgramHelp.Alignment = ToolStripItemAlignment.Right;
                tsiProgramHelp.Overflow = ToolStripItemOverflow.Never;
                tsiProgramHelp.DisplayStyle = ToolStripItemDisplayStyle.Text;

                tsiAbout = (tsiHelp as ToolStripSplitButton).DropDownItems.Add(txtAbout, DBApp.Properties.Resources.about, tsiAbout_Click);
                tsiAbout.Alignment = ToolStripItemAlignment.Right;
                tsiAbout.Overflow = ToolStripItemOverflow.Never;
                (tsiHelp as ToolStripSplitButton).DefaultItem = tsiProgramHelp;
            }

            // The extra help button appears only for a non-empty additionalHelpUrl; a failure to
            // open it is ignored.
            if (!string.IsNullOrEmpty(additionalHelpUrl))
            {
                tsiHelpUrl = new ToolStripButton("", DBApp.Properties.Resources.help2);
                tsiHelpUrl.ToolTipText = additionalHelpUrl;
                tsiHelpUrl.Click += (object sender, EventArgs e) => { try { System.Diagnostics.Process.Start(additionalHelpUrl); } catch { } };
                tsiHelpUrl.Alignment = ToolStripItemAlignment.Right;
                tsiHelpUrl.Overflow = ToolStripItemOverflow.Never;
                toolStrip.Items.Add(tsiHelpUrl);
            }

            // Same for additionalPdfFile: a manual button that opens the file and ignores
            // failures.
            if(!string.IsNullOrEmpty(additionalPdfFile))
            {
                ToolStripButton tsiShowPdf = new ToolStripButton("", DBApp.Properties.Resources.book_blue);
                tsiShowPdf.ToolTipText = "Handbuch";
                tsiShowPdf.Alignment = ToolStripItemAlignment.Right;
                tsiShowPdf.Overflow = ToolStripItemOverflow.Never;
                tsiShowPdf.Click += (object sender, EventArgs e) => { try { System.Diagnostics.Process.Start(additionalPdfFile); } catch { } };
                toolStrip.Items.Add(tsiShowPdf);
            }

            // Each language entry carries its locale code in Tag, which is what gets written to
            // the language file and matched against LocaleId.
            ToolStripDropDownButton tsiLanguage = new ToolStripDropDownButton(ZENTEFEN.ELoc.Get("DBApplication.languageButton", "Sprache: "));
            tsiLanguage.Image = DBApp.Properties.Resources.about;
            tsiLanguage.Alignment = ToolStripItemAlignment.Right;
            tsiLanguage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsiLanguage.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApplication.Language.German", "deutsch"), DBApp.Properties.Resources.flag_germany).Tag = "de_DE";
            tsiLanguage.DropDownItems.Add(ZENTEFEN.ELoc.Get("DBApplication.Language.English", "englisch"), DBApp.Properties.Resources.flag_great_britain).Tag = "en_UK";
            // Acts only when multiLanguage is set; the button takes the chosen flag and name, the
            // new code is written to lang_config.txt and adopted as LocaleId, and a restart is
            // offered.
            tsiLanguage.DropDownItemClicked += delegate(object sender, ToolStripItemClickedEventArgs e)
            {
                if (sender is ToolStripDropDownButton && multiLanguage)
                {
                    (sender as ToolStripDropDownButton).Image = e.ClickedItem.Image;
                    (sender as ToolStripDropDownButton).Text = ZENTEFEN.ELoc.Get("DBApplication.languageButton", "Sprache: ") + e.ClickedItem.Text;

                    // The chosen code is stored only when it differs from LocaleId; a write error
                    // shows a message and returns before LocaleId changes.
                    string f = LangInitFilename;
                    if (e.ClickedItem.Tag is string && e.ClickedItem.Tag.ToString().ToLower() != LocaleId)
                    {
                        try
                        {
                            System.IO.File.WriteAllText(f, e.ClickedItem.Tag.ToString());
                            LocaleId = e.ClickedItem.Tag.ToString();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ZENTEFEN.ELoc.Get("DBApplication.LanguageChangeError", "Die Sprache konnte nicht geändert werden, da ein Fehler aufgetreten ist:\n\n") + (ex.InnerException ?? ex).Message);
                            return;
                        }
                    }

                    string msg, caption;
                    // The restart question is German when LocaleId starts with "de", English
                    // otherwise.
                    if (LocaleId.StartsWith("de"))
                    {
                        msg = "Die Änderungen werden erst nach einem Neustart wirksam.\n\nMöchten Sie das Programm jetzt neu starten?";
                        caption = "Neustart";
                    }
                    else
                    {
                        msg = "The changes require a restart.\n\nDo you want to restart the application now?";
                        caption = "Restart";
                    }
                    // If the restart is declined, the language file has already been written, so
                    // the new language applies on the next start.
                    bool shouldRestart = true;

                    if (System.Windows.Forms.MessageBox.Show(msg, caption, MessageBoxButtons.YesNo)
                        == System.Windows.Forms.DialogResult.Yes)
                    {
                        // A modified project must be saved or discarded first; a failed or
                        // cancelled save keeps the program running.
                        if (projectModified)
                        {
                            msg = ZENTEFEN.ELoc.Get("EEM.OpenProject.Question", "Das aktuelle Projekt wurde geändert.\n\nMöchten Sie die Änderungen speichern?");
                            DialogResult projectRetVal = System.Windows.Forms.MessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                            if (projectRetVal == DialogResult.Yes)
                            {
                                try { tsiSave_Click(sender, EventArgs.Empty); }
                                catch (Exception ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ZENTEFEN.ELoc.Get("DBApplication.RestartSaveError", "Beim Speichern ist ein Fehler aufgetreten:\n\n") + (ex.InnerException ?? ex).Message);
                                    projectModified = true;
                                }
                                if (projectModified)    //Abort ?
                                    shouldRestart = false;
                            }
                            else if (projectRetVal == DialogResult.Cancel)
                                shouldRestart = false;
                        }
                        if (shouldRestart)
                        {
                            // Cleared so the FormClosing prompt, raised again when
                            // Application.Restart closes the window, does not ask a second time.
                            projectModified = false;
                            Application.Restart();
                        }
                        else
                        {
                            // unsucessfull language changes, so reset the LAG-Button:
                            foreach (ToolStripItem tsi in tsiLanguage.DropDownItems)
                                if (tsi.Tag is string && tsi.Tag.ToString().ToLower().StartsWith(LocaleId.ToLower()))
                                {
                                    tsiLanguage.Image = tsi.Image;
                                    tsiLanguage.Text = ZENTEFEN.ELoc.Get("DBApplication.languageButton", "Sprache: ") + tsi.Text;
                                    break;
                                }
                        }
                    }
                }
            };
            toolStrip.Items.Add(tsiLanguage);

            // initial LANG-Button state:
            foreach (ToolStripItem tsi in tsiLanguage.DropDownItems)
                if (tsi.Tag is string && tsi.Tag.ToString().ToLower().StartsWith(LocaleId.ToLower()))
                {
                    tsiLanguage.Image = tsi.Image;
                    tsiLanguage.Text = ZENTEFEN.ELoc.Get("DBApplication.languageButton", "Sprache: ") + tsi.Text;
                    break;
                }
            tsiLanguage.Visible = multiLanguage;

            // The toolbar goes into row 0 of the layout table.
            tlp.Controls.Add(toolStrip, 0, 0);

            // the button part of a split button clicks its DefaultItem on .NET; Mono's ToolStripSplitButton does not
            if (Type.GetType("Mono.Runtime") != null)
                foreach (ToolStripItem tsi in toolStrip.Items)
                    if (tsi is ToolStripSplitButton)
                        (tsi as ToolStripSplitButton).ButtonClick += (sender, e) => { if ((sender as ToolStripSplitButton).DefaultItem != null) (sender as ToolStripSplitButton).DefaultItem.PerformClick(); };

            // The three view buttons share the width of the widest; for a French LocaleId the
            // energy-saving button is left out and later auto-sized. Example: widths 90, 70 and
            // 110 give all three 110.
            int width = Math.Max(tsiConstructions.Width, tsiMaterials.Width);
            if(!LocaleId.StartsWith("fr"))
                width= Math.Max(width, tsiEEM.Width);
            buttonWidth = 0;
            // First pass: image-and-text items get the image-above-text layout, the widest of the
            // other buttons sets buttonWidth, and separators get 10 pixel side margins.
            foreach (ToolStripItem tsi in toolStrip.Items)
            {
                if (tsi.Image != null && tsi.Text != null)
                {
                    tsi.TextImageRelation = TextImageRelation.ImageAboveText;
                    tsi.ImageScaling = ToolStripItemImageScaling.None;
                    tsi.Overflow = ToolStripItemOverflow.AsNeeded;
                    tsi.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                }

                if (tsi != tsiSave && tsi != tssbSave && tsi != tsiConstructions && tsi != tsiMaterials && tsi != tsiEEM)
                    if (tsi is ToolStripButton || tsi is ToolStripSplitButton)
                    {
                        // For a French LocaleId the output buttons do not count toward buttonWidth
                        // and are auto-sized in the second pass.
                        if(!LocaleId.StartsWith("fr") || (tsi != tsiPrintConstr && tsi != tsiPrintConstruction && tsi != tsiPrintProject))
                            buttonWidth = Math.Max(buttonWidth, tsi.Width);
                    }
                    else if (tsi is ToolStripSeparator)
                    {
                        tsi.Margin = new Padding(10, tsi.Margin.Top, 10, tsi.Margin.Bottom);
                        tsi.Overflow = ToolStripItemOverflow.AsNeeded;
                    }
            }
            // Second pass: auto-sizing is turned off and fixed widths applied; the save split
            // button keeps its automatic size.
            foreach (ToolStripItem tsi in toolStrip.Items)
            {
                if (tsi is ToolStripButton || tsi is ToolStripSplitButton)
                {
                    if (tsi != tsiSave && tsi != tssbSave)
                    {
                        tsi.AutoSize = false;
                        if (tsi == tsiConstructions || tsi == tsiMaterials || tsi == tsiEEM)
                        {
                            if (tsi == tsiEEM && LocaleId.StartsWith("fr"))
                                tsiEEM.AutoSize = true;
                            else
                                tsi.Width = width;
                        }
                        else
                        {
                            if (LocaleId.StartsWith("fr") && (tsi == tsiPrintConstr || tsi == tsiPrintConstruction || tsi == tsiPrintProject))
                                tsi.AutoSize = true;
                            else
                                tsi.Width = buttonWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised after constructions clicks that happen outside initialization, with a null
        /// sender.
        /// </summary>
        public static event EventHandler ConstructionsButtonClicked;

        /// <summary>
        /// Gets the program's release, derived from the application id.
        /// </summary>
        public static ProgramReleases programRelease
        {
            get
            {
                // Example: 2000120 gives PRO, 0 or 5 give STANDARD, -1 gives LIGHT.
                if (applicationId == 2000120)
                    return ProgramReleases.PRO;
                if (applicationId >= 0)
                    return ProgramReleases.STANDARD;
                return ProgramReleases.LIGHT;
            }
        }

        /// <summary>
        /// Gets or sets the image PrintLogoConstruction, that is printed on the constructions with Feuchteschutz.  
        /// If no image is set (value == null), the normal print logo will be printed. 
        /// (See also properties printTitle and printLogo)
        /// </summary>
        public static System.Drawing.Image PrintLogoConstruction
        {
            get { return printLogoConstruction ?? printLogo; }
            set { printLogoConstruction = value; }
        }
        private static System.Drawing.Image printLogoConstruction = null;
        /// <summary>
        /// GetDirectoryName of a bare name is empty, so "help.chm" becomes
        /// "&lt;startup&gt;\help.chm", while "docs\help.chm" is kept as given; a null value is
        /// stored as null.
        /// </summary>
        public static string HelpFile
        {
            get
            {
                return helpFile;
            }
            set
            {
                if (System.IO.Path.GetDirectoryName(value) == string.Empty)
                    helpFile = System.IO.Path.Combine(Application.StartupPath, value);
                else
                    helpFile = value;
            }
        }

        /// <summary>
        /// The language handler writes the chosen locale code into this file in the startup folder.
        /// </summary>
        private static string LangInitFilename { get { return System.IO.Path.Combine(GetStartupDir(), "lang_config.txt"); } }


        /// <summary>
        /// An explicit setting wins; unset, construction output is allowed in every release but
        /// LIGHT.
        /// </summary>
        public static bool CanPrintConstruction
        {
            get { return canPrintConstruction ?? programRelease != ProgramReleases.LIGHT; }
            set { canPrintConstruction = value; }
        }
        private static bool? canPrintConstruction = null;

        /// <summary>
        /// Same rule for the energy-saving view, which InitializeToolStrip reads to decide on its
        /// button, separator and project output button.
        /// </summary>
        public static bool CanEEM
        {
            get { return canEEM ?? programRelease != ProgramReleases.LIGHT; }
            set { canEEM = value; }
        }
        private static bool? canEEM = null;



        /// <summary>
        /// Gets or sets the property: bool UseExternalStorageForAdditionalData 
        /// If true then additionaly Data are not stored in the databasefile but in a separated file (e.g. xml)
        /// For each application be consitent, e.g. if Filename if Set somewhere on starting the application and someone 
        /// uses the old version(chen if this will be ommited), the old one will not restore with the actual version
        /// </summary>
        public static bool UseExternalStorageForAdditionalData
        {
            get { return useExternalStorageForAdditionalData ?? false; }
            set { useExternalStorageForAdditionalData = value; }
        }
        private static bool? useExternalStorageForAdditionalData = null;
        /// <summary>
        /// May be relative; the first read or write resolves it against FaD.DatabaseDir and stores
        /// the full path here.
        /// </summary>
        public static string filenameForAdditionalData = null;


        /// <summary>
        /// Gets or sets a value indicating whether to start with the WTA page of the Feuchteschutz module.
        /// Only valid if extendedFeuchteschutz is enabled.
        /// </summary>
        public static bool StartWithWTA { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the material database tab is not to be shown.
        /// </summary>
        public static bool DontShowMaterials { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to show the printout with FVID (WTA) details.
        /// </summary>
        public static bool FVIDReport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show a message box on start up.
        /// </summary>
        public static bool ShowMessageBoxOnStartUp { get; set; }
        /// <summary>
        /// Gets or sets the text of the message box on start up.
        /// </summary>
        public static string MessageBoxOnStartUpText { get; set; }
        /// <summary>
        /// Gets or sets the title of the message box on start up.
        /// </summary>
        public static string MessageBoxOnStartUpTitle { get; set; }

        /// <summary>
        /// Read once in InitApplication to set DBModuleSettings.ShowGlaser.
        /// </summary>
        public static bool DontShowGlaser { get; set; }

        public static bool WithGlaserChecks
        {
            get { return withGlaserChecks; }
            set
            {
                // Pushed into DBModuleSettings at once, so the setting applies even when set after
                // startup.
                ZENTEFEN.Database.DBModuleSettings.ShowGlaserConditions = value;
                withGlaserChecks = value;
            }
        }

        #region overrideable methods


        protected static void OnConstructionsButtonClicked()
        {
            // The null check avoids invoking an event with no subscribers.
            if (ConstructionsButtonClicked != null) ConstructionsButtonClicked(null, EventArgs.Empty);
        }


        #endregion
        /// <summary>
        /// Shows the project print dialog and stops on Cancel or when none of results, crafts or
        /// extended results is chosen; otherwise the energy-saving view fills a report that
        /// GeneratePrintResult outputs.
        /// </summary>
        private static void ShowPrintDialog(object sender, System.EventArgs e)
        {
            if (dlgPrint == null)
                dlgPrint = new DlgPrint();
            dlgPrint.ShowDialog();
            if (dlgPrint.printButton == PrintButtons.Cancel)
                return;
            if (!(dlgPrint.PrintCrafts || dlgPrint.PrintResultsExt || dlgPrint.PrintResults))
                return;
            // Runs the view's tab-selecting handler with null event data before the report is
            // collected.
            _eem.tabControl1_Selecting(_eem.tabControl1, null);
            ZENTEFEN.Reporting.Reporting reporting = new ZENTEFEN.Reporting.Reporting();

            PrintDB printDB = new PrintDB();
            printDB.DoPrint(reporting, eem, dlgPrint.PrintResults, dlgPrint.PrintCrafts, dlgPrint.PrintResultsExt);
            GeneratePrintResult(reporting, dlgPrint.printButton);
        }

        /// <summary>
        /// Prints one construction with rectangular drawing at scale 1.0 and three plains;
        /// FVIDReport selects the alternate construction printout, which always adds its own
        /// disclaimer, while the normal printout adds one only when showDisclaimer is set.
        /// </summary>
        public static void PrintConstruction(PrintButtons printType, ZENTEFEN.Database.EConstruction constr, double Rsi, double Rse)
        {
            constr.printArgs = new ZENTEFEN.Database.EConstruction.PrintArgs(ZENTEFEN.Database.DrawingStyle.Rectangular, 1.0);
            constr.printArgs.plains = ZENTEFEN.Database.EPanel.Plains.three;

            ZENTEFEN.Reporting.Reporting reporting = new ZENTEFEN.Reporting.Reporting();
            if (FVIDReport)
            {
                PrintDB.PrintConstructionWELMEDEX(reporting, constr, Rsi, Rse);
                PrintDB.PrintDisclaimerWELMEDEX(reporting);
            }
            else
            {
                PrintDB.PrintConstruction(reporting, constr, Rsi, Rse);
                if (showDisclaimer)
                    PrintDB.PrintDisclaimer(reporting);
            }
            GeneratePrintResult(reporting, printType);
        }

        /// <summary>
        /// Preview and Print share one printer render engine; Word runs only with EnableWordExport,
        /// and any other value, such as Cancel, produces nothing.
        /// </summary>
        public static void GeneratePrintResult(ZENTEFEN.Reporting.Reporting reporting, PrintButtons printType)
        {
            if (printType == PrintButtons.Preview || printType == PrintButtons.Print)
            {
                ZENTEFEN.Reporting.RenderEnginePrinter renderEnginePrinter = new ZENTEFEN.Reporting.RenderEnginePrinter();
                renderEnginePrinter.InitPrintDocument("export");
                renderEnginePrinter.CreatePrintItems(reporting);

                if (printType == PrintButtons.Preview)
                {
                    ZENTEFEN.Reporting.DlgPrintPreview dlgPrintPreview = new ZENTEFEN.Reporting.DlgPrintPreview();
                    dlgPrintPreview.PrintDocument = renderEnginePrinter.printDocument;
                    // Start sets MaximizePrintPreview to true, so the preview normally opens
                    // maximized.
                    if (DBModule.MaximizePrintPreview)
                    {
                        dlgPrintPreview.WindowState = FormWindowState.Maximized;
                    }
                    dlgPrintPreview.CreateTree(renderEnginePrinter.PrintItems);
                    dlgPrintPreview.ShowTree = false;
                    dlgPrintPreview.renderEnginePrinter = renderEnginePrinter;
                    dlgPrintPreview.ShowDialog();
                    dlgPrintPreview.Dispose();
                }
                else
                {
                    // Printing goes ahead only after the printer dialog returns OK.
                    if (renderEnginePrinter.ShowPrintDialog() == DialogResult.OK)
                        renderEnginePrinter.printDocument.Print();
                }
            }
            else if (printType == PrintButtons.Word && EnableWordExport)
            {
                // The suggested name "export.docx" is replaced by the user's choice; cancelling
                // the dialog ends the export.
                string fileName = "export.docx";
                if(DBApplication.ChooseSaveFile(ZENTEFEN.ELoc.Get("DBApp.GenerateWordDocument", "Word-Datei erzeugen"), GetDocumentDir(), ZENTEFEN.ELoc.Get("DBApp.WordDocument", "Word-Dokument") + " (*.docx)|*.docx", "docx", ref fileName))
                {
                    if (!System.IO.Directory.Exists(zentefenApplicationForDb.FaD.TempDir))
                        System.IO.Directory.CreateDirectory(zentefenApplicationForDb.FaD.TempDir);

                    // The document is rendered on a background worker with a status window, so the
                    // UI stays responsive while the file is written.
                    ZENTEFEN.EBackgroundWorker docxRenderer = new ZENTEFEN.EBackgroundWorker();
                    docxRenderer.ShowStatusWindow = true;
                    docxRenderer.WorkerReportsProgress = true;
                    docxRenderer.WorkerSupportsCancellation = true;
                    docxRenderer.Title = "Word-Ausgabe";

                    ZENTEFEN.Reporting.RenderEngineDocX.Config settings = new ZENTEFEN.Reporting.RenderEngineDocX.Config();
                    settings.EBackgroundWorker = docxRenderer;
                    // The table of contents takes two heading levels, and the report's page header
                    // setting decides whether header and footer are printed.
                    settings.TableOfContentDepth = 2;
                    settings.OutputFileName = fileName;
                    settings.UpdateFieldsOnOpen = false;
                    settings.PrintHeaderAndFooter = reporting.PrintPageHeader;
                    settings.GenerateHeaderAndFooter = false;
                    // Example: DocXTemplate "tpl.docx" becomes "<startup>\tpl.docx", used only if
                    // that file exists.
                    string defaultTemplate = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, DocXTemplate);
                    if (System.IO.File.Exists(defaultTemplate))
                        settings.TemplateFileName = defaultTemplate;

                    // Captured by both handlers: DoWork sets it only after rendering succeeds, and
                    // RunWorkerCompleted opens the document only then.
                    bool ok = false;
                    docxRenderer.DoWork += (object sender, System.ComponentModel.DoWorkEventArgs e) =>
                    {
                        try
                        {
                            ZENTEFEN.Reporting.RenderEngineDocX.RenderReport(settings, reporting);
                            ok = true;
                        }
                        catch (System.IO.IOException ex)
                        {
                            // An I/O error is reported separately, with a hint that the file may
                            // still be open in Word.
                            System.Windows.Forms.MessageBox.Show("Ein Ein-/Ausgabefehler ist aufgetreten: \"" + ex.Message + "\"\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte.");
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Es ist ein Fehler bei der Wordausgabe aufgetreten: " + ex.Message + "\nTyp der Exception: " + ex.GetType().Name);
                        }
                    };
                    docxRenderer.RunWorkerCompleted += (object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) =>
                    {
                        if (ok)
                            ZENTEFEN.Reporting.WordHelper.OpenWordDocument(ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.ApplicationDisplayName, fileName);
                    };

                    docxRenderer.RunWorkerAsyncAndShowDialog();
                }                   
            }
        }
        /// <summary>
        /// Returns true and replaces fileName with the chosen path only when the dialog ends with
        /// OK; a non-empty fileName is preselected, and the extension is added if the user types
        /// none.
        /// </summary>
        public static bool ChooseSaveFile(string title, string defaultDir, string fileFilter, string extension, ref string fileName)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            {
                sfd.InitialDirectory = defaultDir;
                sfd.Filter = fileFilter;
                sfd.Title = title;
                sfd.CheckPathExists = true;
                sfd.CheckFileExists = false;
                sfd.AddExtension = true;
                sfd.DefaultExt = extension;
                if (!string.IsNullOrEmpty(fileName))
                    sfd.FileName = fileName;
                sfd.SupportMultiDottedExtensions = true;
            }
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = sfd.FileName;
                return true;
            }
            return false;
        }
        private static void tsiHelp_Click(object sender, EventArgs e)
        {
            // Context help is looked up for whichever form is active when the item is clicked.
            ZENTEFEN.EHelp.EHelp.ShowContextHelp(Form.ActiveForm);
        }
        private static void tsiAbout_Click(object sender, EventArgs e)
        {
            FormAbout dlgAbout = new FormAbout();
            dlgAbout.ShowDialog();
        }

        /// <summary>
        /// Makes the given item the split button's default and mirrors its caption in the tooltip,
        /// so a click on the button part repeats the last output.
        /// </summary>
        private static void SetOutputMode(ToolStripItem tsi)
        {
            tsiPrintConstruction.ToolTipText = tsi.Text;
            tsiPrintConstruction.DefaultItem = tsi;
        }
        /// <summary>
        /// Exports only in the constructions view; the actual write happens in sfdExport_FileOk.
        /// </summary>
        private static void tsiExport_Click(object sender, EventArgs e)
        {
            if ((tsiConstructions as ToolStripButton).Checked)
            {
                sfdExport.FileName = "";
                sfdExport.InitialDirectory = path;
                sfdExport.ShowDialog();
            }
        }

        /// <summary>
        /// The Print item maps to a preview and the Word item to Word output; anything else stays
        /// Cancel, which GeneratePrintResult ignores.
        /// </summary>
        private static void OutputButton_Click(object sender, EventArgs e)
        {
            Application.DoEvents();

            // The clicked item becomes the default for later clicks on the button part.
            SetOutputMode((System.Windows.Forms.ToolStripItem)sender);

            PrintButtons pb = PrintButtons.Cancel;
            if (sender == tsiPrintConstr)
                pb=PrintButtons.Preview;
            else if (sender == tsiWordOutputConstr && EnableWordExport)
                pb = PrintButtons.Word;

            ZENTEFEN.Database.EConstruction eConstr = dbModule.edbObj as ZENTEFEN.Database.EConstruction;
            // Passes 0.13 and 0.04 as Rsi and Rse, the same values the constructions click sets on
            // DBModule.
            PrintConstruction(pb, eConstr, 0.13, 0.04);
        }


        /// <summary>
        /// Same prompt pattern as closing: Yes saves and aborts if the project is still modified
        /// afterwards, Cancel aborts, No discards the changes.
        /// </summary>
        private static void tsiNew_Click(object sender, EventArgs e)
        {
            if (projectModified)
            {
                string msg = ZENTEFEN.ELoc.Get("EEM.NewProject.Question", "Das aktuelle Projekt wurde geändert.\n\nMöchten Sie die Änderungen speichern?");
                string caption = ZENTEFEN.ELoc.Get("EEM.NewProject", "Neues Projekt");
                DialogResult retVal = MessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                if (retVal == DialogResult.Yes)
                {
                    tsiSave_Click(sender, EventArgs.Empty);
                    if (projectModified)
                        return;
                }
                else if (retVal == DialogResult.Cancel)
                    return;

            }
            // Resetting fileName also switches the toolbar back to the single Save As button.
            eem.InitializeNewProject();
            projectInfo = new ProjectInfo(DateTime.Now);
            projectModified = false;
            fileName = null;
            RefreshOutputButtonState();
        }

        /// <summary>
        /// Counts energy-saving tab panels with both constructions set, and only while that view is
        /// active; e.g. three panels of which one is complete make the project output button
        /// visible.
        /// </summary>
        internal static void RefreshOutputButtonState()
        {
            int nVisible = 0;
            if ((tsiEEM as ToolStripButton).Checked)
                foreach (TabPagePanel tpp in eem.GetTabPagePanels())
                {
                    if (tpp.eConstruction1 != null && tpp.eConstruction2 != null)
                        ++nVisible;
                }
            SetTsiPrintProjectVisible(nVisible > 0);
            AdjustOutputButtonConstructions();
        }

        /// <summary>
        /// Asks to save a modified project first; the chosen file is loaded in ofd_FileOk.
        /// </summary>
        private static void tsiOpen_Click(object sender, EventArgs e)
        {
            if (projectModified)
            {
                string msg = ZENTEFEN.ELoc.Get("EEM.OpenProject.Question", "Das aktuelle Projekt wurde geändert.\n\nMöchten Sie die Änderungen speichern?");
                string caption = ZENTEFEN.ELoc.Get("EEM.OpenProject", "Projekt laden");
                DialogResult retVal = MessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                if (retVal == DialogResult.Yes)
                {
                    tsiSave_Click(sender, EventArgs.Empty);
                    if (projectModified)
                        return;
                }
                else if (retVal == DialogResult.Cancel)
                    return;

            }
            ofd.FileName = "";
            ofd.InitialDirectory = path;
            ofd.ShowDialog();
        }
        private static void tsiSaveAs_Click(object sender, EventArgs e)
        {
            SaveFileAs();
        }
        /// <summary>
        /// The file name is cleared on every call; saving happens in sfd_FileOk only if the user
        /// confirms.
        /// </summary>
        private static void SaveFileAs()
        {
            sfd.FileName = "";
            sfd.InitialDirectory = path;
            sfd.ShowDialog();
        }
        private static void tsiSave_Click(object sender, EventArgs e)
        {
            SaveFile();
        }

        /// <summary>
        /// An unnamed project goes through the Save As dialog; otherwise it is written straight to
        /// the current file.
        /// </summary>
        private static void SaveFile()
        {
            if (fileName == null)
            {
                SaveFileAs();
                return;
            }
            eem.SaveToFile(fileName);
            return;
        }
        /// <summary>
        /// The filter pattern is formatted into the localized label, e.g. "Projektdateien {0}"
        /// becomes "Projektdateien (*.eedb)|*.eedb".
        /// </summary>
        private static System.Windows.Forms.SaveFileDialog sfd
        {
            get
            {
                if (_sfd == null)
                {
                    _sfd = new System.Windows.Forms.SaveFileDialog();
                    {
                        _sfd.AddExtension = true;
                        _sfd.CheckFileExists = false;
                        _sfd.CheckPathExists = true;
                        _sfd.CreatePrompt = false;
                        _sfd.DefaultExt = "eedb";
                        _sfd.Filter = string.Format(ZENTEFEN.ELoc.Get("EEM.SaveFile.FilterString", "Projektdateien {0}"), "(*.eedb)|*.eedb");
                        _sfd.FilterIndex = 1;
                        _sfd.SupportMultiDottedExtensions = true;
                        _sfd.Title = ZENTEFEN.ELoc.Get("EEM.SaveFile", "Projektdatei speichern");
                        _sfd.FileOk += sfd_FileOk;
                    }
                }
                return _sfd;
            }
        }
        private static SaveFileDialog sfdExport
        {
            get
            {
                if (_sfdExport == null)
                {
                    _sfdExport = new SaveFileDialog();
                    {
                        _sfdExport.AddExtension = true;
                        _sfdExport.CheckFileExists = false;
                        _sfdExport.CheckPathExists = true;
                        _sfdExport.CreatePrompt = false;
                        _sfdExport.DefaultExt = "eecon";
                        _sfdExport.Filter = string.Format(ZENTEFEN.ELoc.Get("EEM.ExportConstruction.FilterString", "Konstruktionen {0}"), "(*.eecon)|*.eecon");
                        _sfdExport.FilterIndex = 1;
                        _sfdExport.SupportMultiDottedExtensions = true;
                        _sfdExport.Title = ZENTEFEN.ELoc.Get("EEM.ExportConstruction", "Konstruktion exportieren");
                        _sfdExport.FileOk += new System.ComponentModel.CancelEventHandler(sfdExport_FileOk);
                    }
                }
                return _sfdExport;
            }
        }

        /// <summary>
        /// Serializes the selected construction to the chosen file; a failure is reported through
        /// DBTools.Error, and the dialog closes in both cases since e.Cancel is never set.
        /// </summary>
        private static void sfdExport_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ZENTEFEN.PDM.ESerializeContext.SerializeWrappedEObject((dbModule.edbObj as ZENTEFEN.Database.EConstruction) as ZENTEFEN.PDM.EObject, sfdExport.FileName);
            }
            catch
            {
                ZENTEFEN.Database.DBTools.Error(ZENTEFEN.ELoc.Get("DBApp.ExportConstruction.Error", "Beim Export der Konstruktion ist ein Fehler aufgetreten."));
            }
        }

        private static System.Windows.Forms.OpenFileDialog ofd
        {
            get
            {
                if (_ofd == null)
                {
                    _ofd = new System.Windows.Forms.OpenFileDialog();
                    {
                        _ofd.AddExtension = true;
                        _ofd.CheckFileExists = true;
                        _ofd.CheckPathExists = true;
                        _ofd.DefaultExt = "eedb";
                        _ofd.Filter = string.Format(ZENTEFEN.ELoc.Get("EEM.OpenFile.FilterString", "Projektdateien {0}"), "(*.eedb)|*.eedb");
                        _ofd.FilterIndex = 1;
                        _ofd.Multiselect = false;
                        _ofd.SupportMultiDottedExtensions = true;
                        _ofd.Title = ZENTEFEN.ELoc.Get("EEM.OpenFile", "Projektdatei öffnen");
                        _ofd.FileOk += ofd_FileOk;
                    }
                }
                return _ofd;
            }
        }

        /// <summary>
        /// Loads only when the energy-saving view already exists; the Open button is visible only
        /// in that view, whose click creates it. The folder of the file becomes the next start
        /// folder.
        /// </summary>
        private static void ofd_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_eem != null)
            {
                eem.LoadFromFile(ofd.FileName);
                path = System.IO.Directory.GetParent(ofd.FileName).FullName;
                RefreshOutputButtonState();
            }
        }
        /// <summary>
        /// Writes the project to the chosen file and makes its folder the next start folder for the
        /// dialogs.
        /// </summary>
        private static void sfd_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_eem != null)
            {
                eem.SaveToFile(sfd.FileName);
                path = System.IO.Directory.GetParent(sfd.FileName).FullName;
            }
        }
        /// <summary>
        /// A null control sets the default help topic; otherwise the topic is bound to the control
        /// together with the help file.
        /// </summary>
        private static void SetHelpTopic(Control control, string topic)
        {
            if (control == null)
            {
                ZENTEFEN.EHelp.EHelp.defaultHelpTopic = topic;
                return;
            }
            ZENTEFEN.EHelp.EHelp.SetHelpTopic(control, helpFile, topic);
            return;
        }

        /// <summary>
        /// Has no Checked guard, so each click redoes the switch; RefreshOutputButtonState runs
        /// after the button is checked and thereby creates the view on first use.
        /// </summary>
        private static void tsiEEM_Click(object sender, EventArgs e)
        {
            (tsiConstructions as ToolStripButton).Checked = false;
            (tsiMaterials as ToolStripButton).Checked = false;
            (tsiEEM as ToolStripButton).Checked = true;
            RefreshOutputButtonState();
            tsiNew.Visible = tsiOpen.Visible = true;
            AdjustSaveButton();
            tsiExport.Visible = false;
            tsiSeparator2.Visible = true;
            SetFormTitle(ZENTEFEN.ELoc.Get("EEM.Energysaving", "Energieeinsparung"));
            // Pending messages are processed before the panels swap visibility.
            System.Windows.Forms.Application.DoEvents();
            eem.mainPanel.Visible = true;
            dbModule.mainPanel.Visible = false;
            if(_dbm2 != null)
                _dbm2.mainPanel.Visible = false;
            SetHelpTopic(null, "mainmenu.htm");

        }

        /// <summary>
        /// Example: name "App", version "2.0" and showVersionInTitle give "App 2.0 - Baustoffe";
        /// without the version flag "App - Baustoffe"; with ShowAppNameInTitle off just
        /// "Baustoffe".
        /// </summary>
        private static void SetFormTitle(string title)
        {
            if (ShowAppNameInTitle)
                dbModule.externalTitle = applicationInfoLang.ApplicationName + (showVersionInTitle ? ((" " + applicationInfoLang.Version)) : null) + " - " + title;
            else
                dbModule.externalTitle = title;
        }

        /// <summary>
        /// Applies only to constructions with a positive dbId; without a stored entry the object's
        /// fields stay as they are.
        /// </summary>
        private static void ReadAdditionalInformationFromExternalSources(ZENTEFEN.Database.EDBObject edbObject)
        {
            // additional data for economy/calculation tab pages
            if (edbObject is ZENTEFEN.Database.EConstruction && edbObject.dbId > 0)
            {
                var entry = additionalConstructionData.GetEntry(edbObject.dbId);
                if (entry != null)
                {
                    (edbObject as ZENTEFEN.Database.EConstruction).strongAbsorbent = entry.strongAbsorbent;
                    (edbObject as ZENTEFEN.Database.EConstruction).withVapourAbsorber = entry.withVapourAbsorber;
                    (edbObject as ZENTEFEN.Database.EConstruction).innermostLayerNo = entry.innermostLayerNo;               

                    (edbObject as ZENTEFEN.Database.EConstruction).commentWTAAbsorbent = entry.commentWTAAbsorbent;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic1 = entry.requirementWTABasic1;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic1IsChecked = entry.requirementWTABasic1IsChecked;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic1Comment = entry.requirementWTABasic1Comment;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic2 = entry.requirementWTABasic2;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic2IsChecked = entry.requirementWTABasic2IsChecked;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic2Comment = entry.requirementWTABasic2Comment;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic3 = entry.requirementWTABasic3;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic3IsChecked = entry.requirementWTABasic3IsChecked;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic3Comment = entry.requirementWTABasic3Comment;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended1 = entry.requirementWTAExtended1;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended1IsChecked = entry.requirementWTAExtended1IsChecked;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended1Comment = entry.requirementWTAExtended1Comment;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended2 = entry.requirementWTAExtended2;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended2IsChecked = entry.requirementWTAExtended2IsChecked;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended2Comment = entry.requirementWTAExtended2Comment;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended3 = entry.requirementWTAExtended3;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended3IsChecked = entry.requirementWTAExtended3IsChecked;
                    (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended3Comment = entry.requirementWTAExtended3Comment;
                    (edbObject as ZENTEFEN.Database.EConstruction).commentWTAEvaluation = entry.commentWTAEvaluation;
                }
            }
        }

        /// <summary>
        /// Creates an entry for the dbId when none exists, so every saved construction with a
        /// positive dbId ends up in the table that is written to file on close.
        /// </summary>
        private static void WriteAdditionalInformationToExternalSources(ZENTEFEN.Database.EDBObject edbObject)
        {
            // additional data for economy/calculation tab pages
            if (edbObject is ZENTEFEN.Database.EConstruction && edbObject.dbId > 0)
            {
                var entry = additionalConstructionData.GetEntry(edbObject.dbId) ?? additionalConstructionData.AddEntry(edbObject.dbId);
                if (entry != null)
                {
                    entry.strongAbsorbent = (edbObject as ZENTEFEN.Database.EConstruction).strongAbsorbent;
                    entry.withVapourAbsorber = (edbObject as ZENTEFEN.Database.EConstruction).withVapourAbsorber;
                    entry.innermostLayerNo = (edbObject as ZENTEFEN.Database.EConstruction).innermostLayerNo;

                    entry.commentWTAAbsorbent = (edbObject as ZENTEFEN.Database.EConstruction).commentWTAAbsorbent;
                    entry.requirementWTABasic1 = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic1;
                    entry.requirementWTABasic1IsChecked = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic1IsChecked;
                    entry.requirementWTABasic1Comment = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic1Comment;
                    entry.requirementWTABasic2 = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic2;
                    entry.requirementWTABasic2IsChecked = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic2IsChecked;
                    entry.requirementWTABasic2Comment = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic2Comment;
                    entry.requirementWTABasic3 = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic3;
                    entry.requirementWTABasic3IsChecked = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic3IsChecked;
                    entry.requirementWTABasic3Comment = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTABasic3Comment;
                    entry.requirementWTAExtended1 = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended1;
                    entry.requirementWTAExtended1IsChecked = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended1IsChecked;
                    entry.requirementWTAExtended1Comment = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended1Comment;
                    entry.requirementWTAExtended2 = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended2;
                    entry.requirementWTAExtended2IsChecked = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended2IsChecked;
                    entry.requirementWTAExtended2Comment = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended2Comment;
                    entry.requirementWTAExtended3 = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended3;
                    entry.requirementWTAExtended3IsChecked = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended3IsChecked;
                    entry.requirementWTAExtended3Comment = (edbObject as ZENTEFEN.Database.EConstruction).requirementWTAExtended3Comment;
                    entry.commentWTAEvaluation = (edbObject as ZENTEFEN.Database.EConstruction).commentWTAEvaluation;
                }
            }
        }

        /// <summary>
        /// Starts empty and is replaced by the file contents in ReadAdditionalDataFromFile.
        /// </summary>
        private static ZENTEFEN.Database.EConstruction.AdditionalData additionalConstructionData = new ZENTEFEN.Database.EConstruction.AdditionalData();
        /// <summary>
        /// Set when reading the side data file throws; it blocks writing the file on close.
        /// </summary>
        private static bool additionalDataReadFailed = false;
        /// <summary>
        /// Small fixed window without control box or taskbar entry showing a please-wait label; it
        /// is centered over the main form while a slow view loads.
        /// </summary>
        private static System.Windows.Forms.Form waitWindow
        {
            get
            {
                if (_waitWindow == null)
                {
                    _waitWindow = new Form();
                    _waitWindow.StartPosition = FormStartPosition.Manual;
                    _waitWindow.Size = new System.Drawing.Size(200, 50);
                    _waitWindow.ShowIcon = _waitWindow.ShowInTaskbar = false;
                    _waitWindow.MaximizeBox = _waitWindow.MinimizeBox = false;
                    _waitWindow.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                    _waitWindow.ControlBox = false;
                    System.Windows.Forms.Label labelWaitMessage = new System.Windows.Forms.Label();
                    labelWaitMessage.Text = ZENTEFEN.ELoc.Get("DBApp.PleaseWait", "Bitte warten ...");
                    labelWaitMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    labelWaitMessage.Dock = DockStyle.Fill;
                    _waitWindow.Controls.Add(labelWaitMessage);
                }
                return _waitWindow;
            }
        }

        private static System.Windows.Forms.Form _waitWindow = null;

        private static void tsiMaterials_Click(object sender, EventArgs e)
        {
            // Runs only when the button is not yet checked, or during initialization.
            if (!(tsiMaterials as ToolStripButton).Checked || isInitializing)
            {
                (tsiConstructions as ToolStripButton).Checked = false;
                (tsiMaterials as ToolStripButton).Checked = true;
                (tsiEEM as ToolStripButton).Checked = false;
                SetTsiPrintProjectVisible(false);
                tsiNew.Visible = tsiOpen.Visible = tsiSaveAs.Visible = tssbSave.Visible = false;
                tsiPrintConstruction.Visible = tsiExport.Visible = false;
                tsiSeparator2.Visible = false;
                SetFormTitle(ZENTEFEN.ELoc.Get("DBModule.Materials", "Baustoffe"));
                // On first use the wait window is shown, since the dbm2 access below builds the
                // module; later clicks only refresh its grid. Example: form Left 100, Width 1000
                // and wait width 200 give Left 500.
                if (_dbm2 == null)
                {
                    waitWindow.Left = dbModule.Left + (dbModule.Width - waitWindow.Width) / 2;
                    waitWindow.Top = dbModule.Top + (dbModule.Height - waitWindow.Height) / 2;
                    waitWindow.Show();
                }
                else
                    dbm2.RefreshDataGrid(true);
                // Lets the wait window paint before the module is built.
                System.Windows.Forms.Application.DoEvents();

                dbm2.mainPanel.Visible = true;
                dbModule.mainPanel.Visible = false;
                if (_eem != null)
                    _eem.mainPanel.Visible = false;
                if(waitWindow.Visible)
                    waitWindow.Hide();
                SetHelpTopic(null, "databasewindow.htm");
                RefreshOutputButtonState();
            }
        }

        private static void tsiConstructions_Click(object sender, EventArgs e)
        {
            if (!(tsiConstructions as ToolStripButton).Checked || isInitializing)
            {
                (tsiConstructions as ToolStripButton).Checked = true;
                (tsiMaterials as ToolStripButton).Checked = false;
                (tsiEEM as ToolStripButton).Checked = false;
                SetTsiPrintProjectVisible(false);
                tsiNew.Visible = tsiOpen.Visible
                    = tsiSaveAs.Visible = tssbSave.Visible = false;
                // Falls back to the Print item when the current default output item is not
                // visible.
                if(!(tsiPrintConstruction.DefaultItem.Visible))
                    SetOutputMode(tsiPrintConstr);
                tsiExport.Visible = true;
                AdjustOutputButtonConstructions();
                SetFormTitle(ZENTEFEN.ELoc.Get("DBModule.Constructions", "Konstruktionen"));
                // A start file shows the wait window once; clearing initialFile keeps later clicks
                // from showing it.
                if (initialFile != null)
                {
                    waitWindow.Left = dbModule.Left + (dbModule.Width - waitWindow.Width) / 2;
                    waitWindow.Top = dbModule.Top + (dbModule.Height - waitWindow.Height) / 2;
                    waitWindow.Show();
                    initialFile = null;
                }
                System.Windows.Forms.Application.DoEvents();

                dbModule.mainPanel.Visible = true;
                if (_dbm2 != null)
                    _dbm2.mainPanel.Visible = false;
                if (_eem != null)
                    _eem.mainPanel.Visible = false;
                // Each activation resets Rsi to 0.13, Rse to 0.04 and the Glaser norm, replacing
                // the norm chosen in InitApplication.
                ZENTEFEN.Database.DBModule.Rsi = 0.13;
                ZENTEFEN.Database.DBModule.Rse = 0.04;
                ZENTEFEN.Database.DBModuleSettings.GlaserNorm = ZENTEFEN.Database.GlaserNorm.DIN_4108_3_2001_08_with_ISO13788_2000_05;
                SetHelpTopic(null, "databasewindow.htm");
                RefreshOutputButtonState();

                // The grid is refreshed before the wait window is hidden, so the window stays up
                // while data loads.
                dbModule.RefreshDataGrid(true);
                if(waitWindow.Visible)
                    waitWindow.Hide();

            }
            // Raised on every click after initialization, including clicks on an already active
            // constructions button.
            if(!isInitializing)
                OnConstructionsButtonClicked();
        }

        /// <summary>
        /// Assigned only when additionalHelpUrl is not empty; otherwise it stays null.
        /// </summary>
        private static ToolStripButton tsiHelpUrl;
    }
}
