/*
 * Static helpers that build WordprocessingML pieces for reports with the Open XML SDK. Images go
 * in through two calls. An ImportImage method adds an ImagePart under an id the caller picks, and
 * MakeDrawing later builds an inline picture whose Blip embeds that same id, so both calls must
 * use matching ids. The text helpers turn strings into Runs and map the ¬ marker to soft hyphens.
 * A DocXCellStyle is turned into paragraph and table-cell properties, and System.Drawing alignment
 * and color values are converted to their Word equivalents.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

#endregion

namespace ZENTEFEN.Reporting {
    public static class DocxTools {
        /// <summary>
        /// Marker that callers put in text where Word may break a word. The text helpers split on
        /// it and write a SoftHyphen element in its place, so the marker itself never reaches the
        /// output.
        /// </summary>
        public const string softHyphen = "¬";

        #region Images

        /// <summary>
        /// A null or empty file name adds no part and returns quietly. The MIME type is worked out
        /// before the file is opened, so an unsupported extension throws before any I/O, and a
        /// missing file makes FileMode.Open throw.
        /// </summary>
        public static void ImportImageFromFile(OpenXmlPartContainer openXmlPartContainer, string imagePartId, string imageFilename) {
            if (string.IsNullOrEmpty(imageFilename)) return;
            string mimeType = FindMIMEType(imageFilename);
            using (Stream stream = new FileStream(imageFilename, FileMode.Open)) {
                ImportImageFromStream(openXmlPartContainer, imagePartId, mimeType, stream);
            }
        }

        /// <summary>
        /// Adds a new ImagePart to the container under imagePartId and copies the stream into it
        /// from the stream's current position. MakeDrawing refers to the picture by this same id.
        /// </summary>
        public static void ImportImageFromStream(OpenXmlPartContainer openXmlPartContainer, string imagePartId, string mimeType, Stream stream) {
            ImagePart imagePart = openXmlPartContainer.AddNewPart<ImagePart>(mimeType, imagePartId);
            imagePart.FeedData(stream);
        }

        /// <summary>
        /// Re-encodes the image as PNG whatever its source format, and registers it as image/png.
        /// </summary>
        public static void ImportImageFromImage(OpenXmlPartContainer openXmlPartContainer, string imagePartId, Image image) {
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            // Save leaves the position at the end of the stream, and FeedData reads from the
            // current position, so without this rewind the part would receive no bytes.
            stream.Seek(0, SeekOrigin.Begin);
            ImportImageFromStream(openXmlPartContainer, imagePartId, "image/png", stream);
        }

        /// <summary>
        /// Compares the end of the file name against four extensions, ignoring case, so "Logo.JPG"
        /// gives image/jpeg. Any other ending throws.
        /// </summary>
        private static string FindMIMEType(string imageFileName) {
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add(".jpg", "image/jpeg");
            map.Add(".jpeg", "image/jpeg");
            map.Add(".png", "image/png");
            map.Add(".gif", "image/gif");

            foreach(string key in map.Keys) {
                if(imageFileName.EndsWith(key, StringComparison.OrdinalIgnoreCase))
                    return map[key];
            }
            throw new Exception("Can't map image file extension to mime type!");
        }
        #endregion

        #region Text

        /// <summary>
        /// Builds one Run from text that may span several lines. Each "\n" becomes a Break, and
        /// inside each line each softHyphen marker becomes a SoftHyphen element between Text
        /// elements. For "a\nb¬c" the children are Text "a", Break, Text "b", SoftHyphen, Text "c".
        /// Null is treated as empty and gives a single empty Text.
        /// </summary>
        public static Run TransformStringToRun(RunProperties runProperties, string text) {
            if(text==null) text = "";

            // Splitting into lines
            string[] lines = text.Split(new[] {"\n"}, StringSplitOptions.None);

            Run retVal = new Run {RunProperties = runProperties};
            for(int lineNumber=0;lineNumber<lines.Length;lineNumber++) {
                string line = lines[lineNumber];

                // The Break goes before every line except the first, so n lines give n-1 breaks.
                if(lineNumber>0) {
                    retVal.Append(new Break());
                }

                // Splitting into soft-hypen separated runs
                string[] parts = line.Split(new[]{softHyphen}, StringSplitOptions.None);
                bool first = true;
                foreach(string hyphenPart in parts) {
                    // The first part has no hyphen before it and every later part has one, so k
                    // markers in a line give k SoftHyphen elements.
                    if(first) {
                        first = false;
                    } else {
                        retVal.Append(new SoftHyphen());
                    }
                    // Preserve keeps leading and trailing spaces of each part, which would
                    // otherwise be at risk next to breaks and hyphens.
                    Text textRun = new Text {Space = SpaceProcessingModeValues.Preserve, Text = hyphenPart};
                    retVal.Append(textRun);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gives white text on a red highlight. A new RunProperties object is built on every call,
        /// so each run has its own.
        /// </summary>
        public static Run MakeRedHighlightedTextRun(string text) {
            return MakeTextRun(new RunProperties {
                Highlight = new Highlight() {Val = HighlightColorValues.Red},
                Color = new DocumentFormat.OpenXml.Wordprocessing.Color() {Val = "ffffff"}
            }, text);
        }

        /// <summary>
        /// Works like TransformStringToRun, except that newlines are not turned into breaks and the
        /// caller chooses the space handling of each Text. The default is Default rather than
        /// Preserve.
        /// </summary>
        public static Run MakeTextRun(RunProperties properties, string text, SpaceProcessingModeValues space = SpaceProcessingModeValues.Default)
            {
            Run retVal = new Run { RunProperties = properties };

            bool first = true;
            foreach (string part in text.Split(new[] { softHyphen }, StringSplitOptions.None))
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    retVal.Append(new SoftHyphen());
                }
                Text textRun = new Text { Space = space, Text = part };
                retVal.Append(textRun);
            }

            return retVal;
        }
        #endregion

        #region Paragraph

        /// <summary>
        /// Wraps a single red-highlighted run in a paragraph that has no paragraph properties.
        /// </summary>
        public static Paragraph MakeRedHighlightedTextParagraph(string s) {
            Paragraph retVal = new Paragraph(MakeRedHighlightedTextRun(s));
            return retVal;
        }

        /// <summary>
        /// Copies justification, line spacing and keep-with-next from the style. With the Auto line
        /// rule, Line is read in 240ths of a line, so "240" is single spacing and "360" is
        /// one-and-a-half. After is the space below the paragraph in twentieths of a point.
        /// </summary>
        public static ParagraphProperties MakeParagraphProperties(DocXCellStyle docXCellstyle) {
            ParagraphProperties retVal = new ParagraphProperties();

            retVal.Justification = new Justification() { Val = docXCellstyle.JustificationValue };
            retVal.SpacingBetweenLines = new SpacingBetweenLines {
                LineRule = LineSpacingRuleValues.Auto,
                Line = docXCellstyle.SpacingBetweenLines,
                After = docXCellstyle.SpacingBetweenLinesAfter
            };

            // The KeepNext element is added only when the flag is set; it tells Word to keep this
            // paragraph on the same page as the next one.
            if (docXCellstyle.KeepNext) {
                retVal.KeepNext = new KeepNext();
            }
            return retVal;
        }

        #endregion Paragraph

        #region Cell

        /// <summary>
        /// Turns a cell style into TableCellProperties. Vertical alignment, four borders, four
        /// margins, shading, column span and text direction are always written. A border color is
        /// added only when its text is not blank.
        /// </summary>
        public static TableCellProperties MakeTableCellProperties(DocXCellStyle docXCellStyle) {
            TableCellProperties retVal = new TableCellProperties();

            retVal.TableCellVerticalAlignment = new TableCellVerticalAlignment();
            retVal.TableCellVerticalAlignment.Val = docXCellStyle.VerticalAlignment;

            retVal.TableCellBorders = new TableCellBorders();
            retVal.TableCellBorders.TopBorder = new TopBorder();
            retVal.TableCellBorders.TopBorder.Val = docXCellStyle.TopBorder;
            // Border Size is in eighths of a point, so 4 gives a half-point line.
            retVal.TableCellBorders.TopBorder.Size = docXCellStyle.TopBorderSizeInEighthPoints;
            // A blank or whitespace color leaves the attribute out, so Word falls back to its
            // default color. The Value of the StringValue is read here, so every color field needs
            // to be assigned.
            if (!string.IsNullOrWhiteSpace(docXCellStyle.TopBorderColor.Value)) {
                retVal.TableCellBorders.TopBorder.Color = docXCellStyle.TopBorderColor;
            }

            retVal.TableCellBorders.LeftBorder = new LeftBorder();
            retVal.TableCellBorders.LeftBorder.Val = docXCellStyle.LeftBorder;
            retVal.TableCellBorders.LeftBorder.Size = docXCellStyle.LeftBorderSizeInEighthPoints;
            if (!string.IsNullOrWhiteSpace(docXCellStyle.LeftBorderColor.Value)) {
                retVal.TableCellBorders.LeftBorder.Color = docXCellStyle.LeftBorderColor;
            }

            retVal.TableCellBorders.BottomBorder = new BottomBorder();
            retVal.TableCellBorders.BottomBorder.Val = docXCellStyle.BottomBorder;
            retVal.TableCellBorders.BottomBorder.Size = docXCellStyle.BottomBorderSizeInEighthPoints;
            if (!string.IsNullOrWhiteSpace(docXCellStyle.BottomBorderColor.Value)) {
                retVal.TableCellBorders.BottomBorder.Color = docXCellStyle.BottomBorderColor;
            }

            retVal.TableCellBorders.RightBorder = new RightBorder();
            retVal.TableCellBorders.RightBorder.Val = docXCellStyle.RightBorder;
            retVal.TableCellBorders.RightBorder.Size = docXCellStyle.RightBorderSizeInEighthPoints;
            if (!string.IsNullOrWhiteSpace(docXCellStyle.RightBorderColor.Value)) {
                retVal.TableCellBorders.RightBorder.Color = docXCellStyle.RightBorderColor;
            }

            retVal.TableCellMargin = new TableCellMargin();
            retVal.TableCellMargin.TopMargin = new TopMargin();
            retVal.TableCellMargin.TopMargin.Width = docXCellStyle.TopMarginWidthInTwentiethsPoints;
            // Dxa marks the width as twentieths of a point, 1440 to the inch, so "113" is about 2
            // mm.
            retVal.TableCellMargin.TopMargin.Type = TableWidthUnitValues.Dxa;
            retVal.TableCellMargin.LeftMargin = new LeftMargin();
            retVal.TableCellMargin.LeftMargin.Width = docXCellStyle.LeftMarginWidthInTwentiethsPoints;
            retVal.TableCellMargin.LeftMargin.Type = TableWidthUnitValues.Dxa;
            retVal.TableCellMargin.BottomMargin = new BottomMargin();
            retVal.TableCellMargin.BottomMargin.Width = docXCellStyle.BottomMarginWidthInTwentiethsPoints;
            retVal.TableCellMargin.BottomMargin.Type = TableWidthUnitValues.Dxa;
            retVal.TableCellMargin.RightMargin = new RightMargin();
            retVal.TableCellMargin.RightMargin.Width = docXCellStyle.RightMarginWidthInTwentiethsPoints;
            retVal.TableCellMargin.RightMargin.Type = TableWidthUnitValues.Dxa;

            retVal.Shading = new Shading();
            // The Clear pattern with a Fill paints the whole cell in the fill color; for example
            // "D9D9D9" gives light gray.
            retVal.Shading.Val = ShadingPatternValues.Clear;
            retVal.Shading.Fill = docXCellStyle.ShadingFillColor;

            // GridSpan is the number of grid columns the cell covers, where 1 is an ordinary
            // single cell.
            retVal.GridSpan = new GridSpan() { Val = docXCellStyle.GridSpan };

            retVal.TextDirection = new TextDirection {Val = docXCellStyle.TextDirection};

            return retVal;
        }

        #endregion

        #region Miscellaneous conversion

        /// <summary>
        /// Only the horizontal part of the alignment counts, so TopCenter, MiddleCenter and
        /// BottomCenter all give Center. A value outside the nine listed cases falls to the default
        /// label and gives Left.
        /// </summary>
        public static JustificationValues GetJustifiationValueFromContentAlignment(ContentAlignment contentAlignment) {
            JustificationValues retVal;
            switch (contentAlignment) {
                default:
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    retVal = JustificationValues.Left;
                    break;
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    retVal = JustificationValues.Center;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    retVal = JustificationValues.Right;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Produces the six-digit RRGGBB hex form and drops alpha. For example, Color.Orange (255,
        /// 165, 0) becomes "FFA500", and an empty color becomes Word's "auto".
        /// </summary>
        public static string SystemDrawingColorToColorString(System.Drawing.Color color) {
            if (color.IsEmpty) return "auto";
            return color.R.ToString("X2") + color.G.ToString("X2") +color.B.ToString("X2");
        }

        #endregion miscellaneous conversion

        #region Drawings

        /// <summary>
        /// Builds an inline picture that sits in the text flow. Sizes go from millimetres to EMUs
        /// at 36000 per mm, so 50 mm becomes 1800000, and the same extent goes to the inline box
        /// and to the picture transform so the two agree. imageId is used for both property Ids and
        /// names. imagePartId must be the id given to an ImportImage method. The Uri marks the
        /// graphic data as holding a picture.
        /// </summary>
        public static Drawing MakeDrawing(uint imageId, string imagePartId, ImageSize imageSize) {
            return new Drawing(
     new DW.Inline(
         new DW.Extent() { Cx = (long)(imageSize.WidthInMm * 36000), Cy = (long)(imageSize.HeightInMm * 36000) },
         new DW.DocProperties() { Id = imageId, Name = "Inline " + imageId },
         new A.Graphic(
             new A.GraphicData(
                 new PIC.Picture(
                     new PIC.NonVisualPictureProperties(
                         new PIC.NonVisualDrawingProperties { Id = imageId, Name = "Picture" + imageId},
                         new PIC.NonVisualPictureDrawingProperties()),
                     new PIC.BlipFill(
                         new A.Blip() { Embed = imagePartId, CompressionState = A.BlipCompressionValues.Print },
                         new A.Stretch(
                            new A.FillRectangle())),
                     new PIC.ShapeProperties(
                         new A.Transform2D(
                             new A.Offset() { X = 0L, Y = 0L },
                             new A.Extents() { Cx = (long)(imageSize.WidthInMm * 36000), Cy = (long)(imageSize.HeightInMm * 36000) }),
                         new A.PresetGeometry(
                             new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }))) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })) {
                                 // Zero distances leave no extra gap between the image and the
                                 // surrounding text.
                                 DistanceFromTop = (UInt32Value)0U,
                                 DistanceFromBottom = (UInt32Value)0U,
                                 DistanceFromLeft = (UInt32Value)0U,
                                 DistanceFromRight = (UInt32Value)0U,
                             });
        }



        #endregion drawings
    }
}
