/*
 * Builds a Word document from a Config. It creates the package and main part, optionally takes
 * page size, margins, headers, footers, styles and numbering from a template file, and adds
 * generated settings, numbering, styles and footnotes parts. Caller delegates then add styles and
 * body content, and the body's section properties and the markup-compatibility Ignorable list are
 * written last. Page geometry and header/footer part ids are gathered in one
 * ProcessTemplateResults instance that is read when the section properties are built. New parts
 * take relationship ids from one StringIdSupplier, and images share one UintIdSupplier with the
 * content delegate; two standalone helpers read a document's printable width and validate a
 * finished file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Validation;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace ZENTEFEN.Reporting
{
	public static class DocumentCreator
	{
		/// <summary>
		/// Caller-filled settings for CreateDocument; delegate fields left null are skipped, and
		/// the page margin values in DocxSectionProperties are in millimetres, since every use
		/// multiplies them by 56.69 twips per mm.
		/// </summary>
		public sealed class Config
		{
			public MakeContentDelegate MakeContent;
			public ChangeHeaderAndFooterDelegate ChangeHeaderAndFooter;
			public InformAboutPageSizeAndMarginsDelegate InformAboutPageSizeAndMargins;
			public AddStylesDelegate AddStyles;
			public string OutputFileName;
			public string TemplateFileName;
			public double DefaultFontSize;
			public DocxSectionProperties DocxSectionProperties;
			/// <summary>
			/// When true, the settings part gets an UpdateFieldsOnOpen element.
			/// </summary>
			public bool UpdateFieldsOnOpen;
			/// <summary>
			/// When true, a header and footer are generated from the text, font and image fields
			/// below, replacing any default header and footer ids taken from the template.
			/// </summary>
			public bool DoGenerateHeaderAndFooter;
			public string HeaderText;
			public string FooterText;
			public string HeaderFontName;
			/// <summary>
			/// Passed on as a string to the header generator.
			/// </summary>
			public string HeaderFontSizeInHalfPoints;
			/// <summary>
			/// Null is allowed; a blank 10x10 bitmap is used instead.
			/// </summary>
			public Image HeaderImage;
			/// <summary>
			/// When true, the template's styles and numbering parts are copied, and the generated
			/// ones are then skipped because those parts already exist.
			/// </summary>
			public bool CopyStyleDefinitionPartAndNumberingDefinitionPart;
			public object Argument;
			public bool CopyStandardStylesFromTemplate;
			/// <summary>
			/// When true and the template supplied margins, those margins are kept; otherwise the
			/// configured millimetre margins are always used.
			/// </summary>
			public bool IAmInMergingMode;
		}

		/// <summary>
		/// Called once after all setup parts exist, so content can reference styles, numbering and
		/// footnotes and reuse both id suppliers for new parts and images.
		/// </summary>
		public delegate void MakeContentDelegate(WordprocessingDocument outputDocument, PageSize pageSize, PageMargin pageMargin, StringIdSupplier partIdSupplier, UintIdSupplier imageIdSupplier, object argument);

		/// <summary>
		/// Called after each header, footer or styles part is copied from the template, with the
		/// copied part and the page geometry read from the template so far.
		/// </summary>
		public delegate void ChangeHeaderAndFooterDelegate(WordprocessingDocument outputDocument, PageSize pageSize, PageMargin pageMargin, OpenXmlPart headerPart, object argument);

		/// <summary>
		/// Receives the final page width, height and margins in twips before any content is
		/// generated.
		/// </summary>
		public delegate void InformAboutPageSizeAndMarginsDelegate(double width, double height, double left, double right, double top, double bottom);

		public delegate void AddStylesDelegate(WordprocessingDocument outputDocument, object argument, bool copyStandardStylesFromTemplate, WordprocessingDocument templateDocument);

		/// <summary>
		/// Order matters here: the template is processed before header generation so generated ids
		/// can replace the template's defaults, styles and numbering are generated only if the
		/// template did not supply them, content comes after all setup parts, and section
		/// properties are appended last so they end up as the body's final element.
		/// </summary>
		public static void CreateDocument(Config config)
		{
			using (WordprocessingDocument outputDocument = WordprocessingDocument.Create(
				config.OutputFileName, WordprocessingDocumentType.Document))
			{
				var partIdSupplier = new StringIdSupplier();
				var imageIdSupplier = new UintIdSupplier();

				// Starts from A4 with the configured margins converted to twips; a template
				// replaces these values wholesale.
				ProcessTemplateResults processTemplateResults = ProcessTemplateResults.Default(
					config.DocxSectionProperties.PageMarginLeft, config.DocxSectionProperties.PageMarginTop,
					config.DocxSectionProperties.PageMarginRight, config.DocxSectionProperties.PageMarginBottom);

				WordprocessingDocument templateDocument = null;
				outputDocument.AddMainDocumentPart();
				// Re-ids the main part so its relationship id also comes from the shared supplier.
				outputDocument.ChangeIdOfPart(outputDocument.MainDocumentPart, partIdSupplier.NewId(outputDocument));
				outputDocument.MainDocumentPart.Document = new Document();
				outputDocument.MainDocumentPart.Document.Body = new Body();
				if (config.TemplateFileName != null)
				{
					// Reads geometry and copies parts through its own short-lived handle on the
					// template; the second handle opened below stays open only for the style
					// delegates.
					processTemplateResults = ProcessTemplate(config, outputDocument, partIdSupplier);
					
					if (TemplateIsValid(config.TemplateFileName))
					{
						templateDocument = WordprocessingDocument.Open(config.TemplateFileName, isEditable: false);
					}
				}

				if (config.InformAboutPageSizeAndMargins != null)
				{
					config.InformAboutPageSizeAndMargins(
						processTemplateResults.PageSize.Width, processTemplateResults.PageSize.Height,
						processTemplateResults.PageMargin.Left,
						processTemplateResults.PageMargin.Right, processTemplateResults.PageMargin.Top,
						processTemplateResults.PageMargin.Bottom);
				}

				if (config.DoGenerateHeaderAndFooter)
				{
					GenerateHeaderAndFooter(processTemplateResults, outputDocument, imageIdSupplier, partIdSupplier, config.HeaderFontName, config.HeaderImage, config.HeaderFontSizeInHalfPoints, config.FooterText, config.HeaderText);
				}

				// Settings always disable revision tracking and optionally request field updates
				// on open.
				AddDocumentSettingsPart(outputDocument, partIdSupplier).Settings = MakeSettings(config.UpdateFieldsOnOpen);
				if (outputDocument.MainDocumentPart.NumberingDefinitionsPart == null)
				{
					AddNumberingDefinitionsPart(outputDocument, partIdSupplier).Numbering = MakeNumbering();
				}

				if (outputDocument.MainDocumentPart.StyleDefinitionsPart == null)
				{
					AddStylesDefinitionsPart(outputDocument, partIdSupplier).Styles = MakeStyles(
						config.DefaultFontSize,
						config.DocxSectionProperties.PageMarginLeft,
						config.DocxSectionProperties.PageMarginRight,
						config.CopyStandardStylesFromTemplate,
						templateDocument);
				}

				if (config.AddStyles != null)
				{
					config.AddStyles(outputDocument, config.Argument, config.CopyStandardStylesFromTemplate,
						templateDocument);
				}

				// The template handle is closed before content generation, so neither MakeContent
				// nor later steps can use it.
				if (templateDocument != null)
				{
					templateDocument.Dispose();
				}

				// Starts with an empty footnotes collection that MakeContent may fill.
				AddFootnotesPart(outputDocument, partIdSupplier).Footnotes = new Footnotes();

				if (config.MakeContent != null)
				{
					config.MakeContent(outputDocument, processTemplateResults.PageSize, processTemplateResults.PageMargin, partIdSupplier, imageIdSupplier, config.Argument);
				}

				SectionProperties sectionProperties = MakeSectionProperties(config, processTemplateResults);
				outputDocument.MainDocumentPart.Document.Body.Append(sectionProperties);
				// Ignorable is computed from the document as it stands after content is added, so
				// prefixes declared by content elements are covered.
				outputDocument.MainDocumentPart.Document.MCAttributes = new MarkupCompatibilityAttributes { Ignorable = FindIgnorableNamespacePrefixes(outputDocument) };
			}
		}

		/// <summary>
		/// Returns page width minus left and right margins, in millimetres. With the default A4
		/// values, (11905 - 1133 - 566) twips times 25.4/1440 mm per twip gives about 180.0 mm.
		/// </summary>
		public static double GetPrintWidthInMmFromWordDocument(string fileName)
		{
			using (WordprocessingDocument outputDocument = WordprocessingDocument.Open(fileName, isEditable: false))
			{
				ProcessTemplateResults processTemplateResults = ClonePageMarginAndPageSizeFromFirstSectionPropertiesElement(outputDocument, ProcessTemplateResults.Default());

				return (processTemplateResults.PageSize.Width - processTemplateResults.PageMargin.Left - processTemplateResults.PageMargin.Right) * 0.017638888888888888;
			}
		}

		/// <summary>
		/// The header image extent is converted to EMUs: pixels divided by DPI gives inches, times
		/// 25.4 gives mm, times 36000 gives EMU. A 300 pixel wide image at 96 DPI is 3.125 in,
		/// 79.375 mm, 2,857,500 EMU.
		/// </summary>
		private static void GenerateHeaderAndFooter(ProcessTemplateResults results, WordprocessingDocument outputDocument, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier,
			string headerFontName, Image headerImage, string headerFontSizeInHalfPoints, string FooterText, string HeaderText)
		{
			var headerAndFooterGenerator = new HeaderAndFooterGenerator
			{
				FontName = headerFontName,
				FontSizeInHalfPoints = headerFontSizeInHalfPoints,
				FooterText = FooterText,
				HeaderText = HeaderText,
				ImageIdSupplier = imageIdSupplier,
				ContentWidthInTwips = (int)(results.PageSize.Width - results.PageMargin.Left - results.PageMargin.Right),
			};

			// Overwrites any default header id copied from the template, so the section will
			// reference this generated part.
			results.DefaultHeaderPartId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			HeaderPart headerPart = outputDocument.MainDocumentPart.AddNewPart<HeaderPart>(results.DefaultHeaderPartId);
			headerImage = headerImage ?? new Bitmap(10, 10);
			String imagePartId = partIdSupplier.NewId(headerPart);
			Int64 cx = (Int64)((1.0 * headerImage.Width / headerImage.HorizontalResolution * 25.4) * (36 * 1000));
			Int64 cy = (Int64)((1.0 * headerImage.Height / headerImage.VerticalResolution * 25.4) * (36 * 1000));
			// The image part is added under the header part, so its id is taken relative to the
			// header part, not the main part.
			DocxTools.ImportImageFromImage(headerPart, imagePartId, headerImage);
			headerAndFooterGenerator.GenerateDefaultHeaderPartContent(headerPart, imagePartId, cx, cy, 0);

			// Likewise overwrites any default footer id copied from the template.
			results.DefaultFooterPartId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			FooterPart footerPart = outputDocument.MainDocumentPart.AddNewPart<FooterPart>(results.DefaultFooterPartId);
			headerAndFooterGenerator.GenerateDefaultFooterPartContent(footerPart);
		}

		/// <summary>
		/// Collects the prefixes whose namespace URI contains "2010" and returns them
		/// space-separated, or an empty string when there are none.
		/// </summary>
		private static string FindIgnorableNamespacePrefixes(WordprocessingDocument outputDocument)
		{
			// Saving and reloading makes the walk run over the document as written to the part,
			// including namespace declarations produced by serialization.
			outputDocument.MainDocumentPart.Document.Save();
			outputDocument.MainDocumentPart.Document.Load(outputDocument.MainDocumentPart);
			var deckel = new Dictionary<string, string>();

			var element = outputDocument.MainDocumentPart.Document;
			ShowNamespaceDeclarationsRecursive(deckel, element);

			var ignorableNamespaces = new List<string>();
			foreach (var kvp in deckel)
			{
				if (kvp.Value.Contains("2010"))
				{
					ignorableNamespaces.Add(kvp.Key);
				}
			}

			return ignorableNamespaces.Aggregate("", (akku, next) => akku + (akku != "" ? " " : "") + next);
		}

		/// <summary>
		/// Walks the element tree depth-first and records each prefix with the URI of its first
		/// declaration; a later declaration of an already recorded prefix is not stored, whether or
		/// not its URI differs.
		/// </summary>
		private static void ShowNamespaceDeclarationsRecursive(Dictionary<string, string> deckel, OpenXmlElement element)
		{
			foreach (var item in element.NamespaceDeclarations)
			{
				if (deckel.ContainsKey(item.Key))
				{
					var alt = deckel[item.Key];
					var neu = item.Value;
					if (alt == neu)
					{
						continue;
					}
				}
				else
				{
					deckel.Add(item.Key, item.Value);
				}
			}


			foreach (var child in element.ChildElements)
			{
				ShowNamespaceDeclarationsRecursive(deckel, child);
			}
		}

		private static DocumentSettingsPart AddDocumentSettingsPart(WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier)
		{
			var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			return outputDocument.MainDocumentPart.AddNewPart<DocumentSettingsPart>(partId);
		}

		private static NumberingDefinitionsPart AddNumberingDefinitionsPart(WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier)
		{
			var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			return outputDocument.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>(partId);
		}

		private static StyleDefinitionsPart AddStylesDefinitionsPart(WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier)
		{
			var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			return outputDocument.MainDocumentPart.AddNewPart<StyleDefinitionsPart>(partId);
		}

		private static FootnotesPart AddFootnotesPart(WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier)
		{
			var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
			return outputDocument.MainDocumentPart.AddNewPart<FootnotesPart>(partId);
		}

		/// <summary>
		/// Returns the plain A4 default with fixed default margins when the template path is empty
		/// or the file is missing; otherwise reads page geometry, copies header and footer parts
		/// and optionally styles and numbering, and fills any page size or margin the template
		/// lacked with cloned defaults.
		/// </summary>
		private static ProcessTemplateResults ProcessTemplate(Config config, WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier)
		{
			if (!TemplateIsValid(config.TemplateFileName))
			{
				return ProcessTemplateResults.Default();
			}

			using (WordprocessingDocument templateDocument = WordprocessingDocument.Open(config.TemplateFileName, isEditable: false))
			{
				var processTemplateResults = new ProcessTemplateResults();

				// Runs before the part copies so the ChangeHeaderAndFooter callbacks see the
				// template's page size and margins; if the template has none, the callbacks
				// receive null because the defaults are filled in only afterwards.
				ClonePageMarginAndPageSizeFromFirstSectionPropertiesElement(templateDocument, processTemplateResults);
				CopyHeaderAndFooterParts(config, outputDocument, partIdSupplier, templateDocument, processTemplateResults);

				if (config.CopyStyleDefinitionPartAndNumberingDefinitionPart)
				{
					CopyStyleDefinitionPart(outputDocument, partIdSupplier, config.ChangeHeaderAndFooter, templateDocument, processTemplateResults, config.Argument);
					CopyNumberingDefinitionPart(outputDocument, partIdSupplier, templateDocument);
				}

				if (processTemplateResults.PageMargin == null)
				{
					processTemplateResults.PageMargin = (PageMargin)ProcessTemplateResults.Default().PageMargin.Clone();
				}

				if (processTemplateResults.PageSize == null)
				{
					processTemplateResults.PageSize = (PageSize)ProcessTemplateResults.Default().PageSize.Clone();
				}

				return processTemplateResults;
			}
		}

		private static Settings MakeSettings(bool updateFieldsOnOpen)
		{
			var settings = new Settings();
			settings.Append(
				new TrackRevisions { Val = false });
			if (updateFieldsOnOpen)
			{
				settings.Append(new UpdateFieldsOnOpen());
			}

			return settings;
		}

		private static Numbering MakeNumbering()
		{
			return new Numbering();
		}

		/// <summary>
		/// Text width assumes an A4 page 210 mm wide and uses the configured margins, not the
		/// template's page size. With margins of 20 and 10 mm, 180 mm times 56.69 gives 10204 twips
		/// after truncation.
		/// </summary>
		private static Styles MakeStyles(double defaultFontSize, double pageMarginLeft, double pageMarginRight, bool copyStandardStylesFromTemplate, WordprocessingDocument templateDocument)
		{
			var stylesGenerator = new StylesGenerator
			{
				DefaultFontSizeInHalfPoints = defaultFontSize * 2, //docx internally uses half point for units
				TextWidthInTwips = (Int32Value)(int)((210 - pageMarginLeft - pageMarginRight) * 56.69291338582678),
			};
			return stylesGenerator.GeneratePartContent(copyStandardStylesFromTemplate, templateDocument);
		}

		private static bool TemplateIsValid(string templateFileName)
		{
			return !String.IsNullOrEmpty(templateFileName) && File.Exists(templateFileName);
		}

		/// <summary>
		/// Copies parts in four passes: default headers, default footers, first-page headers,
		/// first-page footers. Each matching reference clones its part under a fresh id and calls
		/// the change delegate on the copy; if several references share a type, the id from the
		/// last one is kept in the results.
		/// </summary>
		private static void CopyHeaderAndFooterParts(Config config, WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier, WordprocessingDocument templateDocument, ProcessTemplateResults results)
		{
			foreach (var templateHeaderReference in templateDocument.MainDocumentPart.Document.Descendants<HeaderReference>())
			{
				if (templateHeaderReference.Type == HeaderFooterValues.Default)
				{
					var templateHeaderPart = templateDocument.MainDocumentPart.GetPartById(templateHeaderReference.Id) as HeaderPart;
					var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
					var outputHeaderPart = outputDocument.MainDocumentPart.AddPart(templateHeaderPart, partId) as HeaderPart;
					CallChangeHeaderAndFooter(config.ChangeHeaderAndFooter, outputDocument, results, outputHeaderPart, config.Argument);
					results.DefaultHeaderPartId = partId;
				}
			}

			foreach (var templateFooterReference in templateDocument.MainDocumentPart.Document.Descendants<FooterReference>())
			{
				if (templateFooterReference.Type == HeaderFooterValues.Default)
				{
					var templateFooterPart = templateDocument.MainDocumentPart.GetPartById(templateFooterReference.Id) as FooterPart;
					DumpOpenXmlPart(templateFooterPart, "Footer Default");
					var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
					var outputFooterPart = outputDocument.MainDocumentPart.AddPart(templateFooterPart, partId) as FooterPart;
					CallChangeHeaderAndFooter(config.ChangeHeaderAndFooter, outputDocument, results, outputFooterPart, config.Argument);
					results.DefaultFooterPartId = partId;
				}
			}

			foreach (var templateHeaderReference in templateDocument.MainDocumentPart.Document.Descendants<HeaderReference>())
			{
				if (templateHeaderReference.Type == HeaderFooterValues.First)
				{
					var templateHeaderPart = templateDocument.MainDocumentPart.GetPartById(templateHeaderReference.Id) as HeaderPart;
					var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
					var outputHeaderPart = outputDocument.MainDocumentPart.AddPart(templateHeaderPart, partId) as HeaderPart;
					CallChangeHeaderAndFooter(config.ChangeHeaderAndFooter, outputDocument, results, outputHeaderPart, config.Argument);
					results.FirstHeaderPartId = partId;
				}
			}

			foreach (var templateFooterReference in templateDocument.MainDocumentPart.Document.Descendants<FooterReference>())
			{
				if (templateFooterReference.Type == HeaderFooterValues.First)
				{
					var templateFooterPart = templateDocument.MainDocumentPart.GetPartById(templateFooterReference.Id) as FooterPart;
					DumpOpenXmlPart(templateFooterPart, "Footer First");
					var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
					var outputFooterPart = outputDocument.MainDocumentPart.AddPart(templateFooterPart, partId) as FooterPart;
					CallChangeHeaderAndFooter(config.ChangeHeaderAndFooter, outputDocument, results, outputFooterPart, config.Argument);
					results.FirstFooterPartId = partId;
				}
			}
		}

		private static void DumpOpenXmlPart(OpenXmlPart xmlPart, String title)
		{
		}

		/// <summary>
		/// Looks only at SectionProperties that are direct children of the body; each one with a
		/// page margin or page size overwrites the previous value, so the last such element wins.
		/// Values are deep clones so they can be appended to the output later without belonging to
		/// the template tree.
		/// </summary>
		private static ProcessTemplateResults ClonePageMarginAndPageSizeFromFirstSectionPropertiesElement(WordprocessingDocument templateDocument, ProcessTemplateResults processTemplateResults)
		{
			foreach (var sectionProperties in templateDocument.MainDocumentPart.Document.Body.Elements<SectionProperties>())
			{
				PageMargin pageMargin = sectionProperties.GetFirstChild<PageMargin>();
				if (pageMargin != null)
				{
					processTemplateResults.PageMargin = (PageMargin)pageMargin.CloneNode(true);
				}

				PageSize pageSize = sectionProperties.GetFirstChild<PageSize>();
				if (pageSize != null)
				{
					processTemplateResults.PageSize = (PageSize)pageSize.CloneNode(true);
				}
			}

			return processTemplateResults;
		}

		/// <summary>
		/// The change delegate is also invoked on the copied styles part, with the same signature
		/// used for headers and footers.
		/// </summary>
		private static void CopyStyleDefinitionPart(WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier, ChangeHeaderAndFooterDelegate changeHeaderAndFooter, WordprocessingDocument templateDocument, ProcessTemplateResults results, object argument)
		{
			if (templateDocument.MainDocumentPart.StyleDefinitionsPart != null)
			{
				var templateStyleDefinitionsPart = templateDocument.MainDocumentPart.StyleDefinitionsPart;
				var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
				var outputStyleDefinitionsPart = outputDocument.MainDocumentPart.AddPart(templateStyleDefinitionsPart, partId) as StyleDefinitionsPart;
				CallChangeHeaderAndFooter(changeHeaderAndFooter, outputDocument, results, outputStyleDefinitionsPart, argument);
			}
		}

		private static void CopyNumberingDefinitionPart(WordprocessingDocument outputDocument, StringIdSupplier partIdSupplier, WordprocessingDocument templateDocument)
		{
			if (templateDocument.MainDocumentPart.NumberingDefinitionsPart != null)
			{
				var templateNumberingDefinitionsPart = templateDocument.MainDocumentPart.NumberingDefinitionsPart;
				var partId = partIdSupplier.NewId(outputDocument.MainDocumentPart);
				outputDocument.MainDocumentPart.AddPart(templateNumberingDefinitionsPart, partId);
			}
		}

		/// <summary>
		/// Child elements are appended in the order the WordprocessingML schema requires inside
		/// sectPr: header and footer references, page size, margins, page numbering, columns, title
		/// page, then document grid.
		/// </summary>
		private static SectionProperties MakeSectionProperties(Config config, ProcessTemplateResults results)
		{
			var configuration = config.DocxSectionProperties;

			if (results.PageSize == null)
			{
				results.PageSize = MakePageSize();
			}

			// Margins are converted from mm to twips with truncation, for example 20 mm becomes
			// 1133. The header and footer distances reuse the top and bottom margins.
			if (results.PageMargin == null || !config.IAmInMergingMode)
			{
				//Here we use exactly the margins we wish. Why? If you get the margins from a template there are
				//cases where the result is "unwanted", for example if you have two sections in your template doc, and the first has a page margin and the second one not,
				//so you will get unmwanted behaviour
				results.PageMargin = new PageMargin
				{
					Bottom = (Int32Value)(configuration.PageMarginBottom * 56.69291338582678),
					Top = (Int32Value)(configuration.PageMarginTop * 56.69291338582678),
					Left = (UInt32Value)(configuration.PageMarginLeft * 56.69291338582678),
					Right = (UInt32Value)(configuration.PageMarginRight * 56.69291338582678),
					Header = (UInt32Value)(configuration.PageMarginTop * 56.69291338582678),
					Footer = (UInt32Value)(configuration.PageMarginBottom * 56.69291338582678),
				};
			}

			SectionProperties sectionProperties = new SectionProperties();
			// Header and footer references are written only when PrintHeaderAndFooter is set, even
			// if parts were copied or generated.
			if (configuration.PrintHeaderAndFooter)
			{
				if (results.DefaultHeaderPartId != null)
				{
					sectionProperties.Append(new HeaderReference { Type = HeaderFooterValues.Default, Id = results.DefaultHeaderPartId });
				}

				if (results.DefaultFooterPartId != null)
				{
					sectionProperties.Append(new FooterReference { Type = HeaderFooterValues.Default, Id = results.DefaultFooterPartId });
				}

				if (results.FirstHeaderPartId != null)
				{
					sectionProperties.Append(new HeaderReference { Type = HeaderFooterValues.First, Id = results.FirstHeaderPartId });
				}

				if (results.FirstFooterPartId != null)
				{
					sectionProperties.Append(new FooterReference { Type = HeaderFooterValues.First, Id = results.FirstFooterPartId });
				}
			}

			sectionProperties.Append(results.PageSize);
			sectionProperties.Append(results.PageMargin);
			sectionProperties.Append(new PageNumberType { Start = configuration.StartPageNumbersWith });
			sectionProperties.Append(new Columns { Space = "708" });
			// TitlePage makes Word use the first-page header and footer on the section's first
			// page.
			if (configuration.UseSpecialHeaderAndFooterForFirstPage)
			{
				sectionProperties.Append(new TitlePage());
			}

			sectionProperties.Append(new DocGrid { LinePitch = 360 });
			return sectionProperties;
		}

		private static PageSize MakePageSize()
		{
			return new PageSize { Width = 11905U, Height = 16837U }; // A4
		}

		private static void CallChangeHeaderAndFooter(ChangeHeaderAndFooterDelegate changeHeaderAndFooter,
			WordprocessingDocument outputDocument, ProcessTemplateResults processTemplateResults, OpenXmlPart openXmlPart, object argument)
		{
			if (changeHeaderAndFooter != null)
			{
				changeHeaderAndFooter(outputDocument, processTemplateResults.PageSize, processTemplateResults.PageMargin, openXmlPart, argument);
			}
		}

		/// <summary>
		/// Holds the page geometry and the header and footer relationship ids collected while
		/// building; null ids mean no such part, and a null size or margin is replaced with
		/// defaults before use.
		/// </summary>
		internal sealed class ProcessTemplateResults
		{
			public String DefaultHeaderPartId;
			public String DefaultFooterPartId;
			public String FirstHeaderPartId;
			public String FirstFooterPartId;
			public PageSize PageSize;
			public PageMargin PageMargin;

			public static ProcessTemplateResults Default()
			{
				// Default margins are 1133 twips on the left (about 20 mm) and 566 twips elsewhere
				// (about 10 mm).
				return new ProcessTemplateResults { PageMargin = new PageMargin { Left = 1133, Right = 566, Top = 566, Bottom = 566 }, PageSize = new PageSize { Width = 11905, Height = 16837 } }; //11905, 16837 = German Dina4 page size in Twips = 1/1440 inch. See more here: http://msdn.microsoft.com/en-us/library/documentformat.openxml.wordprocessing.pagesize.aspx
			}

			/// <summary>
			/// Same A4 size, with margins given in millimetres and truncated to twips at 56.69 per
			/// mm.
			/// </summary>
			public static ProcessTemplateResults Default(double left, double top, double right, double bottom)
			{
				return new ProcessTemplateResults { PageMargin = new PageMargin { Left = (UInt32)(left * 56.69291338582678), Right = (UInt32)(right * 56.69291338582678), Top = (Int32)(top * 56.69291338582678), Bottom = (Int32)(bottom * 56.69291338582678) }, PageSize = new PageSize { Width = 11905, Height = 16837 } }; //11905, 16837 = German Dina4 page size in Twips = 1/1440 inch. See more here: http://msdn.microsoft.com/en-us/library/documentformat.openxml.wordprocessing.pagesize.aspx
			}
		}

		/// <summary>
		/// Returns null when the file validates without errors, a numbered list of error
		/// descriptions, XPaths and part URIs otherwise, or a single exception text if opening or
		/// validating throws.
		/// </summary>
		public static String DocumentValidator(String docxPath)
		{
			var errorSb = new StringBuilder();
			WordprocessingDocument package = null;

			try
			{
				var validator = new OpenXmlValidator();
				var counter = 0;
				package = WordprocessingDocument.Open(docxPath, true);

				foreach (ValidationErrorInfo error in
					validator.Validate(package))
				{
					counter++;
					errorSb.AppendLine("Error " + counter);
					errorSb.AppendLine("Description: " + error.Description);
					errorSb.AppendLine("Path: " + error.Path.XPath);
					errorSb.AppendLine("Part: " + error.Part.Uri);
					errorSb.AppendLine("-------------------------------------------");
				}

				if (counter == 0)
				{
					return null;
				}
			}
			catch (Exception x)
			{
				return "Exception: " + x.Message + " (" + x.GetType().Name + "), StackTrace" + x.StackTrace;
			}
			finally
			{
				// Errors while closing are swallowed so they cannot replace the result already
				// being returned.
				if (package != null)
				{
					try
					{
						package.Close();
					}
					catch (Exception)
					{
					}
				}
			}

			return errorSb.ToString();
		}
	}
}
