// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): surfaces made of points and
// triangles; the elevation at a point is interpolated inside the triangle that holds it.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum SurfaceBoundaryType { Outer, Hide, Show, DataClip }

    public abstract class Surface : Entity
    {
        /// <summary>The surface points; triangles index into them (three indices each).</summary>
        [Saved("Point")] internal readonly List<Point3d> Points = new List<Point3d>();
        [Saved("Triangle")] internal readonly List<int[]> Faces = new List<int[]>();
        public bool AutoRebuild { get; set; } = true;
        public int RevisionNumber { get; internal set; }
        public bool IsVolumeSurface => this is TinVolumeSurface || this is GridVolumeSurface;
        public SurfaceDefinitionBoundaries BoundariesDefinition { get; } = new SurfaceDefinitionBoundaries();

        /// <summary>
        /// In this stub Rebuild only counts up RevisionNumber and leaves Points and Faces as they
        /// are, whereas in Civil 3D it rebuilds the surface from its definition.
        /// </summary>
        public void Rebuild() => RevisionNumber++;

        /// <summary>The triangle edges (for extents and intersections).</summary>
        internal override List<CurveSegment> Segments()
            => Faces.SelectMany(f => new[] { CurveSegment.Line(Points[f[0]], Points[f[1]]), CurveSegment.Line(Points[f[1]], Points[f[2]]), CurveSegment.Line(Points[f[2]], Points[f[0]]) }).ToList();

        internal static Surface Make(Surface s, Database db, string name)
        {
            s.Name = name;
            CivilDb.Add(db, s);
            return s;
        }

        /// <summary>Index of the face containing (x,y) and its barycentric weights; -1 when none does.</summary>
        internal int Locate(double x, double y, out double w0, out double w1, out double w2)
        {
            w0 = w1 = w2 = 0;
            for (int i = 0; i < Faces.Count; i++)
            {
                Point3d a = Points[Faces[i][0]], b = Points[Faces[i][1]], c = Points[Faces[i][2]];
                double d = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
                if (Math.Abs(d) < 1e-12) continue;
                double l0 = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / d;
                double l1 = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / d;
                double l2 = 1 - l0 - l1;
                const double eps = -1e-9;
                if (l0 >= eps && l1 >= eps && l2 >= eps) { w0 = l0; w1 = l1; w2 = l2; return i; }
            }
            return -1;
        }

        public virtual double FindElevationAtXY(double x, double y)
        {
            int i = Locate(x, y, out var w0, out var w1, out var w2);
            if (i < 0) throw new PointNotOnEntityException("The point is not on the surface.");
            return w0 * Points[Faces[i][0]].Z + w1 * Points[Faces[i][1]].Z + w2 * Points[Faces[i][2]].Z;
        }

        Vector3d Normal(int i)
        {
            Point3d a = Points[Faces[i][0]], b = Points[Faces[i][1]], c = Points[Faces[i][2]];
            var n = (b - a).CrossProduct(c - a);
            return n.Z < 0 ? -n : n;
        }

        /// <summary>Plan direction (radians from X) of steepest descent of the triangle at (x,y).</summary>
        public double FindDirectionAtXY(double x, double y)
        {
            int i = Locate(x, y, out _, out _, out _);
            if (i < 0) throw new PointNotOnEntityException("The point is not on the surface.");
            var n = Normal(i);
            return Math.Atan2(n.Y, n.X);
        }

        IEnumerable<double> FaceAreas3d() => Enumerable.Range(0, Faces.Count).Select(i => Normal(i).Length / 2);
        IEnumerable<double> FaceGrades() => Enumerable.Range(0, Faces.Count).Select(i => { var n = Normal(i); return n.Z == 0 ? 0 : Math.Sqrt(n.X * n.X + n.Y * n.Y) / n.Z; });

        public GeneralSurfaceProperties GetGeneralProperties()
        {
            var p = new GeneralSurfaceProperties { NumberOfPoints = Points.Count, RevisionNumber = RevisionNumber };
            if (Points.Count > 0)
            {
                p.MinimumElevation = Points.Min(q => q.Z); p.MaximumElevation = Points.Max(q => q.Z); p.MeanElevation = Points.Average(q => q.Z);
                p.MinimumCoordinateX = Points.Min(q => q.X); p.MaximumCoordinateX = Points.Max(q => q.X);
                p.MinimumCoordinateY = Points.Min(q => q.Y); p.MaximumCoordinateY = Points.Max(q => q.Y);
            }
            return p;
        }

        public TerrainSurfaceProperties GetTerrainProperties()
        {
            var g = FaceGrades().ToList();
            return new TerrainSurfaceProperties
            {
                SurfaceArea3D = FaceAreas3d().Sum(),
                SurfaceArea2D = Enumerable.Range(0, Faces.Count).Select(i => Math.Abs(Normal(i).Z) / 2).Sum(),
                MinimumGradeOrSlope = g.Count == 0 ? 0 : g.Min(), MaximumGradeOrSlope = g.Count == 0 ? 0 : g.Max(), MeanGradeOrSlope = g.Count == 0 ? 0 : g.Average(),
            };
        }
    }

    public class GeneralSurfaceProperties
    {
        public double MinimumElevation { get; internal set; }
        public double MaximumElevation { get; internal set; }
        public double MeanElevation { get; internal set; }
        public int RevisionNumber { get; internal set; }
        public int NumberOfPoints { get; internal set; }
        public double MinimumCoordinateX { get; internal set; }
        public double MaximumCoordinateX { get; internal set; }
        public double MinimumCoordinateY { get; internal set; }
        public double MaximumCoordinateY { get; internal set; }
    }

    public class TerrainSurfaceProperties
    {
        public double SurfaceArea2D { get; internal set; }
        public double SurfaceArea3D { get; internal set; }
        public double MinimumGradeOrSlope { get; internal set; }
        public double MaximumGradeOrSlope { get; internal set; }
        public double MeanGradeOrSlope { get; internal set; }
    }

    public class TinSurfaceProperties
    {
        public int NumberOfTriangles { get; internal set; }
        public double MinimumTriangleArea { get; internal set; }
        public double MaximumTriangleArea { get; internal set; }
        public double MinimumTriangleLength { get; internal set; }
        public double MaximumTriangleLength { get; internal set; }
    }

    public class GridSurfaceProperties
    {
        public double SpacingX { get; internal set; }
        public double SpacingY { get; internal set; }
        public double Orientation { get; internal set; }
    }

    public class VolumeSurfaceProperties
    {
        public ObjectId BaseSurface { get; internal set; }
        public ObjectId ComparisonSurface { get; internal set; }
        public double CutFactor { get; internal set; } = 1;
        public double FillFactor { get; internal set; } = 1;
        public double UnadjustedCutVolume { get; internal set; }
        public double UnadjustedFillVolume { get; internal set; }
        public double UnadjustedNetVolume => UnadjustedFillVolume - UnadjustedCutVolume;
        public double AdjustedCutVolume => UnadjustedCutVolume * CutFactor;
        public double AdjustedFillVolume => UnadjustedFillVolume * FillFactor;
        public double AdjustedNetVolume => AdjustedFillVolume - AdjustedCutVolume;
    }

    public class SurfaceDefinitionBoundaries
    {
        internal readonly List<ObjectId> Ids = new List<ObjectId>();
        /// <summary>
        /// This stub only records the ids and ignores midOrdinate, type and nonDestructive, so no
        /// triangle is clipped or hidden; in Civil 3D, adding boundaries changes the surface.
        /// </summary>
        public void AddBoundaries(ObjectIdCollection ids, double midOrdinate, SurfaceBoundaryType type, bool nonDestructive)
        {
            foreach (ObjectId id in ids) Ids.Add(id);
        }
    }

    public class SurfaceDefinitionContours
    {
        internal readonly List<ObjectId> Ids = new List<ObjectId>();
        /// <summary>
        /// This stub only records the ids and ignores the other arguments, so the triangles stay
        /// unchanged; in Civil 3D, the contours become surface data that the triangulation uses.
        /// </summary>
        public void AddContours(ObjectIdCollection ids, double midOrdinate, double maxDistance, double weedDistance, double weedAngle)
        {
            foreach (ObjectId id in ids) Ids.Add(id);
        }
    }

    public class TinSurface : Surface
    {
        public SurfaceDefinitionContours ContoursDefinition { get; } = new SurfaceDefinitionContours();
        public static ObjectId Create(Database db, string name) => Make(new TinSurface(), db, name).ObjectId;

        public IEnumerable<TinSurfaceTriangle> Triangles => Enumerable.Range(0, Faces.Count).Select(i => new TinSurfaceTriangle(this, i));

        public TinSurfaceTriangle FindTriangleAtXY(double x, double y)
        {
            int i = Locate(x, y, out _, out _, out _);
            if (i < 0) throw new PointNotOnEntityException("The point is not on the surface.");
            return new TinSurfaceTriangle(this, i);
        }

        /// <summary>Takes over the points and triangles of another surface; they come first, so where they overlap this surface they give its elevation.</summary>
        public void PasteSurface(ObjectId surfaceId)
        {
            // Nothing is retriangulated in this stub: both sets of triangles are kept whole, and
            // the pasted ones win only because Locate scans faces in order. In Civil 3D, the
            // pasted surface is merged into this surface's triangulation.
            var src = CivilDb.Get<Surface>(surfaceId);
            if (src == null) throw new ArgumentException("Not a surface.");
            int offset = Points.Count;
            Points.AddRange(src.Points);
            Faces.InsertRange(0, src.Faces.Select(f => new[] { f[0] + offset, f[1] + offset, f[2] + offset }));
        }

        public TinSurfaceProperties GetTinProperties()
        {
            var t = Triangles.ToList();
            var lens = t.SelectMany(x => new[] { x.Edge1.Length, x.Edge2.Length, x.Edge3.Length }).ToList();
            return new TinSurfaceProperties
            {
                NumberOfTriangles = t.Count,
                MinimumTriangleArea = t.Count == 0 ? 0 : t.Min(x => x.Area), MaximumTriangleArea = t.Count == 0 ? 0 : t.Max(x => x.Area),
                MinimumTriangleLength = lens.Count == 0 ? 0 : lens.Min(), MaximumTriangleLength = lens.Count == 0 ? 0 : lens.Max(),
            };
        }
    }

    public class TinSurfaceVertex
    {
        internal TinSurfaceVertex(Point3d p) { Location = p; }
        public Point3d Location { get; }
    }

    public class TinSurfaceEdge
    {
        readonly TinSurface surface; readonly int face, a, b;
        internal TinSurfaceEdge(TinSurface s, int face, int a, int b) { surface = s; this.face = face; this.a = a; this.b = b; }
        public TinSurfaceVertex Vertex1 => new TinSurfaceVertex(surface.Points[a]);
        public TinSurfaceVertex Vertex2 => new TinSurfaceVertex(surface.Points[b]);
        public double Length => Vertex1.Location.DistanceTo(Vertex2.Location);
        /// <summary>The triangle the edge was read from.</summary>
        public TinSurfaceTriangle Triangle1 => new TinSurfaceTriangle(surface, face);
        /// <summary>The neighbouring triangle sharing the edge, null on the hull.</summary>
        public TinSurfaceTriangle Triangle2
        {
            get
            {
                for (int i = 0; i < surface.Faces.Count; i++)
                    if (i != face && surface.Faces[i].Contains(a) && surface.Faces[i].Contains(b)) return new TinSurfaceTriangle(surface, i);
                return null;
            }
        }
    }

    public class TinSurfaceTriangle
    {
        readonly TinSurface surface; readonly int face;
        internal TinSurfaceTriangle(TinSurface s, int face) { surface = s; this.face = face; }
        int[] F => surface.Faces[face];
        public TinSurfaceVertex Vertex1 => new TinSurfaceVertex(surface.Points[F[0]]);
        public TinSurfaceVertex Vertex2 => new TinSurfaceVertex(surface.Points[F[1]]);
        public TinSurfaceVertex Vertex3 => new TinSurfaceVertex(surface.Points[F[2]]);
        public TinSurfaceEdge Edge1 => new TinSurfaceEdge(surface, face, F[0], F[1]);
        public TinSurfaceEdge Edge2 => new TinSurfaceEdge(surface, face, F[1], F[2]);
        public TinSurfaceEdge Edge3 => new TinSurfaceEdge(surface, face, F[2], F[0]);
        public double Area => (Vertex2.Location - Vertex1.Location).CrossProduct(Vertex3.Location - Vertex1.Location).Length / 2;
    }

    public class GridSurface : Surface
    {
        public double SpacingX { get; set; }
        public double SpacingY { get; set; }
        public double Orientation { get; set; }
        public static ObjectId Create(Database db, string name, double spacingX, double spacingY, double orientation)
            => Make(new GridSurface { SpacingX = spacingX, SpacingY = spacingY, Orientation = orientation }, db, name).ObjectId;
        public GridSurfaceProperties GetGridProperties() => new GridSurfaceProperties { SpacingX = SpacingX, SpacingY = SpacingY, Orientation = Orientation };
    }

    /// <summary>Shared work of the volume surfaces: the elevation is comparison minus base.</summary>
    internal static class VolumeWork
    {
        internal static double Elevation(ObjectId baseId, ObjectId compId, double x, double y)
            => CivilDb.Get<Surface>(compId).FindElevationAtXY(x, y) - CivilDb.Get<Surface>(baseId).FindElevationAtXY(x, y);

        /// <summary>Cut and fill between the two surfaces, summed over a sampling grid on the base surface's extents.</summary>
        internal static VolumeSurfaceProperties Volumes(ObjectId baseId, ObjectId compId)
        {
            var b = CivilDb.Get<Surface>(baseId); var p = new VolumeSurfaceProperties { BaseSurface = baseId, ComparisonSurface = compId };
            if (b == null || b.Points.Count == 0) return p;
            var g = b.GetGeneralProperties();
            // The stub approximates the volumes at the centres of a 200 by 200 grid of cells and
            // skips any cell where either surface has no elevation, whereas Civil 3D derives them
            // from the surfaces themselves.
            const int n = 200;
            double dx = (g.MaximumCoordinateX - g.MinimumCoordinateX) / n, dy = (g.MaximumCoordinateY - g.MinimumCoordinateY) / n;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    double d;
                    try { d = Elevation(baseId, compId, g.MinimumCoordinateX + (i + 0.5) * dx, g.MinimumCoordinateY + (j + 0.5) * dy); }
                    catch (PointNotOnEntityException) { continue; }
                    if (d > 0) p.UnadjustedFillVolume += d * dx * dy; else p.UnadjustedCutVolume -= d * dx * dy;
                }
            return p;
        }
    }

    public class TinVolumeSurface : TinSurface
    {
        public ObjectId BaseSurfaceId { get; set; }
        public ObjectId ComparisonSurfaceId { get; set; }
        public static ObjectId Create(string name, ObjectId baseId, ObjectId comparisonId)
        {
            var b = CivilDb.Get<Surface>(baseId) ?? throw new ArgumentException("Not a surface.");
            return Make(new TinVolumeSurface { BaseSurfaceId = baseId, ComparisonSurfaceId = comparisonId }, b.Database, name).ObjectId;
        }
        public override double FindElevationAtXY(double x, double y) => VolumeWork.Elevation(BaseSurfaceId, ComparisonSurfaceId, x, y);
        public VolumeSurfaceProperties GetVolumeProperties() => VolumeWork.Volumes(BaseSurfaceId, ComparisonSurfaceId);
    }

    public class GridVolumeSurface : GridSurface
    {
        public ObjectId BaseSurfaceId { get; set; }
        public ObjectId ComparisonSurfaceId { get; set; }
        public static ObjectId Create(string name, ObjectId baseId, ObjectId comparisonId, double spacingX, double spacingY, double orientation)
        {
            var b = CivilDb.Get<Surface>(baseId) ?? throw new ArgumentException("Not a surface.");
            return Make(new GridVolumeSurface { BaseSurfaceId = baseId, ComparisonSurfaceId = comparisonId, SpacingX = spacingX, SpacingY = spacingY, Orientation = orientation }, b.Database, name).ObjectId;
        }
        public override double FindElevationAtXY(double x, double y) => VolumeWork.Elevation(BaseSurfaceId, ComparisonSurfaceId, x, y);
        public VolumeSurfaceProperties GetVolumeProperties() => VolumeWork.Volumes(BaseSurfaceId, ComparisonSurfaceId);
    }
}
