using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Wordprocessing;
using Hyperlink = DocumentFormat.OpenXml.Wordprocessing.Hyperlink;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Style = DocumentFormat.OpenXml.Wordprocessing.Style;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using TableStyle = DocumentFormat.OpenXml.Wordprocessing.TableStyle;
using Shape = DocumentFormat.OpenXml.Vml.Shape;

namespace ZENTEFEN.Reporting;

public static class MergeTools
{
	public static IEnumerable<Paragraph> FindAllParagraphs(OpenXmlElement openXmlElement)
	{
		List<Paragraph> list = new List<Paragraph>();
		if (openXmlElement is Paragraph)
		{
			Paragraph item = openXmlElement as Paragraph;
			list.Add(item);
		}
		list.AddRange(openXmlElement.Descendants<Paragraph>());
		return list;
	}

	public static void CopyImages(WordprocessingDocument template, OpenXmlElement clonedElement, StringIdSupplier partIdSupplier, UintIdSupplier imageIdSupplier, WordprocessingDocument _outputDocument)
	{
		foreach (OpenXmlElement item in new List<OpenXmlElement>((IEnumerable<OpenXmlElement>)clonedElement.ChildElements))
		{
			if (item is Blip)
			{
				Blip blip = item as Blip;
				string text = (string)blip.Embed;
				string newId = partIdSupplier.NewId(_outputDocument.MainDocumentPart);
				OpenXmlPart partById = ((OpenXmlPartContainer)template.MainDocumentPart).GetPartById(text);
				((OpenXmlPartContainer)_outputDocument.MainDocumentPart).AddPart<OpenXmlPart>(partById, newId);
				blip.Embed = (StringValue)newId;
			}
			else if (item is DocProperties)
			{
				(item as DocProperties).Id = (UInt32Value)imageIdSupplier.NewId();
			}
			else if (item is Shape)
			{
				(item as Shape).Id = (StringValue)("Grafik " + imageIdSupplier.NewId());
			}
			else if (item is ImageData)
			{
				ImageData imageData = item as ImageData;
				string text2 = (string)imageData.RelationshipId;
				string newId2 = partIdSupplier.NewId(_outputDocument.MainDocumentPart);
				OpenXmlPart partById2 = ((OpenXmlPartContainer)template.MainDocumentPart).GetPartById(text2);
				((OpenXmlPartContainer)_outputDocument.MainDocumentPart).AddPart<OpenXmlPart>(partById2, newId2);
				imageData.RelationshipId = (StringValue)newId2;
			}
			CopyImages(template, item, partIdSupplier, imageIdSupplier, _outputDocument);
		}
	}

	public static void CopyLinks(WordprocessingDocument importDocument, OpenXmlElement clonedElement, StringIdSupplier partIdSuppplier, WordprocessingDocument outputDocument)
	{
		foreach (OpenXmlElement item in FindAllHyperlinks(clonedElement))
		{
			if (!(item is Hyperlink hyperlink))
			{
				continue;
			}
			try
			{
				HyperlinkRelationship hyperlinkRelationship = Enumerable.First<HyperlinkRelationship>(((OpenXmlPartContainer)importDocument.MainDocumentPart).HyperlinkRelationships, (HyperlinkRelationship relationship) => relationship.Id == (string)hyperlink.Id);
				string newId = partIdSuppplier.NewId(outputDocument.MainDocumentPart);
				((OpenXmlPartContainer)outputDocument.MainDocumentPart).AddHyperlinkRelationship(((ReferenceRelationship)hyperlinkRelationship).Uri, ((ReferenceRelationship)hyperlinkRelationship).IsExternal, newId);
				hyperlink.Id = (StringValue)newId;
			}
			catch (InvalidOperationException)
			{
			}
		}
	}

	private static IEnumerable<OpenXmlElement> FindAllHyperlinks(OpenXmlElement openXmlElement)
	{
		List<OpenXmlElement> list = new List<OpenXmlElement>();
		if (openXmlElement is Hyperlink)
		{
			list.Add(openXmlElement);
		}
		list.AddRange((IEnumerable<OpenXmlElement>)openXmlElement.Descendants<Hyperlink>());
		return list;
	}

