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
    public enum ProfileType { EG, FG }

    /// <summary>
    /// An alignment: its path in plan, stations from StartingStation. In the drawing file one
    /// "Vertex = x,y[,bulge]" per vertex, the bulge (tan of a quarter of the arc's angle, ccw
    /// positive, 0 = straight) belonging to the segment to the next vertex.
    /// </summary>
    public class Alignment : Entity
    {
        [Saved("Vertex")] internal readonly List<Point3d> Path = new List<Point3d>();
        public double StartingStation { get; set; }
        public double EndingStation => StartingStation + Length;
        public double Length { get { double l = 0; for (int i = 0; i + 1 < Path.Count; i++) l += SegLength(i); return l; } }

        double Bulge(int i) => i < Path.Count ? Path[i].Z : 0;
        Point2d V(int i) => new Point2d(Path[i].X, Path[i].Y);
        double SegLength(int i) => CivilDb.BulgeLength(V(i).GetDistanceTo(V(i + 1)), Bulge(i));

        /// <summary>Arc of segment i: centre, radius, start angle and signed sweep (ccw positive).</summary>
        void Arc(int i, out Point2d c, out double r, out double a0, out double sweep)
        {
            var s = CivilDb.Bulged(new Point3d(Path[i].X, Path[i].Y, 0), new Point3d(Path[i + 1].X, Path[i + 1].Y, 0), Bulge(i));
            c = new Point2d(s.C.X, s.C.Y); r = s.R; a0 = s.A0; sweep = s.Sweep;
        }

        /// <summary>Point and unit direction at a distance along segment i.</summary>
        void At(int i, double s, out Point2d pt, out Vector2d dir)
        {
            Point2d p = V(i), q = V(i + 1);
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
            for (int i = 0; i + 1 < Path.Count; i++)
            {
                double len = SegLength(i), s;
                bool first = i == 0, last = i + 2 == Path.Count;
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

        internal override List<CurveSegment> Segments()
            => Enumerable.Range(0, Math.Max(0, Path.Count - 1)).Select(i => CivilDb.Bulged(new Point3d(Path[i].X, Path[i].Y, 0), new Point3d(Path[i + 1].X, Path[i + 1].Y, 0), Bulge(i))).ToList();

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
            for (int i = 0; i + 1 < Path.Count; i++)
            {
                double len = SegLength(i);
                if (d <= len + 1e-9 || i + 2 == Path.Count)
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

    /// <summary>A PVI; in the drawing file "PVI = station,elevation".</summary>
    public class ProfilePVI : ICivilItem
    {
        public double Station { get; set; }
        public double Elevation { get; set; }
        string ICivilItem.Format() => DwgFiler.Format(Station) + "," + DwgFiler.Format(Elevation);
        void ICivilItem.Parse(string s, DwgFiler f) { var p = DwgFiler.ParsePoint2d(s); Station = p.X; Elevation = p.Y; }
    }

    public class ProfilePVICollection : List<ProfilePVI> { }

    /// <summary>A profile along an alignment, straight grades between its PVIs.</summary>
    public class Profile : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public ProfileType ProfileType { get; set; } = ProfileType.FG;
        /// <summary>For an EG profile, the surface it samples.</summary>
        public ObjectId DataSourceId { get; set; }
        [Saved("PVI")] readonly ProfilePVICollection pvis = new ProfilePVICollection();
        public ProfilePVICollection PVIs => pvis;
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

        /// <summary>The view's outline (its grid's frame).</summary>
        internal override List<CurveSegment> Segments() => CivilDb.Box(Location, StationEnd - StationStart, (ElevationMax - ElevationMin) * VerticalExaggeration);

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

    public class ProfileViewPressurePart : ProfileViewPart { }

    public class Site : Entity
    {
        public static ObjectId Create(Autodesk.Civil.ApplicationServices.CivilDocument doc, string name)
        {
            if (CivilDb.ObjectsOf<Site>(doc.Database).Any(s => s.Name == name)) throw new ArgumentException("A site named " + name + " exists.");
            return CivilDb.Add(doc.Database, new Site { Name = name });
        }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A section point: Location.X is its offset, Location.Y its elevation.</summary>
    public class SectionPoint : ICivilItem
    {
        public Point2d Location { get; set; }
        string ICivilItem.Format() => DwgFiler.Format(Location.X) + "," + DwgFiler.Format(Location.Y);
        void ICivilItem.Parse(string s, DwgFiler f) => Location = DwgFiler.ParsePoint2d(s);
    }

    /// <summary>A section across an alignment at a station: offset/elevation points ("SectionPoint = offset,elevation").</summary>
    public class Section : Entity
    {
        [Saved("SectionPoint")] readonly List<SectionPoint> points = new List<SectionPoint>();
        public List<SectionPoint> SectionPoints => points;
    }

    /// <summary>The pipe network parts drawn in a section view; the section prompts accept it as a pick.</summary>
    public class SectionPipeNetwork : Entity
    {
    }

    /// <summary>A section view: its corner (Location) shows OffsetLeft at ElevationMin, VerticalExaggeration up.</summary>
    public class SectionView : Entity
    {
        public Point3d Location { get; set; }
        public double OffsetLeft { get; set; }
        public double OffsetRight { get; set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        public double VerticalExaggeration { get; set; } = 1;

        internal override List<CurveSegment> Segments() => CivilDb.Box(Location, OffsetRight - OffsetLeft, (ElevationMax - ElevationMin) * VerticalExaggeration);

        public void FindXYAtOffsetAndElevation(double offset, double elevation, ref double x, ref double y)
        {
            x = Location.X + (offset - OffsetLeft);
            y = Location.Y + (elevation - ElevationMin) * VerticalExaggeration;
        }

        public bool FindOffsetAndElevationAtXY(double x, double y, ref double offset, ref double elevation)
        {
            offset = OffsetLeft + (x - Location.X);
            elevation = ElevationMin + (y - Location.Y) / VerticalExaggeration;
            const double eps = 1e-9;
            return offset >= OffsetLeft - eps && offset <= OffsetRight + eps && elevation >= ElevationMin - eps && elevation <= ElevationMax + eps;
        }
    }
}
