/*
 * Hosts the reporting dialogs for an outside caller. Each Open method takes or creates a
 * ReportingApiProjectData and copies directory defaults plus the report type's name and footer
 * into its ReportingSettings. It then wires the report type's virtual methods into a
 * ReportingFunctions set and shows the dialog modally, restoring and saving window placement
 * through the shared persistency object. Afterwards it copies the user-chosen directories and
 * header font style back into the project data. The string overloads wrap the same path in XML
 * conversion. Settings read in the constructor are written back by Close, which must come after
 * the last dialog call because it nulls persistency.
 */
using System.Windows.Forms;
using ZENTEFEN.UI;
using ZENTEFEN.Reporting;
using System.Drawing;
using ZENTEFEN.Persistency;

namespace ZENTEFEN.Reporting
{
  /// <summary>
  /// Hauptklasse für das Reporting-API
  /// </summary>
  public class ReportingApi
  {
    /// <summary>
    /// Read only in the constructor, so a different file name must be assigned before the instance
    /// is created.
    /// </summary>
    public static string ConfigFile = "reporting_settings.config";

    /// <summary>
    /// These process-wide defaults act as fallbacks: the first two apply only when the project data
    /// holds null, the last two whenever the settings value is null or empty.
    /// </summary>
    public static string wordvorlagenDir = "";
    public static string reportGeneratorDir = "";
    public static string printProfilesDir = "";
    public static string projectsDir = "";

    /// <summary>
    /// One store per instance, loaded by the constructor and written once by Close; both dialogs
    /// use it for window placement and directory persistence.
    /// </summary>
    PersistencyNonStatic persistency = new PersistencyNonStatic(false);

    public ReportingApi()
    {
      // Global fonts are set here, before any dialog is built, so dialogs created later pick them
      // up.
      ESettings.defFont = SystemFonts.DefaultFont;
      ESettings.dialogFont = SystemFonts.DialogFont;
      persistency.ConfigFile = ConfigFile;
      persistency.ReadSettings();
    }

    /// <summary>
    /// The finalizer runs Close so settings are still written if the caller never closed
    /// explicitly.
    /// </summary>
    ~ReportingApi()
    {
      Close();
    }

    public void Close()
    {
      // Close nulls persistency after writing, so a second call from the finalizer does nothing.
      if (persistency != null)
      {
        persistency.WriteSettings();
        persistency = null;
      }
    }

    /// <summary>
    /// A null argument is replaced by fresh data; otherwise the passed object itself is filled in
    /// and returned.
    /// </summary>
    public ReportingApiProjectData OpenOutputDlg(ReportingApiType reportType, ReportingApiProjectData apiProjectData)
    {
      if (apiProjectData == null)
      {
        apiProjectData = new ReportingApiProjectData();
      }

      // ReportingSettings initialisieren
      InitReportingSettings(reportType, apiProjectData);

      // Parameter für Excel/Word-Report
      reportType.ReportingPrintFlags = apiProjectData.printFlags;

      ReportingFunctions<ReportingApiType, DummyVariantType> reportingFunctions = BuildReportingFunctions(reportType);
      var dlg = new DlgOutput<ReportingApiType, DummyVariantType>(reportType, apiProjectData.reportingSettings, reportingFunctions, apiProjectData.printFlags);
      InitScaling(apiProjectData.reportingSettings, dlg);
      dlg.buttonSelectFormatvorlage.Visible = false;
      dlg.StartPosition = FormStartPosition.CenterParent;
      // RestoreForm runs before ShowDialog so the stored placement takes effect, and SaveForm uses
      // the same key afterwards.
      persistency.RestoreForm(dlg, "DlgOutput", FormWindowState.Normal);
      dlg.ShowDialog();
      persistency.SaveForm(dlg, "DlgOutput");

      // The copy-back runs however the dialog was closed, so directory changes are kept even on
      // cancel.
      SaveReportingSettings(apiProjectData);

      return apiProjectData;
    }

