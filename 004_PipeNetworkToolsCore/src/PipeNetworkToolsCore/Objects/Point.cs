/*
 * A mutable point that holds its coordinates in a single AutoCAD Point3d and exposes them through
 * IPoint. Coordinate setters rebuild the whole Point3d, and the class converts to Point2d or
 * Point3d, measures 3D or horizontal distances, computes grade, and compares points by exact
 * coordinate values.
 */
using System;
using MELMEVEX_Resources.Interfaces;

namespace PipeNetworkToolsCore.Objects
{
    public class Point : IPoint, IEquatable<Point>
    {
        /// <summary>
        /// Z of exactly 0.0 counts as 2D, so (1,2,0) is not 3D and (1,2,0.01) is.
        /// </summary>
        bool IPoint.Is3d => pt3d.Z == 0.0 ? false : true;

        Autodesk.AutoCAD.Geometry.Point3d pt3d;
        public double X 
        { 
            get => pt3d.X;
            // Point3d components are read-only, so each setter builds a new Point3d that keeps the
            // other two coordinates.
            set => pt3d = new Autodesk.AutoCAD.Geometry.Point3d(value, pt3d.Y, pt3d.Z);
        }
        public double Y 
        { 
            get => pt3d.Y;
            set => pt3d = new Autodesk.AutoCAD.Geometry.Point3d(pt3d.X, value, pt3d.Z);
        }
        public double Z 
        { 
            get => pt3d.Z;
            set => pt3d = new Autodesk.AutoCAD.Geometry.Point3d(pt3d.X, pt3d.Y, value);
        }

        public Autodesk.AutoCAD.Geometry.Point2d AsPoint2d => new(pt3d.X, pt3d.Y);
        public Autodesk.AutoCAD.Geometry.Point3d AsPoint3d => pt3d;

        public Point(double x, double y)
        {
            pt3d = new Autodesk.AutoCAD.Geometry.Point3d(x, y, 0);
        }

        public Point(double x, double y, double z)
        {
            pt3d = new Autodesk.AutoCAD.Geometry.Point3d(x, y, z);
        }

        public Point(Autodesk.AutoCAD.Geometry.Point3d pt)
        {
            pt3d = pt;
        }

        public Point(Autodesk.AutoCAD.Geometry.Point2d pt)
        {
            pt3d = new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, 0);
        }

        /// <summary>
        /// Grade is the absolute height difference over the horizontal distance: from (0,0,10) to
        /// (30,40,5) it is 5 / 50 = 0.1. Points with the same X and Y give a zero divisor, so the
        /// result is Infinity, or NaN when Z also matches.
        /// </summary>
        public double GetGradeToPoint(IPoint otherPoint) => Math.Abs((Z - otherPoint.Z) / GetDistanceToPoint(otherPoint, true));
        /// <summary>
        /// A call with one argument binds to this overload, not to the one with an optional flag,
        /// and gives the 3D distance: (0,0,0) to (3,4,12) gives 13.
        /// </summary>
        public double GetDistanceToPoint(IPoint otherPoint) => pt3d.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(otherPoint.X, otherPoint.Y, otherPoint.Z));
        public double GetDistanceToPoint(IPoint otherPoint, bool horizontal = false)
        {
            var res = double.NaN;
            // With horizontal set, Z is ignored, so the same two points give 5.
            if (horizontal)
            {
                res = AsPoint2d.GetDistanceTo(new Autodesk.AutoCAD.Geometry.Point2d(otherPoint.X, otherPoint.Y));
            }
            else
            {
                res = pt3d.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(otherPoint.X, otherPoint.Y, otherPoint.Z));
            }
            return res;
        }

        public bool Equals(Point other)
        {
            // Coordinates are compared with exact double equality, so values that differ by
            // rounding error are not equal.
            return other != null && X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object other)
        {
            if (other is null) return false;
            // The exact runtime types must match, so an instance of a derived type is never equal
            // to a Point.
            if (other.GetType() != this.GetType()) return false;
            return Equals((Point)other);
        }

        public override string ToString()
        {
            return X.ToString() + "," + Y.ToString() + "," + Z.ToString();
        }

        /// <summary>
        /// Both conversions are explicit and copy the current coordinates; the 2D form drops Z.
        /// </summary>
        public static explicit operator Autodesk.AutoCAD.Geometry.Point3d(Point v)
        {
            return new Autodesk.AutoCAD.Geometry.Point3d(v.X, v.Y, v.Z);
        }

        public static explicit operator Autodesk.AutoCAD.Geometry.Point2d(Point v)
        {
            return new Autodesk.AutoCAD.Geometry.Point2d(v.X, v.Y);
        }
    }
}
