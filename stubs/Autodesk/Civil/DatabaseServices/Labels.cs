// Stand-in for the Civil 3D .NET API (the CAD host cannot run here): surface labels (spot elevation,
// slope, contour label groups), each an entity that names its surface and style.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum SurfaceSlopeLabelType { OnePoint, TwoPoints }

    public abstract class LabelBase : Entity
    {
        public ObjectId FeatureId { get; set; }

        internal static ObjectId Make(LabelBase label, ObjectId surfaceId, ObjectId styleId)
        {
            var s = CivilDb.Get<Surface>(surfaceId) ?? throw new System.ArgumentException("Not a surface.");
            label.FeatureId = surfaceId; label.StyleId = styleId;
            return CivilDb.Add(s.Database, label);
        }

        internal static ObjectIdCollection Of<T>(ObjectId surfaceId) where T : LabelBase
        {
            var s = CivilDb.Get<Surface>(surfaceId);
            return s == null ? new ObjectIdCollection() : CivilDb.ToIds(CivilDb.ObjectsOf<T>(s.Database).Where(l => l.FeatureId == surfaceId));
        }

        internal static Point3d OnSurface(ObjectId surfaceId, Point2d p)
        {
            double z;
            try { z = CivilDb.Get<Surface>(surfaceId).FindElevationAtXY(p.X, p.Y); } catch (PointNotOnEntityException) { z = 0; }
            return new Point3d(p.X, p.Y, z);
        }
    }

    public class SurfaceElevationLabel : LabelBase
    {
        /// <summary>Plan point the label reports the surface elevation at.</summary>
        public Point2d Location { get; set; }
        public ObjectId AnchorMarkerStyleId { get; set; }
        public double AnchorMarkerRotationAngle { get; set; }
        public double RotationAngle { get; set; }
        /// <summary>Where the label text sits (the location unless dragged).</summary>
        public Point3d LabelLocation { get => Dragged ? DraggedOffset : new Point3d(Location.X, Location.Y, 0); set { Dragged = new Point2d(value.X, value.Y) != Location; DraggedOffset = value; } }
        Point3d DraggedOffset { get; set; }
        bool Dragged { get; set; }

        public static ObjectId Create(ObjectId surfaceId, Point2d location, ObjectId styleId, ObjectId markerStyleId)
            => Make(new SurfaceElevationLabel { Location = location, AnchorMarkerStyleId = markerStyleId }, surfaceId, styleId);
        public static ObjectIdCollection GetAvailableSurfaceElevationLabelIds(ObjectId surfaceId) => Of<SurfaceElevationLabel>(surfaceId);
    }

    public class SurfaceSlopeLabel : LabelBase
    {
        public SurfaceSlopeLabelType SlopeLabelType { get; set; }
        public Point3d Location { get; set; }
        public Point3d Location2 { get; set; }

        public static ObjectId Create(ObjectId surfaceId, Point2d location, ObjectId styleId)
            => Make(new SurfaceSlopeLabel { Location = OnSurface(surfaceId, location), SlopeLabelType = SurfaceSlopeLabelType.OnePoint }, surfaceId, styleId);
        public static ObjectId Create(ObjectId surfaceId, Point2d location1, Point2d location2, ObjectId styleId)
            => Make(new SurfaceSlopeLabel { Location = OnSurface(surfaceId, location1), Location2 = OnSurface(surfaceId, location2), SlopeLabelType = SurfaceSlopeLabelType.TwoPoints }, surfaceId, styleId);
        public static ObjectIdCollection GetAvailableSurfaceSlopeLabelIds(ObjectId surfaceId) => Of<SurfaceSlopeLabel>(surfaceId);
    }

    public class SurfaceContourLabelGroup : LabelBase
    {
        [Saved("LinePoint")] internal readonly List<Point2d> LinePoints = new List<Point2d>();
        public Point2dCollection LabelLinePoints { get { var c = new Point2dCollection(); foreach (var p in LinePoints) c.Add(p); return c; } }
        public ObjectId MajorContourLabelStyleId { get; set; }
        public ObjectId MinorContourLabelStyleId { get; set; }
        public ObjectId UserContourLabelStyleId { get; set; }
        public bool IsMajorContourLabelVisible { get; set; } = true;
        public bool IsMinorContourLabelVisible { get; set; }
        public bool IsUserContourLabelVisible { get; set; }
        public bool IsLabelLineVisible { get; set; } = true;

        public static ObjectId Create(ObjectId surfaceId, Point2dCollection points, ObjectId majorStyleId, ObjectId minorStyleId, ObjectId userStyleId)
        {
            var g = new SurfaceContourLabelGroup { MajorContourLabelStyleId = majorStyleId, MinorContourLabelStyleId = minorStyleId, UserContourLabelStyleId = userStyleId };
            foreach (Point2d p in points) g.LinePoints.Add(p);
            return Make(g, surfaceId, majorStyleId);
        }
        public static ObjectIdCollection GetAvailableLabelGroupIds(ObjectId surfaceId) => Of<SurfaceContourLabelGroup>(surfaceId);
    }
}