    public ReportingApiProjectData OpenGeneratorDlg(ReportingApiType reportType, ReportingApiProjectData rapiPersistentData)
    {
      if (rapiPersistentData == null)
      {
        rapiPersistentData = new ReportingApiProjectData();
      }

      // ReportingSettings initialisieren
      InitReportingSettings(reportType, rapiPersistentData);

      // Parameter für Excel/Word-Report
      reportType.ReportingPrintFlags = rapiPersistentData.printFlags;

      ReportingFunctions<ReportingApiType, DummyVariantType> reportingFunctions = BuildReportingFunctions(reportType);

      using (var dlg = new DlgConsultingReport2<ReportingApiType, DummyVariantType>(rapiPersistentData.reportingSettings, reportingFunctions, rapiPersistentData.consultingReport))
      {
        InitScaling(rapiPersistentData.reportingSettings, dlg);
        // Manual start position keeps the location applied by RestoreForm instead of letting
        // Windows Forms recenter the dialog.
        dlg.StartPosition = FormStartPosition.Manual;
        persistency.RestoreForm(dlg, "DlgConsultingReport", FormWindowState.Normal);

        // The consulting report object from the project data is bound to the form, with a handler
        // that ignores modifications.
        dlg.Eform.SetBindingObject(rapiPersistentData.consultingReport, null, ModalObjectModifiedHandler, true);
        dlg.ShowDialog();
        persistency.SaveForm(dlg, "DlgConsultingReport");
      }

      SaveReportingSettings(rapiPersistentData);

      return rapiPersistentData;
    }

    private void ModalObjectModifiedHandler(ZENTEFEN.PDM.EObject eobj, ZENTEFEN.UI.Frontend.ObjectModifiedArgs args)
    { }
    #region Support-Methoden
    /// <summary>
    /// The document name and footer are overwritten on every call. The directory objects are
    /// created only while still null, so a reused settings object keeps its first ones. For the
    /// directories, the project-data value wins over the static default; if both the project value
    /// and wordvorlagenDir are null, the persistent name starts from null.
    /// </summary>
    private void InitReportingSettings(ReportingApiType reportType, ReportingApiProjectData rapiPersistentData)
    {
      ReportingSettings<DummyVariantType> reportingSettings = rapiPersistentData.reportingSettings;

      reportingSettings.documentName = reportType.GetDocumentName();
      reportingSettings.footerText = reportType.GetFooterText();

      if (reportingSettings.WordvorlagenDir == null)
      {
        reportingSettings.WordvorlagenDir = new PersistentDirectoryName(rapiPersistentData.wordvorlagenDir ?? wordvorlagenDir, "reporting_api.wordvorlagenDir", persistency, "");
      }

      if (reportingSettings.reportGeneratorDir == null)
      {
        reportingSettings.reportGeneratorDir = new PersistentDirectoryName(rapiPersistentData.reportGeneratorDir ?? reportGeneratorDir, "reporting_api.reportGeneratorDir", persistency, "");
      }

      // The stored int round-trips with the cast in SaveReportingSettings.
      reportingSettings.wordHeaderFontStyle = (FontStyle)rapiPersistentData.wordHeaderFontStyle;

      if (string.IsNullOrEmpty(reportingSettings.printProfilesDir))
      {
        reportingSettings.printProfilesDir = printProfilesDir;
      }

      if (string.IsNullOrEmpty(reportingSettings.projectsDir))
      {
        reportingSettings.projectsDir = projectsDir;
      }

      if (reportingSettings.CurrentVariant == null)
      {
        reportingSettings.CurrentVariant = new DummyVariantType();
      }
    }

