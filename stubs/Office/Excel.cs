// STAND-IN for Microsoft.Office.Interop.Excel, the COM interop assembly of Microsoft Excel (no package registry
// serves it, and Excel is a host program that cannot run here). This is not Excel. It keeps the worksheets and
// their cells (formula text as set, number format, merged areas) in memory, and Workbook.SaveAs writes them to a
// readable UTF-8 text file: one "[sheet name]" block per worksheet, one line per row, cells separated by tabs,
// formulas kept as text. Alignment and font settings are accepted and kept on the cells, but not written.
// Only the members the project's files call (ZENTEFEN/src/Reporting/RenderEngineExcel.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An in-memory imitation of the Excel interop objects. Workbooks hold sheets, sheets hold
    /// cells keyed by row and column, and ranges read and write those cells. SaveAs writes a
    /// tab-separated text file, not an Excel workbook.
    /// </summary>
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlVAlign { xlVAlignBottom = -4107, xlVAlignCenter = -4108, xlVAlignTop = -4160 }
    public enum XlSaveAsAccessMode { xlExclusive = 3 }
    public enum XlSheetType { xlWorksheet = -4167 }
    // xlSheetVisible is the state a new sheet has.
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0 }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        // What an Excel 2016 or later reports; the caller parses the major number.
        public string Version { get { return "16.0"; } }
        public Workbooks Workbooks { get; private set; }
        public ApplicationClass Application { get { return this; } }
        public bool DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public bool Visible { get; set; }

        // Closes all workbooks without saving.
        public void Quit()
        {
            // Excel's Quit ends the application and, with alerts on, asks about unsaved workbooks;
            // here it only drops the workbooks, with no prompt and no save, whatever DisplayAlerts
            // holds.
            Workbooks.List.Clear();
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> List = new List<Workbook>();

        // A new workbook with one empty sheet, as Excel 2016 makes it.
        public Workbook Add(object Template)
        {
            if (Template != null && !(Template is System.Reflection.Missing))
            {
                // Excel makes a workbook from a template path or an XlWBATemplate value, while
                // this stub throws for any template given.
                throw new NotSupportedException("The Excel stand-in makes empty workbooks only, not from a template.");
            }
            Workbook book = new Workbook(this);
            List.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;
        private string fullName;

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            Worksheets = new Sheets();
            Worksheets.Add(null, null, 1, XlSheetType.xlWorksheet);
        }

        public Sheets Worksheets { get; private set; }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout)
        {
            // FileFormat, Password, WriteResPassword, ReadOnlyRecommended, CreateBackup,
            // AccessMode, ConflictResolution, AddToMru and the text arguments are all ignored
            // here. Excel would honour them and write the chosen file format, while this stub
            // always writes the text layout below.
            string path = Path.GetFullPath(Filename.ToString());
            StringBuilder o = new StringBuilder();
            o.AppendLine("[Excel stand-in workbook: written by the stand-in for Microsoft Excel, not by Excel]");
            foreach (Worksheet sheet in Worksheets.List)
            {
                sheet.Write(o);
            }
            File.WriteAllText(path, o.ToString(), new UTF8Encoding(true));
            fullName = path;
        }

        // SaveChanges true (or -1) saves to the file saved to before.
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            bool save = SaveChanges is bool ? (bool)SaveChanges : (SaveChanges != null && !(SaveChanges is System.Reflection.Missing) && Convert.ToInt32(SaveChanges) != 0);
            if (save)
            {
                object file = Filename is string ? Filename : fullName;
                if (file == null)
                {
                    throw new InvalidOperationException("The workbook has no file name yet.");
                }
                SaveAs(file, null, null, null, null, null, XlSaveAsAccessMode.xlExclusive, null, null, null, null);
            }
            owner.List.Remove(this);
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();
        private int made;

        public int Count { get { return List.Count; } }

        // By 1-based number or by name.
        public object this[object Index]
        {
            get
            {
                Worksheet sheet = Index is string ? List.FirstOrDefault(s => string.Equals(s.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : (Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= List.Count ? List[Convert.ToInt32(Index) - 1] : null);
                if (sheet == null)
                {
                    throw new ArgumentException("There is no sheet " + Index + ".");
                }
                return sheet;
            }
        }

        // Count new sheets before the sheet Before, after the sheet After, or at the end; returns the last one made.
        public object Add(object Before, object After, object Count, object Type)
        {
            int pos = Before is Worksheet ? List.IndexOf((Worksheet)Before) : After is Worksheet ? List.IndexOf((Worksheet)After) + 1 : List.Count;
            int count = (Count == null || Count is System.Reflection.Missing) ? 1 : Convert.ToInt32(Count);
            Worksheet sheet = null;
            for (int i = 0; i < count; i++)
            {
                string name;
                do
                {
                    name = "Tabelle" + (++made);
                }
                while (List.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)));
                sheet = new Worksheet(this, name);
                List.Insert(pos + i, sheet);
            }
            return sheet;
        }

        // There is no window to select in.
        public void Select(object Replace)
        {
        }
    }

    public class Worksheet
    {
        private readonly Sheets sheets;
        private string name;
        internal readonly Dictionary<long, CellData> Cells_ = new Dictionary<long, CellData>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly List<int[]> Merged = new List<int[]>();

        internal Worksheet(Sheets sheets, string name)
        {
            this.sheets = sheets;
            this.name = name;
            Visible = XlSheetVisibility.xlSheetVisible;
        }

        public XlSheetVisibility Visible { get; set; }

        // Names as Excel takes them: 1 to 31 characters, none of : \ / ? * [ ], unique in the workbook.
        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(":\\/?*[]".ToCharArray()) >= 0)
                {
                    throw new ArgumentException("Invalid sheet name: '" + value + "'.");
                }
                if (sheets.List.Any(s => s != this && string.Equals(s.name, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ArgumentException("The sheet name '" + value + "' is taken.");
                }
                name = value;
            }
        }

        // All cells of the sheet.
        public Range Cells { get { return new CellRange(this, 1, 1, 1048576, 16384); } }

        // The last visible sheet cannot be deleted.
        public void Delete()
        {
            if (Visible == XlSheetVisibility.xlSheetVisible && sheets.List.Count(s => s.Visible == XlSheetVisibility.xlSheetVisible) <= 1)
            {
                throw new InvalidOperationException("A workbook must keep at least one visible sheet.");
            }
            sheets.List.Remove(this);
        }

        internal CellData Cell(int row, int column, bool create)
        {
            CellData cell;
            long key = (long)row << 16 | (uint)column;
            if (!Cells_.TryGetValue(key, out cell) && create)
            {
                cell = new CellData { Row = row, Column = column };
                Cells_.Add(key, cell);
            }
            return cell;
        }

        internal void Write(StringBuilder o)
        {
            o.Append('[').Append(name).AppendLine(Visible == XlSheetVisibility.xlSheetHidden ? "] (hidden)" : "]");
            List<CellData> cells = Cells_.Values.Where(c => c.Formula != null).ToList();
            int rows = cells.Count == 0 ? 0 : cells.Max(c => c.Row);
            int cols = cells.Count == 0 ? 0 : cells.Max(c => c.Column);
            for (int r = 1; r <= rows; r++)
            {
                string[] line = new string[cols];
                for (int c = 1; c <= cols; c++)
                {
                    CellData cell = Cell(r, c, false);
                    line[c - 1] = cell == null || cell.Formula == null ? "" : Quote(cell.Formula.ToString());
                }
                o.AppendLine(string.Join("\t", line));
            }
            foreach (int[] m in Merged)
            {
                o.AppendLine("merged " + Address(m[0], m[1]) + ":" + Address(m[2], m[3]));
            }
        }

        private static string Quote(string s)
        {
            return s.IndexOfAny(new[] { '\t', '\r', '\n', '"' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        internal static string Address(int row, int column)
        {
            string letters = "";
            for (int c = column; c > 0; c = (c - 1) / 26)
            {
                letters = (char)('A' + (c - 1) % 26) + letters;
            }
            return letters + row;
        }
    }

    internal class CellData
    {
        internal int Row;
        internal int Column;
        internal object Formula;
        internal object NumberFormat;
        /// <summary>
        /// Excel's default horizontal alignment for a new cell is xlGeneral, which this stub's enum
        /// lacks, so cells here start as left-aligned.
        /// </summary>
        internal XlHAlign HorizontalAlignment = XlHAlign.xlHAlignLeft;
        internal XlVAlign VerticalAlignment = XlVAlign.xlVAlignBottom;
        internal object Orientation;
        internal readonly Font Font = new Font();
    }

    // A rectangle of cells, as the callers reach it: ws.Cells[r, c], ws.Cells.Item[r, c], ws.Cells.Range[a, b].
    public interface Range
    {
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        object this[object RowIndex, object ColumnIndex] { get; }
        Range Item { get; }
        RangeIndexer Range { get; }
        double ColumnWidth { get; set; }
        object Formula { get; set; }
        object NumberFormat { get; set; }
        XlHAlign HorizontalAlignment { get; set; }
        XlVAlign VerticalAlignment { get; set; }
        object Orientation { get; set; }
        Font Font { get; }
        Characters get_Characters(int Start, int Length);
        void Merge(object Across);
    }

    public class RangeIndexer
    {
        private readonly Worksheet sheet;

        internal RangeIndexer(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        // The rectangle spanned by two ranges.
        public Range this[object Cell1, object Cell2]
        {
            get
            {
                CellRange a = Cell1 as CellRange;
                CellRange b = (Cell2 as CellRange) ?? a;
                if (a == null || a.Sheet != sheet || b.Sheet != sheet)
                {
                    throw new ArgumentException("The Excel stand-in takes ranges of this sheet here.");
                }
                return new CellRange(sheet, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
            }
        }
    }

    internal class CellRange : Range
    {
        internal readonly Worksheet Sheet;
        internal readonly int R1;
        internal readonly int C1;
        internal readonly int R2;
        internal readonly int C2;

        internal CellRange(Worksheet sheet, int r1, int c1, int r2, int c2)
        {
            Sheet = sheet;
            R1 = r1;
            C1 = c1;
            R2 = r2;
            C2 = c2;
        }

        private CellData First { get { return Sheet.Cell(R1, C1, true); } }

        // Setting a value sets it in every cell of the range.
        private IEnumerable<CellData> All
        {
            get
            {
                for (int r = R1; r <= R2; r++)
                {
                    for (int c = C1; c <= C2; c++)
                    {
                        yield return Sheet.Cell(r, c, true);
                    }
                }
            }
        }

        // 1-based, relative to the range's top left cell.
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int r = R1 + Convert.ToInt32(RowIndex) - 1;
                int c = C1 + Convert.ToInt32(ColumnIndex) - 1;
                return new CellRange(Sheet, r, c, r, c);
            }
        }

        public Range Item { get { return this; } }
        RangeIndexer Range.Range { get { return new RangeIndexer(Sheet); } }

        public double ColumnWidth
        {
            get
            {
                double width;
                return Sheet.ColumnWidths.TryGetValue(C1, out width) ? width : 10.71;
            }
            set
            {
                for (int c = C1; c <= C2; c++)
                {
                    Sheet.ColumnWidths[c] = value;
                }
            }
        }

        public object Formula
        {
            // For a range of more than one cell, Excel returns an array of the cells' formulas;
            // this stub returns only the top left cell's.
            get { return First.Formula ?? ""; }
            set
            {
                foreach (CellData cell in All)
                {
                    cell.Formula = value;
                }
            }
        }

        public object NumberFormat
        {
            get { return First.NumberFormat ?? "General"; }
            set
            {
                foreach (CellData cell in All)
                {
                    cell.NumberFormat = value;
                }
            }
        }

        public XlHAlign HorizontalAlignment
        {
            get { return First.HorizontalAlignment; }
            set
            {
                foreach (CellData cell in All)
                {
                    cell.HorizontalAlignment = value;
                }
            }
        }

        public XlVAlign VerticalAlignment
        {
            get { return First.VerticalAlignment; }
            set
            {
                foreach (CellData cell in All)
                {
                    cell.VerticalAlignment = value;
                }
            }
        }

        public object Orientation
        {
            get { return First.Orientation ?? 0; }
            set
            {
                foreach (CellData cell in All)
                {
                    cell.Orientation = value;
                }
            }
        }

        // The font of the top left cell (the callers format single cells).
        public Font Font { get { return First.Font; } }

        // Formatting of part of a cell's text is accepted, not kept.
        public Characters get_Characters(int Start, int Length)
        {
            // Excel's Characters formats that span of the cell's text; this stub returns an object
            // tied to no cell, so font settings made through it are lost.
            return new Characters();
        }

        public void Merge(object Across)
        {
            // Across is ignored: Excel with Across true merges each row of the range separately,
            // while this stub always records one merged rectangle.
            Sheet.Merged.Add(new[] { R1, C1, R2, C2 });
        }
    }

    public class Characters
    {
        public Characters()
        {
            Font = new Font();
        }

        public Font Font { get; private set; }
    }

    public class Font
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Superscript { get; set; }
        public bool Subscript { get; set; }
    }
}
