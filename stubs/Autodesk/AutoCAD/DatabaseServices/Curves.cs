// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): lines, arcs, circles and polylines.
// Lightweight polylines keep their vertices; 2D and 3D polylines own vertex objects (their Owner), as
// the host does. In a drawing file a 2D/3D polyline may also list "Vertex = x,y,z" (2D: "x,y,bulge"),
// which become vertex objects when the file is read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly3dType
    {
        SimplePoly = 0
    }

    public class Line : Curve
    {
        private Point3d _start, _end;
        /// <summary>
        /// Here the normal can be set only by reading a drawing file. AutoCAD's Line exposes it as
        /// a Normal property that can be read and written.
        /// </summary>
        private Vector3d _normal = Vector3d.ZAxis;

        public Line() { }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            _start = pointer1;
            _end = pointer2;
        }

        public override Point3d StartPoint { get => _start; set { AssertWriteEnabled(); _start = value; } }
        public override Point3d EndPoint { get => _end; set { AssertWriteEnabled(); _end = value; } }
        public double Length => _start.DistanceTo(_end);

        /// <summary>Angle of the line in its plane from the plane's x axis, in [0, 2 pi).</summary>
        public double Angle
        {
            get
            {
                Vector3d x = CurveSegment.OcsXAxis(_normal), y = _normal.CrossProduct(x), d = _end - _start;
                double a = Math.Atan2(d.DotProduct(y), d.DotProduct(x));
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        internal override List<CurveSegment> Segments() => new List<CurveSegment> { CurveSegment.Line(_start, _end) };
        internal override double ParamStart(int i) => 0;
        internal override double ParamScale(int i) => Length;
        internal override bool CanExtend => true;
        public override bool Closed => false;

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("StartPoint", _start);
            f.Write("EndPoint", _end);
            f.Write("Normal", _normal);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _start = f.ReadPoint3d("StartPoint", _start);
            _end = f.ReadPoint3d("EndPoint", _end);
            _normal = f.ReadVector3d("Normal", _normal);
        }
    }

    /// <summary>Arc counter-clockwise about its normal from StartAngle to EndAngle (angles in the plane's axes).</summary>
    public class Arc : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius, _startAngle, _endAngle;

        public Arc() { }

        public Arc(Point3d center, double radius, double startAngle, double endAngle) : this(center, Vector3d.ZAxis, radius, startAngle, endAngle) { }

        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        {
            _center = center;
            _normal = normal.GetNormal();
            _radius = radius;
            _startAngle = Norm(startAngle);
            _endAngle = Norm(endAngle);
        }

        private static double Norm(double a)
        {
            a %= 2 * Math.PI;
            return a < 0 ? a + 2 * Math.PI : a;
        }

        public Point3d Center { get => _center; set { AssertWriteEnabled(); _center = value; } }
        public double Radius { get => _radius; set { AssertWriteEnabled(); _radius = value; } }
        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value.GetNormal(); } }
        public double StartAngle { get => _startAngle; set { AssertWriteEnabled(); _startAngle = Norm(value); } }
        public double EndAngle { get => _endAngle; set { AssertWriteEnabled(); _endAngle = Norm(value); } }

        public double TotalAngle
        {
            get
            {
                double sweep = Norm(_endAngle - _startAngle);
                return sweep == 0 ? 2 * Math.PI : sweep;
            }
        }

        public double Length => _radius * TotalAngle;

        internal override List<CurveSegment> Segments() =>
            new List<CurveSegment> { CurveSegment.Arc(_center, _radius, _startAngle, TotalAngle, _normal) };

        internal override double ParamStart(int i) => _startAngle;
        internal override double ParamScale(int i) => TotalAngle;
        internal override bool CanExtend => true;

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Center", _center);
            f.Write("Normal", _normal);
            f.Write("Radius", _radius);
            f.Write("StartAngle", _startAngle);
            f.Write("EndAngle", _endAngle);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _center = f.ReadPoint3d("Center", _center);
            _normal = f.ReadVector3d("Normal", _normal);
            _radius = f.ReadDouble("Radius", _radius);
            _startAngle = f.ReadDouble("StartAngle", _startAngle);
            _endAngle = f.ReadDouble("EndAngle", _endAngle);
        }
    }

    /// <summary>
    /// Unlike AutoCAD's Circle, this stub has no Radius property and no constructor taking centre,
    /// normal and radius. The radius is reached only through Diameter, or by reading a drawing
    /// file.
    /// </summary>
    public class Circle : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;

        public Circle() { }

        public Point3d Center { get => _center; set { AssertWriteEnabled(); _center = value; } }
        public double Diameter { get => 2 * _radius; set { AssertWriteEnabled(); _radius = value / 2; } }
        public override bool Closed => true;

        internal override List<CurveSegment> Segments() =>
            new List<CurveSegment> { CurveSegment.Arc(_center, _radius, 0, 2 * Math.PI, _normal) };

        internal override double ParamStart(int i) => 0;
        internal override double ParamScale(int i) => 2 * Math.PI;

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Center", _center);
            f.Write("Normal", _normal);
            f.Write("Radius", _radius);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _center = f.ReadPoint3d("Center", _center);
            _normal = f.ReadVector3d("Normal", _normal);
            _radius = f.ReadDouble("Radius", _radius);
        }
    }

    /// <summary>Lightweight polyline: 2D vertices with bulges and widths in the plane of its normal at its elevation.</summary>
    public class Polyline : Curve
    {
        private struct Vertex
        {
            public Point2d P;
            public double Bulge;
        }

        private List<Vertex> _v = new List<Vertex>();
        private bool _closed;
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;

        public Polyline() { }

        public int NumberOfVertices => _v.Count;
        public override bool Closed { get => _closed; set { AssertWriteEnabled(); _closed = value; } }
        public double Elevation { get => _elevation; set { AssertWriteEnabled(); _elevation = value; } }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            // The start and end widths are ignored here, whereas AutoCAD's Polyline stores a start
            // and an end width for each vertex.
            _v.Insert(index, new Vertex { P = pt, Bulge = bulge });
        }

        public Point3d GetPoint3dAt(int index) => ToWorld(_v[index].P);

        private Point3d ToWorld(Point2d p)
        {
            Vector3d x = CurveSegment.OcsXAxis(_normal), y = _normal.CrossProduct(x);
            return Point3d.Origin + x * p.X + y * p.Y + _normal * _elevation;
        }

        /// <summary>Segment from vertex p1 to p2 with a bulge (tan of a quarter of the included angle, positive = counter-clockwise).</summary>
        internal static CurveSegment BulgeSegment(Point3d a, Point3d b, double bulge, Vector3d normal)
        {
            if (Math.Abs(bulge) < 1e-12 || a.DistanceTo(b) == 0)
                return CurveSegment.Line(a, b);
            Vector3d x = CurveSegment.OcsXAxis(normal), y = normal.GetNormal().CrossProduct(x);
            double ax = (a - Point3d.Origin).DotProduct(x), ay = (a - Point3d.Origin).DotProduct(y);
            double bx = (b - Point3d.Origin).DotProduct(x), by = (b - Point3d.Origin).DotProduct(y);
            double sweep = 4 * Math.Atan(bulge);
            double c = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
            double h = c / 2 / Math.Tan(sweep / 2);
            double cx = (ax + bx) / 2 - (by - ay) / c * h, cy = (ay + by) / 2 + (bx - ax) / c * h;
            double r = Math.Sqrt((ax - cx) * (ax - cx) + (ay - cy) * (ay - cy));
            double z = (a - Point3d.Origin).DotProduct(normal.GetNormal());
            Point3d center = Point3d.Origin + x * cx + y * cy + normal.GetNormal() * z;
            return CurveSegment.Arc(center, r, Math.Atan2(ay - cy, ax - cx), sweep, normal);
        }

        internal override List<CurveSegment> Segments()
        {
            List<CurveSegment> segs = new List<CurveSegment>();
            int n = _v.Count;
            for (int i = 0; i < (_closed ? n : n - 1) && n > 1; i++)
                segs.Add(BulgeSegment(ToWorld(_v[i].P), ToWorld(_v[(i + 1) % n].P), _v[i].Bulge, _normal));
            return segs;
        }

        /// <summary>Offset to the right of the direction of travel for a positive distance (outwards for a counter-clockwise loop).</summary>
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            List<CurveSegment> segs = Segments();
            if (segs.Count == 0)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.DegenerateGeometry, "eDegenerateGeometry");
            List<CurveSegment> off = new List<CurveSegment>();
            foreach (CurveSegment s in segs)
            {
                if (!s.IsArc)
                {
                    Vector3d side = (s.B - s.A).CrossProduct(_normal).GetNormal() * offsetDist;
                    off.Add(CurveSegment.Line(s.A + side, s.B + side));
                }
                else
                {
                    double r = s.R + (s.Sweep > 0 ? offsetDist : -offsetDist);
                    if (r <= 0)
                        continue;
                    off.Add(CurveSegment.Arc(s.C, r, s.A0, s.Sweep, _normal));
                }
            }
            int n = off.Count;
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                // vertex i joins segment i-1 and i at their (extended) crossing nearest the offset ends
                if (i == 0 && !_closed)
                {
                    pts.Add(off[0].Start);
                    continue;
                }
                CurveSegment prev = off[(i - 1 + n) % n], cur = off[i];
                Point3d guess = prev.End;
                List<Point3d> x = CurveSegment.Intersections(prev, true, cur, true);
                pts.Add(x.Count == 0 ? guess : x.OrderBy(p => p.DistanceTo(guess)).First());
            }
            if (!_closed)
                pts.Add(off[n - 1].End);
            Polyline result = new Polyline { _closed = _closed, _elevation = _elevation, _normal = _normal };
            result.CopyEntityFields(this);
            Vector3d ax = CurveSegment.OcsXAxis(_normal), ay = _normal.CrossProduct(ax);
            for (int i = 0; i < pts.Count; i++)
            {
                double bulge = 0;
                if (i < n && off[i].IsArc)
                {
                    CurveSegment a = off[i];
                    Point3d end = pts[(i + 1) % pts.Count];
                    double sweep = a.RelAngle(end) - a.RelAngle(pts[i]);
                    if (sweep < 0)
                        sweep += 2 * Math.PI;
                    bulge = Math.Tan(sweep * Math.Sign(a.Sweep) / 4);
                }
                result._v.Add(new Vertex { P = new Point2d((pts[i] - Point3d.Origin).DotProduct(ax), (pts[i] - Point3d.Origin).DotProduct(ay)), Bulge = bulge });
            }
            return new DBObjectCollection { result };
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Closed", _closed);
            f.Write("Elevation", _elevation);
            f.Write("Normal", _normal);
            foreach (Vertex v in _v)
                f.Write("Vertex", string.Join(",", new[] { v.P.X, v.P.Y, v.Bulge }.Select(DwgFiler.Format)));
        }

        /// <summary>Vertex = x,y[,bulge]</summary>
        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _closed = f.ReadBool("Closed", _closed);
            _elevation = f.ReadDouble("Elevation", _elevation);
            _normal = f.ReadVector3d("Normal", _normal);
            _v = f.ReadAll("Vertex").Select(s =>
            {
                double[] d = s.Split(',').Select(DwgFiler.ParseDouble).ToArray();
                return new Vertex { P = new Point2d(d[0], d[1]), Bulge = d.Length > 2 ? d[2] : 0 };
            }).ToList();
        }
    }

    /// <summary>Common part of the polylines whose vertices are objects of their own.</summary>
    public abstract class VertexPolyline : Curve, IEnumerable<ObjectId>
    {
        private readonly List<long> _vertices = new List<long>();
        internal List<DBObject> _pending = new List<DBObject>();
        private bool _closed;

        public override bool Closed { get => _closed; set { AssertWriteEnabled(); _closed = value; } }

        public double Length => CurveLength;

        internal IEnumerable<DBObject> VertexObjects() =>
            _db == null ? _pending : _vertices.Select(h => _db.Lookup(h)).Where(o => o != null && !o.IsErased && o._ownerHandle == _handle);

        protected void AppendVertexObject(DBObject vertex)
        {
            AssertWriteEnabled();
            if (_db == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotInDatabase, "eNoDatabase");
            _db.AddObject(vertex, _handle);
            _vertices.Add(vertex._handle);
        }

        internal override void OnAdded()
        {
            foreach (DBObject v in _pending)
            {
                _db.AddObject(v, _handle);
                _vertices.Add(v._handle);
            }
            _pending = new List<DBObject>();
        }

        internal void Attach(DBObject vertex)
        {
            if (!_vertices.Contains(vertex._handle))
                _vertices.Add(vertex._handle);
        }

        protected internal override void OnLoaded()
        {
            base.OnLoaded();
            OnAdded();
        }

        public IEnumerator<ObjectId> GetEnumerator() => VertexObjects().Select(v => v.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override object Clone()
        {
            VertexPolyline copy = (VertexPolyline)base.Clone();
            copy._pending = VertexObjects().Select(v => (DBObject)v.Clone()).ToList();
            return copy;
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Closed", _closed);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _closed = f.ReadBool("Closed", _closed);
        }
    }

    public class Polyline3d : VertexPolyline
    {
        public Polyline3d() { }

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            Closed = closed;
            _pending = vertices.Select(p => (DBObject)new PolylineVertex3d(p)).ToList();
        }

        public ObjectId AppendVertex(PolylineVertex3d vertexToAppend)
        {
            AppendVertexObject(vertexToAppend);
            return vertexToAppend.ObjectId;
        }

        internal override List<CurveSegment> Segments()
        {
            List<Point3d> p = VertexObjects().Cast<PolylineVertex3d>().Select(v => v.Position).ToList();
            List<CurveSegment> segs = new List<CurveSegment>();
            for (int i = 0; i < (Closed ? p.Count : p.Count - 1) && p.Count > 1; i++)
                segs.Add(CurveSegment.Line(p[i], p[(i + 1) % p.Count]));
            return segs;
        }

        /// <summary>Vertex = x,y,z lines (drawing files only) become vertex objects.</summary>
        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            if (f.Has("Vertex"))
                _pending = f.ReadAll("Vertex").Select(s => (DBObject)new PolylineVertex3d(DwgFiler.ParsePoint3d(s))).ToList();
        }
    }

    /// <summary>A vertex of a 2D or 3D polyline: an entity owned by its polyline.</summary>
    public abstract class Vertex : Entity
    {
        protected internal override ObjectId DefaultOwnerId(Database db) => ObjectId.Null;

        protected internal override void OnLoaded() => (OwnerId.Target as VertexPolyline)?.Attach(this);
    }

    public class PolylineVertex3d : Vertex
    {
        internal Point3d _position;

        public PolylineVertex3d() { }

        public PolylineVertex3d(Point3d point)
        {
            _position = point;
        }

        public Point3d Position { get => _position; set { AssertWriteEnabled(); _position = value; } }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Position", _position);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _position = f.ReadPoint3d("Position", _position);
        }
    }

    public class Polyline2d : VertexPolyline
    {
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;

        public Polyline2d() { }

        public double Elevation { get => _elevation; set { AssertWriteEnabled(); _elevation = value; } }

        public ObjectId AppendVertex(Vertex2d vertexToAppend)
        {
            AppendVertexObject(vertexToAppend);
            return vertexToAppend.ObjectId;
        }

        private Point3d ToWorld(Point3d p)
        {
            Vector3d x = CurveSegment.OcsXAxis(_normal), y = _normal.CrossProduct(x);
            return Point3d.Origin + x * p.X + y * p.Y + _normal * _elevation;
        }

        internal override List<CurveSegment> Segments()
        {
            List<Vertex2d> v = VertexObjects().Cast<Vertex2d>().ToList();
            List<CurveSegment> segs = new List<CurveSegment>();
            for (int i = 0; i < (Closed ? v.Count : v.Count - 1) && v.Count > 1; i++)
                segs.Add(Polyline.BulgeSegment(ToWorld(v[i]._position), ToWorld(v[(i + 1) % v.Count]._position), v[i]._bulge, _normal));
            return segs;
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Elevation", _elevation);
            f.Write("Normal", _normal);
        }

        /// <summary>Vertex = x,y[,bulge] lines (drawing files only) become vertex objects.</summary>
        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _elevation = f.ReadDouble("Elevation", _elevation);
            _normal = f.ReadVector3d("Normal", _normal);
            if (f.Has("Vertex"))
                _pending = f.ReadAll("Vertex").Select(s =>
                {
                    double[] d = s.Split(',').Select(DwgFiler.ParseDouble).ToArray();
                    return (DBObject)new Vertex2d(new Point3d(d[0], d[1], 0), d.Length > 2 ? d[2] : 0, 0, 0, 0);
                }).ToList();
        }
    }

    public class Vertex2d : Vertex
    {
        internal Point3d _position;
        internal double _bulge;

        public Vertex2d() { }

        public Vertex2d(Point3d point, double bulge, double startWidth, double endWidth, double tangent)
        {
            // The start width, end width and tangent are ignored in this stub, whereas AutoCAD's
            // Vertex2d keeps them.
            _position = point;
            _bulge = bulge;
        }

        protected internal override void WriteFields(DwgFiler f)
        {
            base.WriteFields(f);
            f.Write("Position", _position);
            f.Write("Bulge", _bulge);
        }

        protected internal override void ReadFields(DwgFiler f)
        {
            base.ReadFields(f);
            _position = f.ReadPoint3d("Position", _position);
            _bulge = f.ReadDouble("Bulge", _bulge);
        }
    }
}
