/*
 * Builds the complete styles part of a Word document as an Open XML Styles tree: a
 * document-defaults block followed by eleven styles. The styles cover the normal paragraph and
 * character fonts, the default table and list, header and footer paragraph styles with their
 * linked character styles, a balloon-text pair and a bordered table grid. GeneratePartContent
 * assembles everything. It takes the two base styles from a template document when asked and
 * builds them from scratch otherwise, while MakeDocDefaults and AddNamespaceDeclarations supply
 * the defaults block and the root namespaces. Callers set the two public fields before calling
 * GeneratePartContent, because the defaults and the header and footer tab stops read them.
 */
using System.Globalization;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.Linq;

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// Holds the per-document measurements that the generated styles depend on; an instance is
	/// configured through its fields and then asked for one Styles tree per call.
	/// </summary>
	public class StylesGenerator
	{
		/// <summary>
		/// Default run size in half-points as Word stores it, so 22 yields "22", which means 11 pt;
		/// MakeDocDefaults writes it to both the normal and complex-script size.
		/// </summary>
		public double DefaultFontSizeInHalfPoints;
		/// <summary>
		/// Right-hand tab position used by both the header and the footer style, so text after a
		/// tab lines up at this distance from the left margin; read when GeneratePartContent runs.
		/// </summary>
		public Int32Value TextWidthInTwips;
		/// <summary>
		/// Looks up a style by id in the template's styles part and returns a detached copy, or
		/// null when no template is given, copying is switched off or the id is absent.
		/// Enumerable.First throws InvalidOperationException when nothing matches, and the catch
		/// turns that into the null result callers test for.
		/// </summary>
		public static Style FetchStyleFromTemplate (string styleId, bool copyStandardStylesFromTemplate, WordprocessingDocument templateDocument)
		{
			try
			{
				// Either condition means the caller wants the built-in definition, which
				// GeneratePartContent creates whenever this returns null.
				if (templateDocument == null || !copyStandardStylesFromTemplate)
					return null;
				Style style = templateDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>().First(candidate => candidate.StyleId == styleId);
				if (style == null)
					return null;
				// Cloning gives an element with no parent, which Append in the Open XML SDK
				// requires, and leaves the template's own tree unchanged.
				return (Style)style.Clone();
			}
			catch (System.InvalidOperationException)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates a fresh Styles root on every call and fills it in schema order. Only "Standard"
		/// and "Absatz-Standardschriftart" may come from the template; every other style is always
		/// built here with fixed values.
		/// </summary>
		public Styles GeneratePartContent (bool copyStandardStylesFromTemplate, WordprocessingDocument templateDocument)
		{
			Styles styles1 = new Styles();
			// Marking w14 as ignorable lets consumers that do not know that namespace skip its
			// content; the prefix must also be declared, which the next call does.
			styles1.MCAttributes = new MarkupCompatibilityAttributes()
			{
				Ignorable = "w14"
			};
			StylesGenerator.AddNamespaceDeclarations(styles1);
			// Built before the styles but appended first at the end, because the schema requires
			// docDefaults ahead of any style element.
			DocDefaults docDefaults = this.MakeDocDefaults();
			// Fetched by the same id that the fallback uses, so the BasedOn references to
			// "Standard" further down resolve whichever branch runs.
			Style styleStandard = StylesGenerator.FetchStyleFromTemplate("Standard", copyStandardStylesFromTemplate, templateDocument);
			if (styleStandard == null)
			{
				// With Default set, this becomes the paragraph style for any paragraph that names
				// no style; one default per style type is kept across the four defaults below.
				styleStandard = new Style()
				{
					Type = StyleValues.Paragraph,
					StyleId = "Standard",
					Default = true
				};
				StyleName styleName1 = new StyleName()
				{
					Val = "Normal"
				};
				PrimaryStyle primaryStyle1 = new PrimaryStyle();
				styleStandard.Append(styleName1);
				styleStandard.Append(primaryStyle1);
			}
			// The default character style; the three linked character styles below are based on
			// this id, so it must exist under exactly this name.
			Style styleAbsatzStandardschriftart = StylesGenerator.FetchStyleFromTemplate("Absatz-Standardschriftart", copyStandardStylesFromTemplate, templateDocument);
			if (styleAbsatzStandardschriftart == null)
			{
				styleAbsatzStandardschriftart = new Style()
				{
					Type = StyleValues.Character,
					StyleId = "Absatz-Standardschriftart",
					Default = true
				};
				StyleName styleName2 = new StyleName()
				{
					Val = "Default Paragraph Font"
				};
				UIPriority uiPriority1 = new UIPriority()
				{
					Val = 1
				};
				SemiHidden semiHidden1 = new SemiHidden();
				UnhideWhenUsed unhideWhenUsed1 = new UnhideWhenUsed();
				styleAbsatzStandardschriftart.Append(styleName2);
				styleAbsatzStandardschriftart.Append(uiPriority1);
				styleAbsatzStandardschriftart.Append(semiHidden1);
				styleAbsatzStandardschriftart.Append(unhideWhenUsed1);
			}
			// Default table style with no borders; its margins use dxa (twentieths of a point), so
			// 108 gives 5.4 pt of left and right cell padding and 0 top and bottom.
			Style styleNormaleTabelle = new Style()
			{
				Type = StyleValues.Table,
				StyleId = "NormaleTabelle",
				Default = true
			};
			StyleName styleName3 = new StyleName()
			{
				Val = "Normal Table"
			};
			UIPriority uiPriority2 = new UIPriority()
			{
				Val = 99
			};
			SemiHidden semiHidden2 = new SemiHidden();
			UnhideWhenUsed unhideWhenUsed2 = new UnhideWhenUsed();
			StyleTableProperties styleTableProperties1 = new StyleTableProperties();
			TableIndentation tableIndentation1 = new TableIndentation()
			{
				Width = 0,
				Type = TableWidthUnitValues.Dxa
			};
			// Child order inside the margin element follows the schema sequence top, left, bottom,
			// right; appending in another order can make the part invalid.
			TableCellMarginDefault tableCellMarginDefault1 = new TableCellMarginDefault();
			TopMargin topMargin = new TopMargin();
			topMargin.Width = "0";
			topMargin.Type = TableWidthUnitValues.Dxa;
			TableCellLeftMargin tableCellLeftMargin = new TableCellLeftMargin();
			tableCellLeftMargin.Width = (short)108;
			tableCellLeftMargin.Type = TableWidthValues.Dxa;
			BottomMargin bottomMargin = new BottomMargin();
			bottomMargin.Width = "0";
			bottomMargin.Type = TableWidthUnitValues.Dxa;
			TableCellRightMargin tableCellRightMargin = new TableCellRightMargin();
			tableCellRightMargin.Width = (short)108;
			tableCellRightMargin.Type = TableWidthValues.Dxa;
			tableCellMarginDefault1.Append(topMargin);
			tableCellMarginDefault1.Append(tableCellLeftMargin);
			tableCellMarginDefault1.Append(bottomMargin);
			tableCellMarginDefault1.Append(tableCellRightMargin);
			styleTableProperties1.Append(tableIndentation1);
			styleTableProperties1.Append(tableCellMarginDefault1);
			styleNormaleTabelle.Append(styleName3);
			styleNormaleTabelle.Append(uiPriority2);
			styleNormaleTabelle.Append(semiHidden2);
			styleNormaleTabelle.Append(unhideWhenUsed2);
			styleNormaleTabelle.Append(styleTableProperties1);
			// Default numbering style, marked semi-hidden so it stays out of the style gallery
			// until used.
			Style styleKeineListe = new Style()
			{
				Type = StyleValues.Numbering,
				StyleId = "KeineListe",
				Default = true
			};
			StyleName styleName4 = new StyleName()
			{
				Val = "No List"
			};
			UIPriority uiPriority3 = new UIPriority()
			{
				Val = 99
			};
			SemiHidden semiHidden3 = new SemiHidden();
			UnhideWhenUsed unhideWhenUsed3 = new UnhideWhenUsed();
			styleKeineListe.Append(styleName4);
			styleKeineListe.Append(uiPriority3);
			styleKeineListe.Append(semiHidden3);
			styleKeineListe.Append(unhideWhenUsed3);
			// Header paragraph style. Its LinkedStyle points to "KopfzeileZchn", and that style
			// links back, so the two ids must be changed together.
			Style styleKopfzeile = new Style()
			{
				Type = StyleValues.Paragraph,
				StyleId = "Kopfzeile"
			};
			StyleName styleName5 = new StyleName()
			{
				Val = "header"
			};
			BasedOn basedOn1 = new BasedOn();
			basedOn1.Val = "Standard";
			LinkedStyle linkedStyle1 = new LinkedStyle();
			linkedStyle1.Val = "KopfzeileZchn";
			UIPriority uiPriority4 = new UIPriority()
			{
				Val = 99
			};
			UnhideWhenUsed unhideWhenUsed4 = new UnhideWhenUsed();
			Rsid rsid1 = new Rsid();
			rsid1.Val = "00AD3190";
			StyleParagraphProperties styleParagraphProperties1 = new StyleParagraphProperties();
			Tabs tabs1 = new Tabs();
			// A right-aligned stop at TextWidthInTwips lets header text after a tab sit flush with
			// the right edge of the text area.
			TabStop tabStop1 = new TabStop()
			{
				Val = TabStopValues.Right,
				Position = this.TextWidthInTwips
			};
			tabs1.Append(tabStop1);
			SpacingBetweenLines spacingBetweenLines1 = new SpacingBetweenLines()
			{
				After = "0",
				Line = "240",
				LineRule = LineSpacingRuleValues.Auto
			};
			styleParagraphProperties1.Append(tabs1);
			styleParagraphProperties1.Append(spacingBetweenLines1);
			// Children are appended in the order the schema expects inside a style: name, basedOn,
			// link, uiPriority, unhide, rsid, then paragraph and run properties.
			styleKopfzeile.Append(styleName5);
			styleKopfzeile.Append(basedOn1);
			styleKopfzeile.Append(linkedStyle1);
			styleKopfzeile.Append(uiPriority4);
			styleKopfzeile.Append(unhideWhenUsed4);
			styleKopfzeile.Append(rsid1);
			styleKopfzeile.Append(styleParagraphProperties1);
			// Character half of the header pair; CustomStyle marks it as user-defined rather than
			// a built-in style.
			Style styleKopfzeileZchn = new Style()
			{
				Type = StyleValues.Character,
				StyleId = "KopfzeileZchn",
				CustomStyle = true
			};
			StyleName styleName6 = new StyleName()
			{
				Val = "Kopfzeile Zchn"
			};
			BasedOn basedOn2 = new BasedOn();
			basedOn2.Val = "Absatz-Standardschriftart";
			LinkedStyle linkedStyle2 = new LinkedStyle();
			linkedStyle2.Val = "Kopfzeile";
			UIPriority uiPriority5 = new UIPriority()
			{
				Val = 99
			};
			Rsid rsid2 = new Rsid();
			rsid2.Val = "00AD3190";
			styleKopfzeileZchn.Append(styleName6);
			styleKopfzeileZchn.Append(basedOn2);
			styleKopfzeileZchn.Append(linkedStyle2);
			styleKopfzeileZchn.Append(uiPriority5);
			styleKopfzeileZchn.Append(rsid2);
			// Footer paragraph style, built the same way as the header style with its own linked
			// pair and the same right tab stop.
			Style styleFuzeile = new Style()
			{
				Type = StyleValues.Paragraph,
				StyleId = "Fuzeile"
			};
			StyleName styleName7 = new StyleName()
			{
				Val = "footer"
			};
			BasedOn basedOn3 = new BasedOn();
			basedOn3.Val = "Standard";
			LinkedStyle linkedStyle3 = new LinkedStyle();
			linkedStyle3.Val = "FuzeileZchn";
			UIPriority uiPriority6 = new UIPriority()
			{
				Val = 99
			};
			UnhideWhenUsed unhideWhenUsed5 = new UnhideWhenUsed();
			Rsid rsid3 = new Rsid();
			rsid3.Val = "00AD3190";
			StyleParagraphProperties styleParagraphProperties2 = new StyleParagraphProperties();
			Tabs tabs2 = new Tabs();
			TabStop tabStop2 = new TabStop()
			{
				Val = TabStopValues.Right,
				Position = this.TextWidthInTwips
			};
			tabs2.Append(tabStop2);
			SpacingBetweenLines spacingBetweenLines2 = new SpacingBetweenLines()
			{
				After = "0",
				Line = "240",
				LineRule = LineSpacingRuleValues.Auto
			};
			styleParagraphProperties2.Append(tabs2);
			styleParagraphProperties2.Append(spacingBetweenLines2);
			styleFuzeile.Append(styleName7);
			styleFuzeile.Append(basedOn3);
			styleFuzeile.Append(linkedStyle3);
			styleFuzeile.Append(uiPriority6);
			styleFuzeile.Append(unhideWhenUsed5);
			styleFuzeile.Append(rsid3);
			styleFuzeile.Append(styleParagraphProperties2);
			// Linked character style for the footer, pointing back to "Fuzeile".
			Style styleFuzeileZchn = new Style()
			{
				Type = StyleValues.Character,
				StyleId = "FuzeileZchn",
				CustomStyle = true
			};
			StyleName styleName8 = new StyleName()
			{
				Val = "Fußzeile Zchn"
			};
			BasedOn basedOn4 = new BasedOn();
			basedOn4.Val = "Absatz-Standardschriftart";
			LinkedStyle linkedStyle4 = new LinkedStyle();
			linkedStyle4.Val = "Fuzeile";
			UIPriority uiPriority7 = new UIPriority()
			{
				Val = 99
			};
			Rsid rsid4 = new Rsid();
			rsid4.Val = "00AD3190";
			styleFuzeileZchn.Append(styleName8);
			styleFuzeileZchn.Append(basedOn4);
			styleFuzeileZchn.Append(linkedStyle4);
			styleFuzeileZchn.Append(uiPriority7);
			styleFuzeileZchn.Append(rsid4);
			// Balloon-text paragraph style: single spacing with no space after, plus a Tahoma run
			// font.
			Style styleSprechblasentext = new Style()
			{
				Type = StyleValues.Paragraph,
				StyleId = "Sprechblasentext"
			};
			StyleName styleName9 = new StyleName()
			{
				Val = "Balloon Text"
			};
			BasedOn basedOn5 = new BasedOn();
			basedOn5.Val = "Standard";
			LinkedStyle linkedStyle5 = new LinkedStyle();
			linkedStyle5.Val = "SprechblasentextZchn";
			UIPriority uiPriority8 = new UIPriority()
			{
				Val = 99
			};
			SemiHidden semiHidden4 = new SemiHidden();
			UnhideWhenUsed unhideWhenUsed6 = new UnhideWhenUsed();
			Rsid rsid5 = new Rsid();
			rsid5.Val = "00AD3190";
			StyleParagraphProperties styleParagraphProperties3 = new StyleParagraphProperties();
			SpacingBetweenLines spacingBetweenLines3 = new SpacingBetweenLines()
			{
				After = "0",
				Line = "240",
				LineRule = LineSpacingRuleValues.Auto
			};
			styleParagraphProperties3.Append(spacingBetweenLines3);
			StyleRunProperties styleRunProperties1 = new StyleRunProperties();
			RunFonts runFonts1 = new RunFonts()
			{
				Ascii = "Tahoma",
				HighAnsi = "Tahoma",
				ComplexScript = "Tahoma"
			};
			// Sizes are half-points, so 16 gives 8 pt for both normal and complex-script text.
			FontSize fontSize1 = new FontSize();
			fontSize1.Val = "16";
			FontSizeComplexScript fontSizeComplexScript1 = new FontSizeComplexScript();
			fontSizeComplexScript1.Val = "16";
			styleRunProperties1.Append(runFonts1);
			styleRunProperties1.Append(fontSize1);
			styleRunProperties1.Append(fontSizeComplexScript1);
			styleSprechblasentext.Append(styleName9);
			styleSprechblasentext.Append(basedOn5);
			styleSprechblasentext.Append(linkedStyle5);
			styleSprechblasentext.Append(uiPriority8);
			styleSprechblasentext.Append(semiHidden4);
			styleSprechblasentext.Append(unhideWhenUsed6);
			styleSprechblasentext.Append(rsid5);
			styleSprechblasentext.Append(styleParagraphProperties3);
			styleSprechblasentext.Append(styleRunProperties1);
			// Character half of the balloon pair, repeating the same Tahoma 8 pt run properties so
			// text formatted with either style looks the same.
			Style styleSprechblasentextZchn = new Style()
			{
				Type = StyleValues.Character,
				StyleId = "SprechblasentextZchn",
				CustomStyle = true
			};
			StyleName styleName10 = new StyleName()
			{
				Val = "Sprechblasentext Zchn"
			};
			BasedOn basedOn6 = new BasedOn();
			basedOn6.Val = "Absatz-Standardschriftart";
			LinkedStyle linkedStyle6 = new LinkedStyle();
			linkedStyle6.Val = "Sprechblasentext";
			UIPriority uiPriority9 = new UIPriority()
			{
				Val = 99
			};
			SemiHidden semiHidden5 = new SemiHidden();
			Rsid rsid6 = new Rsid();
			rsid6.Val = "00AD3190";
			StyleRunProperties styleRunProperties2 = new StyleRunProperties();
			RunFonts runFonts2 = new RunFonts()
			{
				Ascii = "Tahoma",
				HighAnsi = "Tahoma",
				ComplexScript = "Tahoma"
			};
			FontSize fontSize2 = new FontSize();
			fontSize2.Val = "16";
			FontSizeComplexScript fontSizeComplexScript2 = new FontSizeComplexScript();
			fontSizeComplexScript2.Val = "16";
			styleRunProperties2.Append(runFonts2);
			styleRunProperties2.Append(fontSize2);
			styleRunProperties2.Append(fontSizeComplexScript2);
			styleSprechblasentextZchn.Append(styleName10);
			styleSprechblasentextZchn.Append(basedOn6);
			styleSprechblasentextZchn.Append(linkedStyle6);
			styleSprechblasentextZchn.Append(uiPriority9);
			styleSprechblasentextZchn.Append(semiHidden5);
			styleSprechblasentextZchn.Append(rsid6);
			styleSprechblasentextZchn.Append(styleRunProperties2);
			// Grid table style that inherits the margins of "NormaleTabelle" through BasedOn and
			// adds borders on every edge.
			Style styleTabellenraster = new Style()
			{
				Type = StyleValues.Table,
				StyleId = "Tabellenraster"
			};
			StyleName styleName11 = new StyleName()
			{
				Val = "Table Grid"
			};
			BasedOn basedOn7 = new BasedOn();
			basedOn7.Val = "NormaleTabelle";
			UIPriority uiPriority10 = new UIPriority()
			{
				Val = 59
			};
			Rsid rsid7 = new Rsid();
			rsid7.Val = "00AD3190";
			StyleParagraphProperties styleParagraphProperties4 = new StyleParagraphProperties();
			SpacingBetweenLines spacingBetweenLines4 = new SpacingBetweenLines()
			{
				After = "0",
				Line = "240",
				LineRule = LineSpacingRuleValues.Auto
			};
			styleParagraphProperties4.Append(spacingBetweenLines4);
			StyleTableProperties styleTableProperties2 = new StyleTableProperties();
			TableIndentation tableIndentation2 = new TableIndentation()
			{
				Width = 0,
				Type = TableWidthUnitValues.Dxa
			};
			TableBorders tableBorders1 = new TableBorders();
			// Border Size is in eighths of a point, so 4 draws 0.5 pt lines; "auto" leaves the
			// color to the consumer.
			TopBorder topBorder1 = new TopBorder()
			{
				Val = BorderValues.Single,
				Color = "auto",
				Size = 4U,
				Space = 0U
			};
			LeftBorder leftBorder1 = new LeftBorder()
			{
				Val = BorderValues.Single,
				Color = "auto",
				Size = 4U,
				Space = 0U
			};
			BottomBorder bottomBorder1 = new BottomBorder()
			{
				Val = BorderValues.Single,
				Color = "auto",
				Size = 4U,
				Space = 0U
			};
			RightBorder rightBorder1 = new RightBorder()
			{
				Val = BorderValues.Single,
				Color = "auto",
				Size = 4U,
				Space = 0U
			};
			InsideHorizontalBorder insideHorizontalBorder1 = new InsideHorizontalBorder()
			{
				Val = BorderValues.Single,
				Color = "auto",
				Size = 4U,
				Space = 0U
			};
			InsideVerticalBorder insideVerticalBorder1 = new InsideVerticalBorder()
			{
				Val = BorderValues.Single,
				Color = "auto",
				Size = 4U,
				Space = 0U
			};
			tableBorders1.Append(topBorder1);
			tableBorders1.Append(leftBorder1);
			tableBorders1.Append(bottomBorder1);
			tableBorders1.Append(rightBorder1);
			tableBorders1.Append(insideHorizontalBorder1);
			// The inside borders draw the grid between rows and columns, not just around the
			// table.
			tableBorders1.Append(insideVerticalBorder1);
			TableCellMarginDefault tableCellMarginDefault2 = new TableCellMarginDefault();
			TopMargin topMargin1 = new TopMargin();
			topMargin1.Width = "0";
			topMargin1.Type = TableWidthUnitValues.Dxa;
			TableCellLeftMargin tableCellLeftMargin1 = new TableCellLeftMargin();
			tableCellLeftMargin1.Width = (short)108;
			tableCellLeftMargin1.Type = TableWidthValues.Dxa;
			BottomMargin bottomMargin1 = new BottomMargin();
			bottomMargin1.Width = "0";
			bottomMargin1.Type = TableWidthUnitValues.Dxa;
			TableCellRightMargin tableCellRightMargin1 = new TableCellRightMargin();
			tableCellRightMargin1.Width = (short)108;
			tableCellRightMargin1.Type = TableWidthValues.Dxa;
			tableCellMarginDefault2.Append(topMargin1);
			tableCellMarginDefault2.Append(tableCellLeftMargin1);
			tableCellMarginDefault2.Append(bottomMargin1);
			tableCellMarginDefault2.Append(tableCellRightMargin1);
			styleTableProperties2.Append(tableIndentation2);
			styleTableProperties2.Append(tableBorders1);
			styleTableProperties2.Append(tableCellMarginDefault2);
			styleTabellenraster.Append(styleName11);
			styleTabellenraster.Append(basedOn7);
			styleTabellenraster.Append(uiPriority10);
			styleTabellenraster.Append(rsid7);
			styleTabellenraster.Append(styleParagraphProperties4);
			styleTabellenraster.Append(styleTableProperties2);
			// The append order here is the order in the saved XML: docDefaults first, then each
			// style after the styles it is based on or linked to.
			styles1.Append(docDefaults);
			styles1.Append(styleStandard);
			styles1.Append(styleAbsatzStandardschriftart);
			styles1.Append(styleNormaleTabelle);
			styles1.Append(styleKeineListe);
			styles1.Append(styleKopfzeile);
			styles1.Append(styleKopfzeileZchn);
			styles1.Append(styleFuzeile);
			styles1.Append(styleFuzeileZchn);
			styles1.Append(styleSprechblasentext);
			styles1.Append(styleSprechblasentextZchn);
			styles1.Append(styleTabellenraster);
			return styles1;
		}

		/// <summary>
		/// Builds the document-wide defaults that every style inherits unless it overrides them:
		/// theme fonts, the configured font size, languages and paragraph spacing.
		/// </summary>
		private DocDefaults MakeDocDefaults ()
		{
			// Theme references instead of font names, so the fonts follow the document theme's
			// minor font for Latin, East Asian and complex-script text.
			RunFonts runFonts = new RunFonts()
			{
				AsciiTheme = ThemeFontValues.MinorHighAnsi,
				HighAnsiTheme = ThemeFontValues.MinorHighAnsi,
				EastAsiaTheme = ThemeFontValues.MinorHighAnsi,
				ComplexScriptTheme = ThemeFontValues.MinorBidi
			};
			// The invariant culture keeps a dot as decimal separator; under a German culture 21.5
			// would otherwise be written "21,5".
			FontSize fontSize = new FontSize()
			{
				Val = this.DefaultFontSizeInHalfPoints.ToString(CultureInfo.InvariantCulture.NumberFormat)
			};
			FontSizeComplexScript fontSizeComplexScript = new FontSizeComplexScript()
			{
				Val = this.DefaultFontSizeInHalfPoints.ToString(CultureInfo.InvariantCulture.NumberFormat)
			};
			// Sets German as the main proofing language, with English for East Asian text and
			// Arabic for right-to-left text.
			Languages languages = new Languages()
			{
				Val = "de-DE",
				EastAsia = "en-US",
				Bidi = "ar-SA"
			};
			RunPropertiesDefault runPropertiesDefault = new RunPropertiesDefault(
				new RunPropertiesBaseStyle(runFonts, fontSize, fontSizeComplexScript, languages));

			SpacingBetweenLines spacingBetweenLines = new SpacingBetweenLines()
			{
				After = "200",
				Line = "276",
				LineRule = LineSpacingRuleValues.Auto
			};
			ParagraphPropertiesDefault paragraphPropertiesDefault = new ParagraphPropertiesDefault(
				new ParagraphPropertiesBaseStyle(spacingBetweenLines));

			return new DocDefaults(runPropertiesDefault, paragraphPropertiesDefault);
		}

		/// <summary>
		/// Declares the prefixes used in the part on the root element, including w14, which the
		/// Ignorable attribute set in GeneratePartContent refers to by prefix.
		/// </summary>
		private static void AddNamespaceDeclarations (Styles styles1)
		{
			styles1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
			styles1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
			styles1.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
			styles1.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
		}
	}
}