	public static void AdjustBookmarkIds(OpenXmlElement clonedElement, MergeDicts dicts)
	{
		foreach (OpenXmlElement item in FindAllBookmarks(clonedElement))
		{
			if (item is BookmarkStart)
			{
				BookmarkStart bookmarkStart = item as BookmarkStart;
				uint key = uint.Parse((string)bookmarkStart.Id);
				string key2 = (string)bookmarkStart.Name;
				uint num = dicts.BookmarkIdSupplier.NewId();
				string text = "bookmarkName" + dicts.BookmarkNameSupplier.NewId();
				dicts.BookmarkIdMap[key] = num;
				dicts.BookmarkNameMap[key2] = text;
				bookmarkStart.Id = (StringValue)num.ToString();
				bookmarkStart.Name = (StringValue)text;
				continue;
			}
			if (!(item is BookmarkEnd))
			{
				continue;
			}
			BookmarkEnd obj = item as BookmarkEnd;
			uint key3 = uint.Parse((string)((MarkupRangeType)obj).Id);
			if (dicts.BookmarkIdMap.ContainsKey(key3))
			{
				((MarkupRangeType)obj).Id = (StringValue)dicts.BookmarkIdMap[key3].ToString();
			}
		}
	}

	private static IEnumerable<OpenXmlElement> FindAllBookmarks(OpenXmlElement openXmlElement)
	{
		List<OpenXmlElement> list = new List<OpenXmlElement>();
		if (openXmlElement is BookmarkStart)
		{
			list.Add(openXmlElement);
		}
		if (openXmlElement is BookmarkEnd)
		{
			list.Add(openXmlElement);
		}
		list.AddRange((IEnumerable<OpenXmlElement>)openXmlElement.Descendants<BookmarkStart>());
		list.AddRange((IEnumerable<OpenXmlElement>)openXmlElement.Descendants<BookmarkEnd>());
		return list;
	}

	public static void AdjustSectionProperties(OpenXmlElement clonedElement)
	{
		Enumerable.ToList<HeaderFooterReferenceType>(clonedElement.Descendants<HeaderFooterReferenceType>()).ForEach(delegate(HeaderFooterReferenceType type)
		{
			((OpenXmlElement)(object)type).Remove();
		});
	}

	public static void CopyUsedStyles(WordprocessingDocument importDocument, OpenXmlElement clonedElement, MergeDicts dicts, WordprocessingDocument outputDocument)
	{
		if (clonedElement is Paragraph)
		{
			Paragraph paragraph = clonedElement as Paragraph;
			if (paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.ParagraphStyleId != null)
			{
				string text = (string)((StringType)paragraph.ParagraphProperties.ParagraphStyleId).Val;
				CopyStyleIfNew(dicts, text, importDocument, outputDocument);
			}
			foreach (RunStyle item in ((OpenXmlElement)paragraph).Descendants<RunStyle>())
			{
				CopyStyleIfNew(dicts, (string)((String253Type)item).Val, importDocument, outputDocument);
			}
			{
				foreach (ParagraphStyleId item2 in ((OpenXmlElement)paragraph).Descendants<ParagraphStyleId>())
				{
					CopyStyleIfNew(dicts, (string)((StringType)item2).Val, importDocument, outputDocument);
				}
				return;
			}
		}
		if (!(clonedElement is Table))
		{
			return;
		}
		TableProperties val = Enumerable.First<TableProperties>(((OpenXmlElement)(clonedElement as Table)).Elements<TableProperties>());
		if (val != null && val.TableStyle != null && (object)((String253Type)val.TableStyle).Val != null)
		{
			string value = ((String253Type)val.TableStyle).Val.Value;
			CopyStyleIfNew(dicts, value, importDocument, outputDocument);
		}
	}

	private static void CopyStyleIfNew(MergeDicts dicts, string styleId, WordprocessingDocument importDocument, WordprocessingDocument outputDocument)
	{
		if (dicts.StyleMap.ContainsKey(styleId))
		{
			return;
		}
		try
		{
			Style copiedStyle = (Style)(object)((OpenXmlElement)Enumerable.First<Style>(((OpenXmlElement)((StylesPart)importDocument.MainDocumentPart.StyleDefinitionsPart).Styles).Elements<Style>(), (Style style) => (string)style.StyleId == styleId)).Clone();
			((OpenXmlElement)((StylesPart)outputDocument.MainDocumentPart.StyleDefinitionsPart).Styles).Append(new OpenXmlElement[1] { copiedStyle });
			dicts.StyleMap[styleId] = true;
			if (copiedStyle.LinkedStyle != null && (object)((String253Type)copiedStyle.LinkedStyle).Val != null)
			{
				string linkedStyleId = (string)((String253Type)copiedStyle.LinkedStyle).Val;
				if (!dicts.StyleMap.ContainsKey(linkedStyleId))
				{
					Style linkedStyle = (Style)(object)((OpenXmlElement)Enumerable.First<Style>(((OpenXmlElement)((StylesPart)importDocument.MainDocumentPart.StyleDefinitionsPart).Styles).Elements<Style>(), (Style style) => (string)style.StyleId == linkedStyleId)).Clone();
					((OpenXmlElement)((StylesPart)outputDocument.MainDocumentPart.StyleDefinitionsPart).Styles).Append(new OpenXmlElement[1] { linkedStyle });
					dicts.StyleMap[linkedStyleId] = true;
				}
			}
		}
		catch (InvalidOperationException)
		{
		}
	}

