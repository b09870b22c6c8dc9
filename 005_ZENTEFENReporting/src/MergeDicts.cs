using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace ZENTEFEN.Reporting;

public sealed class MergeDicts
{
	public readonly Dictionary<int, int> NumberingInstanceMap = new Dictionary<int, int>();

	public readonly Dictionary<int, int> AbstractNumberingMap = new Dictionary<int, int>();

	public readonly Dictionary<uint, uint> BookmarkIdMap = new Dictionary<uint, uint>();

	public readonly Dictionary<string, string> BookmarkNameMap = new Dictionary<string, string>();

	public readonly Dictionary<string, bool> StyleMap = new Dictionary<string, bool>();

	public int MaxNumberingInstanceIdInOutputDocument;

	public int MaxAbstractNumberingIdInOutputDocument;

	public readonly UintIdSupplier BookmarkIdSupplier = new UintIdSupplier();

	public readonly UintIdSupplier FootnoteIdSupplier = new UintIdSupplier();

	public readonly UintIdSupplier BookmarkNameSupplier = new UintIdSupplier();

	public MergeDicts(WordprocessingDocument outputDocument)
	{
		MaxNumberingInstanceIdInOutputDocument = 1;
		foreach (NumberingInstance item in ((OpenXmlElement)outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).Elements<NumberingInstance>())
		{
			MaxNumberingInstanceIdInOutputDocument = Math.Max(MaxNumberingInstanceIdInOutputDocument, ((OpenXmlSimpleValue<int>)(object)item.NumberID).Value);
		}
		MaxAbstractNumberingIdInOutputDocument = 0;
		foreach (AbstractNum item2 in ((OpenXmlElement)outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering).Elements<AbstractNum>())
		{
			MaxAbstractNumberingIdInOutputDocument = Math.Max(MaxAbstractNumberingIdInOutputDocument, ((OpenXmlSimpleValue<int>)(object)item2.AbstractNumberId).Value);
		}
		new List<Style>(((OpenXmlElement)((StylesPart)(object)outputDocument.MainDocumentPart.StyleDefinitionsPart).Styles).Elements<Style>()).ForEach(delegate(Style style)
		{
			StyleMap[style.StyleId.Value] = true;
		});
	}
}
