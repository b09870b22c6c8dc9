/*
 * Renders a report's table items into an Excel workbook through COM interop on a background
 * worker, then saves it and either shows or quits Excel. RenderExcelReport starts Excel through
 * CreateExcelDocument, stores its arguments in fields and launches the worker, whose DoWork
 * handler calls InitDocument and then RenderTable for each exportable table. RenderTable reuses
 * the workbook's initial sheets before adding new ones and writes every cell through
 * FillContentText, which parses pipe-delimited inline formatting, applies per-character fonts and
 * turns numeric text into formatted numbers. Afterwards leftover sheets are hidden, and
 * SaveExcelDocument saves the file, or Excel is closed if the run was cancelled. The bgwRunning
 * flag blocks a second run until the completion handler clears it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using Excel = Microsoft.Office.Interop.Excel;

/*******************************************************************************************************
 * Types of inline formatting inside text:
 * Render adds |N...|N around text where it's determined that we don't want special formating
 *
 * General Form:
 * text|x whatever|n more text
 * where x can be N,B,U,I,H,D
 *
 * if x is N, you can pass in text that presumably should be formatted for super/sub script
 * but you want the text to show up exactly how it's set to be (mulitple new lines)
 * Design will always add |N to the beginning of the text if it see !ï¿½!
 ********************************/
namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Holds one Excel application and workbook at a time in fields, so a render, a save and a
    /// later ShowExcelApplication or CloseExcelApp all act on the same instance.
    /// </summary>
    public class RenderEngineExcel
    {
        // Render State
        private Dictionary<string, object> sheetNameDict = new Dictionary<string, object>();
        private object objZero = 0;
        private object objMinusOne = -1;
        private object objMinusTwo = -3;
        private object objOne = 0;
        private object objFalse = 0;
        private object objTrue = -1;
        /// <summary>
        /// Passed wherever an optional COM parameter should keep Excel's default.
        /// </summary>
        private object objMissing = Missing.Value;
        /// <summary>
        /// Font name and size applied to plain cells and to every inline chunk that is not switched
        /// to the Symbol font.
        /// </summary>
        private string defFontName = "Arial";   // Technical Standard
        private int defFontSize = 10;   // Technical Standard

        // Internal Variables
        private Reporting reporting;
        /// <summary>
        /// These four fields carry RenderExcelReport's arguments to DoWork_OutputFromReporting,
        /// which runs later on the worker and has no other way to reach them.
        /// </summary>
        private string xlsFile;
        private bool openExcelApplication;
        private bool showProgress;
        /// <summary>
        /// Set only after Excel has started and cleared in RenderWorker_Completed; while it is set,
        /// RenderExcelReport refuses to start.
        /// </summary>
        private bool bgwRunning = false;
        private EBackgroundWorker bgWorker;
        private Excel.ApplicationClass oExcelApp = null;
        private Excel.Workbook oWorkbook = null;
        private int excelVersion;
        /// <summary>
        /// Number of sheets the workbook holds after creation and trimming; RenderTable fills these
        /// before adding sheets, and any beyond createdSheets are hidden at the end.
        /// </summary>
        private int initialSheets;
        /// <summary>
        /// Count of sheets used so far in the current render; reset by InitDocument.
        /// </summary>
        private int createdSheets;
        private NumberFormatInfo nfi;

        // Mapping of unicode character to symbol font
        private static Dictionary<string, int> unicodeMap;

        #region HAlignment, VAlignment

        /// <summary>
        /// Get the Excel HAlignment from the CE Alignment.
        /// </summary>
        /// <param name="a">Alignment</param>
        /// <returns>Excel.XlHAlign</returns>
        private Excel.XlHAlign GetHAlignment(System.Drawing.ContentAlignment a)
        {
            // Only the horizontal part of the alignment is used: each Left, Center or Right
            // variant maps to the matching Excel value, and anything else falls back to left.
            switch (a)
            {
                case System.Drawing.ContentAlignment.TopLeft:
                case System.Drawing.ContentAlignment.MiddleLeft:
                case System.Drawing.ContentAlignment.BottomLeft:
                    return Excel.XlHAlign.xlHAlignLeft;
                case System.Drawing.ContentAlignment.TopCenter:
                case System.Drawing.ContentAlignment.MiddleCenter:
                case System.Drawing.ContentAlignment.BottomCenter:
                    return Excel.XlHAlign.xlHAlignCenter;
                case System.Drawing.ContentAlignment.TopRight:
                case System.Drawing.ContentAlignment.MiddleRight:
                case System.Drawing.ContentAlignment.BottomRight:
                    return Excel.XlHAlign.xlHAlignRight;
                default:
                    return Excel.XlHAlign.xlHAlignLeft;
            }
        }

        /// <summary>
        /// Get the Excel VAlignment from the CE Alignment.
        /// </summary>
        /// <param name="a">Alignment</param>
        /// <returns>Excel.XlVAlign</returns>
        private Excel.XlVAlign GetVAlignment(System.Drawing.ContentAlignment a)
        {
            // Only the vertical part is used: Top, Middle and Bottom rows map to top, center and
            // bottom, with top as the fallback.
            switch (a)
            {
                case System.Drawing.ContentAlignment.TopLeft:
                case System.Drawing.ContentAlignment.TopCenter:
                case System.Drawing.ContentAlignment.TopRight:
                    return Excel.XlVAlign.xlVAlignTop;
                case System.Drawing.ContentAlignment.MiddleLeft:
                case System.Drawing.ContentAlignment.MiddleCenter:
                case System.Drawing.ContentAlignment.MiddleRight:
                    return Excel.XlVAlign.xlVAlignCenter;
                case System.Drawing.ContentAlignment.BottomLeft:
                case System.Drawing.ContentAlignment.BottomCenter:
                case System.Drawing.ContentAlignment.BottomRight:
                    return Excel.XlVAlign.xlVAlignBottom;
                default:
                    return Excel.XlVAlign.xlVAlignTop;
            }
        }

        #endregion

        #region Render Begin and Open Excel Application

        /// <summary>
        /// Returns false with a message in errStr when Excel cannot start, is older than major
        /// version 9, or the workbook cannot be created. On success, oExcelApp, oWorkbook,
        /// excelVersion and initialSheets are set.
        /// </summary>
        private bool CreateExcelDocument(out string errStr)
        {
            errStr = "";
            try
            {
                oExcelApp = new Excel.ApplicationClass();
                // The major version is the text before the first dot, so a version string of
                // "16.0" gives 16; a string that is not numeric makes Int32.Parse throw, which the
                // catch reports as a start failure.
                string ver =  oExcelApp.Version;
                String[] verMajorMinor = ver.Split('.');
                excelVersion = Int32.Parse( verMajorMinor[0]);
            } catch (Exception e)
            {
                errStr = "Microsoft Excel kann nicht gestartet werden.\nError:" + e.Message;
                return false;
            }

            // Version-Check
            if (excelVersion < 9)
            {
                errStr = "Falsche Version von Microsoft Excel gefunden:" + excelVersion;
                return false;
            }


            try
            {
                // Adds a new default workbook; the number of sheets it starts with depends on the
                // Excel settings.
                oWorkbook = (Excel.Workbook)oExcelApp.Workbooks.Add(objMissing);
                initialSheets = oWorkbook.Worksheets.Count;

                // for versions after Excel 2000 the default sheets are deleted
                // (all but one), because otherwise new sheets cannot be added.
                if (excelVersion > 9)
                {
                    // Always deletes sheet 1, once per sheet beyond the first, so three default
                    // sheets take two deletions and leave one.
                    for (int s = 1; s < initialSheets; s++)
                    {
                        Excel.Worksheet ws = (Excel.Worksheet)oWorkbook.Worksheets[1];
                        ws.Delete();
                    }
                    initialSheets = oWorkbook.Worksheets.Count;
                }
            }
            catch (Exception e)
            {
                errStr = "Das Excel-Dokument kann nicht erzeugt werden.\nError:" + e.Message;
                return false;
            }

            if (oWorkbook == null)
            {
                throw new EBaseException("Das Dokument kann nicht generiert werden.");
            }
            // Alerts and screen updates stay off for the whole render and save, so Excel shows no
            // dialogs, such as an overwrite prompt from SaveAs. ShowExcelApplication turns them
            // back on.
            oExcelApp.DisplayAlerts = false;
            oExcelApp.ScreenUpdating = false;
            return true;
        }

        /// <summary>
        /// Render the report into an Excel-Sheet.
        /// </summary>
        /// <param name="reporting">Report object of the CrystalEngine.Design-Library</param>
        /// <param name="xlsFile">Filename of the excel-file</param>
        /// <param name="openExcelApplication">if true, Excel will be opened after rendering</param>
        /// <param name="showProgress">if true, the background worker reports progress</param>
        public void RenderExcelReport(
            Reporting reporting,
            string xlsFile,
            bool openExcelApplication,
            bool showProgress)
        {
            // Guards against a second render on this instance while the worker from the first one
            // is still active.
            if (bgwRunning)
            {
                System.Windows.Forms.MessageBox.Show("Excel-Ausgabe bereits aktiv.");
                return;
            }

            string errMsg;
            if (!CreateExcelDocument(out errMsg))
            {
                System.Windows.Forms.MessageBox.Show(
                   "Fehler beim Erzeugen des Excel-Dokuments.\n\n" +
                   "Voraussetzung für die Excel-Schnittstelle ist, dass " +
                   "Microsoft Excel ab Release Excel 2000 auf diesem PC installiert wurde.\n\n\n" +
                   "Detaillierte Fehlermeldung: " + errMsg,
                   "Fehler bei der Excel-Ausgabe",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Only now is the run considered active, so a failed Excel start leaves the engine
            // free for another attempt.
            bgwRunning = true;
            this.reporting = reporting;
            this.xlsFile = xlsFile;
            this.openExcelApplication = openExcelApplication;
            this.showProgress = showProgress;

            // Cancellation is enabled because DoWork checks CancellationPending between tables and
            // closes Excel instead of saving when it is set.
            bgWorker = new EBackgroundWorker();
            bgWorker.ShowStatusWindow = true;
            bgWorker.WorkerReportsProgress = showProgress;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.Title = "Excel-Ausgabe";
            // DoWork renders and saves, and the completion handler reports any error and releases
            // the bgwRunning guard.
            bgWorker.DoWork += new DoWorkEventHandler(DoWork_OutputFromReporting);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RenderWorker_Completed);
            bgWorker.RunWorkerAsyncAndShowDialog();
        }

        private void RenderWorker_Completed(
            object sender,
            RunWorkerCompletedEventArgs e)
        {
            // Shows the error carried by the completion arguments, if any; bgwRunning is cleared
            // either way so that a new render can start.
            if (e.Error != null)
                System.Windows.Forms.MessageBox.Show("Fehler bei der Excel-Ausgabe:\n\n" + e.Error.Message);
            bgwRunning = false;
        }

        private void DoWork_OutputFromReporting(object sender,
            DoWorkEventArgs e)
        {
            // numItems counts every item flagged as exportable, although only tables are rendered,
            // so progress is measured against that count; with no exportable items, no progress is
            // reported.
            int numItems = 0;
            int n = 0;

            InitDocument(reporting);
            // Must run after InitDocument, which resets the sheet counter, clears the used sheet
            // names and builds the Unicode map that FillContentText relies on.
            foreach (RpItemBase i in reporting.Items)
            {
                if (i.CanBeExcelExported) numItems++;
            }

            // Cancellation is checked before each item, so the table being rendered when cancel is
            // requested is still finished.
            foreach (RpItemBase rpItem in reporting.Items)
            {
                if (bgWorker.CancellationPending)
                    break;
                
                if (rpItem.CanBeExcelExported)
                {
                    if (rpItem is RpItemTable)
                    {
                        RenderTable(rpItem as RpItemTable);
                        // Progress is reported before n is incremented, so the first table reports
                        // 0 and the last reports (numItems-1)*100/numItems.
                        if (bgWorker.WorkerReportsProgress)
                            bgWorker.ReportProgress(n * 100 / numItems);
                        n++;
                    }
                }
            }

            // set all unused sheets to invisible
            for (int s = createdSheets; s < initialSheets; s++)
            {
                // Sheets are 1-based in Excel, so index s+1 addresses the first sheet left unused
                // by RenderTable. A failure to hide one is ignored.
                Excel.Worksheet ws = (Excel.Worksheet)oWorkbook.Worksheets[s + 1];
                try { ws.Visible = Excel.XlSheetVisibility.xlSheetHidden; } catch (Exception) { }
            }

            // After a cancel nothing is saved: CloseExcelApp closes the workbook without saving
            // changes and quits Excel.
            if (!bgWorker.CancellationPending)
                SaveExcelDocument(xlsFile, openExcelApplication);
            else
                CloseExcelApp();

            Cleanup();
        }

        private void SaveExcelDocument(string xlsFile, bool openExcelApplication)
        {
            // Repeats SaveAs until it succeeds or the user picks Cancel in the retry dialog; Retry
            // simply loops and tries again.
            bool again = true;
            while (again)
            {
                object file = xlsFile;
                try
                {
                    // The file is saved with exclusive access, and every other option keeps
                    // Excel's default.
                    oWorkbook.SaveAs(
                    file,
                    objMissing,
                    objMissing,
                    objMissing,
                    objMissing,
                    objMissing,
                    Excel.XlSaveAsAccessMode.xlExclusive,
                    objMissing,
                    objMissing,
                    objMissing,
                    objMissing);
                    again = false;
                }
                catch
                {
                    // On Cancel the workbook is closed without saving, Excel is quit, and the
                    // method returns without ever showing Excel.
                    if (System.Windows.Forms.MessageBox.Show(
                        "Die Excel-Datei:  " + xlsFile + "\n" +
                        "kann nicht gespeichert werden.\n\n" +
                        "Bitte prüfen Sie, ob die Datei noch geöffnet ist.",
                        "Fehler beim Speichern",
                        System.Windows.Forms.MessageBoxButtons.RetryCancel,
                        System.Windows.Forms.MessageBoxIcon.Hand
                        ) == DialogResult.Cancel)
                    {
                        CloseWorkbook();
                        CloseExcelApp();
                        return;
                    }
                }
            }

            // After a successful save, Excel either becomes visible with the workbook still open,
            // or it is quit.
            if (openExcelApplication)
                ShowExcelApplication(xlsFile);
            else
                CloseExcelApp();
        }

        /// <summary>
        /// After the reporting was rendered via RenderExcelReport(..) this method can
        /// be used to open Excel and show the newly generated excel document.
        /// </summary>
        public void ShowExcelApplication(object xlsFile)
        {
            // Activates the first sheet so Excel opens on it; errors from Select are ignored.
            if (oWorkbook.Worksheets.Count > 0)
            {
                try { oWorkbook.Worksheets.Select(1); } catch (Exception) { }
            }

            // Reverses the settings made in CreateExcelDocument before handing Excel to the user;
            // the application and workbook references are kept.
            oExcelApp.DisplayAlerts = true;
            oExcelApp.ScreenUpdating = true;
            oExcelApp.Visible = true;
        }

        #endregion

        #region  Render Table


        private void RenderTable(RpItemTable rpTable)
        {
            // A suppressed, empty or column-less table consumes no sheet, so createdSheets only
            // counts tables that are actually written.
            if (rpTable.suppressInExcel) return;

            int numRows = rpTable.RowCount;
            int numColumns = rpTable.Columns.Count;

            // The table's column list defines the sheet's columns; cells beyond its count are
            // never written.
            if (numColumns <= 0 || numRows <= 0) return;

            // Per-column widths for the sheet; any columns without a definition get the default
            // from GetColumnWidths.
            float[] colWidthInches = GetColumnWidths(rpTable.Columns, numColumns);

            int before = oWorkbook.Worksheets.Count;

            // Reuses the next sheet from the workbook's initial set while any remain; otherwise a
            // new worksheet is added after the current last sheet.
            Excel.Worksheet ws = createdSheets < initialSheets ?
                (Excel.Worksheet)oWorkbook.Worksheets[createdSheets + 1] :
                (Excel.Worksheet)oWorkbook.Worksheets.Add(
                    objMissing, oWorkbook.Worksheets[before], 1, Excel.XlSheetType.xlWorksheet);
            // Counting here, before the name is set, keeps the sheet index in step even if naming
            // fails.
            createdSheets++ ;

            // set Name
            try { ws.Name = MakeSheetName(rpTable); } catch (Exception) { }

            // set column width
            for (int c = 0; c < numColumns; c++)
            {
                (ws.Cells[1, c + 1] as Excel.Range).ColumnWidth = (float)colWidthInches[c];
            }

            // Tables
            for (int iRow = 0; iRow < numRows; iRow++)
            {
                // A row with its own column list overrides the alignment source for its cells; the
                // column widths have already been set by this point.
                RpTableRow rpRow = rpTable[iRow];
                if (rpRow.Columns != null) colWidthInches = GetColumnWidths(rpRow.Columns, numColumns);

                // lastRow limits the number of cells read from the row. Each column span shrinks
                // it, so cell index c counts cells while excelCol counts sheet columns.
                int lastRow = numColumns;
                int excelCol = 0;
                // Example with four columns and a first cell spanning 3: colSpan becomes 3 and
                // lastRow 2. Cell 0 fills columns 1 to 3 merged, cell 1 fills column 4, and the
                // loop then ends.
                for (int c = 0; c < lastRow; c++)
                {
                    // A missing cell in a short row is written as empty text using the column's
                    // alignment.
                    RpTableCell rpCell = rpRow.CellCount > c ? rpRow[c] : null;
                    int colSpan = 1;
                    if (rpCell != null && rpCell.ColSpan > 1)
                    {
                        // A span is clamped to the columns remaining after index c, so a span of
                        // 10 in a 4-column table at c=1 becomes 3.
                        colSpan = Math.Min(rpCell.ColSpan, numColumns - c);
                        lastRow -= (colSpan - 1);
                    }
                    // Takes the row's own column definition when it has one at this index, and
                    // otherwise the table's column definition.
                    RpTableColumn tableCol =
                        rpRow.Columns != null && rpRow.Columns.Count > c ? rpRow.Columns[c] : rpTable.Columns[c];

                    // Plain and rotated text share one path; rotated text only adds the 90-degree
                    // orientation below.
                    if (rpCell == null || rpCell.Content is RpContentText || rpCell.Content is RpContentRotatedText)
                    {
                        RpContentText rpContentText = null;
                        bool rotate = false;
                        if (rpCell == null)
                            rpContentText = new RpContentText("", false);
                        else if (rpCell.Content is RpContentText)
                            rpContentText = rpCell.Content as RpContentText;
                        else if (rpCell.Content is RpContentRotatedText)
                        {
                            rpContentText = (rpCell.Content as RpContentRotatedText).text;
                            rotate = true;
                        }

                        Excel.Range range = (Excel.Range)ws.Cells.Item[iRow + 1, excelCol + 1];

                        // A cell is written bold when its row is one of the first NumHeaderRow
                        // rows or its cell index is below NumHeaderCol.
                        FillContentText(rpContentText, range, iRow < rpTable.NumHeaderRow || c < rpTable.NumHeaderCol);

                        // A real cell uses its own style's alignment; a placeholder for a missing
                        // cell uses the column's alignment.
                        System.Drawing.ContentAlignment cellAlign = rpCell == null ? tableCol.Alignment : rpCell.Style.Alignment;
                        range.HorizontalAlignment = GetHAlignment(cellAlign);
                        range.VerticalAlignment = GetVAlignment(cellAlign);
                        if (rotate)
                            range.Orientation = 90;
                        // Merges the written cell with the cells to its right so the text covers
                        // the full span.
                        if (colSpan > 1)
                        {
                            Excel.Range topRight = (Excel.Range)ws.Cells.Item[iRow + 1, excelCol + colSpan];
                            ws.Cells.Range[range, topRight].Merge(objFalse);
                        }
                    }
                    else if (rpCell.Content is RpContentColorBar)
                    {
                        // A color bar is exported only as its label text, formatted with
                        // LabelFormat; without a format the cell is left empty, but it still
                        // advances excelCol by its span.
                        RpContentColorBar cellContent = rpCell.Content as RpContentColorBar;
                        if (cellContent.LabelFormat != null)
                        {
                            // The formatted value passes through FillContentText as plain text, so
                            // a numeric label gets the same number conversion as any other cell.
                            RpContentText rpContentText = new RpContentText(cellContent.Value.ToString(cellContent.LabelFormat), false);
                            Excel.Range range = (Excel.Range)ws.Cells[iRow + 1, excelCol + 1];

                            FillContentText(rpContentText, range, iRow < rpTable.NumHeaderRow || c < rpTable.NumHeaderCol);

                            System.Drawing.ContentAlignment cellAlign = rpCell.Style.Alignment;
                            range.HorizontalAlignment = GetHAlignment(cellAlign);
                            range.VerticalAlignment = GetVAlignment(cellAlign);
                        }
                    }
                    else
                        throw new EBaseException("RenderEngineExcel.RenderTable: unsupported item type:" + rpCell.Content.GetType());
                    // Moves past every sheet column this cell covered, including the merged ones.
                    excelCol += colSpan;
                }
            }
        }
        #endregion

        /// <summary>
        /// make sheet name valid: remove all chars which are not allowed: : / \ ? * [ ]
        /// and no longer than 31 chars.
        /// Name will also be unique in a workbook
        /// </summary>
        private string MakeSheetName(RpItemTable rpTable)
        {
            // Builds the sheet name from the table name; Excel's limit is 31 characters.
            string s = rpTable.Name.Trim();
            s = s.Replace('/', ' ');   // nicht erlaubt, soll aber ausgegeben werden
            s = s.Replace('\\', ' ');
            s = s.Replace('[', ' ');   // nicht erlaubt, soll aber ausgegeben werden
            s = s.Replace(']', ' ');
            s = s.Replace(':', ' ');   // nicht erlaubt, soll aber ausgegeben werden
            s = s.Replace('*', ' ');
            // all others are replaced in Excel by:
            // ?:   #
            if (s.Length > 31) s = s.Substring(0, 31);

            // Base name for numbered variants, cut to 29 characters so that a suffix such as "-2"
            // still fits within 31.
            string baseName = s.Length >= 29 ? s.Substring(0, 29) : s;
            // Duplicates get "-2", "-3" and so on: a second table named "Sales" becomes "Sales-2"
            // and a third becomes "Sales-3".
            int count = 2;

            // make it unique
            while (sheetNameDict.ContainsKey(s))
            {
                // The loop gives up after "-98"; if that name is also taken, the Add below throws,
                // and RenderTable's catch leaves the sheet's existing name in place.
                s = baseName + "-" + count;
                count++;
                if (count > 99)
                    break;
            }

            // Records the name so that later tables in the same render are made unique against it.
            sheetNameDict.Add(s, null);
            return s;
        }

        private void FillContentText(
            RpContentText rpContentText,
            Excel.Range range,
            bool doBold)
        {
            // Fills the cell's text and fonts. For text marked as PTF, a pipe-delimited chunk is
            // inserted with a style chosen by the character that follows the closing pipe.
            string text = rpContentText.Text;
            // formatLen holds the index of the last closing pipe and starts at -2, so the first
            // search begins at index 0 and each later search starts just past the format letter.
            int pos = 0, formatLen = -2;
            bool more = true;
            string inlineText, curFormat, cellText = "";
            // Parse special formats
            if (rpContentText.IsPTF)
            {
                // Collects, per inserted chunk, the character range and font settings; these are
                // applied only after the full text has been written to the cell.
                List<FontHints> fontHintList = new List<FontHints>();
                // Traced example: "x|ab|By" gives plain "x", then "ab" in bold because of the B
                // after the closing pipe, then plain "y", so the cell reads "xaby".
                while (more)
                {
                    // Get next Text Chunk
                    bool curBold = doBold;
                    bool curItalic = false;
                    bool curSuper = false;
                    bool curSub = false;
                    bool curSymbFont = false;
                    // pos is the next opening pipe; if there is none, the rest of the text is the
                    // final plain chunk and the loop stops.
                    pos = text.IndexOf('|', formatLen + 2);
                    if (pos == -1)
                    {
                        more = false;
                        inlineText = text.Substring(formatLen + 2);
                    }
                    else
                    {
                        inlineText = text.Substring(formatLen + 2, pos - formatLen - 2);
                        // A pipe with no matching closing pipe throws, which ends the whole render
                        // through the worker's error path.
                        formatLen = text.IndexOf('|', pos + 1);
                        if (formatLen == -1)
                            throw new EBaseException("RenderEngineExcel.AddContentText: |-sign missing");
                    }
                    // Plain text between chunks keeps only the header-bold setting, with no
                    // italics, no script and the default font.
                    if (inlineText.Length > 0)
                    {
                        int startPos = cellText.Length;
                        cellText += inlineText;
                        int formatLen2 = inlineText.Length;
                        fontHintList.Add(new FontHints(startPos, formatLen2, doBold, false, false, false, defFontName, defFontSize));
                    }
                    // Get formatting code, get a character and uppercase it
                    if (more)
                    {
                        // The style letter is read from the character right after the closing pipe
                        // and compared case-insensitively; N keeps the chunk's text as it is, with
                        // no style.
                        char tmpChar = char.ToUpper(text[formatLen + 1]);
                        curFormat = text.Substring(pos + 1, formatLen - pos - 1);

                        // A vertical tab inside a chunk is written as a literal pipe, so a chunk
                        // can display a pipe without ending it.
                        curFormat = curFormat.Replace("\v", "|");
                        if (tmpChar == 'D') // sub element
                            curSub = true;
                        else if (tmpChar == 'H') // super element
                            curSuper = true;
                        else if (tmpChar == 'I') // Italics
                            curItalic = true;
                        else if (tmpChar == 'B') // Bold
                            curBold = true;
                        else if (tmpChar == 'U') // Unicode character
                        {
                            int hex;
                            // Looks up the chunk text as an exact, case-sensitive key; a match
                            // becomes that code point shown in the Symbol font, while a miss drops
                            // the chunk entirely.
                            if (unicodeMap.TryGetValue(curFormat, out hex))
                            {
                                curFormat = char.ConvertFromUtf32(hex);
                                curSymbFont = true;
                            }
                            else
                                curFormat = "";
                        }
                        else if (tmpChar != 'N')
                            throw new EBaseException("RenderEngineExcel.AddContentText: invalid Format specifier: <" + tmpChar + ">");
                        // The style flags are fresh for each loop pass, so a letter only affects
                        // its own chunk and never the text after it.
                        int startPos2 = cellText.Length;
                        cellText += curFormat;
                        int formatLen3 = curFormat.Length;
                        fontHintList.Add(new FontHints(startPos2, formatLen3, curBold, curItalic,
                            curSuper, curSub, curSymbFont ? "Symbol" : defFontName, defFontSize));
                    }
                }
                // Text starting with "=" after leading spaces is stored as text format so Excel
                // keeps it literal rather than evaluating it as a formula.
                if (cellText.TrimStart().StartsWith("="))
                    range.NumberFormat = "@";
                range.Formula = cellText;
                // Now Format the Inline Elements
                foreach (FontHints hints in fontHintList)
                {
                    // FontHints positions are 0-based offsets into cellText, while Excel's
                    // Characters range is 1-based, hence the +1.
                    Excel.Characters chars = range.get_Characters(hints.startPos + 1, hints.len);
                    chars.Font.Bold = hints.Bold;
                    chars.Font.Italic = hints.Italic;
                    chars.Font.Superscript = hints.Superscript;
                    chars.Font.Subscript = hints.Subscript;
                    chars.Font.Name = hints.Name;
                    chars.Font.Size = hints.Size;
                }
            }
            else
            {
                // Unmarked text is written whole, with one font for the entire cell and bold only
                // for header cells.
                if (text.TrimStart().StartsWith("="))
                    range.NumberFormat = "@";
                // cellText is also set here so the number conversion below sees the unmarked text
                // as well.
                range.Formula = cellText = text;
                range.Font.Name = defFontName;
                range.Font.Size = defFontSize;
                range.Font.Bold = doBold;
            }

            // Make number 
            string groupSep = CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;
            // The format strings are built with invariant separators, while the cell text is
            // parsed with the current culture's separators.
            string decSep = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            string groupSepForNumValue = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
            string decSepForNumValue = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            double num;
            // Whole numbers: the text must parse in the current culture, contain its group
            // separator and lack its decimal separator. With German settings "1.234" parses to
            // 1234 and is written as 1,234 with a grouped integer format.
            if (cellText.Length > 0 &&
                double.TryParse(cellText, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands
                                | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out num) &&
                cellText.Contains(groupSepForNumValue) && !cellText.Contains(decSepForNumValue))
            {
                string fmt = "###" + groupSep + "###" + groupSep + "##0";
                range.NumberFormat = fmt;
                // Rewrites the cell with the parsed value in invariant form, replacing the text
                // written above.
                range.Formula = num.ToString("N0", CultureInfo.InvariantCulture.NumberFormat);
            }

            // Decimal numbers: any text that parses and contains the current decimal separator is
            // rewritten, and the number of digits after the separator is kept.
            if (cellText.Length > 0 &&
                double.TryParse(cellText, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands
                                | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out num) &&
                cellText.Contains(decSepForNumValue))
            {
                // Counts every character after the first decimal separator; with German settings
                // "1.234,50" gives 8-5-1 = 2 decimals.
                int nDecimals = cellText.Length - cellText.IndexOf(decSepForNumValue) - 1;
                // For two decimals the format becomes "###,###,##0.00" and the value is written as
                // "1,234.50".
                string fmt = "###" + groupSep + "###" + groupSep + "##0";
                if (nDecimals > 0)
                {
                    fmt += decSep;
                    for (int i = 0; i < nDecimals; ++i)
                        fmt += "0";
                }
                range.NumberFormat = fmt;
                range.Formula = num.ToString("N" + nDecimals, CultureInfo.InvariantCulture.NumberFormat);
            }
        }

        private float[] GetColumnWidths(List<RpTableColumn> rpCols, int numCols)
        {
            // Each defined column gets half its Width; for example, widths 40 and 30 with numCols
            // 3 give 20, 15 and the default 20.
            float[] w = new float[numCols];
            int col = 0;
            // The list must not hold more than numCols entries, because each entry is written by
            // index into the array.
            foreach (RpTableColumn rpCol in rpCols)
                w[col++] = (float)(rpCol.Width * 0.5);
            // Columns without a definition get a fixed width of 20.
            if (rpCols.Count < numCols)
            {
                col = rpCols.Count;
                for (; col < numCols; col++)
                    w[col] = 20;
            }
            return w;
        }

        private void InitDocument(Reporting rep)
        {
            // Resets per-render state, so sheet reuse and unique names start fresh on every run of
            // the same instance.
            createdSheets = 0;
            sheetNameDict.Clear();
            // The map is static and built only on the first call, then shared by every instance.
            MakeUnicodeMap();
            CultureInfo ci = CultureInfo.CurrentCulture;
            // Caches the current culture's number format in nfi.
            this.nfi = ci.NumberFormat;
        }

        /// <summary>
        /// Destructor calls Cleanup
        /// </summary>
        ~RenderEngineExcel()
        {
            // The finalizer only forwards to Cleanup; it does not close Excel.
            Cleanup();
        }

        /// <summary>
        /// Used when render encounters an error
        /// </summary>
        public void Cleanup()
        {
        }

        /// <summary>
        /// Close the current workbook without trying to save -- 
        /// ignores any errors if workbook is already closed.
        /// Also cleans up current workbook references.
        /// </summary>
        private void CloseWorkbook()
        {
            // Closes without saving, since objFalse holds 0, which COM reads as false. Any error
            // is swallowed, including the one raised when oWorkbook is already null.
            try
            {
                oWorkbook.Close(objFalse, objMissing, objMissing);
            }
            catch (Exception)
            {
            }
            // Clearing the reference lets the repeated call from CloseExcelApp, as happens after a
            // cancelled save, pass harmlessly through the catch.
            oWorkbook = null;
        }

        /// <summary>
        /// End EXCEL application.
        /// Needed at end of FORM because workbook may have been left open.
        /// </summary>
        public void CloseExcelApp()
        {
            // Closes the workbook unsaved before quitting, so no unsaved data is left in the
            // process that quits.
            CloseWorkbook();
            try
            {
                // Quits only when an application reference still exists; any COM error during the
                // quit is ignored.
                if (oExcelApp != null && oExcelApp.Application != null)
                {
                    oExcelApp.Application.Quit();
                }
            }
            catch (Exception)
            {
            }
            // After this, the engine holds no Excel objects, and ShowExcelApplication cannot be
            // used until a new render runs.
            oExcelApp = null;
        }

        /// <summary>
        /// We want to preserve ALL Math Symbols, but most of the fonts don't
        /// have full Unicode Coverage or the unicode points just aren't there.
        /// The math symbols needed most were always from Symbol.
        /// </summary>
        private static void MakeUnicodeMap()
        {
            // Built lazily once; keys are matched against the text of U chunks in FillContentText,
            // and values are code points rendered in the Symbol font.
            if (unicodeMap == null)
            {
                unicodeMap = new Dictionary<string, int>();
                /* Greek */
                unicodeMap.Add("391", 65);
                unicodeMap.Add("3b1", 97);
                unicodeMap.Add("392", 66);
                unicodeMap.Add("3b2", 98);
                unicodeMap.Add("393", 71);
                unicodeMap.Add("3b3", 103);
                unicodeMap.Add("394", 68);
                unicodeMap.Add("3b4", 100);
                unicodeMap.Add("395", 69);
                unicodeMap.Add("3b5", 101);
                unicodeMap.Add("396", 90);
                unicodeMap.Add("3b6", 122);
                unicodeMap.Add("397", 72);
                unicodeMap.Add("3b7", 104);
                unicodeMap.Add("398", 81);
                unicodeMap.Add("3b8", 113);
                unicodeMap.Add("399", 73);
                unicodeMap.Add("3b9", 105);
                unicodeMap.Add("39a", 75);
                unicodeMap.Add("3ba", 107);
                unicodeMap.Add("39b", 76);
                unicodeMap.Add("3bb", 108);
                unicodeMap.Add("39c", 77);
                unicodeMap.Add("3bc", 109);
                unicodeMap.Add("39d", 78);
                unicodeMap.Add("3bd", 110);
                unicodeMap.Add("39e", 88);
                unicodeMap.Add("3be", 120);
                unicodeMap.Add("39f", 79);
                unicodeMap.Add("3bf", 111);
                unicodeMap.Add("3a0", 80);
                unicodeMap.Add("3c0", 112);
                unicodeMap.Add("3a1", 82);
                unicodeMap.Add("3c1", 114);
                unicodeMap.Add("3a3", 83);
                unicodeMap.Add("3c3", 115);
                unicodeMap.Add("3a4", 84);
                unicodeMap.Add("3c4", 116);
                unicodeMap.Add("3a5", 85);
                unicodeMap.Add("3c5", 117);
                unicodeMap.Add("3a6", 70);
                unicodeMap.Add("3c6", 102);
                unicodeMap.Add("3a7", 67);
                unicodeMap.Add("3c7", 99);
                unicodeMap.Add("3a8", 89);
                unicodeMap.Add("3c8", 121);
                unicodeMap.Add("3a9", 87);
                unicodeMap.Add("3c9", 119);
            }
        }

        /// <summary>
        /// Represents formatting items for each inline text
        /// </summary>
        private class FontHints
        {
            /// <summary>
            /// Start offset and length in the cell text, counted from 0 and converted to Excel's
            /// 1-based Characters range when the hints are applied.
            /// </summary>
            public int startPos;
            public int len;
            public bool Bold;
            public bool Italic;
            public bool Superscript;
            public bool Subscript;
            public string Name;
            public int Size;

            /// <summary>
            /// Holds one chunk's complete font state, so each chunk's Characters range is given
            /// every property, not just the ones that differ.
            /// </summary>
            public FontHints(int startPos, int len, bool Bold, bool Italic, bool Superscript, bool Subscript, string Name, int Size)
            {
                this.startPos = startPos;
                this.len = len;
                this.Bold = Bold;
                this.Italic = Italic;
                this.Superscript = Superscript;
                this.Subscript = Subscript;
                this.Name = Name;
                this.Size = Size;
            }
        }
    }
}
