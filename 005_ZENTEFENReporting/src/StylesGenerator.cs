using System.Globalization;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.Linq;

namespace ZENTEFEN.Reporting
{
	public class StylesGenerator
	{
		public double DefaultFontSizeInHalfPoints;
		public Int32Value TextWidthInTwips;
		public static Style FetchStyleFromTemplate (string styleId, bool copyStandardStylesFromTemplate, WordprocessingDocument templateDocument)
		{
			try
			{
				if (templateDocument == null || !copyStandardStylesFromTemplate)
					return null;
				Style style = ((Styles)((StylesPart)templateDocument.MainDocumentPart.StyleDefinitionsPart).Styles).Elements<Style>().First(candidate => (string)candidate.StyleId == styleId);
				if (style == null)
					return null;
				return (Style)style.Clone();
			}
			catch (System.InvalidOperationException)
			{
				return null;
			}
		}

		public Styles GeneratePartContent (bool copyStandardStylesFromTemplate, WordprocessingDocument templateDocument)
		{
			Styles styles1 = new Styles();
			((OpenXmlElement)styles1).MCAttributes = new MarkupCompatibilityAttributes()
			{
				Ignorable = ((StringValue)"w14")
			};
			Styles styles2 = styles1;
			StylesGenerator.AddNamespaceDeclarations(styles2);
			DocDefaults docDefaults = this.MakeDocDefaults();
			Style styleStandard = StylesGenerator.FetchStyleFromTemplate("Standard", copyStandardStylesFromTemplate, templateDocument);
			if (styleStandard == null)
			{
				styleStandard = new Style()
				{
					Type = StyleValues.Paragraph,
					StyleId = ((StringValue)"Standard"),
					Default = ((OnOffValue)true)
				};
				StyleName styleName1 = new StyleName()
				{
					Val = ((StringValue)"Normal")
				};
				PrimaryStyle primaryStyle1 = new PrimaryStyle();
				((OpenXmlElement)styleStandard).Append(new OpenXmlElement[1]
				{
					(OpenXmlElement) styleName1
				});
				((OpenXmlElement)styleStandard).Append(new OpenXmlElement[1]
				{
					(OpenXmlElement) primaryStyle1
				});
			}
			Style styleAbsatzStandardschriftart = StylesGenerator.FetchStyleFromTemplate("Absatz-Standardschriftart", copyStandardStylesFromTemplate, templateDocument);
			if (styleAbsatzStandardschriftart == null)
			{
				styleAbsatzStandardschriftart = new Style()
				{
					Type = StyleValues.Character,
					StyleId = ((StringValue)"Absatz-Standardschriftart"),
					Default = ((OnOffValue)true)
				};
				StyleName styleName2 = new StyleName()
				{
					Val = ((StringValue)"Default Paragraph Font")
				};
				UIPriority uiPriority1 = new UIPriority()
				{
					Val = ((Int32Value)1)
				};
				SemiHidden semiHidden1 = new SemiHidden();
				UnhideWhenUsed unhideWhenUsed1 = new UnhideWhenUsed();
				((OpenXmlElement)styleAbsatzStandardschriftart).Append(new OpenXmlElement[1]
				{
					(OpenXmlElement) styleName2
				});
				((OpenXmlElement)styleAbsatzStandardschriftart).Append(new OpenXmlElement[1]
				{
					(OpenXmlElement) uiPriority1
				});
				((OpenXmlElement)styleAbsatzStandardschriftart).Append(new OpenXmlElement[1]
				{
					(OpenXmlElement) semiHidden1
				});
				((OpenXmlElement)styleAbsatzStandardschriftart).Append(new OpenXmlElement[1]
				{
					(OpenXmlElement) unhideWhenUsed1
				});
			}
			Style styleNormaleTabelle = new Style()
			{
				Type = StyleValues.Table,
				StyleId = ((StringValue)"NormaleTabelle"),
				Default = ((OnOffValue)true)
			};
			StyleName styleName3 = new StyleName()
			{
				Val = ((StringValue)"Normal Table")
			};
			UIPriority uiPriority2 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			SemiHidden semiHidden2 = new SemiHidden();
			UnhideWhenUsed unhideWhenUsed2 = new UnhideWhenUsed();
			StyleTableProperties styleTableProperties1 = new StyleTableProperties();
			TableIndentation tableIndentation1 = new TableIndentation()
			{
				Width = ((Int32Value)0),
				Type = TableWidthUnitValues.Dxa
			};
			TableCellMarginDefault tableCellMarginDefault1 = new TableCellMarginDefault();
			TopMargin topMargin = new TopMargin();
			topMargin.Width = ((StringValue)"0");
			topMargin.Type = TableWidthUnitValues.Dxa;
			TableCellLeftMargin tableCellLeftMargin = new TableCellLeftMargin();
			tableCellLeftMargin.Width = ((Int16Value)(short)108);
			tableCellLeftMargin.Type = TableWidthValues.Dxa;
			BottomMargin bottomMargin = new BottomMargin();
			bottomMargin.Width = ((StringValue)"0");
			bottomMargin.Type = TableWidthUnitValues.Dxa;
			TableCellRightMargin tableCellRightMargin = new TableCellRightMargin();
			tableCellRightMargin.Width = ((Int16Value)(short)108);
			tableCellRightMargin.Type = TableWidthValues.Dxa;
			((OpenXmlElement)tableCellMarginDefault1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) topMargin
			});
			((OpenXmlElement)tableCellMarginDefault1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableCellLeftMargin
			});
			((OpenXmlElement)tableCellMarginDefault1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) bottomMargin
			});
			((OpenXmlElement)tableCellMarginDefault1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableCellRightMargin
			});
			((OpenXmlElement)styleTableProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableIndentation1
			});
			((OpenXmlElement)styleTableProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableCellMarginDefault1
			});
			((OpenXmlElement)styleNormaleTabelle).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName3
			});
			((OpenXmlElement)styleNormaleTabelle).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority2
			});
			((OpenXmlElement)styleNormaleTabelle).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) semiHidden2
			});
			((OpenXmlElement)styleNormaleTabelle).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) unhideWhenUsed2
			});
			((OpenXmlElement)styleNormaleTabelle).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleTableProperties1
			});
			Style styleKeineListe = new Style()
			{
				Type = StyleValues.Numbering,
				StyleId = ((StringValue)"KeineListe"),
				Default = ((OnOffValue)true)
			};
			StyleName styleName4 = new StyleName()
			{
				Val = ((StringValue)"No List")
			};
			UIPriority uiPriority3 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			SemiHidden semiHidden3 = new SemiHidden();
			UnhideWhenUsed unhideWhenUsed3 = new UnhideWhenUsed();
			((OpenXmlElement)styleKeineListe).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName4
			});
			((OpenXmlElement)styleKeineListe).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority3
			});
			((OpenXmlElement)styleKeineListe).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) semiHidden3
			});
			((OpenXmlElement)styleKeineListe).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) unhideWhenUsed3
			});
			Style styleKopfzeile = new Style()
			{
				Type = StyleValues.Paragraph,
				StyleId = ((StringValue)"Kopfzeile")
			};
			StyleName styleName5 = new StyleName()
			{
				Val = ((StringValue)"header")
			};
			BasedOn basedOn1 = new BasedOn();
			((String253Type)basedOn1).Val = ((StringValue)"Standard");
			LinkedStyle linkedStyle1 = new LinkedStyle();
			((String253Type)linkedStyle1).Val = ((StringValue)"KopfzeileZchn");
			UIPriority uiPriority4 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			UnhideWhenUsed unhideWhenUsed4 = new UnhideWhenUsed();
			Rsid rsid1 = new Rsid();
			((LongHexNumberType)rsid1).Val = ((HexBinaryValue)"00AD3190");
			StyleParagraphProperties styleParagraphProperties1 = new StyleParagraphProperties();
			Tabs tabs1 = new Tabs();
			TabStop tabStop1 = new TabStop()
			{
				Val = TabStopValues.Right,
				Position = this.TextWidthInTwips
			};
			((OpenXmlElement)tabs1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tabStop1
			});
			SpacingBetweenLines spacingBetweenLines1 = new SpacingBetweenLines()
			{
				After = ((StringValue)"0"),
				Line = ((StringValue)"240"),
				LineRule = LineSpacingRuleValues.Auto
			};
			((OpenXmlElement)styleParagraphProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tabs1
			});
			((OpenXmlElement)styleParagraphProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) spacingBetweenLines1
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName5
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn1
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) linkedStyle1
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority4
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) unhideWhenUsed4
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid1
			});
			((OpenXmlElement)styleKopfzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleParagraphProperties1
			});
			Style styleKopfzeileZchn = new Style()
			{
				Type = StyleValues.Character,
				StyleId = ((StringValue)"KopfzeileZchn"),
				CustomStyle = ((OnOffValue)true)
			};
			StyleName styleName6 = new StyleName()
			{
				Val = ((StringValue)"Kopfzeile Zchn")
			};
			BasedOn basedOn2 = new BasedOn();
			((String253Type)basedOn2).Val = ((StringValue)"Absatz-Standardschriftart");
			LinkedStyle linkedStyle2 = new LinkedStyle();
			((String253Type)linkedStyle2).Val = ((StringValue)"Kopfzeile");
			UIPriority uiPriority5 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			Rsid rsid2 = new Rsid();
			((LongHexNumberType)rsid2).Val = ((HexBinaryValue)"00AD3190");
			((OpenXmlElement)styleKopfzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName6
			});
			((OpenXmlElement)styleKopfzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn2
			});
			((OpenXmlElement)styleKopfzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) linkedStyle2
			});
			((OpenXmlElement)styleKopfzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority5
			});
			((OpenXmlElement)styleKopfzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid2
			});
			Style styleFuzeile = new Style()
			{
				Type = StyleValues.Paragraph,
				StyleId = ((StringValue)"Fuzeile")
			};
			StyleName styleName7 = new StyleName()
			{
				Val = ((StringValue)"footer")
			};
			BasedOn basedOn3 = new BasedOn();
			((String253Type)basedOn3).Val = ((StringValue)"Standard");
			LinkedStyle linkedStyle3 = new LinkedStyle();
			((String253Type)linkedStyle3).Val = ((StringValue)"FuzeileZchn");
			UIPriority uiPriority6 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			UnhideWhenUsed unhideWhenUsed5 = new UnhideWhenUsed();
			Rsid rsid3 = new Rsid();
			((LongHexNumberType)rsid3).Val = ((HexBinaryValue)"00AD3190");
			StyleParagraphProperties styleParagraphProperties2 = new StyleParagraphProperties();
			Tabs tabs2 = new Tabs();
			TabStop tabStop2 = new TabStop()
			{
				Val = TabStopValues.Right,
				Position = this.TextWidthInTwips
			};
			((OpenXmlElement)tabs2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tabStop2
			});
			SpacingBetweenLines spacingBetweenLines2 = new SpacingBetweenLines()
			{
				After = ((StringValue)"0"),
				Line = ((StringValue)"240"),
				LineRule = LineSpacingRuleValues.Auto
			};
			((OpenXmlElement)styleParagraphProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tabs2
			});
			((OpenXmlElement)styleParagraphProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) spacingBetweenLines2
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName7
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn3
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) linkedStyle3
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority6
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) unhideWhenUsed5
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid3
			});
			((OpenXmlElement)styleFuzeile).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleParagraphProperties2
			});
			Style styleFuzeileZchn = new Style()
			{
				Type = StyleValues.Character,
				StyleId = ((StringValue)"FuzeileZchn"),
				CustomStyle = ((OnOffValue)true)
			};
			StyleName styleName8 = new StyleName()
			{
				Val = ((StringValue)"Fußzeile Zchn")
			};
			BasedOn basedOn4 = new BasedOn();
			((String253Type)basedOn4).Val = ((StringValue)"Absatz-Standardschriftart");
			LinkedStyle linkedStyle4 = new LinkedStyle();
			((String253Type)linkedStyle4).Val = ((StringValue)"Fuzeile");
			UIPriority uiPriority7 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			Rsid rsid4 = new Rsid();
			((LongHexNumberType)rsid4).Val = ((HexBinaryValue)"00AD3190");
			((OpenXmlElement)styleFuzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName8
			});
			((OpenXmlElement)styleFuzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn4
			});
			((OpenXmlElement)styleFuzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) linkedStyle4
			});
			((OpenXmlElement)styleFuzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority7
			});
			((OpenXmlElement)styleFuzeileZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid4
			});
			Style styleSprechblasentext = new Style()
			{
				Type = StyleValues.Paragraph,
				StyleId = ((StringValue)"Sprechblasentext")
			};
			StyleName styleName9 = new StyleName()
			{
				Val = ((StringValue)"Balloon Text")
			};
			BasedOn basedOn5 = new BasedOn();
			((String253Type)basedOn5).Val = ((StringValue)"Standard");
			LinkedStyle linkedStyle5 = new LinkedStyle();
			((String253Type)linkedStyle5).Val = ((StringValue)"SprechblasentextZchn");
			UIPriority uiPriority8 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			SemiHidden semiHidden4 = new SemiHidden();
			UnhideWhenUsed unhideWhenUsed6 = new UnhideWhenUsed();
			Rsid rsid5 = new Rsid();
			((LongHexNumberType)rsid5).Val = ((HexBinaryValue)"00AD3190");
			StyleParagraphProperties styleParagraphProperties3 = new StyleParagraphProperties();
			SpacingBetweenLines spacingBetweenLines3 = new SpacingBetweenLines()
			{
				After = ((StringValue)"0"),
				Line = ((StringValue)"240"),
				LineRule = LineSpacingRuleValues.Auto
			};
			((OpenXmlElement)styleParagraphProperties3).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) spacingBetweenLines3
			});
			StyleRunProperties styleRunProperties1 = new StyleRunProperties();
			RunFonts runFonts1 = new RunFonts()
			{
				Ascii = ((StringValue)"Tahoma"),
				HighAnsi = ((StringValue)"Tahoma"),
				ComplexScript = ((StringValue)"Tahoma")
			};
			FontSize fontSize1 = new FontSize();
			((HpsMeasureType)fontSize1).Val = ((StringValue)"16");
			FontSizeComplexScript fontSizeComplexScript1 = new FontSizeComplexScript();
			((HpsMeasureType)fontSizeComplexScript1).Val = ((StringValue)"16");
			((OpenXmlElement)styleRunProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) runFonts1
			});
			((OpenXmlElement)styleRunProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) fontSize1
			});
			((OpenXmlElement)styleRunProperties1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) fontSizeComplexScript1
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName9
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn5
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) linkedStyle5
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority8
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) semiHidden4
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) unhideWhenUsed6
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid5
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleParagraphProperties3
			});
			((OpenXmlElement)styleSprechblasentext).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleRunProperties1
			});
			Style styleSprechblasentextZchn = new Style()
			{
				Type = StyleValues.Character,
				StyleId = ((StringValue)"SprechblasentextZchn"),
				CustomStyle = ((OnOffValue)true)
			};
			StyleName styleName10 = new StyleName()
			{
				Val = ((StringValue)"Sprechblasentext Zchn")
			};
			BasedOn basedOn6 = new BasedOn();
			((String253Type)basedOn6).Val = ((StringValue)"Absatz-Standardschriftart");
			LinkedStyle linkedStyle6 = new LinkedStyle();
			((String253Type)linkedStyle6).Val = ((StringValue)"Sprechblasentext");
			UIPriority uiPriority9 = new UIPriority()
			{
				Val = ((Int32Value)99)
			};
			SemiHidden semiHidden5 = new SemiHidden();
			Rsid rsid6 = new Rsid();
			((LongHexNumberType)rsid6).Val = ((HexBinaryValue)"00AD3190");
			StyleRunProperties styleRunProperties2 = new StyleRunProperties();
			RunFonts runFonts2 = new RunFonts()
			{
				Ascii = ((StringValue)"Tahoma"),
				HighAnsi = ((StringValue)"Tahoma"),
				ComplexScript = ((StringValue)"Tahoma")
			};
			FontSize fontSize2 = new FontSize();
			((HpsMeasureType)fontSize2).Val = ((StringValue)"16");
			FontSizeComplexScript fontSizeComplexScript2 = new FontSizeComplexScript();
			((HpsMeasureType)fontSizeComplexScript2).Val = ((StringValue)"16");
			((OpenXmlElement)styleRunProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) runFonts2
			});
			((OpenXmlElement)styleRunProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) fontSize2
			});
			((OpenXmlElement)styleRunProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) fontSizeComplexScript2
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName10
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn6
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) linkedStyle6
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority9
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) semiHidden5
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid6
			});
			((OpenXmlElement)styleSprechblasentextZchn).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleRunProperties2
			});
			Style styleTabellenraster = new Style()
			{
				Type = StyleValues.Table,
				StyleId = ((StringValue)"Tabellenraster")
			};
			StyleName styleName11 = new StyleName()
			{
				Val = ((StringValue)"Table Grid")
			};
			BasedOn basedOn7 = new BasedOn();
			((String253Type)basedOn7).Val = ((StringValue)"NormaleTabelle");
			UIPriority uiPriority10 = new UIPriority()
			{
				Val = ((Int32Value)59)
			};
			Rsid rsid7 = new Rsid();
			((LongHexNumberType)rsid7).Val = ((HexBinaryValue)"00AD3190");
			StyleParagraphProperties styleParagraphProperties4 = new StyleParagraphProperties();
			SpacingBetweenLines spacingBetweenLines4 = new SpacingBetweenLines()
			{
				After = ((StringValue)"0"),
				Line = ((StringValue)"240"),
				LineRule = LineSpacingRuleValues.Auto
			};
			((OpenXmlElement)styleParagraphProperties4).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) spacingBetweenLines4
			});
			StyleTableProperties styleTableProperties2 = new StyleTableProperties();
			TableIndentation tableIndentation2 = new TableIndentation()
			{
				Width = ((Int32Value)0),
				Type = TableWidthUnitValues.Dxa
			};
			TableBorders tableBorders1 = new TableBorders();
			TopBorder topBorder1 = new TopBorder()
			{
				Val = BorderValues.Single,
				Color = ((StringValue)"auto"),
				Size = ((UInt32Value)4U),
				Space = ((UInt32Value)0U)
			};
			LeftBorder leftBorder1 = new LeftBorder()
			{
				Val = BorderValues.Single,
				Color = ((StringValue)"auto"),
				Size = ((UInt32Value)4U),
				Space = ((UInt32Value)0U)
			};
			BottomBorder bottomBorder1 = new BottomBorder()
			{
				Val = BorderValues.Single,
				Color = ((StringValue)"auto"),
				Size = ((UInt32Value)4U),
				Space = ((UInt32Value)0U)
			};
			RightBorder rightBorder1 = new RightBorder()
			{
				Val = BorderValues.Single,
				Color = ((StringValue)"auto"),
				Size = ((UInt32Value)4U),
				Space = ((UInt32Value)0U)
			};
			InsideHorizontalBorder insideHorizontalBorder1 = new InsideHorizontalBorder()
			{
				Val = BorderValues.Single,
				Color = ((StringValue)"auto"),
				Size = ((UInt32Value)4U),
				Space = ((UInt32Value)0U)
			};
			InsideVerticalBorder insideVerticalBorder1 = new InsideVerticalBorder()
			{
				Val = BorderValues.Single,
				Color = ((StringValue)"auto"),
				Size = ((UInt32Value)4U),
				Space = ((UInt32Value)0U)
			};
			((OpenXmlElement)tableBorders1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) topBorder1
			});
			((OpenXmlElement)tableBorders1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) leftBorder1
			});
			((OpenXmlElement)tableBorders1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) bottomBorder1
			});
			((OpenXmlElement)tableBorders1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rightBorder1
			});
			((OpenXmlElement)tableBorders1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) insideHorizontalBorder1
			});
			((OpenXmlElement)tableBorders1).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) insideVerticalBorder1
			});
			TableCellMarginDefault tableCellMarginDefault2 = new TableCellMarginDefault();
			TopMargin topMargin1 = new TopMargin();
			topMargin1.Width = ((StringValue)"0");
			topMargin1.Type = TableWidthUnitValues.Dxa;
			TableCellLeftMargin tableCellLeftMargin1 = new TableCellLeftMargin();
			tableCellLeftMargin1.Width = ((Int16Value)(short)108);
			tableCellLeftMargin1.Type = TableWidthValues.Dxa;
			BottomMargin bottomMargin1 = new BottomMargin();
			bottomMargin1.Width = ((StringValue)"0");
			bottomMargin1.Type = TableWidthUnitValues.Dxa;
			TableCellRightMargin tableCellRightMargin1 = new TableCellRightMargin();
			tableCellRightMargin1.Width = ((Int16Value)(short)108);
			tableCellRightMargin1.Type = TableWidthValues.Dxa;
			((OpenXmlElement)tableCellMarginDefault2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) topMargin1
			});
			((OpenXmlElement)tableCellMarginDefault2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableCellLeftMargin1
			});
			((OpenXmlElement)tableCellMarginDefault2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) bottomMargin1
			});
			((OpenXmlElement)tableCellMarginDefault2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableCellRightMargin1
			});
			((OpenXmlElement)styleTableProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableIndentation2
			});
			((OpenXmlElement)styleTableProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableBorders1
			});
			((OpenXmlElement)styleTableProperties2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) tableCellMarginDefault2
			});
			((OpenXmlElement)styleTabellenraster).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleName11
			});
			((OpenXmlElement)styleTabellenraster).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) basedOn7
			});
			((OpenXmlElement)styleTabellenraster).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) uiPriority10
			});
			((OpenXmlElement)styleTabellenraster).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) rsid7
			});
			((OpenXmlElement)styleTabellenraster).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleParagraphProperties4
			});
			((OpenXmlElement)styleTabellenraster).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleTableProperties2
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) docDefaults
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleStandard
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleAbsatzStandardschriftart
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleNormaleTabelle
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleKeineListe
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleKopfzeile
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleKopfzeileZchn
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleFuzeile
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleFuzeileZchn
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleSprechblasentext
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleSprechblasentextZchn
			});
			((OpenXmlElement)styles2).Append(new OpenXmlElement[1]
			{
				(OpenXmlElement) styleTabellenraster
			});
			return styles2;
		}

		private DocDefaults MakeDocDefaults ()
		{
			RunFonts runFonts = new RunFonts()
			{
				AsciiTheme = ThemeFontValues.MinorHighAnsi,
				HighAnsiTheme = ThemeFontValues.MinorHighAnsi,
				EastAsiaTheme = ThemeFontValues.MinorHighAnsi,
				ComplexScriptTheme = ThemeFontValues.MinorBidi
			};
			FontSize fontSize = new FontSize()
			{
				Val = this.DefaultFontSizeInHalfPoints.ToString(CultureInfo.InvariantCulture.NumberFormat)
			};
			FontSizeComplexScript fontSizeComplexScript = new FontSizeComplexScript()
			{
				Val = this.DefaultFontSizeInHalfPoints.ToString(CultureInfo.InvariantCulture.NumberFormat)
			};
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

		private static void AddNamespaceDeclarations (Styles styles1)
		{
			((OpenXmlElement)styles1).AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
			((OpenXmlElement)styles1).AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
			((OpenXmlElement)styles1).AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
			((OpenXmlElement)styles1).AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
		}
	}
}
