// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): tables. Position is the top-left
// corner; rows run down and columns to the right (turned by Rotation). Row 0 takes the style's Title
// cell style, row 1 Header, the others Data, until Rows[i].Style says otherwise. GenerateLayout sets
// each row's height from its tallest text (lines 5/3 of the text height apart) and the style's margins.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    [Flags]
    public enum CellStates
    {
        Undefined = 0,
        ContentLocked = 1,
        ContentReadOnly = 2,
        FormatLocked = 16,
        FormatReadOnly = 32,
        Locked = ContentLocked | FormatLocked
    }

    /// <summary>
    /// Merged cells, borders, colours and formats are not modelled in this stub. The host's Table
    /// supports all of these.
    /// </summary>
    public class Table : BlockReference
    {
        internal sealed class CellData
        {
            public string Text = "";
            public double? TextHeight;
            public ObjectId? TextStyle;
            public CellStates State;
        }

        internal List<List<CellData>> _cells = new List<List<CellData>>();
        internal List<double> _widths = new List<double>();
        internal List<double> _heights = new List<double>();
        internal List<string> _rowStyles = new List<string>();
        private ObjectId _tableStyle;

        public Table()
        {
            Cells = new CellRange(this);
            Rows = new RowsCollection(this);
            Columns = new ColumnsCollection(this);
        }

        public CellRange Cells { get; }
        public RowsCollection Rows { get; }
        public ColumnsCollection Columns { get; }

        public ObjectId TableStyle
        {
            get => _tableStyle.IsNull ? (_db?.Tablestyle ?? ObjectId.Null) : _tableStyle;
            set
            {
                AssertWriteEnabled();
                _tableStyle = value;
            }
        }

        public string TableStyleName => (TableStyle.Target as TableStyle)?.Name ?? "";

        internal TableStyle Style => TableStyle.Target as TableStyle;

        public double Width => _widths.Sum();
        public double Height => _heights.Sum();

        internal void Check(int row, int column)
        {
            if (row < 0 || row >= _cells.Count || column < 0 || column >= _widths.Count)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidIndex");
        }

        internal string RowStyle(int row) => _rowStyles[row] ?? (row == 0 ? "Title" : row == 1 ? "Header" : "Data");

        internal double StyleTextHeight(int row) => Style?.TextHeight(RowStyle(row)) ?? 4.5;

        public void SetSize(int rows, int columns)
        {
            AssertWriteEnabled();
            if (rows < 1 || columns < 1)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            double defWidth = _widths.Count > 0 ? _widths.Last() : 63.5;
            while (_widths.Count < columns) _widths.Add(defWidth);
            if (_widths.Count > columns) _widths.RemoveRange(columns, _widths.Count - columns);
            while (_cells.Count < rows)
            {
                _cells.Add(new List<CellData>());
                _heights.Add(0);
                _rowStyles.Add(null);
            }
            if (_cells.Count > rows)
            {
                _cells.RemoveRange(rows, _cells.Count - rows);
                _heights.RemoveRange(rows, _heights.Count - rows);
                _rowStyles.RemoveRange(rows, _rowStyles.Count - rows);
            }
            foreach (List<CellData> row in _cells)
            {
                while (row.Count < columns) row.Add(new CellData());
                if (row.Count > columns) row.RemoveRange(columns, row.Count - columns);
            }
            GenerateLayout();
        }

        /// <summary>Row heights from the texts: the tallest cell's lines plus the margins above and below.</summary>
        public void GenerateLayout()
        {
            double margin = Style?.HorizontalCellMargin ?? 1.5;
            for (int r = 0; r < _cells.Count; r++)
            {
                double h = 0;
                for (int c = 0; c < _cells[r].Count; c++)
                {
                    double th = _cells[r][c].TextHeight ?? StyleTextHeight(r);
                    int lines = MText.PlainLines(_cells[r][c].Text).Length;
                    h = Math.Max(h, th + (lines - 1) * th * 5 / 3);
                }
                _heights[r] = h + 2 * margin;
            }
        }

        /// <summary>
        /// forceUpdate is ignored here, and the call only recomputes row heights. The host rebuilds
        /// the table's block graphics.
        /// </summary>
        public void RecomputeTableBlock(bool forceUpdate) => GenerateLayout();

        public override Extents3d GeometricExtents
        {
            get
            {
                Vector3d x = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0), y = new Vector3d(-Math.Sin(Rotation), Math.Cos(Rotation), 0);
                Extents3d e = new Extents3d(Position, Position);
                e.AddPoint(Position + x * Width);
                e.AddPoint(Position - y * Height);
                e.AddPoint(Position + x * Width - y * Height);
                return e;
            }
        }

        internal override void OnSetDatabaseDefaults(Database db)
        {
            if (_tableStyle.IsNull)
                _tableStyle = db.Tablestyle;
        }

        /// <summary>Rows, Columns, ColumnWidth (each), RowHeight (each), RowStyle (each, empty = by position),
        /// Cell = row,column,text; CellTextHeight = row,column,h; CellTextStyle = row,column,handle; CellState = row,column,state.</summary>
        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("TableStyle", _tableStyle);
            f.Write("Rows", (long)_cells.Count);
            f.Write("Columns", (long)_widths.Count);
            foreach (double w in _widths) f.Write("ColumnWidth", w);
            foreach (double h in _heights) f.Write("RowHeight", h);
            foreach (string s in _rowStyles) f.Write("RowStyle", s ?? "");
            for (int r = 0; r < _cells.Count; r++)
                for (int c = 0; c < _cells[r].Count; c++)
                {
                    CellData d = _cells[r][c];
                    string at = r + "," + c + ",";
                    if (d.Text.Length > 0) f.Write("Cell", at + d.Text);
                    if (d.TextHeight != null) f.Write("CellTextHeight", at + DwgFiler.Format(d.TextHeight.Value));
                    if (d.TextStyle != null)
                    {
                        f.Remember(d.TextStyle.Value);
                        f.Write("CellTextStyle", at + d.TextStyle.Value.Handle);
                    }
                    if (d.State != CellStates.Undefined) f.Write("CellState", at + d.State);
                }
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _tableStyle = f.Has("TableStyle") ? f.ReadObjectId("TableStyle") : _tableStyle;
            int rows = f.ReadInt("Rows", 0), cols = f.ReadInt("Columns", 0);
            _widths = f.ReadAll("ColumnWidth").Select(DwgFiler.ParseDouble).ToList();
            while (_widths.Count < cols) _widths.Add(63.5);
            _heights = f.ReadAll("RowHeight").Select(DwgFiler.ParseDouble).ToList();
            while (_heights.Count < rows) _heights.Add(0);
            _rowStyles = f.ReadAll("RowStyle").Select(s => s.Length == 0 ? null : s).ToList();
            while (_rowStyles.Count < rows) _rowStyles.Add(null);
            _cells = Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, cols).Select(c => new CellData()).ToList()).ToList();
            foreach (string s in f.ReadAll("Cell")) At(s, out string rest).Text = rest;
            foreach (string s in f.ReadAll("CellTextHeight")) { CellData d = At(s, out string rest); d.TextHeight = DwgFiler.ParseDouble(rest); }
            foreach (string s in f.ReadAll("CellTextStyle")) { CellData d = At(s, out string rest); d.TextStyle = f.ParseObjectId(rest); }
            foreach (string s in f.ReadAll("CellState")) { CellData d = At(s, out string rest); d.State = (CellStates)Enum.Parse(typeof(CellStates), rest); }
            if (rows > 0 && !f.Has("RowHeight"))
                GenerateLayout();
        }

        private CellData At(string s, out string rest)
        {
            string[] p = s.Split(new[] { ',' }, 3);
            rest = p.Length > 2 ? p[2] : "";
            return _cells[int.Parse(p[0])][int.Parse(p[1])];
        }
    }

    public class CellRange
    {
        private readonly Table _table;

        internal CellRange(Table table)
        {
            _table = table;
        }

        public Cell this[int row, int column]
        {
            get
            {
                _table.Check(row, column);
                return new Cell(_table, row, column);
            }
        }

        /// <summary>Empties the text of every cell.</summary>
        public void DeleteContent()
        {
            _table.AssertWriteEnabled();
            foreach (List<Table.CellData> row in _table._cells)
                foreach (Table.CellData c in row)
                    c.Text = "";
        }
    }

    public class Cell
    {
        private readonly Table _table;
        private readonly int _row, _column;

        internal Cell(Table table, int row, int column)
        {
            _table = table;
            _row = row;
            _column = column;
        }

        private Table.CellData Data => _table._cells[_row][_column];

        public string TextString
        {
            get => Data.Text;
            set
            {
                _table.AssertWriteEnabled();
                Data.Text = value ?? "";
            }
        }

        public double? TextHeight
        {
            get => Data.TextHeight ?? _table.StyleTextHeight(_row);
            set
            {
                _table.AssertWriteEnabled();
                Data.TextHeight = value;
            }
        }

        public ObjectId? TextStyleId
        {
            get => Data.TextStyle ?? _table.Style?.TextStyle(TableStyle.RowOf(_table.RowStyle(_row)));
            set
            {
                _table.AssertWriteEnabled();
                Data.TextStyle = value;
            }
        }

        public CellStates State
        {
            get => Data.State;
            set
            {
                _table.AssertWriteEnabled();
                Data.State = value;
            }
        }

        public CellContentsCollection Contents => new CellContentsCollection(this);
    }

    public class CellContentsCollection
    {
        private readonly Cell _cell;

        internal CellContentsCollection(Cell cell)
        {
            _cell = cell;
        }

        /// <summary>
        /// Only index 0 exists in this stub, holding one text per cell. In the host a cell can hold
        /// several contents (text, blocks, fields), and the collection also offers Count and Add.
        /// </summary>
        public CellContent this[int index] => index == 0 ? new CellContent(_cell) : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class CellContent
    {
        private readonly Cell _cell;

        internal CellContent(Cell cell)
        {
            _cell = cell;
        }

        public string TextString { get => _cell.TextString; set => _cell.TextString = value; }
    }

    public class RowsCollection
    {
        private readonly Table _table;

        internal RowsCollection(Table table)
        {
            _table = table;
        }

        public int Count => _table._cells.Count;

        public Row this[int index] => index >= 0 && index < Count ? new Row(_table, index) : throw new ArgumentOutOfRangeException(nameof(index));
    }

    /// <summary>
    /// Only the cell style is exposed here. The host's Row also has Height and formatting members,
    /// so row heights in this stub come only from GenerateLayout.
    /// </summary>
    public class Row
    {
        private readonly Table _table;
        private readonly int _index;

        internal Row(Table table, int index)
        {
            _table = table;
            _index = index;
        }

        /// <summary>The cell style of the row (Title, Header, Data).</summary>
        public string Style
        {
            get => _table.RowStyle(_index);
            set
            {
                _table.AssertWriteEnabled();
                _table._rowStyles[_index] = value;
            }
        }
    }

    public class ColumnsCollection
    {
        private readonly Table _table;

        internal ColumnsCollection(Table table)
        {
            _table = table;
        }

        public int Count => _table._widths.Count;

        public Column this[int index] => index >= 0 && index < Count ? new Column(_table, index) : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class Column
    {
        private readonly Table _table;
        private readonly int _index;

        internal Column(Table table, int index)
        {
            _table = table;
            _index = index;
        }

        public double Width
        {
            get => _table._widths[_index];
            set
            {
                _table.AssertWriteEnabled();
                _table._widths[_index] = value;
            }
        }
    }

    public class BlockReference : Entity
    {
        private Point3d _position;
        private double _rotation;

        public Point3d Position { get => _position; set { AssertWriteEnabled(); _position = value; } }
        public double Rotation { get => _rotation; set { AssertWriteEnabled(); _rotation = value; } }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Position", _position);
            f.Write("Rotation", _rotation);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _position = f.ReadPoint3d("Position", _position);
            _rotation = f.ReadDouble("Rotation", _rotation);
        }
    }
}
