/*
 * Builds Word paragraph styles for report headings and body text from parameter sets. Each builder
 * first asks StylesGenerator for a template style under the parameter's style id. Only when that
 * returns null does it construct a new custom paragraph style, so a template style comes back
 * unchanged and none of the parameters are applied to it. Fully built styles carry shading,
 * spacing, an optional outline level and font run properties, while derived styles carry only a
 * name and a parent link. HeadlineParams holds the values for one style, and Config groups several
 * of them with document-wide font defaults.
 */
using System;
using System.Drawing;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FontStyle = System.Drawing.FontStyle;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;

namespace ZENTEFEN.Reporting
{
    public static partial class DocxStylesGeneratorForReporting
    {
        /// <summary>
        /// The new style holds only a name and a BasedOn link to the base style's id, so every
        /// formatting property is inherited from that parent; of baseHeadlineParams, only StyleId
        /// is read.
        /// </summary>
        private static Style MakeHeadlineStyleBasedOn(HeadlineParams headlineParams, HeadlineParams baseHeadlineParams, bool copyFromTemplate, WordprocessingDocument templateDocument)
        {
            var result = StylesGenerator.FetchStyleFromTemplate(headlineParams.StyleId, copyFromTemplate, templateDocument);

            if (result == null) 
            {
                result = new Style { Type = StyleValues.Paragraph, StyleId = headlineParams.StyleId, CustomStyle = true };

                // The display name is simply the style id, so the two always match in styles built
                // here.
                var styleName = new StyleName { Val = headlineParams.StyleId };
                var basedOn = new BasedOn { Val = baseHeadlineParams.StyleId };

		        result.Append(styleName);
		        result.Append(basedOn);
            }

            return result;
        }

		private static Style MakeHeadlineStyle(HeadlineParams headlineParams, bool copyFromTemplate, WordprocessingDocument templateDocument)
		{
            var result = StylesGenerator.FetchStyleFromTemplate(headlineParams.StyleId, copyFromTemplate, templateDocument);

            if (result == null)
            {
                result = new Style { Type = StyleValues.Paragraph, StyleId = headlineParams.StyleId, CustomStyle = true };

                var styleName = new StyleName { Val = headlineParams.StyleId };
                // Both the parent and the following-paragraph style are "Standard", so a paragraph
                // typed after a heading falls back to that style.
                var basedOn = new BasedOn { Val = "Standard" };
                var nextParagraphStyle = new NextParagraphStyle { Val = "Standard" };
				var primaryStyle = new PrimaryStyle();

				var styleParagraphProperties = new StyleParagraphProperties();
				// With the Clear pattern, the Fill colour shows as a solid background and the
				// "auto" pattern colour has no visible effect.
				var shading = new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = DocxTools.SystemDrawingColorToColorString(headlineParams.ShadingFill) };
				// OpenXML spacing is measured in twentieths of a point, so 6 pt becomes "120" and
				// 1.5 pt becomes "30"; InvariantCulture keeps a dot as the decimal separator
				// whatever the machine's locale.
				var spacingBetweenLines = new SpacingBetweenLines { After = (headlineParams.SpaceAfterInPt * 20.0).ToString( CultureInfo.InvariantCulture ), Before = (headlineParams.SpaceBeforeInPt * 20.0).ToString(CultureInfo.InvariantCulture) };

		        styleParagraphProperties.Append(shading);
		        styleParagraphProperties.Append(spacingBetweenLines);
			
				// A negative OutlineLevel omits the element entirely, leaving the style without an
				// outline level of its own; 0 and above are written as given.
				if (headlineParams.OutlineLevel >= 0)
				{
					var outlineLevel = new OutlineLevel { Val = headlineParams.OutlineLevel };

                    styleParagraphProperties.Append(outlineLevel);
				}

				// FontSize is in half-points, so 11 pt becomes "22". Bold and Italic are set only
				// when their flag is in FontStyle, and null leaves the property absent;
				// Bold|Italic yields both, while Underline and Strikeout flags are ignored.
				var styleRunProperties = new StyleRunProperties
				{
					RunFonts = new RunFonts { Ascii = headlineParams.FontName, HighAnsi = headlineParams.FontName },
					FontSize = new FontSize { Val = (headlineParams.FontSizeInPt * 2.0).ToString(CultureInfo.InvariantCulture) },
					Bold = (headlineParams.FontStyle & FontStyle.Bold) == FontStyle.Bold ? new Bold() : (Bold)null,
					Italic = (headlineParams.FontStyle & FontStyle.Italic) == FontStyle.Italic ? new Italic() : (Italic)null,
					Color = new Color { Val = DocxTools.SystemDrawingColorToColorString(headlineParams.FontColor) }
				};

		        // The append order name, basedOn, next, qFormat, pPr, rPr follows the child
		        // sequence the WordprocessingML schema requires inside a style element.
		        result.Append(styleName);
		        result.Append(basedOn);
		        result.Append(nextParagraphStyle);                
		        result.Append(primaryStyle);
		        result.Append(styleParagraphProperties);
				result.Append(styleRunProperties);
            }

