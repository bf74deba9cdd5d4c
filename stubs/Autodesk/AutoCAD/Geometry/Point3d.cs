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

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;

        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);

        /// <summary>
        /// This stub returns the point unchanged, because Matrix3d here applies no transform;
        /// AutoCAD instead multiplies the point by the matrix.
        /// </summary>
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public bool IsEqualTo(Point3d p) => DistanceTo(p) <= Tolerance.Global.EqualPoint;

        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }
}
