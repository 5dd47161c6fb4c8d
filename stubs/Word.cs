// Stand-in for Microsoft.Office.Interop.Word: a document is plain text, with a form feed for each page break,
// saved as plain text with its bookmarks and footer. A closed document or a quit Word refuses further calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdInformation { wdActiveEndPageNumber = 3 }
    public enum WdBreakType { wdPageBreak = 7 }
    public enum WdUnits { wdWord = 2, wdLine = 5, wdStory = 6 }
    public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1 }
    public enum WdPageNumberAlignment { wdAlignPageNumberRight = 2 }

    public class Application
    {
        internal List<Document> Open = new List<Document>();
        bool quit;

        internal T Live<T>(T value) => quit ? throw new COMException("The object invoked has disconnected from its clients.") : value;
        public Documents Documents => Live(new Documents { Application = this });
        public Selection Selection => Live(new Selection { Document = ActiveDocument });
        public Document ActiveDocument => Live(Open.Last());

        public void Quit()
        {
            Live(Open).ForEach(document => document.Closed = true);
            quit = true;
        }
    }

    public class Documents
    {
        internal Application Application;

        public Document Add(object Template)
        {
            var document = new Document { Application = Application, Text = File.ReadAllText((string)Template) };
            Application.Open.Add(document);
            return document;
        }
    }

    public class Document
    {
        internal Application Application;
        internal bool Closed;
        internal string Text;
        internal int Cursor;
        internal Section Section = new Section();

        internal T Live<T>(T value) => Closed ? throw new COMException("The object has been deleted.") : value;
        internal int Pages(int end) => Text.Take(end).Count(c => c == '\f') + 1;
        public Dictionary<int, Section> Sections => Live(new Dictionary<int, Section> { [1] = Section });
        public Range Content => Live(new Range { Document = this, End = Text.Length });
        public Bookmarks Bookmarks { get; } = new Bookmarks();

        public void SaveAs(object FileName)
        {
            HeaderFooter footer = Section.Footer;
            File.WriteAllText((string)FileName, Live(Text) + "\n[Bookmarks]\n" + string.Concat(Bookmarks.Starts.Select(mark => mark.Key + "\t" + mark.Value + "\n")) +
                "[Footer]\n" + footer.Range.Text + "\tpage numbers " + footer.Alignment + " on " + Pages(Text.Length) + " pages\n");
        }

        public void Close()
        {
            Live(Application.Open).Remove(this);
            Closed = true;
        }
    }

    public class Bookmarks
    {
        internal Dictionary<string, int> Starts = new Dictionary<string, int>();
        public void Add(string Name, object Range) => Starts[Name] = ((Range)Range).Start;
    }

    public class Section
    {
        internal HeaderFooter Footer = new HeaderFooter();
        public Dictionary<WdHeaderFooterIndex, HeaderFooter> Footers => new Dictionary<WdHeaderFooterIndex, HeaderFooter> { [WdHeaderFooterIndex.wdHeaderFooterPrimary] = Footer };
    }

    // A footer: its text and the alignment of its page numbers
    public class HeaderFooter
    {
        internal WdPageNumberAlignment? Alignment;
        public Range Range { get; } = new Range();
        public HeaderFooter PageNumbers => this;
        /// <summary>
        /// Keeps only the alignment and ignores FirstPage, which in Word decides whether the first
        /// page shows a number.
        /// </summary>
        public void Add(WdPageNumberAlignment PageNumberAlignment, bool FirstPage) => Alignment = PageNumberAlignment;
    }

    public class Range
    {
        internal Document Document;
        public int Start { get; set; }
        public int End { get; set; }
        Find find;
        public string Text { get; set; }
        public Find Find => find ??= new Find { Range = this };

        public void SetRange(int Start, int End) => (this.Start, this.End) = (Start, End);
    }

    public class Find
    {
        internal Range Range;

        // Finds the text (^m: a page break) inside the range and makes the range that text
        public bool Execute(object FindText)
        {
            string text = Range.Document.Live(Range.Document.Text).Substring(Range.Start, Range.End - Range.Start), find = ((string)FindText).Replace("^m", "\f");
            int at = text.IndexOf(find, System.StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
                Range.SetRange(Range.Start + at, Range.Start + at + find.Length);
            return at >= 0;
        }
    }

    public class Selection
    {
        internal Document Document;

        void Insert(string text)
        {
            Document.Text = Document.Text.Insert(Document.Cursor, text);
            Document.Cursor += text.Length;
        }

        /// <summary>
        /// Reads the file as plain text at the cursor and ignores the other four arguments, where
        /// Word would convert a document file's format.
        /// </summary>
        public void InsertFile(string FileName, object Range, object ConfirmConversions, object Link, object Attachment) => Insert(File.ReadAllText(FileName));
        public void InsertBreak(WdBreakType Type) => Insert("\f");
        public object get_Information(WdInformation Type) => Document.Pages(Document.Cursor);
        public void EndKey(WdUnits Unit) => Document.Cursor = Document.Text.Length;
        /// <summary>
        /// Ignores Unit and Count and always moves to the last newline or form feed before the
        /// cursor, where Word moves up Count lines.
        /// </summary>
        public void MoveUp(WdUnits Unit, int Count) => Document.Cursor = System.Math.Max(0, Document.Text.LastIndexOfAny(new[] { '\n', '\f' }, System.Math.Max(0, Document.Cursor - 1)));

        // Deletes the word at the insertion point, or the break there
        public void Delete(WdUnits Unit, int Count)
        {
            string text = Document.Text;
            int end = Document.Cursor;
            while (end < text.Length && char.IsLetterOrDigit(text[end])) end++;
            // Unit and Count are ignored: the run of letters and digits goes, or one character if
            // there is none, then the trailing spaces; Word deletes Count units instead.
            end = end == Document.Cursor ? System.Math.Min(end + 1, text.Length) : end;
            while (end < text.Length && text[end] == ' ') end++;
            Document.Text = text.Remove(Document.Cursor, end - Document.Cursor);
        }
    }
}
