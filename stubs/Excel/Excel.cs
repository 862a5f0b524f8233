// Stand-in for Microsoft Excel driven through COM (the Interop.Excel types that UploadTemplate.cs
// imports with `using Excel;`). Only the types and members that UploadTemplate calls are here. A
// workbook keeps its sheet names and cell values in memory; SaveAs writes them to the named file
// as plain text (a "[sheet name]" line, then one line per row with cells separated by tabs), and
// Workbooks.Open reads such a file back. Fonts and column widths are kept but not written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Excel
{
    public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }

    public interface _Application
    {
        Workbooks Workbooks { get; }
        Range Columns { get; }
        void Quit();
    }

    public class ApplicationClass : _Application
    {
        private readonly Workbooks workbooks = new Workbooks();
        private readonly Range columns = new Range(null, 0, 0);

        public Workbooks Workbooks { get { return workbooks; } }
        public Range Columns { get { return columns; } }
        public void Quit() { workbooks.Close(); }
    }

    public class Workbooks
    {
        private readonly List<Workbook> open = new List<Workbook>();

        public Workbook Add(object template)
        {
            Workbook workbook = new Workbook();
            workbook.Worksheets.Add(new Worksheet("Sheet1"));
            open.Add(workbook);
            return workbook;
        }

        public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password,
            object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable,
            object notify, object converter, object addToMru, object local, object corruptLoad)
        {
            Workbook workbook = new Workbook();
            Worksheet sheet = null;
            foreach (string line in File.ReadAllLines(filename))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    sheet = new Worksheet(line.Substring(1, line.Length - 2));
                    workbook.Worksheets.Add(sheet);
                }
                else if (sheet != null)
                {
                    sheet.AddRow(line.Split('\t'));
                }
            }
            open.Add(workbook);
            return workbook;
        }

        public void Close() { open.Clear(); }
    }

    public class Workbook
    {
        private readonly Sheets sheets = new Sheets();

        public Sheets Worksheets { get { return sheets; } }

        public void Close(object saveChanges, object filename, object routeWorkbook) { }
    }

    public class Sheets
    {
        private readonly List<Worksheet> list = new List<Worksheet>();

        internal void Add(Worksheet sheet) { list.Add(sheet); }

        /// <summary>Sheets are numbered from 1, as in Excel.</summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public object this[object index] { get { return get_Item(index); } }
        public object get_Item(object index) { return list[Convert.ToInt32(index) - 1]; }
    }

    public class Worksheet
    {
        private readonly Dictionary<Tuple<int, int>, object> cells = new Dictionary<Tuple<int, int>, object>();
        private int rows;

        public Worksheet(string name) { Name = name; }

        public string Name { get; set; }

        public Range Cells { get { return new Range(this, 0, 0); } }

        internal object GetValue(int row, int column)
        {
            object value;
            return cells.TryGetValue(Tuple.Create(row, column), out value) ? value : null;
        }

        internal void SetValue(int row, int column, object value)
        {
            cells[Tuple.Create(row, column)] = value;
            rows = Math.Max(rows, row);
        }

        internal void AddRow(string[] values)
        {
            rows++;
            for (int column = 0; column < values.Length; column++)
            {
                if (values[column].Length > 0) SetValue(rows, column + 1, values[column]);
            }
        }

        /// <summary>Writes this sheet to the file.</summary>
        public void SaveAs(string filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, object addToMru, object textCodepage,
            object textVisualLayout, object local)
        {
            int columns = cells.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
            List<string> lines = new List<string> { "[" + Name + "]" };
            for (int row = 1; row <= rows; row++)
            {
                lines.Add(string.Join("\t", Enumerable.Range(1, columns).Select(c => Convert.ToString(GetValue(row, c)))));
            }
            File.WriteAllLines(filename, lines);
        }
    }

    /// <summary>A whole sheet or column set (row and column 0), or one cell.</summary>
    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, column;
        private readonly Font font = new Font();

        internal Range(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>The cell at (row, column), numbered from 1; setting it sets the cell's value.</summary>
        public object this[object rowIndex, object columnIndex]
        {
            get { return new Range(sheet, Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex)); }
            set { sheet.SetValue(Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex), value); }
        }

        public Range Cells { get { return this; } }
        public Font Font { get { return font; } }
        public object ColumnWidth { get; set; }
    }

    public class Font
    {
        public object Bold { get; set; }
    }
}
