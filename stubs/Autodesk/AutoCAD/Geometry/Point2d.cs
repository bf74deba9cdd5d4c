// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 2D point.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2d(double[] xy) : this(xy[0], xy[1]) { }

        public double X { get; }
        public double Y { get; }

        public static Point2d Origin => new Point2d(0, 0);

        public double this[int i] => i == 0 ? X : i == 1 ? Y : throw new IndexOutOfRangeException();

        public double GetDistanceTo(Point2d p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));

        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);

        public Vector2d GetAsVector() => new Vector2d(X, Y);

        public Point2d Add(Vector2d v) => new Point2d(X + v.X, Y + v.Y);

        public Point2d Subtract(Vector2d v) => new Point2d(X - v.X, Y - v.Y);

        public Point2d RotateBy(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle), dx = X - center.X, dy = Y - center.Y;
            return new Point2d(center.X + dx * c - dy * s, center.Y + dx * s + dy * c);
        }

        public Point3d Convert3d(Plane plane) => plane.PointOnPlane(this);

        public bool IsEqualTo(Point2d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point2d p, Tolerance tol) => GetDistanceTo(p) <= tol.EqualPoint;

        public double[] ToArray() => new[] { X, Y };

        public static Point2d operator +(Point2d p, Vector2d v) => p.Add(v);
        public static Point2d operator -(Point2d p, Vector2d v) => p.Subtract(v);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator *(double s, Point2d p) => new Point2d(p.X * s, p.Y * s);
        public static Point2d operator *(Point2d p, double s) => new Point2d(p.X * s, p.Y * s);
        public static Point2d operator /(Point2d p, double s) => new Point2d(p.X / s, p.Y / s);
        public static bool operator ==(Point2d a, Point2d b) => a.IsEqualTo(b);
        public static bool operator !=(Point2d a, Point2d b) => !a.IsEqualTo(b);

        public bool Equals(Point2d other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Point2d p && Equals(p);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) =>
            "(" + X.ToString(provider) + "," + Y.ToString(provider) + ")";
    }
}
