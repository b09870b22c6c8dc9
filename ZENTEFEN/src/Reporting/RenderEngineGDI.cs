/*
 * Turns a Reporting's items into print items (tables, text, headlines, images, user-draw cells and
 * charts) and lays them out page by page on a GDI+ Graphics, measured in millimeters.
 * CreatePrintItems must run first: it builds PrintItems and the header and footer tables.
 * RenderSetup then resets the per-run state for a page range, and RenderPage is called once per
 * output page until hasMorePages is false. Several values carry over between RenderPage calls: the
 * _nextItem index, _currentPageNumber, the forced-print counter, and each item's partial-print
 * flags and printRange. Because of this, an item split at a page end resumes on the next call.
 * Images loaded from files are kept on a stack and disposed by the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace ZENTEFEN.Reporting
{
    public class RenderEngineGDI
    {
        #region Constructor, Destructor, Printitems

        public RenderEngineGDI()
        {
           
        }

        /// <summary>
        /// Disposes only the images pushed by LoadImageFromFile. Those same Image objects were also
        /// written back into the report's logo and image items, so after finalization those report
        /// references point at disposed images.
        /// </summary>
        ~RenderEngineGDI()
        {
            DisposeImages();
        }

        /// <summary>
        /// Must be called before RenderSetup, which resets the items built here and relies on
        /// _firstPageNumber. The header is a one-row table with an RTF cell in column 0 and an
        /// optional logo in column 1. The footer is a one-row, two-column table with the left text
        /// and the page-number text.
        /// </summary>
        public void CreatePrintItems(Reporting reporting)
        {
            
            PrintItems = GetPrintItemsFromReporting(reporting);

            // RenderSetup seeds _currentPageNumber from this value, so page numbering and the
            // page-range check in RenderPage both start at it.
            _firstPageNumber = reporting.FirstPageNumber;

            _pagesWithoutHeader = new List<int>();
            _pagesWithoutFooter = new List<int>();

            // Only the first page number is listed. RenderPage still reserves the header and
            // footer heights on that page and just skips drawing them, so the first page has the
            // same printable area as the others.
            if (!reporting.PrintHeaderFooterOnFirstPage)
            {
                _pagesWithoutHeader.Add(_firstPageNumber);
                _pagesWithoutFooter.Add(_firstPageNumber);
            }

            // The header row height is fixed at PageHeaderHeight, whatever the content. The bottom
            // margin set below becomes part of the space RenderPage reserves above the body.
            PITable printItemHeader = new PITable(RpHeadlineType.NoHeadline);
            printItemHeader.AddRowStyle(RpRowSizeType.Absolute, (float)reporting.PageHeaderHeight);
            printItemHeader.AddColumnStyle(RpSizeType.Percent, 100);
            printItemHeader.Margin = new RpPadding(0, 0, 0, (float)reporting.HeaderDistance);

            if (reporting.PageHeaderText != null)
            {
                TableField field = new TableField();
                field.row = 0;
                field.column = 0;
                field.content = TableFieldContent.RTF;
                field.value = reporting.PageHeaderText.Text;
                field.padding = new RpPadding(0);
                printItemHeader.AddField(field);
            }

            // The image is loaded only when none is set yet and a file name exists. It is stored
            // back on the logo, so a later CreatePrintItems call reuses it and does not load the
            // file again.
            if (reporting.PageHeaderLogo != null && reporting.PageHeaderLogo.Image == null && !string.IsNullOrEmpty(reporting.PageHeaderLogo.FileName))
                reporting.PageHeaderLogo.Image = LoadImageFromFile(reporting.PageHeaderLogo.FileName);

            Image image = reporting.PageHeaderLogo != null ? reporting.PageHeaderLogo.Image : null;
            
            if (image != null)
            {
                TableField imageField = new TableField();
                imageField.row = 0;
                imageField.column = 1;
                imageField.content = TableFieldContent.Image;
                imageField.value = image;
                imageField.padding = new RpPadding(0);
                
                // In Height mode the width follows the image's pixel aspect ratio. For example, a
                // logo height of 20 with a 400×200 image gives 20 * 400 / 200 = 40 for the logo
                // column. In the other modes the configured width is used directly.
                float imageWidth;
                if (reporting.PageHeaderLogo.SizeType == RpImageSizeType.Height)
                {
                    imageWidth = (float)(reporting.PageHeaderLogo.Height * image.Width / image.Height);
                    imageField.hasHeight = true;
                    imageField.height = (float)(reporting.PageHeaderLogo.Height);
                }
                else
                {
                    imageWidth = (float)reporting.PageHeaderLogo.Width;
                    imageField.hasWidth = true;
                    imageField.width = (float)(reporting.PageHeaderLogo.Width);
                }

                // Only WidthAndHeight lets the image stretch. Width and Height modes keep its
                // proportions.
                imageField.keepAspectRatio = (reporting.PageHeaderLogo.SizeType != RpImageSizeType.WidthAndHeight);
                // The second header column is added only when a logo image exists. Without one,
                // the header has the single 100 percent column.
                printItemHeader.AddColumnStyle(RpSizeType.Absolute, imageWidth);
                printItemHeader.AddField(imageField);
            }
            printItemHeader.SetBorder(false);

            PITable printItemFooter = new PITable(RpHeadlineType.NoHeadline);
            printItemFooter.AddColumnStyle(RpSizeType.Percent, 80);
            printItemFooter.AddColumnStyle(RpSizeType.Percent, 20);

            // Despite the local names, the footer text is drawn in the style's ForegroundColor on
            // its BackgroundColor, because the two swaps cancel out in the assignments below.
            var footerStyle = Reporting.DefaultStyleCollection.footerTextStyle;
            var backColor = footerStyle.ForegroundColor;
            var foreColor = footerStyle.BackgroundColor;
            // Missing footer texts become empty strings, so the row always has two entries, which
            // the indexing of fields[0] and fields[1] below relies on.
            var fields = printItemFooter.AddTextRow(RpFont.GetSystemFont(footerStyle), new string[]
                {
                    reporting.PageFooterTextLeft != null ? reporting.PageFooterTextLeft.Text : string.Empty,
                    reporting.PageFooterTextPageNumber != null ? reporting.PageFooterTextPageNumber.Text : string.Empty
                });
            fields[0].TextColor = fields[1].TextColor = backColor;
            fields[0].BackgroundColor = fields[1].BackgroundColor = foreColor;
            fields[0].alignment = ContentAlignment.MiddleLeft;
            fields[1].alignment = ContentAlignment.MiddleRight;
            printItemFooter.SetBorder(false);
            // RenderPage writes the current page number into this dictionary under the "#" key
            // before each page, so it must not be null.
            printItemFooter.variables = new Dictionary<string, string>();
            
            printItemFooter.Margin = new RpPadding(0, (float)reporting.FooterDistance, 0, 0);
            printItemHeader.Margin = new RpPadding(0, 0, 0, (float)reporting.HeaderDistance);

            // A null header or footer disables both the space reserved for it and its drawing in
            // RenderPage.
            _footer = reporting.PrintPageFooter ? (PrintItem)printItemFooter : null;
            _header = reporting.PrintPageHeader ? (PrintItem)printItemHeader : null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets the layout state so a full pass can start again, for example before printing
        /// after a preview. Pages outside fromPage..toPage are still laid out, so items flow the
        /// same way, but they are not painted.
        /// </summary>
        public void RenderSetup(int fromPage, int toPage)
        {
            _printPages.minimum = fromPage;
            _printPages.maximum = toPage;

            // RenderPage increments the page number before using it. With FirstPageNumber 1 this
            // starts at 0, so the first rendered page is 1.
            _currentPageNumber = _firstPageNumber-1;
            _itemsToPrintWithoutHeightCheck = 0;
            _nextItem = 0;

            foreach (PrintItem item in PrintItems)
            {
                item.isPrintedPartially = false;
                item.isPrintedCompletely = false;
                // The full row range is restored here. PrintPrintItem narrows it when a table is
                // split across pages.
                item.printRange = new Range<int>(0, int.MaxValue);
                if (item is PITable)
                    ((PITable)item).rowHeightsCalculated = false;
            }
        }

        /// <summary>
        /// Image.FromFile throws if the file is missing or is not a readable image. The loaded
        /// image is registered so the finalizer can dispose it.
        /// </summary>
        private Image LoadImageFromFile(string fileName)
        {
            Image image =  Image.FromFile(fileName);
            _imagesToDispose.Push(image);
            return image;
        }

        /// <summary>
        /// Empties the stack, so calling this a second time disposes nothing again.
        /// </summary>
        private void DisposeImages()
        {
            while(_imagesToDispose != null && _imagesToDispose.Count > 0)
            {
                Image image = _imagesToDispose.Pop();
                if (image != null)
                    image.Dispose();
            }            
        }

        // these two lists contain the pages that don't contain a page header or footer.
        private List<int> _pagesWithoutHeader;
        private List<int> _pagesWithoutFooter;

        #endregion

        #region Chart

        /// <summary>
        /// Builds a two-column table: the chart fills the percent column, and a 15-unit absolute
        /// column on its right holds an empty text field. A value of -99 for the left or upper
        /// distance means unset and is replaced by 0. AllowWrap is false and the row height is
        /// fixed at the chart height.
        /// </summary>
        private static PrintItem ConvertChartToPrintItem(RpChart rpChart)
        {
            PITable printItem = new PITable(RpHeadlineType.NoHeadline)
            {
                columnStyles =
                  {
                    new RpColumnStyle(RpSizeType.Percent, 100),
                    new RpColumnStyle(RpSizeType.Absolute, 15)
                  }
            };

            printItem.AddRowStyle(RpRowSizeType.Absolute, (float)rpChart.Height);
            printItem.Margin = new RpPadding((float)(rpChart.LeftDistance != -99 ? rpChart.LeftDistance : 0),
                                             (float)(rpChart.UpperDistance != -99 ? rpChart.UpperDistance : 0),
                                             0, 0);
            printItem.AllowBreakAfter = !rpChart.NoPageFeedAfter;
            printItem.AllowWrap = false;

            TableField field = new TableField(printItem);
            field.SetBorder(true);
            printItem.AddField(field);
            printItem.isTable = false;

            Chart chart = RenderEngineTools.CreateDundasChart(rpChart);
            field.content = TableFieldContent.UserDraw;
            field.value = chart;
            // Page layout works in millimeters, but the chart prints in display units. The
            // delegate therefore switches the PageUnit, converts the clip rectangle from
            // millimeters, and then restores the previous unit. Without the restore, the items
            // drawn afterwards on the same Graphics would use the wrong unit.
            field.paint = new dlgPaint(
                (e) =>
                {
                    System.Drawing.GraphicsUnit oldUnit = e.Graphics.PageUnit;
                    e.Graphics.PageUnit = GraphicsUnit.Display;
                    // A clip rectangle of 2 or less in either dimension is skipped, so no chart is
                    // printed into a sliver.
                    if ((e.ClipRectangle.Width > 2) && (e.ClipRectangle.Height > 2))
                        chart.Printing.PrintPaint(e.Graphics, new Rectangle(
                            (int)RenderEngineTools.ConvertMillimeterToUnit(e.ClipRectangle.Left),
                            (int)RenderEngineTools.ConvertMillimeterToUnit(e.ClipRectangle.Top),
                            (int)RenderEngineTools.ConvertMillimeterToUnit(e.ClipRectangle.Width),
                            (int)RenderEngineTools.ConvertMillimeterToUnit(e.ClipRectangle.Height)));
                    e.Graphics.PageUnit = oldUnit;
                });
            field.SetBorder(false);

            field = new TableField();
            field.column = 1;
            field.content = TableFieldContent.Text;
            field.value = "";
            field.font = SystemFonts.DefaultFont; // Mono's DrawString wants a font even for no text
            printItem.AddField(field);
            field.SetBorder(false);

            return printItem;
        }
        #endregion

        #region Generic
        /// <summary>
        /// Maps each report item to a print item by its runtime type, keeping the report order.
        /// Items of other types, and tables with no rows, produce nothing.
        /// </summary>
        private List<PrintItem> GetPrintItemsFromReporting(Reporting rep)
        {
            List<PrintItem> list = new List<PrintItem>();

            foreach (RpItemBase item in rep.Items)
            {
                PrintItem pitem = null;
                if (item is RpItemHeadline)
                    pitem = ConvertRpItemHeadlineToPrintItem(item as RpItemHeadline);
                else if (item is RpItemText)
                    pitem = ConvertRpItemTextToPrintItem(item as RpItemText);
                else if (item is RpItemImage)
                    pitem = ConvertRpItemImageToPrintItem(item as RpItemImage);
                else if (item is RpItemUserdraw)
                    pitem = ConvertRpItemUserdrawToPrintItem(item as RpItemUserdraw);
                else if (item is RpItemTable)
                {
                    // A table with no rows is dropped entirely, so it also contributes no TOC
                    // entry.
                    if (((RpItemTable)item).RowCount == 0)
                        continue;
                    pitem = RenderEngineTools.ConvertRpItemTableToPrintItem(item as RpItemTable);
                }
                else if (item is RpChart)
                    pitem = ConvertChartToPrintItem(item as RpChart);

                if (pitem != null)
                {
                    // pass view properties
                    pitem.NewPage = item.NewPage;

                    // Headline items keep the TOC entry their converter set. Other items get their
                    // indent and name from HeadlineType, and NoHeadline leaves TOCIndent at its
                    // default.
                    if (!(pitem is PIHeadline))
                    {
                        switch (item.HeadlineType)
                        {
                            case RpHeadlineType.HeadlineSection:
                                pitem.TOCIndent = 0;
                                break;
                            case RpHeadlineType.Headline1:
                                pitem.TOCIndent = 1;
                                break;
                            case RpHeadlineType.Headline2:
                                pitem.TOCIndent = 2;
                                break;
                            case RpHeadlineType.Headline3:
                                pitem.TOCIndent = 3;
                                break;
                        }
                        if (item.HeadlineType != RpHeadlineType.NoHeadline && !item.DoNotShowInTOC)
                            pitem.TOCItem = item.Name;
                        else
                            pitem.TOCItem = null;
                    }

                    // These overrides apply to every item, headlines included. DoNotShowInTOC
                    // clears the entry, but a non-empty TOCText then sets it again. For example,
                    // with DoNotShowInTOC true and TOCText "Summary", TOCItem ends up as
                    // "Summary".
                    pitem.doNotShowInTOC = item.DoNotShowInTOC;
                    pitem.TOCText = item.TOCText;
                    if (item.DoNotShowInTOC)
                        pitem.TOCItem = null;
                    if (!string.IsNullOrEmpty(item.TOCText))
                        pitem.TOCItem = item.TOCText;

                    list.Add(pitem);
                }
            }

            return list;
        }
        #endregion

        #region Userdraw
        /// <summary>
        /// Wraps the report's user-draw callback in a one-cell table sized to the Userdraw width
        /// and height, with no border or padding. The scale and clip settings are copied onto the
        /// field for the table to use.
        /// </summary>
        private static PrintItem ConvertRpItemUserdrawToPrintItem(RpItemUserdraw rpItemUserdraw)
        {
            PITable printItem = new PITable(RpHeadlineType.NoHeadline)
            {
                Margin = new RpPadding((float)(rpItemUserdraw.LeftDistance != -99 ? rpItemUserdraw.LeftDistance : 0),
                                       (float)(rpItemUserdraw.UpperDistance != -99 ? rpItemUserdraw.UpperDistance : 0),
                                       0, 0),
                AllowBreakAfter = !rpItemUserdraw.NoPageFeedAfter
            };
            
            TableField field = new TableField();
            field.row = field.column = 0;
            printItem.AddRowStyle(RpRowSizeType.Absolute,
                (float)rpItemUserdraw.Userdraw.Height);
            printItem.AddColumnStyle(RpSizeType.Absolute,
                (float)rpItemUserdraw.Userdraw.Width);
            field.content = TableFieldContent.UserDraw;
            field.userDrawScaleX = rpItemUserdraw.ScaleX;
            field.userDrawScaleY = rpItemUserdraw.ScaleY;
            field.isClipped = rpItemUserdraw.IsClipped;
            field.clipLeft = rpItemUserdraw.clipLeft;
            field.clipTop = rpItemUserdraw.clipTop;
            field.clipWidth = rpItemUserdraw.clipWidth;
            field.clipHeight = rpItemUserdraw.clipHeight;
            field.SetBorder(false);
            field.padding = new RpPadding(0);
            field.paint = new dlgPaint(
                (e) =>
                {
                    // Rectangle.Round turns the float clip rectangle into integers in the current
                    // page unit, which is millimeters during RenderPage. An edge at 12.6 therefore
                    // reaches the callback as 13.
                    rpItemUserdraw.Userdraw.UserdrawFunction(new PaintEventArgs(e.Graphics, Rectangle.Round(e.ClipRectangle)));
                });
            printItem.AddField(field);
            printItem.isTable = false;

            return printItem;
        }
        #endregion

        #region Image
        /// <summary>
        /// This is an instance method because loading registers the image for disposal. A missing
        /// image is loaded from FileName and stored back on the report item before MakePIImage
        /// runs.
        /// </summary>
        private PrintItem ConvertRpItemImageToPrintItem(RpItemImage rpItemImage)
        {
            if (rpItemImage.Image.Image == null)
                rpItemImage.Image.Image = LoadImageFromFile(rpItemImage.Image.FileName);

            return MakePIImage(rpItemImage);
        }

        /// <summary>
        /// Expects Image.Image to be loaded already; Height mode reads its pixel size. Width mode
        /// sets only the width, Height mode derives the width from the aspect ratio, and any other
        /// mode sets both sizes and lets the image stretch. For example, Height 30 with a 600×300
        /// image gives a width of 60.
        /// </summary>
        internal static PIImage MakePIImage(RpItemImage rpItemImage)
        {
            PIImage printItem = new PIImage(RpHeadlineType.NoHeadline);
            printItem.Image = rpItemImage.Image.Image;
            printItem.Margin = new RpPadding((float)(rpItemImage.LeftDistance != -99 ? rpItemImage.LeftDistance : 0),
                                             (float)(rpItemImage.UpperDistance != -99 ? rpItemImage.UpperDistance : 0),
                                             0, 0);
            printItem.AllowBreakAfter = !rpItemImage.NoPageFeedAfter;
            printItem.ColumnSizeType = RpSizeType.Absolute;
            switch (rpItemImage.Image.SizeType)
            {
                case RpImageSizeType.Width:
                    printItem.Width = (float)rpItemImage.Image.Width;
                    printItem.KeepAspectRatio = true;
                    break;
                case RpImageSizeType.Height:
                    printItem.Width = (float)(rpItemImage.Image.Height * rpItemImage.Image.Image.Width / rpItemImage.Image.Image.Height);
                    printItem.KeepAspectRatio = true;
                    break;
                default:
                    {
                        printItem.Width = (float)rpItemImage.Image.Width;
                        printItem.Height = (float)rpItemImage.Image.Height;
                        printItem.KeepAspectRatio = false;
                    }
                    break;
            }
            return printItem;
        }
        #endregion

        #region Headline/Text
        private static PIHeadline ConvertRpItemHeadlineToPrintItem(RpItemHeadline rpHeadline)
        {
            // The image is used only if the headline has one and its style asks to show it.
            // Otherwise the plain constructor's result is kept.
            bool hasImage = (rpHeadline.Image != null && rpHeadline.Style.ShowHeadlineImage);
            PIHeadline headline = new PIHeadline(
                rpHeadline.Text.Text,
                rpHeadline.HeadlineType);

            if (hasImage)
                headline = new PIHeadline(
                rpHeadline.Text.Text,
                rpHeadline.HeadlineType,
                rpHeadline.Image);

            RpContentStyle s = rpHeadline.Style;
            headline.Field.BackgroundColor = s.BackgroundColor;
            headline.Field.TextColor = s.ForegroundColor;
            headline.Field.font = RpFont.GetSystemFont(s);
            headline.NewPage = rpHeadline.NewPage;

            // The style gives the spacing before and after in points, and it is converted to
            // millimeters because all layout here is in millimeters.
            headline.Margin = new RpPadding(0, RenderEngineTools.ConvertPtToMM(s.SpaceBeforePt), 0, RenderEngineTools.ConvertPtToMM(s.SpaceAfterPt));
            // For PTF text, the field content is replaced with the parsed PTF, and the TOC entry
            // uses its plain string instead of the raw markup.
            if (rpHeadline.Text.IsPTF)
            {
                headline.Field.content = TableFieldContent.PTF;
                headline.Field.value = PTF.FromString(rpHeadline.Text.Text, s);
                headline.TOCItem = (headline.Field.value as PTF).GetStandardString();
            }

            return headline;
        }

        /// <summary>
        /// PTF text becomes a one-cell auto-sized borderless table. When no distance is set, its 12
        /// pt default gap goes above the text. Plain text becomes a PIText, whose 12 pt gap goes
        /// below it, with 0 above unless a distance is set.
        /// </summary>
        private static PrintItem ConvertRpItemTextToPrintItem(RpItemText rpItemText)
        {
            if (rpItemText.Text.IsPTF)
            {
                PITable printItem = new PITable(RpHeadlineType.NoHeadline);
                printItem.AddColumnStyle(RpSizeType.Percent, 100);
                printItem.AddRowStyle(RpRowSizeType.AutoSize, 100);

                TableField field = new TableField();
                field.row = field.column = 0;
                field.content = TableFieldContent.PTF;
                field.alignment = ContentAlignment.MiddleLeft;
                printItem.AddField(field);
                printItem.SetBorder(false);

                RpBaseStyle s = rpItemText.Style;
                field.value = PTF.FromString(rpItemText.Text.Text, s);
                field.TextColor = s.ForegroundColor;
                field.BackgroundColor = s.BackgroundColor;
                
                printItem.Margin = new RpPadding(
                                (float)(rpItemText.LeftDistance != -99 ? rpItemText.LeftDistance : 0),
                                (float)(rpItemText.UpperDistance != -99 ? rpItemText.UpperDistance : RenderEngineTools.ConvertPtToMM(12)),
                                0, 0);
                printItem.AllowBreakAfter = !rpItemText.NoPageFeedAfter;
                printItem.isTable = false;

                return printItem;
            }

            PIText printItemFeld = new PIText(rpItemText.Text.Text);
            RpBaseStyle style = rpItemText.Style;
            printItemFeld.Font = RpFont.GetSystemFont(style);
            printItemFeld.Field.TextColor = style.ForegroundColor;
            printItemFeld.Field.BackgroundColor = style.BackgroundColor;
            
            printItemFeld.Margin = new RpPadding(
                        (float)(rpItemText.LeftDistance != -99 ? rpItemText.LeftDistance : 0),
                        (float)(rpItemText.UpperDistance != -99 ? rpItemText.UpperDistance : 0),
                        0, RenderEngineTools.ConvertPtToMM(12));
            printItemFeld.AllowBreakAfter = !rpItemText.NoPageFeedAfter;
            
            return printItemFeld;
        }
        #endregion

        #region Print

        /// <summary>
        /// When true, the page loop ignores both the break requests and the NewPage flags, so all
        /// remaining items flow onto the current page.
        /// </summary>
        public bool DisablePageBreaks = false;
        private Range<int> _printPages = new Range<int>(1, int.MaxValue);
        private int _firstPageNumber;

        /// <summary>
        /// Static, so it is shared by all instances. It is true at the start of each page and set
        /// false once the first item has been printed there.
        /// </summary>
        public static bool NewPage = true;

        public List<PrintItem> PrintItems = new List<PrintItem>();
        /// <summary>
        /// Holds only the images this engine loaded itself, for DisposeImages.
        /// </summary>
        private readonly Stack<Image> _imagesToDispose = new Stack<Image>();

        private PrintItem _header;
        private PrintItem _footer;
        private int _currentPageNumber;
        private const bool UseAntiAlias = true;


        /// <summary>
        /// The previous item on the current page, passed to PrintItem.GetDelta for the spacing
        /// before the next item. It is reset to null at each page start.
        /// </summary>
        internal PrintItem LastPrintedItem;
        /// <summary>
        /// The number of upcoming items to place without the fit check. It is set when a group that
        /// cannot fit even an empty page is forced onto it, and decremented once per printed item.
        /// </summary>
        private int _itemsToPrintWithoutHeightCheck = 0;
        /// <summary>
        /// The index of the next item in PrintItems. PrintPrintItem steps it back when an item is
        /// split, so the caller's increment leaves it on the same item for the next page.
        /// </summary>
        private int _nextItem;

        /// <summary>
        /// Paints one text or table item starting at y, within remainingHeight. When paint is false
        /// it only lays the item out, so pages outside the range still consume items. On completion
        /// y moves past the item. Otherwise the item is marked partial, a page break is requested,
        /// and _nextItem is stepped back. startPage and startYPosition are recorded only for the
        /// first part.
        /// </summary>
        private void PrintPrintItem(
        PrintItem item,
        Graphics graphics,
        RectangleF marginBounds,
        float remainingHeight,
        ref bool pageBreak,
        ref float y,
        bool paint)
        {
            if (item is PIText)
            {
                PIText ptext = item as PIText;

                // The height is capped at the remaining space, so a completed item never moves y
                // past the page bottom.
                float height = ptext.GetHeight();
                if (remainingHeight < height)
                    height = remainingHeight;

                ptext.pageBreak = false;
                if (!ptext.isPrintedPartially)
                {
                    ptext.startPage = _currentPageNumber;
                    ptext.startYPosition = y;
                }
                var pea = new PaintEventArgsF(
                    graphics,
                    new RectangleF(
                        marginBounds.Left + item.Margin.Left,
                        y,
                        marginBounds.Width - item.Margin.Horizontal,
                        remainingHeight));
                pea.DoPaint = paint;
                ptext.Paint(pea);
                if (ptext.isPrintedCompletely && !ptext.pageBreak)
                {
                    y = y + height;
                }
                else
                {
                    _nextItem--;
                    pageBreak = true;
                    item.isPrintedPartially = true;
                }
                LastPrintedItem = item;
            }
            else if (item is PITable)
            {
                PITable table = item as PITable;
                // Cell sizes are computed against an unbounded height at y 0, so GetHeight reports
                // the table's full natural height.
                table.CalculateCellSizes(new PaintEventArgsF(graphics,
                    new RectangleF(marginBounds.Left + item.Margin.Left, 0,
                        marginBounds.Width - item.Margin.Horizontal, float.MaxValue)));
                float height = table.GetHeight();

                // Items forced onto the page skip the cap, so y moves by their full height.
                if (remainingHeight < height && _itemsToPrintWithoutHeightCheck == 0)
                    height = remainingHeight;

                table.pageBreak = false;
                if (!table.isPrintedPartially)
                {
                    table.startPage = _currentPageNumber;
                    table.startYPosition = y;
                }
                var pea = new PaintEventArgsF(
                    graphics,
                    new RectangleF(
                        marginBounds.Left + item.Margin.Left,
                        y,
                        marginBounds.Width - item.Margin.Horizontal,
                        remainingHeight));
                pea.DoPaint = paint;
                table.Paint(pea);
                if (table.isPrintedCompletely && !table.pageBreak)
                {
                    y = y + height;
                }
                else
                {
                    // The next page continues with the row after the last one printed. For
                    // example, if lastRowToPrint is 24, the range becomes row 25 up to the row
                    // count.
                    table.printRange = new Range<int>(table.lastRowToPrint +1, table.rowStyles.Count);
                    _nextItem--;
                    pageBreak = true;
                    item.isPrintedPartially = true;
                }
                LastPrintedItem = item;
            }
            item.endPage = _currentPageNumber;
        }



        /// <summary>
        /// Prints the specified page in the margin bounds to the specified graphic context. Wen it is has more
        /// pages, the next page can be requested.
        /// </summary>
        /// <param name="graphics">The graphic context to print to.</param>
        /// <param name="marginBounds">The margin bounds for printing.</param>
        /// <param name="hasMorePages">True when it has more pages.</param>
        public void RenderPage(
            Graphics graphics,
            Rectangle marginBounds,
            out bool hasMorePages,
            out double lastY,
            bool scaleWithGraphicsDPI = true)
        {
            // Text is always rendered with anti-aliasing.
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Unless the Graphics already works in millimeters, the bounds are converted as value
            // × 25.4 / dpi, using the device DPI or a fixed 96. For example, X 96 at 96 dpi gives
            // 25.4 mm. Bounds on a Graphics already in millimeters are used unchanged.
            var bounds = (RectangleF)marginBounds;
            if (graphics.PageUnit != GraphicsUnit.Millimeter)
            {
                graphics.PageUnit = GraphicsUnit.Millimeter;
                if (scaleWithGraphicsDPI)
                {
                    bounds = new RectangleF(marginBounds.X * 25.4f / graphics.DpiX,
                    marginBounds.Y * 25.4f / graphics.DpiY,
                    marginBounds.Width * 25.4f / graphics.DpiX,
                    marginBounds.Height * 25.4f / graphics.DpiY);
                }
                else
                {
                    bounds = new RectangleF(marginBounds.X * 25.4f / 96f,
                    marginBounds.Y * 25.4f / 96f,
                    marginBounds.Width * 25.4f / 96f,
                    marginBounds.Height * 25.4f / 96f);
                }
            }


            bool paint;
            bool pageBreak;
            float y;
            // Pages outside the requested range are laid out without painting, and the loop moves
            // straight on. One call therefore skips ahead and returns only after a painted page.
            do
            {
                _currentPageNumber++;
                paint = _printPages.Contains(_currentPageNumber);
                pageBreak = false;

                // print footer
                float footerTopHeight = 0;
                if (_footer != null)
                {
                    PrintItem item = _footer;
                    var args = new PaintEventArgsF(
                        graphics,
                        new RectangleF(bounds.Left + item.Margin.Left, 0,
                        bounds.Width - item.Margin.Horizontal, float.MaxValue));
                    ((PITable)item).CalculateCellSizes(args);
                    // The footer's height plus its top margin is reserved at the page bottom. It
                    // is measured even on pages where the footer is not drawn.
                    footerTopHeight = item.GetHeight() + item.Margin.Top;

                    // The page number is stored before the footer is painted further below.
                    item.variables["#"] = _currentPageNumber.ToString(CultureInfo.CurrentCulture);
                }

                float headerBottomHeight = 0;

                if (_header != null)
                {
                    var item = _header;
                    var args = new PaintEventArgsF(
                        graphics,
                        new RectangleF(bounds.Left + item.Margin.Left, 0,
                        bounds.Width - item.Margin.Horizontal, float.MaxValue));
                    ((PITable)item).CalculateCellSizes(args);
                    headerBottomHeight = item.GetHeight() + item.Margin.Bottom;
                }

                // The body area lies between the reserved header and footer space.
                var printableBounds = new RectangleF(
                    bounds.Left, bounds.Top + headerBottomHeight,
                    bounds.Width, bounds.Height - (footerTopHeight + headerBottomHeight));


                // print header and footer
                if (_header != null && !_pagesWithoutHeader.Contains(_currentPageNumber))
                {
                    float y2 = bounds.Top;
                    bool break2 = false;

                    PrintPrintItem(_header, graphics, printableBounds, headerBottomHeight + 1,
                        ref break2, ref y2, paint);
                }
                if (_footer != null && !_pagesWithoutFooter.Contains(_currentPageNumber))
                {
                    // The footer starts below the body area, after its own top margin.
                    float y2 = printableBounds.Bottom + _footer.Margin.Top;
                    bool break2 = false;

                    PrintPrintItem(_footer, graphics, printableBounds, footerTopHeight + 1,
                        ref break2, ref y2, paint);
                }

                y = printableBounds.Top;

                // try to print items
                bool first = true;
                // The per-page flags are reset here. hasMorePages stays true unless the loop finds
                // that no items remain.
                NewPage = true;
                LastPrintedItem = null;
                hasMorePages = true;
                while (!pageBreak || DisablePageBreaks)
                {
                    PrintItem item = GetNextItem();
                    if (item == null)
                    {
                        hasMorePages = false;
                        break;
                    }

                    item.isPrintedCompletely = false;

                    // An item that asks for a new page ends the current page, unless it is the
                    // first item there. _nextItem is not advanced, so the item becomes the first
                    // one on the next page and is printed there.
                    if (!first && item.NewPage && !DisablePageBreaks)
                    {
                        hasMorePages = true;
                        break;
                    }

                    // check for space left
                    var delta = PrintItem.GetDelta(LastPrintedItem, item);
                    y += delta;

                    // must align to a 1/100 inch line grid to get rectangels exact
                    y = (float)Math.Ceiling(y / (2.54 / 10)) * (2.54f / 10);


                    float remainingHeight = (printableBounds.Bottom - y);


                    // calculate min. height
                    if (_itemsToPrintWithoutHeightCheck == 0)
                    {
                        float height = 0;

                        int count = 0;
                        PrintItem item2 = item;
                        PrintItem prevItem = null;
                        do
                        {
                            // prepare: calc cell sizes for tables
                            if (item2 is PITable)
                            {
                                ((PITable)item2).CalculateCellSizes(new PaintEventArgsF(graphics,
                                    new RectangleF(printableBounds.Left + item.Margin.Left, 0,
                                        printableBounds.Width - item.Margin.Horizontal, float.MaxValue)));
                            }

                            // calc height
                            height += item2.GetHeight();
                            if (prevItem != null)
                                height += PrintItem.GetDelta(prevItem, item2);


                            // must align to a 1/100 inch line grid to get rectangels exact
                            height = (float)Math.Ceiling(height / (2.54 / 10)) * (2.54f / 10);

                            count++;

                            // search for next item
                            prevItem = item2;
                            // The lookahead reads PrintItems directly, relative to _nextItem, and
                            // stops at the end of the list.
                            item2 = _nextItem + count < PrintItems.Count ? PrintItems[_nextItem + count] : null;

                        }
                        while (item2 != null && !prevItem.AllowBreakAfter);
                        // A table that ends the group only needs its minimum height, the header
                        // plus one row. For example, a group height of 80 whose final table is 50
                        // tall with a minimum of 12 needs 80 + (12 - 50) = 42.
                        if (prevItem is PITable)
                        {
                            // last item is a table must print at least its header and 1 line!
                            float minHeightLastItem = ((PITable)prevItem).GetMinHeight();
                            float heightLastItem = prevItem.GetHeight();
                            height = height + (minHeightLastItem - heightLastItem);
                        }

                        // If the group does not fit and something is already on the page, the page
                        // ends before this item. If it is the first item, the group is forced onto
                        // the page anyway; otherwise every new page would end the same way and
                        // none would make progress.
                        if (height > remainingHeight)
                        {
                            if (first)
                            {
                                // doesn't fit on page print nevertheless
                                _itemsToPrintWithoutHeightCheck = count;
                            }
                            else
                            {
                                pageBreak = true;
                                break;
                            }
                        }
                    }

                    PrintPrintItem(item, graphics, printableBounds, remainingHeight, ref pageBreak, ref y, paint);
                    first = false;
                    NewPage = false;
                    // After a split this undoes PrintPrintItem's decrement, which leaves the index
                    // on the split item.
                    _nextItem++;
                    if (_itemsToPrintWithoutHeightCheck > 0)
                        _itemsToPrintWithoutHeightCheck--;
                }
            } while (!paint);

            // Stops after the last requested page, even if items remain.
            if (_printPages.maximum <= _currentPageNumber)
                hasMorePages = false;

            // The final y position, in millimeters, where the body content on this page ended.
            lastY = y;
        }

        /// <summary>
        /// Returns null once the index passes the end of the list, which RenderPage treats as the
        /// end of the report.
        /// </summary>
        private PrintItem GetNextItem()
        {
            if (PrintItems.Count <= _nextItem)
                return null;
            return PrintItems[_nextItem];
        }

        #endregion
    }

    /// <summary>
    /// A List&lt;Image&gt; with no added members or behavior.
    /// </summary>
    class PageImageList : List<Image>
    {
        public PageImageList()
        {
        }
    }

}
