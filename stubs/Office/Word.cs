// STAND-IN for Microsoft.Office.Interop.Word, the COM interop assembly of Microsoft Word (no package registry
// serves it, and Word is a host program that cannot run here). This is not Word. It keeps in memory the text,
// paragraphs (with their paragraph style), tables and pictures it is given, finds and replaces text in them
// (Word wildcards included), and Document.SaveAs/Save write a readable UTF-8 text file: headings marked with '#',
// tables as "| a | b |" lines, pictures copied next to the file. Documents.Open/Add and Range.InsertFile read such
// a file, a plain text file or the text of a .docx. Character formatting, borders, shading and page setup are kept
// on the objects they are set on, but not written. Only the members the project's files call
// (ZENTEFEN/src/Reporting: RenderEngineWord.cs, WordHelper.cs), plus a few that RenderEngineWord's missing half needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Keeps each story as one StringBuilder of text with a parallel list that holds the paragraph
    /// Style of every character. Positions are tracked through Anchor objects that Story.Replace
    /// shifts after each edit: a Range holds two anchors, a Table one per cell and row mark, and an
    /// InlineShape one on its picture mark. After the edit, any table or picture whose mark
    /// character no longer matches is dropped. Find.Execute, insertion and deletion all pass
    /// through Range.ReplaceWith or Story.Replace, which keeps anchors, styles and marks in step.
    /// DocFile writes the stories to a marked text file and reads them back, and Util turns
    /// COM-style optional arguments into values, giving the default when one is null or Missing.
    /// </summary>
    public enum WdAlertLevel { wdAlertsAll = -1, wdAlertsNone = 0 }
    public enum WdAutoFitBehavior { wdAutoFitWindow = 2 }
    public enum WdBorderType { wdBorderTop = -1, wdBorderLeft = -2, wdBorderBottom = -3, wdBorderRight = -4, wdBorderHorizontal = -5, wdBorderVertical = -6 }
    public enum WdBreakType { wdPageBreak = 7 }
    public enum WdCellVerticalAlignment { wdCellAlignVerticalTop = 0, wdCellAlignVerticalCenter = 1, wdCellAlignVerticalBottom = 3 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdColor { wdColorAutomatic = -16777216 }
    public enum WdDefaultTableBehavior { wdWord9TableBehavior = 1 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1 }
    public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1 }
    public enum WdInformation { wdWithInTable = 12 }
    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1 }
    public enum WdOrientation { wdOrientPortrait = 0 }
    // 0 (no member) stands for body text.
    public enum WdOutlineLevel { wdOutlineLevel1 = 1, wdOutlineLevel2 = 2, wdOutlineLevel3 = 3 }
    public enum WdPageFit { wdPageFitFullPage = 1 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2 }
    public enum WdRowHeightRule { wdRowHeightExactly = 2 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }
    public enum WdStoryType { wdMainTextStory = 1 }
    public enum WdStyleType { wdStyleTypeParagraph = 1 }
    public enum WdTabLeader { wdTabLeaderDots = 1 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }
    public enum WdUnits { wdCharacter = 1, wdParagraph = 4, wdStory = 6 }
    public enum WdViewType { wdPrintView = 3 }

    public class ApplicationClass
    {
        public ApplicationClass()
        {
            Documents = new Documents(this);
            Options = new Options();
        }

        // What a Word 2016 or later reports; the callers parse the major number.
        public string Version { get { return "16.0"; } }
        /// <summary>
        /// Gives this program's base folder, whereas Word's Application.Path gives the folder Word
        /// is installed in.
        /// </summary>
        public string Path { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public Documents Documents { get; private set; }
        public Options Options { get; private set; }
        public ApplicationClass Application { get { return this; } }
        /// <summary>
        /// DisplayAlerts, ScreenUpdating and Visible only store their value in this stub, while in
        /// Word they decide whether alerts appear, whether the screen redraws and whether the Word
        /// window shows.
        /// </summary>
        public WdAlertLevel DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public bool Visible { get; set; }

        public float MillimetersToPoints(float millimeters)
        {
            return millimeters * 72f / 25.4f;
        }

        /// <summary>
        /// Only closes the open documents, passing SaveChanges on to each Close. Word also ends its
        /// own process here.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (Document doc in Documents.List.ToArray())
            {
                doc.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
            }
        }
    }

    public class Options
    {
        /// <summary>
        /// Both flags are only stored here, whereas Word turns its checking-as-you-type on or off
        /// with them.
        /// </summary>
        public bool CheckGrammarAsYouType { get; set; }
        public bool CheckSpellingAsYouType { get; set; }
    }

    public class Documents
    {
        private readonly ApplicationClass app;
        internal readonly List<Document> List = new List<Document>();

        internal Documents(ApplicationClass app)
        {
            this.app = app;
        }

        // A new document; with a template file its text (and, for a stand-in file, headers and footers) is copied.
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            Document doc = new Document(app, null, false);
            string template = Util.Str(Template);
            if (!string.IsNullOrEmpty(template))
            {
                DocFile.Load(doc, template);
            }
            List.Add(doc);
            return doc;
        }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible)
        {
            // Only FileName and ReadOnly are used here. ConfirmConversions, the passwords, Revert,
            // Format and Encoding are ignored. A file that decodes to text holding a NUL
            // character, and is no zip, throws in DocFile.Read, whereas Word opens every format it
            // supports.
            string path = Util.Str(FileName);
            Document doc = new Document(app, System.IO.Path.GetFullPath(path), Util.Flag(ReadOnly, false));
            DocFile.Load(doc, path);
            List.Add(doc);
            return doc;
        }
    }

    public class Document
    {
        private readonly ApplicationClass app;
        private string fullName;
        private readonly bool readOnly;
        internal readonly Story Main;
        internal readonly SortedDictionary<int, Story> HeaderStories = new SortedDictionary<int, Story>();
        internal readonly SortedDictionary<int, Story> FooterStories = new SortedDictionary<int, Story>();
        internal readonly List<TableOfContents> Tocs = new List<TableOfContents>();

        internal Document(ApplicationClass app, string fullName, bool readOnly)
        {
            this.app = app;
            this.fullName = fullName;
            this.readOnly = readOnly;
            Styles = new Styles();
            Main = new Story(this, "text");
            Sections = new Sections(this);
            PageSetup = new PageSetup();
            ActiveWindow = new Window();
            TablesOfContents = new TablesOfContents(this);
            StoryRanges = new StoryRanges(this);
        }

        public Styles Styles { get; private set; }
        public Sections Sections { get; private set; }
        public PageSetup PageSetup { get; private set; }
        public Window ActiveWindow { get; private set; }
        public TablesOfContents TablesOfContents { get; private set; }
        public StoryRanges StoryRanges { get; private set; }
        public Range Content { get { return new Range(Main, 0, Main.Length); } }
        public Tables Tables { get { return new Tables(Main, null); } }
        public Paragraphs Paragraphs { get { return new Paragraphs(Main); } }

        public Range Range(ref object Start, ref object End)
        {
            return new Range(Main, Util.Int(Start, 0), Util.Int(End, Main.Length));
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter)
        {
            string path = System.IO.Path.GetFullPath(Util.Str(FileName));
            DocFile.Write(this, path);
            fullName = path;
        }

        public void Save()
        {
            if (fullName == null)
            {
                throw new InvalidOperationException("The document has no file name yet: use SaveAs.");
            }
            if (readOnly)
            {
                throw new IOException("The document was opened read-only: " + fullName);
            }
            DocFile.Write(this, fullName);
        }

        // SaveChanges -1 (wdSaveChanges) saves; 0 (wdDoNotSaveChanges) and missing do not.
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (Util.Int(SaveChanges, 0) == -1)
            {
                Save();
            }
            app.Documents.List.Remove(this);
        }

        internal Story HeaderFooterStory(bool header, int index)
        {
            SortedDictionary<int, Story> stories = header ? HeaderStories : FooterStories;
            Story story;
            if (!stories.TryGetValue(index, out story))
            {
                story = new Story(this, (header ? "header " : "footer ") + index);
                stories.Add(index, story);
            }
            return story;
        }
    }

    public class Window
    {
        public Window()
        {
            View = new View();
        }

        public View View { get; private set; }
    }

    public class View
    {
        public View()
        {
            Zoom = new Zoom();
        }

        public WdViewType Type { get; set; }
        public Zoom Zoom { get; private set; }
    }

    public class Zoom
    {
        public WdPageFit PageFit { get; set; }
    }

    // A4 portrait with 2.5 cm margins until the caller sets other values (in points).
    public class PageSetup
    {
        public float PageWidth { get; set; } = 595.3f;
        public float PageHeight { get; set; } = 841.9f;
        public float TopMargin { get; set; } = 70.9f;
        public float BottomMargin { get; set; } = 70.9f;
        public float LeftMargin { get; set; } = 70.9f;
        public float RightMargin { get; set; } = 70.9f;
        public float HeaderDistance { get; set; } = 35.4f;
        public float FooterDistance { get; set; } = 35.4f;
        public WdOrientation Orientation { get; set; }
        public int DifferentFirstPageHeaderFooter { get; set; }
    }

    public class Sections
    {
        private readonly Document doc;

        internal Sections(Document doc)
        {
            this.doc = doc;
        }

        // The stand-in's documents have one section.
        public Section First { get { return new Section(doc); } }
    }

    public class Section
    {
        private readonly Document doc;

        internal Section(Document doc)
        {
            this.doc = doc;
        }

        public HeadersFooters Headers { get { return new HeadersFooters(doc, true); } }
        public HeadersFooters Footers { get { return new HeadersFooters(doc, false); } }
    }

    public class HeadersFooters
    {
        private readonly Document doc;
        private readonly bool header;

        internal HeadersFooters(Document doc, bool header)
        {
            this.doc = doc;
            this.header = header;
        }

        public HeaderFooter Item(WdHeaderFooterIndex Index)
        {
            return new HeaderFooter(doc.HeaderFooterStory(header, (int)Index));
        }
    }

    public class HeaderFooter
    {
        private readonly Story story;

        internal HeaderFooter(Story story)
        {
            this.story = story;
        }

        public Range Range { get { return new Range(story, 0, story.Length); } }
    }

    public class StoryRanges
    {
        private readonly Document doc;

        internal StoryRanges(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Any other story type throws NotSupportedException here, whereas Word returns that story,
        /// such as a header or footer, when the document has it.
        /// </summary>
        public Range Item(WdStoryType Index)
        {
            if (Index != WdStoryType.wdMainTextStory)
            {
                throw new NotSupportedException("The Word stand-in offers only the main text story here.");
            }
            return doc.Main.WholeRange();
        }
    }

    public class Font
    {
        public string Name { get; set; } = "Times New Roman";
        public float Size { get; set; } = 12;
        public int Bold { get; set; }
        public int Italic { get; set; }
        public int Superscript { get; set; }
        public int Subscript { get; set; }
        public WdUnderline Underline { get; set; }
        public WdColor Color { get; set; } = WdColor.wdColorAutomatic;

        internal Font Copy()
        {
            return (Font)MemberwiseClone();
        }
    }

    public class ParagraphFormat
    {
        public WdOutlineLevel OutlineLevel { get; set; }
        public WdParagraphAlignment Alignment { get; set; }
        public float SpaceBefore { get; set; }
        public float SpaceAfter { get; set; }
        public float LeftIndent { get; set; }
        public float RightIndent { get; set; }
        public int PageBreakBefore { get; set; }
        public int KeepWithNext { get; set; }

        internal ParagraphFormat Copy()
        {
            return (ParagraphFormat)MemberwiseClone();
        }
    }

    public class Shading
    {
        public WdColor BackgroundPatternColor { get; set; } = WdColor.wdColorAutomatic;
        public WdColor ForegroundPatternColor { get; set; } = WdColor.wdColorAutomatic;
    }

    public class Style
    {
        internal Style(string name)
        {
            NameLocal = name;
            Font = new Font();
            ParagraphFormat = new ParagraphFormat();
            Shading = new Shading();
        }

        public string NameLocal { get; private set; }
        public Font Font { get; private set; }
        public ParagraphFormat ParagraphFormat { get; private set; }
        public Shading Shading { get; private set; }
    }

    // A new document knows the paragraph styles a German Word has built in that the callers name:
    // "Standard" (the default) and "Überschrift 1" to "Überschrift 3".
    public class Styles
    {
        private readonly List<Style> list = new List<Style>();

        internal Styles()
        {
            list.Add(new Style("Standard"));
            for (int level = 1; level <= 3; level++)
            {
                Style heading = new Style("Überschrift " + level);
                heading.ParagraphFormat.OutlineLevel = (WdOutlineLevel)level;
                heading.Font.Bold = -1;
                list.Add(heading);
            }
        }

        internal Style Default { get { return list[0]; } }

        public Style Add(string Name, ref object Type)
        {
            // Type is ignored, so every added style acts as a paragraph style, while Word creates
            // a character, table or list style when Type asks for one.
            if (Find(Name) != null)
            {
                throw new ArgumentException("A style named '" + Name + "' exists already.");
            }
            Style style = new Style(Name);
            list.Add(style);
            return style;
        }

        // By name or by 1-based number; a missing style throws, as in Word.
        public Style Item(ref object Index)
        {
            // An int is only taken as a 1-based position, so a negative WdBuiltinStyle constant
            // throws here, whereas Word resolves those constants to its built-in styles. Names
            // match only the four German built-ins created above and styles added later.
            Style style = Index is int ? (((int)Index >= 1 && (int)Index <= list.Count) ? list[(int)Index - 1] : null) : Find(Util.Str(Index));
            if (style == null)
            {
                throw new ArgumentException("The requested member of the collection does not exist: " + Index);
            }
            return style;
        }

        internal Style Resolve(object value)
        {
            Style style = value as Style;
            return style ?? Item(ref value);
        }

        internal Style Find(string name)
        {
            return list.FirstOrDefault(s => string.Equals(s.NameLocal, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Range
    {
        internal readonly Story Story;
        private readonly Anchor a;
        private readonly Anchor b;
        private Font font;
        private ParagraphFormat paragraphFormat;
        private Shading shading;
        private Find find;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            start = Math.Max(0, Math.Min(start, story.Length));
            end = Math.Max(start, Math.Min(end, story.Length));
            a = story.NewAnchor(start, Anchor.StartKind);
            b = story.NewAnchor(end, Anchor.EndKind);
        }

        public int Start
        {
            get { return a.Pos; }
            set
            {
                a.Pos = Math.Max(0, Math.Min(value, Story.Length));
                if (b.Pos < a.Pos)
                {
                    b.Pos = a.Pos;
                }
            }
        }

        public int End
        {
            get { return b.Pos; }
            set
            {
                b.Pos = Math.Max(0, Math.Min(value, Story.Length));
                if (a.Pos > b.Pos)
                {
                    a.Pos = b.Pos;
                }
            }
        }

        // Setting the text replaces the range; the range then spans the new text.
        public string Text
        {
            get { return Story.Get(Start, End); }
            set { ReplaceWith(value, null); }
        }

        public Range Duplicate { get { return new Range(Story, Start, End); } }
        /// <summary>
        /// Font and ParagraphFormat hand out a copy of the paragraph style's values that lives only
        /// on this Range object. Setting them changes neither the text nor its style, and a fresh
        /// Range over the same text reads the style's values again. Word applies such settings to
        /// the text itself.
        /// </summary>
        public Font Font { get { return font ?? (font = Story.StyleAt(Start).Font.Copy()); } }
        public ParagraphFormat ParagraphFormat { get { return paragraphFormat ?? (paragraphFormat = Story.StyleAt(Start).ParagraphFormat.Copy()); } }
        public Shading Shading { get { return shading ?? (shading = new Shading()); } }
        public Find Find { get { return find ?? (find = new Find(this)); } }
        public Tables Tables { get { return new Tables(Story, this); } }
        public Cells Cells { get { return new Cells(Story.CellsIn(Start, End)); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(this); } }

        // The paragraph style: reading gives the style at Start, setting styles every paragraph the range touches.
        public object Style
        {
            get { return Story.StyleAt(Start); }
            set { Story.SetParagraphStyle(Start, End, Story.Doc.Styles.Resolve(value)); }
        }

        public void set_Style(ref object value)
        {
            Style = value;
        }

        public void Collapse(ref object Direction)
        {
            if (Util.Int(Direction, (int)WdCollapseDirection.wdCollapseStart) == (int)WdCollapseDirection.wdCollapseEnd)
            {
                a.Pos = b.Pos;
            }
            else
            {
                b.Pos = a.Pos;
            }
        }

        public void InsertAfter(string Text)
        {
            int start = Start;
            int end = End;
            Story.Replace(end, end, Text ?? "", null);
            SetSpan(start, end + (Text ?? "").Length);
        }

        public void InsertParagraphAfter()
        {
            InsertAfter("\r");
        }

        // A page break replaces the range; the range is then collapsed after the break.
        public void InsertBreak(ref object Type)
        {
            // Type is ignored and a page break '\f' always goes in, whereas Word inserts the kind
            // of break asked for, such as a line or section break.
            ReplaceWith("\f", null);
            a.Pos = b.Pos;
        }

        public void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment)
        {
            // Only the main text part of the file comes in, as plain text without styles, tables
            // or pictures. Range, which in Word names a bookmark to take, is ignored, as are
            // ConfirmConversions, Link and Attachment.
            ReplaceWith(DocFile.ReadMainText(FileName), null);
        }

        public void InsertSymbol(int CharacterNumber, ref object Font, ref object Unicode, ref object Bias)
        {
            // Font, Unicode and Bias are ignored, and CharacterNumber is always taken as a Unicode
            // code point, whereas Word can insert it from the named symbol font's own characters.
            ReplaceWith(char.ConvertFromUtf32(CharacterNumber), null);
        }

        // Deletes the range, or Count characters after (before, if negative) a collapsed range; returns the number deleted.
        public int Delete(ref object Unit, ref object Count)
        {
            int start = Start;
            int end = End;
            if (start == end)
            {
                // Unit is ignored, so Count always counts characters, while Word deletes that many
                // paragraphs or the whole story when Unit is wdParagraph or wdStory.
                int count = Util.Int(Count, 1);
                start = count < 0 ? Math.Max(0, start + count) : start;
                end = count < 0 ? end : Math.Min(Story.Length, end + count);
            }
            Story.Replace(start, end, "", null);
            SetSpan(start, start);
            return end - start;
        }

        // Pastes the clipboard's text (RTF is turned into its plain text).
        public void Paste()
        {
            // Formatting, tables and pictures on the clipboard are lost, because only text reaches
            // the story, whereas Word pastes them as well.
            ReplaceWith(Util.ClipboardText(), null);
        }

        // There is no window to select in.
        public void Select()
        {
        }

        public object get_Information(WdInformation Type)
        {
            // Type is ignored: every call answers whether Start lies inside a table, as
            // wdWithInTable does, whereas Word answers each WdInformation kind on its own terms.
            return Story.TableAt(Start) != null;
        }

        internal void ReplaceWith(string text, Style style)
        {
            int start = Start;
            text = text ?? "";
            Story.Replace(start, End, text, style);
            SetSpan(start, start + text.Length);
        }

        internal void SetSpan(int start, int end)
        {
            a.Pos = start;
            b.Pos = end;
        }
    }

    // Find.Execute as RenderEngineWord calls it: searches the range (a collapsed range: up to the end of the story),
    // and, when found, the range becomes the match. Replace 1 replaces the first match, 2 all matches. As in Word, calling
    // Execute again while the range still is the last match searches on from there (up to the end of the story, or back
    // to its start), so a loop of Execute calls visits every match once.
    public class Find
    {
        private readonly Range range;
        private int[] lastMatch;

        internal Find(Range range)
        {
            this.range = range;
        }

        public void ClearFormatting()
        {
        }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            // MatchSoundsLike, MatchAllWordForms, Format and the Kashida, Diacritics, AlefHamza
            // and Control flags are ignored here, while Word uses them to widen or narrow the
            // search.
            string what = Util.Str(FindText) ?? "";
            string pattern = Util.Flag(MatchWildcards, false) ? Util.WildcardToRegex(what) : Util.SpecialToRegex(what);
            if (Util.Flag(MatchWholeWord, false))
            {
                pattern = @"\b" + pattern + @"\b";
            }
            RegexOptions options = RegexOptions.Singleline | RegexOptions.CultureInvariant | (Util.Flag(MatchCase, false) ? RegexOptions.None : RegexOptions.IgnoreCase);
            Regex regex = new Regex(pattern, options);
            string text = range.Story.Get(0, range.Story.Length);
            int start = range.Start;
            int end = range.End > start ? range.End : text.Length;
            if (lastMatch != null && lastMatch[0] == range.Start && lastMatch[1] == range.End)
            {
                start = Util.Flag(Forward, true) ? range.End : 0;
                end = Util.Flag(Forward, true) ? text.Length : range.Start;
            }
            lastMatch = null;
            Match match = FindIn(regex, text, start, end, Util.Flag(Forward, true));
            if (match == null && Util.Int(Wrap, 0) == (int)WdFindWrap.wdFindContinue)
            {
                match = FindIn(regex, text, 0, text.Length, Util.Flag(Forward, true));
            }
            if (match == null)
            {
                return false;
            }
            range.SetSpan(match.Index, match.Index + match.Length);
            int replace = Util.Int(Replace, 0);
            if (replace != 1 && replace != 2)
            {
                lastMatch = new[] { range.Start, range.End };
            }
            if (replace == 1 || replace == 2)
            {
                string with = Util.Str(ReplaceWith) ?? "";
                int from = match.Index;
                do
                {
                    string replacement = match.Result(Util.Flag(MatchWildcards, false) ? Util.WildcardReplacement(with) : with.Replace("$", "$$").Replace("^&", "$0"));
                    range.SetSpan(from, from + match.Length);
                    range.ReplaceWith(replacement, null);
                    from = range.End;
                    end += replacement.Length - match.Length;
                    text = range.Story.Get(0, range.Story.Length);
                    match = replace == 2 ? FindIn(regex, text, from, Math.Min(end, text.Length), true) : null;
                }
                while (match != null);
            }
            return true;
        }

        private static Match FindIn(Regex regex, string text, int start, int end, bool forward)
        {
            Match last = null;
            for (Match m = regex.Match(text, start, end - start); m.Success; m = m.NextMatch())
            {
                if (m.Length == 0 && m.Index >= end)
                {
                    break;
                }
                if (forward)
                {
                    return m;
                }
                last = m;
            }
            return last;
        }
    }

    public class Paragraphs : IEnumerable
    {
        private readonly Story story;

        internal Paragraphs(Story story)
        {
            this.story = story;
        }

        public int Count { get { return story.ParagraphSpans().Count; } }

        public Paragraph Item(int Index)
        {
            int[] span = Util.Item(story.ParagraphSpans(), Index);
            return new Paragraph(new Range(story, span[0], span[1]));
        }

        // A new empty paragraph before the given range, or at the end of the document when Range is missing; its range is
        // the empty position where its text goes.
        public Paragraph Add(ref object Range)
        {
            Range before = Range as Range;
            if (before != null)
            {
                int pos = before.Start;
                story.Replace(pos, pos, "\r", null);
                return new Paragraph(new Range(story, pos, pos));
            }
            if (story.Length > 0 && !Story.IsParagraphEnd(story.Text[story.Length - 1]))
            {
                story.Replace(story.Length, story.Length, "\r", null);
            }
            return new Paragraph(new Range(story, story.Length, story.Length));
        }

        public IEnumerator GetEnumerator()
        {
            foreach (int[] span in story.ParagraphSpans())
            {
                yield return new Paragraph(new Range(story, span[0], span[1]));
            }
        }
    }

    public class Paragraph
    {
        internal Paragraph(Range range)
        {
            Range = range;
        }

        public Range Range { get; private set; }

        public object Style
        {
            get { return Range.Style; }
            set { Range.Style = value; }
        }
    }

    // Tables of a story (Document.Tables) or of the part of a story a range covers (Range.Tables).
    public class Tables
    {
        private readonly Story story;
        private readonly Range within;

        internal Tables(Story story, Range within)
        {
            this.story = story;
            this.within = within;
        }

        private List<Table> List
        {
            get
            {
                return story.Tables.Where(t => within == null || (t.EndPos >= within.Start && t.StartPos <= within.End))
                    .OrderBy(t => t.StartPos).ToList();
            }
        }

        public int Count { get { return List.Count; } }

        public Table Item(int Index)
        {
            return Util.Item(List, Index);
        }

        // The table replaces the range; the range then spans the table.
        public Table Add(Range Range, int NumRows, int NumColumns, ref object DefaultTableBehavior, ref object AutoFitBehavior)
        {
            if (NumRows < 1 || NumColumns < 1)
            {
                throw new ArgumentException("A table needs at least one row and one column.");
            }
            // DefaultTableBehavior and AutoFitBehavior are ignored. Columns always split the width
            // between the margins equally; for example, the default A4 page with 70.9 pt side
            // margins and 3 columns gives (595.3 − 141.8) / 3 ≈ 151.2 pt each. Word sizes
            // wdAutoFitWindow columns to the window instead.
            PageSetup page = story.Doc.PageSetup;
            float width = (page.PageWidth - page.LeftMargin - page.RightMargin) / NumColumns;
            Range.ReplaceWith("", null);
            Table table = new Table(Range.Story, Range.Start, NumRows, NumColumns, width);
            Range.SetSpan(table.StartPos, table.EndPos + 1);
            return table;
        }
    }

    public class Table
    {
        internal readonly Story Story;
        private readonly Anchor start;
        private readonly Anchor[,] markers;
        private readonly int rows;
        private readonly int cols;
        private readonly Dictionary<int, Cell> cells = new Dictionary<int, Cell>();

        // Each cell ends with a cell mark, each row with a row mark, as in Word's text.
        internal Table(Story story, int pos, int rows, int cols, float columnWidth)
        {
            Story = story;
            this.rows = rows;
            this.cols = cols;
            string row = new string(Story.CellMark, cols) + Story.RowMark;
            story.Replace(pos, pos, string.Concat(Enumerable.Repeat(row, rows)), story.Doc.Styles.Default);
            start = story.NewAnchor(pos, Anchor.StartKind);
            markers = new Anchor[rows, cols + 1];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c <= cols; c++)
                {
                    markers[r, c] = story.NewAnchor(pos + r * (cols + 1) + c, Anchor.CharKind);
                }
            }
            Rows = new Rows(this, rows);
            Columns = new Columns(cols, columnWidth);
            Borders = new Borders();
            story.Tables.Add(this);
        }

        public Rows Rows { get; private set; }
        public Columns Columns { get; private set; }
        public Borders Borders { get; private set; }
        public float TopPadding { get; set; }
        public float BottomPadding { get; set; }
        public float LeftPadding { get; set; }
        public float RightPadding { get; set; }
        public Range Range { get { return new Range(Story, StartPos, EndPos + 1); } }

        internal int StartPos { get { return start.Pos; } }
        internal int EndPos { get { return markers[rows - 1, cols].Pos; } }

        internal bool IsIntact
        {
            get
            {
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c <= cols; c++)
                    {
                        int pos = markers[r, c].Pos;
                        if (pos >= Story.Length || Story.Text[pos] != (c == cols ? Story.RowMark : Story.CellMark))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > rows || Column < 1 || Column > cols)
            {
                throw new ArgumentException("The requested member of the collection does not exist: cell " + Row + "," + Column);
            }
            Cell cell;
            if (!cells.TryGetValue(Row * 100000 + Column, out cell))
            {
                cell = new Cell(this, Row, Column);
                cells.Add(Row * 100000 + Column, cell);
            }
            return cell;
        }

        public void Delete()
        {
            Story.Replace(StartPos, EndPos + 1, "", null);
            Story.Tables.Remove(this);
        }

        // The text between the previous mark (or the table start) and the cell mark.
        internal int[] CellSpan(int row, int column)
        {
            int r = row - 1;
            int c = column - 1;
            int from = (r == 0 && c == 0) ? start.Pos : (c == 0 ? markers[r - 1, cols].Pos : markers[r, c - 1].Pos) + 1;
            return new[] { from, markers[r, c].Pos };
        }

        internal IEnumerable<Cell> CellsBetween(int from, int to)
        {
            for (int r = 1; r <= rows; r++)
            {
                for (int c = 1; c <= cols; c++)
                {
                    int[] span = CellSpan(r, c);
                    if (span[1] >= from && span[0] <= to)
                    {
                        yield return Cell(r, c);
                    }
                }
            }
        }
    }

    public class Cell
    {
        private readonly Table table;
        private readonly int row;
        private readonly int column;

        internal Cell(Table table, int row, int column)
        {
            this.table = table;
            this.row = row;
            this.column = column;
            Borders = new Borders();
            Shading = new Shading();
        }

        public Range Range
        {
            get
            {
                int[] span = table.CellSpan(row, column);
                return new Range(table.Story, span[0], span[1]);
            }
        }

        public Borders Borders { get; private set; }
        public Shading Shading { get; private set; }
        public WdCellVerticalAlignment VerticalAlignment { get; set; }
        public float Width { get { return table.Columns.Item(column).Width; } set { table.Columns.Item(column).Width = value; } }
        public float PreferredWidth { get { return Width; } set { Width = value; } }
        // 0 while the row height is automatic.
        public float Height { get { return table.Rows.Item(row).Height; } set { table.Rows.Item(row).Height = value; } }
    }

    public class Cells
    {
        private readonly List<Cell> list;

        internal Cells(List<Cell> list)
        {
            this.list = list;
        }

        public int Count { get { return list.Count; } }

        public Cell Item(int Index)
        {
            return Util.Item(list, Index);
        }
    }

    public class Rows
    {
        private readonly List<Row> list = new List<Row>();

        internal Rows(Table table, int count)
        {
            for (int r = 1; r <= count; r++)
            {
                list.Add(new Row(table, r));
            }
        }

        public int Count { get { return list.Count; } }
        public float LeftIndent { get; set; }
        public int WrapAroundText { get; set; }

        public Row Item(int Index)
        {
            return Util.Item(list, Index);
        }
    }

    public class Row
    {
        private readonly Table table;
        private readonly int index;

        internal Row(Table table, int index)
        {
            this.table = table;
            this.index = index;
        }

        public float Height { get; set; }
        public WdRowHeightRule HeightRule { get; set; }

        public Cells Cells
        {
            get
            {
                List<Cell> list = new List<Cell>();
                for (int c = 1; c <= table.Columns.Count; c++)
                {
                    list.Add(table.Cell(index, c));
                }
                return new Cells(list);
            }
        }
    }

    public class Columns
    {
        private readonly List<Column> list = new List<Column>();

        internal Columns(int count, float width)
        {
            for (int c = 0; c < count; c++)
            {
                list.Add(new Column { Width = width });
            }
        }

        public int Count { get { return list.Count; } }

        public Column Item(int Index)
        {
            return Util.Item(list, Index);
        }
    }

    public class Column
    {
        public float Width { get; set; }
    }

    public class Borders
    {
        private readonly Dictionary<WdBorderType, Border> borders = new Dictionary<WdBorderType, Border>();

        public Border Item(WdBorderType Index)
        {
            Border border;
            if (!borders.TryGetValue(Index, out border))
            {
                border = new Border { LineStyle = WdLineStyle.wdLineStyleSingle };
                borders.Add(Index, border);
            }
            return border;
        }
    }

    public class Border
    {
        public WdLineStyle LineStyle { get; set; }
    }

    public class InlineShapes
    {
        private readonly Range owner;

        internal InlineShapes(Range owner)
        {
            this.owner = owner;
        }

        // The picture replaces the given range (or goes to the start of the range the collection belongs to).
        public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            // LinkToFile and SaveWithDocument are ignored: the picture's bytes are always kept and
            // written out with the document, whereas Word keeps only a link when LinkToFile is
            // true and SaveWithDocument is false.
            Range at = Range as Range ?? new Range(owner.Story, owner.Start, owner.Start);
            byte[] bytes = File.ReadAllBytes(FileName);
            float width = 0;
            float height = 0;
            try
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                {
                    width = image.Width * 72f / image.HorizontalResolution;
                    height = image.Height * 72f / image.VerticalResolution;
                }
            }
            catch (Exception)
            {
                // not an image System.Drawing can read: the size stays 0 until the caller sets it
            }
            int pos = at.Start;
            at.ReplaceWith(Story.PictureMark.ToString(), null);
            InlineShape shape = new InlineShape(at.Story, pos, System.IO.Path.GetFileName(FileName), bytes) { Width = width, Height = height };
            at.Story.Shapes.Add(shape);
            return shape;
        }
    }

    public class InlineShape
    {
        internal readonly Story Story;
        internal readonly Anchor At;
        internal readonly string FileName;
        internal readonly byte[] Bytes;

        internal InlineShape(Story story, int pos, string fileName, byte[] bytes)
        {
            Story = story;
            At = story.NewAnchor(pos, Anchor.CharKind);
            FileName = fileName;
            Bytes = bytes;
        }

        public float Width { get; set; }
        public float Height { get; set; }

        internal bool IsIntact { get { return At.Pos < Story.Length && Story.Text[At.Pos] == Story.PictureMark; } }
    }

    public class TablesOfContents
    {
        private readonly Document doc;

        internal TablesOfContents(Document doc)
        {
            this.doc = doc;
        }

        public int Count { get { return doc.Tocs.Count; } }

        public TableOfContents Item(int Index)
        {
            return Util.Item(doc.Tocs, Index);
        }

        // The two heading levels give the range of outline levels listed (in either order).
        public TableOfContents Add(Range Range, ref object UseHeadingStyles, ref object HeadingLevelA, ref object HeadingLevelB,
            ref object UseFields, ref object TableID, ref object RightAlignPageNumbers, ref object IncludePageNumbers,
            ref object AddedStyles, ref object UseHyperlinks, ref object HidePageNumbersInWeb)
        {
            // Only the two heading levels and Range are used. UseHyperlinks, IncludePageNumbers,
            // RightAlignPageNumbers, UseFields, TableID and AddedStyles are ignored, while Word
            // uses them to shape the entries, page numbers and links of its table of contents.
            int levelA = Util.Int(HeadingLevelA, 1);
            int levelB = Util.Int(HeadingLevelB, 3);
            TableOfContents toc = new TableOfContents(Range.Duplicate, Math.Min(levelA, levelB), Math.Max(levelA, levelB));
            toc.Update();
            doc.Tocs.Add(toc);
            return toc;
        }
    }

    // Lists the text of the headings (paragraphs whose style has an outline level in range); the stand-in knows no pages.
    public class TableOfContents
    {
        private readonly Range range;
        private readonly int fromLevel;
        private readonly int toLevel;

        internal TableOfContents(Range range, int fromLevel, int toLevel)
        {
            this.range = range;
            this.fromLevel = fromLevel;
            this.toLevel = toLevel;
        }

        public WdTabLeader TabLeader { get; set; }
        public Range Range { get { return range.Duplicate; } }

        public void Update()
        {
            Story story = range.Story;
            StringBuilder sb = new StringBuilder();
            foreach (int[] span in story.ParagraphSpans())
            {
                if (span[1] <= range.Start || span[0] >= range.End)
                {
                    int level = (int)story.StyleAt(span[0]).ParagraphFormat.OutlineLevel;
                    string text = story.Get(span[0], span[1]).Trim('\r', '\a', Story.RowMark, ' ');
                    if (level >= fromLevel && level <= toLevel && text.Length > 0)
                    {
                        sb.Append(new string(' ', 2 * (level - fromLevel))).Append(text).Append('\r');
                    }
                }
            }
            range.ReplaceWith(sb.ToString(), story.Doc.Styles.Default);
        }
    }

    // A position in a story that follows edits. Start and end positions of ranges stay put when text is inserted
    // exactly at them; positions of marks (table marks, pictures) move with their character.
    internal sealed class Anchor
    {
        internal const int StartKind = 0;
        internal const int EndKind = 1;
        internal const int CharKind = 2;
        internal int Pos;
        internal readonly int Kind;

        internal Anchor(int pos, int kind)
        {
            Pos = pos;
            Kind = kind;
        }
    }

    // One stream of text (main text, a header or a footer) with one paragraph style per character.
    internal sealed class Story
    {
        internal const char CellMark = '\a';
        internal const char RowMark = '\u001e';
        internal const char PictureMark = '\u0001';
        internal readonly Document Doc;
        internal readonly string Title;
        internal readonly StringBuilder Text = new StringBuilder();
        internal readonly List<Table> Tables = new List<Table>();
        internal readonly List<InlineShape> Shapes = new List<InlineShape>();
        private readonly List<Style> styles = new List<Style>();
        private readonly List<WeakReference> anchors = new List<WeakReference>();
        private Style endStyle;

        internal Story(Document doc, string title)
        {
            Doc = doc;
            Title = title;
        }

        internal int Length { get { return Text.Length; } }

        internal static bool IsParagraphEnd(char c)
        {
            return c == '\r' || c == CellMark || c == RowMark;
        }

        internal Anchor NewAnchor(int pos, int kind)
        {
            Anchor anchor = new Anchor(pos, kind);
            anchors.Add(new WeakReference(anchor));
            return anchor;
        }

        internal Range WholeRange()
        {
            return new Range(this, 0, Length);
        }

        internal string Get(int start, int end)
        {
            return Text.ToString(start, end - start);
        }

        // New text takes the given style, else the style of the text it replaces or of the paragraph it goes into.
        internal void Replace(int s, int e, string t, Style style)
        {
            t = t ?? "";
            int n = t.Length;
            int delta = n - (e - s);
            if (style == null)
            {
                style = e > s || s < Length ? styles[s] : (s > 0 && !IsParagraphEnd(Text[s - 1]) ? styles[s - 1] : (endStyle ?? Doc.Styles.Default));
            }
            if (s == Length && n > 0)
            {
                endStyle = null;
            }
            Text.Remove(s, e - s).Insert(s, t);
            styles.RemoveRange(s, e - s);
            styles.InsertRange(s, Enumerable.Repeat(style, n));
            anchors.RemoveAll(w => w.Target == null);
            foreach (WeakReference w in anchors)
            {
                Anchor anchor = w.Target as Anchor;
                if (anchor == null)
                {
                    continue;
                }
                int q = anchor.Pos;
                if (q > e || (q == e && (e > s || anchor.Kind == Anchor.CharKind)))
                {
                    anchor.Pos = q + delta;
                }
                else if (q > s)
                {
                    anchor.Pos = anchor.Kind == Anchor.StartKind ? s : s + n;
                }
            }
            Tables.RemoveAll(table => !table.IsIntact);
            Shapes.RemoveAll(shape => !shape.IsIntact);
        }

        internal Style StyleAt(int pos)
        {
            if (pos < Length)
            {
                return styles[pos];
            }
            return (pos > 0 && !IsParagraphEnd(Text[pos - 1])) ? styles[pos - 1] : (endStyle ?? Doc.Styles.Default);
        }

        internal void SetParagraphStyle(int start, int end, Style style)
        {
            int from = start;
            while (from > 0 && !IsParagraphEnd(Text[from - 1]))
            {
                from--;
            }
            int to = end > start ? end - 1 : start;
            while (to < Length && !IsParagraphEnd(Text[to]))
            {
                to++;
            }
            to = Math.Min(to + 1, Length);
            for (int i = from; i < to; i++)
            {
                styles[i] = style;
            }
            if (end == Length && (Length == 0 || IsParagraphEnd(Text[Length - 1])))
            {
                endStyle = style;
            }
        }

        // Paragraphs as [start, end) spans, each ending after its paragraph (or cell/row) mark.
        internal List<int[]> ParagraphSpans()
        {
            List<int[]> spans = new List<int[]>();
            int from = 0;
            for (int i = 0; i < Length; i++)
            {
                if (IsParagraphEnd(Text[i]))
                {
                    spans.Add(new[] { from, i + 1 });
                    from = i + 1;
                }
            }
            if (from < Length)
            {
                spans.Add(new[] { from, Length });
            }
            return spans;
        }

        internal Table TableAt(int pos)
        {
            return Tables.Where(t => t.StartPos <= pos && pos <= t.EndPos).OrderByDescending(t => t.StartPos).FirstOrDefault();
        }

        internal List<Cell> CellsIn(int start, int end)
        {
            Table table = TableAt(start);
            return table == null ? new List<Cell>() : table.CellsBetween(start, end).ToList();
        }

        // Readable text: headings prefixed with '#' per outline level, tables as "| a | b |" lines, pictures written
        // into the folder imageDir and named in brackets.
        internal void Write(StringBuilder o, string imageDir, ref int imageNo)
        {
            HashSet<int> tableStarts = new HashSet<int>(Tables.Select(t => t.StartPos));
            HashSet<int> tableEnds = new HashSet<int>(Tables.Select(t => t.EndPos));
            Dictionary<int, InlineShape> pictures = Shapes.GroupBy(s => s.At.Pos).ToDictionary(g => g.Key, g => g.First());
            StringBuilder line = new StringBuilder();
            List<string> row = new List<string>();
            bool inTable = false;
            for (int i = 0; i < Length; i++)
            {
                char c = Text[i];
                if (!inTable && tableStarts.Contains(i))
                {
                    if (line.Length > 0)
                    {
                        EndParagraph(o, line, i - 1);
                    }
                    inTable = true;
                }
                if (c == '\r' || c == '\v')
                {
                    if (inTable)
                    {
                        line.Append(" / ");
                    }
                    else if (c == '\r')
                    {
                        EndParagraph(o, line, i);
                    }
                    else
                    {
                        line.AppendLine();
                    }
                }
                else if (c == '\f')
                {
                    if (line.Length > 0)
                    {
                        EndParagraph(o, line, i);
                    }
                    o.AppendLine("----- page break -----");
                }
                else if (c == CellMark)
                {
                    row.Add(line.ToString().Trim());
                    line.Clear();
                }
                else if (c == RowMark)
                {
                    o.Append("| ").Append(string.Join(" | ", row)).AppendLine(" |");
                    row.Clear();
                    inTable = inTable && !tableEnds.Contains(i);
                }
                else if (c == PictureMark && pictures.ContainsKey(i))
                {
                    InlineShape shape = pictures[i];
                    imageNo++;
                    Directory.CreateDirectory(imageDir);
                    string name = "image" + imageNo + Path.GetExtension(shape.FileName);
                    File.WriteAllBytes(Path.Combine(imageDir, name), shape.Bytes);
                    line.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "[picture {0}/{1} ({2}, {3:0.#} x {4:0.#} pt)]",
                        Path.GetFileName(imageDir), name, shape.FileName, shape.Width, shape.Height);
                }
                else
                {
                    line.Append(c);
                }
            }
            if (line.Length > 0)
            {
                EndParagraph(o, line, Length - 1);
            }
        }

        private void EndParagraph(StringBuilder o, StringBuilder line, int at)
        {
            int level = at >= 0 ? (int)styles[at].ParagraphFormat.OutlineLevel : 0;
            if (level >= 1 && level <= 9)
            {
                o.Append('#', level).Append(' ');
            }
            o.AppendLine(line.ToString());
            line.Clear();
        }
    }

    // The stand-in's file format, and reading text from files.
    internal static class DocFile
    {
        private const string Marker = "[Word stand-in document: written by the stand-in for Microsoft Word, not by Word]";

        internal static void Write(Document doc, string path)
        {
            StringBuilder o = new StringBuilder();
            o.AppendLine(Marker);
            string imageDir = path + ".files";
            int imageNo = 0;
            List<Story> stories = doc.HeaderStories.Values.Concat(new[] { doc.Main }).Concat(doc.FooterStories.Values).ToList();
            foreach (Story story in stories.Where(s => s == doc.Main || s.Length > 0))
            {
                o.AppendLine("[" + story.Title + "]");
                story.Write(o, imageDir, ref imageNo);
            }
            File.WriteAllText(path, o.ToString(), new UTF8Encoding(true));
        }

        internal static void Load(Document doc, string path)
        {
            foreach (KeyValuePair<string, string> part in Read(path))
            {
                Story story = doc.Main;
                Match header = Regex.Match(part.Key, @"^(header|footer) (\d+)$");
                if (header.Success)
                {
                    story = doc.HeaderFooterStory(header.Groups[1].Value == "header", int.Parse(header.Groups[2].Value));
                }
                story.Replace(story.Length, story.Length, part.Value, null);
            }
        }

        internal static string ReadMainText(string path)
        {
            return Read(path).Where(p => p.Key == "text").Select(p => p.Value).FirstOrDefault() ?? "";
        }

        // Parts of a file as (story title, text with '\r' paragraph marks).
        private static List<KeyValuePair<string, string>> Read(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            List<KeyValuePair<string, string>> parts = new List<KeyValuePair<string, string>>();
            if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K')
            {
                parts.Add(new KeyValuePair<string, string>("text", DocxText(bytes)));
                return parts;
            }
            string text;
            using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
            {
                text = reader.ReadToEnd();
            }
            if (text.IndexOf('\0') >= 0)
            {
                throw new IOException("The Word stand-in reads text, stand-in and .docx files only, not this file: " + path);
            }
            text = text.Replace("\r\n", "\r").Replace('\n', '\r');
            string[] lines = text.Split('\r');
            if (lines[0] != Marker)
            {
                parts.Add(new KeyValuePair<string, string>("text", text));
                return parts;
            }
            string title = "text";
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i < lines.Length; i++)
            {
                Match section = Regex.Match(lines[i], @"^\[((header|footer) \d+|text)\]$");
                if (section.Success)
                {
                    if (i > 1)
                    {
                        parts.Add(new KeyValuePair<string, string>(title, sb.ToString()));
                    }
                    title = section.Groups[1].Value;
                    sb.Clear();
                }
                else if (i < lines.Length - 1 || lines[i].Length > 0)
                {
                    sb.Append(lines[i]).Append('\r');
                }
            }
            parts.Add(new KeyValuePair<string, string>(title, sb.ToString()));
            return parts;
        }

        private static string DocxText(byte[] bytes)
        {
            const string w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            StringBuilder sb = new StringBuilder();
            using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.GetEntry("word/document.xml");
                if (entry == null)
                {
                    throw new IOException("No word/document.xml in the file.");
                }
                using (XmlReader reader = XmlReader.Create(entry.Open()))
                {
                    bool inText = false;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == w)
                        {
                            switch (reader.LocalName)
                            {
                                case "t":
                                    inText = !reader.IsEmptyElement;
                                    break;
                                case "tab":
                                    sb.Append('\t');
                                    break;
                                case "br":
                                case "cr":
                                    sb.Append(reader.GetAttribute("type", w) == "page" ? '\f' : '\v');
                                    break;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && reader.NamespaceURI == w)
                        {
                            inText = inText && reader.LocalName != "t";
                            if (reader.LocalName == "p")
                            {
                                sb.Append('\r');
                            }
                        }
                        else if (inText && (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace
                            || reader.NodeType == XmlNodeType.SignificantWhitespace))
                        {
                            sb.Append(reader.Value);
                        }
                    }
                }
            }
            return sb.ToString();
        }
    }

    internal static class Util
    {
        // Word's collections count from 1.
        internal static T Item<T>(IList<T> list, int index)
        {
            if (index < 1 || index > list.Count)
            {
                throw new ArgumentException("The requested member of the collection does not exist: " + index);
            }
            return list[index - 1];
        }

        internal static bool IsMissing(object o)
        {
            return o == null || o is System.Reflection.Missing;
        }

        internal static string Str(object o)
        {
            return IsMissing(o) ? null : o.ToString();
        }

        internal static int Int(object o, int missing)
        {
            return IsMissing(o) ? missing : Convert.ToInt32(o);
        }

        // COM booleans: true, or any non-zero number (Word's True is -1).
        internal static bool Flag(object o, bool missing)
        {
            if (IsMissing(o))
            {
                return missing;
            }
            return o is bool ? (bool)o : Convert.ToInt32(o) != 0;
        }

        // Word's search codes outside wildcards: ^p paragraph, ^t tab, ^l line break, ^^ caret.
        internal static string SpecialToRegex(string s)
        {
            return Regex.Escape(s).Replace(@"\^\^", "\u0000").Replace(@"\^p", @"\r").Replace(@"\^t", @"\t").Replace(@"\^l", @"\v").Replace("\u0000", @"\^");
        }

        // Word wildcards: \x literal, ? one character, * shortest run, @ one or more of the previous, {n,m},
        // [..] and [!..] sets, ( ) groups, < > word start and end.
        internal static string WildcardToRegex(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    sb.Append(Regex.Escape(s[++i].ToString()));
                }
                else if (c == '[')
                {
                    int close = s.IndexOf(']', i + 2);
                    if (close < 0)
                    {
                        throw new ArgumentException("Unclosed [ in the wildcard pattern " + s);
                    }
                    string set = s.Substring(i + 1, close - i - 1);
                    sb.Append('[').Append(set.StartsWith("!") ? "^" + set.Substring(1).Replace("\\", "\\\\") : set.Replace("\\", "\\\\").Replace("^", "\\^")).Append(']');
                    i = close;
                }
                else if (c == '{' && s.IndexOf('}', i) > i)
                {
                    int close = s.IndexOf('}', i);
                    sb.Append(s, i, close - i + 1);
                    i = close;
                }
                else
                {
                    sb.Append(c == '*' ? ".*?" : c == '?' ? "." : c == '@' ? "+" : c == '<' ? @"\b(?=\w)" : c == '>' ? @"\b(?<=\w)"
                        : (c == '(' || c == ')') ? c.ToString() : Regex.Escape(c.ToString()));
                }
            }
            return sb.ToString();
        }

        // In a wildcard replacement \1..\9 are the groups and ^& the whole match.
        internal static string WildcardReplacement(string s)
        {
            return Regex.Replace(s.Replace("$", "$$").Replace("^&", "$0"), @"\\([1-9])", "$$$1");
        }

        // The clipboard's text, read on an STA thread (RTF turned into plain text).
        internal static string ClipboardText()
        {
            string result = "";
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    System.Windows.Forms.IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
                    if (data != null && data.GetDataPresent(System.Windows.Forms.DataFormats.Rtf))
                    {
                        string rtf = data.GetData(System.Windows.Forms.DataFormats.Rtf) as string ?? "";
                        using (System.Windows.Forms.RichTextBox box = new System.Windows.Forms.RichTextBox())
                        {
                            try
                            {
                                box.Rtf = rtf;
                                result = box.Text;
                            }
                            catch (ArgumentException)
                            {
                                result = rtf;
                            }
                        }
                    }
                    else if (data != null && data.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText))
                    {
                        result = data.GetData(System.Windows.Forms.DataFormats.UnicodeText) as string ?? "";
                    }
                }
                catch (Exception)
                {
                    // no clipboard: nothing to paste
                }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(5000))
            {
                return "";
            }
            return result.Replace("\r\n", "\r").Replace('\n', '\r');
        }
    }
}
