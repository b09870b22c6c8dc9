/*
 * Drives Microsoft Word through COM interop to build report documents: it starts or reuses a Word
 * instance, creates a document from an optional template, defines paragraph styles, renders report
 * items at a moving insertion range and saves the result. RenderReport and MergeConsultingReport
 * each check and set bgwRunning, copy their arguments into fields and hand the work to a
 * background worker whose completion handler clears the flag again. The merge path inserts Word
 * text modules one after another and replaces placeholders of the form {ept:...}, {eps:...} and
 * {epc:...} with supplier text, rendered items or removed conditional text. currRange is the
 * shared cursor: every rendering step writes at it and then collapses it to its end, so steps must
 * run in document order. Image files written along the way are listed in tempFileList and deleted
 * by Cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZENTEFEN.Controls;
using ZENTEFEN.Reporting;
using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;

using Word = Microsoft.Office.Interop.Word;

namespace ZENTEFEN.Reporting
{
	public partial class RenderEngineWord

	{
		/// <summary>
		/// Style objects for headlines and body text, filled by DefineStyles either from styles
		/// already present in the document or template or from newly created ones.
		/// </summary>
		private Word.Style styleHeadline1;
		private Word.Style styleHeadline2;
		private Word.Style styleHeadline3;
		private Word.Style styleText;
		private Word.Style styleFooterText;

		/// <summary>
		/// Table styles, created from the Fixed table style of the default style collection when
		/// the document does not already define them.
		/// </summary>
		private Word.Style styleTableHeaderRow;
		private Word.Style styleTableHeaderCol;
		private Word.Style styleTableLastRow;
		private Word.Style styleTableLastCol;
		private Word.Style styleTableCell;

		/// <summary>
		/// Style names are held as object because Styles.Item takes its index by ref; MakeStyle
		/// casts them back to string.
		/// </summary>
		private object nameStyleHeadline1	= "EpassHeadline1";
		private object nameStyleHeadline2	= "EpassHeadline2";
		private object nameStyleHeadline3	= "EpassHeadline3";
		private object nameStyleText		= "EpassText";
		private object nameStyleFooterText = "EpassFooterText";

		private object nameStyleTableHeaderRow = "EpassTableHeaderRow";
		private object nameStyleTableHeaderCol = "EpassTableHeaderCol";
		private object nameStyleTableLastRow   = "EpassTableLastRow";
		private object nameStyleTableLastCol   = "EpassTableLastCol";
		private object nameStyleTableCell      = "EpassTableCell";

		/// <summary>
		/// Static counter shared by all instances, so every temporary image file name built by
		/// MakeTempFileName in one process is distinct.
		/// </summary>
		private static int	tempCt = 0;

		/// <summary>
		/// Paths of temporary image files written by FillContentInlineImage; Cleanup deletes them
		/// and empties the list.
		/// </summary>
		private List<string> tempFileList = new List<string>();

		/// <summary>
		/// Set by Init; MakeWordFont falls back to defaultFont when a style has no font, so Init
		/// must run before any rendering.
		/// </summary>
		private RpFont			defaultFont;
		private RpCellStyle		defaultTableCellStyle;

		/// <summary>
		/// Page and printable area in millimetres, set by InitDocument; printWidth is the base for
		/// table widths, right indents and header column widths.
		/// </summary>
		private double			pageWidth;
		private double			pageHeight;
		private double			printWidth;
		private double			printHeight;

		/// <summary>
		/// Arguments of RenderReport or MergeConsultingReport, stored here so the background worker
		/// handlers can read them.
		/// </summary>
		private Reporting		reporting;
		private string			templateFile;
		private string			docFile;
		private bool			openWordApplication;
		private bool			showProgress;

		/// <summary>
		/// True from the moment a job hands off to the background worker until
		/// RenderWorker_Completed runs; a second call in between is refused with a message.
		/// </summary>
		private bool			bgwRunning = false;
		private EBackgroundWorker
								bgWorker;

		/// <summary>
		/// Spelling and grammar as-you-type settings recorded by CreateWordDocument.
		/// </summary>
		private bool			oldCheckGrammarAsYouType;
		private bool			oldCheckSpellingAsYouType;

		/// <summary>
		/// Passed by ref to the supplier's GetItems, which may change it; the merge run resets it
		/// to false before it starts.
		/// </summary>
		public  bool			suppressInsertParagraphAfter = false;

		/// <summary>
		/// The Word instance and the document being built; CloseWordDoc and CloseWordApp set both
		/// back to null.
		/// </summary>
		Word.ApplicationClass	oWordApp;
		Word.Document			oWordDoc;
		/// <summary>
		/// Insertion cursor into the document; rendering writes here and collapses the range to its
		/// end so the next item follows.
		/// </summary>
		private Word.Range		currRange;

		/// <summary>
		/// Major version of the running Word, parsed from its version string; several branches
		/// choose older or newer behaviour from it.
		/// </summary>
		private int				wordVersion;

		//----for report merging---------------
		private List<WordReportModule>	
								mergeModules;
		/// <summary>
		/// Set only by MergeConsultingReport and read by the merge worker and the token handling.
		/// </summary>
		private IWordReportSupplier
								wordReportSupplier;
 
		//-------------------------------------


		object	objZero					= 0;
		/// <summary>
		/// Boxed arguments kept as fields because the Word interop methods take their optional
		/// parameters by ref object; -1 and 0 are the integer forms Word's COM interface uses for
		/// true and false.
		/// </summary>
		object	objMinusOne				= -1;
		object	objMinusTwo				= -3;
		object	objOne					= 0;
		object	objFalse				= 0;
		object	objTrue					= -1;
		/// <summary>
		/// Missing.Value lets Word apply its own default for an optional argument.
		/// </summary>
		object	objMissing				= System.Reflection.Missing.Value;
		object	objCollapseStart		= Word.WdCollapseDirection.wdCollapseStart;
		object	objCollapseEnd			= Word.WdCollapseDirection.wdCollapseEnd;
		object	objCharacterUnit		= Word.WdUnits.wdCharacter;
		object	objParagaphUnit			= Word.WdUnits.wdParagraph;
		object	objStoryUnit			= Word.WdUnits.wdStory;
		object	objFindStop				= Word.WdFindWrap.wdFindStop;
		object	objFindContinue			= Word.WdFindWrap.wdFindContinue;
		object	objDoNotSave			= Word.WdSaveOptions.wdDoNotSaveChanges;
		/// <summary>
		/// Integer true and false for Word properties typed as int, such as Font.Bold.
		/// </summary>
		int		intTrue					= -1;
		int		intFalse				=  0;

		public	ZENTEFEN.Tools.EPerformance	ePerf;
		public	string					ePerfMsg;


		/// <summary>
		/// Does no setup; Init, the Word startup and the page geometry run inside the entry points
		/// and their worker handlers.
		/// </summary>
		public RenderEngineWord()
		{
		}
		/// <summary>
		/// Collapsed range at the document end, recorded when a table-of-contents item is rendered
		/// and used by InsertTOC as the place for the table.
		/// </summary>
		private Word.Range		tocRange;

		/// <summary>
		/// oleaut32 entry points used by RegisterWordTypeLib to load and register Word's type
		/// library; LoadTypeLib returns an HRESULT that is 0 on success.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("oleaut32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		private static extern int LoadTypeLib(string filename, ref IntPtr pTypeLib);

		[System.Runtime.InteropServices.DllImport("oleaut32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		private static extern int RegisterTypeLib(IntPtr pTypeLib, string fullpath, string helpdir);

		/// <summary>
		/// Resolution for rendered bitmaps; PixelPerMM is about 11.81 pixels per millimetre at 300
		/// dpi.
		/// </summary>
		private const int dpi = 300;
		private const double mmPerInch = 25.4;
		private const double PixelPerMM = dpi / mmPerInch;


		/// <summary>
		/// One inch is 72 points and 25.4 mm, so 10 mm becomes about 28.35 points.
		/// </summary>
		private float mmToPts(double dbl)
		{
			return (float)(dbl * (72 / mmPerInch));
		}
		/// <summary>
		/// Inverse of mmToPts: 28.35 points give back about 10 mm.
		/// </summary>
		private double ptsToMM(double dbl)
		{
			return dbl / (72 / mmPerInch);
		}

		/// <summary>
		/// Keeps only the horizontal part of a ContentAlignment; any value outside the nine named
		/// cases falls back to left.
		/// </summary>
		private Word.WdParagraphAlignment GetParagraphAlignment(ContentAlignment a)
		{	
			switch(a)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					return Word.WdParagraphAlignment.wdAlignParagraphLeft;
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					return Word.WdParagraphAlignment.wdAlignParagraphCenter;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return Word.WdParagraphAlignment.wdAlignParagraphRight;
			}
			return Word.WdParagraphAlignment.wdAlignParagraphLeft;
		}

		/// <summary>
		/// Keeps only the vertical part of a ContentAlignment; any value outside the nine named
		/// cases falls back to top.
		/// </summary>
		private Word.WdCellVerticalAlignment GetCellVerticalAlignment(ContentAlignment a)
		{	
			switch(a)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					return Word.WdCellVerticalAlignment.wdCellAlignVerticalTop;
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					return Word.WdCellVerticalAlignment.wdCellAlignVerticalCenter;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					return Word.WdCellVerticalAlignment.wdCellAlignVerticalBottom;
			}
			return Word.WdCellVerticalAlignment.wdCellAlignVerticalTop;
		}

		/// <summary>
		/// Prepares the fallback font and default table cell style; the cell style gets single
		/// borders on all sides, no top or bottom padding and 2 mm (about 5.67 points) of left and
		/// right padding.
		/// </summary>
		private void Init()
		{
			defaultFont			= new RpFont("Arial", 10, FontStyle.Regular);
			defaultTableCellStyle = new RpCellStyle(Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).TableDefaultStyle);
			defaultTableCellStyle.SetBorder(RpBorderType.All, new RpBorder(RpBorderStyle.Single, -99));
			defaultTableCellStyle.TopPadding = defaultTableCellStyle.BottomPadding = mmToPts(0);
			defaultTableCellStyle.LeftPadding = defaultTableCellStyle.RightPadding = mmToPts(2);
		}

		/// <summary>
		/// Starts a new Word instance, checks its version and adds a document; every failure before
		/// the document exists returns false with a message in errStr.
		/// </summary>
		private bool CreateWordDocument(string templateFile, out string errStr)
		{
			errStr = "";
			object objTemplateFile;
			try 
			{
				oWordApp		= new Word.ApplicationClass();
				// A version string such as "14.0" yields 14.
				wordVersion	= int.Parse(oWordApp.Version.Split('.')[0]);
				RegisterWordTypeLib();
			}
			catch (Exception ex)
			{
				errStr = ELoc.Get("RenderEngineWord.word_can_not_start", "Microsoft Word kann nicht gestartet werden.\nFehler:") + ex.Message;
				return false;
			}
			// Versions below 9 are refused; the user-facing message in RenderReport names Word
			// 2000 as the minimum.
			if (wordVersion < 9)
			{
				errStr = ELoc.Get("RenderEngineWord.word_wrong_version", "Falsche Version von Microsoft Word gefunden:") + wordVersion;
				return false;
			}

			// A null or empty template passes Missing, so Word uses its default template for the
			// new document.
			objTemplateFile = 
				(String.IsNullOrEmpty(templateFile))
					? System.Reflection.Missing.Value
					: (object) templateFile;
			try 
			{
				oWordDoc		= oWordApp.Documents.Add(
					ref objTemplateFile, ref objMissing, 
					ref objMissing, ref objMissing);
			}
			catch (Exception ex)
			{
				errStr = ELoc.Get("RenderEngineWord.word_doc_not_created", "Das Word-Dokument kann nicht erzeugt werden.\nFehler:") + ex.Message;
				return false;
			}
			// A null document after a successful Add throws instead of returning false.
			if (oWordDoc == null)
				throw new EBaseException(ELoc.Get("RenderEngineWord.word_doc_not_generated", "Das Dokument kann nicht generiert werden."));
			// Alerts and screen updating stay off while the document is generated;
			// ShowWordApplication turns them back on for newer Word versions.
			oWordApp.DisplayAlerts			= Word.WdAlertLevel.wdAlertsNone;
			oWordApp.ScreenUpdating	= false;
			oldCheckGrammarAsYouType =  oWordApp.Options.CheckGrammarAsYouType;
			oldCheckSpellingAsYouType =  oWordApp.Options.CheckSpellingAsYouType;

			// Print layout view is set on the new document's window.
			oWordDoc.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
			return			true;
		}

		/// <summary>
		/// Opens an existing file, starting a Word instance only when forced or when none exists
		/// yet; errorOnOpen is true only when Word started but the file itself could not be opened.
		/// </summary>
		public bool OpenWordDocument(string docFile, out string errStr,
										bool readOnly, bool forceNewWordApp, out bool errorOnOpen)
		{
			errStr = "";

			errorOnOpen = false;
			try 
			{
				if (forceNewWordApp || oWordApp == null)
				{
					oWordApp		= new Word.ApplicationClass();
					wordVersion	= int.Parse(oWordApp.Version.Split('.')[0]);
					RegisterWordTypeLib();
					oWordApp.DisplayAlerts			= Word.WdAlertLevel.wdAlertsNone;
					oWordApp.ScreenUpdating	= false;
				}
			}
			catch (Exception ex)
			{
				errStr = ELoc.Get("RenderEngineWord.word_can_not_start", "Microsoft Word kann nicht gestartet werden.\nFehler:") + ex.Message;
				return false;
			}
			// When an existing instance is reused, wordVersion still holds the value read when
			// that instance was started.
			if (wordVersion < 9)
			{
				errStr = ELoc.Get("RenderEngineWord.word_wrong_version", "Falsche Version von Microsoft Word gefunden:") + wordVersion;
				return false;
			}
			
			object objDocFile	= docFile;
                        object objReadonly	= readOnly ? objTrue : objFalse;

			try 
			{
                                // The last argument passed to Open is objFalse for Word 10 and
                                // later and objTrue for older versions.
                                object objOpenAndRepair = (wordVersion >= 10) ? objFalse : objTrue;
				oWordDoc		= oWordApp.Documents.Open(
					ref objDocFile, ref objFalse, ref objReadonly,
					ref objFalse, ref objMissing, ref objMissing,
                                        ref objMissing, ref objMissing, ref objMissing,
                                        ref objMissing, ref objMissing, ref objOpenAndRepair);
			}
			catch (Exception ex)
			{
				errStr = ELoc.Get("RenderEngineWord.word_doc_not_opened", "Das Word-Dokument kann nicht geöffnet werden.\nError:") + ex.Message;
				errorOnOpen = true;
				return false;
			}
			if (oWordDoc == null)
				throw new EBaseException(ELoc.Get("RenderEngineWord.word_doc_not_generated", "Das Dokument kann nicht generiert werden."));
			return true;
		}


		/*=========================*/
		/*=========================*/
		private void DefineStyles()
		{
			// For each style, a style of that name already in the document or template is used as
			// it is; only a missing one is created from the default style collection.
			styleHeadline1	= GetGlobalStyle(nameStyleHeadline1);
			if (styleHeadline1 == null)
			{
				styleHeadline1	= MakeStyle(nameStyleHeadline1, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline1));
				// Outline levels 1 to 3 give the three headline styles their place in the document
				// outline.
				styleHeadline1.ParagraphFormat.OutlineLevel		= Word.WdOutlineLevel.wdOutlineLevel1;
			}

			styleHeadline2	= GetGlobalStyle(nameStyleHeadline2);
			if (styleHeadline2 == null)
			{
				styleHeadline2	= MakeStyle(nameStyleHeadline2, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline2));
				styleHeadline2.ParagraphFormat.OutlineLevel		= Word.WdOutlineLevel.wdOutlineLevel2;
			}

			styleHeadline3	= GetGlobalStyle(nameStyleHeadline3);
			if (styleHeadline3 == null)
			{
				styleHeadline3	= MakeStyle(nameStyleHeadline3, Reporting.DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline3));
				styleHeadline3.ParagraphFormat.OutlineLevel		= Word.WdOutlineLevel.wdOutlineLevel3;
			}

			styleText		= GetGlobalStyle(nameStyleText);
			if (styleText == null)
				styleText		= MakeStyle(nameStyleText, Reporting.DefaultStyleCollection.textStyle);
			styleFooterText		= GetGlobalStyle(nameStyleFooterText);
			if (styleFooterText == null)
				styleFooterText	= MakeStyle(nameStyleFooterText, Reporting.DefaultStyleCollection.footerTextStyle);


			styleTableHeaderRow		= GetGlobalStyle(nameStyleTableHeaderRow);
			if (styleTableHeaderRow == null)
				styleTableHeaderRow = MakeStyle(nameStyleTableHeaderRow, Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).HeaderRowStyle);

			styleTableHeaderCol		= GetGlobalStyle(nameStyleTableHeaderCol);
			if (styleTableHeaderCol == null)
				styleTableHeaderCol = MakeStyle(nameStyleTableHeaderCol, Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).HeaderColStyle);

			styleTableLastRow		= GetGlobalStyle(nameStyleTableLastRow);
			if (styleTableLastRow == null)
				styleTableLastRow = MakeStyle(nameStyleTableLastRow, Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).LastRowStyle);

			styleTableLastCol		= GetGlobalStyle(nameStyleTableLastCol);
			if (styleTableLastCol == null)
				styleTableLastCol	= MakeStyle(nameStyleTableLastCol, Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).LastColStyle);

			styleTableCell			= GetGlobalStyle(nameStyleTableCell);
			if (styleTableCell == null)
				styleTableCell		= MakeStyle(nameStyleTableCell, Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).TableDefaultStyle);
		}


		/// <summary>
		/// Adds a paragraph style named nameStyle and copies font name, size, bold, italic and the
		/// two shading colours from rpStyle; space before and after are copied only when rpStyle is
		/// an RpContentStyle.
		/// </summary>
		private Word.Style MakeStyle(object nameStyle, RpBaseStyle rpStyle)
		{
			object objStyleTypeParagraph = Word.WdStyleType.wdStyleTypeParagraph;
			Word.Style style = oWordDoc.Styles.Add((string) nameStyle, ref objStyleTypeParagraph);

			style.Font.Name		= rpStyle.FontName;
			style.Font.Size		= (float)rpStyle.FontSizePt;
			// Word's Bold and Italic take integers, so the flags become -1 or 0.
			style.Font.Bold		= ((rpStyle.FontStyle & FontStyle.Bold) == FontStyle.Bold)		? intTrue : intFalse;
			style.Font.Italic	= ((rpStyle.FontStyle & FontStyle.Italic) == FontStyle.Italic)	? intTrue : intFalse;
			style.Shading.BackgroundPatternColor = MakeWdColor(rpStyle.BackgroundColor);
			style.Shading.ForegroundPatternColor = MakeWdColor(rpStyle.ForegroundColor);
			RpContentStyle rCS = rpStyle as RpContentStyle;
			if (rCS != null)
			{
				style.ParagraphFormat.SpaceBefore = (float) rCS.SpaceBeforePt;
				style.ParagraphFormat.SpaceAfter = (float) rCS.SpaceAfterPt;
			}
			return style;
		}

		/// <summary>
		/// Styles.Item throws for an unknown name, so the try turns a lookup miss into null for
		/// DefineStyles.
		/// </summary>
		private Word.Style GetGlobalStyle(object name)
		{	// Falls kein solcher Style gefunden wird, oder wenn Word auf deutsche Sprache konfiguriert ist, wird eine Exception ausgelöst
			// In dem Falle gibt die Routine einfach null zurück, sodass der Style ganz normal angelegt wird. 
			try 
			{ 
				return oWordDoc.Styles.Item(ref name); 
			} 
			catch(Exception){ return null; }
		}
		/*=========================*/
		/*=========================*/


		public void RenderReport(Reporting reporting, 
								string docFile, string templateFile,
								bool openWordApplication, bool showProgress)

		{
			// Refuses a second job while one is still running; bgwRunning is set only after Word
			// has started successfully.
			if (bgwRunning)
			{
				MessageBox.Show(ELoc.Get("RenderEngineWord.already_active", "Word-Ausgabe bereits aktiv."));
				return;
			}

			string	errStr;
			if (!CreateWordDocument(templateFile, out errStr))
			{
				MessageBox.Show(ELoc.Get("RenderEngineWord.word_error_on_create", "Fehler beim Erzeugen des Word-Dokuments.\n\nVoraussetzung für die Word-Schnittstelle ist, dass Microsoft Word ab Release Word 2000 auf diesem PC installiert wurde.\n\n\nDetaillierte Fehlermeldung:") + " " + errStr,
						ELoc.Get("RenderEngineWord.word_error_title", "Fehler bei der Word-Ausgabe"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				return;
			}
			// The header text is placed on the clipboard as RTF here, on the calling thread;
			// RenderPageHeader later pastes the clipboard into the first header cell. An empty
			// text becomes a single space first.
			if (reporting.PrintPageHeader)
			{
				if (string.IsNullOrEmpty(reporting.PageHeaderText.Text))
					reporting.PageHeaderText.Text = " ";
				string text = reporting.PageHeaderText.Text;
				DataObject obj = new DataObject();
				obj.SetData(DataFormats.Rtf, text);
				Clipboard.SetDataObject(obj);
			}
			bgwRunning = true;

			// Arguments are stored in fields because the DoWork handler has no other access to
			// them.
			this.reporting	= reporting;
			this.templateFile = templateFile;
			this.docFile	= docFile;
			this.openWordApplication = openWordApplication;
			this.showProgress = showProgress;

			bgWorker						   = new EBackgroundWorker();
			bgWorker.ShowStatusWindow		   = true;
			// Progress reports are enabled only when showProgress is set; ReportProgress must not
			// be used otherwise.
			bgWorker.WorkerReportsProgress	   = showProgress;
			bgWorker.WorkerSupportsCancellation	= true;
			bgWorker.Title					   = ELoc.Get("RenderEngineWord.title_progressbar", "Word-Ausgabe");

			bgWorker.DoWork			+= new DoWorkEventHandler(DoWork_OutputFromReporting);
			bgWorker.RunWorkerCompleted		+= new RunWorkerCompletedEventHandler(RenderWorker_Completed);


			// Starts the worker; RenderWorker_Completed runs when the handler finishes or throws.
			bgWorker.RunWorkerAsyncAndShowDialog();
		}
		/*=========================*/
		/*=========================*/

		/// <summary>
		/// Called upon RenderWorker completion.
		/// </summary>
		void RenderWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			// A worker exception is shown with its message and stack trace; bgwRunning is cleared
			// in every case so a new job can start.
			if (e.Error != null)
				MessageBox.Show(ELoc.Get("RenderEngineWord.error_on_output", "Fehler bei der Word-Ausgabe:") + "\n\n" + e.Error.Message + "\n\n" + e.Error.StackTrace);
			bgwRunning = false;
		}

		/*=========================*/
		/*=========================*/
		private void RenderRpItem(RpItemBase item)
		{
			// Chooses the renderer by the item's runtime type; item types not listed here are
			// skipped without output.
			if (item is RpItemInsertWord)
			{
				string filename	= (item as RpItemInsertWord).Filename;
				// A missing file is skipped silently. An existing one starts on a new page, and
				// currRange then moves to the document end so later items follow the inserted
				// content.
				if (File.Exists(filename))
				{
					object objWdBreakTypePage	= Word.WdBreakType.wdPageBreak;
					currRange.InsertBreak(ref objWdBreakTypePage);
					currRange.InsertFile(filename, ref objMissing, ref objMissing, ref objMissing, ref objMissing);
					currRange.Start	= oWordDoc.Content.End;
				}
			}
			else if (item is RpItemTOC)
			{
				// Only records a collapsed range at the current document end; the table of
				// contents is built there by InsertTOC.
				tocRange = oWordDoc.Content.Duplicate;
				tocRange.Collapse(ref objCollapseEnd);
			}
			else if (item is RpItemHeadline)
				RenderHeadline(item as RpItemHeadline);
			else if (item is RpItemText)
				RenderText(item as RpItemText);
			else if (item is RpItemTable)
			{
				RpItemTable rpTable = (item as RpItemTable);
				// Tables flagged RenderAsGraphics become a bitmap at the table's own resolution;
				// all others become a Word table.
				if (rpTable.RenderAsGraphics)
					RenderTableAsGraphics(rpTable, rpTable.XDpi, rpTable.YDpi);
				else
					RenderTable(rpTable, true);
			}
			else if (item is RpItemImage)
				RenderImage(item as RpItemImage);
			else if (item is RpItemUserdraw)
				RenderUserdraw(item as RpItemUserdraw, false);
			else if (item is RpChart)
				RenderChart(item as RpChart);
		}

		/// <summary>
		/// Adds a table of contents at tocRange with dot tab leaders; the numbers 1 and 2 are
		/// passed as the heading level bounds, so headings of levels 1 and 2 are listed. tocRange
		/// must have been set by an RpItemTOC before this runs.
		/// </summary>
		private void InsertTOC()
		{
			object objLowerHeadingLevel		= 1;
			object objUpperHeadingLevel		= 2;
			object objTablecaptions			= null;

			Word.TableOfContents rngTOC				= oWordDoc.TablesOfContents.Add(
				tocRange, ref objTrue, ref objLowerHeadingLevel, ref objUpperHeadingLevel, 
				ref objTrue, ref objTablecaptions, ref objTrue, ref objTrue, 
				ref objTablecaptions, ref objTrue, ref objTrue);
			rngTOC.TabLeader		= Word.WdTabLeader.wdTabLeaderDots;
		}

		/// <summary>
		/// Paints the table to a bitmap of its layout width and renders it as an image item that
		/// copies the table's name, headline type, distances, width and page-break flags, so it
		/// takes the table's place in the flow.
		/// </summary>
		private void RenderTableAsGraphics(RpItemTable rpTable, float xDpi, float yDpi)
		{
			// rendern der ContentTable zunaechst als eigenstaendige ControlTable
			PITable printable = (PITable)RenderEngineTools.ConvertRpItemTableToPrintItem(rpTable);
			double width = GetTableWidth(rpTable);
			Bitmap bitmap = printable.PaintToBitmap(width, 0, xDpi, yDpi);
			RpItemImage riImage = new RpItemImage();
			// SizeType Width makes the image height follow from the bitmap's aspect ratio.
			riImage.Image = new RpContentImage(bitmap, width, 0, RpImageSizeType.Width);
			riImage.HeadlineType = rpTable.HeadlineType;
			riImage.LeftDistance = rpTable.LeftDistance;
			riImage.Name = rpTable.Name;
			riImage.NewPage = rpTable.NewPage;
			riImage.NoPageFeedAfter = rpTable.NoPageFeedAfter;
			riImage.UpperDistance = rpTable.UpperDistance;
			riImage.Width = rpTable.Width;
			RenderImage(riImage);
			// The bitmap is disposed right after rendering and a collection is forced to free its
			// memory at once.
			if (riImage.Image != null && riImage.Image.Image != null)
			{
				riImage.Image.Image.Dispose();
				GC.Collect();
			}
		}


		/*=========================*/
		/*=========================*/
		private void ReportProgress(int step, int numSteps)
		{
			// Converts a step count into a whole percentage: step 3 of 8 gives 300 / 8 = 37.
			bgWorker.ReportProgress(step * 100 / numSteps);
		}

		/// <summary>
		/// Saves to docFile and, while saving fails, asks the user to retry; Cancel closes the
		/// document and quits Word without showing anything. After a successful save Word is either
		/// shown or quit according to openWordApplication.
		/// </summary>
		private void SaveWordDocument(object docFile, bool openWordApplication)
		{
			bool retry = true;
			while (retry)
			{
				try
				{
					oWordDoc.SaveAs(ref docFile,
									ref objMissing,ref objMissing,
									ref objMissing,ref objMissing,
									ref objMissing,ref objMissing,
									ref objMissing,ref objMissing,
									ref objMissing,ref objMissing);

					retry = false;
				}
				catch
				{
					if (MessageBox.Show(String.Format(ELoc.Get("RenderEngineWord.save_error", "Die Word-Datei: {0}\nkann nicht gespeichert werden.\n\nBitte prüfen Sie, ob die Datei noch geöffnet ist."),
									docFile), ELoc.Get("RenderEngineWord.save_error_title", "Fehler beim Speichern"), 
									MessageBoxButtons.RetryCancel, 
									MessageBoxIcon.Error)
						== DialogResult.Cancel)
					{	// Word-Doc schliessen, Word-App schliessen
						CloseWordDoc();
						CloseWordApp();
						return;
					}
				}
			}

			if (openWordApplication)
				ShowWordApplication(docFile);
			else
				CloseWordApp();
		}

		public void ShowWordApplication(object docFile)
		{
			// Word before version 10 is quit and the saved file reopened in a fresh, visible
			// instance; newer versions keep the running instance and only re-enable alerts and
			// screen updating before showing it.
			if (wordVersion < 10)
			{
				CloseWordApp();
				oWordApp = new Word.ApplicationClass();
				RegisterWordTypeLib();
				oWordDoc = oWordApp.Documents.Open(
					ref docFile, ref objMissing, ref objMissing,
					ref objMissing, ref objMissing, ref objMissing,
					ref objMissing, ref objMissing, ref objMissing,
					ref objMissing, ref objMissing, ref objTrue);
				oWordApp.Visible = true;
			}
			else
			{
				oWordApp.DisplayAlerts = Word.WdAlertLevel.wdAlertsAll;
				oWordApp.ScreenUpdating = true;
				oWordApp.Visible = true;
			}
		}

		/// <summary>
		/// Renders a user-draw item to a bitmap. ProgressBarCaption tags take the 600 dpi
		/// PaintToBitmap path; all others get a 300 dpi canvas.
		/// </summary>
		internal static RpContentImage MakeContentImageFromUserdraw( RpContentUserdraw rcu, bool useDpi300)
		{
                        if(rcu.Tag is ProgressBarCaption)
                            return new RpContentImage(PaintToBitmap(rcu, 600, 600), rcu.Width, rcu.Height, RpImageSizeType.WidthAndHeight);

			// Width in pixels plus 6 extra columns, which the clip rectangle below leaves out: 100
			// mm gives (int)(100 * 11.81) + 6 = 1187 pixels.
			int width	= (int)(rcu.Width  * PixelPerMM) + 6;
			int height	= (int)(rcu.Height * PixelPerMM);

			Bitmap bitmap	= new Bitmap(width, height);
			Graphics g		= Graphics.FromImage(bitmap);
			// With useDpi300 the drawing is scaled by 300 / 96 = 3.125, so code that draws in
			// 96-dpi units fills the larger canvas.
			if (useDpi300)
				g.ScaleTransform(dpi / 96f, dpi / 96f);
			g.FillRectangle(Brushes.White, 0, 0, width, height);

			PaintEventArgs pea	= new PaintEventArgs(g, new Rectangle(0, 0, width - 6, height));
			rcu.UserdrawFunction.Invoke(pea);
			return new RpContentImage(bitmap, rcu.Width, rcu.Height, RpImageSizeType.WidthAndHeight);
		}

                /// <summary>
                /// Paints a user-draw item in millimetre units onto a bitmap with a 0.508 mm margin
                /// on every side.
                /// </summary>
                private static Bitmap PaintToBitmap(RpContentUserdraw rcu, float xDpi, float yDpi)
                {
                    double width = rcu.Width;
                    double height = rcu.Height;
                    float widthOffset = 0.508f;
                    float heightOffset = 0.508f;

                    // Example at 600 dpi for a 50 mm width: (50 + 1.016) * 600 / 25.4 ≈ 1205.1,
                    // truncated to 1205, plus 1 gives 1206 pixels.
                    int pixelMarginX = (int)((width + 2 * widthOffset) * xDpi / mmPerInch) + 1;
                    int pixelMarginY = (int)((height + 2 * heightOffset) * yDpi / mmPerInch) + 1;

                    Bitmap bitmap = new Bitmap(pixelMarginX,
                                                height <= 0 ? 100 : pixelMarginY);
                    bitmap.SetResolution(xDpi, yDpi);
                    Graphics g = Graphics.FromImage(bitmap);
                    g.PageUnit = GraphicsUnit.Millimeter;

                    // The clip rectangle starts at the margin offset and is rounded to whole units
                    // when handed to the user-draw function.
                    PaintEventArgsF pea = new PaintEventArgsF(g, new RectangleF(widthOffset, heightOffset, (float)width, (float)height));
                    rcu.UserdrawFunction.Invoke(new PaintEventArgs(pea.Graphics, Rectangle.Round(pea.ClipRectangle)));
                    return bitmap;
                }

		/// <summary>
		/// Returns the line styles of the top border of table number tableno (1-based) and of its
		/// first cell as a short text; out-of-range numbers give a message instead.
		/// </summary>
		private string DebugCheckTableBorder(int tableno, string where)
		{
			if ((oWordDoc.Tables.Count < tableno)||(tableno<1))
			{
				return "no table with no." + tableno;
			}
			Word.Table wdTable = oWordDoc.Tables.Item(tableno);
			Word.Border borderT = wdTable.Borders.Item(Word.WdBorderType.wdBorderTop);
			Word.Border borderTT = wdTable.Cell(1,1).Borders.Item(Word.WdBorderType.wdBorderTop);
			return "cell:"+borderTT.LineStyle +", table:" +borderT.LineStyle;
		}

		/// <summary>
		/// An explicit Width wins; otherwise the table fills the print width less its left indent.
		/// Example: printWidth 170, LeftDistance 20, Width -99 gives 150 mm; LeftDistance -99
		/// counts as 0.
		/// </summary>
		private double GetTableWidth(RpItemTable rpTable)
		{
			double leftIndent	= (rpTable.LeftDistance == -99) ? 0 : rpTable.LeftDistance;
			if (rpTable.Width != -99)
				return rpTable.Width;
			return printWidth - leftIndent;
		}

		/// <summary>
		/// Returns column widths in points. Millimetre columns keep their width; percent columns
		/// share what remains of tableWidth in proportion to their values. Example: tableWidth 170
		/// with columns 40 mm, 30 % and 70 %: 130 mm remain, giving 40, 39 and 91 mm.
		/// </summary>
		private float[] GetColumnWidths(double tableWidth, List<RpTableColumn> rpCols, int numCols)
		{
			double totFix = 0;
			double totProz = 0;
			float[] size =   new float[numCols];
			foreach(RpTableColumn rpCol in rpCols)
			{
				if (rpCol.SizeType == RpSizeType.Mm)
					totFix += rpCol.Width;
				else
					totProz += rpCol.Width;
			}
			double tableProz = tableWidth - totFix;
			// When fixed columns exceed the table width, percent columns get zero width.
			if (tableProz < 0)
				tableProz = 0;
			int i = 0;
			foreach (RpTableColumn rpCol in rpCols)
			{
				size[i++] = mmToPts((rpCol.SizeType == RpSizeType.Mm) ? rpCol.Width : rpCol.Width * tableProz / totProz);
			}
			// Columns beyond the defined ones get 20 points each; this value is already in points,
			// not millimetres.
			if (rpCols.Count < numCols)
			{
				i = (int) (rpCols.Count);
				for(; i < numCols; i++)
					size[i] = 20;
			}
			return size;
		}

		/// <summary>
		/// Word's border gets no line for a null border or style None and a single line for every
		/// other style.
		/// </summary>
		private void FormatCellBorders(Word.Border border, RpBorder rpBorder)
		{
			border.LineStyle = (rpBorder == null ||
									rpBorder.BorderStyle == RpBorderStyle.None)
									? Word.WdLineStyle.wdLineStyleNone
									: Word.WdLineStyle.wdLineStyleSingle;
		}

		/// <summary>
		/// Body text always uses the text style and never forces a page break.
		/// </summary>
		private void RenderText(RpItemText rpItem)
		{
			RenderTextItem(rpItem, rpItem.Text, nameStyleText, rpItem.Style, false);
		}
		/// <summary>
		/// Maps the headline type to a style name; NoHeadline uses the body text style and any
		/// unlisted type keeps an empty name. The item's NewPage flag is passed on.
		/// </summary>
		private void RenderHeadline(RpItemHeadline rpItem)
		{
			object styleName	= "";

			switch (rpItem.HeadlineType)
			{
				case RpHeadlineType.Headline1:
					styleName		= nameStyleHeadline1;
					break;
				case RpHeadlineType.Headline2:
					styleName		= nameStyleHeadline2;
					break;
				case RpHeadlineType.Headline3:
					styleName		= nameStyleHeadline3;
					break;
				case RpHeadlineType.NoHeadline:
					styleName		= nameStyleText;
					break;
			}
			RpBaseStyle fmt = rpItem.Style;
			RenderTextItem(rpItem, rpItem.Text, styleName, fmt, rpItem.NewPage);
		}



		/// <summary>
		/// Finishes the paragraph at currRange: optionally adds a paragraph mark, sets
		/// page-break-before and the requested paragraph options, then collapses currRange to its
		/// end. A value of -99 skips the matching option.
		/// </summary>
		private void TerminateCurrentRange(RpItemBase rpItem, bool newPage, bool insertParagraph,
										bool setKeepWithNext, 
										bool setUpperDistance, bool setLeftRightIndent, bool setSpaceAfterToZero)
		{
			if (insertParagraph)
				currRange.InsertParagraphAfter();
			currRange.ParagraphFormat.PageBreakBefore	= (newPage)	? intTrue : intFalse;

			if (setKeepWithNext)
				currRange.ParagraphFormat.KeepWithNext	= (rpItem.NoPageFeedAfter) ? intTrue : intFalse;

			if (setUpperDistance && rpItem.UpperDistance != -99)
				currRange.ParagraphFormat.SpaceBefore		= mmToPts(rpItem.UpperDistance);

			if (setLeftRightIndent && rpItem.LeftDistance != -99)
				currRange.ParagraphFormat.LeftIndent		= mmToPts(rpItem.LeftDistance);
			// The right indent is the space left of the print width after the left distance and
			// width: printWidth 170, LeftDistance 10, Width 120 gives 40 mm (about 113.4 points);
			// negatives become 0.
			if (setLeftRightIndent && rpItem.Width != -99)
				currRange.ParagraphFormat.RightIndent		= mmToPts(Math.Max(0, printWidth - rpItem.LeftDistance - rpItem.Width));
			if (setSpaceAfterToZero)
				currRange.ParagraphFormat.SpaceAfter		= 0;

			currRange.Collapse(ref objCollapseEnd);
		}
		
		/// <summary>
		/// Writes text into range and advances range behind it. Plain text is written in one piece;
		/// PTF text is read as runs of the form plain|formatted|X where X, the character after the
		/// closing bar, selects the format of the part between the bars.
		/// </summary>
		private void FillContentText(RpContentText rpContentText, ref Word.Range range)
		{
			string contentText	= rpContentText.Text;
			int sepPos			=  0;
			// prevSepPos starts at -2 so that prevSepPos + 2 is 0 for the first search; afterwards
			// it points at a closing bar, and + 2 skips that bar and its format letter.
			int prevSepPos		= -2;
			bool more			= true;
			if (rpContentText.IsPTF)
			{	// split content in elements
				int boldOriginal		= range.Font.Bold;
				int italicOriginal		= range.Font.Italic;
				float heightFontOriginal = range.Font.Size;
				// Example: "ab|xy|Bcd" finds the bar at 2, writes "ab" plain, finds the closing
				// bar at 5 and the letter B at 6, writes "xy" bold, then finds no more bars and
				// writes "cd" plain.
				while(more)
				{
					// Every run starts again from the range's original bold and italic values, so
					// a format letter affects only its own part.
					int	bold		=  boldOriginal;
					int italic		=  italicOriginal;
					int superscript	=  0;
					int subscript	=  0;
					sepPos			= contentText.IndexOf('|', prevSepPos+2);
					string plain, formatted;

					if (sepPos == -1)
					{
						more = false;
						plain = contentText.Substring(prevSepPos+2);
					}
					else
					{
						plain = contentText.Substring(prevSepPos+2, sepPos - prevSepPos - 2);
						prevSepPos		= contentText.IndexOf('|', sepPos + 1);
						// An opening bar without a closing bar throws.
						if (prevSepPos == -1)
							throw new EBaseException("RenderEngineWord.AddContentText: |-sign missing");
					}

					if (plain.Length > 0)
					{
						range.Text = plain;
						range.Font.Bold			= bold;
						range.Font.Italic		= italic;
						range.Font.Superscript	= superscript;
						range.Font.Subscript	= subscript;
						range.Font.Size			= heightFontOriginal;
						range.Collapse(ref objCollapseEnd);
					}
					if (!more)
						break;
					char migf		= Char.ToUpper(contentText[prevSepPos+1]);
					// Inside the formatted part, the character 0x0B stands for a literal bar.
					formatted		= contentText.Substring(sepPos+1, prevSepPos - sepPos - 1).Replace("\x0b","|");
					switch (migf)
					{
						case 'N':
							range.Text = formatted;
							break;
						case 'D':
							range.Text = formatted;
							subscript	= intTrue;
							break;
						case 'H':
							range.Text = formatted;
							superscript= intTrue;
							break;
						case 'I':
							range.Text = formatted;
							italic		= intTrue;
							break;
						case 'B':
							range.Text = formatted;
							bold=			intTrue;
							break;
						case 'U':
							// because of bug in Word we put a space in front of symbol
							int symbolCode = Int32.Parse(formatted, System.Globalization.NumberStyles.AllowHexSpecifier);
							// When the symbol comes first in the text, a space in the original
							// font size is written before it.
							if (sepPos <= 0)
							{	// Blank am Anfang des Texts kann nicht weggelassen werden: Speziallösung für Else-Zweig
								range.Text = " ";
								range.Font.Size			= heightFontOriginal;
								range.Collapse(ref objCollapseEnd);
							}
							// A space with font size 1 is written through a duplicate range and
							// the symbol is inserted through the original range; writing then
							// continues at the duplicate.
							Word.Range range2 = range.Duplicate;
							range2.Text = " ";
							float currSize = range.Font.Size;
							range2.Font.Size		= 1;
							range2.Collapse(ref objCollapseEnd);
							range.InsertSymbol(symbolCode, ref objMissing, ref objTrue, ref objMissing);
							range = range2;
							break;
						default:
							throw new EBaseException("RenderEngineWord.AddContentText: invalid Format specifier: <" + migf + ">");
					}
					// The chosen format is applied to the text just written before the range
					// collapses to its end.
					range.Font.Bold			= bold;
					range.Font.Italic		= italic;
					range.Font.Superscript	= superscript;
					range.Font.Subscript	= subscript;
					range.Font.Size			= heightFontOriginal;
					range.Collapse(ref objCollapseEnd);
				}
				return;
			}	// no format codes(Reading earlier logfiles)
			range.Text	= contentText;
			return;
		}

		/// <summary>
		/// Applies font, colours and, when alsoSpace is set, paragraph spacing from rpStyle; either
		/// range or cell may be null. Empty colours leave Word's current colour in place, and
		/// spacing is applied only for an RpContentStyle.
		/// </summary>
		private void FormatFromBaseStyle(Word.Range range, Word.Cell cell, RpBaseStyle rpStyle, bool alsoSpace)
		{
			if (range != null)
				MakeWordFont(range.Font, rpStyle.RpFont);

			if (cell != null)
			{
				if (!rpStyle.BackgroundColor.IsEmpty)
					cell.Shading.BackgroundPatternColor = MakeWdColor(rpStyle.BackgroundColor);
			}

			if (range != null)
			{
				if (!rpStyle.BackgroundColor.IsEmpty)
					range.Shading.BackgroundPatternColor = MakeWdColor(rpStyle.BackgroundColor);
				if (!rpStyle.ForegroundColor.IsEmpty)
					range.Font.Color = MakeWdColor(rpStyle.ForegroundColor);

				if (alsoSpace)
				{
					RpContentStyle rpCStyle = rpStyle as RpContentStyle;
					if (rpCStyle != null)
					{
						range.ParagraphFormat.SpaceBefore	= (float) rpCStyle.SpaceBeforePt;
						range.ParagraphFormat.SpaceAfter	= (float) rpCStyle.SpaceAfterPt;
					}
				}

			}
		}
		/// <summary>
		/// Word takes colours as red + green * 256 + blue * 65536: pure red gives 255, pure blue
		/// 16711680. An empty colour becomes Word's automatic colour.
		/// </summary>
		private Word.WdColor MakeWdColor(Color color)
		{
			if (color.IsEmpty)
				return Word.WdColor.wdColorAutomatic;
			return (Word.WdColor)((color.R) + (color.G) * 256 + (color.B) * 256 * 256);
		}

		/// <summary>
		/// Uses a fixed A4 portrait page of 210 by 297 mm. With setGeometry the margins come from
		/// the report and define the print area; without it the print area is read back from the
		/// document's page setup, as the merge path does to keep a template's layout.
		/// </summary>
		private void InitDocument(Reporting rep, bool setGeometry)
		{
			pageWidth			= 210;
			pageHeight			= 297;

			if (setGeometry)
			{
				// Example: 20 mm left and right margins leave a print width of 170 mm.
				printWidth			= pageWidth - rep.PageMarginLeft - rep.PageMarginRight;
				printHeight			= pageHeight - rep.PageMarginTop - rep.PageMarginBottom;
				oWordDoc.PageSetup.TopMargin= mmToPts(rep.PageMarginTop);
                                // Header and footer distances equal the top and bottom margins.
                                oWordDoc.PageSetup.HeaderDistance = mmToPts(rep.PageMarginTop);
				oWordDoc.PageSetup.BottomMargin= mmToPts(rep.PageMarginBottom);
                                oWordDoc.PageSetup.FooterDistance = mmToPts(rep.PageMarginBottom);
				oWordDoc.PageSetup.LeftMargin= mmToPts(rep.PageMarginLeft);
				oWordDoc.PageSetup.RightMargin= mmToPts(rep.PageMarginRight);

				oWordDoc.PageSetup.Orientation	= Word.WdOrientation.wdOrientPortrait;	
				oWordDoc.PageSetup.PageWidth	= mmToPts(pageWidth);
				oWordDoc.PageSetup.PageHeight	= mmToPts(pageHeight);
			}
			else
			{
				printWidth			= ptsToMM(oWordDoc.PageSetup.PageWidth - oWordDoc.PageSetup.LeftMargin - oWordDoc.PageSetup.RightMargin);
				printHeight			= ptsToMM(oWordDoc.PageSetup.PageHeight - oWordDoc.PageSetup.TopMargin - oWordDoc.PageSetup.BottomMargin);
			}
			// The first page gets its own header and footer when the report asks not to print them
			// there.
			oWordDoc.PageSetup.DifferentFirstPageHeaderFooter = (rep.PrintHeaderFooterOnFirstPage) ? 
																intFalse : 
																intTrue;
		}

		/// <summary>
		/// Copies font name, size, bold, italic and underline to the Word font; a null font falls
		/// back to defaultFont, which Init sets.
		/// </summary>
		private void MakeWordFont(Word.Font	wdFont, RpFont rpFont)
		{
			if (rpFont == null)
				rpFont = defaultFont;
			
			wdFont.Name = rpFont.FontName;
			wdFont.Size = (float)rpFont.SizePt;
			wdFont.Bold	= ((rpFont.Style & FontStyle.Bold) == FontStyle.Bold)		? intTrue : intFalse;
			wdFont.Italic	= ((rpFont.Style & FontStyle.Italic) == FontStyle.Italic)	? intTrue : intFalse;
			wdFont.Underline	= ((rpFont.Style & FontStyle.Underline) == FontStyle.Underline) ? Word.WdUnderline.wdUnderlineSingle : Word.WdUnderline.wdUnderlineNone;
		}

		/// <summary>
		/// Builds the page header as a borderless table: the first cell receives the clipboard
		/// content, an optional second row has the exact height HeaderDistance, and an optional
		/// second column holds the logo.
		/// </summary>
		private void RenderPageHeader(Reporting rep)
		{
			Word.HeaderFooter	wdHeader;
			Word.Range wdRange;

			wdHeader = oWordDoc.Sections.First.Headers.Item(Word.WdHeaderFooterIndex.wdHeaderFooterPrimary);
			wdRange	= wdHeader.Range;
			// With a template whose primary header already holds more than a single character, the
			// template's header is kept unchanged.
			if (templateFile != null && wdRange.End > wdRange.Start + 1)
				return;

			// The header paragraph is set to 1 point so the paragraph around the table takes
			// almost no height.
			wdHeader.Range.Font.Size = 1;

			object		oRange	= Word.WdDefaultTableBehavior.wdWord9TableBehavior;
			object		oAutofit= Word.WdAutoFitBehavior.wdAutoFitWindow;
			int numRows			= (rep.HeaderDistance > 0) ? 2 : 1;

			Word.Table	wdTable	= wdHeader.Range.Tables.Add(wdHeader.Range, numRows, (rep.PageHeaderLogo != null) ? 2 : 1, ref oRange, ref oAutofit);
			
		    RpBorder	rpBorder	= RpBorder.NoBorder;
			FormatCellBorders(wdTable.Borders.Item(Word.WdBorderType.wdBorderHorizontal), rpBorder);
			FormatCellBorders(wdTable.Borders.Item(Word.WdBorderType.wdBorderVertical), rpBorder);
			FormatCellBorders(wdTable.Borders.Item(Word.WdBorderType.wdBorderLeft), rpBorder);
			FormatCellBorders(wdTable.Borders.Item(Word.WdBorderType.wdBorderRight), rpBorder);
			FormatCellBorders(wdTable.Borders.Item(Word.WdBorderType.wdBorderTop), rpBorder);
			FormatCellBorders(wdTable.Borders.Item(Word.WdBorderType.wdBorderBottom), rpBorder);
			wdTable.Rows.LeftIndent	= 0;
			wdTable.TopPadding		= wdTable.BottomPadding = wdTable.LeftPadding = wdTable.RightPadding = 0;
			Word.Row wdRow			= wdTable.Rows.Item(1);
			Word.Cell wdCell		= null;

			wdCell			= wdRow.Cells.Item(1);
			// Pastes whatever the clipboard holds; RenderReport places the header text there as
			// RTF before the worker starts.
			wdCell.Range.Paste();

			if (numRows > 1)
			{
				wdRow			= wdTable.Rows.Item(2);
				wdRow.Height	= mmToPts(rep.HeaderDistance);
				wdRow.HeightRule = Word.WdRowHeightRule.wdRowHeightExactly;

				wdRow					= wdTable.Rows.Item(1);
			}
			wdTable.Rows.WrapAroundText				= intTrue;

			if (rep.PageHeaderLogo != null)
			{
				wdCell								= wdRow.Cells.Item(2);
				wdCell.Range.ParagraphFormat.SpaceAfter	= 0;
				float width, height;
				GetImageSize(rep.PageHeaderLogo, out width, out height);
				// The logo column gets the logo's width in points and the text column the rest of
				// the print width.
				wdTable.Columns.Item(1).Width = mmToPts(printWidth)-width;
				wdTable.Columns.Item(2).Width = width;
				FillContentInlineImage(rep.PageHeaderLogo, wdCell.Range, wdCell.Range.InlineShapes, out width, out height);
			}
			else
				wdTable.Columns.Item(1).Width = mmToPts(printWidth);
		}

		/// <summary>
		/// Inserts an image as an inline picture at range and returns its size in points. Images
		/// held in memory are first written to a temporary JPEG or PNG file, since AddPicture takes
		/// a file path; images given only by file name are read from that file.
		/// </summary>
		private void FillContentInlineImage(RpContentImage rci, Word.Range range, Word.InlineShapes shapes, out float width, out float height)
		{
			string	fileName;
			bool	tempFile;

			Image	image			= rci.Image;
			fileName				= rci.FileName;
			tempFile				= false;

			if (image == null && fileName == null)
				throw new EBaseException("RpContentImage: Image and FileName are missing");

			if (image == null)
			{
				image				= new Bitmap(fileName);
			}
			else
			{
				// A JPEG bitmap is saved as JPEG; every other image is saved as PNG.
				if (image is Bitmap && (image as Bitmap).RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
				{	// GDI+ braucht das einfach...
					fileName		= MakeTempFileName() + ".jpg";
					image.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
				else
				{	
					fileName		= MakeTempFileName() + ".png";
					image.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
				}
				tempFile			= true;
			}

			int		imgWidth		= image.Width;
			int		imgHeight		= image.Height;
			double	rciHeight		= rci.Height;
			double	rciWidth		= rci.Width;
			// The size type decides which side is derived: SizeType Width with 40 mm and an 800 by
			// 400 pixel image gives a height of 20 mm, so width and height become about 113.4 and
			// 56.7 points. A zero pixel size leaves both sides as given.
			if (rci.SizeType == RpImageSizeType.Height && imgHeight > 0)
				rciWidth		= rciHeight * imgWidth / imgHeight;
			if (rci.SizeType == RpImageSizeType.Width && imgWidth > 0)
				rciHeight		= rciWidth * imgHeight / imgWidth;

			width				= mmToPts(rciWidth);
			height				= mmToPts(rciHeight);

			object objLinkToFile= false;
			object objSavewithDoc=true;
			object fileLeft		= oWordApp.MillimetersToPoints(0);

			object objRange = range;
			Word.InlineShape inlineShape = shapes.AddPicture(fileName, ref objLinkToFile, ref objSavewithDoc, ref objRange);

			// Inside a table cell with fitToTableCell the picture is scaled to fit the cell while
			// keeping its aspect ratio, then centred both ways.
			if ((Boolean)range.get_Information(Word.WdInformation.wdWithInTable) && rci.fitToTableCell)
			{
				float rowCount	= range.Cells.Count;
				Word.Cell	wdCell	= range.Cells.Item(1);
				string cellText		= wdCell.Range.Text;
				float preferredCellWidth	= wdCell.PreferredWidth;
				float cellHeight			= wdCell.Height;

				if (width == 0 || height == 0 || cellHeight == 0)
				{
					inlineShape.Width	= width;
					inlineShape.Height	= height;
				}
				else if (preferredCellWidth/cellHeight >= width/height)
				{
					inlineShape.Width	= cellHeight * width/height;
					inlineShape.Height	= cellHeight;
				}
				else
				{
					inlineShape.Width	= preferredCellWidth;
					inlineShape.Height	= preferredCellWidth * height/width;
				}
				
				wdCell.Range.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphCenter;
				wdCell.VerticalAlignment = Word.WdCellVerticalAlignment.wdCellAlignVerticalCenter;
			}
			else
			{
				inlineShape.Width			= width;
				inlineShape.Height			= height;
			}

			// Only files written here are listed for deletion; a caller's own image file is left
			// alone.
			if (tempFile)
				tempFileList.Add(fileName);
		}

		/// <summary>
		/// Computes the same point size as FillContentInlineImage without inserting anything;
		/// RenderPageHeader uses it to size the logo column first.
		/// </summary>
		private void GetImageSize(RpContentImage rci, out float width, out float height)
		{
			Image	image			= rci.Image;
			string	fileName		= rci.FileName;

			if (image == null && fileName == null)
				throw new EBaseException("RpContentImage: Image and FileName are missing");

			if (image == null)
				image				= new Bitmap(fileName);

			int		imgWidth		= image.Width;
			int		imgHeight		= image.Height;
			double	rciHeight		= rci.Height;
			double	rciWidth		= rci.Width;
			if (rci.SizeType == RpImageSizeType.Height && imgHeight > 0)
				rciWidth			= rciHeight * imgWidth / imgHeight;
			if (rci.SizeType == RpImageSizeType.Width && imgWidth > 0)
				rciHeight			= rciWidth * imgHeight / imgWidth;

			width				= mmToPts(rciWidth);
			height				= mmToPts(rciHeight);
		}

		/// <summary>
		/// Returns a path in the application's temp folder such as img00001 without extension; the
		/// caller adds .jpg or .png.
		/// </summary>
		private string MakeTempFileName()
		{
			tempCt++;
			return Path.Combine(ZENTEFENApplicationBase.InstanceBase.FaD.TempDir, "img" + tempCt.ToString("D5"));
		}

		#region Destructor and Cleanup
		/// <summary>
		/// The finalizer runs Cleanup so temporary files are removed even when Cleanup was not
		/// called.
		/// </summary>
		~RenderEngineWord()
		{
			Cleanup();
		}
		/// <summary>
		/// Deletes every listed temporary file, ignoring files that cannot be deleted, then empties
		/// the list.
		/// </summary>
		public void Cleanup()
		{
			foreach (string file in tempFileList)
				try { File.Delete(file); } catch {}
			tempFileList.Clear();
		}
		#endregion
		/*=========================*/
		/*=========================*/

		#region Beratungsbericht-Ausgabe
		public void MergeConsultingReport(IWordReportSupplier supplier, Reporting reporting, List<WordReportModule> modules, 
												string docFile, string templateFile, 
												bool openWordApplication, bool showProgress)

		{
			if (bgwRunning)
			{
				MessageBox.Show(ELoc.Get("RenderEngineWord.already_active", "Word-Ausgabe bereits aktiv."));
				return;
			}

			string	errStr;
			if (!CreateWordDocument(templateFile, out errStr))
			{
				MessageBox.Show(ELoc.Get("RenderEngineWord.word_error_on_create", "Fehler beim Erzeugen des Word-Dokuments.\n\nVoraussetzung für die Word-Schnittstelle ist, dass Microsoft Word ab Release Word 2000 auf diesem PC installiert wurde.\n\n\nDetaillierte Fehlermeldung:") + " " + errStr,
						ELoc.Get("RenderEngineWord.word_error_title", "Fehler bei der Word-Ausgabe"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				return;
			}
			bgwRunning		= true;

			this.reporting	= reporting;
			this.templateFile = templateFile;
			this.docFile	= docFile;
			this.openWordApplication = openWordApplication;
			this.showProgress = showProgress;
			this.mergeModules = modules;
			this.wordReportSupplier = supplier;

			bgWorker						= new EBackgroundWorker();
			bgWorker.ShowStatusWindow		   = true;
			bgWorker.WorkerReportsProgress	   = showProgress;
			bgWorker.WorkerSupportsCancellation	= true;
			bgWorker.Title					= "Beratungsbericht erstellen";

			bgWorker.DoWork			+= new DoWorkEventHandler(DoWork_MergeConsultingReport);
			bgWorker.RunWorkerCompleted		+= new RunWorkerCompletedEventHandler(RenderWorker_Completed);

			bgWorker.RunWorkerAsyncAndShowDialog();
		}
		
		/*=========================*/
		public static object tokenRegExpression = @"\{ep[cst]:*\}";
		public static string tokenText		= "ept";
		public static string tokenSection	= "eps";
		public static string tokenCommand	= "epc";
		/*=========================*/

		bool FindConsultingReportToken(ref Word.Range rngSearch, string docName, 
										ref string prefix, ref string tokenName, ref string parameter, ref string pattern)
		{
			rngSearch.Find.ClearFormatting();

			// Find is read through reflection and Execute is given all fifteen arguments.
			bool found	=  ((Word.Find) rngSearch.GetType().InvokeMember("Find",System.Reflection.BindingFlags.GetProperty,null,rngSearch,new object[0])).Execute(ref tokenRegExpression, ref objTrue, ref objFalse,ref objTrue, ref objFalse, ref objFalse, ref objTrue, ref objFindStop, ref objFalse, ref objMissing, ref objMissing, ref objFalse, ref objFalse, ref objFalse, ref objFalse);

			if (found)			{
				pattern			= rngSearch.Text;
				pattern			= pattern.Substring(1, pattern.Length - 2);
				pattern			= pattern.Trim(); 
				string[] s		= pattern.Split(':'); 
				// A token with no colon inside throws with the module name.
				if (s.Length < 2) 
					throw new EBaseException("pattern invalid: <"+ pattern +">, TextModul: " + docName); 
				prefix			= s[0];
				tokenName		= s[1].Trim(); 
				parameter		= (s.Length > 2) ? s[2].Trim() : null;
			}
			return found;
		}


		/// <summary>
		/// Worker handler for the merge: prepares fonts and styles with the template's page layout,
		/// replaces tokens in the primary header and footer, then inserts every module in order and
		/// replaces its tokens. Cancellation or an error choice stops the loop; a cancelled run
		/// quits Word without saving.
		/// </summary>
		private void DoWork_MergeConsultingReport(object sender, DoWorkEventArgs e)
		{
			bool	saveDocFile	 = true;
			bool	terminateLoop= false;
			object	eTUnknown	 = -1; // wdCommentPage // to avoid uncatchable Exceptions of Word, we check e.Unit ourselves and retrieve the page number if required
			int moduleNo		 = 0;

			Init();
			InitDocument(reporting, false);
			DefineStyles();
			suppressInsertParagraphAfter = false;

			// zuerst die Kopfzeile durchsuchen, wenn schon Daten vorhanden sind - die muss dann schon im Template sein...
			// 1. HeaderText festlegen
			Word.Section wdSec		= oWordDoc.Sections.First;

			Word.Range	rngMergeHeader = wdSec.Headers.Item(Word.WdHeaderFooterIndex.wdHeaderFooterPrimary).Range;
			Word.Range	rngSearchHeader = rngMergeHeader.Duplicate;
			// No module is current while the header and footer tokens are resolved.
			wordReportSupplier.SetCurrentModule(null);
			while (FindAndProcessNextToken(ref saveDocFile, ref terminateLoop, ref eTUnknown,
											rngMergeHeader, "Kopfzeile", ref rngSearchHeader))
				;

			// 2. Footer festlegen
			Word.Range	rngMergeFooter	= wdSec.Footers.Item(Word.WdHeaderFooterIndex.wdHeaderFooterPrimary).Range;
			rngSearchHeader		= rngMergeFooter.Duplicate;
			while (FindAndProcessNextToken(ref saveDocFile, ref terminateLoop, ref eTUnknown,
											rngMergeFooter, "Kopfzeile", ref rngSearchHeader))
				;

			// The body is built from the start of the document.
			currRange	= oWordDoc.Range(ref objZero, ref objZero);

			// kurz eine kleine Tabelle rendern, um alle Dokument-Stile definiert zu haben
			RpItemTable rpTabelleZw	= new RpItemTable("", true, RpTableType.Fixed);
			rpTabelleZw.SetColumns(new RpTableColumn(100, ContentAlignment.TopLeft, RpSizeType.Percent));
			rpTabelleZw.AddRow("Dummy-Tabelle wg. Word-Bug");
			RenderTable(rpTabelleZw, false);

			// 3. gesamten Dokumenteninhalt 
                        // Der HeaderText wird eigentlich nicht benutzt. Will man das in Zukunft doch tun, muss man nach 
                        // der Textaustausch-Sequenz und vor dem Löschen die erste Tabelle im Dokument aus ihrer
                        // Numerierung rausnehmen. Ansonsten wird der erste Absatz im Text unverständlicherweise an die 
                        // erste Tabelle rangehängt.
                        
			oWordDoc.Tables.Item(1).Delete(); 

			//Laufvariable für den aktuellen Bearbeitungsmodul
			foreach (WordReportModule wrm in mergeModules)
			{
				// A cancellation seen here still lets this module be inserted; its token loop is
				// skipped and the outer loop stops after it.
				if ( bgWorker.CancellationPending) 
				{ 
					saveDocFile = false;
					terminateLoop		= true;
				}

				wordReportSupplier.SetCurrentModule(wrm);
				// tmpRange starts at the insertion point and is stretched to the story end after
				// the insert, so it covers exactly the newly inserted module when nothing follows
				// it.
				Word.Range tmpRange=currRange.Duplicate; 

				currRange.InsertFile(wrm.DocPath, ref objMissing, ref objFalse, ref objFalse, ref objFalse);
				Word.Range wdRstory=oWordDoc.StoryRanges.Item(Word.WdStoryType.wdMainTextStory);
				tmpRange.End=wdRstory.End;

				//lokaler Replace in currRange 
				string modulename = Path.GetFileName(wrm.DocPath);
				Word.Range rngSearch		= tmpRange.Duplicate;
				bool didSomething = true;
				int loopCt = 0;
				while (didSomething && !terminateLoop)
				{
					didSomething = FindAndProcessNextToken(
						ref saveDocFile, ref terminateLoop, ref eTUnknown,
						tmpRange, modulename, ref rngSearch);
					if (didSomething)
					{
						// Progress mixes finished modules with the token share of the current one:
						// module 1 of 4 with 5 of 10 tokens gives (1 + 0.5) * 100 / 4 = 37.5,
						// reported as 37. The value is held between 0 and 100.
						double progress = ((wrm.NumTokens != 0) ? ((double)loopCt / (double)wrm.NumTokens) : 0);
						double percentComplete = ((double)moduleNo + progress) * 100 / mergeModules.Count;
						percentComplete = Math.Min(100, percentComplete);
						percentComplete = Math.Max(0, percentComplete);
						bgWorker.ReportProgress((int)percentComplete);
					}
					loopCt++;
					if ( bgWorker.CancellationPending) 
					{ 
						saveDocFile = false;
						terminateLoop		= true;
					}
				}

				// The cursor moves to the end of the main text so the next module is appended
				// after everything inserted so far.
				currRange				= oWordDoc.StoryRanges.Item(Word.WdStoryType.wdMainTextStory);
				currRange.Collapse(ref objCollapseEnd);

				moduleNo ++;
				if (terminateLoop)
					break;
			}

			HeadlinesFixForWord2010();

			// Tables of contents are updated before saving so their entries and page numbers
			// reflect the merged text; TablesOfContents is 1-based.
			if (saveDocFile)
			{
				// Update table of contents fields.
                                int nfields = oWordDoc.TablesOfContents.Count;
                                for (int i = 1; i <= nfields; i++)
                                    oWordDoc.TablesOfContents.Item(i).Update();

				SaveWordDocument(docFile, openWordApplication);
			}
			else
				CloseWordApp();

			// Temporary image files are deleted at the end of the run in both cases.
			Cleanup();
		}

		private void HeadlinesFixForWord2010()
		{
			// Applies only from Word major version 14 on.
			if (wordVersion >= 14)
			{
				ReAssignStyleInDocumentForWord2010("Überschrift 1");
				ReAssignStyleInDocumentForWord2010("Überschrift 2");
				ReAssignStyleInDocumentForWord2010("Überschrift 3");
			}
		}

		/// <summary>
		/// Finds the next token in rngSearch and handles it by prefix: ept replaces it with
		/// supplier text, eps replaces it with rendered items, epc handles start and end of
		/// conditional text. Returns whether a token was found, which drives the callers' loops.
		/// </summary>
		private bool FindAndProcessNextToken(ref bool saveDocFile, ref bool terminateLoop, ref object moveViewToPage,
											Word.Range rngInsertFile, string moduleName, ref Word.Range rngSearch)
		{
			string prefix		= null;
			string tokenName	= null;
			string parameter	= null;
			string pattern		= null;

			bool found			= FindConsultingReportToken(ref rngSearch, moduleName, 
											ref prefix, ref tokenName, ref parameter, ref pattern);
			if (found)
			{
				if (prefix == RenderEngineWord.tokenText)
				{
					try
					{
						// A supplier exception goes to HandleExceptionInProcessNextToken, which
						// may clear the token, stop the run or rethrow.
						string text	= wordReportSupplier.GetText(tokenName, parameter);
						rngSearch.Text	= text;
					}
					catch (Exception e) 
					{ 
						HandleExceptionInProcessNextToken(e, ref saveDocFile, ref terminateLoop, ref moveViewToPage, moduleName, rngSearch, pattern); 
					}
				}
				else if (prefix == RenderEngineWord.tokenSection)
				{
					List<RpItemBase> items = null;
					try
					{
						items = wordReportSupplier.GetItems(tokenName, parameter, ref suppressInsertParagraphAfter); 
					}
					catch (Exception e) 
					{ 
						HandleExceptionInProcessNextToken(e, ref saveDocFile, ref terminateLoop, ref moveViewToPage, moduleName, rngSearch, pattern); 
					}
					if (items != null)
					{
						// The token's range becomes currRange, is passed to Delete and collapsed
						// to its end, and every returned item renders from that point on.
						currRange				= rngSearch.Duplicate;
						currRange.Delete(ref objCharacterUnit, ref objZero);
						currRange.Collapse(ref objCollapseEnd);
						
						foreach (RpItemBase item in items)
						{
							RenderRpItem(item);
						}
					}
				}
				else if (prefix == RenderEngineWord.tokenCommand)
				{
					bool found2		= false;
					switch (tokenName)
					{
						// The token is cleared first. When the supplier says the text is to be
						// suppressed, everything from here through the matching
						// {epc:end:parameter} token is removed; otherwise the text stays and its
						// end token is cleared later by the end case. Example:
						// "{epc:start:X}Opt{epc:end:X}" leaves "Opt" or nothing.
						case "start":
							try
							{
								found2 = wordReportSupplier.SuppressConditionalText(tokenName, parameter);
								rngSearch.Text	= "";
							}
							catch (Exception e) 
							{ 
								HandleExceptionInProcessNextToken(e, ref saveDocFile, ref terminateLoop, ref moveViewToPage, moduleName, rngSearch, pattern); 
							}
							if (found2)
							{
								Word.Range rngCmdStart	= rngSearch.Duplicate;
								Word.Range rngSearch2		= rngSearch.Duplicate;
								rngSearch2.Start		= rngSearch.End;
								// The search for the end token is limited to the rest of the
								// current module or header range.
								rngSearch2.End		= rngInsertFile.End;
								Word.Find	objFindWd2	= (Word.Find) rngSearch.GetType().InvokeMember("Find",System.Reflection.BindingFlags.GetProperty,null,rngSearch2,new object[0]);
								object end		= @"\{" + tokenCommand + ":end:" + parameter + @"\}";

								// A missing end token is reported like an invalid token and the
								// start token is cleared.
								if (!objFindWd2.Execute(ref end, ref objTrue, ref objFalse,ref objTrue, ref objFalse, ref objFalse, ref objTrue, ref objFindStop, ref objFalse, ref objMissing, ref objMissing, ref objFalse, ref objFalse, ref objFalse, ref objFalse))
								{
									HandleExceptionInProcessNextToken(
										new InvalidTokenException(tokenName, "Kommando-Platzhalter für das Ende des optionalen Textabschnitts fehlt", false),
										ref saveDocFile, ref terminateLoop, ref moveViewToPage, moduleName, rngSearch, pattern); 
									rngSearch.Text = "";
								}
								else
								{
									rngCmdStart.End = rngSearch2.End;
									rngCmdStart.Text = "";
									rngCmdStart.Collapse(ref this.objCollapseEnd);
									rngSearch.Start = rngCmdStart.End;
									// further search starts after opening "{eps:SecOption_Start|SecOption_End:}"
								}
							}
							break;
						case "end":
							rngSearch.Text = "";
							break;
						default:
							HandleExceptionInProcessNextToken(
								new InvalidTokenException(tokenName, "Unbekannter Kommando-Platzhalter", false),
								ref saveDocFile, ref terminateLoop, ref moveViewToPage, moduleName, rngSearch, pattern); 
							break;
					}
				}
				else
					throw new EBaseException("prefix invalid: <" + pattern + ">, TextModule:" + moduleName);

				// Search resumes right after the handled token.
				rngSearch.Start		= rngSearch.End; 
				// da ja das Inhaltsverzeichnis kommen kann und dafür evtl. ein Seitenumbruch eintritt, muss das Ende immer auf
				// das Ende des Headertexts bzw. evtl. logischerweise auf ein anderes Ende gesetzt werden
				rngSearch.End	= rngInsertFile.End;
			}
			return found;
		}

		/// <summary>
		/// Handles errors from token processing. For an InvalidTokenException the user chooses,
		/// unless the exception suppresses the dialog, which counts as choice 1: 1 clears the token
		/// and continues, 2 stops without saving, 3 selects the token and stops the loop. Parameter
		/// errors show a message and stop without saving; other exceptions are rethrown.
		/// </summary>
		private void HandleExceptionInProcessNextToken(Exception except, 
													ref bool saveDocFile, ref bool terminateLoop, ref object moveViewToPage,
													string moduleName, Word.Range rngSearch, string pattern)
		{
			if (except is InvalidTokenException)
			{
				InvalidTokenException ite	= except as InvalidTokenException;
				string msg = string.Format(
					"Fehler im Textmodul '{0}': \n\n{1}: {2}", 
					moduleName, ite.msg, pattern);
				int ret = ite.suppressDialog 
					? 1 
					: (int)ZENTEFEN.Update.DlgQuestion.ShowWindow(msg + "\n\n", ELoc.Get("RenderEngineWord.error_title_consulting_report", "Fehler beim Beratungsbericht"), 
					new ESelectChoice[] 
						{ 
							new ESelectChoice(1, ELoc.Get("RenderEngineWord.choice_continue", "      Fortfahren       ")),
							new ESelectChoice(2, ELoc.Get("RenderEngineWord.choice_cancel", "      Abbrechen        ")),
							new ESelectChoice(3, ELoc.Get("RenderEngineWord.choice_display", " Anzeigen des Fehlers  "))
						});
				if (ret == 1)
				{
					string origText	= rngSearch.Text;
					rngSearch.Text	= "";
				}
				else if (ret == 2)
				{
					saveDocFile		= false;
					terminateLoop		= true;
				}
				else if (ret == 3)
				{
					// With choice 3 saveDocFile keeps its value, so the run still goes through the
					// save step with the faulty token selected and the view set to a full page.
					rngSearch.Select();
					terminateLoop		= true;
					oWordDoc.ActiveWindow.View.Zoom.PageFit =Word.WdPageFit.wdPageFitFullPage;
				}
			}
			else if (except is InvalidReportParameterException)
			{
				InvalidReportParameterException repex	= except as InvalidReportParameterException;
				string moduleID						= repex.wordReportModule == null ?
															ELoc.Get("RenderEngineWord.error", "Fehler:") : ELoc.Get("RenderEngineWord.error_in_module", "Fehler in Textmodul:") + " " + Path.GetFileName(repex.wordReportModule.DocPath);
				MessageBox.Show(moduleID + "\n\n" + repex.Message + "\n\n" + ELoc.Get("RenderEngineWord.please_correct_module_parameter", "Bitte korrigieren Sie die Parameter für dieses Textmodul"));
				saveDocFile		= false;
				terminateLoop		= true;
			}
			else
				throw except;
		}
		/*=========================*/
		/*=========================*/
		public List<string[]> FetchConsultingReportTokens(string docFile, out int numTokens)
		{
			string errStr;
			numTokens = 0;
			bool errorOnOpen;
			if (!OpenWordDocument(docFile, out errStr, true,false, out errorOnOpen))
			{
				MessageBox.Show(ELoc.Get("RenderEngineWord.word_error_on_create", "Fehler beim Erzeugen des Word-Dokuments.\n\nVoraussetzung für die Word-Schnittstelle ist, dass Microsoft Word ab Release Word 2000 auf diesem PC installiert wurde.\n\n\nDetaillierte Fehlermeldung:") + " " + errStr,
						ELoc.Get("RenderEngineWord.word_error_title", "Fehler bei der Word-Ausgabe"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
				return null;
			}


			List<string[]> tokenList = new List<string[]>();

			currRange				= oWordDoc.Content;
			Word.Range rngSearch		= currRange.Duplicate;

			bool found	= true;
			string modulename	= Path.GetFileName(docFile);
			while (found)
			{
				string prefix			= null;
				string tokenName		= null;
				string parameter		= null;
				string pattern			= null;

				found			= FindConsultingReportToken(ref rngSearch, modulename, 
																ref prefix, ref tokenName, ref parameter, ref pattern);
				if (found)
				{
					string[] token		= new string[] { prefix, tokenName, parameter };
					tokenList.Add(token);	
					numTokens++;
				}
			}
			CloseWordDoc();
			return tokenList;
		}
		#endregion

		#region CloseWordDoc, CloseWordApp

		/// <summary>
		/// Closes the document without saving and ignores any error, so it can also be called when
		/// no document is open.
		/// </summary>
		private void CloseWordDoc()
		{
			try
			{
				oWordDoc.Close(ref objDoNotSave, ref objMissing, ref objMissing);
			}
			catch (Exception) { }	
			oWordDoc = null;
		}

		/// <summary>
		/// Closes the document, then quits Word without saving; errors are ignored and both
		/// references end up null.
		/// </summary>
		public void CloseWordApp()
		{
			CloseWordDoc();
			try 
			{ 
				if (oWordApp != null && oWordApp.Application != null)
					oWordApp.Application.Quit(ref objDoNotSave, ref objMissing, ref objMissing); 
			} 
			catch (Exception) { }
			oWordApp = null;
		}
		#endregion

		#region RegisterWordTypeLib
		/// <summary>
		/// Static flag set before the attempt, so registration is tried at most once per process
		/// even when it fails.
		/// </summary>
		private static bool doneRegisterWordTypeLib = false;
		private bool RegisterWordTypeLib()
		{
			if (doneRegisterWordTypeLib)
				return true;
			try
			{
				doneRegisterWordTypeLib = true;
						// Word before version 10 uses Msword9.olb and later versions Msword.olb,
						// both taken from Word's install folder.
						string olbName = Path.Combine(oWordApp.Path, wordVersion < 10 ? @"Msword9.olb" : @"Msword.olb" );
						IntPtr pTypeLib = new IntPtr(0);
						int retCode = LoadTypeLib(olbName, ref pTypeLib);
						int lastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
						// Registration is attempted only when loading the type library returned 0;
						// any other result, and a nonzero Win32 error after registering, return
						// false.
						if (retCode == 0)
						{
							RegisterTypeLib(pTypeLib, olbName, null);
							if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 0)
								return false;
						}
						else 
							return false;
			}
			catch (Exception) { return false; }
			return true;
		}
		#endregion
	}
}
