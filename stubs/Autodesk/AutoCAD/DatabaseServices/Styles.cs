// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): table styles and multileader styles,
// kept in the named-object dictionary's ACAD_TABLESTYLE / ACAD_MLEADERSTYLE dictionaries.
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    [Flags]
    public enum RowType
    {
        DataRow = 1,
        TitleRow = 2,
        HeaderRow = 4
    }

    /// <summary>
    /// Only row text heights, row text styles and one cell margin are modelled here. The host's
    /// TableStyle also holds colours, borders, alignment and further cell-style settings, which
    /// this stub lacks.
    /// </summary>
    public class TableStyle : DBObject, INamedStyle
    {
        private string _name = "";
        private double _titleHeight = 6, _headerHeight = 4.5, _dataHeight = 4.5, _margin = 1.5;
        private ObjectId _titleStyle, _headerStyle, _dataStyle;

        public string Name { get => _name; set { AssertWriteEnabled(); _name = value; } }

        void INamedStyle.SetName(string name) => _name = name;

        /// <summary>Space between a cell's border and its text.</summary>
        public double HorizontalCellMargin { get => _margin; set { AssertWriteEnabled(); _margin = value; } }

        public double TextHeight(RowType rowType) =>
            rowType.HasFlag(RowType.TitleRow) ? _titleHeight : rowType.HasFlag(RowType.HeaderRow) ? _headerHeight : _dataHeight;

        /// <summary>Text height of a cell style by name (Title, Header, Data).</summary>
        public double TextHeight(string cellStyle) => TextHeight(RowOf(cellStyle));

        public ObjectId TextStyle(RowType rowType)
        {
            ObjectId id = rowType.HasFlag(RowType.TitleRow) ? _titleStyle : rowType.HasFlag(RowType.HeaderRow) ? _headerStyle : _dataStyle;
            return !id.IsNull || _db == null ? id : ((SymbolTable)_db.TextStyleTableId.Target).Record("Standard");
        }

        internal static RowType RowOf(string cellStyle) =>
            string.Equals(cellStyle, "Title", StringComparison.OrdinalIgnoreCase) ? RowType.TitleRow
            : string.Equals(cellStyle, "Header", StringComparison.OrdinalIgnoreCase) ? RowType.HeaderRow : RowType.DataRow;

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Name", _name);
            f.Write("TitleTextHeight", _titleHeight);
            f.Write("HeaderTextHeight", _headerHeight);
            f.Write("DataTextHeight", _dataHeight);
            f.Write("CellMargin", _margin);
            f.Write("TitleTextStyle", _titleStyle);
            f.Write("HeaderTextStyle", _headerStyle);
            f.Write("DataTextStyle", _dataStyle);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _name = f.ReadString("Name", _name);
            _titleHeight = f.ReadDouble("TitleTextHeight", _titleHeight);
            _headerHeight = f.ReadDouble("HeaderTextHeight", _headerHeight);
            _dataHeight = f.ReadDouble("DataTextHeight", _dataHeight);
            _margin = f.ReadDouble("CellMargin", _margin);
            _titleStyle = f.Has("TitleTextStyle") ? f.ReadObjectId("TitleTextStyle") : _titleStyle;
            _headerStyle = f.Has("HeaderTextStyle") ? f.ReadObjectId("HeaderTextStyle") : _headerStyle;
            _dataStyle = f.Has("DataTextStyle") ? f.ReadObjectId("DataTextStyle") : _dataStyle;
        }
    }

    /// <summary>
    /// Only text height, scale, annotative state, content type and text style are kept here. The
    /// host's MLeaderStyle also carries leader line, arrowhead, landing and block content settings.
    /// </summary>
    public class MLeaderStyle : DBObject, INamedStyle
    {
        private string _name = "";
        private double _textHeight = MText.DefaultHeight, _scale = 1;
        private ObjectId _textStyle;
        private AnnotativeStates _annotative = AnnotativeStates.False;
        private ContentType _contentType = ContentType.MTextContent;

        public string Name { get => _name; set { AssertWriteEnabled(); _name = value; } }

        void INamedStyle.SetName(string name) => _name = name;

        public double TextHeight { get => _textHeight; set { AssertWriteEnabled(); _textHeight = value; } }
        public double Scale { get => _scale; set { AssertWriteEnabled(); _scale = value; } }
        public AnnotativeStates Annotative { get => _annotative; set { AssertWriteEnabled(); _annotative = value; } }
        public ContentType ContentType { get => _contentType; set { AssertWriteEnabled(); _contentType = value; } }

        public ObjectId TextStyleId
        {
            get => !_textStyle.IsNull || _db == null ? _textStyle : ((SymbolTable)_db.TextStyleTableId.Target).Record("Standard");
            set
            {
                AssertWriteEnabled();
                _textStyle = value;
            }
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Name", _name);
            f.Write("TextHeight", _textHeight);
            f.Write("Scale", _scale);
            f.Write("Annotative", _annotative);
            f.Write("ContentType", _contentType);
            f.Write("TextStyle", _textStyle);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _name = f.ReadString("Name", _name);
            _textHeight = f.ReadDouble("TextHeight", _textHeight);
            _scale = f.ReadDouble("Scale", _scale);
            _annotative = f.ReadEnum("Annotative", _annotative);
            _contentType = f.ReadEnum("ContentType", _contentType);
            _textStyle = f.Has("TextStyle") ? f.ReadObjectId("TextStyle") : _textStyle;
        }
    }
}
