// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): feature lines, a 3D path of PI
// points (and elevation points between them), made from a curve of the drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum FeatureLinePointType { PIPoint, ElevationPoint, AllPoints }

    /// <summary>A point of a feature line; in the drawing file "Point = x,y,z" or "Point = x,y,z,elevation" (an elevation point).</summary>
    public class FeatureLinePoint : ICivilItem
    {
        public Point3d Location { get; set; }
        public bool IsElevationPoint { get; set; }
        string ICivilItem.Format() => DwgFiler.Format(Location) + (IsElevationPoint ? ",elevation" : "");
        void ICivilItem.Parse(string s, DwgFiler f)
        {
            IsElevationPoint = s.EndsWith(",elevation");
            Location = DwgFiler.ParsePoint3d(IsElevationPoint ? s.Substring(0, s.Length - 10) : s);
        }
    }

    public class FeatureLine : Entity
    {
        [Saved("Point")] internal readonly List<FeatureLinePoint> Pts = new List<FeatureLinePoint>();
        public ObjectId SiteId { get; set; }
        public Point3d StartPoint => Pts[0].Location;
        public Point3d EndPoint => Pts[Pts.Count - 1].Location;

        internal override List<CurveSegment> Segments()
        {
            var segs = new List<CurveSegment>();
            for (int i = 0; i + 1 < Pts.Count; i++) segs.Add(CurveSegment.Line(Pts[i].Location, Pts[i + 1].Location));
            return segs;
        }

        /// <summary>Makes a feature line from a line, polyline or 3D polyline (arcs become two chords through their middle).</summary>
        public static ObjectId Create(string name, ObjectId curveId) => Create(name, curveId, ObjectId.Null);

        public static ObjectId Create(string name, ObjectId curveId, ObjectId siteId)
        {
            var src = CivilDb.Get<Autodesk.AutoCAD.DatabaseServices.Entity>(curveId) ?? throw new ArgumentException("Not an entity.");
            var segs = src.Segments();
            if (!(src is Curve) || segs.Count == 0) throw new ArgumentException("The entity can't be converted to a feature line.");
            if (segs.Any(s => s.IsArc && Math.Abs(Math.Abs(s.N.Z) - 1) > 1e-9))
                throw new ArgumentException("The entity isn't planar to the World Coordinate System and can't be converted.");
            var fl = new FeatureLine { Name = name ?? "", SiteId = siteId };
            fl.Pts.Add(new FeatureLinePoint { Location = segs[0].Start });
            foreach (var s in segs)
            {
                if (s.IsArc) fl.Pts.Add(new FeatureLinePoint { Location = s.At(0.5) });
                fl.Pts.Add(new FeatureLinePoint { Location = s.End });
            }
            return CivilDb.Add(src.Database, fl);
        }

        public Point3dCollection GetPoints(FeatureLinePointType type)
        {
            var c = new Point3dCollection();
            foreach (var p in Pts)
                if (type == FeatureLinePointType.AllPoints || p.IsElevationPoint == (type == FeatureLinePointType.ElevationPoint)) c.Add(p.Location);
            return c;
        }

        /// <summary>Sets the elevation of the point at this index of all the points.</summary>
        public void SetPointElevation(int index, double elevation)
        {
            AssertWriteEnabled();
            var p = Pts[index].Location;
            Pts[index].Location = new Point3d(p.X, p.Y, elevation);
        }

        /// <summary>Adds an elevation point where the given point lies over the path (its Z becomes the elevation there).</summary>
        public void InsertElevationPoint(Point3d point)
        {
            AssertWriteEnabled();
            int best = -1; double bestD = double.MaxValue;
            for (int i = 0; i + 1 < Pts.Count; i++)
            {
                double d = Foot(i, point, out _).GetDistanceTo(new Point2d(point.X, point.Y));
                if (d < bestD) { bestD = d; best = i; }
            }
            if (best < 0) throw new ArgumentException("The feature line has no segment.");
            Pts.Insert(best + 1, new FeatureLinePoint { Location = point, IsElevationPoint = true });
        }

        /// <summary>Plan foot of a point on segment i (t the fraction along it).</summary>
        Point2d Foot(int i, Point3d p, out double t)
        {
            Point3d a = Pts[i].Location, b = Pts[i + 1].Location;
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
            return new Point2d(a.X + t * dx, a.Y + t * dy);
        }

        /// <summary>Nearest point of the path (in 3D) to the given point.</summary>
        public Point3d GetClosestPointTo(Point3d point, bool extend)
        {
            Point3d best = Pts[0].Location; double bestD = double.MaxValue;
            for (int i = 0; i + 1 < Pts.Count; i++)
            {
                Point3d a = Pts[i].Location, b = Pts[i + 1].Location;
                var ab = b - a; double l2 = ab.DotProduct(ab);
                double t = l2 == 0 ? 0 : (point - a).DotProduct(ab) / l2;
                if (!extend || (i > 0 && i + 2 < Pts.Count)) t = Math.Max(0, Math.Min(1, t));
                else if (i == 0 && Pts.Count > 2) t = Math.Min(1, t);
                else if (i + 2 == Pts.Count && Pts.Count > 2) t = Math.Max(0, t);
                var q = a + ab * t;
                if (q.DistanceTo(point) < bestD) { bestD = q.DistanceTo(point); best = q; }
            }
            return best;
        }

        /// <summary>Breaks the feature line into a 3D polyline through all its points.</summary>
        public void Explode(DBObjectCollection entitySet)
        {
            var pts = GetPoints(FeatureLinePointType.AllPoints);
            var pl = new Polyline3d(Poly3dType.SimplePoly, pts, false);
            pl.Layer = Layer;
            pl.Color = Color;
            entitySet.Add(pl);
        }
    }
}