	public static void CopyNumberingDefinitions(WordprocessingDocument importDocument, OpenXmlElement clonedElement, MergeDicts dicts, WordprocessingDocument _outputDocument)
	{
		Paragraph paragraph = clonedElement as Paragraph;
		if (paragraph == null || paragraph.ParagraphProperties?.NumberingProperties?.NumberingId == null)
		{
			return;
		}
		int value = ((OpenXmlSimpleValue<int>)(object)((NonNegativeDecimalNumberType)paragraph.ParagraphProperties.NumberingProperties.NumberingId).Val).Value;
		if (value == 0)
		{
			return;
		}
		NumberingInstance numberingInstance = null;
		foreach (NumberingInstance item in ((OpenXmlElement)importDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).Elements<NumberingInstance>())
		{
			if (((OpenXmlSimpleValue<int>)(object)item.NumberID).Value == value)
			{
				numberingInstance = item;
			}
		}
		if (numberingInstance == null)
		{
			return;
		}
		if (!dicts.NumberingInstanceMap.ContainsKey(value))
		{
			NumberingInstance numberingInstance2 = (NumberingInstance)(object)((OpenXmlElement)numberingInstance).Clone();
			int num2 = ++dicts.MaxNumberingInstanceIdInOutputDocument;
			numberingInstance2.NumberID = num2;
			dicts.NumberingInstanceMap[value] = num2;
			int value2 = ((OpenXmlSimpleValue<int>)(object)((NonNegativeDecimalNumberType)numberingInstance2.AbstractNumId).Val).Value;
			AbstractNum val = null;
			foreach (AbstractNum item2 in ((OpenXmlElement)importDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).Elements<AbstractNum>())
			{
				if (value2 == ((OpenXmlSimpleValue<int>)(object)item2.AbstractNumberId).Value)
				{
					val = item2;
				}
			}
			if (val == null)
			{
				return;
			}
			AbstractNum abstractNum = (AbstractNum)(object)((OpenXmlElement)val).Clone();
			int abstractNumberId = ++dicts.MaxAbstractNumberingIdInOutputDocument;
			abstractNum.AbstractNumberId = abstractNumberId;
			dicts.AbstractNumberingMap[value2] = abstractNumberId;
			((NonNegativeDecimalNumberType)numberingInstance2.AbstractNumId).Val = abstractNumberId;
			try
			{
				NumberingInstance refNode = Enumerable.First<NumberingInstance>(((OpenXmlElement)_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).Elements<NumberingInstance>());
				((OpenXmlElement)_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).InsertBefore<AbstractNum>(abstractNum, refNode);
			}
			catch (InvalidOperationException)
			{
				((OpenXmlElement)_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).InsertAt<AbstractNum>(abstractNum, 0);
			}
			((OpenXmlElement)_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).AppendChild<NumberingInstance>(numberingInstance2);
		}
		((NonNegativeDecimalNumberType)paragraph.ParagraphProperties.NumberingProperties.NumberingId).Val = dicts.NumberingInstanceMap[value];
	}

	public static void CopyFootnotes(WordprocessingDocument importDocument, OpenXmlElement clonedElement, MergeDicts dicts, WordprocessingDocument outputDocument)
	{
		foreach (FootnoteReference item in Enumerable.ToList<FootnoteReference>(clonedElement.Descendants<FootnoteReference>()))
		{
			long oldId = ((OpenXmlSimpleValue<long>)(object)((FootnoteEndnoteReferenceType)item).Id).Value;
			Footnote footnote = (Footnote)(object)((OpenXmlElement)Enumerable.First<Footnote>(((OpenXmlElement)importDocument.MainDocumentPart.FootnotesPart.Footnotes).Elements<Footnote>(), (Footnote f) => ((OpenXmlSimpleValue<long>)(object)((FootnoteEndnoteType)f).Id).Value == oldId)).Clone();
			foreach (ParagraphStyleId item2 in ((OpenXmlElement)footnote).Descendants<ParagraphStyleId>())
			{
				CopyStyleIfNew(dicts, (string)((StringType)item2).Val, importDocument, outputDocument);
			}
			foreach (RunStyle item3 in ((OpenXmlElement)footnote).Descendants<RunStyle>())
			{
				CopyStyleIfNew(dicts, (string)((String253Type)item3).Val, importDocument, outputDocument);
			}
			long num = dicts.FootnoteIdSupplier.NewId();
			((FootnoteEndnoteType)footnote).Id = num;
			((FootnoteEndnoteReferenceType)item).Id = num;
			((OpenXmlElement)outputDocument.MainDocumentPart.FootnotesPart.Footnotes).Append(new OpenXmlElement[1] { footnote });
		}
	}
}
