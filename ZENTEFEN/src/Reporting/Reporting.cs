/*
 * Collects a report as an ordered list of items (headlines, text, tables, images, user-drawn
 * blocks, charts), together with page layout settings and page-break flags, and keeps a
 * process-wide registry of style collections. Every Add* method builds its item and passes it
 * through AddItem, which applies the pending NewPage or nextItemNotOnNewPage flag once and
 * remembers the most recent table-of-contents item. The static constructor runs DefineStyles once;
 * it fills the styles dictionary with the Classic, Modern1 and Debug collections and, through
 * InitStylesHelena, the Helena1 to Helena5 and Helena7 collections. DefaultStyleCollection chooses
 * CustomStyleCollection if one is set, otherwise the persisted style id, falling back to Classic.
 * Disposable objects handed over by callers stay in a list until DisposeDisposableObjects empties
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZENTEFEN.Persistency;
using ZENTEFEN.UI;

namespace ZENTEFEN.Reporting
{
    public partial class Reporting
    {
        // klassisch, modern, Debug

        public enum TableStyles
        {
            /// <summary>
            /// Debug is -1, apart from the non-negative selectable values. These integers are what
            /// DefaultStyleCollection reads back from persistence, so renumbering a member changes
            /// which collection a stored setting selects.
            /// </summary>
            Debug = -1,
            Classic = 0,
            Modern1 = 1,
            Modern2 = 2,
            Modern3 = 3,
            Helena1 = 4,
            Helena2 = 5,
            Helena3 = 6,
            Helena4 = 7,
            Helena5 = 8,
            Helena6 = 9,
            Helena7 = 10
        }

        public const double DefaultDouble = -99;
        public const double DefaultDistanceBetweenTables = 5;

        /// <summary>
        /// Holds items in the order they were added; a renderer sees that order. The list reference
        /// is readonly but its contents are not. Adding directly to it skips AddItem, so no
        /// page-break flags are applied and TOC is not updated.
        /// </summary>
        public readonly List<RpItemBase> Items = new List<RpItemBase>();

        /// <summary>Logo of page header (shown at right)</summary>
        public RpContentImage PageHeaderLogo;

        /// <summary>header height in mm</summary>
        public double PageHeaderHeight = 20;

        /// <summary>Text of page header (shown at left)</summary>
        public RpContentText PageHeaderText;

        /// <summary>auf der 1. Seite Kopf/Fußzeile drucken?</summary>
        public bool PrintHeaderFooterOnFirstPage = true;

        /// <summary>auch Kopfzeile drucken?</summary>
        public bool PrintPageHeader;

        /// <summary>auch Fußzeile drucken? (siehe auch PageFooterTextLeft)</summary>
        public bool PrintPageFooter;

        /// <summary>erste Seite auch zählen?</summary>
        public int FirstPageNumber = 1;

        /// <summary>Text der Fußzeile (in der Mitte)</summary>
        public RpContentText PageFooterTextPageNumber =
            new RpContentText(ELoc.Get("PrintLL.page", "Seite") + " #", false);

        /// <summary>Text der Fußzeile (links)</summary>
        public RpContentText PageFooterTextLeft;

        public double PageMarginLeft = 20; // in mm
        public double PageMarginRight = 10; // in mm
        public double PageMarginTop = 10; // in mm
        public double PageMarginBottom = 10; // in mm
        public double HeaderDistance = 5; // in mm
        public double FooterDistance = 5; // in mm

        /// <summary>
        /// AddItem sets this to the most recently added RpItemTOC. It stays null while none has
        /// been added, and RemoveLastItem does not clear it.
        /// </summary>
        public RpItemTOC TOC;

        /// <summary>
        /// Static, so it is shared by every Reporting instance; setting MaximumWidth changes it for
        /// all reports in the process, not only the current one.
        /// </summary>
        static double maximumWidth = 180;  // <==> A5, Seite: 148 x 210 mm, Rand: 20/10 mm links/rechts

        /// <summary>
        /// Set by NewPage and cleared by the next AddItem, so a page break attaches to exactly one
        /// item, namely the next one added.
        /// </summary>
        private bool newPage;
        /// <summary>
        /// One-shot override: the next AddItem forces that item's NewPage to false and then resets
        /// this flag. A pending newPage takes precedence and leaves this flag set for the item
        /// after that.
        /// </summary>
        public bool nextItemNotOnNewPage;

        public const string minus = "–"; // statt ASCII 45 (Bindestrich), 150 in Segoe UI

        private const string trennung = "¬"; // 172 = nonbreakable hyphen

        /// <summary>
        /// Both default to true and are read only when AddHeadline creates a headline, so a change
        /// affects only headlines added afterwards.
        /// </summary>
        private bool _newPageForSections = true, _newPageForHeadline1 = true;

        /// <summary>
        /// Exposes the static maximumWidth field, so a set here is visible to every report.
        /// </summary>
        public static double MaximumWidth
        {
            get { return maximumWidth; }
            set { maximumWidth = value; }
        }

        /// <summary>
        /// Guards DefineStyles against a second run. That run would call Dictionary.Add with keys
        /// already present and throw an ArgumentException.
        /// </summary>
        private static bool defaultStylesDefined = false;

        /// <summary>
        /// Stays null until DefineStyles assigns it a copy of defaultStyleTable. Because
        /// DefineStyles runs in the static constructor, the value is in place before any outside
        /// code can read it.
        /// </summary>
        public static RpTableStyle defaultStyleTable4701;
        /// <summary>
        /// A static field initializer, so it runs before the static constructor body. It uses
        /// MakeContentStyle directly and does not depend on DefineStyles.
        /// </summary>
        public static RpContentStyle defaultStyleText4701 =
            MakeContentStyle("Arial", 10, FontStyle.Regular, 0, 12, Color.Empty, Color.Empty);
        /// <summary>
        /// Built in DefineStyles and used as the template that most other table styles are copied
        /// from. Classic registers this same instance for all three table types.
        /// </summary>
        private static RpTableStyle defaultStyleTable; // Classic
        /// <summary>
        /// Copy of defaultStyleTable with alternating row styles switched on and no left or right
        /// border. It is built in DefineStyles but registered in no collection shown here.
        /// </summary>
        private static RpTableStyle defaultStyleTableAlternatingRows;

        /// <summary>
        /// When not null, DefaultStyleCollection returns it instead of any registered collection or
        /// persisted choice.
        /// </summary>
        public static RpStyleCollection CustomStyleCollection;

        /// <summary>
        /// Filled by AddObjectToDispose and by the image methods when asked. The objects stay here,
        /// and stay alive, until DisposeDisposableObjects runs.
        /// </summary>
        private readonly List<IDisposable> objectsToDispose = new List<IDisposable>();

        /// <summary>
        /// C# runs every static field initializer, including the styles dictionary declared below,
        /// before this body. The dictionary therefore exists when DefineStyles adds to it, even
        /// though it is declared later in the class.
        /// </summary>
        static Reporting() { DefineStyles(); }

        /// <summary>
        /// Maps each registered style code to its collection. It is filled only during static
        /// construction; afterwards it is only read, by HasStyle and DefaultStyleCollection.
        /// </summary>
        private static readonly Dictionary<TableStyles, RpStyleCollection> styles =
            new Dictionary<TableStyles, RpStyleCollection>();


        /// <summary>
        /// Does not touch existing items; it marks the next item passed to AddItem as starting a
        /// new page.
        /// </summary>
        public void NewPage() { newPage = true; }

        /// <summary>
        /// Central entry point for all Add* methods. A pending NewPage call wins over
        /// nextItemNotOnNewPage, and each flag is cleared as it is used, so a flag affects at most
        /// one item. Because the flags are applied after the caller has set repBase.NewPage, they
        /// override whatever the caller chose.
        /// </summary>
        public void AddItem(RpItemBase repBase)
        {
            if (newPage)
            {
                // Overrides any NewPage value the item already carries, including a false value
                // set by AddHeadline.
                repBase.NewPage = true;
                newPage = false;
            }
            else if (nextItemNotOnNewPage)
            {
                // Forces false even for a section headline that AddHeadline had marked for a page
                // break.
                repBase.NewPage = false;
                nextItemNotOnNewPage = false;
            }
            Items.Add(repBase);

            // A plain type test, so any item that is an RpItemTOC, added through any Add* method,
            // becomes the report's TOC reference.
            RpItemTOC itemTOC = repBase as RpItemTOC;

            if (itemTOC != null) { TOC = itemTOC; }
        }

        /// <summary>
        ///  Wenn Section-Beginn-Seitenumbrüche gewünscht sind, bitte auch die Eigenschaft
        ///  ZENTEFENCalc.EinstellService.PrintSectionSkips setzen!
        /// </summary>
        /// <EPIO-TEXT><para>When parameter "New page for sections" is true, set ZENTEFENCalc.EinstellService.PrintSectionSkips, too!</para></EPIO-TEXT>
        /// to true
        public bool NewPageForSections
        {
            // Read by AddHeadline only for HeadlineSection headlines.
            get { return _newPageForSections; }
            set { _newPageForSections = value; }
        }

        public bool NewPageForHeadline1
        {
            // Read by AddHeadline only for Headline1 headlines, and only when the previous item is
            // not a section headline.
            get { return _newPageForHeadline1; }
            set { _newPageForHeadline1 = value; }
        }

        /// <summary>
        /// Convenience overload that treats text as plain, with isPTF false.
        /// </summary>
        public RpItemHeadline AddHeadline(string text, RpHeadlineType type)
        {
            return AddHeadline(text, false, type);
        }

        /// <summary>
        /// Decides the headline's page break in three steps, each able to override the previous
        /// one. First, a section headline gets NewPage when NewPageForSections is true. Second, if
        /// the last item is a section headline, NewPage is forced to false; otherwise a Headline1
        /// takes NewPageForHeadline1. Third, AddItem may override again from its pending flags.
        /// Example: a section followed by a Headline1 gives the Headline1 NewPage false, even when
        /// NewPageForHeadline1 is true.
        /// </summary>
        public RpItemHeadline AddHeadline(string text, bool isPTF, RpHeadlineType type)
        {
            RpItemHeadline repHeadline = new RpItemHeadline();
            repHeadline.Text = new RpContentText(text, isPTF);
            repHeadline.HeadlineType = type;
            // Set for every headline type, so a headline is not followed by a page feed.
            repHeadline.NoPageFeedAfter = true;

            if (type == RpHeadlineType.HeadlineSection && NewPageForSections)
            {
                repHeadline.NewPage = true;
            }

            // Null when the report is empty; the type test below is then false and processing
            // moves on to the Headline1 branch.
            RpItemBase lastItem = GetLastItem();

            // Applies to any headline type following a section, so two consecutive sections do not
            // produce two page breaks.
            if (lastItem is RpItemHeadline &&
                (lastItem as RpItemHeadline).HeadlineType == RpHeadlineType.HeadlineSection)
            {
                repHeadline.NewPage = false;
            } // Section e.g. IE,  Title H1
            else if (type == RpHeadlineType.Headline1)
            {
                // Reached only when the previous item is not a section headline; other headline
                // types keep the NewPage value set above, or the item's own default.
                repHeadline.NewPage = NewPageForHeadline1;
            } // default: true

            // Must run after the NewPage decision above, because AddItem may still override it
            // from its pending flags.
            AddItem(repHeadline);

            return repHeadline;
        }

        /// <summary>
        /// isPTF is passed through to RpContentText unchanged. The other overload below always
        /// passes false.
        /// </summary>
        public RpItemText AddText(string text, bool isPTF)
        {
            RpItemText repText = new RpItemText();
            repText.Text = new RpContentText(text, isPTF);
            AddItem(repText);

            return repText;
        }

        /// <summary>
        /// Same as AddText(text, false).
        /// </summary>
        public RpItemText AddText(string text)
        {
            RpItemText repText = new RpItemText();
            repText.Text = new RpContentText(text, false);
            AddItem(repText);

            return repText;
        }

        /// <summary>
        /// Defaults to RpTableType.Fixed and, through the next overload, to suppressInExcel false.
        /// </summary>
        public RpItemTable AddTable(string tableName) => AddTable(tableName, RpTableType.Fixed);

        public RpItemTable AddTable(string tableName, RpTableType type)
        {
            return AddTable(tableName, false, type);
        }

        /// <summary>
        /// The table type picks the table style from the active RpStyleCollection, which registers
        /// a style for each of Fixed, InputData and Results.
        /// </summary>
        public RpItemTable AddTable(string tableName, bool suppressInExcel, RpTableType type)
        {
            RpItemTable repTable = new RpItemTable(tableName, suppressInExcel, type);

            AddItem(repTable);

            return repTable;
        }

        /// <summary>
        /// Wraps the file name and size into an RpContentImage and delegates to
        /// AddImageFromContent. The meaning of width and height depends on sizeType.
        /// </summary>
        public RpItemImage AddImage(string fileName, double width, double height,
                                    RpImageSizeType sizeType,
                                    bool addImageToDisposableObjects = false)
        {
            RpContentImage image = new RpContentImage(fileName, width, height, sizeType);

            return AddImageFromContent(image, addImageToDisposableObjects);
        }

        /// <summary>
        /// Shared by both AddImage overloads. The item gets NoPageFeedAfter true, like headlines.
        /// When asked, rci.Image is registered for disposal after the item has been added, and rci
        /// itself is not registered.
        /// </summary>
        private RpItemImage AddImageFromContent(RpContentImage rci,
                                                bool addImageToDisposableObjects = false)
        {
            RpItemImage repImage = new RpItemImage();
            repImage.Image = rci;
            repImage.NoPageFeedAfter = true;
            AddItem(repImage);

            // Zuweisung von verschachtelten Objekten wie folgt: "ri2.Image.Image = <MyImage>;"
            // Methode Dispose() greift auf ALLE verschachtelten Objekte zu, in rci.Image.Image schon drin

            // denn eine RpItemImage hat eine RpContentImage hat eine Image

            if (addImageToDisposableObjects) { AddObjectToDispose(rci.Image); }

            return repImage;
        }

        /// <summary>
        /// Takes the first entry and removes it before calling Dispose. An object whose Dispose
        /// throws is therefore never retried, and the loop still ends. Objects are disposed in the
        /// order they were added, and the list is empty afterwards.
        /// </summary>
        public void DisposeDisposableObjects()
        {
            while (objectsToDispose.Count > 0)
            {
                IDisposable disposableObject = objectsToDispose[0];
                objectsToDispose.RemoveAt(0);

                // Exceptions from Dispose are swallowed so that one failing object does not stop
                // the others from being disposed.
                try { disposableObject.Dispose(); }
                catch (Exception) { /* ignore */ }
            }
        }

        /// <summary>
        /// Same path as the file-name overload, but starting from an in-memory image.
        /// </summary>
        public RpItemImage AddImage(System.Drawing.Image image, double width, double height,
                                    RpImageSizeType sizeType,
                                    bool addImageToDisposableObjects = false)
        {
            RpContentImage image2 = new RpContentImage(image, width, height, sizeType);

            return AddImageFromContent(image2, addImageToDisposableObjects);
        }

        /// <summary>
        /// Adds o even if it is already listed; duplicates are disposed once per entry.
        /// </summary>
        public void AddObjectToDispose(IDisposable o)
        {
            objectsToDispose.Add(o);
        }

        /// <summary>
        /// exakte Skalierung ist nicht wichtig, es kann keine Seite *noch* voller gemacht werden
        /// Aber Grenzwerte (Bild j-u-s-t passt in die Seite) sind zu beachten
        /// </summary>
        public RpItemImage AddImageFitSmaller(System.Drawing.Image image, double width, double height,
                                              bool addImageToDisposableObjects = false)
        {
            // wenn breiter als hoch, dann einpassen über die Breite, oder zweite Seite....
            double x = image.Width;
            double y = image.Height;

            // Rejects an image with zero width or height, and a target box that is not positive,
            // before any division, so neither scale factor can be infinite or zero. The exception
            // stops the method before any item is added.
            if (x == 0 || y == 0 || width <= 0 || height <= 0)
            { throw new EBaseException("AddImageFitSmaller: zero found"); }

            // Each factor is the ratio that makes that image side exactly fill the box. The
            // smaller factor is the binding one, because scaling by it keeps the other side inside
            // the box as well.
            double scaleX = width / x;
            double scaleY = height / y;

            // Example: a 400 x 200 pixel image in a 100 x 100 box gives scaleX 0.25 and scaleY
            // 0.5, so width is binding and the image is added with width 100, height 0 and
            // RpImageSizeType.Width. Equal factors go to the else branch.
            if (scaleX < scaleY)
            {
                return AddImage(image, width, 0, RpImageSizeType.Width, addImageToDisposableObjects);
                // Höhe ist bestimmend
            }
            else
            // 0 Höhe kommt hier z. Zt. nicht vor, sonst aber auch
            {
                // Example: a 200 x 400 pixel image in a 100 x 100 box gives scaleX 0.5 and scaleY
                // 0.25, so the image is added with width 0, height 100 and RpImageSizeType.Height.
                return AddImage(image, 0, height, RpImageSizeType.Height, addImageToDisposableObjects);
            }
        }

        /// <summary>
        /// Wraps the drawing callback and its size into an RpContentUserdraw. The callback is
        /// stored here and is not called while the item is added.
        /// </summary>
        public RpItemUserdraw AddUserdraw(UserdrawFunction f, double width, double height)
        {
            RpContentUserdraw ud = new RpContentUserdraw(f, width, height);

            RpItemUserdraw item = new RpItemUserdraw();
            item.Userdraw = ud;
            AddItem(item);

            return item;
        }

        /// <summary>
        /// Adds the caller's chart object itself and returns the same reference, so later changes
        /// to it affect the item in the report.
        /// </summary>
        public RpChart AddChart(RpChart rpChart)
        {
            AddItem(rpChart);

            return rpChart;
        }

        /// <summary>
        /// Builds the shared Arial content and cell styles first, because the Classic and Debug
        /// collections are built from them. defaultStyleTable must exist before InitStylesHelena
        /// runs, because every Helena table style starts as a copy of it. The guard flag is set
        /// only at the end, so an exception partway through leaves it false.
        /// </summary>
        private static void DefineStyles()
        {
            if (!defaultStylesDefined)
            {
                // MakeContentStyle takes spaceBefore then spaceAfter; here a section headline is
                // 20 pt bold with 24 pt before and 12 pt after.
                RpContentStyle DefaultStyleSection =
                                MakeContentStyle("Arial", 20, FontStyle.Bold,
                                                 24,
                                                 12, Color.Empty, Color.Empty);
                // The only Classic content style with a background colour (Color.LightGray).
                RpContentStyle DefaultStyleHeadline1 =
                                MakeContentStyle("Arial", 16, FontStyle.Bold,
                                                 24,
                                                 12, Color.Empty, Color.LightGray);
                RpContentStyle DefaultStyleHeadline2 =
                                MakeContentStyle("Arial", 14, FontStyle.Bold,
                                                 18, 12, Color.Empty, Color.Empty);
                RpContentStyle DefaultStyleHeadline3 =
                                MakeContentStyle("Arial", 12, FontStyle.Bold,
                                                 12, 12, Color.Empty, Color.Empty);
                // Body text has no space before and 12 pt after.
                RpContentStyle DefaultStyleText =
                                MakeContentStyle("Arial", 10, FontStyle.Regular, 0, 12, Color.Empty, Color.Empty);
                // Spacing is the reverse of body text: 12 pt before and 0 after, at 9 pt italic.
                // InitStylesHelena builds its footers the same way by copying the text style and
                // swapping the two spacings.
                RpContentStyle DefaultStyleFooterText =
                                MakeContentStyle("Arial", 9, FontStyle.Italic, 12, 0, Color.Empty, Color.Empty);

                // MakeCellStyle also sets the cell paddings, so every table cell style built here
                // shares the same padding values.
                RpCellStyle bodyTableDefaultStyle =
                                MakeCellStyle("Arial", 10, FontStyle.Regular, Color.Empty, Color.Empty);

                // Copy of the body cell style that changes only the background, to Color.Lavender,
                // for alternating rows.
                RpCellStyle bodyTableAlternatingRowsStyle = new RpCellStyle(bodyTableDefaultStyle);
                bodyTableAlternatingRowsStyle.BackgroundColor = Color.Lavender;

                RpCellStyle bodyTableHeaderColStyle =
                                MakeCellStyle("Arial", 10, FontStyle.Bold, Color.Empty, Color.LightGray);
                RpCellStyle bodyTableFirstRowStyle =
                                MakeCellStyle("Arial", 10, FontStyle.Italic, Color.Empty,
                                              Color.FromArgb(230, 230, 230));
                RpCellStyle bodyTableLastRowStyle =
                                MakeCellStyle("Arial", 10, FontStyle.Bold, Color.Empty, Color.Empty);
                RpCellStyle bodyTableLastColStyle =
                                MakeCellStyle("Arial", 10, FontStyle.Bold, Color.Empty, Color.Empty);

                // The six cell styles are passed in order: body, alternating rows, header column,
                // first row, last row and last column.
                defaultStyleTable = new RpTableStyle(bodyTableDefaultStyle,
                                                     bodyTableAlternatingRowsStyle, bodyTableHeaderColStyle,
                                                     bodyTableFirstRowStyle, bodyTableLastRowStyle,
                                                     bodyTableLastColStyle);
                // Classic tables get a single border on every side. The alternating-rows variant
                // below removes the left and right borders again.
                defaultStyleTable.SetBorder(RpBorderType.All, RpBorder.SingleBorder);

                defaultStyleTableAlternatingRows = new RpTableStyle(defaultStyleTable);
                defaultStyleTableAlternatingRows.HasAlternatingRowStyles = true;
                defaultStyleTableAlternatingRows.SetBorder(RpBorderType.Left | RpBorderType.Right, RpBorder.NoBorder);

                // Copy of the template, published through defaultStyleTable4701.
                defaultStyleTable4701 = new RpTableStyle(defaultStyleTable);

                // Classic and Debug receive the same content style instances, so changing a
                // headline style object in one collection also changes it in the other.
                RpStyleCollection styleClassic =
                    DefineStyle_Classic(DefaultStyleText, DefaultStyleFooterText, DefaultStyleSection,
                                        DefaultStyleHeadline1, DefaultStyleHeadline2, DefaultStyleHeadline3);
                RpStyleCollection styleModern1 = DefineStyle_Modern1();
                RpStyleCollection styleDebug =
                    DefineStyle_TableTypes(DefaultStyleText, DefaultStyleFooterText, DefaultStyleSection,
                                           DefaultStyleHeadline1,
                                           DefaultStyleHeadline2, DefaultStyleHeadline3);

                // Each key may be added only once; a second Add with the same key throws, which is
                // why the guard flag exists.
                styles.Add(TableStyles.Classic, styleClassic);
                styles.Add(TableStyles.Modern1, styleModern1);
                styles.Add(TableStyles.Debug, styleDebug);

                // Adds the Helena1 to Helena5 and Helena7 collections. No collection is registered
                // under Modern2, Modern3 or Helena6, so HasStyle reports false for them and
                // DefaultStyleCollection falls back to Classic.
                InitStylesHelena();

                // Set only after every collection has been registered.
                defaultStylesDefined = true;
            }
        }

        /// <summary>
        /// Builds the collection registered under TableStyles.Debug. It uses the Classic content
        /// styles but gives each table type its own background colour, so the type chosen for a
        /// table can be read from the output.
        /// </summary>
        private static RpStyleCollection DefineStyle_TableTypes(
            RpContentStyle DefaultStyleText,
            RpContentStyle DefaultStyleFooterText,
            RpContentStyle DefaultStyleSection,
            RpContentStyle DefaultStyleHeadline1,
            RpContentStyle DefaultStyleHeadline2,
            RpContentStyle DefaultStyleHeadline3)
        {
            RpStyleCollection rpStyle = new RpStyleCollection();

            rpStyle.textStyle = DefaultStyleText;
            rpStyle.footerTextStyle = DefaultStyleFooterText;

            rpStyle.AddHeadlineStyle(RpHeadlineType.HeadlineSection, DefaultStyleSection);
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline1, DefaultStyleHeadline1);
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline2, DefaultStyleHeadline2);
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline3, DefaultStyleHeadline3);
            // NoHeadline maps to the body text style, so text added as a headline of that type
            // looks like normal text.
            rpStyle.AddHeadlineStyle(RpHeadlineType.NoHeadline, DefaultStyleText);

            // Each table type starts from its own copy of defaultStyleTable before its default
            // cell background is changed.
            RpTableStyle tableStylePart01 = new RpTableStyle(defaultStyleTable);
            tableStylePart01.TableDefaultStyle.BackgroundColor = Color.LightBlue;

            rpStyle.AddTableStyle(RpTableType.Fixed, tableStylePart01);

            RpTableStyle tableStylePart02 = new RpTableStyle(defaultStyleTable);
            tableStylePart02.TableDefaultStyle.BackgroundColor = Color.LightGreen;

            rpStyle.AddTableStyle(RpTableType.InputData, tableStylePart02);

            RpTableStyle tableStylePart03 = new RpTableStyle(defaultStyleTable);
            tableStylePart03.TableDefaultStyle.BackgroundColor = Color.LightPink;

            rpStyle.AddTableStyle(RpTableType.Results, tableStylePart03);

            // Tahoma is named here as the collection's default font, while its content styles keep
            // Arial.
            rpStyle.defaultFontName = "Tahoma";

            return rpStyle;
        }

        /// <summary>
        /// Builds every style with Tahoma instead of reusing the Classic objects. It uses
        /// Color.SteelBlue bold italic headlines, and Headline1 also gets a Color.LightSteelBlue
        /// background.
        /// </summary>
        private static RpStyleCollection DefineStyle_Modern1()
        {
            RpStyleCollection rpStyle = new RpStyleCollection();

            // http://www.microsoft.com/typography/fonts/default.aspx
            string fontName = "Tahoma";

            // The cell styles repeat the Classic set with a different font; their paddings come
            // from MakeCellStyle.
            RpCellStyle bodyTableDefaultStyle = MakeCellStyle(fontName, 10, FontStyle.Regular, Color.Empty,
                                                              Color.Empty);

            RpCellStyle bodyTableAlternatingRowsStyle = new RpCellStyle(bodyTableDefaultStyle);
            bodyTableAlternatingRowsStyle.BackgroundColor = Color.Lavender;

            RpCellStyle bodyTableHeaderColStyle = MakeCellStyle(fontName, 10, FontStyle.Bold, Color.Empty,
                                                                Color.LightGray);
            RpCellStyle bodyTableFirstRowStyle = MakeCellStyle(fontName, 10, FontStyle.Italic, Color.Empty,
                                                               Color.FromArgb(230, 230, 230));
            RpCellStyle bodyTableLastRowStyle = MakeCellStyle(fontName, 10, FontStyle.Bold, Color.Empty,
                                                              Color.Empty);
            RpCellStyle bodyTableLastColStyle = MakeCellStyle(fontName, 10, FontStyle.Bold, Color.Empty,
                                                              Color.Empty);

            // Used for Fixed and Results tables; InputData gets the alternating-row variant built
            // below.
            RpTableStyle fixedTableStyle = new RpTableStyle(bodyTableDefaultStyle, bodyTableAlternatingRowsStyle,
                                                            bodyTableHeaderColStyle, bodyTableFirstRowStyle,
                                                            bodyTableLastRowStyle, bodyTableLastColStyle);
            fixedTableStyle.SetBorder(RpBorderType.All, RpBorder.SingleBorder);

            // Body text and footer keep the Classic sizes and spacing: 10 pt with 0 before and 12
            // after, and 9 pt italic with 12 before and 0 after.
            rpStyle.textStyle = MakeContentStyle(fontName, 10, FontStyle.Regular, 0, 12, Color.Empty, Color.Empty);
            rpStyle.footerTextStyle =
                MakeContentStyle(fontName, 9, FontStyle.Italic, 12, 0, Color.Empty, Color.Empty);

            // The 2nd and 3rd numeric arguments are space before and after in points, so sizes
            // step down from 20 to 16, 14 and 12 pt, with space before of 24, 24, 18 and 12.
            rpStyle.AddHeadlineStyle(RpHeadlineType.HeadlineSection,
                                     MakeContentStyle(fontName, 20, FontStyle.Bold | FontStyle.Italic, 24, 12,
                                                      Color.SteelBlue, Color.Empty));
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline1,
                                     MakeContentStyle(fontName, 16, FontStyle.Bold | FontStyle.Italic, 24, 12,
                                                      Color.SteelBlue, Color.LightSteelBlue));
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline2,
                                     MakeContentStyle(fontName, 14, FontStyle.Bold | FontStyle.Italic, 18, 12,
                                                      Color.SteelBlue, Color.Empty));
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline3,
                                     MakeContentStyle(fontName, 12, FontStyle.Bold | FontStyle.Italic, 12, 12,
                                                      Color.SteelBlue, Color.Empty));
            // Reuses the text style object itself rather than a copy.
            rpStyle.AddHeadlineStyle(RpHeadlineType.NoHeadline, rpStyle.textStyle);

            // Copy of the fixed style with alternating rows and no left or right border, the same
            // change DefineStyles makes for defaultStyleTableAlternatingRows.
            RpTableStyle contableStyle = new RpTableStyle(fixedTableStyle);
            contableStyle.HasAlternatingRowStyles = true;
            contableStyle.SetBorder(RpBorderType.Left | RpBorderType.Right, RpBorder.NoBorder);

            // Fixed and Results share one RpTableStyle instance.
            rpStyle.AddTableStyle(RpTableType.Fixed, fixedTableStyle);
            rpStyle.AddTableStyle(RpTableType.InputData, contableStyle);
            rpStyle.AddTableStyle(RpTableType.Results, fixedTableStyle);
            rpStyle.defaultFontName = fontName;
            return rpStyle;
        }

        /// <summary>
        /// Pure assembly: it stores the given content styles and registers the same
        /// defaultStyleTable instance for all three table types.
        /// </summary>
        private static RpStyleCollection DefineStyle_Classic(RpContentStyle DefaultStyleText,
                                                             RpContentStyle DefaultStyleFooterText,
                                                             RpContentStyle DefaultStyleSection,
                                                             RpContentStyle DefaultStyleHeadline1,
                                                             RpContentStyle DefaultStyleHeadline2,
                                                             RpContentStyle DefaultStyleHeadline3)
        {
            RpStyleCollection rpStyle = new RpStyleCollection();

            rpStyle.textStyle = DefaultStyleText;
            rpStyle.footerTextStyle = DefaultStyleFooterText;

            rpStyle.AddHeadlineStyle(RpHeadlineType.HeadlineSection, DefaultStyleSection);
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline1, DefaultStyleHeadline1);
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline2, DefaultStyleHeadline2);
            rpStyle.AddHeadlineStyle(RpHeadlineType.Headline3, DefaultStyleHeadline3);
            rpStyle.AddHeadlineStyle(RpHeadlineType.NoHeadline, DefaultStyleText);

            rpStyle.AddTableStyle(RpTableType.Fixed, defaultStyleTable);
            rpStyle.AddTableStyle(RpTableType.InputData, defaultStyleTable);
            rpStyle.AddTableStyle(RpTableType.Results, defaultStyleTable);
            rpStyle.defaultFontName = "Arial";

            return rpStyle;
        }

        /// <summary>
        /// Each of the six blocks below follows the same recipe. It builds text and headline
        /// styles; a Fixed table style that is defaultStyleTable with the block's font; an
        /// InputData style with a restyled header row and column; and a Results style with, in most
        /// blocks, alternating rows. It then derives the footer from the text style and registers
        /// the collection under its Helena key. The locals are reused from block to block, so each
        /// block must assign every one of them before registering.
        /// </summary>
        private static void InitStylesHelena()
        {
            RpContentStyle defaultStyleText, defaultStyleHeadline1,
                           defaultStyleHeadline2, defaultStyleHeadline3, defaultFooterStyle;

            RpContentStyle defaultStyleSection;

            // This first value is not used; the local is replaced with a font-adjusted copy
            // further down.
            RpTableStyle defaultTableStyle = defaultStyleTable;

            RpTableStyle lightTableStyle;
            RpTableStyle colTableStyle;



            // Body text and tables use this font, while the section and Headline1 styles of this
            // first block use Gautami.
            string font = "Arial";



            defaultStyleText =
                MakeContentStyle(font, 10, FontStyle.Regular, 0, 12, Color.Empty,
                                 Color.Empty);

            defaultStyleSection =
                MakeContentStyle("Gautami", 24, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(50, 95, 100), Color.Empty);

            defaultStyleHeadline1 =
                MakeContentStyle("Gautami", 20, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(50, 95, 100), Color.Empty);

            defaultStyleHeadline2 =
                MakeContentStyle(font, 12, FontStyle.Bold,
                                 18, 12,
                                 Color.FromArgb(42, 214, 232), Color.Empty);

            defaultStyleHeadline3 = MakeContentStyle(font, 12, FontStyle.Bold, 12, 12, Color.Empty, Color.Empty);




            // SetFontName is applied to a copy, so defaultStyleTable keeps its own font for the
            // later blocks that also copy it.
            defaultTableStyle = new RpTableStyle(defaultStyleTable);
            defaultTableStyle.SetFontName(font);

            lightTableStyle = new RpTableStyle(defaultTableStyle);

            // The header row becomes a copy of the body cell style with its own background and
            // bold text, replacing the header row style inherited from the template.
            lightTableStyle.HeaderRowStyle = new RpCellStyle(lightTableStyle.TableDefaultStyle);
            lightTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(222, 233, 240);
            lightTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;

            // Starts from defaultTableStyle, not from lightTableStyle, and repeats the header row
            // change. It also restyles the header column, with its own background and regular
            // weight.
            colTableStyle = new RpTableStyle(defaultTableStyle);
            colTableStyle.HeaderRowStyle = new RpCellStyle(colTableStyle.TableDefaultStyle);
            colTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(222, 233, 240);
            colTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;
            colTableStyle.HeaderColStyle.BackgroundColor = Color.FromArgb(189, 211, 225);
            colTableStyle.HeaderColStyle.FontStyle = FontStyle.Regular;




            // Text style, footer and all three table styles are set on the collection before it is
            // added to styles.
            RpStyleCollection styleHelena1 = new RpStyleCollection();

            styleHelena1.defaultFontName = font;

            styleHelena1.AddHeadlineStyle(RpHeadlineType.HeadlineSection, defaultStyleSection);
            styleHelena1.AddHeadlineStyle(RpHeadlineType.Headline1, defaultStyleHeadline1);
            styleHelena1.AddHeadlineStyle(RpHeadlineType.Headline2, defaultStyleHeadline2);
            styleHelena1.AddHeadlineStyle(RpHeadlineType.Headline3, defaultStyleHeadline3);
            styleHelena1.AddHeadlineStyle(RpHeadlineType.NoHeadline, defaultStyleText);

            // Example with the 10 pt text style above: the footer becomes 9 pt italic with 12 pt
            // before and 0 after. The spacing swap has to read defaultStyleText, because the copy
            // is already being changed.
            defaultFooterStyle = new RpContentStyle(defaultStyleText);
            defaultFooterStyle.FontSizePt -= 1;
            defaultFooterStyle.FontStyle = FontStyle.Italic;

            defaultFooterStyle.SpaceAfterPt = defaultStyleText.SpaceBeforePt;
            defaultFooterStyle.SpaceBeforePt = defaultStyleText.SpaceAfterPt;

            styleHelena1.textStyle = defaultStyleText;
            styleHelena1.footerTextStyle = defaultFooterStyle;

            styleHelena1.AddTableStyle(RpTableType.Fixed, defaultTableStyle);
            styleHelena1.AddTableStyle(RpTableType.InputData, lightTableStyle);
            styleHelena1.AddTableStyle(RpTableType.Results, colTableStyle);

            // Helena1 is registered here; the remaining blocks register Helena2, Helena3, Helena4,
            // Helena5 and Helena7 in that order.
            styles.Add(TableStyles.Helena1, styleHelena1);



            // This block also uses this one font for headlines, text and tables.
            font = "Microsoft Sans Serif";

            defaultStyleText =
                MakeContentStyle(font, 10, FontStyle.Regular, 0, 12, Color.Empty,
                                 Color.Empty);

            defaultStyleSection =
                MakeContentStyle(font, 24, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(20, 63, 106), Color.Empty);

            defaultStyleHeadline1 =
                MakeContentStyle(font, 20, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(20, 63, 106), Color.Empty);

            defaultStyleHeadline2 =
                MakeContentStyle(font, 12, FontStyle.Bold,
                                 18, 12,
                                 Color.FromArgb(30, 94, 159), Color.Empty);

            defaultStyleHeadline3 = MakeContentStyle(font, 12, FontStyle.Underline, 12, 12, Color.Empty, Color.Empty);




            defaultTableStyle = new RpTableStyle(defaultStyleTable);
            defaultTableStyle.SetFontName(font);

            lightTableStyle = new RpTableStyle(defaultTableStyle);

            // Local aliases to the cell styles of the copy, so one chained assignment can set the
            // same font on the four edge styles.
            RpCellStyle headerRowStyle = lightTableStyle.HeaderRowStyle;
            RpCellStyle headerColStyle = lightTableStyle.HeaderColStyle;
            RpCellStyle lastColStyle = lightTableStyle.LastColStyle;
            RpCellStyle lastRowStyle = lightTableStyle.LastRowStyle;

            // Sets the same font on the body and odd-row cell styles in one chained assignment.
            lightTableStyle.TableDefaultStyle.FontName =
                lightTableStyle.TableDefaultStyleOddRows.FontName = font;
            lastRowStyle.FontName = lastColStyle.FontName = headerColStyle.FontName = headerRowStyle.FontName = font;

            lightTableStyle.TableDefaultStyle.BackgroundColor = Color.FromArgb(201, 223, 244);
            // A white single border on every side. It is set before the header row is replaced
            // below, so the header copy starts from the body style as changed up to that point.
            lightTableStyle.SetBorder(RpBorderType.All, new RpBorder(RpBorder.SingleBorder, Color.White));

            // The header row is copied from TableDefaultStyle after its background and font were
            // set, so those settings carry over unless overridden on the next lines.
            lightTableStyle.HeaderRowStyle = new RpCellStyle(lightTableStyle.TableDefaultStyle);
            lightTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(41, 127, 213);
            lightTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;
            // Adds a 0.5 wide white bottom border under the header row, and the header column
            // below gets the same on its right side.
            lightTableStyle.HeaderRowStyle.SetBorder(RpBorderType.Bottom,
                                                     new RpBorder(RpBorderStyle.Single, 0.5, Color.White));

            lightTableStyle.HeaderColStyle.BackgroundColor = Color.FromArgb(41, 127, 213);
            lightTableStyle.HeaderColStyle.SetBorder(RpBorderType.Right,
                                                     new RpBorder(RpBorderStyle.Single, 0.5, Color.White));

            // Copies the finished InputData style, so the Results style shares its header colours
            // and borders and adds a bold header column and alternating rows.
            colTableStyle = new RpTableStyle(lightTableStyle);
            colTableStyle.HeaderColStyle.FontStyle = FontStyle.Bold;
            colTableStyle.HasAlternatingRowStyles = true;

            // The odd-row style is a fresh copy of the body cell style, so it takes the body font
            // and border settings with its own background.
            colTableStyle.TableDefaultStyleOddRows = new RpCellStyle(colTableStyle.TableDefaultStyle);
            colTableStyle.TableDefaultStyleOddRows.BackgroundColor = Color.FromArgb(147, 190, 234);




            RpStyleCollection styleHelena2 = new RpStyleCollection();

            // Both fonts of this block are the same, so defaultFontName matches every style in
            // Helena2.
            styleHelena2.defaultFontName = font;

            styleHelena2.AddHeadlineStyle(RpHeadlineType.HeadlineSection, defaultStyleSection);
            styleHelena2.AddHeadlineStyle(RpHeadlineType.Headline1, defaultStyleHeadline1);
            styleHelena2.AddHeadlineStyle(RpHeadlineType.Headline2, defaultStyleHeadline2);
            styleHelena2.AddHeadlineStyle(RpHeadlineType.Headline3, defaultStyleHeadline3);
            styleHelena2.AddHeadlineStyle(RpHeadlineType.NoHeadline, defaultStyleText);

            defaultFooterStyle = new RpContentStyle(defaultStyleText);
            defaultFooterStyle.FontSizePt -= 1;
            defaultFooterStyle.FontStyle = FontStyle.Italic;

            defaultFooterStyle.SpaceAfterPt = defaultStyleText.SpaceBeforePt;
            defaultFooterStyle.SpaceBeforePt = defaultStyleText.SpaceAfterPt;

            styleHelena2.textStyle = defaultStyleText;
            styleHelena2.footerTextStyle = defaultFooterStyle;

            styleHelena2.AddTableStyle(RpTableType.Fixed, defaultTableStyle);
            styleHelena2.AddTableStyle(RpTableType.InputData, lightTableStyle);
            styleHelena2.AddTableStyle(RpTableType.Results, colTableStyle);

            styles.Add(TableStyles.Helena2, styleHelena2);



            // This block has the same structure as the one before, with Garamond and another
            // palette, and it also sets a coloured single border on every side.
            font = "Garamond";

            defaultStyleText =
                MakeContentStyle(font, 10, FontStyle.Regular, 0, 12, Color.Empty,
                                 Color.Empty);

            defaultStyleSection =
                MakeContentStyle(font, 24, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(135, 66, 149), Color.Empty);

            defaultStyleHeadline1 =
                MakeContentStyle(font, 20, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(135, 66, 149), Color.Empty);

            defaultStyleHeadline2 =
                MakeContentStyle(font, 12, FontStyle.Bold,
                                 18, 12,
                                 Color.FromArgb(212, 135, 196), Color.Empty);

            defaultStyleHeadline3 = MakeContentStyle(font, 12, FontStyle.Bold, 12, 12, Color.Empty, Color.Empty);




            defaultTableStyle = new RpTableStyle(defaultStyleTable);
            defaultTableStyle.SetFontName(font);

            lightTableStyle = new RpTableStyle(defaultTableStyle);

            headerRowStyle = lightTableStyle.HeaderRowStyle;
            headerColStyle = lightTableStyle.HeaderColStyle;
            lastColStyle = lightTableStyle.LastColStyle;
            lastRowStyle = lightTableStyle.LastRowStyle;

            lightTableStyle.TableDefaultStyle.FontName =
                lightTableStyle.TableDefaultStyleOddRows.FontName = font;
            lastRowStyle.FontName = lastColStyle.FontName = headerColStyle.FontName = headerRowStyle.FontName = font;

            lightTableStyle.TableDefaultStyle.BackgroundColor = Color.FromArgb(234, 217, 238);
            lightTableStyle.SetBorder(RpBorderType.All, new RpBorder(RpBorder.SingleBorder, Color.FromArgb(172,
                                                                                                           102,
                                                                                                           187)));

            // Unlike the previous block, no extra header borders are added here; only background
            // and weight change.
            lightTableStyle.HeaderRowStyle = new RpCellStyle(lightTableStyle.TableDefaultStyle);
            lightTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(246, 240, 248);
            lightTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;

            lightTableStyle.HeaderColStyle.BackgroundColor = Color.FromArgb(246, 240, 248);

            // The header column is not made bold here; the Results style only turns on alternating
            // rows with a separate odd-row background.
            colTableStyle = new RpTableStyle(lightTableStyle);
            colTableStyle.HasAlternatingRowStyles = true;

            colTableStyle.TableDefaultStyleOddRows = new RpCellStyle(colTableStyle.TableDefaultStyle);
            colTableStyle.TableDefaultStyleOddRows.BackgroundColor = Color.FromArgb(213, 178, 221);




            RpStyleCollection styleHelena3 = new RpStyleCollection();

            styleHelena3.defaultFontName = font;

            styleHelena3.AddHeadlineStyle(RpHeadlineType.HeadlineSection, defaultStyleSection);
            styleHelena3.AddHeadlineStyle(RpHeadlineType.Headline1, defaultStyleHeadline1);
            styleHelena3.AddHeadlineStyle(RpHeadlineType.Headline2, defaultStyleHeadline2);
            styleHelena3.AddHeadlineStyle(RpHeadlineType.Headline3, defaultStyleHeadline3);
            styleHelena3.AddHeadlineStyle(RpHeadlineType.NoHeadline, defaultStyleText);

            defaultFooterStyle = new RpContentStyle(defaultStyleText);
            defaultFooterStyle.FontSizePt -= 1;
            defaultFooterStyle.FontStyle = FontStyle.Italic;

            defaultFooterStyle.SpaceAfterPt = defaultStyleText.SpaceBeforePt;
            defaultFooterStyle.SpaceBeforePt = defaultStyleText.SpaceAfterPt;

            styleHelena3.textStyle = defaultStyleText;
            styleHelena3.footerTextStyle = defaultFooterStyle;

            styleHelena3.AddTableStyle(RpTableType.Fixed, defaultTableStyle);
            styleHelena3.AddTableStyle(RpTableType.InputData, lightTableStyle);
            styleHelena3.AddTableStyle(RpTableType.Results, colTableStyle);

            // Helena3 is registered but is not offered in TableStyleChoices, so it becomes active
            // only through a persisted id or CustomStyleCollection.
            styles.Add(TableStyles.Helena3, styleHelena3);




            // Two fonts in this block: font for headlines, body text and the Fixed table style,
            // and font2 for the cells of the InputData and Results tables.
            font = "Candara";
            string font2 = "Arial";

            defaultStyleText =
                MakeContentStyle(font, 10, FontStyle.Regular, 0, 12, Color.Empty,
                                 Color.Empty);

            defaultStyleSection =
                MakeContentStyle(font, 24, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(89, 89, 89), Color.Empty);

            defaultStyleHeadline1 =
                MakeContentStyle(font, 20, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(89, 89, 89), Color.Empty);

            defaultStyleHeadline2 =
                MakeContentStyle(font, 12, FontStyle.Bold,
                                 18, 12,
                                 Color.FromArgb(102, 102, 102), Color.Empty);

            defaultStyleHeadline3 = MakeContentStyle(font, 12, FontStyle.Bold, 12, 12, Color.Empty, Color.Empty);




            defaultTableStyle = new RpTableStyle(defaultStyleTable);
            defaultTableStyle.SetFontName(font);

            lightTableStyle = new RpTableStyle(defaultTableStyle);

            headerRowStyle = lightTableStyle.HeaderRowStyle;
            headerColStyle = lightTableStyle.HeaderColStyle;
            lastColStyle = lightTableStyle.LastColStyle;
            lastRowStyle = lightTableStyle.LastRowStyle;

            // font2 replaces the font that SetFontName put on the copied table, so the cells of
            // the InputData and Results tables use font2 while Fixed tables keep font.
            lightTableStyle.TableDefaultStyle.FontName =
                lightTableStyle.TableDefaultStyleOddRows.FontName = font2;
            lastRowStyle.FontName = lastColStyle.FontName = headerColStyle.FontName = headerRowStyle.FontName = font2;

            lightTableStyle.TableDefaultStyle.BackgroundColor = Color.FromArgb(235, 235, 235);
            lightTableStyle.SetBorder(RpBorderType.All, new RpBorder(RpBorder.SingleBorder, Color.FromArgb(178, 178,
                                                                                                           178)));

            lightTableStyle.HeaderRowStyle = new RpCellStyle(lightTableStyle.TableDefaultStyle);
            lightTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(247, 247, 247);
            lightTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;

            lightTableStyle.HeaderColStyle.BackgroundColor = Color.FromArgb(247, 247, 247);

            colTableStyle = new RpTableStyle(lightTableStyle);
            colTableStyle.HasAlternatingRowStyles = true;

            colTableStyle.TableDefaultStyleOddRows = new RpCellStyle(colTableStyle.TableDefaultStyle);
            colTableStyle.TableDefaultStyleOddRows.BackgroundColor = Color.FromArgb(216, 216, 216);




            RpStyleCollection styleHelena4 = new RpStyleCollection();

            // The collection's default font is font2, although its text and headline styles use
            // font.
            styleHelena4.defaultFontName = font2;

            styleHelena4.AddHeadlineStyle(RpHeadlineType.HeadlineSection, defaultStyleSection);
            styleHelena4.AddHeadlineStyle(RpHeadlineType.Headline1, defaultStyleHeadline1);
            styleHelena4.AddHeadlineStyle(RpHeadlineType.Headline2, defaultStyleHeadline2);
            styleHelena4.AddHeadlineStyle(RpHeadlineType.Headline3, defaultStyleHeadline3);
            styleHelena4.AddHeadlineStyle(RpHeadlineType.NoHeadline, defaultStyleText);

            defaultFooterStyle = new RpContentStyle(defaultStyleText);
            defaultFooterStyle.FontSizePt -= 1;
            defaultFooterStyle.FontStyle = FontStyle.Italic;

            defaultFooterStyle.SpaceAfterPt = defaultStyleText.SpaceBeforePt;
            defaultFooterStyle.SpaceBeforePt = defaultStyleText.SpaceAfterPt;

            styleHelena4.textStyle = defaultStyleText;
            styleHelena4.footerTextStyle = defaultFooterStyle;

            styleHelena4.AddTableStyle(RpTableType.Fixed, defaultTableStyle);
            styleHelena4.AddTableStyle(RpTableType.InputData, lightTableStyle);
            styleHelena4.AddTableStyle(RpTableType.Results, colTableStyle);

            // Both fonts are reassigned in the next block with the same values, so Helena5 shares
            // Helena4's fonts and changes the colours.
            styles.Add(TableStyles.Helena4, styleHelena4);

            font = "Candara";
            font2 = "Arial";

            defaultStyleText =
                MakeContentStyle(font, 10, FontStyle.Regular, 0, 12, Color.Empty,
                                 Color.Empty);

            defaultStyleSection =
                MakeContentStyle(font, 24, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(20, 63, 106), Color.Empty);

            defaultStyleHeadline1 =
                MakeContentStyle(font, 20, FontStyle.Bold,
                                 24, 12,
                                 Color.FromArgb(20, 63, 106), Color.Empty);

            // Headline2 here has no foreground colour but a background colour, unlike the other
            // blocks, where it has only a foreground colour.
            defaultStyleHeadline2 =
                MakeContentStyle(font, 12, FontStyle.Bold,
                                 18, 12,
                                 Color.Empty, Color.FromArgb(73, 140, 241));

            defaultStyleHeadline3 = MakeContentStyle(font, 12, FontStyle.Bold, 12, 12, Color.Empty, Color.Empty);




            defaultTableStyle = new RpTableStyle(defaultStyleTable);
            defaultTableStyle.SetFontName(font);

            lightTableStyle = new RpTableStyle(defaultTableStyle);

            headerRowStyle = lightTableStyle.HeaderRowStyle;
            headerColStyle = lightTableStyle.HeaderColStyle;
            lastColStyle = lightTableStyle.LastColStyle;
            lastRowStyle = lightTableStyle.LastRowStyle;

            lightTableStyle.TableDefaultStyle.FontName =
                lightTableStyle.TableDefaultStyleOddRows.FontName = font2;
            lastRowStyle.FontName = lastColStyle.FontName = headerColStyle.FontName = headerRowStyle.FontName = font2;

            // From here the table setup is the same as in the Helena2 block, with the same colour
            // values and white borders, applied to font2 cells.
            lightTableStyle.TableDefaultStyle.BackgroundColor = Color.FromArgb(201, 223, 244);
            lightTableStyle.SetBorder(RpBorderType.All, new RpBorder(RpBorder.SingleBorder, Color.White));

            lightTableStyle.HeaderRowStyle = new RpCellStyle(lightTableStyle.TableDefaultStyle);
            lightTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(41, 127, 213);
            lightTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;
            lightTableStyle.HeaderRowStyle.SetBorder(RpBorderType.Bottom,
                                                     new RpBorder(RpBorderStyle.Single, 0.5, Color.White));

            lightTableStyle.HeaderColStyle.BackgroundColor = Color.FromArgb(41, 127, 213);
            lightTableStyle.HeaderColStyle.SetBorder(RpBorderType.Right,
                                                     new RpBorder(RpBorderStyle.Single, 0.5, Color.White));

            colTableStyle = new RpTableStyle(lightTableStyle);
            colTableStyle.HeaderColStyle.FontStyle = FontStyle.Bold;
            colTableStyle.HasAlternatingRowStyles = true;

            colTableStyle.TableDefaultStyleOddRows = new RpCellStyle(colTableStyle.TableDefaultStyle);
            colTableStyle.TableDefaultStyleOddRows.BackgroundColor = Color.FromArgb(147, 190, 234);




            RpStyleCollection styleHelena5 = new RpStyleCollection();

            // As in Helena4, the collection's default font is font2 rather than the headline font.
            styleHelena5.defaultFontName = font2;

            styleHelena5.AddHeadlineStyle(RpHeadlineType.HeadlineSection, defaultStyleSection);
            styleHelena5.AddHeadlineStyle(RpHeadlineType.Headline1, defaultStyleHeadline1);
            styleHelena5.AddHeadlineStyle(RpHeadlineType.Headline2, defaultStyleHeadline2);
            styleHelena5.AddHeadlineStyle(RpHeadlineType.Headline3, defaultStyleHeadline3);
            styleHelena5.AddHeadlineStyle(RpHeadlineType.NoHeadline, defaultStyleText);

            defaultFooterStyle = new RpContentStyle(defaultStyleText);
            defaultFooterStyle.FontSizePt -= 1;
            defaultFooterStyle.FontStyle = FontStyle.Italic;

            defaultFooterStyle.SpaceAfterPt = defaultStyleText.SpaceBeforePt;
            defaultFooterStyle.SpaceBeforePt = defaultStyleText.SpaceAfterPt;

            styleHelena5.textStyle = defaultStyleText;
            styleHelena5.footerTextStyle = defaultFooterStyle;

            styleHelena5.AddTableStyle(RpTableType.Fixed, defaultTableStyle);
            styleHelena5.AddTableStyle(RpTableType.InputData, lightTableStyle);
            styleHelena5.AddTableStyle(RpTableType.Results, colTableStyle);

            // Nothing is registered under Helena6; the next block registers under Helena7.
            styles.Add(TableStyles.Helena5, styleHelena5);




            // font2 equals font, so the chained font assignments below repeat the font already set
            // by SetFontName and all styles of this block use one font.
            font = "CG Omega";
            font2 = font;

            defaultStyleText =
                MakeContentStyle(font, 10, FontStyle.Regular, 0, 12, Color.Empty,
                                 Color.Empty);

            defaultStyleSection =
                MakeContentStyle(font, 24, FontStyle.Bold,
                                 24, 12,
                                 Color.Empty, Color.Empty);

            defaultStyleHeadline1 =
                MakeContentStyle(font, 20, FontStyle.Bold,
                                 24, 12,
                                 Color.Empty, Color.Empty);

            // Headline2 is written in Color.White on a background colour, so it needs that
            // background to be legible; section and Headline1 take no colours at all.
            defaultStyleHeadline2 =
                MakeContentStyle(font, 12, FontStyle.Bold,
                                 18, 12,
                                 Color.White, Color.FromArgb(185, 185, 185));

            defaultStyleHeadline3 = MakeContentStyle(font, 12, FontStyle.Bold, 12, 12, Color.Empty, Color.Empty);




            defaultTableStyle = new RpTableStyle(defaultStyleTable);
            defaultTableStyle.SetFontName(font);

            lightTableStyle = new RpTableStyle(defaultTableStyle);

            headerRowStyle = lightTableStyle.HeaderRowStyle;
            headerColStyle = lightTableStyle.HeaderColStyle;
            lastColStyle = lightTableStyle.LastColStyle;
            lastRowStyle = lightTableStyle.LastRowStyle;

            lightTableStyle.TableDefaultStyle.FontName =
                lightTableStyle.TableDefaultStyleOddRows.FontName = font2;
            lastRowStyle.FontName = lastColStyle.FontName = headerColStyle.FontName = headerRowStyle.FontName = font2;

            // The table setup follows the Helena2 pattern with white borders and 0.5 wide header
            // edges, using this block's own grey values.
            lightTableStyle.TableDefaultStyle.BackgroundColor = Color.FromArgb(235, 235, 235);
            lightTableStyle.SetBorder(RpBorderType.All, new RpBorder(RpBorder.SingleBorder, Color.White));

            lightTableStyle.HeaderRowStyle = new RpCellStyle(lightTableStyle.TableDefaultStyle);
            lightTableStyle.HeaderRowStyle.BackgroundColor = Color.FromArgb(178, 178, 178);
            lightTableStyle.HeaderRowStyle.FontStyle = FontStyle.Bold;
            lightTableStyle.HeaderRowStyle.SetBorder(RpBorderType.Bottom,
                                                     new RpBorder(RpBorderStyle.Single, 0.5, Color.White));

            lightTableStyle.HeaderColStyle.BackgroundColor = Color.FromArgb(178, 178, 178);
            lightTableStyle.HeaderColStyle.SetBorder(RpBorderType.Right,
                                                     new RpBorder(RpBorderStyle.Single, 0.5, Color.White));

            colTableStyle = new RpTableStyle(lightTableStyle);
            colTableStyle.HeaderColStyle.FontStyle = FontStyle.Bold;
            colTableStyle.HasAlternatingRowStyles = true;

            colTableStyle.TableDefaultStyleOddRows = new RpCellStyle(colTableStyle.TableDefaultStyle);
            colTableStyle.TableDefaultStyleOddRows.BackgroundColor = Color.FromArgb(216, 216, 216);




            // Named after the key it is registered under, TableStyles.Helena7.
            RpStyleCollection styleHelena7 = new RpStyleCollection();

            styleHelena7.defaultFontName = font;

            styleHelena7.AddHeadlineStyle(RpHeadlineType.HeadlineSection, defaultStyleSection);
            styleHelena7.AddHeadlineStyle(RpHeadlineType.Headline1, defaultStyleHeadline1);
            styleHelena7.AddHeadlineStyle(RpHeadlineType.Headline2, defaultStyleHeadline2);
            styleHelena7.AddHeadlineStyle(RpHeadlineType.Headline3, defaultStyleHeadline3);
            styleHelena7.AddHeadlineStyle(RpHeadlineType.NoHeadline, defaultStyleText);

            defaultFooterStyle = new RpContentStyle(defaultStyleText);
            defaultFooterStyle.FontSizePt -= 1;
            defaultFooterStyle.FontStyle = FontStyle.Italic;

            defaultFooterStyle.SpaceAfterPt = defaultStyleText.SpaceBeforePt;
            defaultFooterStyle.SpaceBeforePt = defaultStyleText.SpaceAfterPt;

            styleHelena7.textStyle = defaultStyleText;
            styleHelena7.footerTextStyle = defaultFooterStyle;

            styleHelena7.AddTableStyle(RpTableType.Fixed, defaultTableStyle);
            styleHelena7.AddTableStyle(RpTableType.InputData, lightTableStyle);
            styleHelena7.AddTableStyle(RpTableType.Results, colTableStyle);

            // The last Add; after this InitStylesHelena returns to DefineStyles, which sets the
            // guard flag.
            styles.Add(TableStyles.Helena7, styleHelena7);
        }

        /// <summary>
        /// Lists the codes and display labels offered to users, in the order they are yielded. It
        /// includes codes whether or not a collection exists; AvailableTableStyleChoices filters
        /// the list, and Debug and Helena3 are not listed at all.
        /// </summary>
        private static IEnumerable<ESelectChoice> TableStyleChoices
        {
            get
            {
                yield return new ESelectChoice(TableStyles.Classic, "klassisch");
                yield return new ESelectChoice(TableStyles.Modern1, "modern");

                // Helena5 is yielded before Helena4, so the displayed order does not follow the
                // enum values.
                yield return new ESelectChoice(TableStyles.Helena1, "Marta 1");
                yield return new ESelectChoice(TableStyles.Helena2, "Marta blau 1");
                yield return new ESelectChoice(TableStyles.Helena5, "Marta blau 2");
                yield return new ESelectChoice(TableStyles.Helena4, "Marta grau 1");
                yield return new ESelectChoice(TableStyles.Helena7, "Marta grau 2");

                // TableStyles.Debug will be omitted
            }
        }

        /// <summary>
        /// Lazily yields only the choices whose code has a registered collection, so a code listed
        /// in TableStyleChoices without a collection does not appear.
        /// </summary>
        public static IEnumerable<ESelectChoice> AvailableTableStyleChoices
        {
            get
            {
                // The cast relies on styleChoice.id holding a TableStyles value, as every entry in
                // TableStyleChoices does.
                foreach (ESelectChoice styleChoice in TableStyleChoices)
                { if (HasStyle((TableStyles)styleChoice.id)) { yield return styleChoice; } }
            }
        }

        /// <summary>
        /// Resolves the active collection on every read, in this order: CustomStyleCollection, then
        /// the persisted "DefaultTableStyle" id, then Classic. Because it reads persistence on each
        /// access, a changed setting takes effect on the next read without a restart.
        /// </summary>
        public static RpStyleCollection DefaultStyleCollection
        {
            get
            {
                if (CustomStyleCollection != null) { return CustomStyleCollection; }
                else
                {
                    // A missing setting yields (int)TableStyles.Classic, which is 0.
                    int id = Persistency.Persistency.GetInt("DefaultTableStyle", (int)TableStyles.Classic);
                    TableStyles styleCode = (TableStyles)id;
                    // Example: a stored 9 (Helena6) has no collection, so Classic is returned. A
                    // stored -1 selects the registered Debug collection, even though Debug is not
                    // offered as a choice.
                    if (!styles.ContainsKey(styleCode)) { return styles[TableStyles.Classic]; }
                    else { return styles[styleCode]; }
                }
            }
        }

        /// <summary>
        /// True exactly for the codes DefineStyles registered: Classic, Modern1, Debug and Helena1
        /// to Helena5 plus Helena7.
        /// </summary>
        public static bool HasStyle(TableStyles tableStyle)
        {
            return styles.ContainsKey(tableStyle);
        }

        /// <summary>
        /// Exists to give the styles an argument order with space before and after placed right
        /// after the font arguments. The RpContentStyle constructor takes the colours first, so
        /// this method reorders the arguments when passing them on.
        /// </summary>
        public static RpContentStyle MakeContentStyle(string fontName,
                                                      double fontSizePt,
                                                      FontStyle fontStyle,
                                                      double spaceBeforePt,
                                                      double spaceAfterPt,
                                                      Color foregroundColor,
                                                      Color backgroundColor)
        {
            return
                new RpContentStyle(fontName, fontSizePt, fontStyle, foregroundColor,
                                   backgroundColor, spaceBeforePt, spaceAfterPt);
        }

        /// <summary>
        /// Every cell style built here gets the same paddings: 0.5 top and bottom, 1 left and
        /// right. Copies made later with the RpCellStyle copy constructor start from these cell
        /// styles.
        /// </summary>
        public static RpCellStyle MakeCellStyle(string fontName,
                                                double fontSizePt,
                                                FontStyle fontStyle,
                                                Color foregroundColor,
                                                Color backgroundColor)
        {
            RpCellStyle newBodyTableDefaultStyle = new RpCellStyle(fontName, fontSizePt,
                                                                   fontStyle, foregroundColor,
                                                                   backgroundColor);
            newBodyTableDefaultStyle.TopPadding = 0.5;
            newBodyTableDefaultStyle.BottomPadding = 0.5;
            newBodyTableDefaultStyle.LeftPadding = 1;
            newBodyTableDefaultStyle.RightPadding = 1;

            return newBodyTableDefaultStyle;
        }

        /// <summary>
        /// Delegates the lookup of the label for id to ESelectChoice.GetStringFromChoiceSafe.
        /// </summary>
        public static string StringFromChoice(IEnumerable<ESelectChoice> choiceList, object id)
        {
            return ESelectChoice.GetStringFromChoiceSafe(choiceList, id);
        }

        /// <summary>
        /// Returns the German words for yes and no, independent of the ELoc localization used for
        /// the footer text.
        /// </summary>
        public static string BoolToYesNo(bool value)
        {
            return value ? "ja" : "nein";
        }

        /// <summary>
        /// Returns null instead of throwing when there are no items; AddHeadline relies on this for
        /// the first headline of a report.
        /// </summary>
        public RpItemBase GetLastItem()
        {
            if (Items != null && Items.Count > 0) { return Items[Items.Count - 1]; }
            else { return null; }
        }

        /// <summary>
        /// Does nothing on an empty list. It removes only from Items: TOC and the pending
        /// page-break flags keep their current values.
        /// </summary>
        public void RemoveLastItem()
        {
            if (Items != null && Items.Count > 0)
            { Items.RemoveAt(Items.Count - 1); }
        }
    }
}
