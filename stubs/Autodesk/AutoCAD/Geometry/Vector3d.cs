// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 3D vector.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d GetNormal()
        {
            double l = Length;
            return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l);
        }

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) =>
            new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>Unsigned angle to another vector, in [0, π].</summary>
        public double GetAngleTo(Vector3d v)
        {
            double l = Length * v.Length;
            return l == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
        }

        /// <summary>Angle to another vector, counter-clockwise about the reference vector, in [0, 2π).</summary>
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            double a = GetAngleTo(v);
            return CrossProduct(v).DotProduct(reference) < 0 ? 2 * Math.PI - a : a;
        }

        /// <summary>A unit vector perpendicular to this one.</summary>
        public Vector3d GetPerpendicularVector()
        {
            Vector3d p = Math.Abs(X) < 1.0 / 64 && Math.Abs(Y) < 1.0 / 64 ? YAxis.CrossProduct(this) : ZAxis.CrossProduct(this);
            return p.GetNormal();
        }

        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);

        public Vector3d MultiplyBy(double s) => new Vector3d(X * s, Y * s, Z * s);

        public Vector3d DivideBy(double s) => new Vector3d(X / s, Y / s, Z / s);

        public Vector3d TransformBy(Matrix3d m) => m.Apply(this);

        public Vector3d RotateBy(double angle, Vector3d axis) => TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));

        public Vector2d Convert2d(Plane plane) => plane.VectorInPlane(this);

        public bool IsParallelTo(Vector3d v) => IsParallelTo(v, Tolerance.Global);

        public bool IsParallelTo(Vector3d v, Tolerance tol) =>
            GetNormal().CrossProduct(v.GetNormal()).Length <= tol.EqualVector;

        public bool IsPerpendicularTo(Vector3d v) =>
            Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= Tolerance.Global.EqualVector;

        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;

        public bool IsEqualTo(Vector3d v) => IsEqualTo(v, Tolerance.Global);

        public bool IsEqualTo(Vector3d v, Tolerance tol) => (this - v).Length <= tol.EqualVector;

        public double[] ToArray() => new[] { X, Y, Z };

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => a.Negate();
        public static Vector3d operator *(double s, Vector3d v) => v.MultiplyBy(s);
        public static Vector3d operator *(Vector3d v, double s) => v.MultiplyBy(s);
        public static Vector3d operator *(Matrix3d m, Vector3d v) => m.Apply(v);
        public static Vector3d operator /(Vector3d v, double s) => v.DivideBy(s);
        public static bool operator ==(Vector3d a, Vector3d b) => a.IsEqualTo(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.IsEqualTo(b);

        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }
}
