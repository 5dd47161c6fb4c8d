// Stand-in for Microsoft.Office.Interop.Excel and its VBA editor (Microsoft.Vbe.Interop): a workbook is its sheets'
// cells, saved as plain text. VBA cannot run here: Run and the removal of a module are noted in the workbook instead,
// as is the file format that it is saved in.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlExcel8 = 56 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application : _Application { }

    public class _Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public Application Application => (Application)this;
        public Workbook ActiveWorkbook => Workbooks.Open.Last();
        public Vbe.Interop.VBE VBE => new Vbe.Interop.VBE { Notes = ActiveWorkbook.Notes };

        /// <summary>
        /// Only records the macro name and its arguments in the active workbook and returns an
        /// empty string, where Excel runs the macro and returns its result.
        /// </summary>
        public object Run(object Macro, params object[] Args)
        {
            ActiveWorkbook.Notes.Add("Run " + Macro + "(" + string.Join(", ", Args) + ")");
            return "";
        }

        public void Quit() => Workbooks.Close();
    }

    public class Workbooks
    {
        internal List<Workbook> Open = new List<Workbook>();

        public Workbook Add(object Template)
        {
            if (!File.Exists((string)Template))
                throw new FileNotFoundException("Template not found", (string)Template);
            var workbook = new Workbook { Owner = this };
            Open.Add(workbook);
            return workbook;
        }

        public void Close() => Open.Clear();
    }

    public class Workbook
    {
        internal Workbooks Owner;
        internal List<string> Notes = new List<string>();
        public Sheets Sheets { get; } = new Sheets();

        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange)
        {
            var lines = Sheets.ByName.SelectMany(sheet => sheet.Value.Cells.Select(cell => sheet.Key + "!" + cell.Key + "\t" + cell.Value));
            File.WriteAllLines((string)Filename, lines.Concat(Notes).Concat(FileFormat == null ? new string[0] : new[] { "Saved as " + FileFormat }));
        }

        public void Close() => Owner.Open.Remove(this);
    }

    // Sheets by number (1 is Sheet1) or by name
    public class Sheets
    {
        internal SortedDictionary<string, Worksheet> ByName = new SortedDictionary<string, Worksheet>();

        public object this[object Index]
        {
            get
            {
                // A sheet that doesn't exist is created empty, either under the given name or as
                // Sheet plus the number, where Excel fails on a missing sheet.
                string name = Index as string ?? "Sheet" + Index;
                ByName.TryAdd(name, new Worksheet());
                return ByName[name];
            }
        }
    }

    public class Worksheet
    {
        internal Dictionary<string, object> Cells = new Dictionary<string, object>();
        public Worksheet Range => this;
        public Range this[object Cell1] => new Range { Sheet = this, Address = Cell1.ToString() };
    }

    public class Range
    {
        internal Worksheet Sheet;
        internal string Address;

        // Writes the records from the range's top-left cell
        public int CopyFromRecordset(object Data)
        {
            string topLeft = Address.Split(':')[0];
            string letters = new string(topLeft.TakeWhile(char.IsLetter).ToArray());
            int column = letters.Aggregate(0, (n, c) => n * 26 + char.ToUpper(c) - 'A' + 1);
            int row = int.Parse(topLeft.Substring(letters.Length));
            DataTable table = ((ADODB.Recordset)Data).Table;
            for (int r = 0; r < table.Rows.Count; r++)
                for (int c = 0; c < table.Columns.Count; c++)
                    Sheet.Cells[ColumnName(column + c) + (row + r)] = table.Rows[r][c];
            return table.Rows.Count;
        }

        static string ColumnName(int column) => column <= 26 ? ((char)('A' + column - 1)).ToString() : ColumnName((column - 1) / 26) + ColumnName((column - 1) % 26 + 1);
    }
}

namespace Microsoft.Vbe.Interop
{
    public class VBE
    {
        internal List<string> Notes;
        public VBProject ActiveVBProject => new VBProject { VBComponents = new VBComponents { Notes = Notes } };
    }

    public class VBProject
    {
        public VBComponents VBComponents { get; internal set; }
    }

    public class VBComponents
    {
        internal List<string> Notes;
        public VBComponent Item(object Index) => new VBComponent { Name = Index.ToString() };
        /// <summary>
        /// Only notes the removal in the workbook, where Excel's VBA project actually loses the
        /// module.
        /// </summary>
        public void Remove(VBComponent Component) => Notes.Add("Remove " + Component.Name);
    }

    public class VBComponent
    {
        internal string Name;
    }
}
