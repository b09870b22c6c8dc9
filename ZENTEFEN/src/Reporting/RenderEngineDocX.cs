/*
 * Renders a report's item list into a Word .docx file using the Open XML SDK. RenderReport hands
 * DocumentCreator a config whose AddStyles and MakeContent callbacks receive a Settings object as
 * their argument. AddStyles fills the styles part with ZH* paragraph styles built from the
 * report's default style collection. MakeContent stores the output document, the two id suppliers
 * and the print width on Settings, then walks the items in order, turning each one into body
 * elements via TransformItem. Each embedded image gets a relationship id from PartIdSupplier and a
 * drawing id from ImageIdSupplier, so those must be set before any Transform method runs. Lengths
 * arrive in millimetres, with -99.0 marking an unset value, and are converted to points,
 * twentieths or eighths of a point when written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Static, so all per-report state travels in the Settings instance passed down the call chain;
	/// the only shared static this class writes is RenderEngineGDI.NewPage.
	/// </summary>
	public static class RenderEngineDocX
	{
		public static string createEmfExe = @"CreateEmf.exe";

		/// <summary>
		/// 72 points per inch divided by 25.4 mm per inch gives about 2.8346 points per millimetre;
		/// the converters multiply this by 20 for twentieths of a point or by 8 for eighths.
		/// </summary>
		private const double POINT_PER_MM = 72.0 / 25.4;

		/// <summary>
		/// Each name becomes a style id through string concatenation ("" + StyleId.ZHText gives
		/// "ZHText"), both when AddStyles defines the style and when paragraphs reference it. The
		/// literal "ZHText" in the paragraph-property builders and the "NotInTOC" suffix in
		/// GetParagraphStyleIdFromRpHeadlineType must match these names by hand.
		/// </summary>
		private enum StyleId
		{
			ZHSection,
			ZHHeadline1,
			ZHHeadline2,
			ZHHeadline3,
			ZHHeadline1NotInTOC,
			ZHHeadline2NotInTOC,
			ZHHeadline3NotInTOC,
			ZHText
		}

		/// <summary>
		/// Translates the caller's Config and the report's page layout into a
		/// DocumentCreator.Config and runs the document creation once; all item rendering happens
		/// later in the MakeContent callback.
		/// </summary>
		public static void RenderReport(Config config, Reporting reporting)
		{
			// UseSpecialHeaderAndFooterForFirstPage is the negation of
			// PrintHeaderFooterOnFirstPage, so a report that hides the header on page one asks for
			// a separate first-page header and footer. Styles come from AddStyles instead of
			// copying the template's style and numbering parts, and the Settings placed in
			// Argument is the object AddStyles and MakeContent later receive.
			DocumentCreator.Config newConfig = new DocumentCreator.Config
			{
				OutputFileName = config.OutputFileName,
				TemplateFileName = config.TemplateFileName,
				MakeContent = MakeContent,
				DocxSectionProperties =
					new DocxSectionProperties
					{
						PrintHeaderAndFooter = config.PrintHeaderAndFooter,
						PageMarginTop = reporting.PageMarginTop,
						PageMarginBottom = reporting.PageMarginBottom,
						PageMarginLeft = reporting.PageMarginLeft,
						PageMarginRight = reporting.PageMarginRight,
						StartPageNumbersWith = reporting.FirstPageNumber,
						UseSpecialHeaderAndFooterForFirstPage = !reporting.PrintHeaderFooterOnFirstPage
					},
				ChangeHeaderAndFooter = config.ChangeHeaderAndFooter,
				FooterText = config.FooterText,
				DoGenerateHeaderAndFooter = config.GenerateHeaderAndFooter,
				HeaderFontName = config.HeaderFontName,
				HeaderFontSizeInHalfPoints = config.HeaderFontSizeInHalfPoints,
				HeaderImage = config.HeaderImage,
				HeaderText = config.HeaderText,
				UpdateFieldsOnOpen = config.UpdateFieldsOnOpen,
				CopyStyleDefinitionPartAndNumberingDefinitionPart = false,
				CopyStandardStylesFromTemplate = true,
				InformAboutPageSizeAndMargins =
					delegate
						{
						},
				Argument = new Settings
				{
					Config = config,
					Reporting = reporting
				},
				DefaultFontSize = config.DefaultFontSize,
				AddStyles = AddStyles,
				IAmInMergingMode = false
			};

			// AddStyles and MakeContent both give up on any argument that is not a Settings, so
			// the Argument built above is what connects them to this report.
			DocumentCreator.CreateDocument(newConfig);
		}

		/// <summary>
		/// Maps one report item to the body elements that represent it. The order of the type tests
		/// matters: a headline with an image and a table that is not rendered as graphics are
		/// handled before the general paragraph branch. firstItem is passed through so the very
		/// first item never gets a page break before it.
		/// </summary>
		public static IEnumerable<OpenXmlElement> TransformItem(
			Settings settings, RpItemBase rpItemBase, bool firstItem)
		{
			List<OpenXmlElement> result = new List<OpenXmlElement>();

			// A headline that carries an image becomes a two-cell table (image left, text right);
			// a headline without one becomes a plain styled paragraph further down.
			if (rpItemBase is RpItemHeadline && (rpItemBase as RpItemHeadline).Image != null)
			{
				// nur in Tabelle wrappen, wenn Headline ein Bild beinhaltet
				OpenXmlElement headlineTableAsOpenXmlElement = TransformRpItemHeadlineToTable(
					rpItemBase as RpItemHeadline, settings.WordprocessingDocument, settings.PartIdSupplier,
					settings.ImageIdSupplier, firstItem);

				result.Add(headlineTableAsOpenXmlElement);
			}

			else if (rpItemBase is RpItemTable && !(rpItemBase as RpItemTable).RenderAsGraphics && !(rpItemBase is RpItemTOC))
			{
				// A natively rendered table yields a spacer paragraph, the table and a trailing
				// empty paragraph. The test above keeps an RpItemTOC out of this branch so it
				// reaches the table-of-contents branch. Page break, keep-with-next and upper
				// distance are not applied on this path.
				result.AddRange(TransformRpItemTable(settings, rpItemBase as RpItemTable));
			}

			else if (rpItemBase is RpItemInsertWord)
			{
				// Contents of an external Word file are copied element by element;
				// SetParagraphProperties is not applied to them either.
				result.AddRange(TransformRpItemInsertWord(settings, rpItemBase as RpItemInsertWord));
			}

			else
			{
				// Every remaining item type produces exactly one paragraph, which then receives
				// the item's layout properties.
				Paragraph paragraph;

				if (rpItemBase is RpChart)
				{
					paragraph = TransformRpChartToParagraph(settings, rpItemBase as RpChart);
				}
				else if (rpItemBase is RpItemHeadline)
				{
					paragraph = TransformRpItemHeadlineToParagraph(
						rpItemBase as RpItemHeadline);
				}
				else if (rpItemBase is RpItemImage)
				{
					paragraph = TransformRpItemImageToParagraph(settings, rpItemBase as RpItemImage);
				}
				else if (rpItemBase is RpItemTOC)
				{
					// Builds a TOC field whose outline-level range comes from
					// Config.TableOfContentDepth.
					paragraph = TransformRpItemTOCToParagraph(settings.Config.TableOfContentDepth);
				}
				else if (rpItemBase is RpItemTable && (rpItemBase as RpItemTable).RenderAsGraphics)
				{
					// A table flagged RenderAsGraphics is painted to a 300 by 300 dpi bitmap and
					// embedded as a picture.
					paragraph = TransformRpItemTableToParagraphWithImage(
						settings, rpItemBase as RpItemTable, 300f, 300f);
				}
				else if (rpItemBase is RpItemText)
				{
					paragraph = TransformRpItemTextToParagraph(
						rpItemBase as RpItemText);
				}
				else if (rpItemBase is RpItemUserdraw)
				{
					paragraph = TransformRpItemUserdrawToParagraph(
						settings, rpItemBase as RpItemUserdraw);
				}
				else
				{
					// Unknown item types still yield an empty paragraph, so their page break and
					// spacing settings take effect.
					paragraph = new Paragraph();
				}

				if (paragraph != null)
				{
					// Runs after the transform so that page break, keep-with-next and upper
					// distance replace whatever the transform set on the same properties.
					SetParagraphProperties(rpItemBase, paragraph, firstItem);
					result.Add(paragraph);
				}
			}

			return result;
		}

		/// <summary>
		/// Embeds the headline's image in the main document part and wraps it with the headline
		/// text in a layout table.
		/// </summary>
		private static OpenXmlElement TransformRpItemHeadlineToTable(
			RpItemHeadline rpItemHeadline, WordprocessingDocument outputDocument,
			StringIdSupplier partIdSupplier, UintIdSupplier imageIdSupplier, bool firstItem)
		{
			// If any link of the Image.Image.Image chain is missing, an error paragraph
			// highlighted in red is returned in place of the table.
			if (rpItemHeadline == null || rpItemHeadline.Image == null ||
				rpItemHeadline.Image.Image == null || rpItemHeadline.Image.Image.Image == null)
			{
				return DocxTools.MakeRedHighlightedTextParagraph(
					"Fehler beim Zugriff auf das Abschnittsbild.");
			}

			RpContentImage rpContentImage = rpItemHeadline.Image.Image;

			// The drawing id and relationship id are drawn fresh here; the image must be imported
			// under relationshipId before the drawing that references it is written.
			uint imageId = imageIdSupplier.NewId();
			string relationshipId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			Image image = rpContentImage.Image;

			DocxTools.ImportImageFromImage(
				outputDocument.MainDocumentPart, relationshipId, image);

			var imageSize =
				new ImageSize
				{
					HeightInMm = rpContentImage.GetHeight(),
					WidthInMm = rpContentImage.GetWidth()
				};

			var drawing = DocxTools.MakeDrawing(imageId, relationshipId, imageSize);

			// The returned table stands for the whole headline; TransformItem adds no separate
			// paragraph for it.
			return GenerateHeadlineTable(rpItemHeadline, drawing, firstItem);
		}

		/// <summary>
		/// Builds a one-row table with two borderless, auto-width cells: the drawing on the left
		/// and the headline text on the right, vertically centred against the image. The text
		/// paragraph uses the same headline style id as an image-less headline, so it keeps the
		/// headline's formatting.
		/// </summary>
		private static Table GenerateHeadlineTable(
			RpItemHeadline rpHeadline, Drawing drawing, bool firstItem)
		{
			// The style id depends on the headline level and on DoNotShowInTOC, for example
			// ZHHeadline2NotInTOC.
			string pStyle = GetParagraphStyleIdFromRpHeadlineType(rpHeadline.HeadlineType, rpHeadline.DoNotShowInTOC);
			string text = rpHeadline.Text.Text;

			Table result = new Table();

			// table properties
			TableProperties tableProperties = new TableProperties();
			// This style id differs from the one MakeTableProperties uses for data tables.
			TableStyle tableStyle = new TableStyle { Val = "Tabellenraster" };
			TableWidth tableWidth = new TableWidth { Width = "0", Type = TableWidthUnitValues.Auto };
			TableLook tableLook = new TableLook { Val = "04A0" };
			tableProperties.Append(tableStyle);
			tableProperties.Append(tableWidth);
			tableProperties.Append(tableLook);

			// table grid
			TableGrid tableGrid = new TableGrid();
			GridColumn gridColumn0 = new GridColumn { Width = "1540" };
			GridColumn gridColumn1 = new GridColumn { Width = "919" };
			tableGrid.Append(gridColumn0);
			tableGrid.Append(gridColumn1);

			// row
			TableRow row = new TableRow();

			// cell 0
			TableCell tableCell0 = new TableCell();
			TableCellProperties tableCellProperties0 = new TableCellProperties();
			TableCellWidth tableCellWidth0 = new TableCellWidth { Width = "0", Type = TableWidthUnitValues.Auto };
			TableCellBorders tableCellBorders0 = new TableCellBorders();
			TopBorder topBorder0 = new TopBorder { Val = BorderValues.None };
			LeftBorder leftBorder0 = new LeftBorder { Val = BorderValues.None };
			BottomBorder bottomBorder0 = new BottomBorder { Val = BorderValues.None };
			RightBorder rightBorder0 = new RightBorder { Val = BorderValues.None };
			tableCellBorders0.Append(topBorder0);
			tableCellBorders0.Append(leftBorder0);
			tableCellBorders0.Append(bottomBorder0);
			tableCellBorders0.Append(rightBorder0);
			tableCellProperties0.Append(tableCellWidth0);
			tableCellProperties0.Append(tableCellBorders0);

			Paragraph paragraph0 = new Paragraph();
			ParagraphProperties paragraphProperties0 = new ParagraphProperties();
			SpacingBetweenLines spacingBetweenLines0 = new SpacingBetweenLines { Before = "0" };
			paragraphProperties0.Append(spacingBetweenLines0);

			Run run0 = new Run();
			RunProperties runProperties0 = new RunProperties();
			NoProof noProof0 = new NoProof();
			Languages languages0 = new Languages { EastAsia = "de-DE" };
			runProperties0.Append(noProof0);
			runProperties0.Append(languages0);

			run0.Append(runProperties0);
			run0.Append(drawing);
			paragraph0.Append(paragraphProperties0);
			paragraph0.Append(run0);

			// The item's layout settings go onto the image cell's paragraph, so a requested page
			// break places the whole headline table on a new page. A set UpperDistance replaces
			// the Before="0" spacing added above.
			SetParagraphProperties(rpHeadline, paragraphProperties0, firstItem);

			tableCell0.Append(tableCellProperties0);
			tableCell0.Append(paragraph0);

			// cell 1
			TableCell tableCell1 = new TableCell();
			TableCellProperties tableCellProperties1 = new TableCellProperties();
			TableCellWidth tableCellWidth1 = new TableCellWidth { Width = "0", Type = TableWidthUnitValues.Auto };
			TableCellBorders tableCellBorders1 = new TableCellBorders();
			TopBorder topBorder1 = new TopBorder { Val = BorderValues.None };
			LeftBorder leftBorder1 = new LeftBorder { Val = BorderValues.None };
			BottomBorder bottomBorder1 = new BottomBorder { Val = BorderValues.None };
			RightBorder rightBorder1 = new RightBorder { Val = BorderValues.None };
			tableCellBorders1.Append(topBorder1);
			tableCellBorders1.Append(leftBorder1);
			tableCellBorders1.Append(bottomBorder1);
			tableCellBorders1.Append(rightBorder1);
			// Centring the text cell vertically lines the headline up with the middle of the
			// image, whatever the image's height.
			TableCellVerticalAlignment tableCellVerticalAlignment = new TableCellVerticalAlignment
			{ Val = TableVerticalAlignmentValues.Center };
			tableCellProperties1.Append(tableCellWidth1);
			tableCellProperties1.Append(tableCellBorders1);
			tableCellProperties1.Append(tableCellVerticalAlignment);

			Paragraph paragraph1 = new Paragraph();
			ParagraphProperties paragraphProperties1 = new ParagraphProperties();
			ParagraphStyleId paragraphStyleId = new ParagraphStyleId { Val = pStyle };
			SpacingBetweenLines spacingBetweenLines1 = new SpacingBetweenLines { Before = "0" };
			// The outline level is set directly on the paragraph in addition to the style.
			OutlineLevel outlineLevel1 = new OutlineLevel { Val = 0 };
			paragraphProperties1.Append(paragraphStyleId);
			paragraphProperties1.Append(spacingBetweenLines1);
			paragraphProperties1.Append(outlineLevel1);

			Run run1 = new Run();
			DocumentFormat.OpenXml.Wordprocessing.Text headlineParagraphText = new Text { Text = text };
			run1.Append(headlineParagraphText);
			paragraph1.Append(paragraphProperties1);
			paragraph1.Append(run1);

			tableCell1.Append(tableCellProperties1);
			tableCell1.Append(paragraph1);

			// fertige Zeile
			row.Append(tableCell0);
			row.Append(tableCell1);

			// fertige Tabelle
			result.Append(tableProperties);
			result.Append(tableGrid);
			result.Append(row);

			return result;
		}

		/// <summary>
		/// Builds the paragraph style set from the report's default style collection and installs
		/// it as the output document's styles. Section and headline levels 1 to 3 receive outline
		/// levels 0 to 3; the body text style and the NotInTOC headline variants receive -1. The
		/// NotInTOC variants reuse the formatting of their visible counterparts.
		/// </summary>
		private static void AddStyles(
			WordprocessingDocument outputDocument, object argument, bool copyStandardStylesFromTemplate,
			WordprocessingDocument templateDocument)
		{
			// Without a Settings argument the method returns and leaves the document's styles
			// unchanged.
			if (!(argument is Settings)) return;

			var config =
				new DocxStylesGeneratorForReporting.Config()
				{
					DefaultFontSizeInPt = Reporting.DefaultStyleCollection.textStyle.FontSizePt,
					DefaultFontName = Reporting.DefaultStyleCollection.textStyle.FontName,

					ZHText = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHText, Reporting.DefaultStyleCollection.textStyle, -1),

					Section = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHSection, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.HeadlineSection), 0),
					
					Headline1 = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHHeadline1, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline1), 1),
					
					Headline2 = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHHeadline2, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline2), 2),
					
					Headline3 = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHHeadline3, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline3), 3),

					Headline1NotInTOC = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHHeadline1NotInTOC, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline1), -1),
					
					Headline2NotInTOC = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHHeadline2NotInTOC, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline2), -1),
					
					Headline3NotInTOC = RpContentStyleToHeadlineParams(
						"" + StyleId.ZHHeadline3NotInTOC, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline3), -1)
				};

			// Assigning Styles replaces the whole styles tree, so StyleDefinitionsPart must
			// already exist in the output document; the template document is passed along to the
			// generator.
			outputDocument.MainDocumentPart.StyleDefinitionsPart.Styles = DocxStylesGeneratorForReporting.GenerateStyles(config, templateDocument);
		}

		/// <summary>
		/// Copies colours, font, size, style and spacing one to one from the report style into the
		/// generator's parameter object and attaches the given style id and outline level.
		/// </summary>
		private static DocxStylesGeneratorForReporting.HeadlineParams RpContentStyleToHeadlineParams(
			string styleId, RpContentStyle rpContentStyle, int outlineLevel)
		{
			return new DocxStylesGeneratorForReporting.HeadlineParams()
			{
				StyleId = styleId,
				ShadingFill = rpContentStyle.BackgroundColor,
				FontColor = rpContentStyle.ForegroundColor,
				FontName = rpContentStyle.FontName,
				FontSizeInPt = rpContentStyle.FontSizePt,
				FontStyle = rpContentStyle.FontStyle,
				SpaceAfterInPt = rpContentStyle.SpaceAfterPt,
				SpaceBeforeInPt = rpContentStyle.SpaceBeforePt,
				OutlineLevel = outlineLevel
			};
		}

		/// <summary>
		/// The content callback. It fills the runtime fields of Settings first, because every
		/// Transform method reads the output document, id suppliers, PrintWidth or MergeDicts from
		/// there. It then appends each item's elements to the body in report order.
		/// </summary>
		private static void MakeContent(
			WordprocessingDocument outputDocument, PageSize pageSize, PageMargin pageMargin,
			StringIdSupplier partIdSupplier, UintIdSupplier imageIdSupplier, object argument)
		{
			Settings settings = argument as Settings;
			// A missing or wrong-typed argument aborts document creation with an exception.
			if (settings == null)
			{
				throw new Exception();
			}

			settings.WordprocessingDocument = outputDocument;
			settings.PartIdSupplier = partIdSupplier;
			settings.ImageIdSupplier = imageIdSupplier;
			// Page width minus left and right margins is divided by 56.69..., which equals 20 ×
			// POINT_PER_MM, turning twentieths of a point back into millimetres. Example: 11906 −
			// 1418 − 1418 = 9070, and 9070 / 56.69 ≈ 160 mm.
			settings.PrintWidth = (1 / 56.6929133858268) * ((uint)pageSize.Width - (uint)pageMargin.Left - (uint)pageMargin.Right);
			// One MergeDicts instance serves every inserted Word file in this document, so their
			// remapped bookmarks, styles, numbering and footnotes all go through a single shared
			// mapping.
			settings.MergeDicts = new MergeDicts(outputDocument);

			int i = 0;
			bool firstItem = true;

			foreach (RpItemBase rpItemBase in settings.Reporting.Items)
			{
				System.Collections.Generic.IEnumerable<OpenXmlElement> transformedItems =
					 TransformItem(settings, rpItemBase, firstItem);
				// Elements are appended as soon as each item is transformed; any image parts they
				// reference were already added to the package during the transform.
				outputDocument.MainDocumentPart.Document.Body.Append(transformedItems);

				if (settings.Config.EBackgroundWorker != null)
				{
					// Progress is reported as whole percent after each item. Example: with 4
					// items, the second item reports 2 × 100 / 4 = 50.
					settings.Config.EBackgroundWorker.ReportProgress((++i) * 100 / settings.Reporting.Items.Count);

					if (settings.Config.EBackgroundWorker.CancellationPending)
					{
						// On cancellation the method returns quietly, so the document holds only
						// the items appended so far.
						return;
					}
				}
				// Cleared after the first pass so that every later item may start a new page.
				firstItem = false;
			}
		}

		/// <summary>
		/// Copies every top-level body element of an external .docx into the report. Along with
		/// each element it brings over the parts and definitions that element references:
		/// hyperlinks, images, styles, numbering and footnotes.
		/// </summary>
		private static List<OpenXmlElement> TransformRpItemInsertWord(
			Settings settings, RpItemInsertWord rpItemInsertWord)
		{
			ElementFilter elementFilter = new ElementFilter();

			var outputElements = new List<OpenXmlElement>();

			string inputFileName = rpItemInsertWord.Filename;
			// Opened read-only; the document is disposed when the using block ends, so all copying
			// from it has to finish inside the loop.
			using (var inputDocument =
				 WordprocessingDocument.Open(inputFileName, false))
			{
				foreach (OpenXmlElement childElement in
					 inputDocument.MainDocumentPart.Document.Body.ChildElements)
				{
					// A deep clone keeps the source document untouched and gives an element with
					// no parent, which can be appended to the output body.
					var filteredElement = elementFilter.FilterElements(
						inputFileName, childElement.CloneNode(true));

					// The element is added to the list before the Merge steps run; those steps
					// modify this same object in place.
					outputElements.Add(filteredElement);

					// Bookmark ids are remapped through the shared MergeDicts, and section
					// properties inside the element are adjusted before anything else is copied.
					MergeTools.AdjustBookmarkIds(filteredElement, settings.MergeDicts);
					MergeTools.AdjustSectionProperties(filteredElement);
					// Hyperlink and image relationships are recreated in the output package with
					// ids from the shared suppliers, so the references inside the element point at
					// parts of the output document.
					MergeTools.CopyLinks(
						inputDocument, filteredElement, settings.PartIdSupplier,
						settings.WordprocessingDocument);
					MergeTools.CopyImages(
						inputDocument, filteredElement, settings.PartIdSupplier,
						settings.ImageIdSupplier, settings.WordprocessingDocument);
					// Styles, numbering definitions and footnotes used by the element are copied
					// into the output document's parts through the shared MergeDicts.
					MergeTools.CopyUsedStyles(inputDocument, filteredElement,
						settings.MergeDicts, settings.WordprocessingDocument);
					MergeTools.CopyNumberingDefinitions(inputDocument, filteredElement,
						settings.MergeDicts, settings.WordprocessingDocument);
					MergeTools.CopyFootnotes(inputDocument, filteredElement,
						settings.MergeDicts, settings.WordprocessingDocument);
				}

				return outputElements;
			}
		}

		/// <summary>
		/// Emits an optional spacer paragraph, the Word table built column by column and row by
		/// row, and a trailing empty paragraph with no spacing after.
		/// </summary>
		private static List<OpenXmlElement> TransformRpItemTable(Settings settings, RpItemTable rpItemTable)
		{
			var result = new List<OpenXmlElement>();

			// oberer Abstand
			if (rpItemTable.UpperDistance != -99.0)
			{
				// The spacer's Before spacing is the upper distance in points minus the default
				// font size, times 20, clamped at zero. Example: 10 mm is 28.35 pt, minus 11 gives
				// 17.35, and times 20 rounds to "347".
				result.Add(new Paragraph(new ParagraphProperties(
					new SpacingBetweenLines
					{
						Before = Math.Round(Math.Max((rpItemTable.UpperDistance * POINT_PER_MM - settings.Config.DefaultFontSize) * 20.0, 0.0)).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
						After = "0"
					})));
			}

			// Table properties and the grid are passed first, ahead of the rows appended below,
			// matching the element order WordprocessingML expects for a table.
			Table tableWordObject = new Table(
				 MakeTableProperties(rpItemTable),
				 MakeTableGrid(rpItemTable));

			int rowCount = rpItemTable.RowCount;

			TableRow[] tableRows = new TableRow[rowCount];

			for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
			{
				// Each RpTableRow becomes one TableRow, with cells built in column order.
				tableRows[rowIndex] = MakeTableRow(settings, rpItemTable, rowIndex);
			}

			tableWordObject.Append(tableRows);
			result.Add(tableWordObject);

			// unterer Abstand
			result.Add(new Paragraph(new ParagraphProperties(
				new SpacingBetweenLines { After = "0" })));

			return result;
		}

		/// <summary>
		/// Renders a user-draw callback into a white 300 dpi JPEG and embeds it at the requested
		/// millimetre size.
		/// </summary>
		private static Paragraph TransformRpItemUserdrawToParagraph(Settings settings, RpItemUserdraw rpItemUserdraw)
		{
			RpContentUserdraw rpContentUserdraw = rpItemUserdraw.Userdraw;

			var imageSize =
				 new ImageSize
				 {
					 WidthInMm = rpContentUserdraw.Width,
					 HeightInMm = rpContentUserdraw.Height
				 };

			// Millimetres are converted to pixels at 300 dpi and truncated. Example: 50 mm × 300 /
			// 25.4 = 590.55, giving 590 px.
			int width_px = (int)(rpContentUserdraw.Width * 300 / 25.4);
			int height_px = (int)(rpContentUserdraw.Height * 300 / 25.4);

			Bitmap bitmap = new Bitmap(width_px, height_px);
			bitmap.SetResolution(300, 300);
			// Because PageUnit is set to millimetres just below, this rectangle is in whole
			// millimetres (truncated), not pixels; it is both the white background and the clip
			// passed to the callback.
			Rectangle rect = new Rectangle(0, 0, (int)imageSize.WidthInMm, (int)imageSize.HeightInMm);

			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.PageUnit = GraphicsUnit.Millimeter;
			graphics.FillRectangle(Brushes.White, rect);
			PaintEventArgs renderPEA = new PaintEventArgs(graphics, rect);
			// The callback paints into the bitmap through the supplied Graphics; nothing is
			// embedded until it returns.
			rpContentUserdraw.UserdrawFunction(renderPEA);

			MemoryStream imageStream = new MemoryStream();
			// Saved as JPEG and rewound so that ImportImageFromStream reads from the start.
			bitmap.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			imageStream.Seek(0, System.IO.SeekOrigin.Begin);

			string imageRelationshipId = settings.PartIdSupplier.NewId(
				 settings.WordprocessingDocument.MainDocumentPart);
			DocxTools.ImportImageFromStream(
				 settings.WordprocessingDocument.MainDocumentPart, imageRelationshipId,
				 "image/jpeg", imageStream);

			Paragraph result = new Paragraph();
			result.Append(new Run(
				 DocxTools.MakeDrawing
					 (settings.ImageIdSupplier.NewId(), imageRelationshipId, imageSize)));

			// The bitmap and stream are handed to the report for later disposal; when Reporting is
			// null they are not registered anywhere.
			if (settings.Reporting != null)
			{
				settings.Reporting.AddObjectToDispose(bitmap);
				settings.Reporting.AddObjectToDispose(imageStream);
			}

			return result;
		}

		/// <summary>
		/// Rasterises a table to a bitmap at the given dpi and embeds it as an image item. Its
		/// layout properties are copied over so the picture is placed like the table would have
		/// been.
		/// </summary>
		private static Paragraph TransformRpItemTableToParagraphWithImage(
			Settings settings, RpItemTable rpTable, float xDpi, float yDpi)
		{
			// The conversion result is cast to PITable, so it must be a table print item.
			PITable printItem = (PITable)RenderEngineTools.ConvertRpItemTableToPrintItem(rpTable);
			// The width is either the table's explicit width or the print width minus its left
			// distance.
			double tableWidth = GetTableWidth(rpTable, settings.PrintWidth);

			// verhindern, dass die letzte UserDraw-Funktion ausgeführt wird
			RenderEngineGDI.NewPage = true;

			// The height argument is 0.0 and the width is the computed table width in millimetres.
			Bitmap image = printItem.PaintToBitmap(tableWidth, 0.0, xDpi, yDpi);
			// Tabelle als Bild mit fester Breite erstellen
			// relativ zur physikalischen Seitenbreite (incl. Ränder!)
			var rpItemImage = new RpItemImage();
			// The image item is sized by width only, using the table width just computed.
			rpItemImage.Image = new RpContentImage(image, tableWidth, 0, RpImageSizeType.Width);
			// alle anderen Eigenschaften kopieren
			rpItemImage.HeadlineType = rpTable.HeadlineType;
			rpItemImage.LeftDistance = rpTable.LeftDistance;
			rpItemImage.Name = rpTable.Name;
			rpItemImage.NewPage = rpTable.NewPage;
			rpItemImage.NoPageFeedAfter = rpTable.NoPageFeedAfter;
			rpItemImage.UpperDistance = rpTable.UpperDistance;
			rpItemImage.Width = rpTable.Width;

			if (settings.Reporting != null)
			{
				// The bitmap stays alive until the report disposes it, since the image branch
				// encodes it after this method returns.
				settings.Reporting.AddObjectToDispose(image);
			}

			// Delegates embedding and indentation to the image path; TransformItem then applies
			// the table's page and spacing settings to the result.
			return TransformRpItemImageToParagraph(settings, rpItemImage);
		}

		/// <summary>
		/// Draws the chart to an in-memory EMF and embeds it. An unset width falls back to
		/// Reporting.MaximumWidth, and an unset height is passed as 0.
		/// </summary>
		private static Paragraph TransformRpChartToParagraph(Settings settings, RpChart rpChart)
		{
			string imageRelationshipId = settings.PartIdSupplier.NewId(settings.WordprocessingDocument.MainDocumentPart);

			using (MemoryStream imageStream = new MemoryStream())
			{
				// The chart is built fresh from the RpChart for each call.
				var chart = RenderEngineTools.CreateDundasChart(rpChart);

				// wenn .NET-Funktion opportun ist, Font-Größen anpassen
				AdjustScaledFontsOnChart(chart);

				// EmfDual output keeps the chart as a vector metafile, embedded with the
				// image/x-emf content type.
				chart.SaveImage(imageStream, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.EmfDual);
				imageStream.Seek(0, System.IO.SeekOrigin.Begin);
				DocxTools.ImportImageFromStream(
					settings.WordprocessingDocument.MainDocumentPart, imageRelationshipId,
					"image/x-emf", imageStream);
			}

			var imageSize =
				new ImageSize
				{
					WidthInMm = (rpChart.Width != -99.0) ? rpChart.Width : Reporting.MaximumWidth,
					HeightInMm = (rpChart.Height != -99.0) ? rpChart.Height : 0
				};

			return new Paragraph(new Run(
				DocxTools.MakeDrawing(
					settings.ImageIdSupplier.NewId(), imageRelationshipId, imageSize)));
		}

		/// <summary>
		/// Divides every chart, title, annotation, legend, series and axis font size by the saved
		/// UI auto-scale factor. Any exception stops the adjustment silently, leaving the fonts not
		/// yet reached unchanged.
		/// </summary>
		private static void AdjustScaledFontsOnChart(
			System.Windows.Forms.DataVisualization.Charting.Chart chart)
		{
			try
			{
				chart.Font = AdjustScaledFont(chart.Font);

				foreach (var title in chart.Titles)
				{
					title.Font = AdjustScaledFont(title.Font);
				}

				foreach (var annotation in chart.Annotations)
				{
					annotation.Font = AdjustScaledFont(annotation.Font);
				}

				foreach (var legend in chart.Legends)
				{
					legend.Font = AdjustScaledFont(legend.Font);
				}

				foreach (var series in chart.Series)
				{
					series.Font = AdjustScaledFont(series.Font);
				}

				foreach (var chartArea in chart.ChartAreas)
				{
					foreach (var axis in chartArea.Axes)
					{
						axis.TitleFont = AdjustScaledFont(axis.TitleFont);

						// Axis label styles can be null, so their font is only adjusted when a
						// label style exists.
						if (axis.LabelStyle != null)
						{
							axis.LabelStyle.Font = AdjustScaledFont(axis.LabelStyle.Font);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns a new font with the same family and the size divided by the scale factor; null
		/// stays null. Example: 12 pt with factor 1.5 becomes 8 pt.
		/// </summary>
		private static System.Drawing.Font AdjustScaledFont(System.Drawing.Font font)
		{
			if (font == null)
			{
				return null;
			}

			var newSize = font.Size / ZENTEFEN.UI.EForm.SavedAutoScaleFactor;

			return new System.Drawing.Font(font.FontFamily, newSize);
		}

		private static Paragraph TransformRpChartToParagraph_FileBased(
			Settings settings, RpChart rpChart)
		{
			string imageRelationshipId =
				 settings.PartIdSupplier.NewId(settings.WordprocessingDocument.MainDocumentPart);

			string dataFilename = null;
			string emfFileName = null;

			try
			{
				// prepare data file name
				int counter = 0;
				while (dataFilename == null || System.IO.File.Exists(dataFilename))
				{
					dataFilename =
						 System.IO.Path.Combine(
						 ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.InstanceBase.FaD.TempDir,
							 "chart" + (counter == 0 ? "" : counter.ToString()));
					++counter;
				}

				// prepare emf file name
				counter = 0;
				while (emfFileName == null || System.IO.File.Exists(emfFileName))
				{
					emfFileName =
						 System.IO.Path.Combine(
						 ZENTEFEN.UI.Frontend.ZENTEFENApplicationBase.InstanceBase.FaD.TempDir,
							 "emf" + (counter == 0 ? "" : counter.ToString()) + ".emf");
					++counter;
				}

				rpChart.ToFile(dataFilename);

				string arguments = string.Format("\"{0}\" \"{1}\"", dataFilename, emfFileName);
				if (!System.Diagnostics.Process.Start(
						System.IO.Path.Combine(Application.StartupPath, createEmfExe), arguments)
					 .WaitForExit(5000))
				{
					throw new Exception("process.WaitForExit: request to terminate denied");
				}

				// Bild im emf-Format lesen
				string imagePartType = "image/x-emf";
				using (System.IO.Stream stream = new System.IO.FileStream(
						 emfFileName, System.IO.FileMode.Open))
				{
					DocxTools.ImportImageFromStream(
						 settings.WordprocessingDocument.MainDocumentPart, imageRelationshipId,
						 imagePartType, stream);
				}
			}
			catch (Exception)
			{
				return TransformRpChartToParagraph(settings, rpChart);
			}
			finally
			{
				// Temporäre Daten löschen
				try
				{
					System.IO.File.Delete(dataFilename);
				}
				catch { }

				try
				{
					System.IO.File.Delete(emfFileName);
				}
				catch { }
			}

			var imageSize =
				new ImageSize
				{
					WidthInMm = (rpChart.Width != -99.0) ? rpChart.Width : Reporting.MaximumWidth,
					HeightInMm = (rpChart.Height != -99.0) ? rpChart.Height : 0
				};

			return new Paragraph(new Run(
					 DocxTools.MakeDrawing(
						settings.ImageIdSupplier.NewId(), imageRelationshipId, imageSize)));
		}

		/// <summary>
		/// Embeds a report image. A Bitmap is re-encoded as PNG; with no in-memory image, the file
		/// named by FileName is imported instead. Any other Image type, or no image and no file
		/// name, yields an empty paragraph. A relationship id is drawn from PartIdSupplier before
		/// the check, so it is drawn even when nothing is imported.
		/// </summary>
		private static Paragraph TransformRpItemImageToParagraph(
			Settings settings, RpItemImage rpItemImage)
		{
			string imageRelationshipId = settings.PartIdSupplier.NewId(
				settings.WordprocessingDocument.MainDocumentPart);

			if (rpItemImage.Image.Image != null)
			{
				if (rpItemImage.Image.Image is Bitmap)
				{
					MemoryStream stream = new MemoryStream();
					(rpItemImage.Image.Image as Bitmap).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
					stream.Seek(0, System.IO.SeekOrigin.Begin);
					DocxTools.ImportImageFromStream(
						 settings.WordprocessingDocument.MainDocumentPart, imageRelationshipId,
						 "image/png", stream);
				}
				else
				{
					return new Paragraph();
				}
			}
			else
			{
				if (rpItemImage.Image.FileName != null)
				{
					DocxTools.ImportImageFromFile(
						 settings.WordprocessingDocument.MainDocumentPart, imageRelationshipId,
						 rpItemImage.Image.FileName);
				}
				else
				{
					return new Paragraph();
				}
			}

			var imageSize =
				new ImageSize
				{
					WidthInMm = rpItemImage.Image.GetWidth(),
					HeightInMm = rpItemImage.Image.GetHeight()
				};

			// An unset left distance gives no indent. Example: 10 mm × 2.8346 × 20 = 566.9, which
			// rounds to "567".
			string leftIndentation =
				(rpItemImage.LeftDistance != -99.0)
					? ConvertMmToRoundedTwentiethsPointsString(rpItemImage.LeftDistance)
					: "0";

			// The paragraph is centred and indented left by LeftDistance, with the drawing sized
			// by GetWidth and GetHeight in millimetres.
			return new Paragraph(
				new ParagraphProperties
				{
					Indentation = new Indentation { Left = leftIndentation },
					Justification = new Justification { Val = JustificationValues.Center }
				},
				new Run(
					DocxTools.MakeDrawing(
						settings.ImageIdSupplier.NewId(), imageRelationshipId, imageSize)));
		}

		/// <summary>
		/// Builds a headline paragraph that carries only the headline style id; its font and colour
		/// come from the ZH styles set up by AddStyles.
		/// </summary>
		private static Paragraph TransformRpItemHeadlineToParagraph(RpItemHeadline rpItemHeadline)
		{
			Paragraph resultPParagraph = new Paragraph();

			resultPParagraph.Append(MakeParagraphPropertiesForHeadline(
				rpItemHeadline.HeadlineType, rpItemHeadline.DoNotShowInTOC));

			Run[] runs;

			// PTF text is split on line ends; each line after the first is preceded by a run with
			// a Break, so all lines stay within one paragraph.
			if (rpItemHeadline.Text.IsPTF)
			{
				var newRuns = new List<Run>();

				string[] lines = rpItemHeadline.Text.Text.Split(new[] { "\n", "\r\n" },
					StringSplitOptions.None);
				for (int i = 0; i < lines.Length; ++i)
				{
					string line = lines[i];

					if (i > 0)
					{
						// nicht neue Zeile, sondern Textumbruch
						newRuns.Add(new Run(new Break()));
					}

					// Each line starts from empty run properties, so PTF formatting never carries
					// over from one line to the next.
					newRuns.AddRange(TransformPTFToRuns(new RunProperties(), line));
				}

				runs = newRuns.ToArray();
			}
			else
			{
				// Plain text becomes a single run.
				runs = new[]{
							 DocxTools.TransformStringToRun(
								 new RunProperties(), rpItemHeadline.Text.Text)};
			}

			resultPParagraph.Append(runs);

			return resultPParagraph;
		}

		private static Run[] TransformPTFToRuns(RunProperties runPropertiesP, string textParameter)
		{
			// Starting at -2 makes the first search begin at index 0; afterwards position + 2
			// skips past the closing bar and its specifier letter.
			int position = -2; // position of the last processed format specifier character
			bool moreSpecifierAreThere = true;
			var runs = new List<Run>();

			while (moreSpecifierAreThere)
			{
				// get next plaintext
				int nextSpecifierIndex = textParameter.IndexOf('|', position + 2);

				// A following bar opens a marked section; the next bar closes it and the character
				// right after that bar is the specifier.
				string plainText2Append;
				if (nextSpecifierIndex == -1)
				{
					// end of string - no valid format specifier found anymore
					moreSpecifierAreThere = false;
					// No more opening bars, so the remaining text is the final plain segment and
					// the loop ends after this pass.
					plainText2Append = textParameter.Substring(position + 2);
				}
				else
				{
					plainText2Append = textParameter.Substring(position + 2,
						nextSpecifierIndex - position - 2);

					// get next specifier
					position = textParameter.IndexOf('|', nextSpecifierIndex + 1);

					// An opening bar with no closing bar is rejected.
					if (position == -1)
					{
						throw new Exception
							("RenderEngineDocX: |-sign missing");
					}
				}

				// add plain text, if any
				if (plainText2Append.Length > 0)
				{
					// Plain text keeps its spaces (Preserve); marked text uses Default spacing.
					runs.Add(DocxTools.MakeTextRun(
						 (RunProperties)runPropertiesP.Clone(),
						 plainText2Append, SpaceProcessingModeValues.Preserve));
				}

				if (moreSpecifierAreThere)
				{
					// add marked (specifier) text
					// transform LineBreak into '|'
					char specifierChar = Char.ToUpper(textParameter[position + 1]);
					// A vertical tab inside marked text is turned into a literal bar, which cannot
					// otherwise appear there.
					string markedText
						 = textParameter.Substring(nextSpecifierIndex + 1,
								position - nextSpecifierIndex - 1).Replace(
								"\u000B", "|");

					// Each case ends with continue, which moves on to the next iteration of the
					// while loop, not out of the switch.
					switch (specifierChar)
					{
						case 'B':
							{
								var runPropertiesThis = (RunProperties)runPropertiesP.Clone();
								runPropertiesThis.Bold = new Bold();
								runs.Add(DocxTools.MakeTextRun(runPropertiesThis, markedText, SpaceProcessingModeValues.Default));
								continue;
							}
						case 'D':
							{
								var runPropertiesThis = (RunProperties)runPropertiesP.Clone();
								runPropertiesThis.VerticalTextAlignment =
									 new VerticalTextAlignment
									 {
										 Val = VerticalPositionValues.Subscript
									 };
								runs.Add(DocxTools.MakeTextRun(runPropertiesThis, markedText, SpaceProcessingModeValues.Default));
								continue;
							}
						case 'H':
							{
								var runPropertiesThis = (RunProperties)runPropertiesP.Clone();
								runPropertiesThis.VerticalTextAlignment =
									 new VerticalTextAlignment
									 {
										 Val = VerticalPositionValues.Superscript
									 };
								runs.Add(DocxTools.MakeTextRun(runPropertiesThis, markedText, SpaceProcessingModeValues.Default));
								continue;
							}
						case 'I':
							{
								var runPropertiesThis = (RunProperties)runPropertiesP.Clone();
								runPropertiesThis.Italic = new Italic();
								runs.Add(DocxTools.MakeTextRun(runPropertiesThis, markedText, SpaceProcessingModeValues.Default));
								continue;
							}
						case 'U':
							{
								try
								{
									var runPropertiesThis = (RunProperties)runPropertiesP.Clone();

									// Several hex codes joined by + become ordinary characters in
									// one text run. Example: "41+42" gives "AB".
									if (markedText.Contains("+"))
									{
										// es wurde eine Kombination aus mehreren Symbolen angegeben
										List<char> charCodes = new List<char>();

										foreach (var hexCharCode in
											markedText.Split(new []{'+'}))
										{
											char charCode =
												(char)Int32.Parse(
												hexCharCode, System.Globalization.NumberStyles.AllowHexSpecifier);

											charCodes.Add(charCode);
										}

										string symbolString = new string(charCodes.ToArray());

										runs.Add(DocxTools.MakeTextRun(
											runPropertiesThis, symbolString, SpaceProcessingModeValues.Default));
									}
									else
									{
										// genau ein Symbol wurde angegeben
										var charCode =
											Int32.Parse(
												markedText, System.Globalization.NumberStyles.AllowHexSpecifier);
										// A single code becomes an Arial SymbolChar with four hex
										// digits. Example: "41" gives "0041".
										var symbolCode = charCode.ToString("X4");

										runs.Add(new Run(
											new SymbolChar { Char = symbolCode, Font = "Arial" })
											{ RunProperties = runPropertiesThis });
									}

									continue;
								}
								catch (System.FormatException)
								{
									// A malformed hex code is rethrown as a general exception that
									// names the offending text.
									throw new Exception
										("RenderEngineDocX: invalid code for symbol: <" + markedText + ">");
								}
							}
						case 'N':
							{
								runs.Add(DocxTools.MakeTextRun(
									(RunProperties)runPropertiesP.Clone(), markedText, SpaceProcessingModeValues.Default));
								continue;
							}
						default:
							{
								// Any other specifier letter aborts rendering with an exception.
								throw new Exception
									 ("RenderEngineDocX: Invalid Format specifier: <" + specifierChar + ">");
							}
					}
				}
			}

			return runs.ToArray();
		}

		/// <summary>
		/// Only Single and None are mapped; any other border style throws.
		/// </summary>
		private static BorderValues TransformRpBorderStyleToBorderValues(RpBorderStyle rpBorderStyle)
		{
			switch (rpBorderStyle)
			{
				case RpBorderStyle.Single: return BorderValues.Single;
				case RpBorderStyle.None: return BorderValues.None;
				default: throw new Exception("Can't convert RpBorderStyle.");
			}
		}

		/// <summary>
		/// Converts styled text to runs. PTF text is split into lines joined by Break runs and
		/// parsed for markup; other text becomes one run. Both use run properties derived from the
		/// style.
		/// </summary>
		private static Run[] TransformRpContentTextToRuns(
			RpContentStyle rpContentStyle, RpContentText rpContentText)
		{
			if (rpContentText.IsPTF)
			{
				var result = new List<Run>();
				
				string[] lines = rpContentText.DocXText.Split(
					new[] { "\n", "\r\n" }, StringSplitOptions.None);

				for (int i = 0; i < lines.Length; ++i)
				{
					string line = lines[i];

					if (i > 0)
					{
						// eine andere Zeile, nicht nur Zeilenumbruch (<br>) 
						result.Add(new Run(new Break()));
					}

					// New run properties are built for each line, so each line's runs share no
					// property objects with other lines.
					result.AddRange(TransformPTFToRuns(MakeRunProperties(rpContentStyle), line));
				}

				return result.ToArray();
			}

			return new[]{DocxTools.TransformStringToRun(
				MakeRunProperties(rpContentStyle), rpContentText.DocXText)};
		}

		/// <summary>
		/// Chooses the renderer by cell content type. Colour bars, images and user drawings become
		/// embedded JPEG drawings; text and rotated text become runs in the cell's style. Anything
		/// else becomes a red-highlighted run naming the unsupported type.
		/// </summary>
		private static Run[] TransformRpTableContentToRuns(
			Settings settings, RpTableCell rpTableCell, RpItemTable rpItemTable)
		{
			Run[] result;

			RpContentBase rpContentBase = rpTableCell.Content;

			if (rpContentBase is RpContentColorBar)
			{
				result = TransformRpContentColorBarToRuns(settings, rpTableCell,
					rpItemTable, rpContentBase as RpContentColorBar);
			}
			else if (rpContentBase is RpContentImage)
			{
				result = TransformRpContentImageToRuns(
					settings, rpContentBase as RpContentImage);
			}
			else if (rpContentBase is RpContentText)
			{
				RpContentText rpContentText = rpContentBase as RpContentText;

				var style = RpCellStyleToRpContentStyle(rpTableCell.Style);

				result = TransformRpContentTextToRuns(style, rpContentText);
			}
			else if (rpContentBase is RpContentRotatedText)
			{
				RpContentRotatedText rpContentText = rpContentBase as RpContentRotatedText;

				// Rotated text is rendered as ordinary runs from its inner text; the rotation
				// itself comes from the TextDirection set in MakeDocXCellStyle.
				result = TransformRpContentTextToRuns(
					RpCellStyleToRpContentStyle(rpTableCell.Style), rpContentText.text);
			}
			else if (rpContentBase is RpContentUserdraw)
			{
				result = TransformRpContentMultiUserdrawToRuns(
					settings, rpContentBase as RpContentUserdraw);
			}
			else
			{
				result = new[]{DocxTools.MakeRedHighlightedTextRun(
					rpContentBase.GetType().Name + " not supported...")};
			}

			return result;
		}

		/// <summary>
		/// Carries font, size, style and both colours over; space before and after are fixed at 0,
		/// since table cells use their own paragraph spacing.
		/// </summary>
		private static RpContentStyle RpCellStyleToRpContentStyle(RpCellStyle style)
		{
			return new RpContentStyle(
				style.FontName, style.FontSizePt, style.FontStyle, style.ForegroundColor,
				style.BackgroundColor, 0, 0);
		}

		/// <summary>
		/// Paints a cell's user-draw callback into a white JPEG six pixels wider than its 300 dpi
		/// size. The drawing is still declared at the content's millimetre size.
		/// </summary>
		private static Run[] TransformRpContentMultiUserdrawToRuns(
			 Settings settings, RpContentUserdraw rpContentUserdraw)
		{
			ImageSize imageSize = new ImageSize();
			imageSize.HeightInMm = rpContentUserdraw.Height;
			imageSize.WidthInMm = rpContentUserdraw.Width;

			// Example: 20 mm × 300 / 25.4 = 236.2, truncated to 236, plus 6 gives 242 px.
			int width_px = (int)(rpContentUserdraw.Width * 300 / 25.4) + 6;
			int height_px = (int)(rpContentUserdraw.Height * 300 / 25.4);

			Bitmap bitmap = new Bitmap(width_px, height_px);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.FillRectangle(Brushes.White, 0, 0, width_px, height_px);
			// The clip rectangle leaves out the extra 6 px on the right; PageUnit is not changed
			// here, so the callback works in pixels.
			Rectangle rect = new Rectangle(0, 0, width_px - 6, height_px);

			PaintEventArgs renderPEA = new PaintEventArgs(graphics, rect);
			rpContentUserdraw.UserdrawFunction(renderPEA);

			MemoryStream imageStream = new MemoryStream();
			bitmap.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			imageStream.Seek(0, System.IO.SeekOrigin.Begin);

			string partId = settings.PartIdSupplier.NewId(
				settings.WordprocessingDocument.MainDocumentPart);

			DocxTools.ImportImageFromStream(
				settings.WordprocessingDocument.MainDocumentPart, partId,
				 "image/jpeg", imageStream);

			return new[] {new Run(DocxTools.MakeDrawing(
				settings.ImageIdSupplier.NewId(), partId, imageSize))};
		}

		/// <summary>
		/// Re-draws a cell image onto a white JPEG using the same pixel sizing and 6 px extra width
		/// as the user-draw cells. A null image gives a blank white picture.
		/// </summary>
		private static Run[] TransformRpContentImageToRuns(
			Settings settings, RpContentImage rpContentImage)
		{
			ImageSize imageSize = new ImageSize();
			imageSize.HeightInMm = rpContentImage.Height;
			imageSize.WidthInMm = rpContentImage.Width;

			int width_px = (int)(rpContentImage.Width * 300 / 25.4) + 6;
			int height_px = (int)(rpContentImage.Height * 300 / 25.4);

			Bitmap bitmap = new Bitmap(width_px, height_px);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.FillRectangle(Brushes.White, 0, 0, width_px, height_px);
			if (rpContentImage.Image != null)
			{
				// The image is stretched to fill the left width_px − 6 by height_px pixels,
				// whatever its own aspect ratio.
				graphics.DrawImage(rpContentImage.Image, 0, 0, width_px - 6, height_px);
			}

			MemoryStream imageStream = new MemoryStream();
			bitmap.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			imageStream.Seek(0, System.IO.SeekOrigin.Begin);

			string partId = settings.PartIdSupplier.NewId(
				settings.WordprocessingDocument.MainDocumentPart);

			DocxTools.ImportImageFromStream(
				settings.WordprocessingDocument.MainDocumentPart, partId,
				 "image/jpeg", imageStream);

			return new[]{new Run(DocxTools.MakeDrawing(
				settings.ImageIdSupplier.NewId(), partId, imageSize))};
		}

		/// <summary>
		/// Fixed layout makes Word use the grid column widths from MakeTableGrid rather than
		/// fitting columns to content.
		/// </summary>
		private static TableProperties MakeTableProperties(RpItemTable rpItemTable)
		{
			TableProperties result = new TableProperties();

			result.TableStyle = new TableStyle { Val = "Tabellengitternetz" };
			result.TableWidth = MakeTableWidth(rpItemTable);
			result.TableLayout = new TableLayout { Type = TableLayoutValues.Fixed };
			result.TableLook = new TableLook { Val = "04A0" };
			// Indentation is given in Dxa units, that is twentieths of a point.
			result.TableIndentation = new TableIndentation { Type = TableWidthUnitValues.Dxa, Width = 56 };

			return result;
		}

		/// <summary>
		/// One grid column per report column, each with its millimetre width in twentieths of a
		/// point. Example: 30 mm × 2.8346 × 20 = 1700.8, which rounds to "1701".
		/// </summary>
		private static TableGrid MakeTableGrid(RpItemTable rpItemTable)
		{
			TableGrid result = new TableGrid();
			List<GridColumn> gridColumnList = new List<GridColumn>();

			foreach (RpTableColumn rpTableColumn in rpItemTable.Columns)
			{
				var gridColumn = new GridColumn
				{
					Width =
						Math.Round(rpTableColumn.Width * POINT_PER_MM * 20.0).
							ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat)
				};

				gridColumnList.Add(gridColumn);
			}

			result.Append(gridColumnList.ToArray());

			return result;
		}

		/// <summary>
		/// Builds one row cell by cell. Each cell gets properties and one paragraph derived from
		/// its DocXCellStyle, then the cell's run formatting is forced onto every run, image runs
		/// included.
		/// </summary>
		private static TableRow MakeTableRow(Settings settings, RpItemTable rpItemTable, int rowIndex)
		{
			RpTableRow rpTableRow = rpItemTable[rowIndex];

			var tableRow = new TableRow
			{
				TableRowProperties = MakeTableRowProperties(rpTableRow, rowIndex)
			};

			int cellCount = rpTableRow.CellCount;

			for (int columnIndex = 0; columnIndex < cellCount; ++columnIndex)
			{
				RpTableCell rpTableCell = rpTableRow[columnIndex];

				DocXCellStyle docXCellStyle = MakeDocXCellStyle(settings, rpTableCell);

				var tableCell = new TableCell(DocxTools.MakeTableCellProperties(docXCellStyle));

				Paragraph paragraph = new Paragraph(MakeParagraphPropertiesForTable(docXCellStyle));

				var runs = TransformRpTableContentToRuns(settings, rpTableCell, rpItemTable);
				foreach (var r in runs)
				{
					// Runs that carry no properties yet, such as drawing runs, get an empty set so
					// the overrides below have a target.
					r.RunProperties = r.RunProperties ?? new RunProperties();

					// Font and size are written only when they differ from the default text style;
					// otherwise the runs keep what the ZHText paragraph style provides.
					if (rpTableCell.Style.FontName != Reporting.DefaultStyleCollection.textStyle.FontName)
					{
						r.RunProperties.RunFonts = r.RunProperties.RunFonts ?? new RunFonts();
						r.RunProperties.RunFonts.Ascii = docXCellStyle.FontName;
						r.RunProperties.RunFonts.HighAnsi = docXCellStyle.FontName;
						r.RunProperties.RunFonts.ComplexScript = docXCellStyle.FontName;
					}

					if (rpTableCell.Style.FontSizePt != Reporting.DefaultStyleCollection.textStyle.FontSizePt)
					{
						r.RunProperties.FontSize = r.RunProperties.FontSize ?? new FontSize();
						// The size is the half-point string built in MakeDocXCellStyle, for
						// example "18" for 9 pt.
						r.RunProperties.FontSize.Val = docXCellStyle.FontSizeInHalfPoints;
					}

					if (docXCellStyle.Bold)
						r.RunProperties.Bold = new Bold();

					if (docXCellStyle.Italic)
						r.RunProperties.Italic = new Italic();

					if (docXCellStyle.Underline)
						r.RunProperties.Underline = new Underline();

					if (docXCellStyle.Strike)
						r.RunProperties.Strike = new Strike();

					// The colour is always overwritten with the cell's foreground colour,
					// replacing any colour set by MakeRunProperties.
					r.RunProperties.Color = new Color { Val = docXCellStyle.FontColor };
				}

				paragraph.Append(runs);

				tableCell.Append(paragraph);
				tableRow.Append(tableCell);
			}

			return tableRow;
		}

		/// <summary>
		/// Every row is marked CantSplit, so it is not broken across pages. Rows whose index is
		/// below the table's NumHeaderRow also get TableHeader, which Word repeats at the top of
		/// each page. Example: NumHeaderRow 2 marks rows 0 and 1.
		/// </summary>
		private static TableRowProperties MakeTableRowProperties(
			RpTableRow rpTableRow, int rowIndex)
		{
			var result = new TableRowProperties(
				MakeTableRowHeight(rpTableRow),
				new CantSplit());

			if (rowIndex < rpTableRow.table.NumHeaderRow)
			{
				result.Append(new TableHeader());
			}

			return result;
		}

		/// <summary>
		/// Ensures the paragraph has a properties element, then applies the item's layout settings
		/// to it.
		/// </summary>
		private static void SetParagraphProperties(
			RpItemBase rpItemBase, Paragraph paragraph, bool firstItem)
		{
			if (paragraph.ParagraphProperties == null)
			{
				// Inserted at position 0 because paragraph properties must be the first child of a
				// paragraph.
				paragraph.InsertAt(new ParagraphProperties(), 0);
			}

			SetParagraphProperties(
				rpItemBase, paragraph.ParagraphProperties, firstItem);
		}

		/// <summary>
		/// Applies the item's page break, keep-with-next and upper distance. Each setting is
		/// written only when the item asks for it, so other properties are left as the transform
		/// built them.
		/// </summary>
		private static void SetParagraphProperties(
			RpItemBase rpItemBase, ParagraphProperties paragraphProperties, bool firstItem)
		{
			// No page break before the first item of the report, so the document never begins with
			// a blank page.
			if (rpItemBase.NewPage && !firstItem)
			{
				paragraphProperties.PageBreakBefore =
					new PageBreakBefore { Val = true };
			}

			// NoPageFeedAfter keeps this paragraph on the same page as the next one.
			if (rpItemBase.NoPageFeedAfter)
			{
				paragraphProperties.KeepNext =
					new KeepNext { Val = true };
			}

			// A set UpperDistance replaces any spacing element assigned earlier, including its
			// After value. Example: 5 mm becomes "283".
			if (rpItemBase.UpperDistance != -99.0)
			{
				paragraphProperties.SpacingBetweenLines =
					new SpacingBetweenLines
					{
						Before = ConvertMmToRoundedTwentiethsPointsString(rpItemBase.UpperDistance)
					};
			}
		}

		/// <summary>
		/// Collects everything needed for one cell's properties and paragraph: alignment, four
		/// borders, paddings, font flags, shading, column span, colour, spacing, text direction and
		/// keep-with-next.
		/// </summary>
		private static DocXCellStyle MakeDocXCellStyle(Settings settings, RpTableCell rpTableCell)
		{
			RpCellStyle rpCellStyle = rpTableCell.Style;
			// Unset (-99.0) border thicknesses are replaced by 0.1 mm before conversion, which is
			// 2 eighths of a point after rounding.
			rpCellStyle.BottomBorder.Thickness =
				 GetValueOrDefault(rpCellStyle.BottomBorder.Thickness, 0.1);
			rpCellStyle.LeftBorder.Thickness =
				 GetValueOrDefault(rpCellStyle.LeftBorder.Thickness, 0.1);
			rpCellStyle.RightBorder.Thickness =
				 GetValueOrDefault(rpCellStyle.RightBorder.Thickness, 0.1);
			rpCellStyle.TopBorder.Thickness =
				 GetValueOrDefault(rpCellStyle.TopBorder.Thickness, 0.1);

			// KeepNext is true for row-header cells and for first-column cells in the first three
			// or last three rows, since && binds tighter than ||. Example: with RowCount 10,
			// column 0 of rows 0, 1, 2, 7, 8 and 9.
			var docXCellStyle =
				new DocXCellStyle
				{
					JustificationValue =
						DocxTools.GetJustifiationValueFromContentAlignment(
							 rpTableCell.Style.Alignment),
					VerticalAlignment =
						GetTableVerticalAlignmentValueFromContentAlignment(
							 rpTableCell.Style.Alignment),

					BottomBorder =
						TransformRpBorderStyleToBorderValues(rpCellStyle.BottomBorder.BorderStyle),
					BottomBorderSizeInEighthPoints =
						ConvertMmToEighthPoints(rpCellStyle.BottomBorder.Thickness),
					BottomBorderColor =
						DocxTools.SystemDrawingColorToColorString(rpCellStyle.BottomBorder.Color),

					LeftBorder =
						TransformRpBorderStyleToBorderValues(rpCellStyle.LeftBorder.BorderStyle),
					LeftBorderSizeInEighthPoints =
						ConvertMmToEighthPoints(rpCellStyle.LeftBorder.Thickness),
					LeftBorderColor =
						DocxTools.SystemDrawingColorToColorString(rpCellStyle.LeftBorder.Color),

					RightBorder =
						TransformRpBorderStyleToBorderValues(rpCellStyle.RightBorder.BorderStyle),
					RightBorderSizeInEighthPoints =
						ConvertMmToEighthPoints(rpCellStyle.RightBorder.Thickness),
					RightBorderColor =
						DocxTools.SystemDrawingColorToColorString(rpCellStyle.RightBorder.Color),

					TopBorder =
						TransformRpBorderStyleToBorderValues(rpCellStyle.TopBorder.BorderStyle),
					TopBorderSizeInEighthPoints =
						ConvertMmToEighthPoints(rpCellStyle.TopBorder.Thickness),
					TopBorderColor =
						DocxTools.SystemDrawingColorToColorString(rpCellStyle.TopBorder.Color),

					TopMarginWidthInTwentiethsPoints =
						ConvertMmToRoundedTwentiethsPointsString(rpCellStyle.TopPadding),
					LeftMarginWidthInTwentiethsPoints =
						ConvertMmToRoundedTwentiethsPointsString(rpCellStyle.LeftPadding),
					BottomMarginWidthInTwentiethsPoints =
						ConvertMmToRoundedTwentiethsPointsString(rpCellStyle.BottomPadding),
					RightMarginWidthInTwentiethsPoints =
						ConvertMmToRoundedTwentiethsPointsString(rpCellStyle.RightPadding),

					FontName = rpCellStyle.FontName,
					FontSizeInHalfPoints = (rpCellStyle.FontSizePt * 2.0).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
					Bold = (rpCellStyle.FontStyle & FontStyle.Bold) == FontStyle.Bold,
					Italic = (rpCellStyle.FontStyle & FontStyle.Italic) == FontStyle.Italic,
					Underline = (rpCellStyle.FontStyle & FontStyle.Underline) == FontStyle.Underline,
					Strike = (rpCellStyle.FontStyle & FontStyle.Strikeout) == FontStyle.Strikeout,
					ShadingFillColor = MakeShadingFillColor(settings, rpCellStyle),
					GridSpan = rpTableCell.ColSpan,
					FontColor = (DocumentFormat.OpenXml.StringValue)DocxTools.SystemDrawingColorToColorString(rpCellStyle.ForegroundColor),
					TextDirection = TextDirectionValues.LefToRightTopToBottom,
					SpacingBetweenLines = (DocumentFormat.OpenXml.StringValue)"240",
					SpacingBetweenLinesAfter = (DocumentFormat.OpenXml.StringValue)"0",
					KeepNext = rpTableCell.CellType == RpTableCellType.RowHeader
										|| rpTableCell.ColumnIndex == 0 && (rpTableCell.RowIndex <= 2
								 || rpTableCell.RowIndex >= rpTableCell.Table.RowCount - 3)
				};

			// Rotated text is the one case that changes the default left-to-right direction.
			if (rpTableCell.Content is RpContentRotatedText)
			{
				docXCellStyle.TextDirection = TextDirectionValues.TopToBottomRightToLeftRotated;
			}

			return docXCellStyle;
		}

		/// <summary>
		/// With RandomColoredTables set, every cell gets a random fill. Otherwise an empty
		/// background colour returns null, meaning no shading.
		/// </summary>
		private static StringValue MakeShadingFillColor(Settings settings, RpBaseStyle rpCellStyle)
		{
			if (settings.Config.RandomColoredTables)
			{
				return MakeRandomColorString(settings.Random);
			}

			System.Drawing.Color color = rpCellStyle.BackgroundColor;

			return
				 color.IsEmpty
					 ? null
					 : (DocumentFormat.OpenXml.StringValue)DocxTools.SystemDrawingColorToColorString(color);
		}

		/// <summary>
		/// Picks the table width from the columns' size types: only absolute gives auto width, only
		/// percent gives pct 4950, and a mix gives pct 5000. No columns, or only other size types,
		/// fall back to auto.
		/// </summary>
		private static TableWidth MakeTableWidth(RpItemTable rpItemTable)
		{
			bool hasAbsoluteSizeTypes = false;

			bool hasPercentSizeTypes = false;

			foreach (RpTableColumn rpTableColumn in rpItemTable.Columns)
			{
				switch (rpTableColumn.SizeType)
				{
					case RpSizeType.Absolute:
						hasAbsoluteSizeTypes = true;
						break;
					case RpSizeType.Percent:
						hasPercentSizeTypes = true;
						break;
				}
			}

			var oAbsolute = (hasAbsoluteSizeTypes && !hasPercentSizeTypes);
			var oPercent = (hasPercentSizeTypes && !hasAbsoluteSizeTypes);
			var oBoth = hasPercentSizeTypes && hasAbsoluteSizeTypes;

			if (oAbsolute)
			{
				return new TableWidth { Width = "0", Type = TableWidthUnitValues.Auto };
			}
			else if (oPercent)
			{
				return new TableWidth { Width = "4950", Type = TableWidthUnitValues.Pct };
			}
			else if (oBoth)
			{
				return new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct };
			}

			// eigentlich ein Fehlerfall
			return new TableWidth { Width = "0", Type = TableWidthUnitValues.Auto };
		}

		/// <summary>
		/// Absolute rows get an at-least height, truncated rather than rounded. Example: 8 mm ×
		/// 2.8346 × 20 = 453.5, giving 453. Every other size type lets Word size the row.
		/// </summary>
		private static TableRowHeight MakeTableRowHeight(RpTableRow rpTableRow)
		{
			switch (rpTableRow.RowSizeType)
			{
				case RpRowSizeType.Absolute:
					var tableRowHeight =
						new TableRowHeight
						{
							HeightType = HeightRuleValues.AtLeast,
							Val = (uint)ConvertMillimetersToTwentiethsPointsUnsigned(rpTableRow.Height)
						};

					return tableRowHeight;

				case RpRowSizeType.AutoSize:
		 			return new TableRowHeight { HeightType = HeightRuleValues.Auto, Val = 0 };

				default:
					return new TableRowHeight { HeightType = HeightRuleValues.Auto, Val = 0 };
			}
		}

		/// <summary>
		/// Takes only the vertical part of a ContentAlignment; the horizontal part is handled by
		/// GetJustifiationValueFromContentAlignment. Unknown values fall back to top.
		/// </summary>
		private static TableVerticalAlignmentValues
			GetTableVerticalAlignmentValueFromContentAlignment(
			System.Drawing.ContentAlignment alignment)
		{
			switch (alignment)
			{
				case System.Drawing.ContentAlignment.TopLeft:
				case System.Drawing.ContentAlignment.TopCenter:
				case System.Drawing.ContentAlignment.TopRight://"top";
					return TableVerticalAlignmentValues.Top;

				case System.Drawing.ContentAlignment.MiddleLeft:
				case System.Drawing.ContentAlignment.MiddleCenter:
				case System.Drawing.ContentAlignment.MiddleRight:// "middle";
					return TableVerticalAlignmentValues.Center;

				case System.Drawing.ContentAlignment.BottomLeft:
				case System.Drawing.ContentAlignment.BottomCenter:
				case System.Drawing.ContentAlignment.BottomRight: // "bottom";
					return TableVerticalAlignmentValues.Bottom;

				default:
					return TableVerticalAlignmentValues.Top;
			}
		}

		/// <summary>
		/// -99.0 is the sentinel for an unset value; any other number, including 0 or negatives, is
		/// returned unchanged.
		/// </summary>
		private static double GetValueOrDefault(double value, double defaultValue)
		{
			if (value == -99.0)
			{
				return defaultValue;
			}

			return value;
		}

		/// <summary>
		/// The runs come from the text's style, and the paragraph properties from the same style
		/// with the ZHText style id.
		/// </summary>
		private static Paragraph TransformRpItemTextToParagraph(RpItemText rpItemText)
		{
			Paragraph result = new Paragraph(
				TransformRpContentTextToRuns(rpItemText.Style, rpItemText.Text))
			{
				ParagraphProperties = MakeParagraphProperties(rpItemText.Style)
			};

			return result;
		}

		/// <summary>
		/// Sets the ZHText style id, a solid shading when the background colour is set, and spacing
		/// in twentieths of a point. Example: 6 pt before becomes "120", and 4.5 pt becomes "90".
		/// </summary>
		private static ParagraphProperties MakeParagraphProperties(RpContentStyle rpContentStyle)
		{
			var paragraphStyleIdValue = "ZHText";
			ParagraphProperties result = new ParagraphProperties
			{ ParagraphStyleId = new ParagraphStyleId { Val = paragraphStyleIdValue } };

			if (!rpContentStyle.BackgroundColor.IsEmpty)
			{
				result.Shading = new Shading
				{
					Val = ShadingPatternValues.Solid,
					Color = DocxTools.SystemDrawingColorToColorString(
						 rpContentStyle.BackgroundColor)
				};
			}

			// InvariantCulture keeps the decimal point as '.', whatever the machine's locale.
			result.SpacingBetweenLines = new SpacingBetweenLines
			{
				Before = (rpContentStyle.SpaceBeforePt * 20).ToString(System.Globalization.CultureInfo.InvariantCulture),
				After = (rpContentStyle.SpaceAfterPt * 20).ToString(System.Globalization.CultureInfo.InvariantCulture)
			};

			return result;
		}

		/// <summary>
		/// Table cell paragraphs use ZHText with the cell's justification. Line spacing is 240 with
		/// the Auto rule, where the line value counts 240ths of a line, so this is single spacing
		/// with no space after.
		/// </summary>
		private static ParagraphProperties MakeParagraphPropertiesForTable(
			 DocXCellStyle docXCellstyle)
		{
			string paragraphStyleIdValue = "ZHText";
			var result = new ParagraphProperties
			{ ParagraphStyleId = new ParagraphStyleId { Val = paragraphStyleIdValue } };

			result.Justification =
				 new Justification { Val = docXCellstyle.JustificationValue };
			result.SpacingBetweenLines =
				new SpacingBetweenLines
				{
					LineRule = LineSpacingRuleValues.Auto,
					Line = docXCellstyle.SpacingBetweenLines,
					After = docXCellstyle.SpacingBetweenLinesAfter
				};
			if (docXCellstyle.KeepNext)
			{
				result.KeepNext = new KeepNext();
			}

			return result;
		}

		/// <summary>
		/// Headline paragraphs carry only a style id; all their formatting comes from the generated
		/// styles.
		/// </summary>
		private static ParagraphProperties MakeParagraphPropertiesForHeadline(
			RpHeadlineType headlineType, bool doNotShowInTOC)
		{
			var paragraphStyleIdValue = GetParagraphStyleIdFromRpHeadlineType(headlineType, doNotShowInTOC);
			var result = new ParagraphProperties
			{ ParagraphStyleId = new ParagraphStyleId { Val = paragraphStyleIdValue } };
			return result;
		}

		/// <summary>
		/// Maps a headline level to a StyleId name, adding "NotInTOC" for hidden headlines so the
		/// result matches a generated style.
		/// </summary>
		private static string GetParagraphStyleIdFromRpHeadlineType(
			RpHeadlineType headlineType, bool doNotShowInTOC)
		{
			switch (headlineType)
			{
				case RpHeadlineType.HeadlineSection:
					// Sections ignore doNotShowInTOC and always use ZHSection.
					return "" + StyleId.ZHSection;
				
				case RpHeadlineType.Headline1:
					return "" + StyleId.ZHHeadline1 + (doNotShowInTOC ? "NotInTOC" : "");
				
				case RpHeadlineType.Headline2:
					return "" + StyleId.ZHHeadline2 + (doNotShowInTOC ? "NotInTOC" : "");
				
				case RpHeadlineType.Headline3:
					return "" + StyleId.ZHHeadline3 + (doNotShowInTOC ? "NotInTOC" : "");
				
				default:
					// Any headline type outside the four levels is rejected.
					throw new ArgumentOutOfRangeException("headlineType");
			}
		}

		/// <summary>
		/// Always sets the foreground colour; bold, italic, strikeout and underline are added only
		/// for the FontStyle flags that are set.
		/// </summary>
		private static RunProperties MakeRunProperties(RpContentStyle rpContentStyle)
		{
			var result = new RunProperties
			{
				Color = new Color
				{
					Val = DocxTools.SystemDrawingColorToColorString(
						 rpContentStyle.ForegroundColor)
				}
			};

			if ((rpContentStyle.FontStyle & FontStyle.Italic) == FontStyle.Italic)
			{
				result.Italic = new Italic();
			}

			if ((rpContentStyle.FontStyle & FontStyle.Bold) == FontStyle.Bold)
			{
				result.Bold = new Bold();
			}

			if ((rpContentStyle.FontStyle & FontStyle.Strikeout) == FontStyle.Strikeout)
			{
				result.Strike = new Strike();
			}

			if ((rpContentStyle.FontStyle & FontStyle.Underline) == FontStyle.Underline)
			{
				result.Underline = new Underline();
			}

			return result;
		}

		/// <summary>
		/// Draws a cell's colour bar into a 600 dpi JPEG that is 4 mm high and 2 mm narrower than
		/// its column, and embeds it in the cell.
		/// </summary>
		private static Run[] TransformRpContentColorBarToRuns(
			Settings settings, RpTableCell rpTableCell,
			RpItemTable rpItemTable, RpContentColorBar rpContentColorBar)
		{
			int columnIndex = rpTableCell.ColumnIndex;

			// Column widths are computed against the report's print width.
			double[] widths = rpItemTable.GetWidths(settings.PrintWidth, rpItemTable.Columns);

			ImageSize imageSize = new ImageSize();
			imageSize.HeightInMm = 4;
			imageSize.WidthInMm = widths[columnIndex] - 2;

			// Example: a 30 mm column gives 28 mm, and 28 × 600 / 25.4 = 661 px wide; 4 mm gives
			// 94 px high.
			int width_px = (int)(imageSize.WidthInMm * 600 / 25.4);
			int height_px = (int)(imageSize.HeightInMm * 600 / 25.4);

			Bitmap bitmap = new Bitmap(width_px, height_px);
			bitmap.SetResolution(600, 600);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.FillRectangle(Brushes.White, 0, 0, width_px, height_px);
			// Set after the pixel-based white fill, so later drawing, including RenderColorBar,
			// works in millimetres.
			graphics.PageUnit = GraphicsUnit.Millimeter;

			// The drawing area is rounded to whole millimetres, for example 28 by 4.
			var rect = new RectangleF(0, 0, (float)Math.Round(imageSize.WidthInMm),
				(float)Math.Round(imageSize.HeightInMm));
			PaintEventArgsF audit = new PaintEventArgsF(graphics, rect);
			// The content is cast to ColorBar, and the bar is told its table before measuring,
			// because CalculateBarWidth runs with this Graphics and must precede rendering.
			var colorBar = (ColorBar)rpContentColorBar;
			colorBar.rpTable = rpItemTable;
			colorBar.CalculateBarWidth(graphics);

			// The label uses the cell style's font, while the text is always drawn in black and
			// centred with no padding.
			System.Drawing.Font renderFont = RpFont.GetSystemFont(rpTableCell.Style);

			RenderColorBar(colorBar, System.Drawing.ContentAlignment.MiddleCenter, audit,
				RpPadding.Empty, System.Drawing.Color.Black, renderFont);

			MemoryStream imageStream = new MemoryStream();
			bitmap.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			imageStream.Seek(0, System.IO.SeekOrigin.Begin);

			string partId = settings.PartIdSupplier.NewId(
				settings.WordprocessingDocument.MainDocumentPart);

			DocxTools.ImportImageFromStream(
				settings.WordprocessingDocument.MainDocumentPart, partId,
				 "image/jpeg", imageStream);

			return new[] {new Run(DocxTools.MakeDrawing(
				settings.ImageIdSupplier.NewId(), partId, imageSize))};
		}

		/// <summary>
		/// Shrinks the clip area by the padding, places the bar at the left when GrowsToRight is
		/// set and at the right otherwise, and puts the label in the remaining space. The label's
		/// horizontal alignment is then always set by the bar side.
		/// </summary>
		private static void RenderColorBar(ColorBar colorBar, System.Drawing.ContentAlignment contentAlignment,
			PaintEventArgsF paintEventArgsF, RpPadding rpPadding, System.Drawing.Color color, System.Drawing.Font font)
		{
			RectangleF clipRectangle = paintEventArgsF.ClipRectangle;
			clipRectangle.Inflate(
				-rpPadding.Horizontal / 2f,
				-rpPadding.Vertical / 2f);
			clipRectangle.Offset(
				rpPadding.Left - rpPadding.Horizontal / 2f,
				rpPadding.Top - rpPadding.Vertical / 2f);

			// ContentAlignment values are single-bit flags, so masking with the three values of a
			// row or column tells which edge was requested.
			bool alignTop = (contentAlignment & (System.Drawing.ContentAlignment.TopLeft | System.Drawing.ContentAlignment.TopCenter | System.Drawing.ContentAlignment.TopRight)) != 0;
			bool alignBottom = (contentAlignment & (System.Drawing.ContentAlignment.BottomLeft | System.Drawing.ContentAlignment.BottomCenter | System.Drawing.ContentAlignment.BottomRight)) != 0;
			bool alignLeft = (contentAlignment & (System.Drawing.ContentAlignment.TopLeft | System.Drawing.ContentAlignment.MiddleLeft | System.Drawing.ContentAlignment.BottomLeft)) != 0;
			bool alignRight = (contentAlignment & (System.Drawing.ContentAlignment.TopRight | System.Drawing.ContentAlignment.MiddleRight | System.Drawing.ContentAlignment.BottomRight)) != 0;
			StringFormat stringFormat = (StringFormat)System.Drawing.StringFormat.GenericTypographic.Clone();
			stringFormat.LineAlignment = StringAlignment.Center;
			if (alignTop)
				stringFormat.LineAlignment = StringAlignment.Near;
			else if (alignBottom)
				stringFormat.LineAlignment = StringAlignment.Far;
			stringFormat.Alignment = StringAlignment.Center;
			if (alignLeft)
				stringFormat.Alignment = StringAlignment.Near;
			else if (alignRight)
				stringFormat.Alignment = StringAlignment.Far;
			RectangleF rcBar;
			RectangleF rcText;
			if (colorBar.GrowsToRight)
			{
				// The bar is vertically centred at relativeBarHeight of the area's height.
				// Example: height 4 with relativeBarHeight 0.5 gives top 1 and height 2.
				rcBar = new RectangleF(clipRectangle.Left, clipRectangle.Top + clipRectangle.Height * (1f - colorBar.relativeBarHeight) / 2f, colorBar.BarWidth, clipRectangle.Height * colorBar.relativeBarHeight);
				rcText = new RectangleF(rcBar.Right + colorBar.textBarDistance, clipRectangle.Top, clipRectangle.Width - rcBar.Width, clipRectangle.Height);
				stringFormat.Alignment = StringAlignment.Near;
			}
			else
			{
				rcBar = new RectangleF(clipRectangle.Right - colorBar.BarWidth, clipRectangle.Top + clipRectangle.Height * (1f - colorBar.relativeBarHeight) / 2f, colorBar.BarWidth, clipRectangle.Height * colorBar.relativeBarHeight);
				rcText = new RectangleF(clipRectangle.Left, clipRectangle.Top, clipRectangle.Width - rcBar.Width - colorBar.textBarDistance, clipRectangle.Height);
				stringFormat.Alignment = StringAlignment.Far;
			}
			using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(colorBar.Color))
				paintEventArgsF.Graphics.FillRectangle(brush, rcBar.Left, rcBar.Top, rcBar.Width, rcBar.Height);
			// A border is drawn around the bar only when a border colour is set.
			if (colorBar.borderColor != System.Drawing.Color.Empty)
			{
				using (System.Drawing.Pen pen = new System.Drawing.Pen(colorBar.borderColor, colorBar.borderWidth))
					paintEventArgsF.Graphics.DrawRectangle(pen, rcBar.Left, rcBar.Top, rcBar.Width, rcBar.Height);
			}
			using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(color))
				paintEventArgsF.Graphics.DrawString(colorBar.LabelText, font, brush, rcText, stringFormat);
		}

		/// <summary>
		/// Three random bytes formatted as RRGGBB hex. Example: 255, 0, 16 gives "FF0010".
		/// </summary>
		private static string MakeRandomColorString(Random random)
		{
			int red = random.Next(256);
			int green = random.Next(256);
			int blue = random.Next(256);

			return red.ToString("X2") + green.ToString("X2") + blue.ToString("X2");
		}

		private static Paragraph TransformRpItemTOCToParagraph(int depth)
		{
			Paragraph p = new Paragraph();

			SimpleField toc = new SimpleField
			{
				Instruction =
					"TOC \\o \"1-" + depth + "\" \\h \\z \\u "
			};

			Run r = new Run();
			Text text =
				new Text("Bitte klicken Sie auf diesen Text und drücken dann F9, "
					+ "um das Inhaltsverzeichnis zu erzeugen. "
					+ "Alternativ können Sie unter 'Datei/Optionen/Anzeige/Felder vor dem Drucken "
					+ "aktualisieren' auswählen.");

			r.Append(text);

			toc.Append(r);

			p.Append(toc);

			// The placeholder paragraph uses the default text style's paragraph properties.
			p.ParagraphProperties = MakeParagraphProperties(Reporting.DefaultStyleCollection.textStyle);

			return p;
		}

		/// <summary>
		/// An explicit width wins; otherwise the table fills the print width minus its left
		/// distance, with an unset distance counted as 0. Example: 160 mm print width and a 10 mm
		/// left distance give 150 mm.
		/// </summary>
		private static double GetTableWidth(RpItemBase rpTable, double printWidth)
		{
			double leftDistance = rpTable.LeftDistance == -99.0 ? 0.0 : rpTable.LeftDistance;

			if (rpTable.Width != -99.0)
			{
				return rpTable.Width;
			}

			return printWidth - leftDistance;
		}

		/// <summary>
		/// Rounded to the nearest twentieth of a point and formatted without culture. Example: 2 mm
		/// becomes "113".
		/// </summary>
		private static string ConvertMmToRoundedTwentiethsPointsString(double mm)
		{
			return Math.Round(mm * POINT_PER_MM * 20).ToString(
				 System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Rounded to the nearest eighth of a point. Example: 0.5 mm becomes 11.
		/// </summary>
		private static uint ConvertMmToEighthPoints(double mm)
		{
			return (uint)Math.Round(mm * POINT_PER_MM * 8);
		}

		/// <summary>
		/// Truncates instead of rounding, unlike the other converters.
		/// </summary>
		private static uint ConvertMillimetersToTwentiethsPointsUnsigned(double mm)
		{
			return (uint)(mm * POINT_PER_MM * 20);
		}

		#region nested classes

		/// <summary>
		/// Caller-supplied options: output and template files, header and footer content, the TOC
		/// depth and an optional background worker for progress and cancellation.
		/// </summary>
		public sealed class Config
		{
			public string OutputFileName;
			public string TemplateFileName;
			public bool PrintHeaderAndFooter;

			/// <summary>
			/// 1 limits the TOC to outline level 1 only.
			/// </summary>
			public int TableOfContentDepth = 1;

			public string FooterText;
			public bool GenerateHeaderAndFooter;
			public string HeaderFontName;
			public string HeaderFontSizeInHalfPoints;
			public Image HeaderImage;
			public string HeaderText;
			public bool UpdateFieldsOnOpen;
			public bool RandomColoredTables;
			/// <summary>
			/// In points; it is passed on as the document default and subtracted from each table's
			/// upper distance.
			/// </summary>
			public double DefaultFontSize = 11.0;
			public DocumentCreator.ChangeHeaderAndFooterDelegate ChangeHeaderAndFooter;
			/// <summary>
			/// When null, rendering runs without progress reports and cannot be cancelled.
			/// </summary>
			public EBackgroundWorker EBackgroundWorker;
		}

		/// <summary>
		/// Per-run state. Config and Reporting are set in RenderReport, while the document, id
		/// suppliers, print width and MergeDicts are filled in at the start of MakeContent.
		/// </summary>
		public sealed class Settings
		{
			/// <summary>
			/// One generator per run feeds the random table colours.
			/// </summary>
			internal readonly Random Random = new Random();
			public Config Config;
			public WordprocessingDocument WordprocessingDocument;
			public UintIdSupplier ImageIdSupplier;
			public StringIdSupplier PartIdSupplier;
			/// <summary>
			/// The usable page width in millimetres, computed in MakeContent.
			/// </summary>
			public double PrintWidth;
			public MergeDicts MergeDicts;
			internal Reporting Reporting;
		}
		#endregion
	}
}
