using System;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MELMEVEX_Resources.Interfaces;
using SlopeMode = Settings.Enums.SlopeMode;
using UnitType = MELMEVEX_Resources.Enums.UnitType;

namespace PipeNetworkTools
{
    /// <summary>
    /// Number helpers of the pipe tools: slope modes, units, angles, rounding and plan geometry.
    /// A slope in decimal form is rise over run (0.01 is one percent).
    /// </summary>
    public static class GenMath
    {
        #region Slopes

        /// <summary>
        /// How many units of a slope mode make one unit of decimal slope (100 for percent, 1000
        /// for per mille). The ratio modes (run per unit of rise) return 0.
        /// </summary>
        private static double SlopeFactor(SlopeMode mode)
        {
            switch (mode)
            {
                case SlopeMode.Percent: // also PercentRise
                    return 100.0;
                case SlopeMode.Promille:
                    return 1000.0;
                case SlopeMode.S3M:
                case SlopeMode.S2M3M:
                    return 0.0;
                default: // Decimal, UnitDecimal
                    return 1.0;
            }
        }

        /// <summary>
        /// Decimal slope to a value of the mode: 0.02 gives 2 in percent, 20 in per mille and 50
        /// in the ratio modes (50 of run per 1 of rise, sign kept). A flat slope in a ratio mode
        /// gives 0.
        /// </summary>
        public static double ConvertDecimalToSlope(double value, SlopeMode mode)
        {
            double factor = SlopeFactor(mode);
            if (factor > 0)
            {
                return value * factor;
            }
            return value == 0 ? 0.0 : 1.0 / value;
        }

        /// <summary>The reverse of ConvertDecimalToSlope: 2 in percent gives 0.02.</summary>
        public static double ConvertSlopeToDecimal(double value, SlopeMode mode)
        {
            double factor = SlopeFactor(mode);
            if (factor > 0)
            {
                return value / factor;
            }
            return value == 0 ? 0.0 : 1.0 / value;
        }

        public static double ConvertFromDecimal(double value, SlopeMode mode)
        {
            return ConvertDecimalToSlope(value, mode);
        }

        #endregion

        #region Units

        public static double ConvertMeterToFoot(double meters)
        {
            return meters / 0.3048;
        }

        /// <summary>Feet to the unit given: 3280.84 ft as kilometres gives 1.</summary>
        public static double ConvertFootToOther(double feet, UnitType unit)
        {
            double meters = feet * 0.3048;
            switch (unit)
            {
                case UnitType.Meter: return meters;
                case UnitType.Kilometer: return meters / 1000.0;
                case UnitType.Decimeter: return meters * 10.0;
                case UnitType.Centimeter: return meters * 100.0;
                case UnitType.Mile: return feet / 5280.0;
                case UnitType.Yard: return feet / 3.0;
                case UnitType.Inch: return feet * 12.0;
                default: return feet;
            }
        }

        #endregion

        #region Angles

        public static double DegreesToRadians(double degrees) => degrees * Math.PI / 180.0;

        public static double RadiansToDegrees(double radians) => radians * 180.0 / Math.PI;

        public static double DegreesToGrads(double degrees) => degrees * 400.0 / 360.0;

        public static double GradsToDegrees(double grads) => grads * 360.0 / 400.0;

        public static double GradsToRads(double grads) => grads * Math.PI / 200.0;

        public static double RadiansToGrads(double radians) => radians * 200.0 / Math.PI;

        /// <summary>Plan angle of the direction from the first point to the second, in radians (-π..π).</summary>
        public static double AngleFromXAxis(IPoint fromPoint, IPoint toPoint)
        {
            return Math.Atan2(toPoint.Y - fromPoint.Y, toPoint.X - fromPoint.X);
        }

        #endregion

        #region Numbers

        /// <summary>
        /// Rounds to the number of decimals away from zero (up) or toward zero (down): 2.341 to 2
        /// decimals gives 2.35 up and 2.34 down.
        /// </summary>
        public static double Round(double value, int decimals, bool roundUp)
        {
            double factor = Math.Pow(10, decimals);
            double scaled = Math.Round(value * factor, 9);
            scaled = roundUp ? Math.Sign(scaled) * Math.Ceiling(Math.Abs(scaled)) : Math.Truncate(scaled);
            return scaled / factor;
        }

