/*
 * Holds page-level layout settings: four page margins as doubles, whether headers and footers
 * print, a starting page number, and a flag for a separate first-page header and footer.
 */
#region using

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

#endregion

namespace ZENTEFEN.Reporting {
    public sealed class DocxSectionProperties {
        public double PageMarginTop;
        public double PageMarginBottom;
        public double PageMarginLeft;
        public double PageMarginRight;
        public bool PrintHeaderAndFooter;
        public Int32Value StartPageNumbersWith;
        public bool UseSpecialHeaderAndFooterForFirstPage;
    }
}
