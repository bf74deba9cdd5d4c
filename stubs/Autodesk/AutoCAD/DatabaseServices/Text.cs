// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): multiline text, single-line text and
// multileaders. There are no fonts here: a character is taken as CharWidth times the text height wide
// (a plain monospaced estimate), lines are 5/3 of the height apart.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9
    }

    public enum ContentType
    {
        NoneContent = 0,
        BlockContent = 1,
        MTextContent = 2,
        ToleranceContent = 3
    }

    public enum TextAlignmentType
    {
        LeftAlignment = 0,
        CenterAlignment = 1,
        RightAlignment = 2
    }

    public enum AnnotativeStates
    {
        NotApplicable = 0,
        False = 1,
        True = 2
    }

    public class MText : Entity
    {
        internal const double CharWidth = 0.8;
        internal const double DefaultHeight = 2.5;

        private string _contents = "";
        private Point3d _location;
        /// <summary>
        /// _width never narrows the text: ActualWidth and the extents ignore it, so no line wraps
        /// here, whereas in AutoCAD a nonzero Width wraps the text at that width.
        /// </summary>
        private double _textHeight = DefaultHeight, _rotation, _width, _height;
        private ObjectId _textStyle;
        /// <summary>
        /// _attachment has no public property here, unlike AutoCAD's MText.Attachment, so it stays
        /// TopLeft unless ReadFields restores another value; GeometricExtents still places the box
        /// by it.
        /// </summary>
        private AttachmentPoint _attachment = AttachmentPoint.TopLeft;

        public string Contents { get => _contents; set { AssertWriteEnabled(); _contents = value ?? ""; } }
        public Point3d Location { get => _location; set { AssertWriteEnabled(); _location = value; } }
        public double TextHeight { get => _textHeight; set { AssertWriteEnabled(); _textHeight = value; } }
        public double Height { get => _height; set { AssertWriteEnabled(); _height = value; } }
        public double Rotation { get => _rotation; set { AssertWriteEnabled(); _rotation = value; } }
        public double Width { get => _width; set { AssertWriteEnabled(); _width = value; } }

        public ObjectId TextStyleId
        {
            get => _textStyle.IsNull ? (_db?.Textstyle ?? ObjectId.Null) : _textStyle;
            set
            {
                AssertWriteEnabled();
                _textStyle = value;
            }
        }

        public string TextStyleName => (TextStyleId.Target as SymbolTableRecord)?.Name ?? "";

        internal static string[] PlainLines(string contents)
        {
            string s = Regex.Replace(contents, @"\\[Pp]", "\n");
            s = Regex.Replace(s, @"\\[ACcFfHhQqTtWw][^;]*;", "");
            s = Regex.Replace(s, @"\\S([^^;]*)[\^#/]([^;]*);", "$1/$2");
            s = Regex.Replace(s, @"\\[LlOoKk]", "");
            s = s.Replace("\\~", " ").Replace("\\{", "\u0001").Replace("\\}", "\u0002").Replace("{", "").Replace("}", "")
                .Replace("\u0001", "{").Replace("\u0002", "}").Replace("\\\\", "\\").Replace("\r", "");
            return s.Split('\n');
        }

        private string[] Lines() => PlainLines(_contents);

        public double ActualWidth => _contents.Length == 0 ? 0 : Lines().Max(l => l.Length) * CharWidth * _textHeight;

        public double ActualHeight
        {
            get
            {
                if (_contents.Length == 0)
                    return 0;
                int n = Lines().Length;
                return _textHeight + (n - 1) * _textHeight * 5 / 3;
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                if (_contents.Length == 0)
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidExtents, "eInvalidExtents");
                double w = ActualWidth, h = ActualHeight;
                int col = ((int)_attachment - 1) % 3, row = ((int)_attachment - 1) / 3;
                double left = -w * col / 2, top = h * row / 2;
                Vector3d x = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0), y = new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0);
                Point3d corner = _location + x * left + y * top;
                Extents3d e = new Extents3d(corner, corner);
                e.AddPoint(corner + x * w);
                e.AddPoint(corner - y * h);
                e.AddPoint(corner + x * w - y * h);
                return e;
            }
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Contents", _contents);
            f.Write("Location", _location);
            f.Write("TextHeight", _textHeight);
            f.Write("Rotation", _rotation);
            f.Write("Width", _width);
            f.Write("Height", _height);
            f.Write("Attachment", _attachment);
            f.Write("TextStyle", _textStyle);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _contents = f.ReadString("Contents", _contents);
            _location = f.ReadPoint3d("Location", _location);
            _textHeight = f.ReadDouble("TextHeight", _textHeight);
            _rotation = f.ReadDouble("Rotation", _rotation);
            _width = f.ReadDouble("Width", _width);
            _height = f.ReadDouble("Height", _height);
            _attachment = f.ReadEnum("Attachment", _attachment);
            _textStyle = f.Has("TextStyle") ? f.ReadObjectId("TextStyle") : _textStyle;
        }

        internal override void OnSetDatabaseDefaults(Database db)
        {
            _textStyle = db.Textstyle;
        }
    }

    public class DBText : Entity
    {
        private string _text = "";
        private Point3d _position;
        /// <summary>
        /// _rotation has no public property here, unlike AutoCAD's DBText.Rotation, so only
        /// ReadFields can set it.
        /// </summary>
        private double _height = MText.DefaultHeight, _rotation;

        public string TextString { get => _text; set { AssertWriteEnabled(); _text = value ?? ""; } }
        public Point3d Position { get => _position; set { AssertWriteEnabled(); _position = value; } }
        public double Height { get => _height; set { AssertWriteEnabled(); _height = value; } }

        public override Extents3d GeometricExtents
        {
            get
            {
                // Position is taken as the lower left corner of the text; AutoCAD's DBText
                // justification, alignment point and text style play no part in these extents.
                Vector3d x = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0), y = new Vector3d(-Math.Sin(_rotation), Math.Cos(_rotation), 0);
                Extents3d e = new Extents3d(_position, _position);
                e.AddPoint(_position + x * (_text.Length * MText.CharWidth * _height));
                e.AddPoint(_position + y * _height);
                e.AddPoint(_position + x * (_text.Length * MText.CharWidth * _height) + y * _height);
                return e;
            }
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("TextString", _text);
            f.Write("Position", _position);
            f.Write("Height", _height);
            f.Write("Rotation", _rotation);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _text = f.ReadString("TextString", _text);
            _position = f.ReadPoint3d("Position", _position);
            _height = f.ReadDouble("Height", _height);
            _rotation = f.ReadDouble("Rotation", _rotation);
        }
    }

    /// <summary>Multileader: leaders (each with a dogleg direction) holding leader lines (vertex lists, arrow first), and MText content.</summary>
    public class MLeader : Entity
    {
        private sealed class LeaderLine
        {
            public int Leader, Index;
            public List<Point3d> Vertices = new List<Point3d>();
        }

        private SortedDictionary<int, Vector3d> _leaders = new SortedDictionary<int, Vector3d>();
        private List<LeaderLine> _lines = new List<LeaderLine>();
        private MText _mtext;
        private ObjectId _style;
        private ContentType _contentType = ContentType.MTextContent;
        private TextAlignmentType _textAlignment = TextAlignmentType.LeftAlignment;
        private double _textHeight = MText.DefaultHeight, _scale = 1;
        private AnnotativeStates _annotative = AnnotativeStates.False;
        private bool _enableAnnotationScale;

        public ObjectId MLeaderStyle
        {
            get => _style.IsNull ? (_db?.MLeaderstyle ?? ObjectId.Null) : _style;
            set
            {
                AssertWriteEnabled();
                _style = value;
            }
        }

        public ContentType ContentType { get => _contentType; set { AssertWriteEnabled(); _contentType = value; } }
        public TextAlignmentType TextAlignmentType { get => _textAlignment; set { AssertWriteEnabled(); _textAlignment = value; } }
        public double TextHeight { get => _textHeight; set { AssertWriteEnabled(); _textHeight = value; if (_mtext != null) _mtext.TextHeight = value; } }
        public double Scale { get => _scale; set { AssertWriteEnabled(); _scale = value; } }
        public AnnotativeStates Annotative { get => _annotative; set { AssertWriteEnabled(); _annotative = value; } }
        public bool EnableAnnotationScale { get => _enableAnnotationScale; set { AssertWriteEnabled(); _enableAnnotationScale = value; } }

        /// <summary>A copy of the content (the host hands out a copy too); setting takes a copy.</summary>
        public MText MText
        {
            get => _mtext == null ? null : (MText)_mtext.Clone();
            set
            {
                AssertWriteEnabled();
                Point3d? keep = _mtext?.Location;
                _mtext = value == null ? null : (MText)value.Clone();
                if (_mtext != null)
                {
                    LeaderLine first = _lines.FirstOrDefault(l => l.Vertices.Count > 0);
                    _mtext.Location = keep ?? (value.Location == Point3d.Origin && first != null ? first.Vertices.Last() : value.Location);
                }
            }
        }

        public bool HasContent() => _contentType == ContentType.MTextContent && _mtext != null && _mtext.Contents.Length > 0;

        public int AddLeader()
        {
            AssertWriteEnabled();
            int i = _leaders.Count == 0 ? 0 : _leaders.Keys.Max() + 1;
            _leaders[i] = Vector3d.XAxis;
            return i;
        }

        /// <summary>Adds an empty leader line to the leader; returns the line's index.</summary>
        public int AddLeaderLine(int leaderIndex)
        {
            AssertWriteEnabled();
            if (!_leaders.ContainsKey(leaderIndex))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidIndex");
            LeaderLine line = new LeaderLine { Leader = leaderIndex, Index = _lines.Count == 0 ? 0 : _lines.Max(l => l.Index) + 1 };
            _lines.Add(line);
            return line.Index;
        }

        /// <summary>Adds a leader with one line from the point to the content; returns the line's index.</summary>
        public int AddLeaderLine(Point3d point)
        {
            int line = AddLeaderLine(AddLeader());
            _lines.Last().Vertices.Add(point);
            if (_mtext != null)
                _lines.Last().Vertices.Add(_mtext.Location);
            return line;
        }

        private LeaderLine Line(int lineIndex) => _lines.FirstOrDefault(l => l.Index == lineIndex)
            ?? throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidIndex");

        public void AddFirstVertex(int leaderLineIndex, Point3d point)
        {
            AssertWriteEnabled();
            Line(leaderLineIndex).Vertices.Insert(0, point);
        }

        public void AddLastVertex(int leaderLineIndex, Point3d point)
        {
            AssertWriteEnabled();
            Line(leaderLineIndex).Vertices.Add(point);
        }

        public void SetDogleg(int leaderIndex, Vector3d vector)
        {
            AssertWriteEnabled();
            if (!_leaders.ContainsKey(leaderIndex))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidIndex");
            _leaders[leaderIndex] = vector;
        }

        public ArrayList GetLeaderIndexes() => new ArrayList(_leaders.Keys.ToList());

        public void RemoveLeader(int leaderIndex)
        {
            AssertWriteEnabled();
            if (!_leaders.Remove(leaderIndex))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidIndex");
            _lines.RemoveAll(l => l.Leader == leaderIndex);
        }

        internal override void OnSetDatabaseDefaults(Database db)
        {
            if (_style.IsNull)
                _style = db.MLeaderstyle;
        }

        /// <summary>Takes text height, text style, scale and annotative state from the multileader style.</summary>
        public void SetFromStyle()
        {
            AssertWriteEnabled();
            if (MLeaderStyle.Target is MLeaderStyle style)
            {
                _textHeight = style.TextHeight;
                _scale = style.Scale;
                _annotative = style.Annotative;
                _contentType = style.ContentType;
                if (_mtext != null)
                {
                    _mtext.TextHeight = style.TextHeight;
                    _mtext.TextStyleId = style.TextStyleId;
                }
            }
        }

        /// <summary>
        /// Only the leader lines give segments here; arrowheads add no geometry, whereas AutoCAD
        /// draws one at the first vertex of each leader line.
        /// </summary>
        internal override List<CurveSegment> Segments()
        {
            List<CurveSegment> segs = new List<CurveSegment>();
            foreach (LeaderLine l in _lines)
                for (int i = 0; i + 1 < l.Vertices.Count; i++)
                    segs.Add(CurveSegment.Line(l.Vertices[i], l.Vertices[i + 1]));
            return segs;
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                Extents3d? e = null;
                if (Segments().Count > 0)
                    e = base.GeometricExtents;
                if (HasContent())
                {
                    Extents3d t = _mtext.GeometricExtents;
                    if (e == null)
                        e = t;
                    else
                    {
                        Extents3d all = e.Value;
                        all.AddExtents(t);
                        e = all;
                    }
                }
                return e ?? throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidExtents, "eInvalidExtents");
            }
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("MLeaderStyle", _style);
            f.Write("ContentType", _contentType);
            f.Write("TextAlignmentType", _textAlignment);
            f.Write("TextHeight", _textHeight);
            f.Write("Scale", _scale);
            f.Write("Annotative", _annotative);
            f.Write("EnableAnnotationScale", _enableAnnotationScale);
            foreach (KeyValuePair<int, Vector3d> l in _leaders)
                f.Write("Leader", l.Key + "," + DwgFiler.Format(l.Value.X) + "," + DwgFiler.Format(l.Value.Y) + "," + DwgFiler.Format(l.Value.Z));
            foreach (LeaderLine l in _lines)
                f.Write("LeaderLine", l.Leader + "," + l.Index + (l.Vertices.Count == 0 ? "" : ";" + string.Join(";", l.Vertices.Select(DwgFiler.Format))));
            if (_mtext != null)
            {
                f.Write("Contents", _mtext.Contents);
                f.Write("TextLocation", _mtext.Location);
                f.Write("TextRotation", _mtext.Rotation);
                f.Write("TextStyle", _mtext.TextStyleId);
            }
        }

        /// <summary>Leader = index,dogleg x,y,z; LeaderLine = leader,line;x,y,z;x,y,z...; Contents/TextLocation/TextRotation/TextStyle = the MText.</summary>
        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _style = f.Has("MLeaderStyle") ? f.ReadObjectId("MLeaderStyle") : _style;
            _contentType = f.ReadEnum("ContentType", _contentType);
            _textAlignment = f.ReadEnum("TextAlignmentType", _textAlignment);
            _textHeight = f.ReadDouble("TextHeight", _textHeight);
            _scale = f.ReadDouble("Scale", _scale);
            _annotative = f.ReadEnum("Annotative", _annotative);
            _enableAnnotationScale = f.ReadBool("EnableAnnotationScale", _enableAnnotationScale);
            _leaders = new SortedDictionary<int, Vector3d>();
            foreach (string s in f.ReadAll("Leader"))
            {
                int c = s.IndexOf(',');
                _leaders[int.Parse(s.Substring(0, c))] = DwgFiler.ParsePoint3d(s.Substring(c + 1)).GetAsVector();
            }
            _lines = f.ReadAll("LeaderLine").Select(s =>
            {
                string[] parts = s.Split(';');
                string[] ids = parts[0].Split(',');
                return new LeaderLine { Leader = int.Parse(ids[0]), Index = int.Parse(ids[1]), Vertices = parts.Skip(1).Select(DwgFiler.ParsePoint3d).ToList() };
            }).ToList();
            _mtext = null;
            if (f.Has("Contents"))
            {
                _mtext = new MText();
                _mtext.Contents = f.ReadString("Contents");
                _mtext.Location = f.ReadPoint3d("TextLocation");
                _mtext.Rotation = f.ReadDouble("TextRotation");
                _mtext.TextHeight = _textHeight;
                _mtext.TextStyleId = f.ReadObjectId("TextStyle");
            }
        }
    }
}
