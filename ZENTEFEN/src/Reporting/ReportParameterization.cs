/*
 * Holds report configuration and the hooks a host application plugs into the reporting code.
 * ReportingSettings keeps output options, header, logo, Word template and page-margin values for
 * print and Word output, plus a nested PersistencySettings with a second set of header, logo,
 * template and margin values that CopyPersistencySettingsToProjectSettings pulls into the main
 * fields. AreEqual compares two settings objects on those layout fields and the print-flags
 * profile. ReportingFunctions is a set of delegates, mostly with inert defaults, so a host
 * replaces only the callbacks it needs. PrintParameters bundles section bitmaps and enable flags,
 * both typed by empty base classes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using ZENTEFEN.UI;
using ZENTEFEN.PDM;
using System.Reflection;
using SyberiaConsultingReport = ZENTEFEN.Reporting.EpassConsultingReport;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Empty base type; GetEnableFlags returns a fresh instance of it by default, and
    /// PrintParameters carries it.
    /// </summary>
    public class EnableFlagsBase
    {
    }

    public class SectionBitmapsBase
    {
    }

    /// <summary>
    /// Passed as the last argument of ParameterizeGroup and ParameterizeItem, together with a
    /// string.
    /// </summary>
    public class PrintParameters
    {
        public SectionBitmapsBase sectionBitmaps;
        public EnableFlagsBase enableFlags;
    }

    /// <summary>
    /// Marked Serializable, so fields tagged NonSerialized below are left out of serialization and
    /// come back at their default values.
    /// </summary>
    [Serializable]
    public class ReportingSettings<VariantType> : ZENTEFEN.PDM.EObject where VariantType : ZENTEFEN.PDM.EObject
    {
        public bool canDetailedOutput;
        public bool canExcel;
        public bool canPdf;
        /// <summary>
        /// canDocx starts true, while the other output flags start false.
        /// </summary>
        public bool canDocx = true;
        public bool isDebug;
        public bool showOptionsInPrintDialog;
        public bool setProjectModifiedPending;
        public string documentName;
        /// <summary>
        /// Runtime reference to the variant being reported on; it is not serialized with the
        /// settings.
        /// </summary>
        [NonSerialized]
        public VariantType CurrentVariant;

        public string printProfilesDir;
        public string projectsDir;
        public double savedAutoScaleFactor;
        public bool dontCloseAfterPreview;
        public string previewPrinter;
        public bool docxNameWithVariant;
        public bool docxNameWithTime;

        public string footerText;
        public string titlePageHeadline;
        public double headerHeight;
        public string headerRTF;
        public bool useHeaderLogo;
        public SyberiaPicture headerLogo;
        public bool headerLogoUseWidth;
        public double headerLogoWidth;
        public double headerLogoHeight;
        public string wordTemplateFile;
        public string wordIntroFile;
        public string wordOutroFile;
        public bool wordHeaderAndFooterFromTemplate;
        /// <summary>
        /// Backing text for wordHeaderText, used by that property only while wordHeaderUseHeaderRTF
        /// is false.
        /// </summary>
        public string wordHeaderTextInternal;
        public bool wordHeaderUseHeaderRTF;
        public bool wordHeaderUseLogo;
        public string wordHeaderFontName;
        public float wordHeaderSizeInPt;
        /// <summary>
        /// Not serialized, yet AreEqual still compares it.
        /// </summary>
        [NonSerialized]
        public FontStyle wordHeaderFontStyle;
        [NonSerialized]
        public PersistentDirectoryName WordvorlagenDir;
        [NonSerialized]
        public PersistentDirectoryName reportGeneratorDir;
        public double printPageMarginLeft;
        public double printPageMarginRight;
        public double printPageMarginTop;
        public double printPageMarginBottom;
        public double wordPageMarginLeft;
        public double wordPageMarginRight;
        public double wordPageMarginTop;
        public double wordPageMarginBottom;
        public string printFlagsProfileName;
        public bool printFlagsProfileModified;

        /// <summary>
        /// While wordHeaderUseHeaderRTF is true, the getter loads headerRTF into a throwaway
        /// RichTextBox and returns its plain text, so formatting is dropped and a new control is
        /// built on every read. In that mode the setter does nothing, so assigned text is
        /// discarded.
        /// </summary>
        public String wordHeaderText
        {
            get
            {
                if (wordHeaderUseHeaderRTF)
                {
                    using (RichTextBox rt = new RichTextBox())
                    {
                        rt.Rtf = headerRTF;
                        return rt.Text;
                    }
                }
                else
                    return wordHeaderTextInternal;
            }
            set
            {
                if (!wordHeaderUseHeaderRTF)
                    wordHeaderTextInternal = value;
            }
        }

        /// <summary>
        /// Overwrites the title, header, logo, print-margin, Word template and Word-margin fields
        /// with the values in persistencySettings. wordHeaderTextInternal is assigned directly
        /// rather than through wordHeaderText, so the stored text is kept even when
        /// wordHeaderUseHeaderRTF is on. Output flags, directories, the printFlagsProfile fields
        /// and wordHeaderFontStyle are not changed.
        /// </summary>
        public void CopyPersistencySettingsToProjectSettings(bool forWord)
        {
            headerRTF = persistencySettings.headerRTF;
            headerHeight = persistencySettings.headerHeight;
            useHeaderLogo = persistencySettings.useHeaderLogo;
            headerLogoUseWidth = persistencySettings.headerLogoUseWidth;
            headerLogoHeight = persistencySettings.headerLogoHeight;
            headerLogoWidth = persistencySettings.headerLogoWidth;
            titlePageHeadline = persistencySettings.titlePageHeadline;
            headerLogo = persistencySettings.headerLogo;
            printPageMarginLeft = persistencySettings.printPageMarginLeft;
            printPageMarginRight = persistencySettings.printPageMarginRight;
            printPageMarginTop = persistencySettings.printPageMarginTop;
            printPageMarginBottom = persistencySettings.printPageMarginBottom;

            wordTemplateFile = persistencySettings.wordTemplateFile;
            wordIntroFile = persistencySettings.wordIntroFile;
            wordOutroFile = persistencySettings.wordOutroFile;
            wordHeaderAndFooterFromTemplate = persistencySettings.wordHeaderAndFooterFromTemplate;
            wordHeaderTextInternal = persistencySettings.wordHeaderText;
            wordHeaderUseHeaderRTF = persistencySettings.wordHeaderUseHeaderRTF;
            wordHeaderUseLogo = persistencySettings.wordHeaderUseLogo;
            wordHeaderFontName = persistencySettings.wordHeaderFontName;
            wordHeaderSizeInPt = persistencySettings.wordHeaderSizeInPt;
            wordPageMarginLeft = persistencySettings.wordPageMarginLeft;
            wordPageMarginRight = persistencySettings.wordPageMarginRight;
            wordPageMarginTop = persistencySettings.wordPageMarginTop;
            wordPageMarginBottom = persistencySettings.wordPageMarginBottom;
        }

        /// <summary>
        /// Second copy of the header, logo, Word and margin values, read by
        /// CopyPersistencySettingsToProjectSettings.
        /// </summary>
        public class PersistencySettings
        {
            public string titlePageHeadline;
            public double headerHeight;
            public string headerRTF;
            public bool useHeaderLogo;
            public SyberiaPicture headerLogo;
            public bool headerLogoUseWidth;
            public double headerLogoWidth;
            public double headerLogoHeight;
            public string wordTemplateFile;
            public string wordIntroFile;
            public string wordOutroFile;
            public bool wordHeaderAndFooterFromTemplate;
            public string wordHeaderText;
            public bool wordHeaderUseHeaderRTF;
            public bool wordHeaderUseLogo;
            public string wordHeaderFontName;
            public float wordHeaderSizeInPt;
            [NonSerialized]
            public FontStyle wordHeaderFontStyle;
            public double printPageMarginLeft;
            public double printPageMarginRight;
            public double printPageMarginTop;
            public double printPageMarginBottom;
            public double wordPageMarginLeft;
            public double wordPageMarginRight;
            public double wordPageMarginTop;
            public double wordPageMarginBottom;
        }

        /// <summary>
        /// Not serialized. It starts as an empty instance, so copying from it before it is filled
        /// sets strings to null, numbers to zero and flags to false.
        /// </summary>
        [NonSerialized]
        public PersistencySettings persistencySettings = new PersistencySettings();

        /// <summary>
        /// Value comparison of the layout and print-flags fields of two settings objects.
        /// </summary>
        public static bool AreEqual(ReportingSettings<VariantType> a, ReportingSettings<VariantType> b)
        {
            // Two nulls count as equal, and exactly one null counts as unequal.
            if (a == null || b == null)
                return a == b;
            // Each comparison is folded into ret with &=, so every field is evaluated even after a
            // mismatch. Output flags such as canPdf, documentName, the directories and
            // CurrentVariant are not compared.
            bool ret = a.titlePageHeadline == b.titlePageHeadline;
            ret &= a.headerHeight == b.headerHeight;
            ret &= a.headerRTF == b.headerRTF;
            ret &= a.useHeaderLogo == b.useHeaderLogo;
            ret &= a.headerLogoUseWidth == b.headerLogoUseWidth;
            ret &= a.headerLogoWidth == b.headerLogoWidth;
            ret &= a.headerLogoHeight == b.headerLogoHeight;
            // Logos are compared by origFilePath only, so two picture objects loaded from the same
            // file count as equal. A null logo matches only another null logo.
            if (a.headerLogo == null || b.headerLogo == null)
                ret &= a.headerLogo == b.headerLogo;
            else
                ret &= a.headerLogo.origFilePath == b.headerLogo.origFilePath;
            ret &= a.wordTemplateFile == b.wordTemplateFile;
            ret &= a.wordIntroFile == b.wordIntroFile;
            ret &= a.wordOutroFile == b.wordOutroFile;
            ret &= a.wordHeaderAndFooterFromTemplate == b.wordHeaderAndFooterFromTemplate;
            // This goes through the wordHeaderText property, so in RTF mode it compares the plain
            // text extracted from headerRTF rather than wordHeaderTextInternal.
            ret &= a.wordHeaderText == b.wordHeaderText;
            ret &= a.wordHeaderUseHeaderRTF == b.wordHeaderUseHeaderRTF;
            ret &= a.wordHeaderUseLogo == b.wordHeaderUseLogo;
            ret &= a.wordHeaderFontName == b.wordHeaderFontName;
            ret &= a.wordHeaderSizeInPt == b.wordHeaderSizeInPt;
            ret &= a.wordHeaderFontStyle == b.wordHeaderFontStyle;
            // Margins and sizes are compared with exact ==, so values that differ only by rounding
            // count as different.
            ret &= a.printPageMarginLeft == b.printPageMarginLeft;
            ret &= a.printPageMarginRight == b.printPageMarginRight;
            ret &= a.printPageMarginTop == b.printPageMarginTop;
            ret &= a.printPageMarginBottom == b.printPageMarginBottom;
            ret &= a.wordPageMarginLeft == b.wordPageMarginLeft;
            ret &= a.wordPageMarginRight == b.wordPageMarginRight;
            ret &= a.wordPageMarginTop == b.wordPageMarginTop;
            ret &= a.wordPageMarginBottom == b.wordPageMarginBottom;
            ret &= a.printFlagsProfileName == b.printFlagsProfileName;
            ret &= a.printFlagsProfileModified == b.printFlagsProfileModified;
            return ret;
        }
    }

    /// <summary>
    /// Callback table the reporting code calls instead of reaching into the host. Each delegate can
    /// be replaced by the application.
    /// </summary>
    public class ReportingFunctions<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : ZENTEFEN.PDM.EObject
    { 
        /// <summary>
        /// ParameterizeGroup, ParameterizeItem and LoadDlgDetailed have no default and stay null
        /// until assigned, so invoking them unassigned throws NullReferenceException.
        /// </summary>
        public Action<RGroup2015<ReportType, VariantType>, String, PrintParameters> ParameterizeGroup;
        public Action<RItem2015<ReportType, VariantType>, String, PrintParameters> ParameterizeItem;
        public Func<bool> LoadDlgDetailed;
        /// <summary>
        /// By default this creates a plain ReportingPrintFlags.
        /// </summary>
        public Func<ReportingPrintFlags> MakeNewReportingPrintFlags = () => { return new ReportingPrintFlags(); };
        public Action<String> ShowMessageBox = (String msg) => { MessageBox.Show(msg); };
        public Action<String, String> ShowMessageBox2 = (String msg, String title) => { MessageBox.Show(msg, title); };
        /// <summary>
        /// The default ignores the token and shows only the message.
        /// </summary>
        public Action<String, String> ShowHint = (String token, String msg) => { MessageBox.Show(msg); };
        /// <summary>
        /// The default sets the Cursor of the given control, so it needs a non-null control.
        /// </summary>
        public Action<bool, Control> SetWaitCursor = (bool on, Control form) => { form.Cursor = on ? Cursors.WaitCursor : Cursors.Default; };
        public Action CheckDate = () => { };
        /// <summary>
        /// Both path converters return their input unchanged by default.
        /// </summary>
        public Func<String, String> MakeAbsolutePath = (String path) => { return path; };
        public Func<String, String> MakeTokenizedPath = (String path) => { return path; };
        /// <summary>
        /// The default ignores its argument and returns a new empty EnableFlagsBase.
        /// </summary>
        public Func<ReportingPrintFlags, EnableFlagsBase > GetEnableFlags = (ReportingPrintFlags rpf) => { return new EnableFlagsBase(); };
        /// <summary>
        /// VariantType derives from EObject, a class, so the default returns null.
        /// </summary>
        public Func<VariantType> GetCurrentVariant = () => { return default(VariantType); };
        public Action<string> ShowSettingsDialog = (string v) => { };
        /// <summary>
        /// The default saves nothing and reports failure by returning false.
        /// </summary>
        public Func<ReportingSettings<VariantType>, bool> SaveReportingSettingsToProject = (ReportingSettings<VariantType> v) => { return false; };
        public Func<SyberiaConsultingReport.Parameter, bool> ParameterHasVariant = (SyberiaConsultingReport.Parameter para) => { return false; };
        /// <summary>
        /// These defaults return null, so callers that keep the defaults get null lists and no Word
        /// report supplier.
        /// </summary>
        public Func<SyberiaConsultingReport.Parameter, List<ESelectChoice>> GetParameterColumn2 = (SyberiaConsultingReport.Parameter para) => { return null; };
        public Func<bool, bool, IWordReportSupplier> MakeWordReportSupplier = (bool b1, bool b2) => { return null; };
        public Func<List<ESelectChoice>> GetVariantList = () => { return null; };
        /// <summary>
        /// The default merges nothing and leaves the module and list unchanged.
        /// </summary>
        public Action<SyberiaConsultingReport.Module, List<string[]>, bool> MergeModuleParameterList = (SyberiaConsultingReport.Module module, List<string[]> strList, bool mergewithOld) => { };
    }
}
