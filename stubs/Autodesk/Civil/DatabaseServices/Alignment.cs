// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): alignments (a plan path of
// straight and arc segments measured in stations), profiles (PVIs along an alignment), profile
// views (a grid mapping station and elevation to drawing XY) and the parts drawn in them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum ProfileType { EG, FG, File, CorridorFeature, OffsetProfile, CurbReturnProfile }

    /// <summary>An alignment: vertices in plan with a bulge per segment (0 = straight), stations from StartingStation.</summary>
    public class Alignment : Entity
    {
        internal readonly List<Point2d> Vertices = new List<Point2d>();
        internal readonly List<double> Bulges = new List<double>();
        public ObjectId SiteId { get; set; }
        public double StartingStation { get; set; }
        public double EndingStation => StartingStation + Length;
        public double Length { get { double l = 0; for (int i = 0; i + 1 < Vertices.Count; i++) l += SegLength(i); return l; } }

        double Bulge(int i) => i < Bulges.Count ? Bulges[i] : 0;
        double SegLength(int i)
        {
            double c = Vertices[i].GetDistanceTo(Vertices[i + 1]), b = Bulge(i);
            if (b == 0) return c;
            double ang = 4 * Math.Atan(Math.Abs(b));
            return c / (2 * Math.Sin(ang / 2)) * ang;
        }

        /// <summary>Arc of segment i: centre, radius, start angle and signed sweep (ccw positive).</summary>
        void Arc(int i, out Point2d c, out double r, out double a0, out double sweep)
        {
            Point2d p = Vertices[i], q = Vertices[i + 1];
            sweep = 4 * Math.Atan(Bulge(i));
            double chord = p.GetDistanceTo(q);
            r = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
            var mid = new Point2d((p.X + q.X) / 2, (p.Y + q.Y) / 2);
            var u = new Vector2d((q.X - p.X) / chord, (q.Y - p.Y) / chord);
            double d = r * Math.Cos(Math.Abs(sweep) / 2) * Math.Sign(sweep);
            c = new Point2d(mid.X - u.Y * d, mid.Y + u.X * d);
            a0 = Math.Atan2(p.Y - c.Y, p.X - c.X);
        }

        /// <summary>Point and unit direction at a distance along segment i.</summary>
        void At(int i, double s, out Point2d pt, out Vector2d dir)
        {
            Point2d p = Vertices[i], q = Vertices[i + 1];
            if (Bulge(i) == 0)
            {
                double len = p.GetDistanceTo(q);
                dir = new Vector2d((q.X - p.X) / len, (q.Y - p.Y) / len);
                pt = new Point2d(p.X + dir.X * s, p.Y + dir.Y * s);
                return;
            }
            Arc(i, out var c, out var r, out var a0, out var sweep);
            double a = a0 + Math.Sign(sweep) * s / r;
            pt = new Point2d(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
            dir = new Vector2d(-Math.Sin(a) * Math.Sign(sweep), Math.Cos(a) * Math.Sign(sweep));
        }

        /// <summary>Station and offset (right of the direction of travel positive) of a point; false when its foot lies off the path.</summary>
        bool Project(double x, double y, bool acceptOut, out double station, out double offset)
        {
            station = offset = 0;
            double best = double.MaxValue, before = 0;
            bool found = false;
            var pt = new Point2d(x, y);
            for (int i = 0; i + 1 < Vertices.Count; i++)
            {
                double len = SegLength(i), s;
                bool first = i == 0, last = i + 2 == Vertices.Count;
                if (Bulge(i) == 0)
                {
                    At(i, 0, out var p0, out var dir);
                    s = (x - p0.X) * dir.X + (y - p0.Y) * dir.Y;
                }
                else
                {
                    Arc(i, out var c, out var r, out var a0, out var sweep);
                    double a = Math.Atan2(y - c.Y, x - c.X) - a0;
                    a = Math.Sign(sweep) * a;
                    while (a < 0) a += 2 * Math.PI;
                    if (a > Math.Abs(sweep)) a = a - Math.Abs(sweep) < 2 * Math.PI - a ? a : a - 2 * Math.PI;
                    s = a * r;
                }
                bool inside = s >= -1e-9 && s <= len + 1e-9;
                if (!inside && !(acceptOut && ((first && s < 0) || (last && s > len)))) { before += len; continue; }
                At(i, Math.Max(0, Math.Min(len, s)), out var foot, out var d);
                if (Bulge(i) == 0) foot = new Point2d(foot.X + d.X * (s - Math.Max(0, Math.Min(len, s))), foot.Y + d.Y * (s - Math.Max(0, Math.Min(len, s))));
                double dist = foot.GetDistanceTo(pt);
                if (dist < best)
                {
                    best = dist; found = true;
                    station = StartingStation + before + s;
                    offset = (x - foot.X) * d.Y - (y - foot.Y) * d.X;
                }
                before += len;
            }
            return found;
        }

        public void StationOffset(double x, double y, ref double station, ref double offset)
        {
            if (!Project(x, y, false, out var s, out var o)) throw new PointNotOnEntityException("The point is not within the alignment's station range.");
            station = s; offset = o;
        }

        public void StationOffsetAcceptOutOfRange(double x, double y, ref double station, ref double offset, ref bool outOfRange)
        {
            if (Project(x, y, false, out var s, out var o)) { outOfRange = false; }
            else { Project(x, y, true, out s, out o); outOfRange = true; }
            station = s; offset = o;
        }

        public void PointLocation(double station, double offset, ref double x, ref double y)
        {
            double d = station - StartingStation;
            if (d < -1e-9 || d > Length + 1e-9) throw new ArgumentException("The station is outside the alignment.");
            for (int i = 0; i + 1 < Vertices.Count; i++)
            {
                double len = SegLength(i);
                if (d <= len + 1e-9 || i + 2 == Vertices.Count)
                {
                    At(i, Math.Min(d, len), out var p, out var dir);
                    x = p.X + dir.Y * offset; y = p.Y - dir.X * offset;
                    return;
                }
                d -= len;
            }
        }

        public string GetStationStringWithEquations(double station)
        {
            double v = Math.Round(station, 2);
            int hundreds = (int)Math.Floor(v / 100);
            return hundreds + "+" + (v - hundreds * 100).ToString("00.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        public ObjectIdCollection GetProfileIds() => CivilDb.ToIds(CivilDb.ObjectsOf<Profile>(Database).Where(p => p.AlignmentId == ObjectId));
        public ObjectIdCollection GetProfileViewIds() => CivilDb.ToIds(CivilDb.ObjectsOf<ProfileView>(Database).Where(p => p.AlignmentId == ObjectId));
    }

    public class ProfilePVI
    {
        public double Station { get; set; }
        public double Elevation { get; set; }
    }

    public class ProfilePVICollection : List<ProfilePVI> { }

    /// <summary>A profile along an alignment, straight grades between its PVIs.</summary>
    public class Profile : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public ProfileType ProfileType { get; set; } = ProfileType.FG;
        /// <summary>For an EG profile, the surface it samples.</summary>
        public ObjectId DataSourceId { get; set; }
        public ProfilePVICollection PVIs { get; } = new ProfilePVICollection();
        public double StartingStation => PVIs.Count == 0 ? 0 : PVIs[0].Station;
        public double EndingStation => PVIs.Count == 0 ? 0 : PVIs[PVIs.Count - 1].Station;

        public double ElevationAt(double station)
        {
            if (PVIs.Count == 0 || station < StartingStation - 1e-9 || station > EndingStation + 1e-9)
                throw new ArgumentException("The station is outside the profile.");
            for (int i = 0; i + 1 < PVIs.Count; i++)
                if (station <= PVIs[i + 1].Station + 1e-9)
                {
                    ProfilePVI a = PVIs[i], b = PVIs[i + 1];
                    return b.Station == a.Station ? a.Elevation : a.Elevation + (b.Elevation - a.Elevation) * (station - a.Station) / (b.Station - a.Station);
                }
            return PVIs[PVIs.Count - 1].Elevation;
        }
    }

    /// <summary>
    /// A profile view: its lower-left corner (Location) shows StationStart at ElevationMin; one drawing
    /// unit per station unit across, VerticalExaggeration drawing units per elevation unit up.
    /// </summary>
    public class ProfileView : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public Point3d Location { get; set; }
        public double StationStart { get; set; }
        public double StationEnd { get; set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        public double VerticalExaggeration { get; set; } = 10;

        public void FindXYAtStationAndElevation(double station, double elevation, ref double x, ref double y)
        {
            x = Location.X + (station - StationStart);
            y = Location.Y + (elevation - ElevationMin) * VerticalExaggeration;
        }

        /// <summary>Station and elevation at a drawing point; false when the point is outside the view's grid.</summary>
        public bool FindStationAndElevationAtXY(double x, double y, ref double station, ref double elevation)
        {
            station = StationStart + (x - Location.X);
            elevation = ElevationMin + (y - Location.Y) / VerticalExaggeration;
            const double eps = 1e-9;
            return station >= StationStart - eps && station <= StationEnd + eps && elevation >= ElevationMin - eps && elevation <= ElevationMax + eps;
        }

        /// <summary>The pipes drawn in this view (from the profile view parts that name it).</summary>
        public IEnumerable<PipeOverride> PipeOverrides
            => CivilDb.ObjectsOf<ProfileViewPart>(Database).Where(p => p.ProfileViewId == ObjectId && CivilDb.Get<Pipe>(p.ModelPartId) != null)
                .Select(p => new PipeOverride(p.ModelPartId)).ToList();
    }

    public class PipeOverride
    {
        internal PipeOverride(ObjectId pipeId) { PipeId = pipeId; }
        public ObjectId PipeId { get; }
    }

    /// <summary>A network part as drawn in a profile view.</summary>
    public class ProfileViewPart : Entity
    {
        public ObjectId ModelPartId { get; set; }
        public ObjectId ProfileViewId { get; set; }
    }

    public class PressurePartProfileViewPart : ProfileViewPart { }
    public class ProfileViewPressurePart : ProfileViewPart { }

    public class Site : Entity
    {
        public static ObjectId Create(Autodesk.Civil.ApplicationServices.CivilDocument doc, string name)
        {
            if (CivilDb.ObjectsOf<Site>(doc.Database).Any(s => s.Name == name)) throw new ArgumentException("A site named " + name + " exists.");
            return CivilDb.Add(doc.Database, new Site { Name = name });
        }
        public ObjectIdCollection GetAlignmentIds() => CivilDb.ToIds(CivilDb.ObjectsOf<Alignment>(Database).Where(a => a.SiteId == ObjectId));
        public ObjectIdCollection GetFeatureLineIds() => CivilDb.ToIds(CivilDb.ObjectsOf<FeatureLine>(Database).Where(a => a.SiteId == ObjectId));
    }
}
