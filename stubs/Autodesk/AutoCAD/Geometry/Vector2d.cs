// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): a 2D vector.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector2d : IEquatable<Vector2d>
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>Angle from the X axis, counter-clockwise, in [0, 2π).</summary>
        public double Angle
        {
            get
            {
                double a = Math.Atan2(Y, X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        public Vector2d GetNormal()
        {
            double l = Length;
            return l == 0 ? this : new Vector2d(X / l, Y / l);
        }

        /// <summary>This vector turned a quarter turn counter-clockwise.</summary>
        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);

        public Vector2d RotateBy(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector2d(X * c - Y * s, X * s + Y * c);
        }

        public static Vector2d operator *(Vector2d v, double s) => new Vector2d(v.X * s, v.Y * s);
        public static Vector2d operator /(Vector2d v, double s) => new Vector2d(v.X / s, v.Y / s);

        public bool Equals(Vector2d other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2d v && Equals(v);
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => "(" + X + "," + Y + ")";
    }
}
