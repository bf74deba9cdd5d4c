// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 3D point.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        public Point3d(Plane plane, Point2d p) : this(plane.PointOnPlane(p).ToArray()) { }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();

        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;

        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);

        public Point3d Subtract(Vector3d v) => new Point3d(X - v.X, Y - v.Y, Z - v.Z);

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) =>
            TransformBy(Matrix3d.Rotation(angle, axis, center));

        public Point3d ScaleBy(double factor, Point3d center) => center + (this - center) * factor;

        /// <summary>The point in the plane's own 2D coordinates (projected onto the plane).</summary>
        public Point2d Convert2d(Plane plane) => plane.ParameterOf(this);

        public Point3d OrthoProject(Plane plane) => plane.ClosestPointTo(this);

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public double[] ToArray() => new[] { X, Y, Z };

        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        public static Point3d operator -(Point3d p, Vector3d v) => p.Subtract(v);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(double s, Point3d p) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(Matrix3d m, Point3d p) => m.Apply(p);
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) =>
            "(" + X.ToString(provider) + "," + Y.ToString(provider) + "," + Z.ToString(provider) + ")";
    }
}
