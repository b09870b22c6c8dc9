/*
 * Shared state for copying pieces of a source Word document into an output document: it maps
 * source numbering ids, abstract numbering ids, bookmark ids and bookmark names to the values
 * given in the output, and it keeps the set of style ids already present and id suppliers for
 * bookmarks and footnotes. The constructor seeds the counters and the style set from the output
 * document. The MergeTools methods then read and advance them, so a definition that is already
 * present or already copied is not added again while the same instance is passed along.
 */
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

	/// <summary>
	/// Used as a set: only the keys are checked, and every stored value is true.
	/// </summary>
	public readonly Dictionary<string, bool> StyleMap = new Dictionary<string, bool>();

	public int MaxNumberingInstanceIdInOutputDocument;

	public int MaxAbstractNumberingIdInOutputDocument;

	public readonly UintIdSupplier BookmarkIdSupplier = new UintIdSupplier();

	public readonly UintIdSupplier FootnoteIdSupplier = new UintIdSupplier();

	public readonly UintIdSupplier BookmarkNameSupplier = new UintIdSupplier();

	/// <summary>
	/// Expects the output document to have numbering and style parts, since both are read without
	/// null checks.
	/// </summary>
	public MergeDicts(WordprocessingDocument outputDocument)
	{
		// With no numbering instances in the output this stays 1, so the first copied instance
		// still gets id 2 after the pre-increment in CopyNumberingDefinitions.
		MaxNumberingInstanceIdInOutputDocument = 1;
		foreach (NumberingInstance numberingInstance in outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<NumberingInstance>())
		{
			MaxNumberingInstanceIdInOutputDocument = Math.Max(MaxNumberingInstanceIdInOutputDocument, numberingInstance.NumberID.Value);
		}
		MaxAbstractNumberingIdInOutputDocument = 0;
		foreach (AbstractNum abstractNum in outputDocument.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<AbstractNum>())
		{
			MaxAbstractNumberingIdInOutputDocument = Math.Max(MaxAbstractNumberingIdInOutputDocument, abstractNum.AbstractNumberId.Value);
		}
		new List<Style>(outputDocument.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>()).ForEach(delegate(Style style)
		{
			StyleMap[style.StyleId.Value] = true;
		});
	}
}