    /// <summary>
    /// This depends on InitReportingSettings having created both directory objects earlier in the
    /// same Open call.
    /// </summary>
    private void SaveReportingSettings(ReportingApiProjectData rapiPersistentData)
    {
      ReportingSettings<DummyVariantType> reportingSettings = rapiPersistentData.reportingSettings;
      rapiPersistentData.wordvorlagenDir = reportingSettings.WordvorlagenDir.UserValue;
      rapiPersistentData.reportGeneratorDir = reportingSettings.reportGeneratorDir.UserValue;
      rapiPersistentData.wordHeaderFontStyle = (int)reportingSettings.wordHeaderFontStyle;
    }

    /// <summary>
    /// The factor is the dialog's current autoscale height divided by 13. A height of 13 gives 1.0
    /// and small icons, 24 gives about 1.85 and medium icons, and 26 gives 2.0 and large icons.
    /// IconSize is static, so it affects every tree list in the process.
    /// </summary>
    private static void InitScaling(ReportingSettings<DummyVariantType> reportingSettings, Form dlg)
    {
      double autoScaleFactor = dlg.CurrentAutoScaleDimensions.Height / 13;
      reportingSettings.savedAutoScaleFactor = autoScaleFactor;

      if (autoScaleFactor < 1.5)
        GlacialComponents.Controls.GlacialTreeList.GlacialTreeList.IconSize = GlacialComponents.Controls.GlacialTreeList.GlacialTreeList.IconSizes.small;
      else
        if (autoScaleFactor < 1.9)
        GlacialComponents.Controls.GlacialTreeList.GlacialTreeList.IconSize = GlacialComponents.Controls.GlacialTreeList.GlacialTreeList.IconSizes.medium;
      else
        GlacialComponents.Controls.GlacialTreeList.GlacialTreeList.IconSize = GlacialComponents.Controls.GlacialTreeList.GlacialTreeList.IconSizes.large;
    }
    #endregion Support-Methoden
    #region Interop-Schicht
    /// <summary>
    /// Null, empty or whitespace-only XML counts as no data, so the dialog starts from fresh
    /// project data.
    /// </summary>
    public string OpenOutputDlg(ReportingApiType reportType, string persistentDataXml)
    {
      ReportingApiProjectData reportingApiProjectData = string.IsNullOrWhiteSpace(persistentDataXml) ? null : ReportingApiProjectData.FromXml(persistentDataXml);
      return ReportingApiProjectData.ToXml(OpenOutputDlg(reportType, reportingApiProjectData));
    }

    public string OpenGeneratorDlg(ReportingApiType reportType, string xmlDataIn)
    {
      ReportingApiProjectData reportingApiProjectData = string.IsNullOrWhiteSpace(xmlDataIn) ? null : ReportingApiProjectData.FromXml(xmlDataIn);
      return ReportingApiProjectData.ToXml(OpenGeneratorDlg(reportType, reportingApiProjectData));
    }

    /// <summary>
    /// Most delegates forward to the report type's virtual methods. GetCurrentVariant always yields
    /// null, and SaveReportingSettingsToProject reports success without storing anything.
    /// </summary>
    private ReportingFunctions<ReportingApiType, DummyVariantType> BuildReportingFunctions(ReportingApiType reportType)
    {
      return new ReportingFunctions<ReportingApiType, DummyVariantType>
      {
        GetCurrentVariant = () => null,

        ParameterizeGroup = (group, id, printParameters) => reportType.ParameterizeGroup(group, id, printParameters),

        ParameterizeItem = (item, id, printParameters) => reportType.ParameterizeItem(item, id, printParameters),

        SaveReportingSettingsToProject = (rs) => { return true; },

        GetParameterColumn2 = (para) => { return reportType.GetParameterColumn2(para); },

        MakeWordReportSupplier = (suppress, adhocmode) => { return reportType.MakeWordReportSupplier(suppress, adhocmode); },

        GetVariantList = () => { return reportType.GetVariantList(); },

        MergeModuleParameterList = (mod, strList, mergewithOld) => reportType.MergeModuleParameterList(mod, strList, mergewithOld),

      };
    }
    #endregion Interop-Schicht
  }
}
