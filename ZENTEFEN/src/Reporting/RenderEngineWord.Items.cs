/*
 * Renders the report items into a Word document through Word interop, moving a shared current
 * range (currRange) forward after each item so the next item is appended behind it.
 * DoWork_OutputFromReporting runs as background work: it initialises Word and the styles, renders
 * the items in order while checking for cancellation, then inserts the table of contents, restores
 * the spelling options and saves or closes. Tables become Word tables filled cell by cell. Images,
 * userdraws and charts all end up in RenderImage as inline pictures; charts are first saved as
 * temporary EMF files.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

using Word = Microsoft.Office.Interop.Word;

namespace ZENTEFEN.Reporting
{
	// Second half of RenderEngineWord: the report items (text, headlines, tables, images, userdraws, charts) into the
	// Word document, through the Word interop API as the first half uses it.
	public partial class RenderEngineWord
	{
		/*=========================*/
		/*=========================*/
		private void DoWork_OutputFromReporting(object sender, DoWorkEventArgs e)
		{
			// Cleared on cancellation; then no table of contents is inserted, the document is not
			// saved, and Word is closed instead.
			bool saveDocFile = true;

			Init();
			InitDocument(reporting, String.IsNullOrEmpty(templateFile));
			DefineStyles();
			// Background spelling and grammar checks are off while rendering and are restored from
			// the saved old values after the loop.
			oWordApp.Options.CheckGrammarAsYouType	= false;
			oWordApp.Options.CheckSpellingAsYouType = false;

			if (reporting.PrintPageHeader)
				RenderPageHeader(reporting);

			// an das Ende des Dokuments (ein Template kann schon Text enthalten)
			currRange	= oWordDoc.Content;
			currRange.Collapse(ref objCollapseEnd);
			tocRange	= null;

			int numItems = reporting.Items.Count;
			for (int i = 0; i < numItems; i++)
			{
				// Cancellation is checked before each item, so an item already being rendered
				// finishes; progress counts finished items, for example 3 of 10 after the third.
				if (bgWorker.CancellationPending)
				{
					saveDocFile = false;
					break;
				}
				RenderRpItem(reporting.Items[i]);
				if (showProgress)
					ReportProgress(i + 1, numItems);
			}

			// The table of contents is inserted only if tocRange is no longer null and rendering
			// was not cancelled.
			if (saveDocFile && tocRange != null)
				InsertTOC();
			// Runs even after cancellation, before the options are restored.
			HeadlinesFixForWord2010();

			oWordApp.Options.CheckGrammarAsYouType	= oldCheckGrammarAsYouType;
			oWordApp.Options.CheckSpellingAsYouType = oldCheckSpellingAsYouType;

			if (saveDocFile)
				SaveWordDocument(docFile, openWordApplication);
			else
				CloseWordApp();

			Cleanup();
		}

		/*=========================*/
		/*=========================*/
		/// <summary>
		/// Text (PTF or plain) as a paragraph in the given Word style; the item's own style sets the font and the spacing.
		/// </summary>
		private void RenderTextItem(RpItemBase rpItem, RpContentText text, object styleName, RpBaseStyle rpStyle, bool newPage)
		{
			// The start is remembered because filling moves the duplicate range; currRange is then
			// widened to cover exactly the inserted text before it is terminated.
			int start			= currRange.Start;
			if (!"".Equals(styleName))		// RenderHeadline names no style for HeadlineSection
				currRange.set_Style(ref styleName);

			Word.Range range	= currRange.Duplicate;
			if (rpStyle != null)
				FormatFromBaseStyle(range, null, rpStyle, true);
			// A null text is replaced by an empty plain text, so the paragraph is still created.
			FillContentText(text ?? new RpContentText("", false), ref range);

			currRange.Start		= start;
			currRange.End		= range.End;
			TerminateCurrentRange(rpItem, newPage, !suppressInsertParagraphAfter, true, true, true, false);
		}

		/*=========================*/
		/*=========================*/
		/// <summary>
		/// The table as a Word table. With terminateRange a paragraph follows the table and the next item goes after it;
		/// without, the current range stays right behind the table.
		/// </summary>
		private void RenderTable(RpItemTable rpTable, bool terminateRange)
		{
			// A table without rows or columns produces nothing and leaves currRange unchanged.
			int numRows		= rpTable.RowCount;
			int numCols		= rpTable.Columns.Count;
			if (numRows <= 0 || numCols <= 0)
				return;

			float[] colWidths	= GetColumnWidths(GetTableWidth(rpTable), rpTable.Columns, numCols);

			object objTableBehavior	= Word.WdDefaultTableBehavior.wdWord9TableBehavior;
			Word.Table wdTable	= oWordDoc.Tables.Add(currRange, numRows, numCols, ref objTableBehavior, ref objMissing);

			if (rpTable.LeftDistance != -99)
				wdTable.Rows.LeftIndent	= mmToPts(rpTable.LeftDistance);
			for (int c = 0; c < numCols; c++)
				wdTable.Columns.Item(c + 1).Width = colWidths[c];

			for (int r = 0; r < numRows; r++)
			{
				RpTableRow rpRow	= rpTable[r];
				Word.Row wdRow		= wdTable.Rows.Item(r + 1);
				// Only absolute rows with a positive height get an exact height; all other rows
				// keep Word's automatic height.
				if (rpRow.RowSizeType == RpRowSizeType.Absolute && rpRow.Height > 0)
				{
					wdRow.Height		= mmToPts(rpRow.Height);
					wdRow.HeightRule	= Word.WdRowHeightRule.wdRowHeightExactly;
				}

				// eine Zelle mit ColSpan belegt mehrere Word-Spalten: der Inhalt kommt in die erste davon
				int wdCol = 1;
				// Example: in a 4-column table, cells with ColSpan 2, 1, 1 go into Word columns 1,
				// 3 and 4. A ColSpan of 0 or less still advances by one, and cells past the last
				// column are skipped.
				for (int c = 0; c < rpRow.CellCount && wdCol <= numCols; c++)
				{
					RpTableCell rpCell = rpRow[c];
					RenderTableCell(rpCell, wdTable.Cell(r + 1, wdCol));
					wdCol += Math.Max(1, rpCell.ColSpan);
				}
			}

			// The page break is set on the first cell's paragraph, so the whole table starts on a
			// new page.
			if (rpTable.NewPage)
				wdTable.Cell(1, 1).Range.ParagraphFormat.PageBreakBefore = intTrue;

			// The current range moves behind the table; with terminateRange a new paragraph
			// follows, so the next item does not join the table.
			currRange = wdTable.Range;
			currRange.Collapse(ref objCollapseEnd);
			if (terminateRange)
			{
				currRange.InsertParagraphAfter();
				currRange.Collapse(ref objCollapseEnd);
			}
		}

		private void RenderTableCell(RpTableCell rpCell, Word.Cell wdCell)
		{
			RpCellStyle cStyle		= rpCell.Style;
			object cellStyleName	= GetTableCellStyleName(rpCell.CellType);

			Word.Range cellRange	= wdCell.Range;
			// The named cell style is set first so that FormatFromBaseStyle, the alignment and the
			// borders from the cell style override it.
			cellRange.set_Style(ref cellStyleName);
			FormatFromBaseStyle(cellRange, wdCell, cStyle, false);
			cellRange.ParagraphFormat.Alignment	= GetParagraphAlignment(cStyle.Alignment);
			wdCell.VerticalAlignment			= GetCellVerticalAlignment(cStyle.Alignment);

			FormatCellBorders(wdCell.Borders.Item(Word.WdBorderType.wdBorderTop), cStyle.TopBorder);
			FormatCellBorders(wdCell.Borders.Item(Word.WdBorderType.wdBorderBottom), cStyle.BottomBorder);
			FormatCellBorders(wdCell.Borders.Item(Word.WdBorderType.wdBorderLeft), cStyle.LeftBorder);
			FormatCellBorders(wdCell.Borders.Item(Word.WdBorderType.wdBorderRight), cStyle.RightBorder);

			Word.Range range	= wdCell.Range;
			// Collapsing to the start inserts the content at the beginning of the cell instead of
			// replacing the cell range.
			range.Collapse(ref objCollapseStart);
			RpContentBase content = rpCell.Content;
			float width, height;
			if (content is RpContentText)
				FillContentText(content as RpContentText, ref range);
			else if (content is RpContentImage)
				FillContentInlineImage(content as RpContentImage, range, range.InlineShapes, out width, out height);
			else if (content is RpContentUserdraw)
			{
				// A userdraw is drawn into a temporary image, inserted, and its bitmap disposed
				// right after.
				RpContentImage rci = MakeContentImageFromUserdraw(content as RpContentUserdraw, false);
				FillContentInlineImage(rci, range, range.InlineShapes, out width, out height);
				rci.Image.Dispose();
			}
			else if (content is RpContentColorBar)
				FillContentText(new RpContentText((content as RpContentColorBar).LabelText, false), ref range);
			else if (content != null)
				throw new EBaseException("RenderEngineWord.RenderTable: unsupported item type:" + content.GetType());
		}

		private object GetTableCellStyleName(RpTableCellType cellType)
		{
			// The OddColumns and OddRows variants share the style of their base type; all other
			// cell types use nameStyleTableCell.
			switch (cellType)
			{
				case RpTableCellType.ColumnHeader:
				case RpTableCellType.ColumnHeaderOddColumns:
					return nameStyleTableHeaderRow;
				case RpTableCellType.RowHeader:
				case RpTableCellType.RowHeaderOddRows:
					return nameStyleTableHeaderCol;
				case RpTableCellType.ResultRow:
				case RpTableCellType.ResultRowOddColumns:
					return nameStyleTableLastRow;
				case RpTableCellType.ResultColumn:
				case RpTableCellType.ResultColumnOddRows:
					return nameStyleTableLastCol;
			}
			return nameStyleTableCell;
		}

		/*=========================*/
		/*=========================*/
		/// <summary>
		/// The image as an inline picture in a paragraph of its own.
		/// </summary>
		private void RenderImage(RpItemImage rpItem)
		{
			// An item without an image is skipped, and currRange is left untouched.
			if (rpItem.Image == null)
				return;

			int start			= currRange.Start;
			object styleName	= nameStyleText;
			currRange.set_Style(ref styleName);

			Word.Range range	= currRange.Duplicate;
			float width, height;
			FillContentInlineImage(rpItem.Image, range, range.InlineShapes, out width, out height);

			currRange.Start		= start;
			currRange.End		= start + 1;	// das Bild ist ein Zeichen
			TerminateCurrentRange(rpItem, rpItem.NewPage, true, true, true, true, false);
		}

		private void RenderUserdraw(RpItemUserdraw rpItem, bool useDpi300)
		{
			// The userdraw becomes an image item with the same layout properties, is rendered
			// through RenderImage, and its bitmap is disposed afterwards.
			RpContentImage rci		= MakeContentImageFromUserdraw(rpItem.Userdraw, useDpi300);
			RpItemImage riImage		= new RpItemImage();
			riImage.Image			= rci;
			riImage.HeadlineType	= rpItem.HeadlineType;
			riImage.LeftDistance	= rpItem.LeftDistance;
			riImage.Name			= rpItem.Name;
			riImage.NewPage			= rpItem.NewPage;
			riImage.NoPageFeedAfter	= rpItem.NoPageFeedAfter;
			riImage.UpperDistance	= rpItem.UpperDistance;
			riImage.Width			= rpItem.Width;
			RenderImage(riImage);
			rci.Image.Dispose();
		}

		/// <summary>
		/// The chart (MS Chart, as RenderEngineTools builds it) as an EMF picture.
		/// </summary>
		private void RenderChart(RpChart rpChart)
		{
			// Width falls back to MaximumWidth and is capped at printWidth below. The chart is
			// disposed once saved, and the file is kept in tempFileList.
			double width	= (rpChart.Width != Reporting.DefaultDouble) ? rpChart.Width : Reporting.MaximumWidth;
			string fileName	= MakeTempFileName() + ".emf";
			using (Chart chart = RenderEngineTools.CreateDundasChart(rpChart))
			{
				chart.SaveImage(fileName, ChartImageFormat.EmfDual);
			}
			tempFileList.Add(fileName);

			RpItemImage riImage		= new RpItemImage();
			riImage.Image			= new RpContentImage(fileName, Math.Min(width, printWidth), rpChart.Height, RpImageSizeType.WidthAndHeight);
			riImage.HeadlineType	= rpChart.HeadlineType;
			riImage.LeftDistance	= rpChart.LeftDistance;
			riImage.Name			= rpChart.Name;
			riImage.NewPage			= rpChart.NewPage;
			riImage.NoPageFeedAfter	= rpChart.NoPageFeedAfter;
			riImage.UpperDistance	= rpChart.UpperDistance;
			RenderImage(riImage);
		}

		/*=========================*/
		/*=========================*/
		/// <summary>
		/// Word 2010 and later lose the outline level of built-in headings taken over from inserted text modules:
		/// giving those paragraphs their style again restores it.
		/// </summary>
		private void ReAssignStyleInDocumentForWord2010(string styleName)
		{
			// Does nothing when the style is not found; otherwise every paragraph whose style has
			// the same local name gets that style set again.
			object objStyleName	= styleName;
			Word.Style wdStyle	= GetGlobalStyle(objStyleName);
			if (wdStyle == null)
				return;

			foreach (Word.Paragraph paragraph in oWordDoc.Paragraphs)
			{
				Word.Style style = paragraph.Style as Word.Style;
				if (style != null && style.NameLocal == wdStyle.NameLocal)
					paragraph.Range.set_Style(ref objStyleName);
			}
		}
	}
}
