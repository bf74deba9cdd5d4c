// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): an infinite plane.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public class Plane : Entity3d
    {
        private Point3d origin;

        /// <summary>The world XY plane.</summary>
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }

        public Plane(Point3d origin, Vector3d normal)
        {
            Set(origin, normal);
        }

        public Plane(Point3d p1, Point3d p2, Point3d p3)
        {
            Vector3d n = p1.GetVectorTo(p2).CrossProduct(p1.GetVectorTo(p3));
            if (n.IsZeroLength())
            {
                throw new ArgumentException("The three points are on one line.");
            }
            Set(p1, n);
        }

        public Vector3d Normal { get; private set; }

        // In-plane axes: for the XY plane they are the world X and Y axes.
        internal Vector3d UAxis { get; private set; }
        internal Vector3d VAxis { get; private set; }

        public void Set(Point3d origin, Vector3d normal)
        {
            this.origin = origin;
            Normal = normal.GetNormal();
            UAxis = Normal.GetPerpendicularVector();
            VAxis = Normal.CrossProduct(UAxis);
        }

        public double DistanceTo(Point3d p) => Math.Abs(SignedDistanceTo(p));

        public double SignedDistanceTo(Point3d p) => origin.GetVectorTo(p).DotProduct(Normal);

        public Point3d ClosestPointTo(Point3d p) => p - Normal * SignedDistanceTo(p);

        // 2D coordinates on the plane are measured from its origin along UAxis/VAxis.
        internal Point3d PointOnPlane(Point2d p) => origin + UAxis * p.X + VAxis * p.Y;

        internal Point2d ParameterOf(Point3d p)
        {
            Vector3d v = origin.GetVectorTo(p);
            return new Point2d(v.DotProduct(UAxis), v.DotProduct(VAxis));
        }

        internal Vector3d VectorOnPlane(Vector2d v) => UAxis * v.X + VAxis * v.Y;

        internal Vector2d VectorInPlane(Vector3d v) => new Vector2d(v.DotProduct(UAxis), v.DotProduct(VAxis));
    }
}
