/*
 * Static helpers that carry an element cloned from a source Word document into an output document,
 * changing in place everything in the clone that points at source parts or ids. Images and
 * hyperlinks get new relationship ids in the output main part, and bookmarks get fresh ids and
 * names. Styles, numbering definitions and footnotes are copied into the output under ids that do
 * not clash. A MergeDicts instance carries maps and counters across calls, so a definition used by
 * several cloned elements is copied only once.
 */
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
	/// <summary>
	/// Puts the element itself first when it is a paragraph, then its descendant paragraphs in
	/// document order; any other element with none yields an empty list.
	/// </summary>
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

	/// <summary>
	/// Walks only the children, recursively, and not the element passed in. For Blip and ImageData
	/// it adds the referenced template part to the output under a new relationship id and rewrites
	/// the reference. DocProperties get a new numeric id, and VML shapes get an id of the form
	/// "Grafik n", both from imageIdSupplier.
	/// </summary>
	public static void CopyImages(WordprocessingDocument template, OpenXmlElement clonedElement, StringIdSupplier partIdSupplier, UintIdSupplier imageIdSupplier, WordprocessingDocument _outputDocument)
	{
		foreach (OpenXmlElement item in new List<OpenXmlElement>(clonedElement.ChildElements))
		{
			if (item is Blip)
			{
				Blip blip = item as Blip;
				string newId = partIdSupplier.NewId(_outputDocument.MainDocumentPart);
				_outputDocument.MainDocumentPart.AddPart(template.MainDocumentPart.GetPartById(blip.Embed), newId);
				blip.Embed = newId;
			}
			else if (item is DocProperties)
			{
				(item as DocProperties).Id = imageIdSupplier.NewId();
			}
			else if (item is Shape)
			{
				(item as Shape).Id = "Grafik " + imageIdSupplier.NewId();
			}
			else if (item is ImageData)
			{
				ImageData imageData = item as ImageData;
				string newId = partIdSupplier.NewId(_outputDocument.MainDocumentPart);
				_outputDocument.MainDocumentPart.AddPart(template.MainDocumentPart.GetPartById(imageData.RelationshipId), newId);
				imageData.RelationshipId = newId;
			}
			// Recurses into every child, including ones just handled, so images nested at any
			// depth are reached.
			CopyImages(template, item, partIdSupplier, imageIdSupplier, _outputDocument);
		}
	}

	/// <summary>
	/// For each hyperlink (the element itself included), it finds the source relationship with the
	/// same id and adds one with the same URI and external flag to the output under a new id. When
	/// no relationship matches, First throws InvalidOperationException, which is swallowed, and
	/// that hyperlink keeps its old id.
	/// </summary>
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
				HyperlinkRelationship hyperlinkRelationship = importDocument.MainDocumentPart.HyperlinkRelationships.First(relationship => relationship.Id == hyperlink.Id);
				string newId = partIdSuppplier.NewId(outputDocument.MainDocumentPart);
				outputDocument.MainDocumentPart.AddHyperlinkRelationship(hyperlinkRelationship.Uri, hyperlinkRelationship.IsExternal, newId);
				hyperlink.Id = newId;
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
		list.AddRange(openXmlElement.Descendants<Hyperlink>());
		return list;
	}

	/// <summary>
	/// A BookmarkStart gets the next id and the name "bookmarkName" plus a number, and the
	/// old-to-new mapping is recorded. A BookmarkEnd is rewritten only when its old id is in the
	/// map. For example, a start with id 5 given 12 leaves an end with id 5 as 12. Ids must be
	/// numeric, or uint.Parse throws.
	/// </summary>
	public static void AdjustBookmarkIds(OpenXmlElement clonedElement, MergeDicts dicts)
	{
		foreach (OpenXmlElement item in FindAllBookmarks(clonedElement))
		{
			if (item is BookmarkStart)
			{
				BookmarkStart bookmarkStart = item as BookmarkStart;
				uint newId = dicts.BookmarkIdSupplier.NewId();
				string newName = "bookmarkName" + dicts.BookmarkNameSupplier.NewId();
				dicts.BookmarkIdMap[uint.Parse(bookmarkStart.Id)] = newId;
				dicts.BookmarkNameMap[bookmarkStart.Name] = newName;
				bookmarkStart.Id = newId.ToString();
				bookmarkStart.Name = newName;
				continue;
			}
			if (!(item is BookmarkEnd))
			{
				continue;
			}
			BookmarkEnd bookmarkEnd = item as BookmarkEnd;
			uint oldId = uint.Parse(bookmarkEnd.Id);
			if (dicts.BookmarkIdMap.ContainsKey(oldId))
			{
				bookmarkEnd.Id = dicts.BookmarkIdMap[oldId].ToString();
			}
		}
	}

	/// <summary>
	/// Lists starts before ends, after the element itself, so AdjustBookmarkIds records each
	/// start's new id before it reaches the matching end inside the same clone.
	/// </summary>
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
		list.AddRange(openXmlElement.Descendants<BookmarkStart>());
		list.AddRange(openXmlElement.Descendants<BookmarkEnd>());
		return list;
	}

	/// <summary>
	/// Header and footer references derive from HeaderFooterReferenceType, so this strips them from
	/// the clone's section properties. The list is built first so that removal does not disturb the
	/// traversal.
	/// </summary>
	public static void AdjustSectionProperties(OpenXmlElement clonedElement)
	{
		clonedElement.Descendants<HeaderFooterReferenceType>().ToList().ForEach(type => type.Remove());
	}

	/// <summary>
	/// For a paragraph it copies its own style and every run and paragraph style among its
	/// descendants; repeats are skipped by CopyStyleIfNew. For a table it copies only the style
	/// from the first TableProperties, which must exist because First throws otherwise. Other
	/// elements copy nothing.
	/// </summary>
	public static void CopyUsedStyles(WordprocessingDocument importDocument, OpenXmlElement clonedElement, MergeDicts dicts, WordprocessingDocument outputDocument)
	{
		if (clonedElement is Paragraph)
		{
			Paragraph paragraph = clonedElement as Paragraph;
			if (paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.ParagraphStyleId != null)
			{
				CopyStyleIfNew(dicts, paragraph.ParagraphProperties.ParagraphStyleId.Val, importDocument, outputDocument);
			}
			foreach (RunStyle runStyle in paragraph.Descendants<RunStyle>())
			{
				CopyStyleIfNew(dicts, runStyle.Val, importDocument, outputDocument);
			}
			foreach (ParagraphStyleId paragraphStyleId in paragraph.Descendants<ParagraphStyleId>())
			{
				CopyStyleIfNew(dicts, paragraphStyleId.Val, importDocument, outputDocument);
			}
			return;
		}
		if (!(clonedElement is Table))
		{
			return;
		}
		TableProperties tableProperties = (clonedElement as Table).Elements<TableProperties>().First();
		if (tableProperties != null && tableProperties.TableStyle != null && tableProperties.TableStyle.Val != null)
		{
			CopyStyleIfNew(dicts, tableProperties.TableStyle.Val.Value, importDocument, outputDocument);
		}
	}

	/// <summary>
	/// When the source has no style with this id, First throws and the exception is swallowed,
	/// leaving the id unrecorded so a later call tries again. A linked style is followed one level
	/// only. If it is missing, the main style has already been appended and recorded.
	/// </summary>
	private static void CopyStyleIfNew(MergeDicts dicts, string styleId, WordprocessingDocument importDocument, WordprocessingDocument outputDocument)
	{
		if (dicts.StyleMap.ContainsKey(styleId))
		{
			return;
		}
		try
		{
			Style copiedStyle = (Style)importDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>().First(style => style.StyleId == styleId).Clone();
			outputDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Append(copiedStyle);
			dicts.StyleMap[styleId] = true;
			if (copiedStyle.LinkedStyle != null && copiedStyle.LinkedStyle.Val != null)
			{
				string linkedStyleId = copiedStyle.LinkedStyle.Val;
				if (!dicts.StyleMap.ContainsKey(linkedStyleId))
				{
					Style linkedStyle = (Style)importDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>().First(style => style.StyleId == linkedStyleId).Clone();
					outputDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Append(linkedStyle);
					dicts.StyleMap[linkedStyleId] = true;
				}
			}
		}
		catch (InvalidOperationException)
		{
		}
	}

	/// <summary>
	/// Works only on paragraphs with a nonzero numbering id, because numId 0 means no numbering.
	/// The last source instance with that id is used. An unmapped id gets a cloned instance and a
	/// cloned abstract definition under new ids; a mapped id only has the paragraph's reference
	/// rewritten.
	/// </summary>
	public static void CopyNumberingDefinitions(WordprocessingDocument importDocument, OpenXmlElement clonedElement, MergeDicts dicts, WordprocessingDocument _outputDocument)
	{
		Paragraph paragraph = clonedElement as Paragraph;
		if (paragraph == null || paragraph.ParagraphProperties?.NumberingProperties?.NumberingId == null)
		{
			return;
		}
		int numberingId = paragraph.ParagraphProperties.NumberingProperties.NumberingId.Val.Value;
		if (numberingId == 0)
		{
			return;
		}
		NumberingInstance numberingInstance = null;
		foreach (NumberingInstance item in importDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<NumberingInstance>())
		{
			if (item.NumberID.Value == numberingId)
			{
				numberingInstance = item;
			}
		}
		if (numberingInstance == null)
		{
			return;
		}
		if (!dicts.NumberingInstanceMap.ContainsKey(numberingId))
		{
			NumberingInstance copiedNumberingInstance = (NumberingInstance)numberingInstance.Clone();
			// Example: with 3 as the highest output id, source id 7 becomes 4, and later
			// paragraphs using 7 reuse 4.
			int newNumberingId = ++dicts.MaxNumberingInstanceIdInOutputDocument;
			copiedNumberingInstance.NumberID = newNumberingId;
			dicts.NumberingInstanceMap[numberingId] = newNumberingId;
			int oldAbstractNumberId = copiedNumberingInstance.AbstractNumId.Val.Value;
			AbstractNum oldAbstractNum = null;
			foreach (AbstractNum item in importDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<AbstractNum>())
			{
				if (oldAbstractNumberId == item.AbstractNumberId.Value)
				{
					oldAbstractNum = item;
				}
			}
			if (oldAbstractNum == null)
			{
				return;
			}
			AbstractNum abstractNum = (AbstractNum)oldAbstractNum.Clone();
			int abstractNumberId = ++dicts.MaxAbstractNumberingIdInOutputDocument;
			abstractNum.AbstractNumberId = abstractNumberId;
			dicts.AbstractNumberingMap[oldAbstractNumberId] = abstractNumberId;
			copiedNumberingInstance.AbstractNumId.Val = abstractNumberId;
			try
			{
				// Abstract definitions must come before num instances in the numbering part, so
				// the clone goes before the first instance, or at position 0 when there are none
				// and First throws.
				NumberingInstance refNode = _outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<NumberingInstance>().First();
				_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.InsertBefore(abstractNum, refNode);
			}
			catch (InvalidOperationException)
			{
				_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.InsertAt(abstractNum, 0);
			}
			_outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.AppendChild(copiedNumberingInstance);
		}
		paragraph.ParagraphProperties.NumberingProperties.NumberingId.Val = dicts.NumberingInstanceMap[numberingId];
	}

	/// <summary>
	/// Each reference gets its own clone of the source footnote with a new id shared by the
	/// reference and the footnote. The footnote's styles are copied as well. Both documents need
	/// footnotes parts, and a reference with no matching source footnote makes First throw out of
	/// this method.
	/// </summary>
	public static void CopyFootnotes(WordprocessingDocument importDocument, OpenXmlElement clonedElement, MergeDicts dicts, WordprocessingDocument outputDocument)
	{
		foreach (FootnoteReference footnoteReference in clonedElement.Descendants<FootnoteReference>().ToList())
		{
			long oldId = footnoteReference.Id.Value;
			Footnote footnote = (Footnote)importDocument.MainDocumentPart.FootnotesPart.Footnotes.Elements<Footnote>().First(f => f.Id.Value == oldId).Clone();
			foreach (ParagraphStyleId paragraphStyleId in footnote.Descendants<ParagraphStyleId>())
			{
				CopyStyleIfNew(dicts, paragraphStyleId.Val, importDocument, outputDocument);
			}
			foreach (RunStyle runStyle in footnote.Descendants<RunStyle>())
			{
				CopyStyleIfNew(dicts, runStyle.Val, importDocument, outputDocument);
			}
			long newId = dicts.FootnoteIdSupplier.NewId();
			footnote.Id = newId;
			footnoteReference.Id = newId;
			outputDocument.MainDocumentPart.FootnotesPart.Footnotes.Append(footnote);
		}
	}
}
