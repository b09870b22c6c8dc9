/*
 * Builds one-paragraph headers and footers for a Word document with the Open XML SDK, from the
 * font, texts and content width set in its public fields before the calls. Both paragraphs get a
 * right tab stop at the content width, so whatever follows the tab character lands at the right
 * margin. In the header that is the image; in the footer it is the page text and the PAGE field.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Erzeugt Kopf- und Fußzeile eines DOCX: Kopfzeile Text links, Bild (Logo) rechtsbündig;
	/// Fußzeile Text links, Seitennummer rechtsbündig.
	/// </summary>
	public class HeaderAndFooterGenerator
	{
		public string FontName;
		public string FontSizeInHalfPoints;
		public string FooterText;
		public string HeaderText;
		public UintIdSupplier ImageIdSupplier;
		public int ContentWidthInTwips;

		/// <summary>
		/// A new RunProperties is built for each run because an Open XML element can have only one
		/// parent. An empty font name or size leaves that property out, so the document's style
		/// applies.
		/// </summary>
		private RunProperties MakeRunProperties()
		{
			RunProperties properties = new RunProperties();
			if (!string.IsNullOrEmpty(FontName))
				properties.Append(new RunFonts { Ascii = FontName, HighAnsi = FontName, ComplexScript = FontName });
			if (!string.IsNullOrEmpty(FontSizeInHalfPoints))
				properties.Append(new FontSize { Val = FontSizeInHalfPoints });
			return properties;
		}

		private ParagraphProperties MakeParagraphProperties(int spaceAfterInTwips)
		{
			return new ParagraphProperties(
				new Tabs(new TabStop { Val = TabStopValues.Right, Position = ContentWidthInTwips }),
				new SpacingBetweenLines { After = spaceAfterInTwips.ToString() });
		}

		/// <param name="cx">Bildbreite in EMU</param>
		/// <param name="cy">Bildhöhe in EMU</param>
		/// <param name="spaceAfterInTwips">Abstand nach der Kopfzeile</param>
		public void GenerateDefaultHeaderPartContent(HeaderPart headerPart, string imagePartId, long cx, long cy, int spaceAfterInTwips)
		{
			Paragraph paragraph = new Paragraph(MakeParagraphProperties(spaceAfterInTwips));
			paragraph.Append(DocxTools.MakeTextRun(MakeRunProperties(), HeaderText ?? "", SpaceProcessingModeValues.Preserve));
			paragraph.Append(new Run(new TabChar()));
			// Without a supplier, every image gets id 1.
			uint imageId = ImageIdSupplier != null ? ImageIdSupplier.NewId() : 1U;
			// One millimetre is 36000 EMU, so cx 1800000 gives a width of 50 mm.
			paragraph.Append(new Run(DocxTools.MakeDrawing(imageId, imagePartId,
				new ImageSize { WidthInMm = cx / 36000.0, HeightInMm = cy / 36000.0 })));
			headerPart.Header = new Header(paragraph);
			headerPart.Header.Save();
		}

		public void GenerateDefaultFooterPartContent(FooterPart footerPart)
		{
			Paragraph paragraph = new Paragraph(MakeParagraphProperties(0));
			paragraph.Append(DocxTools.MakeTextRun(MakeRunProperties(), FooterText ?? "", SpaceProcessingModeValues.Preserve));
			paragraph.Append(new Run(new TabChar()));
			paragraph.Append(DocxTools.MakeTextRun(MakeRunProperties(), ELoc.Get("PrintLL.page", "Seite") + " ", SpaceProcessingModeValues.Preserve));
			// The page number is a complex field made of begin, the PAGE instruction, separate, a
			// cached result "1" that Word shows until it updates fields, and end.
			paragraph.Append(new Run(MakeRunProperties(), new FieldChar { FieldCharType = FieldCharValues.Begin }));
			paragraph.Append(new Run(MakeRunProperties(), new FieldCode(" PAGE ") { Space = SpaceProcessingModeValues.Preserve }));
			paragraph.Append(new Run(MakeRunProperties(), new FieldChar { FieldCharType = FieldCharValues.Separate }));
			paragraph.Append(DocxTools.MakeTextRun(MakeRunProperties(), "1"));
			paragraph.Append(new Run(MakeRunProperties(), new FieldChar { FieldCharType = FieldCharValues.End }));
			footerPart.Footer = new Footer(paragraph);
			footerPart.Footer.Save();
		}
	}
}
