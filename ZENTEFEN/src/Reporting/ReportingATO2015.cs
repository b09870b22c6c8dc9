using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Grundklasse für die Berichtsarten
    /// kapselt alle Berichtsarten-spezifischen Zugriffe
    /// </summary>
    public abstract class ReportTypeBase
    {
        private Reporting reporting;
        private ReportingPrintFlags reportingPrintFlags;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportingPrintFlags">reportingPrintFlags</param>
        public ReportTypeBase(ReportingPrintFlags reportingPrintFlags)
        {
            // A null argument is replaced by an empty flag set, so later GetInt and GetBool calls
            // need no null check on the flags themselves.
            this.reportingPrintFlags = reportingPrintFlags ?? new ReportingPrintFlags();
        }

        /// <summary>
        /// Reporting-Objekt für den Bericht
        /// </summary>
        public Reporting Reporting
        {
            get { return reporting; }
            set { reporting = value; }
        }

        /// <summary>
        /// Liste der ReportingPrintFlags des Berichts
        /// </summary>
        public ReportingPrintFlags ReportingPrintFlags
        {
            get { return reportingPrintFlags; }
            set { reportingPrintFlags = value; }
        }

        public void Init()
        {
            // Reporting must exist before InitFromPrintFlags runs, because that method writes
            // directly into it.
            Reporting = new Reporting();
            InitFromPrintFlags();
        }

        /// <summary>
        /// liefert Baum der Berichtssegmente für die konkrete Berichtsart
        /// </summary>
        /// <param name="filename">Dateiname für die Baum-Ausgabe</param>
        /// <returns>unsichtbaren Wurzelknoten für den konkreten Bericht</returns>
        public virtual StringTreeNode GetRootNode2015(string filename = null)
        {
            return new StringTreeNode();
        }

        /// <summary>
        /// liefert Sammlung mit den Bitmaps für die Segmente im Baum
        /// </summary>
        /// <returns>Sammlung der Bitmaps</returns>
        public virtual SectionBitmapsBase GetSectionBitmaps()
        {
            return new SectionBitmapsBase();
        }

        /// <summary>
        /// Initialisierung von Reporting mit Parametern aus PrintFlags (Startseite und NewPage für Sections und Headline1)
        /// </summary>
        public virtual void InitFromPrintFlags()
        {
            // The start page is clamped to at least 1. A stored 0 or a negative value starts
            // numbering at 1.
            Reporting.FirstPageNumber = System.Math.Max(1, ReportingPrintFlags.GetInt("general.iStartPage"));

            // These flags are phrased as "No...", so a false flag means a new page is started.
            Reporting.NewPageForSections = !ReportingPrintFlags.GetBool("general.bNoNewPageForSections");
            Reporting.NewPageForHeadline1 = !ReportingPrintFlags.GetBool("general.bNoNewPageForHeadline1");
        }
    }

    /// <summary>
    /// Hauptklasse für die Berichtserstellung
    /// DoReport(Variant,string) - baut aus dem Baum der Berichtsart ein Bericht-Objekt
    /// InitRootGroup() - liefert RootGroup2015 für Bericht-Objekt
    /// GenerateReport() - erzeugt den Bericht und liefert ihn zurück
    /// </summary>
    /// <typeparam name="ReportType">Berichtsart</typeparam>
    /// <typeparam name="VariantType">abgeleitet von EObject</typeparam>
    public class ReportProcessor<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : EObject
    {
        // Wurzelknoten für Berichtserstellung
        public RGroup2015<ReportType, VariantType> RootGroup2015;
        private ReportType reportType; // Berichtsart
        private ReportingSettings<VariantType> reportingSettings; // Einstellungen für Berichtserstellung (Kopfzeilen-Grafik)
        private ReportingFunctions<ReportType, VariantType> reportingFunctions; // Funktionen für Berichtserstellung (Aktuelle Variante, GetEnableFlags, ParameterizeGroup, ParameterizeItem)
        private ReportingPrintFlags reportingPrintFlags; // ReportingPrintFlags für Berichtserstellung
        private Reporting reporting; // Bericht-Objekt

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportType">Berichtsart</param>
        /// <param name="reportingPrintFlags">Einstellungen aus Berichtserstellungs-Dialog</param>
        /// <param name="reportingSettings">Einstellungen für Berichtserstellung (Kopfzeilen-Grafik)</param>
        /// <param name="reportingFunctions">Funktionen für Berichtserstellung (Aktuelle Variante, GetEnableFlags, ParameterizeGroup, ParameterizeItem)</param>
        public ReportProcessor(ReportType reportType, ReportingPrintFlags reportingPrintFlags, ReportingSettings<VariantType> reportingSettings, ReportingFunctions<ReportType, VariantType> reportingFunctions)
        {
            this.reportType = reportType;
            this.reportingPrintFlags = reportingPrintFlags;
            this.reportingSettings = reportingSettings;
            this.reportingFunctions = reportingFunctions;

            // DefaultVariant is static, so every processor with the same ReportType and
            // VariantType shares it. The most recently constructed processor decides which variant
            // option checks fall back to when they are given none.
            RItemOrGroupOrOption2015<ReportType, VariantType>.DefaultVariant = reportingFunctions.GetCurrentVariant();
        }

        /// <summary>
        /// Liste der ReportingPrintFlags des Berichts
        /// </summary>
        public ReportingPrintFlags ReportingPrintFlags
        {
            get { return reportingPrintFlags; }
            set { reportingPrintFlags = value; }
        }

        /// <summary>
        /// Bericht-Objekt für den Bericht
        /// </summary>
        public Reporting Reporting
        {
            get { return reporting; }
            set
            {
                reporting = value;
                if (reportType != null)
                {
                    // sie müssen im PropertySetter gesetzt werden, da sonst die reportType von der Berichts-Klasse nicht bekannt ist!
                    reportType.Reporting = reporting;
                }
            }
        }

        /// <summary>
        /// Reporting-Objekt instanziieren + Berichtsart-Objekt aus PrintFlags initialisieren
        /// </summary>
        public void Init()
        {
            Reporting = new Reporting(); // Zuweisung über die Property, da darin auch das Reporting der Berichtsart gesetzt wird
            if (reportType != null)
            {
                reportType.InitFromPrintFlags();
            }
        }

        /// <summary>
        /// erstellt den Bericht für die Variante aus dem Baum der Berichtsart
        /// </summary>
        /// <param name="variant">Variante</param>
        /// <param name="footerText">Text für die Fußzeile</param>
        public void DoReport(VariantType variant, string footerText)
        {
            if (variant == null)
            {
                return;
            }

            // Init runs on every call, so each DoReport writes into a fresh Reporting object. The
            // report type receives that same object through the property setter. Header and footer
            // settings must come after this step, or they would land on the discarded object.
            Init();

            InitRootGroup3(reportingFunctions.GetEnableFlags(ReportingPrintFlags), reportType.GetRootNode2015(), reportType.GetSectionBitmaps());

            // Page header and footer
            if (ReportingPrintFlags.GetBool("general.bWithHeaderAndFooter"))
            {
                SetHeaderFooter(variant, footerText);
            }

            // The root group itself is never tested for enabled state or print flags, and its
            // PrintBeforeChildren and PrintAfterChildren are never called. Only its children are
            // walked.
            foreach (var nextSectionItem in RootGroup2015.Children)
            {
                DoReportRekursion2015(variant, nextSectionItem);
            }
        }

        private void SetHeaderFooter(VariantType variant, string footerText)
        {
            // Reporting
            Reporting.PrintHeaderFooterOnFirstPage = !ReportingPrintFlags.GetBool("titlePage");
            Reporting.PrintPageHeader = true;
            Reporting.PrintPageFooter = true;
            Reporting.PageHeaderText = new RpContentText(reportingSettings.headerRTF, true);
            // Scales the setting by 10 into millimetres. For example, a headerHeight of 2.5 gives
            // 25.
            Reporting.PageHeaderHeight = reportingSettings.headerHeight * 10d; // using mm as internal scale

            // The logo is used only when it is switched on, present and actually holds a picture.
            // Otherwise no page-header logo is set.
            if (reportingSettings.useHeaderLogo && (reportingSettings.headerLogo != null) &&
                reportingSettings.headerLogo.HasPicture)
            {
                Image logo = reportingSettings.headerLogo.MakeImage("Logo für Kopfzeile");


                if (reportingSettings.headerLogoUseWidth) // Breite übernehmen
                {
                    // Only the width is passed, and RpImageSizeType.Width says which dimension
                    // applies. The scaled value is truncated, so 3.75 becomes 37.
                    Reporting.PageHeaderLogo = new RpContentImage(logo, (int) (10d * reportingSettings.headerLogoWidth),
                        0d, RpImageSizeType.Width);
                }
                else // Höhe übernehmen
                {
                    // Only the height is passed here, scaled and truncated the same way as the
                    // width.
                    Reporting.PageHeaderLogo = new RpContentImage(logo, 0d,
                        (int) (10d * reportingSettings.headerLogoHeight), RpImageSizeType.Height);
                }
            }

            Reporting.PageFooterTextLeft = new RpContentText(footerText, false);
        }

        /// <summary>
        /// rekursive Methode: druckt Items, deren PrintFlag gesetzt ist und die aktiv sind,
        /// sowie Gruppen mit ihren Kindern
        /// </summary>
        /// <param name="variant">Variante</param>
        /// <param name="rItemOrGroup">Item oder Gruppe</param>
        private void DoReportRekursion2015(VariantType variant, RItemOrGroupOrOption2015<ReportType, VariantType> rItemOrGroup)
        {
            // RItem2015 and RGroup2015 are sealed sibling classes, so at most one of these two
            // branches runs. Options, and nodes of any other type, match neither and are skipped
            // silently.
            if (rItemOrGroup is RItem2015<ReportType, VariantType>)
            {
                var rItem2015 = (RItem2015<ReportType, VariantType>) rItemOrGroup;
                // An item prints only when all four checks pass. IsPrintFlagSet is false for an
                // empty flag name, so an item without a PrintFlagName never prints.
                if (rItem2015.IsPrintFlagSet(ReportingPrintFlags) && rItem2015.IsEnabled() && rItem2015.IsPrintConditionMet(variant) && rItem2015.Print != null)
                {
                    rItem2015.Print(reportType, ReportingPrintFlags, variant); 
                }
            }

            if (rItemOrGroup is RGroup2015<ReportType, VariantType>)
            {
                var rGroup2015 = (RGroup2015<ReportType, VariantType>) rItemOrGroup;
                // A group's own GetPrintConditionMet is not consulted here. The group is entered
                // when it is enabled and at least one descendant item has its flag set, is enabled
                // and meets its condition for this variant.
                if (rGroup2015.IsEnabled() && rGroup2015.IsSomePrintFlagSetAndEnabled(ReportingPrintFlags, variant))
                {
                    if (rGroup2015.PrintBeforeChildren != null)
                    {
                        rGroup2015.PrintBeforeChildren(reportType, ReportingPrintFlags, variant);
                    }

                    foreach (RItemOrGroupOrOption2015<ReportType, VariantType> nextChild in rGroup2015.Children)
                    {
                        DoReportRekursion2015(variant, nextChild);
                    }

                    if (rGroup2015.PrintAfterChildren != null)
                    {
                        rGroup2015.PrintAfterChildren(reportType, ReportingPrintFlags, variant);
                    }
                }
            }
        }

        /// <summary>
        /// definiert root group des berichts-objekts
        /// </summary>
        private void InitRootGroup3(EnableFlagsBase enableFlagsBase, StringTreeNode rootNode, SectionBitmapsBase sectionBitmapsBase)
        {
            RootGroup2015 = RenderGroup(null, rootNode, new PrintParameters
            {
                enableFlags = enableFlagsBase,
                sectionBitmaps = sectionBitmapsBase
            });
        }

        /// <summary>
        ///  Erstellt Gruppe und deren Kinder
        /// </summary>
        /// <param name="parent">Elternelement der neuen Gruppe (null für Root-Gruppe)</param>
        /// <param name="node">Knoten aus dem Baum der Berichtsdefinition</param>
        /// <param name="printParameters">Parameter für die Parametrisierung von Gruppen und Items</param>
        /// <returns>Gruppe mit allen Kindern rekursiv</returns>
        private RGroup2015<ReportType, VariantType> RenderGroup(RGroup2015<ReportType, VariantType> parent, StringTreeNode node, PrintParameters printParameters)
        {
            RGroup2015<ReportType, VariantType> g = new RGroup2015<ReportType, VariantType>();
            if (parent != null)
            {
                // The new group is attached to its parent before ParameterizeGroup runs, so the
                // parent already lists it during parameterization.
                parent.AddChild(g);
            }

            string text = node.text;
            // A node with null or empty text yields a bare group with no title, flag name or
            // delegates. Its children are still built.
            if (!string.IsNullOrEmpty(text))
            {
                reportingFunctions.ParameterizeGroup(g, text, printParameters);
            }

            // Whether a node becomes a group or an item depends only on whether it has children. A
            // definition node meant as a group but left without children becomes an item.
            foreach (StringTreeNode child in node.nodes)
            {
                if (child.HasNodes)
                {
                    RenderGroup(g, child, printParameters);
                }
                else
                {
                    RenderItem(g, child, printParameters);
                }
            }

            return g;
        }

        private void RenderItem(RGroup2015<ReportType, VariantType> parent, StringTreeNode node, PrintParameters printParameters)
        {
            RItem2015<ReportType, VariantType> i = new RItem2015<ReportType, VariantType>();
            if (parent != null)
            {
                parent.AddChild(i);
            }

            string text = node.text;

            // Items are parameterized even when their text is null or empty. ParameterizeItem has
            // to cope with that.
            reportingFunctions.ParameterizeItem(i, text, printParameters);
        }

        /// <summary>
        /// erstellt aus dem StringTreeNode-Baum der Berichtsart einen RootGroup2015 
        /// </summary>
        /// <returns>root group</returns>
        public RGroup2015<ReportType, VariantType> InitRootGroup()
        {
            InitRootGroup3(reportingFunctions.GetEnableFlags(ReportingPrintFlags), reportType.GetRootNode2015(), reportType.GetSectionBitmaps());
            return RootGroup2015;
        }

        /// <summary>
        /// ruft DoReport auf, um den Bericht zu generieren,
        /// und liefert den erstellten Bericht zurueck
        /// </summary>
        /// <param name="reportingPrintFlags">reportingPrintFlags</param>
        /// <param name="variant">Variante</param>
        /// <param name="footerText">Text für die Fußzeile</param>
        /// <returns>Bericht-Objekt</returns>
        public Reporting GenerateReport(ReportingPrintFlags reportingPrintFlags, VariantType variant, string footerText)
        {
            // If variant is null, DoReport returns before Init. The result is then whatever
            // Reporting was set before, or null if none has been created yet.
            DoReport(variant, footerText);
            return Reporting;
        }
    }

    public abstract class RItemOrGroupOrOption2015<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : EObject
    {
        /// <summary>
        /// Initialized to empty strings so callers never see null for an unset title or comment.
        /// </summary>
        public string title = "";
        public string comment = "";

        protected string printFlagName;
        public readonly List<RItemOption2015<ReportType, VariantType>> options2015 = new List<RItemOption2015<ReportType, VariantType>>();
        public readonly List<OptionRelation> optionRelations = new List<OptionRelation>();

        public GetEnabledDelegate GetEnabled;
        public GetTextDelegate GetTitle;
        public GetPrintConditionMetDelegate GetPrintConditionMet;
        public Func<bool> CanBeAutoChecked;
        public Func<bool> CanBeAutoUnchecked;

        private bool boldNode; // true: fett, false: normal

        protected RItemOrGroupOrOption2015()
        {
        }

        public delegate bool GetEnabledDelegate();

        public delegate string GetTextDelegate(RItemOrGroupOrOption2015<ReportType, VariantType> item, ReportingPrintFlags flags, VariantType variant);

        public delegate bool GetPrintConditionMetDelegate(VariantType variant);


        public delegate void PrintDelegate2015(ReportType reportEpH, ReportingPrintFlags printFlags, VariantType variant);

        public delegate void PrintBeforeOrAfterDelegate2015(ReportType reportEpH, ReportingPrintFlags printFlags, VariantType variant);


        /// <summary>
        /// liefert den Titel über GetTitle, falls gesetzt, sonst title
        /// </summary>
        public string Title(ReportingPrintFlags flags, VariantType tag)
        {
            if (GetTitle != null)
            {
                var tag2 = tag;
                return GetTitle(this, flags, tag2);
            }
            else
            {
                return title;
            }
        }

        public bool HasOptions
        {
            // Only enabled options count, so an entry whose options are all disabled reports no
            // options.
            get { return options2015.Any(o => o.IsEnabled()); }
        }

        /// <summary>
        /// Variante, die verwendet wird, wenn keine übergeben wird
        /// </summary>
        public static VariantType DefaultVariant { get; set; }

        public bool BoldNode
        {
            // Groups always report bold, and assigning BoldNode on a group has no visible effect.
            get { return (this is RGroup2015<ReportType, VariantType>) || boldNode; }
            set { boldNode = value; }
        }

        /// <summary>
        /// erstellt neue Option und gibt sie zurück
        /// Optionen stehen in Reihenfolge des Auftretens im Dialog
        /// </summary>
        /// <param name="name">Variablenname der Option</param>
        /// <param name="description">Beschreibung im Dialog</param>
        /// <returns>die neue Option</returns>
        public RItemOption2015<ReportType, VariantType> AddOption(string name, string description)
        {
            RItemOption2015<ReportType, VariantType> r = new RItemOption2015<ReportType, VariantType>(name, description);
            options2015.Add(r);
            return r;
        }

        public OptionRelation AddOptionRelation(BooleanOptionRelationType type, string name1, string name2)
        {
            OptionRelation r = new OptionRelation(type, name1, name2);
            optionRelations.Add(r);
            return r;
        }


        /// <summary>
        /// liefert ob der Berichteintrag angezeigt werden soll (Benutzeroptionen)
        /// </summary>
        public bool IsEnabled()
        {
            return GetEnabled == null || GetEnabled();
        }

        /// <summary>
        /// liefert ob die Druckbedingung für die Variante erfüllt ist
        /// </summary>
        public bool IsPrintConditionMet(VariantType variant)
        {
            // A group without its own condition is met if any child is met, so an empty group
            // yields false. Items and options without a condition are always met.
            if (GetPrintConditionMet == null && (this is RGroup2015<ReportType, VariantType>))
            {
                RGroup2015<ReportType, VariantType> group = (this as RGroup2015<ReportType, VariantType>);
                return group.Children.Any(i => i.IsPrintConditionMet(variant));
            }

            return GetPrintConditionMet == null || GetPrintConditionMet(variant);
        }

        public string Id
        {
            get { return printFlagName; }
        }


        public string PrintFlagName
        {
            get { return printFlagName; }
            set { printFlagName = value; }
        }

        public bool GetBooleanOptionValue(string name, ReportingPrintFlags flags)
        {
            return GetBooleanOptionValue(name, flags, default(VariantType));
        }

        public bool GetBooleanOptionValue(string name, ReportingPrintFlags flags, VariantType variant)
        {
            RItemOption2015<ReportType, VariantType> option2015 = options2015.FirstOrDefault(o => o.PrintFlagName == name);
            // Option values are read only when the owner has no flag name or its own flag is set.
            // Otherwise the result is false even if the option flag itself is true.
            if (string.IsNullOrEmpty(PrintFlagName) || flags.GetBool(PrintFlagName))
            {
                if ((option2015 != null) && option2015.IsEnabled()
                    && option2015.IsPrintConditionMet(variant ?? DefaultVariant))
                {
                    // The flag key is the owner's name and the option's name joined by a dot. For
                    // example, owner "Walls" and option "bCalcSize" read "Walls.bCalcSize". An
                    // owner with an empty name gives ".bCalcSize".
                    return flags.GetBool(PrintFlagName + "." + name);
                }
            }

            return false;
        }

        public int GetIntegerOptionValue(string name, ReportingPrintFlags flags, VariantType variant = default(VariantType))
        {
            RItemOption2015<ReportType, VariantType> option2015 =
                options2015.FirstOrDefault(o => o.PrintFlagName == name);
            if (string.IsNullOrEmpty(PrintFlagName) || flags.GetBool(PrintFlagName))
            {
                if ((option2015 != null) && option2015.IsEnabled()
                    && option2015.IsPrintConditionMet(variant ?? DefaultVariant))
                {
                    return flags.GetInt(PrintFlagName + "." + name);
                }
            }

            return 0;
        }

        public bool IsOptionSet(string name, ReportingPrintFlags flags, VariantType variant)
        {
            RItemOption2015<ReportType, VariantType> option2015 =
                options2015.FirstOrDefault(o => o.PrintFlagName == name);
            // This public overload ignores the option's print condition and does not check the
            // owner's flag. It can therefore return true where GetBooleanOptionValue returns
            // false.
            return IsOptionSet(option2015, flags, variant, true);
        }

        private bool IsOptionSet(RItemOption2015<ReportType, VariantType> opt, ReportingPrintFlags flags, VariantType variant, bool ignorePrintConditionMet = false)
        {
            if (opt != null && opt.IsEnabled() && (ignorePrintConditionMet || opt.IsPrintConditionMet(variant ?? DefaultVariant)))
            {
                return flags.GetBool(PrintFlagName + "." + opt.PrintFlagName);
            }

            return false;
        }

        public bool IsAnyOptionSet(ReportingPrintFlags flags, VariantType variant)
        {
            // Unlike the public IsOptionSet, this check does apply each option's print condition,
            // through the default ignorePrintConditionMet = false.
            return options2015.Any(o => IsOptionSet(o, flags, variant));
        }
    }

    public class OptionRelation
    {
        public BooleanOptionRelationType type;
        public string name1;
        public string name2;
        public string title;
        public string additionalText;


        public OptionRelation(BooleanOptionRelationType type, string name1, string name2)
        {
            this.type = type;
            this.name1 = name1;
            this.name2 = name2;
        }


        public bool HasFlag(string printFlagName)
        {
            // A null name never matches, even when name1 or name2 is null.
            return printFlagName != null && (name1 == printFlagName || name2 == printFlagName);
        }
    }

    /// <summary>
    /// Option zu einer Berichtsart
    /// </summary>
    public class RItemOption2015<ReportType, VariantType> : RItemOrGroupOrOption2015<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : EObject
    {
        /// <summary>
        /// Konstruktor mit Name und Beschreibung der Option
        /// </summary>
        public RItemOption2015(string name, string description)
        {
            PrintFlagName = name;
            title = description;
        }

        /// <summary>
        /// Variablenname der Option (z.B. WithPics)
        /// </summary>
        public new string PrintFlagName
        {
            get { return printFlagName; }
            set { printFlagName = value; }
        }
    }

    /// <summary>
    /// Segment in Berichtsbaumstruktur
    /// wird über ParameterizeItem parametrisiert
    /// </summary>
    public sealed class RItem2015<ReportType, VariantType> : RItemOrGroupOrOption2015<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : EObject
    {
        public PrintDelegate2015 Print;

        /// <summary>
        /// gibt true zurück wenn der ReportingPrintFlag gesetzt ist. Dieser muss vor Druck geprüft werden!
        /// </summary>
        public bool IsPrintFlagSet(ReportingPrintFlags printFlags)
        {
            if (string.IsNullOrEmpty(PrintFlagName))
            {
                return false;
            }

            // Only a boolean flag value counts. A missing flag or one of another type is treated
            // as not set.
            ReportingPrintFlags.DataValueBool data = printFlags.GetValue(PrintFlagName) as ReportingPrintFlags.DataValueBool;
            return data != null && data.value;
        }

        public bool IsWithCalcSize(ReportingPrintFlags flags, VariantType variant = default(VariantType))
        {
            // Any mode value outside the three known cases throws ArgumentOutOfRangeException
            // instead of defaulting.
            switch ((CalcSizePrintMode)flags.GetInt("general.iCalcSizePrintMode"))
            {
                case CalcSizePrintMode.Always:
                    return true;
                case CalcSizePrintMode.Individually:
                    return GetBooleanOptionValue("bCalcSize", flags, variant);
                case CalcSizePrintMode.Never:
                    return false;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        // "always" or "never" because no option is needed in dialog
        public bool IsWithCalcSizeForGetTitle(ReportingPrintFlags flags, VariantType variant = default(VariantType))
        {
            // For Always this returns false, unlike IsWithCalcSize, so titles get no
            // calculation-size marker when the mode is Always.
            switch ((CalcSizePrintMode)flags.GetInt("general.iCalcSizePrintMode"))
            {
                case CalcSizePrintMode.Always:
                    return false;
                case CalcSizePrintMode.Individually:
                    return GetBooleanOptionValue("bCalcSize", flags, variant);
                case CalcSizePrintMode.Never:
                    return false;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public string GetWithCalcSizeForTitle(ReportingPrintFlags flags, VariantType variant = default(VariantType))
        {
            switch ((CalcSizePrintMode)flags.GetInt("general.iCalcSizePrintMode"))
            {
                case CalcSizePrintMode.Always:
                    return null;
                case CalcSizePrintMode.Individually:
                    // Uses IsOptionSet, which skips the print condition and the owner's flag. The
                    // title text can therefore differ from what IsWithCalcSize returns for the
                    // same flags.
                    return IsOptionSet("bCalcSize", flags, variant) ? "mit Berechnungsformeln" : "ohne Berechnungsformeln";
                case CalcSizePrintMode.Never:
                    return null;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
  
    /// <summary>
    /// Gruppe in Berichtsbaumstruktur
    /// wird über ParameterizeGroup parametrisiert
    /// </summary>
    public sealed class RGroup2015<ReportType, VariantType> : RItemOrGroupOrOption2015<ReportType, VariantType> where ReportType : ReportTypeBase where VariantType : EObject
    {
        private readonly List<RItemOrGroupOrOption2015<ReportType, VariantType>> _children =
            new List<RItemOrGroupOrOption2015<ReportType, VariantType>>();
        public PrintBeforeOrAfterDelegate2015 PrintBeforeChildren;
        public PrintBeforeOrAfterDelegate2015 PrintAfterChildren;

        /// <summary>
        /// Same field as PrintFlagName and Id, so setting id on a group also sets the flag name
        /// that IsPrintFlagSet and the option lookups read.
        /// </summary>
        public string id
        {
            get { return printFlagName; }
            set { printFlagName = value; }
        }

        public void AddChild(RItemOrGroupOrOption2015<ReportType, VariantType> RItemOrGroupOrOption2015)
        {
            _children.Add(RItemOrGroupOrOption2015);
        }


        public ReadOnlyCollection<RItemOrGroupOrOption2015<ReportType, VariantType>> Children
        {
            // AsReadOnly wraps the live list rather than copying it, so children added later
            // appear in collections obtained earlier.
            get { return _children.AsReadOnly(); }
        }

        /// <summary>
        /// Only items count as enabled children. Options are ignored, and a nested group's own
        /// IsEnabled is not checked, only its descendants.
        /// </summary>
        public bool IsSomeChildEnabled()
        {
            foreach (RItemOrGroupOrOption2015<ReportType, VariantType> child in _children)
            {
                RItem2015<ReportType, VariantType> childItem = child as RItem2015<ReportType, VariantType>;
                if (childItem != null)
                {
                    if (childItem.IsEnabled())
                    {
                        return true;
                    }
                }
                else
                {
                    RGroup2015<ReportType, VariantType> childGroup = child as RGroup2015<ReportType, VariantType>;
                    if (childGroup != null && childGroup.IsSomeChildEnabled())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// gibt true zurück wenn irgendein Flag der Kinder gesetzt ist, auch in Kind-Gruppen
        /// </summary>
        private bool IsSomePrintFlagSet(ReportingPrintFlags printFlags)
        {
            foreach (RItemOrGroupOrOption2015<ReportType, VariantType> child in _children)
            {
                RItem2015<ReportType, VariantType> childItem = child as RItem2015<ReportType, VariantType>;
                if (childItem != null)
                {
                    if (childItem.IsPrintFlagSet(printFlags))
                    {
                        return true;
                    }
                }
                else
                {
                    RGroup2015<ReportType, VariantType> childGroup = child as RGroup2015<ReportType, VariantType>;
                    if (childGroup != null && childGroup.IsSomePrintFlagSet(printFlags))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// gibt true zurück wenn irgendein Flag der Kinder gesetzt ist und das Kind aktiv ist und seine Druckbedingung erfüllt, auch in Kind-Gruppen
        /// </summary>
        public bool IsSomePrintFlagSetAndEnabled(ReportingPrintFlags printFlags, VariantType v)
        {
            foreach (RItemOrGroupOrOption2015<ReportType, VariantType> child in _children)
            {
                RItem2015<ReportType, VariantType> childItem = child as RItem2015<ReportType, VariantType>;
                if (childItem != null)
                {
                    if (childItem.IsPrintFlagSet(printFlags) && childItem.IsEnabled() && childItem.IsPrintConditionMet(v))
                    {
                        return true;
                    }
                }
                else
                {
                    RGroup2015<ReportType, VariantType> childGroup = child as RGroup2015<ReportType, VariantType>;
                    // A child group counts only if a set flag exists somewhere below it and one of
                    // those items is also enabled and meets its condition. The child group's own
                    // IsEnabled is not checked at this level.
                    if (childGroup != null && childGroup.IsSomePrintFlagSet(printFlags) && childGroup.IsSomePrintFlagSetAndEnabled(printFlags, v))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
