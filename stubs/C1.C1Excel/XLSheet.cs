// Replacement for ComponentOne's C1.C1Excel sheets, rows, columns and cells, a commercial library
// that no registry serves. A sheet grows to reach any cell that is asked for.
using ClosedXML.Excel;
using System.Collections;
using System.Collections.Generic;

namespace C1.C1Excel
{
    /// <summary>
    /// Holds a workbook's sheets as lists of rows, each a list of cells, with a separate list of
    /// column settings. WriteTo copies a sheet into a ClosedXML worksheet with one-based row and
    /// column numbers. It turns twip heights into points by dividing by 20, and twip widths into
    /// characters by dividing by 15 and then by 7. Cells with neither a value nor a style, from the
    /// cell or else its row, are skipped.
    /// </summary>
    public class XLSheetCollection : IEnumerable<XLSheet>
    {
        private readonly C1XLBook _book;
        private readonly List<XLSheet> _sheets = new List<XLSheet>();

        internal XLSheetCollection(C1XLBook book)
        {
            _book = book;
        }

        public XLSheet this[int index] => _sheets[index];

        public XLSheet Add(string name)
        {
            var sheet = new XLSheet(_book, name);
            _sheets.Add(sheet);
            return sheet;
        }

        public IEnumerator<XLSheet> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class XLSheet
    {
        internal XLSheet(C1XLBook book, string name)
        {
            Book = book;
            Name = name;
            Rows = new XLRowCollection();
            Columns = new XLColumnCollection();
        }

        public C1XLBook Book { get; private set; }
        public string Name { get; set; }
        public int DefaultRowHeight { get; set; }
        public bool Locked { get; set; }
        public XLRowCollection Rows { get; private set; }
        public XLColumnCollection Columns { get; private set; }

        public XLCell this[int row, int col]
        {
            get
            {
                XLRow xlRow = Rows[row];
                Columns.Grow(col);
                while (xlRow.Cells.Count <= col)
                    xlRow.Cells.Add(new XLCell());
                return xlRow.Cells[col];
            }
        }

        internal void WriteTo(IXLWorksheet worksheet)
        {
            for (int row = 0; row < Rows.Count; row++)
            {
                XLRow xlRow = Rows[row];
                if (xlRow.Height >= 0)
                    worksheet.Row(row + 1).Height = xlRow.Height / 20.0;
                for (int col = 0; col < xlRow.Cells.Count; col++)
                {
                    XLCell cell = xlRow.Cells[col];
                    XLStyle style = cell.Style ?? xlRow.Style;
                    if (cell.Value == null && style == null)
                        continue;
                    IXLCell target = worksheet.Cell(row + 1, col + 1);
                    if (cell.Value is string)
                        target.SetValue((string)cell.Value);
                    else if (cell.Value != null)
                        target.Value = cell.Value;
                    if (!string.IsNullOrEmpty(cell.Hyperlink))
                        target.Hyperlink = new XLHyperlink(cell.Hyperlink);
                    style?.ApplyTo(target.Style);
                }
            }
            for (int col = 0; col < Columns.Count; col++)
            {
                IXLColumn column = worksheet.Column(col + 1);
                if (Columns[col].Width >= 0)
                    column.Width = Columns[col].Width / 15.0 / 7.0; // twips to pixels to characters
                if (!Columns[col].Visible)
                    column.Hide();
            }
        }
    }

    public class XLCell
    {
        public object Value { get; set; }
        public XLStyle Style { get; set; }
        public string Hyperlink { get; set; }
    }

    public class XLRow
    {
        internal List<XLCell> Cells = new List<XLCell>();
        public XLStyle Style { get; set; }
        // in twips, -1 for the default height
        public int Height { get; set; } = -1;
    }

    public class XLColumn
    {
        // in twips, -1 for the default width
        public int Width { get; set; } = -1;
        public bool Visible { get; set; } = true;
    }

    public class XLRowCollection
    {
        private readonly List<XLRow> _rows = new List<XLRow>();

        public int Count => _rows.Count;

        public XLRow this[int index]
        {
            get
            {
                while (_rows.Count <= index)
                    _rows.Add(new XLRow());
                return _rows[index];
            }
        }

        public void Insert(int index)
        {
            while (_rows.Count < index)
                _rows.Add(new XLRow());
            _rows.Insert(index, new XLRow());
        }
    }

    public class XLColumnCollection
    {
        private readonly List<XLColumn> _columns = new List<XLColumn>();

        public int Count => _columns.Count;

        public XLColumn this[int index]
        {
            get
            {
                Grow(index);
                return _columns[index];
            }
        }

        internal void Grow(int index)
        {
            while (_columns.Count <= index)
                _columns.Add(new XLColumn());
        }
    }
}
