// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): pressure networks and their pipes.
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public class PressurePipeNetwork : Entity
    {
        System.Collections.Generic.IEnumerable<T> Parts<T>() where T : PressurePart => CivilDb.ObjectsOf<T>(Database).Where(p => p.NetworkId == ObjectId);
        public ObjectIdCollection GetPipeIds() => CivilDb.ToIds(Parts<PressurePipe>());
        public ObjectIdCollection GetFittingIds() => CivilDb.ToIds(Parts<PressureFitting>());
    }

    public abstract class PressurePart : Entity
    {
        public ObjectId NetworkId { get; set; }
        public string NetworkName => CivilDb.Get<PressurePipeNetwork>(NetworkId)?.Name ?? "";
        public ObjectId ReferenceAlignmentId { get; set; }
        public ObjectId ReferenceSurfaceId { get; set; }
        public string ReferenceAlignmentName => CivilDb.Get<Entity>(ReferenceAlignmentId)?.Name ?? "";
        public string ReferenceSurfaceName => CivilDb.Get<Entity>(ReferenceSurfaceId)?.Name ?? "";
        public string PartDescription { get => Description; set => Description = value; }
    }

    /// <summary>
    /// A vertical bend span of a pressure pipe, from the end of the one before; its end parameter is a fraction
    /// of the pipe's length. In the drawing file "VerticalSegment = endParameter,startElevation,endElevation".
    /// </summary>
    public class PipeVerticalSegment : ICivilItem
    {
        public double EndParameter { get; set; }
        public double StartElevation { get; set; }
        public double EndElevation { get; set; }
        string ICivilItem.Format() => string.Join(",", new[] { EndParameter, StartElevation, EndElevation }.Select(DwgFiler.Format));
        void ICivilItem.Parse(string s, DwgFiler f)
        {
            var v = s.Split(',').Select(DwgFiler.ParseDouble).ToArray();
            EndParameter = v[0]; StartElevation = v[1]; EndElevation = v[2];
        }
    }

    public class PressurePipe : PressurePart
    {
        [Saved("VerticalSegment")] internal readonly System.Collections.Generic.List<PipeVerticalSegment> Segments = new System.Collections.Generic.List<PipeVerticalSegment>();
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public double InnerDiameter { get; set; }
        public double WallThickness { get; set; }
        public double OuterDiameter => InnerDiameter + 2 * WallThickness;
        public string Material { get; set; } = "";
        public double Bulge { get; set; }
        public bool IsCurve => Bulge != 0;
        double Chord => new Point2d(StartPoint.X, StartPoint.Y).GetDistanceTo(new Point2d(EndPoint.X, EndPoint.Y));
        public double HorizontalRadius => CivilDb.BulgeRadius(Chord, Bulge);
        public double Length2D => CivilDb.BulgeLength(Chord, Bulge);
        public double Length2DCenterToCenter => Length2D;
        public double Length3DCenterToCenter => Length;
        public double Length => Math.Sqrt(Length2D * Length2D + Math.Pow(EndPoint.Z - StartPoint.Z, 2));
        public double Slope => Length2D == 0 ? 0 : (EndPoint.Z - StartPoint.Z) / Length2D;
        public double StartElevation => StartPoint.Z;
        public double EndElevation => EndPoint.Z;
        public bool HasVerticalSegments => Segments.Count > 0;
        public PipeVerticalSegment[] GetVerticalSegments() => Segments.ToArray();
    }

    public class PressureFitting : PressurePart { }
}
