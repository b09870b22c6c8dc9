/*
 * A plain settings holder for one table cell and the paragraph inside it, with public fields that
 * nothing checks. MakeTableCellProperties reads the alignment, border, margin, shading, span and
 * text-direction fields. MakeParagraphProperties reads the justification, spacing and KeepNext
 * fields. Neither of them reads the font fields.
 */
#region using

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

#endregion

namespace ZENTEFEN.Reporting {
    public sealed class DocXCellStyle {
        public TableVerticalAlignmentValues VerticalAlignment;
        public BorderValues TopBorder;
        /// <summary>
        /// Border sizes are written as the Size attribute of the border, in eighths of a point, so
        /// 8 gives a 1 pt line.
        /// </summary>
        public UInt32Value TopBorderSizeInEighthPoints;
        public BorderValues LeftBorder;
        public UInt32Value LeftBorderSizeInEighthPoints;
        public BorderValues BottomBorder;
        public UInt32Value BottomBorderSizeInEighthPoints;
        public BorderValues RightBorder;
        public UInt32Value RightBorderSizeInEighthPoints;
        public JustificationValues JustificationValue;

        /// <summary>
        /// Margins are written with type Dxa, so "144" means 144 twentieths of a point, which is
        /// 0.1 inch.
        /// </summary>
        public StringValue BottomMarginWidthInTwentiethsPoints;
        public StringValue TopMarginWidthInTwentiethsPoints;
        public StringValue LeftMarginWidthInTwentiethsPoints;
        public StringValue RightMarginWidthInTwentiethsPoints;

        public StringValue FontName;
        public StringValue FontSizeInHalfPoints;
        public bool Bold;
        public bool Italic;
        public bool Underline;
        public bool Strike;

        public StringValue ShadingFillColor;
        public Int32Value GridSpan;

        public StringValue FontColor;

        public TextDirectionValues TextDirection;

        public StringValue SpacingBetweenLines;
        public StringValue SpacingBetweenLinesAfter;

        /// <summary>
        /// If a color text is left blank or whitespace, MakeTableCellProperties omits the color
        /// attribute for that border.
        /// </summary>
        public StringValue BottomBorderColor;
        public StringValue LeftBorderColor;
        public StringValue RightBorderColor;
        public StringValue TopBorderColor;

        public bool KeepNext;
    }
}