	        return result;
		}

		/// <summary>
		/// Identical to MakeHeadlineStyle except that the parent and next style are "ZHText", so
		/// the text style is layered on that base.
		/// </summary>
		private static Style MakeTextStyle(HeadlineParams headlineParams, bool copyFromTemplate, WordprocessingDocument templateDocument)
		{
			var result = StylesGenerator.FetchStyleFromTemplate(headlineParams.StyleId, copyFromTemplate, templateDocument);
			
            if (result == null)
            {
                result = new Style { Type = StyleValues.Paragraph, StyleId = headlineParams.StyleId, CustomStyle = true };

                var styleName = new StyleName { Val = headlineParams.StyleId };
                var basedOn = new BasedOn { Val = "ZHText" };
                var nextParagraphStyle = new NextParagraphStyle { Val = "ZHText" };
                var primaryStyle = new PrimaryStyle();

                var styleParagraphProperties = new StyleParagraphProperties();
                var shading = new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = DocxTools.SystemDrawingColorToColorString(headlineParams.ShadingFill) };
                var spacingBetweenLines = new SpacingBetweenLines { After = (headlineParams.SpaceAfterInPt * 20.0).ToString(CultureInfo.InvariantCulture), Before = (headlineParams.SpaceBeforeInPt * 20.0).ToString(CultureInfo.InvariantCulture) };

                styleParagraphProperties.Append(shading);
                styleParagraphProperties.Append(spacingBetweenLines);

                if (headlineParams.OutlineLevel >= 0)
                {
                    var outlineLevel = new OutlineLevel { Val = headlineParams.OutlineLevel };

                    styleParagraphProperties.Append(outlineLevel);
                }

                var styleRunProperties = new StyleRunProperties
                {
                    RunFonts = new RunFonts { Ascii = headlineParams.FontName, HighAnsi = headlineParams.FontName },
                    FontSize = new FontSize { Val = (headlineParams.FontSizeInPt * 2.0).ToString(CultureInfo.InvariantCulture) },
                    Bold = (headlineParams.FontStyle & FontStyle.Bold) == FontStyle.Bold ? new Bold() : (Bold)null,
                    Italic = (headlineParams.FontStyle & FontStyle.Italic) == FontStyle.Italic ? new Italic() : (Italic)null,
                    Color = new Color { Val = DocxTools.SystemDrawingColorToColorString(headlineParams.FontColor) }
                };

                result.Append(styleName);
                result.Append(basedOn);
                result.Append(nextParagraphStyle);                
                result.Append(primaryStyle);
                result.Append(styleParagraphProperties);
                result.Append(styleRunProperties);
			}
			
			return result;
		}

        /// <summary>
        /// Sizes and spacing are given in points and converted to OpenXML units when a style is
        /// built; OutlineLevel below zero means the style gets no outline level.
        /// </summary>
        public sealed class HeadlineParams
        {
            public String StyleId;
            public System.Drawing.Color ShadingFill;
            public System.Drawing.Color FontColor;
            public String FontName;
            public Double FontSizeInPt;
            public FontStyle FontStyle;
            public Double SpaceAfterInPt;
            public Double SpaceBeforeInPt;
            public int OutlineLevel;
        }

        /// <summary>
        /// Bundles the default font with one parameter set per style slot, including headline
        /// variants kept separately as NotInTOC.
        /// </summary>
        public sealed class Config
        {
            public Double DefaultFontSizeInPt;
            public String DefaultFontName;

            public HeadlineParams ZHText;
            public HeadlineParams Section;
            public HeadlineParams Headline1;
            public HeadlineParams Headline2;
            public HeadlineParams Headline3;
            public HeadlineParams Headline1NotInTOC;
            public HeadlineParams Headline2NotInTOC;
            public HeadlineParams Headline3NotInTOC;
        }
    }
}