        /// <summary>True for text that reads as a number in the current or the invariant culture.</summary>
        public static bool IsNumeric(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        #endregion

        #region Geometry

        /// <summary>The point at a distance from a base point, the angle measured counter-clockwise from +Y.</summary>
        public static Point2d PolarPoint(Point2d basePoint, double angle, double distance)
        {
            return new Point2d(basePoint.X - distance * Math.Sin(angle), basePoint.Y + distance * Math.Cos(angle));
        }

        public static double AreaOfTriangle(Point2d p1, Point2d p2, Point2d p3)
        {
            return Math.Abs((p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y)) / 2.0;
        }

        /// <summary>Area of the triangle in space (half the length of the cross product of two sides).</summary>
        public static double AreaOfTriangle(Point3d p1, Point3d p2, Point3d p3)
        {
            return (p2 - p1).CrossProduct(p3 - p1).Length / 2.0;
        }

        /// <summary>True when the point lies on the curve in plan, within the global tolerance.</summary>
        public static bool IsPointOnCurve(Curve curve, Point3d point)
        {
            try
            {
                Point3d flat = new Point3d(point.X, point.Y, curve.StartPoint.Z);
                Point3d onCurve = curve.GetClosestPointTo(flat, false);
                double dx = onCurve.X - point.X, dy = onCurve.Y - point.Y;
                return Math.Sqrt(dx * dx + dy * dy) <= Math.Max(Tolerance.Global.EqualPoint, 1e-6);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Plan points where the pipe's line (start to end) crosses the inner wall of the
        /// structure: a circle for cylindrical structures, the rotated rectangle for box ones.
        /// Null when either id is null or the parts cannot be read.
        /// </summary>
        public static Point3dCollection GetPipeIntersectionsOfStructure(ObjectId pipeId, ObjectId structureId)
        {
            if (pipeId.IsNull || structureId.IsNull)
            {
                return null;
            }
            Point3dCollection retVal = null;
            try
            {
                PipeNetworkToolsCore.Classes.AutoCAD.UsingTransactionAbort(pipeId.Database, tr =>
                {
                    var pipe = tr.GetObject(pipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                    var structure = tr.GetObject(structureId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                    if (pipe == null || structure == null)
                    {
                        return;
                    }
                    Point2d a = new Point2d(pipe.StartPoint.X, pipe.StartPoint.Y);
                    Point2d b = new Point2d(pipe.EndPoint.X, pipe.EndPoint.Y);
                    Point2d c = new Point2d(structure.Location.X, structure.Location.Y);
                    var pts = new Point3dCollection();
                    if (structure.BoundingShape == Autodesk.Civil.DatabaseServices.BoundingShapeType.Box)
                    {
                        double hl = structure.InnerLength / 2, hw = structure.InnerDiameterOrWidth / 2;
                        double cos = Math.Cos(structure.Rotation), sin = Math.Sin(structure.Rotation);
                        Point2d[] corners = new Point2d[4];
                        double[,] signs = { { 1, 1 }, { -1, 1 }, { -1, -1 }, { 1, -1 } };
                        for (int i = 0; i < 4; i++)
                        {
                            double lx = signs[i, 0] * hl, ly = signs[i, 1] * hw;
                            corners[i] = new Point2d(c.X + lx * cos - ly * sin, c.Y + lx * sin + ly * cos);
                        }
                        for (int i = 0; i < 4; i++)
                        {
                            if (SegmentsCross(a, b, corners[i], corners[(i + 1) % 4], out Point2d hit) && !Contains(pts, hit))
                            {
                                pts.Add(new Point3d(hit.X, hit.Y, 0));
                            }
                        }
                    }
                    else
                    {
                        double r = structure.InnerDiameterOrWidth / 2;
                        double dx = b.X - a.X, dy = b.Y - a.Y, fx = a.X - c.X, fy = a.Y - c.Y;
                        double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - r * r;
                        double disc = qb * qb - 4 * qa * qc;
                        if (qa > 0 && disc >= 0)
                        {
                            double sq = Math.Sqrt(disc);
                            foreach (double t in disc == 0 ? new[] { -qb / (2 * qa) } : new[] { (-qb - sq) / (2 * qa), (-qb + sq) / (2 * qa) })
                            {
                                if (t >= 0 && t <= 1)
                                {
                                    pts.Add(new Point3d(a.X + t * dx, a.Y + t * dy, 0));
                                }
                            }
                        }
                    }
                    retVal = pts;
                });
            }
            catch (Exception)
            {
                retVal = null;
            }
            return retVal;
        }

        private static bool Contains(Point3dCollection pts, Point2d p)
        {
            foreach (Point3d q in pts)
            {
                if (Math.Abs(q.X - p.X) < 1e-9 && Math.Abs(q.Y - p.Y) < 1e-9)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool SegmentsCross(Point2d p1, Point2d p2, Point2d q1, Point2d q2, out Point2d hit)
        {
            hit = p1;
            double rx = p2.X - p1.X, ry = p2.Y - p1.Y, sx = q2.X - q1.X, sy = q2.Y - q1.Y;
            double den = rx * sy - ry * sx;
            if (Math.Abs(den) < 1e-12)
            {
                return false;
            }
            double t = ((q1.X - p1.X) * sy - (q1.Y - p1.Y) * sx) / den;
            double u = ((q1.X - p1.X) * ry - (q1.Y - p1.Y) * rx) / den;
            if (t < 0 || t > 1 || u < 0 || u > 1)
            {
                return false;
            }
            hit = new Point2d(p1.X + t * rx, p1.Y + t * ry);
            return true;
        }

        #endregion
    }
}
